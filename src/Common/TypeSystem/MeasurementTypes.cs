/*
 * Describes measurement data for display and storage: what quantity was measured, which unit
 * family applies, trace shape, the numeric type of each point, how timestamps are encoded, and
 * which channel group a trace belongs to.
 */
using System.ComponentModel;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public enum MeasDataType
    {
        /// <summary>
        /// Description holds the display text, which can differ from the member name, e.g.
        /// NotSpecified shows as "Not Specified"; NotSpecified is value 0 and so the default.
        /// </summary>
        [Description("Not Specified")]
        NotSpecified,
        [Description("DC Volt")]
        DCVolt,
        [Description("AC Volt")]
        ACVolt,
        [Description("DC Current")]
        DCCurrent,
        [Description("AC Current")]
        ACCurrent,
        [Description("Resistance")]
        Resistance,
        [Description("Frequency")]
        Frequency,
        [Description("Temperature")]
        Temperature,
        [Description("Capacitance")]
        Capacitance,
        [Description("Continuity")]
        Continuity,
        [Description("Diode")]
        Diode,
        [Description("FResistance")]
        FResistance,
        [Description("Period")]
        Period,
        [Description("Amplitude")]
        Amplitude,
        [Description("Time")]
        Time,
        [Description("Power")]
        Power,
    }

    /// <summary>
    /// None is the last member, value 16, so default(enumMeasUnitTypes) is UnitTypeBool rather than
    /// None; an unassigned field does not read as None.
    /// </summary>
    public enum enumMeasUnitTypes
    {
        UnitTypeBool,
        UnitTypeDataRate,
        UnitTypeFrequency,
        UnitTypeTime,
        UnitTypeVoltage,
        UnitTypeDCVoltage,
        UnitTypeACVoltage,
        UnitTypeDCCurrent,
        UnitTypeACCurrent,
        UnitTypeResistance,
        UnitTypeCapacitance,
        UnitTypeTempC,
        UnitTypeTempK,
        UnitTypeTempF,
        UnitTypeUI,
        UnitTypePower,
        None,
    }

    public enum TraceDimension
    {
        OneDimension,
        TwoDimension,
    }

    public enum TracePointType
    {
        eDouble,
        eLong,
        eInteger,
        eShort,
        eFloat,
        eComplex,
        eIndexedDouble,
        eIndexedLong,
    }

    /// <summary>
    /// eNone is value 0, so a default TraceTimeFormat means no time encoding is set.
    /// </summary>
    public enum TraceTimeFormat
    {
        eNone,
        eOleDateTime,
        eOleBinaryTime,
        eWindowFileTime,
    }

    /// <summary>
    /// Values are set explicitly and skip 1, so casting 1 to TraceType yields an unnamed value for
    /// which Enum.IsDefined returns false; default(TraceType) is AnalogTrace.
    /// </summary>
    public enum TraceType
    {
        [Description("Analog Channels")]
        AnalogTrace = 0,
        [Description("Function Channels")]
        Function = 2,
        [Description("Waveform Channels")]
        WaveformMemory = 3,
        [Description("Digital Channels")]
        DigitalTrace = 4,
    }
}
