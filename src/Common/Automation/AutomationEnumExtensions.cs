/*
 * Converts the automation property-type enumeration to and from fixed integer codes, and splits a
 * combined flags value into its single members. GetPropertyTypesInEnum walks every declared enum
 * member and keeps those whose bits are all present in the input. The two switch methods are
 * inverses over fourteen listed members, each mapped to a distinct power of two, and both throw
 * NotImplementedException for anything outside that list. No state is shared between the methods.
 */
namespace Keysight.BenchVue.Common.Automation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This static class implements extension methods to an enumeration
    /// </summary>
    public static class AutomationEnumExtensions
    {
        /// <summary>
        /// Determines the property types.
        /// </summary>
        /// <param name="ePropertyType">The property type.</param>
        /// <returns>An array of Automation Property Types.</returns>
        public static BenchVueAutomationPropertyTypes[] GetPropertyTypesInEnum(this BenchVueAutomationPropertyTypes ePropertyType)
        {
            List<BenchVueAutomationPropertyTypes> enumList = new List<BenchVueAutomationPropertyTypes>();
            // Enum.GetValues yields every declared member of the enumeration, ordered by
            // underlying unsigned value, so the result array follows that order.
            foreach (BenchVueAutomationPropertyTypes type in Enum.GetValues(typeof(BenchVueAutomationPropertyTypes)))
            {
                // A member is kept only when all of its bits are set in the input; for example an
                // input of Bool | Double yields Bool and Double. A zero-valued member, if one is
                // declared, passes this test for any input.
                if ((ePropertyType & type) == type)
                {
                    enumList.Add(type);
                }
            }

            return enumList.ToArray();
        }

        /// <summary>
        /// Gets the int value for the property type.
        /// </summary>
        /// <param name="ePropertyType">The property type.</param>
        /// <returns>The integer value for the property type.</returns>
        public static int GetIntForPropertyType(this BenchVueAutomationPropertyTypes ePropertyType)
        {
            // Each listed member maps to a distinct power of two from 1 to 8192, so a combined
            // flags value matches no case and throws.
            switch (ePropertyType)
            {
                case BenchVueAutomationPropertyTypes.Bool:
                    return 1;
                case BenchVueAutomationPropertyTypes.Command:
                    return 2;
                case BenchVueAutomationPropertyTypes.Double:
                    return 4;
                case BenchVueAutomationPropertyTypes.Enum:
                    return 8;
                case BenchVueAutomationPropertyTypes.Image:
                    return 16;
                case BenchVueAutomationPropertyTypes.State:
                    return 32;
                case BenchVueAutomationPropertyTypes.String:
                    return 64;
                case BenchVueAutomationPropertyTypes.AppTrace:
                    return 128;
                case BenchVueAutomationPropertyTypes.AppDatalog:
                    return 256;
                case BenchVueAutomationPropertyTypes.DataArray:
                    return 512;
                case BenchVueAutomationPropertyTypes.AppEvent:
                    return 1024;
                case BenchVueAutomationPropertyTypes.ByteArray:
                    return 2048;
                case BenchVueAutomationPropertyTypes.Object:
                    return 4096;
                case BenchVueAutomationPropertyTypes.Variant:
                    return 8192;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets the property type for an integer value.
        /// </summary>
        /// <param name="ePropertyType">The property type.</param>
        /// <param name="val">The value.</param>
        /// <returns>The property type for the integer value.</returns>
        public static BenchVueAutomationPropertyTypes GetPropertyTypeForInt(this BenchVueAutomationPropertyTypes ePropertyType, int val)
        {
            // Inverse of GetIntForPropertyType; the receiver value is ignored and only val decides
            // the result, so for example val 64 returns String whatever ePropertyType holds.
            switch (val)
            {
                case 1:
                    return BenchVueAutomationPropertyTypes.Bool;
                case 2:
                    return BenchVueAutomationPropertyTypes.Command;
                case 4:
                    return BenchVueAutomationPropertyTypes.Double;
                case 8:
                    return BenchVueAutomationPropertyTypes.Enum;
                case 16:
                    return BenchVueAutomationPropertyTypes.Image;
                case 32:
                    return BenchVueAutomationPropertyTypes.State;
                case 64:
                    return BenchVueAutomationPropertyTypes.String;
                case 128:
                    return BenchVueAutomationPropertyTypes.AppTrace;
                case 256:
                    return BenchVueAutomationPropertyTypes.AppDatalog;
                case 512:
                    return BenchVueAutomationPropertyTypes.DataArray;
                case 1024:
                    return BenchVueAutomationPropertyTypes.AppEvent;
                case 2048:
                    return BenchVueAutomationPropertyTypes.ByteArray;
                case 4096:
                    return BenchVueAutomationPropertyTypes.Object;
                case 8192:
                    return BenchVueAutomationPropertyTypes.Variant;
                // Any value other than the fourteen listed powers of two, such as 0, 3 or 16384,
                // throws here.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
