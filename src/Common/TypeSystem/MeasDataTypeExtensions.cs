/*
 * Converts MeasDataType values to and from the text in their Description attributes, and maps
 * DataManagerShared UnitEnum values onto MeasDataType. ToDescriptionString reads the attribute by
 * reflection. GetAllDescriptionString and the string overload of ToMeasDataType run every enum
 * value through it, so both use exactly the same text. The UnitEnum overload is a separate switch
 * that does not use descriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Keysight.BenchVue.Common.TypeSystem
{
   
    public static class MeasDataTypeExtensions
    {
        /// <summary>
        /// get string of the description property
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string ToDescriptionString(this MeasDataType val)
        {
        
            // The field is found by the value's name, so val must be a named member; an undefined
            // numeric value formats as a number, GetField returns null and this line throws.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                // Members without a Description give an empty string, so the string lookup can
                // match them with an empty input.
                return String.Empty;
            }
            else
            {
                // Only the first attribute counts; inherited attributes are not searched because
                // the flag is false.
                return attributes[0].Description;
            }
        }
        /// <summary>
        ///   Return all Descrson  string of the enum list
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static List<string> GetAllDescriptionString(this MeasDataType val)
        {
            // Holds one entry per declared value, in Enum.GetValues order (sorted by underlying
            // value); empty and duplicate descriptions are kept.
            var strings = new List<string>();
            foreach (MeasDataType et in Enum.GetValues(typeof(MeasDataType)))
                strings.Add(et.ToDescriptionString());
            return strings;
        }

        /// <summary>
        /// compare the des to find matching MeasDataType
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static MeasDataType ToMeasDataType(this string value)
        {
            // Returns the first value in Enum.GetValues order whose description compares equal, so
            // a duplicated description always resolves to the lower-valued member. A null input
            // never compares equal, so it ends in the exception below.
            foreach (MeasDataType et in Enum.GetValues(typeof(MeasDataType)))
                if (et.ToDescriptionString().CompareTo(value) == 0)
                {
                    return et;
                }
            // Thrown for any text that matches no description; no default value is returned.
            throw new ArgumentException("The string is not a description of the specified enum.");
        }

        /// <summary>
        /// compare the des to find matching MeasDataType
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static MeasDataType ToMeasDataType(this Keysight.BenchVue.DataManagerShared.UnitEnum value)
        {
            // UnitEnum values without a case below keep this NotSpecified result.
            MeasDataType ret = MeasDataType.NotSpecified;
            switch (value)
            {
                case Keysight.BenchVue.DataManagerShared.UnitEnum.ACCurrent:
                    ret = MeasDataType.ACCurrent;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.ACVolt:
                    ret = MeasDataType.ACVolt;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.Amplitude:
                    ret = MeasDataType.Amplitude;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.Capacitance:
                    ret = MeasDataType.Capacitance;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.Continuity:
                    ret = MeasDataType.Continuity;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.DCCurrent:
                    ret =MeasDataType.DCCurrent;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.DCVolt:
                    ret =MeasDataType.DCVolt;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.Diode:
                    ret =MeasDataType.Diode;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.Frequency:
                    ret =MeasDataType.Frequency;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.FResistance:
                    ret =MeasDataType.FResistance;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.Period:
                    ret =MeasDataType.Period;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.Resistance:
                    ret =MeasDataType.Resistance;
                    break;
                // The one pair whose names differ: Seconds becomes Time.
                case Keysight.BenchVue.DataManagerShared.UnitEnum.Seconds:
                    ret =MeasDataType.Time;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.Temperature:
                    ret =MeasDataType.Temperature;
                    break;
                case Keysight.BenchVue.DataManagerShared.UnitEnum.Power:
                    ret = MeasDataType.Power;
                    break;
                default:
                    break;
            }
            return ret;
        }

    }
}
