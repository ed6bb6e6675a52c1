/*
 * Shares data manager types between client and service: string names for accuracy entries, the
 * kinds of value a variant can hold, what happened to a dataset, export file types as bit values,
 * and read-only views over bundle and data items with typed element getters.
 */
using System;
using System.Numerics;

// The tests reach the data types the way the data manager does, through internal members.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Keysight.BenchVue.Tests")]

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Compile-time constants; const values are copied into any assembly that uses them, including
    /// the test assembly granted internal access, so changing one requires rebuilding those users
    /// too.
    /// </summary>
    internal static class AccuracyArgMapStrings
    {
        /// <summary>
        /// Names ending in "Type" form one group and the names without that ending another, such as
        /// BVAccuracyPercent and BVAccuracyWithUnitsLowerArray.
        /// </summary>
        public const string accuracy_type_string = "BVAccuracyType";
        public const string accuracy_percent_type_string = "BVAccuracyPercentType";
        public const string accuracy_percent_double_sided_type_string = "BVAccuracyPercentDoubleSidedType";
        public const string accuracy_percent_array_type_string = "BVAccuracyPercentArrayType";
        public const string accuracy_percent_double_sided_array_type_string = "BVAccuracyPercentDoubleSidedArrayType";
        public const string accuracy_single_type_string = "BVAccuracySingleType";
        public const string accuracy_single_array_type_string = "BVAccuracySingleArrayType";
        public const string accuracy_double_sided_type_string = "BVAccuracyDoubleSidedType";
        public const string accuracy_double_sided_array_type_string = "BVAccuracyDoubleSidedArrayType";
        public const string accuracy_single_array_with_units_array_type_string = "BVAccuracySingleArrayWithUnitsArrayType";
        public const string accuracy_double_sided_array_with_units_array_type_string = "BVAccuracyDoubleSidedArrayWithUnitsArrayType";
        public const string accuracy_percent_string = "BVAccuracyPercent";
        public const string accuracy_percent_lower_string = "BVAccuracyPercentLower";
        public const string accuracy_percent_array_string = "BVAccuracyPercentArray";
        public const string accuracy_percent_lower_array_string = "BVAccuracyPercentLowerArray";
        public const string accuracy_with_units_string = "BVAccuracyWithUnits";
        public const string accuracy_with_units_lower_string = "BVAccuracyWithUnitsLower";
        public const string accuracy_with_units_array_string = "BVAccuracyWithUnitsArray";
        public const string accuracy_with_units_lower_array_string = "BVAccuracyWithUnitsLowerArray";
    }

    /// <summary>
    /// Integer is value 0, so a default BVVariantType is Integer; BVVariant itself is one of the
    /// kinds listed.
    /// </summary>
    public enum BVVariantType
    {
        Integer,
        Double,
        Boolean,
        String,
        Long,
        Image,
        Complex,
        Byte,
        NamespaceReference,
        DatasetReference,
        ByteArray,
        BVVariant,
    }

    /// <summary>
    /// nothingHappened is value 0 and so the default for this enum.
    /// </summary>
    public enum DatasetActionEnum
    {
        nothingHappened,
        createDatasetInMemory,
        writeDatasetToDisk,
        deleteDatasetFromMemory,
    }

    /// <summary>
    /// Backed by short with power-of-two values, so members can be OR-combined, e.g. Word | CSV =
    /// 9; there is no Flags attribute, so ToString of 9 prints "9", and no member is 0, so the
    /// default value has no name.
    /// </summary>
    public enum FileExportTypeEnum : short
    {
        Word = 1,
        Excel = 2,
        Matlab = 4,
        CSV = 8,
        IVI = 16,
    }

    /// <summary>
    /// read only view of a bundle item
    /// </summary>
    public interface IBVBundleItemReadOnly
    {
        /// <summary>
        /// Element size is int but NumElements is long; multiply as long, since 4-byte elements
        /// times 600,000,000 gives 2,400,000,000, beyond int.MaxValue.
        /// </summary>
        int SizeOfOneElement { get; }

        long NumElements { get; }

        Type TypeOfOneElement { get; }

        bool IsArray { get; }

        /// <summary>
        /// The argument defaults to default(AllocLengthDataType), so Clone() may be called with no
        /// argument.
        /// </summary>
        BVBundleItem Clone(AllocLengthDataType n = default(AllocLengthDataType));
    }

    /// <summary>
    /// read only view of a data item
    /// </summary>
    public interface IBVDataItemReadOnly : IBVBundleItemReadOnly
    {
        /// <summary>
        /// Each getter takes a long n defaulting to 0L, so calling one with no argument passes 0;
        /// every getter shares that default.
        /// </summary>
        Complex GetItemAsComplex(long n = 0L);

        float GetItemAsFloat(long n = 0L);

        double GetItemAsDouble(long n = 0L);

        int GetItemAsInt(long n = 0L);

        long GetItemAsLong(long n = 0L);

        MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(long n = 0L);

        string GetItemAsString(long n = 0L);

        BVVariant GetItemAsVariant(long n = 0L);

        object GetItemAsObject(long n = 0L);

        BVDataItem GetIndexRange(long start, long stop);

        BVDataItem Trim(ISpoolableDataArray<bool> pattern);

        /// <summary>
        /// Takes a long initial_capacity, matching the long NumElements, so the capacity passed may
        /// exceed int range.
        /// </summary>
        BVDataItem GetNewEmptyClone(long initial_capacity);
    }
}
