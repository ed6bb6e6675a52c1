using System;

namespace Keysight.BenchVue.Common.TypeSystem
{    
    
    /// <summary>
    /// No access modifier, so internal to this assembly.
    /// </summary>
    class UnitInfo
    {
        public string Name;
        public string Symbol;
    }

    /// <summary>
    /// Static class to define printable names and symbols of defined units.
    /// </summary>
    public class Unit
    {
        /// <summary>
        /// Gets the value of the symbol for the specified unit name.
        /// </summary>
        public static string GetUnitSymbol(string name)
        {
            // Null or empty input returns null.
            if (String.IsNullOrEmpty(name)) return null;

            // Names are tried before symbols, both ignoring case, and the first matching entry
            // wins. So "ohm" returns "Ohm", never "Ω", and "VOLTS" or "v" returns "V".
            foreach (var info in Units)
            {
                   if(info.Name.ToLowerInvariant() == name.ToLowerInvariant())
               
                        return info.Symbol;
            }

            foreach (var info in Units)
            {
                if(info.Symbol.ToLowerInvariant() == name.ToLowerInvariant())
                    return info.Symbol;
            }

            return null;
        }

        /// <summary>
        /// Gets the value of the name for the specified unit symbol.
        /// </summary>
        public static string GetUnitName(string symbol)
        {
            // symbol must not be null, as it is lowered without a check. The first match wins, so
            // "V" gives "volt" and "Ω" gives "ohm".
            foreach (var info in Units)
            {
                if (info.Symbol.ToLowerInvariant() == symbol.ToLowerInvariant())

                    return info.Name;
            }

            return null;
        }

        // bit per second symbol : "Bit/s"
        public const string UnitDataRate = "Bit/s";

        // frequency units 
        public const string UnitFrequency = "Hz";

        // time units 
        public const string UnitTime = "s";

        // voltage units
        public const string UnitVoltage = "V";

        // DC voltage units        
        public const string UnitDCVoltage = "Vdc";

        // AC voltage units
        public const string UnitACVoltage = "Vac";

        // DC current units        
        public const string UnitDCCurrent = "Adc";   

        // AC current units
        public const string UnitACCurrent = "Aac";

        // resistance units
        public const string UnitResistance = "Ohm";

        // resistance units
        public const string UnitResistance2 = "Ω";

        // capacitance units
        public const string UnitCapacitance = "F";

        // celsius temperature units
        public const string UnitC = "\u00B0C";

        // kelvin temperature units
        public const string UnitK = "K";

        // farenheit temperature units
        public const string UnitF = "\u00B0F";

        // db units
        public const string UnitdB = "dB";

        // percentage units 
        public const string UnitPercentage = "%";

        // volt
        public const string UnitV = "V";

        // amp
        public const string UnitA = "A";

        // watt
        public const string UnitW = "W";

        /// <summary>
        /// Entry order is part of the lookup rules. Both lookups return the first match, so
        /// reordering entries that share a name or symbol changes results.
        /// </summary>
        private static UnitInfo[] Units =
        {
            new UnitInfo { Name = "Bits per second", Symbol = "Bit/s" },
            new UnitInfo { Name = "hertz", Symbol = "Hz" },
            new UnitInfo { Name = "seconds", Symbol = "s" },
            new UnitInfo { Name = "volt", Symbol = "V" },
            new UnitInfo { Name = "volts", Symbol = "V" },
            new UnitInfo { Name = "volt dc", Symbol = "Vdc" },
            new UnitInfo { Name = "volt ac", Symbol = "Vac" },
            new UnitInfo { Name = "current dc", Symbol = "Adc" },
            new UnitInfo { Name = "current ac", Symbol = "Aac" },
            new UnitInfo { Name = "ohm", Symbol = "Ohm" },
            new UnitInfo { Name = "ohm", Symbol = "Ω" },
            new UnitInfo { Name = "farad", Symbol = "F" },
            new UnitInfo { Name = "Celsius", Symbol = "°C" },
            new UnitInfo { Name = "kelvin", Symbol = "K" },
            new UnitInfo { Name = "Fahrenheit", Symbol = "°F" },
            new UnitInfo { Name = "decibels", Symbol = "dB" },
            new UnitInfo { Name = "percent", Symbol = "%" },
            new UnitInfo { Name = "amp", Symbol = "A" },
            new UnitInfo { Name = "volt", Symbol = "V" },
            new UnitInfo { Name = "watt", Symbol = "W" },
        };
    }
}
