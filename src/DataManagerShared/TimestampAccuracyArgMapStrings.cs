/*
 * Holds the string keys that describe a timestamp's accuracy. All the names start with
 * "BVTimestampAccuracy", and each key must match its exact text when used as an argument name. The
 * first group names kinds of accuracy; the other two name value keys.
 */
namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Defines argument strings that are used by TimeStampAccuracy instruments to describe its accuracy.
    /// </summary>
    internal static class TimestampAccuracyArgMapStrings
    {
        /// <summary>
        /// These five constants are the type keys: a general type key plus keys for the percent,
        /// double-sided percent, single and double-sided kinds.
        /// </summary>
        public const string timestamp_accuracy_type_string = "BVTimestampAccuracyType";
        public const string timestamp_accuracy_percent_type_string = "BVTimestampAccuracyPercentType";
        public const string timestamp_accuracy_percent_double_sided_type_string = "BVTimestampAccuracyPercentDoubleSidedType";
        public const string timestamp_accuracy_single_type_string = "BVTimestampAccuracySingleType";
        public const string timestamp_accuracy_double_sided_type_string = "BVTimestampAccuracyDoubleSidedType";

        /// <summary>
        /// The percent value comes in a base form, a "Lower" form and an "Array" form, matching the
        /// "PercentDoubleSided" and array cases.
        /// </summary>
        public const string timestamp_accuracy_percent_string = "BVTimestampAccuracyPercent";
        public const string timestamp_accuracy_percent_lower_string = "BVTimestampAccuracyPercentLower";
        public const string timestamp_accuracy_percent_array_string = "BVTimestampAccuracyPercentArray";

        /// <summary>
        /// These repeat the base, "Lower" and "Array" forms of the percent keys, but for accuracy
        /// values given with units.
        /// </summary>
        public const string timestamp_accuracy_with_units_string = "BVTimestampAccuracyWithUnits";
        public const string timestamp_accuracy_with_units_lower_string = "BVTimestampAccuracyWithUnitsLower";
        public const string timestamp_accuracy_with_units_array_string = "BVTimestampAccuracyWithUnitsArray";
    }

}
