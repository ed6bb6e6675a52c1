/*
 * Lists the measurement units as Int16 values, each tagged with a pair of display strings. The
 * first string is a word and the second a short symbol, for example "volt" and "V" for DCVolt. The
 * values are assigned from 0 in declaration order, so adding a member anywhere but the end
 * renumbers every member after it.
 */
using System;

namespace Keysight.BenchVue.DataManagerShared
{
    public enum UnitEnum : Int16
    {
        /// <summary>
        /// NotSpecified is value 0, the default of any unset UnitEnum, and both of its display
        /// strings are empty.
        /// </summary>
        [UnitEnumDisplay("","")]
        NotSpecified,
        [UnitEnumDisplay("volt","V")]
        DCVolt,
        /// <summary>
        /// DCVolt, ACVolt and Amplitude all show "volt" and "V", so the display text alone cannot
        /// tell these members apart.
        /// </summary>
        [UnitEnumDisplay("volt", "V")]
        ACVolt,
        [UnitEnumDisplay("amp", "A")]
        DCCurrent,
        [UnitEnumDisplay("amp", "A")]
        ACCurrent,
        [UnitEnumDisplay("ohm", "Ω")]
        Resistance,
        [UnitEnumDisplay("watts", "W")]
        Power,
        [UnitEnumDisplay("Hertz", "Hz")]
        Frequency,
        [UnitEnumDisplay("Degrees", "C")]
        Temperature,
        [UnitEnumDisplay("Farads", "F")]
        Capacitance,
        /// <summary>
        /// Continuity, Diode and Radians have an empty symbol, so only the word form shows for
        /// them.
        /// </summary>
        [UnitEnumDisplay("Continuity", "")]
        Continuity,
        [UnitEnumDisplay("Diode", "")]
        Diode,
        [UnitEnumDisplay("ohm", "Ω")]
        FResistance,
        [UnitEnumDisplay("second", "s")]
        Period,
        [UnitEnumDisplay("volt", "V")]
        Amplitude,
        [UnitEnumDisplay("second", "s")]
        Seconds,
        [UnitEnumDisplay("percent", "%")]
        Percent,
        [UnitEnumDisplay("degrees", "°")]
        Degrees,
        [UnitEnumDisplay("decibel", "dB")]
        Decibel,
        [UnitEnumDisplay("dBm","dBm")]
        DecibelMilliwatts,
        [UnitEnumDisplay("Celsius", "°C")]
        Celsius,
        [UnitEnumDisplay("Fahrenheit", "°F")]
        Fahrenheit,
        [UnitEnumDisplay("radian", "")]
        Radians,
        [UnitEnumDisplay("number", "#")]
        Number,
        [UnitEnumDisplay("Capacity", "Ah")]
        Capacity,
        [UnitEnumDisplay("Energy", "Wh")]
        Energy,
        [UnitEnumDisplay("volt-ampere-hour", "VAh")]
        VoltAmpHour,
        [UnitEnumDisplay("volt-ampere", "VA")]
        VoltAmp,
        /// <summary>
        /// VoltAmpReactive is the last member and has value 28. A new unit added after it keeps all
        /// the existing values unchanged.
        /// </summary>
        [UnitEnumDisplay("volt-ampere reactive", "VAR")]
        VoltAmpReactive,
    }
}
