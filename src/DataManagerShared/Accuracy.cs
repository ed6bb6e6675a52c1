/*
 * Represents measurement accuracy attached to bundle data as a family of private Accuracy
 * subclasses, which the static CreateInstance overloads choose from the shape of their arguments:
 * scalar or array values, one-sided or two-sided (high and low), and one shared unit or a unit per
 * element. Scalar variants keep their data in fields. Array variants keep packed structs in an
 * ISpoolableDataArray that can be appended to, spooled and saved. Every variant can write itself
 * to an HDF5 dataset through a compound type that mirrors its struct layout, rebuild itself from
 * such a dataset, and convert to and from an ArgMap using the shared key constants. GetAccuracy
 * gives callers one read path across all variants, and array snapshots share their backing array
 * with the source while reporting their own element count.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// The base type and each nested variant below carry this same key; each variant adds a second
    /// key naming its own shape.
    /// </summary>
    [KeysAttribute("BVBundleAccuracy")]
    public abstract class Accuracy : Metadata
    {
        /// <summary>
        /// Map keys shared by every variant: _accuracyKey holds the value (the high side for
        /// two-sided variants), _lowerAccuracyKey holds the low side, and _unitsKey holds the
        /// serialized units. The ArgMap constructors read back the same keys that
        /// GetSerializableData writes, so renaming one breaks round trips.
        /// </summary>
        protected const string _accuracyKey = "BVBundleAccuracy";
        protected const string _unitsKey = "BVBundleAccuracyUnits";
        protected const string _lowerAccuracyKey = "BVBundleLowerAccuracy";

        protected string type_suffix_string = null;

        #region BVBundleItem implementations

        /// <summary>
        /// Every variant reports Accuracy as its element type, whether it is scalar or array,
        /// one-sided or two-sided.
        /// </summary>
        public override Type TypeOfOneElement { get { return typeof(Accuracy); } }

        public abstract override int SizeOfOneElement { get; }

        public abstract override long NumElements { get; }

        public abstract override bool IsArray { get; }

        internal abstract override object GetSerializableData();

        internal abstract override object GetSerializableData(long start_index, long stop_index);

        #endregion BVBundleItem implementations

        #region HDF5 saving and loading

        /// <summary>
        /// Uniform read path for all variants: fills in the high and low accuracy and the unit with
        /// its scale for one element. One-sided variants return the same value for both high and
        /// low. Scalar variants accept only index 0.
        /// </summary>
        public abstract void GetAccuracy(long index, out double high_accuracy, out double low_accuracy, out UnitEnum unit, out double units_scale);

        /// <summary>
        /// Memory and disk layout of one two-sided element: high at offset 0, low at offset 8, and
        /// the units after them. Sequential layout with Pack = 2 keeps the fields in this order, so
        /// the compound types built by GetHDF5DataType line up with the struct when it is read or
        /// written through H5Array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2), Serializable]
        public struct double_accuracy_struct
        {
            public double a_high, a_low;
            public Units.units_struct u;
            public double_accuracy_struct(double acc_high, double acc_low, Units.units_struct unit)
            {
                a_high = acc_high;
                a_low = acc_low;
                u = unit;
            }
        }

        /// <summary>
        /// One-sided element: the value at offset 0 and its units at offset 8. This matches the
        /// compound types that put an "Accuracy" member at 0 and "Units" at 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2), Serializable]
        public struct single_accuracy_struct
        {
            public double a;
            public Units.units_struct u;
            public single_accuracy_struct(double acc, Units.units_struct unit)
            {
                a = acc;
                u = unit;
            }
        }

        internal override abstract bool AllDataHasBeenSpooledToDisk { get; }

        internal override abstract H5DataTypeId GetHDF5DataType();

        internal override abstract void SaveToHDF5Group(H5GroupId target, bool append = false);

        #endregion HDF5 saving and loading

        #region creation

        /// <summary>
        /// The factory overloads return null when the units argument is null instead of throwing,
        /// so callers must check the result. A null value array is not checked here; it fails when
        /// the variant's constructor reads its Length.
        /// </summary>
        public static Accuracy CreateInstance(double a, Units.UnitsSingle u)
        {
            if (u == null)
            {
                return null;
            }

            return new AccuracySingle(a, u);
        }

        /// <summary>
        /// Pairs each value with its own unit. u[i] is read for every index of a, so u must be at
        /// least as long as a.
        /// </summary>
        public static Accuracy CreateInstance(double[] a, Units.UnitsSingle[] u)
        {
            if (u == null)
            {
                return null;
            }

            return new AccuracyArrayWithUnitsArray(a, u);
        }

        /// <summary>
        /// Each UnitEnum becomes a unit with scale 1.0 in the variant's constructor.
        /// </summary>
        public static Accuracy CreateInstance(double[] a, UnitEnum[] u)
        {
            if (u == null)
            {
                return null;
            }

            return new AccuracyArrayWithUnitsArray(a, u);
        }
        

        /// <summary>
        /// Routes on IsArray. An array of units gives one unit per element; otherwise the single
        /// unit is shared by every element. The casts assume that IsArray is true exactly for
        /// UnitsArray instances.
        /// </summary>
        public static Accuracy CreateInstance(double[] a, Units u)
        {
            if (u == null)
                return null;

            if (u.IsArray == true)
                return new AccuracyArrayWithUnitsArray(a, (Units.UnitsArray)u);
            else
                return new AccuracyArray(a, (Units.UnitsSingle)u);
        }

        /// <summary>
        /// Base default. The two-sided variants override this to true, so callers can tell whether
        /// low may differ from high.
        /// </summary>
        public virtual bool IsDoubleSided { get { return false; } }

        /// <summary>
        /// Scalar two-sided accuracy: a high bound and a low bound with one unit.
        /// </summary>
        public static Accuracy CreateInstance(double h, double l, Units.UnitsSingle u)
        {
            if (u == null)
            {
                return null;
            }

            return new AccuracyDoubleSided(h, l, u);
        }

        /// <summary>
        /// Two-sided array with one unit per element. Each u[i] must be a Units.UnitsSingle, or the
        /// cast in the variant's constructor throws.
        /// </summary>
        public static Accuracy CreateInstance(double[] h, double[] l, Units[] u)
        {
            if (u == null)
            {
                return null;
            }

            return new AccuracyDoubleSidedArrayWithUnitsArray(h, l, u);
        }

        /// <summary>
        /// Two-sided array with one unit per element, each built from its UnitEnum with scale 1.0.
        /// </summary>
        public static Accuracy CreateInstance(double[] h, double[] l, UnitEnum[] u)
        {
            if (u == null)
            {
                return null;
            }

            return new AccuracyDoubleSidedArrayWithUnitsArray(h, l, u);
        }

        /// <summary>
        /// A unit reporting IsArray goes to the per-element variant, which reads a unit for each
        /// index through ItemAtIndex. Otherwise the one unit is shared by every element.
        /// </summary>
        public static Accuracy CreateInstance(double[] h, double[] l, Units.UnitsSingle u)
        {
            if (u == null)
            {
                return null;
            }

            if (u.IsArray == true)
                return new AccuracyDoubleSidedArrayWithUnitsArray(h, l, (Units)u);
            else
                return new AccuracyDoubleSidedArray(h, l, u);
        }

        /// <summary>
        /// Used by the nested ArgMap constructors during deserialization. The base constructor runs
        /// with the map first, and then each variant reads its own payload from it.
        /// </summary>
        protected Accuracy(ArgMap p)
            : base(p)
        {
        }

        /// <summary>
        /// Used by the factories, by the HDF5 constructors and by the empty constructors that Clone
        /// and GetSnapshot rely on.
        /// </summary>
        protected Accuracy()
        {
        }

        #endregion creation

        #region inner classes

        //Scalar accuracy value with scalar units.
        [KeysAttribute("BVBundleAccuracy", "BVBundleAccuracySingle")]
        private class AccuracySingle : Accuracy
        {
            /// <summary>
            /// The only data this variant holds; Unit supplies both the unit and its scale.
            /// </summary>
            public double AccuracyValue { get; set; }
            public Units.UnitsSingle Unit { get; set; }
            public AccuracySingle(double v, Units.UnitsSingle u)
            {
                AccuracyValue = v;
                Unit = u;
            }

            #region BVBundleItem implementations

            /// <summary>
            /// 8 bytes for the double plus the size the unit reports for itself.
            /// </summary>
            public override int SizeOfOneElement { get { return (8 + Unit.SizeOfOneElement); } }

            public override long NumElements { get { return 1; } }

            public override bool IsArray { get { return false; } }

            /// <summary>
            /// A scalar is its own single element, so index 0 returns this instance rather than a
            /// copy.
            /// </summary>
            public override BVBundleItem ItemAtIndex(long index)
            {
                if (index != 0)
                {
                    throw new IndexOutOfRangeException("Tried to get a scalar accuracy value with a non-zero index.");
                }

                return this;
            }

            #endregion BVBundleItem implementations

            #region data storage and retrieval
            /// <summary>
            /// Scalar variants keep their value in fields, so this always reports that the data is
            /// still in memory.
            /// </summary>
            internal override bool AllDataHasBeenSpooledToDisk { get { return false; } }

            /// <summary>
            /// A scalar snapshot is an independent copy made by Clone, which SetSnapshotDataFrom
            /// then marks as a snapshot of this item.
            /// </summary>
            internal override BVBundleItem GetSnapshot()
            {
                BVBundleItem snapshot = Clone();

                ((AccuracySingle)snapshot).SetSnapshotDataFrom(this);

                return snapshot;
            }

            /// <summary>
            /// Builds the compound type that matches single_accuracy_struct: a little-endian double
            /// named Accuracy at offset 0 and the units type at offset 8. The units handle is
            /// closed here; the caller closes the returned compound handle, as the dataset
            /// constructor below does.
            /// </summary>
            internal override H5DataTypeId GetHDF5DataType()
            {
                H5DataTypeId units_type = Units.GetHDF5DataTypeForClass();

                H5DataTypeId type = H5T.create(H5T.CreateClass.COMPOUND, 8 + H5T.getSize(units_type));
                H5T.insert(type, "Accuracy", 0, H5T.H5Type.IEEE_F64LE);
                H5T.insert(type, "Units", 8, units_type);
                H5T.close(units_type);
                return type;
            }

            /// <summary>
            /// Writes the element only when the dataset was just created or a complete save is
            /// pending. Otherwise the existing dataset is left unchanged, since a scalar never
            /// grows. The finally block closes the type and dataset handles even if the write
            /// throws.
            /// </summary>
            internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
            {
                H5DataTypeId type = null;
                H5DataSetId ds = null;

                try
                {
                    bool had_to_make_ds, has_different_tc;

                    ds = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 0, out type, out had_to_make_ds, out has_different_tc);

                    if ((had_to_make_ds == true) || (_must_save_data_completely == true))
                    {
                        // The value is wrapped in a one-element struct array so that H5D.write
                        // receives it in the packed struct layout.
                        var data = new H5Array<single_accuracy_struct>(new[] { new single_accuracy_struct(AccuracyValue, Unit.Unit) });
                        H5D.write(ds, type, data);
                        _must_save_data_completely = false;
                    }
                }
                finally
                {
                    if (type != null)
                        H5T.close(type);
                    if (ds != null)
                        H5D.close(ds);
                }
            }

            /// <summary>
            /// Rebuilds the scalar from a dataset written by SaveToHDF5Group. The read buffer is
            /// sized from the dataspace, but only element 0 is used.
            /// </summary>
            internal AccuracySingle(H5DataSetId target)
            {
                var dataspace = H5D.getSpace(target);
                var type_id = GetHDF5DataType();

                var data = new single_accuracy_struct[H5S.getSimpleExtentNPoints(dataspace)];
                var data_array = new H5Array<single_accuracy_struct>(data);
                H5D.read(target, type_id, data_array);

                H5S.close(dataspace);
                H5T.close(type_id);

                AccuracyValue = data[0].a;
                // The unit is rebuilt as a new UnitsSingle from the stored unit and scale.
                Unit = new Units.UnitsSingle(data[0].u.unit, data[0].u.scale);
            }

            #endregion data storage and retrieval

            public override void GetAccuracy(long index, out double high_accuracy, out double low_accuracy, out UnitEnum unit, out double units_scale)
            {
                if (index != 0)
                {
                    throw new IndexOutOfRangeException("Non-zero index on scalar accuracy value.");
                }

                // One-sided, so the same value fills both bounds. The index is 0 here, so
                // Unit.GetUnit is asked for its first unit.
                high_accuracy = low_accuracy = AccuracyValue;
                Unit.GetUnit(index, out unit, out units_scale);
            }

            #region JSON Deserialization constructors
            /// <summary>
            /// The payload sits under this item's ArgMapKey inside the map. Its _accuracyKey entry
            /// must unbox to double and its _unitsKey entry must deserialize to a single unit, or
            /// the casts throw.
            /// </summary>
            protected AccuracySingle(ArgMap map)
                : base(map)
            {
                var data_map = (ArgMap)map.Get(ArgMapKey, null);

                this.AccuracyValue = (double)data_map.Get(_accuracyKey);
                this.Unit = (Units.UnitsSingle)Units.GetUnitsFromSerializedData(data_map.Get(_unitsKey));
            }
            protected AccuracySingle() : base() { }

            #endregion JSON Deserialization constructors

            /// <summary>
            /// Accepts a capacity of 0 (the default) or 1; anything larger cannot fit a scalar. The
            /// copy refers to the same Unit object as this item.
            /// </summary>
            public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
            {
                if (num.Value > 1)
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.METADATA_INDEX_OUT_OF_BOUNDS, "Tried to clone a scalar accuracy item with a capacity greater than 1.");

                return new AccuracySingle(AccuracyValue, Unit);
            }

            /// <summary>
            /// Scalars cannot grow, so appending always throws.
            /// </summary>
            public override void Append(BVBundleItem item)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.METADATA_INDEX_OUT_OF_BOUNDS, "Tried to append data onto a scalar accuracy object.");
            }

            /// <summary>
            /// Assumes that other is an AccuracySingle; the cast throws for any other type.
            /// </summary>
            internal override bool EqualsOtherData(BVBundleItem other)
            {
                var other_aaccuracy = (AccuracySingle)other;

                //Must have the same accuracy amount.
                if (AccuracyValue != other_aaccuracy.AccuracyValue)
                    return false;

                //Must have the same units.
                if (Unit != other_aaccuracy.Unit)
                    return false;

                return true;
            }

            /// <summary>
            /// Produces a map with the value under _accuracyKey and the unit's own serialized form
            /// under _unitsKey, which is the shape the ArgMap constructor reads back.
            /// </summary>
            internal override object GetSerializableData()
            {
                var ret = new ArgMap();
                var data_dict = new Dictionary<string, object>(2);
                data_dict.Add(_accuracyKey, AccuracyValue);
                data_dict.Add(_unitsKey, Unit.GetSerializableData());
                ret.Add(data_dict);

                return ret;
            }

            /// <summary>
            /// Sub-ranges exist only for the array variants.
            /// </summary>
            internal override object GetSerializableData(long start_index, long stop_index)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.METADATA_INDEX_OUT_OF_BOUNDS, "Tried to get a sub-array of accuracy data from a value that's not an array.");
            }
        }

        //A single accuracy value that can be applied to an item of 1 or many display elements.
        [KeysAttribute("BVBundleAccuracy", "BVBundleAccuracyArray")]
        private class AccuracyArray : Accuracy
        {
            /// <summary>
            /// Backing store of value-and-unit structs. Every element holds the same unit, which is
            /// why serialization and equality read the unit from element 0 only. Snapshots share
            /// this same object.
            /// </summary>
            public ISpoolableDataArray<single_accuracy_struct> AccuracyValues { get; set; }

            /// <summary>
            /// Copies each value into the spoolable array, paired with the one shared unit.
            /// Example: v = {0.1, 0.2} with unit u gives two structs, both carrying u.Unit.
            /// </summary>
            public AccuracyArray(double[] v, Units.UnitsSingle u)
            {

                AccuracyValues = SpoolableArrayFactory<single_accuracy_struct>.CreateWithCapacity(v.Length);

                for (long i = 0; i < v.Length; i++)
                {
                    AccuracyValues[i] = new single_accuracy_struct(v[i], u.Unit);
                }
            }

            #region BVBundleItem implementations

            /// <summary>
            /// The marshalled size of one struct, which is what each stored element occupies.
            /// </summary>
            public override int SizeOfOneElement { get { return Marshal.SizeOf(typeof(single_accuracy_struct)); } }

            /// <summary>
            /// A live item reports the backing array's length. A snapshot reports
            /// _snapshot_num_elements instead, so it can describe fewer elements than the shared
            /// array holds. For example, if that count is 10 while the shared array has grown to
            /// 15, the snapshot still reports 10.
            /// </summary>
            public override long NumElements { get { if (_is_snapshot == false) return AccuracyValues.LongLength; else return _snapshot_num_elements; } }

            public override bool IsArray { get { return true; } }

            /// <summary>
            /// Returns a new scalar built from element index, with a new UnitsSingle made from that
            /// element's unit and scale. The only bounds check is the array's own indexer.
            /// </summary>
            public override BVBundleItem ItemAtIndex(long index)
            {
                return new AccuracySingle(AccuracyValues[index].a, new Units.UnitsSingle(AccuracyValues[index].u.unit, AccuracyValues[index].u.scale));
            }

            #endregion BVBundleItem implementations

            #region data storage and retrieval

            /// <summary>
            /// True once no part of the array is still buffered in memory.
            /// </summary>
            internal override bool AllDataHasBeenSpooledToDisk { get { return ((AccuracyValues.GetMemoryBufferSize() == 0) ? true : false); } }

            /// <summary>
            /// The snapshot shares AccuracyValues with this item instead of copying it. The empty
            /// array made by the parameterless constructor is replaced at once.
            /// </summary>
            internal override BVBundleItem GetSnapshot()
            {
                var snapshot = new AccuracyArray() { AccuracyValues = this.AccuracyValues };

                snapshot.SetSnapshotDataFrom(this);

                return snapshot;
            }

            /// <summary>
            /// Same layout as the scalar type, but the double member is a copy of the predefined
            /// type with its byte order set explicitly to little-endian. Both handles made here are
            /// closed after insertion.
            /// </summary>
            internal override H5DataTypeId GetHDF5DataType()
            {
                var units_type = Units.GetHDF5DataTypeForClass();

                var type = H5T.create(H5T.CreateClass.COMPOUND, 8 + H5T.getSize(units_type));
                
                var double_type = H5T.copy(H5T.H5Type.IEEE_F64LE);
                H5T.setOrder(double_type, H5T.Order.LE);

                H5T.insert(type, "Accuracy", 0, double_type);
                H5T.insert(type, "Units", 8, units_type);

                H5T.close(units_type);
                H5T.close(double_type);

                return type;
            }

            /// <summary>
            /// Saves the array only when the dataset is new or a complete save is pending. The
            /// spoolable array writes NumElements elements, so a snapshot writes only its own
            /// count.
            /// </summary>
            internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
            {
                H5DataTypeId type = null;
                H5DataSetId ds = null;

                try
                {
                    bool had_to_make_ds, has_different_tc;

                    ds = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 128*1, out type, out had_to_make_ds, out has_different_tc);

                    if ((had_to_make_ds == true) || (_must_save_data_completely == true))
                        this.AccuracyValues.SaveToHDF5Dataset(ds, type, this.NumElements);

                    // The pending flag is cleared even when nothing was written.
                    _must_save_data_completely = false;
                }
                finally
                {
                    if (type != null)
                        H5T.close(type);
                    if (ds != null)
                        H5D.close(ds);
                }
            }

            /// <summary>
            /// Starts with an empty array and lets it load the dataset's contents.
            /// </summary>
            internal AccuracyArray(H5DataSetId target)
            {
                this.AccuracyValues = SpoolableArrayFactory<single_accuracy_struct>.CreateWithCapacity(0);

                this.AccuracyValues.ReadFromHDF5Dataset(target);
            }
            #endregion data storage and retrieval

            /// <summary>
            /// The bounds check uses the backing array's current length, not NumElements.
            /// One-sided, so the element's value fills both high and low.
            /// </summary>
            public override void GetAccuracy(long index, out double high_accuracy, out double low_accuracy, out UnitEnum unit, out double units_scale)
            {
                if ((index < 0) || (index >= this.AccuracyValues.LongLength))
                {
                    throw new IndexOutOfRangeException("Index out of bounds on accuracy array.");
                }

                high_accuracy = low_accuracy = AccuracyValues[index].a;
                unit = AccuracyValues[index].u.unit;
                units_scale = AccuracyValues[index].u.scale;
            }

            #region JSON Deserialization constructors
            /// <summary>
            /// Rebuilds the array from a double array under _accuracyKey and one serialized unit
            /// under _unitsKey, pairing each value with that unit.
            /// </summary>
            protected AccuracyArray(ArgMap map)
                : base(map)
            {
                var data_map = (ArgMap)map.Get(ArgMapKey, null);

                var accuracy_data = (double[])data_map.Get(_accuracyKey);
                var units_data = (Units.UnitsSingle)Units.GetUnitsFromSerializedData(data_map.Get(_unitsKey));

                this.AccuracyValues = SpoolableArrayFactory<single_accuracy_struct>.CreateWithCapacity(accuracy_data.Length);

                for (long i = 0; i < accuracy_data.Length; i++)
                    this.AccuracyValues[i] = new single_accuracy_struct(accuracy_data[i], units_data.Unit);
            }
            /// <summary>
            /// Starts empty; Clone and GetSnapshot fill the array or replace it.
            /// </summary>
            protected AccuracyArray()
                : base()
            {
                this.AccuracyValues = SpoolableArrayFactory<single_accuracy_struct>.CreateWithCapacity(0);
            }
            /// <summary>
            /// Preallocates room for n elements.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            public AccuracyArray(long n)
            {
                this.AccuracyValues = SpoolableArrayFactory<single_accuracy_struct>.CreateWithCapacity(n);
            }
            #endregion JSON Deserialization constructors

            /// <summary>
            /// A capacity of 0 means the current length, and a capacity below the current length
            /// throws. Example: with 5 elements, 0 or 8 passes and 3 throws. The copy is made by
            /// appending this array's contents to the new item's empty array.
            /// </summary>
            public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
            {
                var a = num.Value;

                if (a == 0)
                    a = AccuracyValues.LongLength;

                if (a < AccuracyValues.LongLength)
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.METADATA_TOO_LOW_OF_CAPACITY, "Tried to clone an object but didn't reserve enough space for it.");

                var new_obj = new AccuracyArray();

                new_obj.AccuracyValues.Append(this.AccuracyValues);

                return new_obj;
            }

            /// <summary>
            /// Only another AccuracyArray can be appended; its elements go onto the end of this
            /// array.
            /// </summary>
            public override void Append(BVBundleItem item)
            {
                var item_to_append = item as AccuracyArray;
                if (item_to_append == null)
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.BUNDLE_DATA_INVALID, "Tried to append the wrong type of data to a accuracy array item.");

                this.AccuracyValues.Append(item_to_append.AccuracyValues);
            }

            /// <summary>
            /// Assumes other is an AccuracyArray. Values are compared element by element over this
            /// item's length. The unit and scale are compared only at element 0, which relies on
            /// all elements sharing one unit.
            /// </summary>
            internal override bool EqualsOtherData(BVBundleItem other)
            {
                var other_aaccuracy = (AccuracyArray)other;

                //Must have the same accuracy amount.
                for (long i = 0; i < AccuracyValues.LongLength; i++)
                    if (AccuracyValues[i].a != other_aaccuracy.AccuracyValues[i].a)
                        return false;
                if (AccuracyValues[0].u.unit != other_aaccuracy.AccuracyValues[0].u.unit)
                    return false;
                if (AccuracyValues[0].u.scale != other_aaccuracy.AccuracyValues[0].u.scale)
                    return false;

                return true;
            }


            /// <summary>
            /// Flattens the data to a double array plus the unit of element 0, the inverse of the
            /// ArgMap constructor. The loop runs to NumElements, so a snapshot serializes only its
            /// own count.
            /// </summary>
            internal override object GetSerializableData()
            {
                var ret = new ArgMap();
                var data_map = new ArgMap();

                var accuracy_data = new double[this.NumElements];
                for (long i = 0; i < this.NumElements; i++)
                    accuracy_data[i] = AccuracyValues[i].a;

                data_map.Add(_accuracyKey, accuracy_data);
                data_map.Add(_unitsKey, new Units.UnitsSingle(AccuracyValues[0].u).GetSerializableData());

                ret.Add(data_map);

                return ret;
            }

            /// <summary>
            /// Serializes elements from start_index up to, but not including, stop_index. The unit
            /// is added only to the chunk that starts at 0, so later chunks carry values alone.
            /// Example: start 0 and stop 3 give three values plus the unit; start 3 and stop 6 give
            /// three values only.
            /// </summary>
            internal override object GetSerializableData(long start_index, long stop_index)
            {
                var accuracy_data = new double[stop_index - start_index];

                for (long i = start_index; i < stop_index; i++)
                    accuracy_data[i - start_index] = AccuracyValues[i].a;

                var data_map = new ArgMap();
                var ret = new ArgMap();

                if (start_index == 0)
                {
                    data_map.Add(_unitsKey, new Units.UnitsSingle(AccuracyValues[0].u).GetSerializableData());
                    data_map.Add(_accuracyKey, accuracy_data);

                    ret.Add(data_map);

                    return ret;
                }
                else
                {
                    data_map.Add(_accuracyKey, accuracy_data);

                    ret.Add(data_map);

                    return ret;
                }
            }
        }

        //Scalar accuracy value with scalar units.
        [KeysAttribute("BVBundleAccuracy", "BVBundleAccuracyDoubleSided")]
        private class AccuracyDoubleSided : Accuracy
        {
            /// <summary>
            /// The high bound, low bound and unit are held together in one struct, which is copied
            /// in and out by value.
            /// </summary>
            private double_accuracy_struct _accuracy;
            public double_accuracy_struct AccuracyValue { get { return _accuracy; } }
            /// <summary>
            /// Marks this variant as two-sided.
            /// </summary>
            public override bool IsDoubleSided { get { return true; } }

            /// <summary>
            /// Only u's unit struct is stored; the UnitsSingle object itself is not kept.
            /// </summary>
            public AccuracyDoubleSided(double high, double low, Units.UnitsSingle u)
            {
                _accuracy.a_high = high;
                _accuracy.a_low = low;
                _accuracy.u = u.Unit;
            }

            #region BVBundleItem implementations

            /// <summary>
            /// The marshalled size of one two-sided struct.
            /// </summary>
            public override int SizeOfOneElement { get { return (Marshal.SizeOf(typeof(double_accuracy_struct))); } }

            public override long NumElements { get { return 1; } }

            public override bool IsArray { get { return false; } }

            /// <summary>
            /// Index 0 returns this instance. Any other index throws a DataManagerException, unlike
            /// AccuracySingle, which throws IndexOutOfRangeException.
            /// </summary>
            public override BVBundleItem ItemAtIndex(long index)
            {
                if (index != 0)
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.METADATA_INDEX_OUT_OF_BOUNDS, "Tried to get a scalar double-sided accuracy value with a non-zero index.");
                }

                return this;
            }

            #endregion BVBundleItem implementations

            #region data storage and retrieval
            /// <summary>
            /// A scalar snapshot is an independent copy made by Clone, which is then marked as a
            /// snapshot.
            /// </summary>
            internal override BVBundleItem GetSnapshot()
            {
                BVBundleItem snapshot = Clone();

                ((AccuracyDoubleSided)snapshot).SetSnapshotDataFrom(this);

                return snapshot;
            }

            /// <summary>
            /// The data lives in a field, so it is never reported as spooled.
            /// </summary>
            internal override bool AllDataHasBeenSpooledToDisk { get { return false; } }

            /// <summary>
            /// Compound type mirroring double_accuracy_struct: AccuracyHigh at 0, AccuracyLow at
            /// the size of a double (8), and Units at twice that (16). The total size is 16 plus
            /// the size of the units type.
            /// </summary>
            internal override H5DataTypeId GetHDF5DataType()
            {
                H5DataTypeId units_type = Units.GetHDF5DataTypeForClass();

                //Setup the array type using these two types.
                H5DataTypeId type = H5T.create(H5T.CreateClass.COMPOUND, 16 + H5T.getSize(units_type));

                H5DataTypeId double_type = H5T.copy(H5T.H5Type.IEEE_F64LE);
                H5T.setOrder(double_type, H5T.Order.LE);

                H5T.insert(type, "AccuracyHigh", 0, double_type);

                int dub_size = H5T.getSize(double_type);

                H5T.insert(type, "AccuracyLow", dub_size, double_type);
                H5T.insert(type, "Units", 2 * dub_size, units_type);

                H5T.close(units_type);
                H5T.close(double_type);

                return type;
            }

            /// <summary>
            /// Writes the one struct only for a new dataset or a pending complete save, and clears
            /// the flag inside that branch.
            /// </summary>
            internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
            {
                H5DataTypeId type = null;
                H5DataSetId ds = null;

                try
                {
                    bool had_to_make_ds, has_different_tc;

                    ds = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 0, out type, out had_to_make_ds, out has_different_tc);

                    if ((had_to_make_ds == true) || (_must_save_data_completely == true))
                    {
                        var data = new H5Array<double_accuracy_struct>(new[] { new double_accuracy_struct(AccuracyValue.a_high, AccuracyValue.a_low, AccuracyValue.u) });
                        H5D.write(ds, type, data);

                        _must_save_data_completely = false;
                    }
                }
                finally
                {
                    if (type != null)
                        H5T.close(type);
                    if (ds != null)
                        H5D.close(ds);
                }
            }

            /// <summary>
            /// Reads the dataset into a buffer sized by its dataspace and keeps the high bound, low
            /// bound and unit of element 0.
            /// </summary>
            internal AccuracyDoubleSided(H5DataSetId target)
            {
                var dataspace = H5D.getSpace(target);
                var type_id = GetHDF5DataType();

                var data = new double_accuracy_struct[H5S.getSimpleExtentNPoints(dataspace)];
                var data_array = new H5Array<double_accuracy_struct>(data);
                H5D.read(target, type_id, data_array);

                _accuracy.a_high = data[0].a_high;
                _accuracy.a_low = data[0].a_low;
                _accuracy.u = data[0].u;

                H5S.close(dataspace);
                H5T.close(type_id);
            }

            #endregion data storage and retrieval

            /// <summary>
            /// Only index 0 is valid. High and low come back as stored, with the unit and scale
            /// taken from the stored unit struct.
            /// </summary>
            public override void GetAccuracy(long index, out double high_accuracy, out double low_accuracy, out UnitEnum unit, out double units_scale)
            {
                if (index != 0)
                {
                    throw new IndexOutOfRangeException("Non-zero index on scalar accuracy value.");
                }

                high_accuracy = AccuracyValue.a_high;
                low_accuracy = AccuracyValue.a_low;
                unit = AccuracyValue.u.unit;
                units_scale = AccuracyValue.u.scale;
            }

            #region JSON Deserialization constructors
            /// <summary>
            /// _accuracyKey holds the high bound and _lowerAccuracyKey holds the low bound; both
            /// must unbox to double.
            /// </summary>
            protected AccuracyDoubleSided(ArgMap map)
                : base(map)
            {
                var data_map = (ArgMap)map.Get(ArgMapKey, null);

                _accuracy.a_high = (double)data_map.Get(_accuracyKey);
                _accuracy.a_low = (double)data_map.Get(_lowerAccuracyKey);
                _accuracy.u = ((Units.UnitsSingle)Units.GetUnitsFromSerializedData(data_map.Get(_unitsKey))).Unit;
            }

            protected AccuracyDoubleSided() : base() { }
            #endregion JSON Deserialization constructors

            /// <summary>
            /// Accepts a capacity of 0 or 1 only. The copy gets a new UnitsSingle built from the
            /// stored unit struct.
            /// </summary>
            public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
            {
                if (num.Value > 1)
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.METADATA_INDEX_OUT_OF_BOUNDS, "Tried to clone a scalar accuracy item with a capacity greater than 1.");

                return new AccuracyDoubleSided(AccuracyValue.a_high, AccuracyValue.a_low, new Units.UnitsSingle(AccuracyValue.u));
            }

            /// <summary>
            /// Scalars cannot grow, so appending always throws.
            /// </summary>
            public override void Append(BVBundleItem item)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.BUNDLE_DATA_INVALID, "Tried to append data onto a scalar accuracy object.");
            }

            /// <summary>
            /// The cast throws if other is not this variant. The high bound, the low bound and the
            /// unit must all match.
            /// </summary>
            internal override bool EqualsOtherData(BVBundleItem other)
            {
                var other_aaccuracy = (AccuracyDoubleSided)other;

                //Must have the same accuracy amount.
                if (AccuracyValue.a_high != other_aaccuracy.AccuracyValue.a_high)
                    return false;
                if (AccuracyValue.a_low != other_aaccuracy.AccuracyValue.a_low)
                    return false;

                //Must have the same units.
                if (AccuracyValue.u != other_aaccuracy.AccuracyValue.u)
                    return false;

                return true;
            }

            /// <summary>
            /// Writes high under _accuracyKey and low under _lowerAccuracyKey, with the unit
            /// serialized through a new UnitsSingle.
            /// </summary>
            internal override object GetSerializableData()
            {
                var ret = new ArgMap();
                var data_map = new ArgMap();
                data_map.Add(_accuracyKey, AccuracyValue.a_high);
                data_map.Add(_lowerAccuracyKey, AccuracyValue.a_low);
                data_map.Add(_unitsKey, new Units.UnitsSingle(AccuracyValue.u).GetSerializableData());
                ret.Add(data_map);

                return ret;
            }

            /// <summary>
            /// Sub-ranges exist only for the array variants.
            /// </summary>
            internal override object GetSerializableData(long start_index, long stop_index)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.METADATA_INDEX_OUT_OF_BOUNDS, "Tried to get a sub-array of accuracy data from a value that's not an array.");
            }
        }

        //Array accuracy value with a single unit object applied to all values.
        [KeysAttribute("BVBundleAccuracy", "BVBundleAccuracyDoubleSidedArray")]
        private class AccuracyDoubleSidedArray : Accuracy, IDisposable
        {
            /// <summary>
            /// Backing store of two-sided structs that all share one unit. A snapshot points at the
            /// same object, so only the non-snapshot owner disposes it.
            /// </summary>
            private ISpoolableDataArray<double_accuracy_struct> _accuracy;
            public ISpoolableDataArray<double_accuracy_struct> AccuracyValues { get { return _accuracy; } }

            public override bool IsDoubleSided { get { return true; } }

            /// <summary>
            /// True once no part of the array remains in the memory buffer.
            /// </summary>
            internal override bool AllDataHasBeenSpooledToDisk { get { return _accuracy.GetMemoryBufferSize() == 0; } }

            #region Disposable implementation
            /// <summary>
            /// Guards Dispose so the body runs at most once.
            /// </summary>
            private bool _disposed = false;

            /// <summary>
            /// The finalizer passes false, which only marks the object disposed and leaves the
            /// managed array alone.
            /// </summary>
            ~AccuracyDoubleSidedArray()
            { Dispose(false); }

            /// <summary>
            /// Only an explicit Dispose on a non-snapshot releases the array, because snapshots
            /// share it with their source. Errors from the array's own Dispose are swallowed, and
            /// the field is set to null after release.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (_disposed == false)
                {
                    if (disposing == true)
                    {
                        if (_is_snapshot == false)
                        {
                            try
                            {
                                if (_accuracy != null)
                                {
                                    _accuracy.Dispose();
                                    _accuracy = null;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    _disposed = true;
                }
            }
            #endregion Disposable implementation

            /// <summary>
            /// Builds a plain struct array first and hands it to the factory. low must have at
            /// least as many entries as high, and every element gets u's unit.
            /// </summary>
            public AccuracyDoubleSidedArray(double[] high, double[] low, Units.UnitsSingle u)
            {
                var accuracy_data = new double_accuracy_struct[high.Length];

                for (long i = 0; i < high.Length; i++)
                {
                    accuracy_data[i].a_high = high[i];
                    accuracy_data[i].a_low = low[i];
                    accuracy_data[i].u = u.Unit;
                }

                _accuracy = SpoolableArrayFactory<double_accuracy_struct>.CreateWithData(accuracy_data);
            }

            #region BVBundleItem implementations

            public override int SizeOfOneElement { get { return (Marshal.SizeOf(typeof(double_accuracy_struct))); } }

            /// <summary>
            /// Live items report the array's length. Snapshots report their own count, which can be
            /// smaller than the shared array.
            /// </summary>
            public override long NumElements { get { if (_is_snapshot == false) return AccuracyValues.LongLength; else return _snapshot_num_elements; } }

            public override bool IsArray { get { return true; } }

            /// <summary>
            /// Returns a new two-sided scalar built from element index.
            /// </summary>
            public override BVBundleItem ItemAtIndex(long index)
            {
                return new AccuracyDoubleSided(AccuracyValues[index].a_high, AccuracyValues[index].a_low, new Units.UnitsSingle(AccuracyValues[index].u));
            }

            #endregion BVBundleItem implementations

            #region data storage and retrieval

            /// <summary>
            /// Shares the backing array rather than copying it; this is why Dispose skips the
            /// release on snapshots.
            /// </summary>
            internal override BVBundleItem GetSnapshot()
            {
                var snapshot = new AccuracyDoubleSidedArray() { _accuracy = _accuracy };

                snapshot.SetSnapshotDataFrom(this);

                return snapshot;
            }

            /// <summary>
            /// Same layout as the scalar two-sided type: high at 0, low at the size of a double,
            /// and units at twice that.
            /// </summary>
            internal override H5DataTypeId GetHDF5DataType()
            {
                var units_type = Units.GetHDF5DataTypeForClass();

                var type = H5T.create(H5T.CreateClass.COMPOUND, 16 + H5T.getSize(units_type));

                var double_type = H5T.copy(H5T.H5Type.IEEE_F64LE);
                H5T.setOrder(double_type, H5T.Order.LE);

                H5T.insert(type, "AccuracyHigh", 0, double_type);
                H5T.insert(type, "AccuracyLow", H5T.getSize(double_type), double_type);
                H5T.insert(type, "Units", 2*H5T.getSize(double_type), units_type);

                H5T.close(units_type);
                H5T.close(double_type);

                return type;
            }

            /// <summary>
            /// Writes NumElements structs only for a new dataset or a pending complete save, and
            /// clears the flag afterwards in either case.
            /// </summary>
            internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
            {
                H5DataTypeId type = null;
                H5DataSetId ds = null;

                try
                {
                    bool had_to_make_ds, has_different_tc;

                    ds = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 128 * 1, out type, out had_to_make_ds, out has_different_tc);

                    if ((had_to_make_ds == true) || (_must_save_data_completely == true))
                        this.AccuracyValues.SaveToHDF5Dataset(ds, type, this.NumElements);

                    _must_save_data_completely = false;
                }
                finally
                {
                    if (type != null)
                        H5T.close(type);
                    if (ds != null)
                        H5D.close(ds);
                }
            }

            /// <summary>
            /// Starts with an empty array and fills it from the dataset.
            /// </summary>
            internal AccuracyDoubleSidedArray(H5DataSetId target)
            {
                this._accuracy = SpoolableArrayFactory<double_accuracy_struct>.CreateWithCapacity(0);

                this._accuracy.ReadFromHDF5Dataset(target);
            }
            #endregion data storage and retrieval

            /// <summary>
            /// Checks index against the backing array's length, then returns both stored bounds and
            /// the unit with its scale.
            /// </summary>
            public override void GetAccuracy(long index, out double high_accuracy, out double low_accuracy, out UnitEnum unit, out double units_scale)
            {
                if ((index < 0) || (index >= this.AccuracyValues.LongLength))
                {
                    throw new IndexOutOfRangeException("Index out of range on accuracy array");
                }

                high_accuracy = AccuracyValues[index].a_high;
                low_accuracy = AccuracyValues[index].a_low;
                unit = AccuracyValues[index].u.unit;
                units_scale = AccuracyValues[index].u.scale;
            }

            #region JSON Deserialization constructors
            /// <summary>
            /// Rebuilds the data from parallel high and low double arrays plus one unit shared by
            /// every element. The low array must be at least as long as the high one.
            /// </summary>
            protected AccuracyDoubleSidedArray(ArgMap map)
                : base(map)
            {
                var data_map = (ArgMap)map.Get(ArgMapKey, null);

                var accuracy_data = (double[])data_map.Get(_accuracyKey);
                var lower_accuracy_data = (double[])data_map.Get(_lowerAccuracyKey);
                var units_data = (Units.UnitsSingle)Units.GetUnitsFromSerializedData(data_map.Get(_unitsKey));

                var data = new double_accuracy_struct[accuracy_data.Length];

                for (long i = 0; i < accuracy_data.Length; i++)
                {
                    data[i].a_high = accuracy_data[i];
                    data[i].a_low = lower_accuracy_data[i];
                    data[i].u = units_data.Unit;
                }

                _accuracy = SpoolableArrayFactory<double_accuracy_struct>.CreateWithData(data);
            }
            /// <summary>
            /// Starts with an empty array; GetSnapshot replaces it with the shared one.
            /// </summary>
            protected AccuracyDoubleSidedArray()
                : base()
            {
                this._accuracy = SpoolableArrayFactory<double_accuracy_struct>.CreateWithCapacity(0);
            }
            /// <summary>
            /// Preallocates room for n elements; Clone uses this to reserve the requested capacity.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            public AccuracyDoubleSidedArray(long n)
            {
                this._accuracy = SpoolableArrayFactory<double_accuracy_struct>.CreateWithCapacity(n);
            }
            #endregion JSON Deserialization constructors

            /// <summary>
            /// A capacity of 0 means the current length, and anything below it throws. If
            /// allocating or appending fails, the half-built copy is disposed before the exception
            /// is rethrown, so its array is not left behind.
            /// </summary>
            public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
            {
                AccuracyDoubleSidedArray new_obj = null;

                var a = num.Value;

                if (a == 0)
                    a = AccuracyValues.LongLength;

                if (a < AccuracyValues.LongLength)
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.METADATA_TOO_LOW_OF_CAPACITY, "Tried to clone an object but didn't reserve enough space for it.");
                
                try
                {
                    new_obj = new AccuracyDoubleSidedArray(a);

                    new_obj._accuracy.Append(this._accuracy);
                }
                catch
                {
                    if (new_obj != null)
                        new_obj.Dispose();
                    throw;
                }

                return new_obj;
            }

            /// <summary>
            /// Only the same variant can be appended; its structs go onto the end of this array.
            /// </summary>
            public override void Append(BVBundleItem item)
            {
                var item_to_append = item as AccuracyDoubleSidedArray;
                if (item_to_append == null)
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.BUNDLE_DATA_INVALID, "Tried to append the wrong type of data to a accuracy array item.");

                this._accuracy.Append(item_to_append._accuracy);
            }

            /// <summary>
            /// Assumes other is this variant. Compares both bounds element by element over this
            /// item's length, and compares the unit at element 0 only, which relies on one shared
            /// unit.
            /// </summary>
            internal override bool EqualsOtherData(BVBundleItem other)
            {
                var other_aaccuracy = (AccuracyDoubleSidedArray)other;

                //Must have the same accuracy amount.
                for (long i = 0; i < AccuracyValues.LongLength; i++)
                {
                    if (AccuracyValues[i].a_high != other_aaccuracy.AccuracyValues[i].a_high)
                        return false;
                    if (AccuracyValues[i].a_low != other_aaccuracy.AccuracyValues[i].a_low)
                        return false;
                }

                //Must have the same units.
                if (AccuracyValues[0].u != other_aaccuracy.AccuracyValues[0].u)
                    return false;

                return true;
            }

            /// <summary>
            /// Splits the structs into parallel high and low arrays, up to NumElements, and stores
            /// the unit of element 0 once.
            /// </summary>
            internal override object GetSerializableData()
            {
                var ret = new ArgMap();
                var data_map = new ArgMap();

                var accuracy_data = new double[this.NumElements];
                var lower_accuracy_data = new double[this.NumElements];

                for (long i = 0; i < this.NumElements; i++)
                {
                    accuracy_data[i] = AccuracyValues[i].a_high;
                    lower_accuracy_data[i] = AccuracyValues[i].a_low;
                }

                data_map.Add(_accuracyKey, accuracy_data);
                data_map.Add(_lowerAccuracyKey, lower_accuracy_data);
                data_map.Add(_unitsKey, new Units.UnitsSingle(AccuracyValues[0].u).GetSerializableData());
                ret.Add(data_map);

                return ret;
            }

            /// <summary>
            /// Same range rule as AccuracyArray: stop_index is exclusive, and the unit is added
            /// only when start_index is 0. Example: start 4 and stop 6 give two high values and two
            /// low values, with no unit.
            /// </summary>
            internal override object GetSerializableData(long start_index, long stop_index)
            {
                var ret = new ArgMap();

                var accuracy_data = new double[stop_index - start_index];
                var lower_accuracy_data = new double[stop_index - start_index];

                for (long i = start_index; i < stop_index; i++)
                {
                    accuracy_data[i - start_index] = AccuracyValues[i].a_high;
                    lower_accuracy_data[i - start_index] = AccuracyValues[i].a_low ;
                }

                var data_map = new ArgMap();

                if (start_index == 0)
                {
                    data_map.Add(_unitsKey, new Units.UnitsSingle(AccuracyValues[0].u).GetSerializableData());
                    data_map.Add(_accuracyKey, accuracy_data);
                    data_map.Add(_lowerAccuracyKey, lower_accuracy_data);

                    ret.Add(data_map);

                    return ret;
                }
                else
                {
                    data_map.Add(_accuracyKey, accuracy_data);
                    data_map.Add(_lowerAccuracyKey, lower_accuracy_data);

                    ret.Add(data_map);

                    return ret;
                }
            }
        }

        //Array accuracy value with an array of units objects for each element.
        [KeysAttribute("BVBundleAccuracy", "BVBundleAccuracyArrayWithUnitsArray")]
        private class AccuracyArrayWithUnitsArray : Accuracy
        {
            /// <summary>
            /// Each struct carries its own unit. Unlike the shared-unit variants, every element's
            /// unit matters here.
            /// </summary>
            private ISpoolableDataArray<single_accuracy_struct> _accuracy;

            public ISpoolableDataArray<single_accuracy_struct> AccuracyValues { get { return _accuracy; } }
            
            public Units Units { get; set; }

            /// <summary>
            /// u[i] is read for each value, so u must be at least as long as a.
            /// </summary>
            public AccuracyArrayWithUnitsArray(double[] a, Units.UnitsSingle[] u)
            {
                _accuracy = SpoolableArrayFactory<single_accuracy_struct>.CreateWithCapacity(a.Length);

                for (long i = 0; i < a.Length; i++)
                {
                    _accuracy[i] = new single_accuracy_struct(a[i], u[i].Unit);
                }
            }

            /// <summary>
            /// Each UnitEnum is turned into a unit with scale 1.0.
            /// </summary>
            public AccuracyArrayWithUnitsArray(double[] a, UnitEnum[] u)
            {
                _accuracy = SpoolableArrayFactory<single_accuracy_struct>.CreateWithCapacity(a.Length);

                for (long i = 0; i < a.Length; i++)
                {
                    _accuracy[i] = new single_accuracy_struct(a[i], new Units.UnitsSingle(u[i], 1.0d).Unit);
                }
            }

            /// <summary>
            /// Takes element i's unit from the units array through ItemAtIndex; each item must be a
            /// UnitsSingle.
            /// </summary>
            public AccuracyArrayWithUnitsArray(double[] a, Units.UnitsArray u)
            {
                _accuracy = SpoolableArrayFactory<single_accuracy_struct>.CreateWithCapacity(a.Length);

                for (long i = 0; i < a.Length; i++)
                {
                    _accuracy[i] = new single_accuracy_struct(a[i], ((Units.UnitsSingle)u.ItemAtIndex(i)).Unit);
                }
            }

            #region BVBundleItem implementations

            public override int SizeOfOneElement { get { return (Marshal.SizeOf(typeof(single_accuracy_struct))); } }

            public override long NumElements { get { if (_is_snapshot == false) return AccuracyValues.LongLength; else return _snapshot_num_elements; } }

            public override bool IsArray { get { return true; } }

            /// <summary>
            /// Builds a new scalar from element index together with that element's own unit.
            /// </summary>
            public override BVBundleItem ItemAtIndex(long index)
            {
                return new AccuracySingle(AccuracyValues[index].a, new Units.UnitsSingle(AccuracyValues[index].u));
            }

            #endregion BVBundleItem implementations

            #region data storage and retrieval

            /// <summary>
            /// Leaves the spooled check to the backing array itself.
            /// </summary>
            internal override bool AllDataHasBeenSpooledToDisk { get { return _accuracy.AllDataHasBeenSpooledToDisk; } }

            /// <summary>
            /// Shares the backing array with this item instead of copying it.
            /// </summary>
            internal override BVBundleItem GetSnapshot()
            {
                var snapshot = new AccuracyArrayWithUnitsArray() { _accuracy = _accuracy };

                snapshot.SetSnapshotDataFrom(this);

                return snapshot;
            }

            /// <summary>
            /// One-sided compound type with the units member placed right after the double, at
            /// offset 8.
            /// </summary>
            internal override H5DataTypeId GetHDF5DataType()
            {
                var units_type = Keysight.BenchVue.DataManagerShared.Units.GetHDF5DataTypeForClass();

                var type = H5T.create(H5T.CreateClass.COMPOUND, 8 + H5T.getSize(units_type));

                var double_type = H5T.copy(H5T.H5Type.IEEE_F64LE);
                H5T.setOrder(double_type, H5T.Order.LE);

                H5T.insert(type, "Accuracy", 0, double_type);
                H5T.insert(type, "Units", H5T.getSize(double_type), units_type);

                H5T.close(units_type);
                H5T.close(double_type);

                return type;
            }

            /// <summary>
            /// Saves only for a new dataset or a pending complete save, and clears the flag
            /// afterwards.
            /// </summary>
            internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
            {
                H5DataTypeId type = null;
                H5DataSetId ds = null;

                try
                {
                    bool had_to_make_ds, has_different_tc;

                    ds = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 128 * 1, out type, out had_to_make_ds, out has_different_tc);

                    if ((had_to_make_ds == true) || (_must_save_data_completely == true))
                        this._accuracy.SaveToHDF5Dataset(ds, type, this.NumElements);

                    _must_save_data_completely = false;
                }
                finally
                {
                    if (type != null)
                        H5T.close(type);
                    if (ds != null)
                        H5D.close(ds);
                }
            }

            /// <summary>
            /// Starts with an empty array and fills it from the dataset.
            /// </summary>
            internal AccuracyArrayWithUnitsArray(H5DataSetId target)
            {
                this._accuracy = SpoolableArrayFactory<single_accuracy_struct>.CreateWithCapacity(0);
                this._accuracy.ReadFromHDF5Dataset(target);
            }
            #endregion data storage and retrieval

            /// <summary>
            /// One-sided, so the element's value fills both high and low, along with that element's
            /// own unit and scale.
            /// </summary>
            public override void GetAccuracy(long index, out double high_accuracy, out double low_accuracy, out UnitEnum unit, out double units_scale)
            {
                if ((index < 0) || (index >= this.AccuracyValues.LongLength))
                {
                    throw new IndexOutOfRangeException("Index out of range on accuracy array");
                }
                high_accuracy = low_accuracy = AccuracyValues[index].a;
                unit = AccuracyValues[index].u.unit;
                units_scale = AccuracyValues[index].u.scale;
            }

            #region JSON Deserialization constructors
            /// <summary>
            /// Here _unitsKey holds a serialized units collection. Element i takes the UnitsSingle
            /// at index i, so the collection must be at least as long as the value array.
            /// </summary>
            protected AccuracyArrayWithUnitsArray(ArgMap map)
                : base(map)
            {
                var data_map = (ArgMap)map.Get(ArgMapKey, null);

                var accuracy_data = (double[])data_map.Get(_accuracyKey);
                var units_data = Keysight.BenchVue.DataManagerShared.Units.GetUnitsFromSerializedData(data_map.Get(_unitsKey));

                _accuracy = SpoolableArrayFactory<single_accuracy_struct>.CreateWithCapacity(accuracy_data.Length);

                for (long i = 0; i < accuracy_data.Length; i++)
                    _accuracy[i] = new single_accuracy_struct(accuracy_data[i], ((Units.UnitsSingle)units_data.ItemAtIndex(i)).Unit);
            }
            /// <summary>
            /// Starts empty; GetSnapshot replaces the array with the shared one.
            /// </summary>
            protected AccuracyArrayWithUnitsArray()
                : base()
            {
                this._accuracy = SpoolableArrayFactory<single_accuracy_struct>.CreateWithCapacity(0);
            }
            /// <summary>
            /// Preallocates room for n elements; Clone reserves its capacity this way.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            public AccuracyArrayWithUnitsArray(long n)
            {
                this._accuracy = SpoolableArrayFactory<single_accuracy_struct>.CreateWithCapacity(n);
            }
            #endregion JSON Deserialization constructors

            /// <summary>
            /// A capacity of 0 means the current length, and anything less than the current length
            /// throws. The copy appends this array into a new one sized to that capacity.
            /// </summary>
            public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
            {
                var a = num.Value;

                if (a == 0)
                    a = AccuracyValues.LongLength;

                if (a < AccuracyValues.LongLength)
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.METADATA_TOO_LOW_OF_CAPACITY, "Tried to clone an object but didn't reserve enough space for it.");

                var new_obj = new AccuracyArrayWithUnitsArray(a);

                new_obj._accuracy.Append(this._accuracy);

                return new_obj;
            }

            /// <summary>
            /// Only the same variant can be appended.
            /// </summary>
            public override void Append(BVBundleItem item)
            {
                var item_to_append = item as AccuracyArrayWithUnitsArray;
                if (item_to_append == null)
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.BUNDLE_DATA_INVALID, "Tried to append the wrong type of data to a accuracy array item.");

                this._accuracy.Append(item_to_append._accuracy);
            }

            /// <summary>
            /// Assumes other is this variant. Compares the value and the unit at every index of
            /// this item, since each element's unit may differ.
            /// </summary>
            internal override bool EqualsOtherData(BVBundleItem other)
            {
                var other_aaccuracy = (AccuracyArrayWithUnitsArray)other;

                //Must have the same accuracy amount.
                for (long i = 0; i < AccuracyValues.LongLength; i++)
                {
                    if (AccuracyValues[i].a != other_aaccuracy.AccuracyValues[i].a)
                        return false;
                    if (AccuracyValues[i].u != other_aaccuracy.AccuracyValues[i].u)
                        return false;
                }

                return true;
            }

            /// <summary>
            /// Collects each element's unit into a UnitsSingle array and serializes them together
            /// as one units object from Units.CreateInstance, which is the form the ArgMap
            /// constructor expects.
            /// </summary>
            internal override object GetSerializableData()
            {
                var ret = new ArgMap();
                var data_map = new ArgMap();

                var accuracy_data = new double[this.NumElements];
                var units_data = new Units.UnitsSingle[NumElements];

                for (long i = 0; i < this.NumElements; i++)
                {
                    accuracy_data[i] = AccuracyValues[i].a;
                    units_data[i] = new Units.UnitsSingle(AccuracyValues[i].u);
                }

                data_map.Add(_accuracyKey, accuracy_data);
                data_map.Add(_unitsKey, Keysight.BenchVue.DataManagerShared.Units.CreateInstance(units_data).GetSerializableData());
                ret.Add(data_map);

                return ret;
            }

            /// <summary>
            /// Unlike the shared-unit variants, every chunk carries its units, one per element in
            /// the range [start_index, stop_index).
            /// </summary>
            internal override object GetSerializableData(long start_index, long stop_index)
            {
                var ret = new ArgMap();

                var accuracy_data = new double[stop_index - start_index];
                var units_data = new Units.UnitsSingle[stop_index - start_index];

                for (long i = start_index; i < stop_index; i++)
                {
                    accuracy_data[i - start_index] = AccuracyValues[i].a;
                    units_data[i - start_index] = new Units.UnitsSingle(AccuracyValues[i].u);
                }

                var data_map = new ArgMap();

                data_map.Add(_accuracyKey, accuracy_data);
                data_map.Add(_unitsKey, Keysight.BenchVue.DataManagerShared.Units.CreateInstance(units_data).GetSerializableData());

                ret.Add(data_map);

                return ret;
            }
        }

        /// <summary>
        /// Two-sided array in which every element has its own unit.
        /// </summary>
        [KeysAttribute("BVBundleAccuracy", "BVBundleAccuracyDoubleSidedArrayWithUnitsArray")]
        private class AccuracyDoubleSidedArrayWithUnitsArray : Accuracy, IDisposable
        {
            /// <summary>
            /// Backing store shared with snapshots; only the non-snapshot owner disposes it.
            /// </summary>
            private ISpoolableDataArray<double_accuracy_struct> _accuracy;

            public ISpoolableDataArray<double_accuracy_struct> AccuracyValues { get { return _accuracy; } }

            public override bool IsDoubleSided { get { return true; } }

            /// <summary>
            /// True once none of the array is held in memory.
            /// </summary>
            internal override bool AllDataHasBeenSpooledToDisk { get { return _accuracy.GetMemoryBufferSize() == 0; } }

            #region Disposable implementation
            private bool _disposed = false;

            /// <summary>
            /// Releases the array only on an explicit Dispose of a non-snapshot. Errors from that
            /// release are swallowed, and _disposed prevents a second release.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (_disposed == false)
                {
                    if (disposing == true)
                    {
                        if (_is_snapshot == false)
                        {
                            try
                            {
                                if (_accuracy != null)
                                {
                                    _accuracy.Dispose();
                                    _accuracy = null;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    _disposed = true;
                }
            }
            #endregion Disposable implementation

            #region JSON Deserialization constructors
            /// <summary>
            /// Reads parallel high and low arrays plus a units collection, and takes element i's
            /// unit from index i of that collection.
            /// </summary>
            protected AccuracyDoubleSidedArrayWithUnitsArray(ArgMap map)
                : base(map)
            {
                var data_map = (ArgMap)map.Get(ArgMapKey, null);

                var accuracy_data = (double[])data_map.Get(_accuracyKey);
                var lower_accuracy_data = (double[])data_map.Get(_lowerAccuracyKey);
                var units_data = Units.GetUnitsFromSerializedData(data_map.Get(_unitsKey));

                var data = new double_accuracy_struct[accuracy_data.Length];

                for (long i = 0; i < accuracy_data.Length; i++)
                {
                    data[i].a_high = accuracy_data[i];
                    data[i].a_low = lower_accuracy_data[i];
                    data[i].u = ((Units.UnitsSingle)units_data.ItemAtIndex(i)).Unit;
                }

                _accuracy = SpoolableArrayFactory<double_accuracy_struct>.CreateWithData(data);
            }
            /// <summary>
            /// Starts with an empty array; GetSnapshot replaces it with the shared one.
            /// </summary>
            protected AccuracyDoubleSidedArrayWithUnitsArray()
                : base()
            {
                this._accuracy = SpoolableArrayFactory<double_accuracy_struct>.CreateWithCapacity(0);
            }
            /// <summary>
            /// Preallocates room for n elements; Clone reserves its capacity this way.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
            public AccuracyDoubleSidedArrayWithUnitsArray(long n)
            {
                this._accuracy = SpoolableArrayFactory<double_accuracy_struct>.CreateWithCapacity(n);
            }
            #endregion JSON Deserialization constructors

            /// <summary>
            /// Shares the backing array instead of copying it.
            /// </summary>
            internal override BVBundleItem GetSnapshot()
            {
                var snapshot = new AccuracyDoubleSidedArrayWithUnitsArray() { _accuracy = _accuracy };

                snapshot.SetSnapshotDataFrom(this);

                return snapshot;
            }

            /// <summary>
            /// A capacity of 0 means the current length, and anything less throws. A failed
            /// allocation or append disposes the partial copy and then rethrows.
            /// </summary>
            public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
            {
                var a = num.Value;

                if (a == 0)
                    a = AccuracyValues.LongLength;

                if (a < AccuracyValues.LongLength)
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.METADATA_TOO_LOW_OF_CAPACITY, "Tried to clone an object but didn't reserve enough space for it.");

                AccuracyDoubleSidedArrayWithUnitsArray new_obj = null;

                try
                {
                    new_obj = new AccuracyDoubleSidedArrayWithUnitsArray(a);

                    new_obj._accuracy.Append(this._accuracy);

                    return new_obj;
                }
                catch
                {
                    if (new_obj != null)
                        new_obj.Dispose();
                    throw;
                }
            }

            /// <summary>
            /// Only the same variant can be appended; its structs go onto the end of this array.
            /// </summary>
            public override void Append(BVBundleItem item)
            {
                var item_to_append = item as AccuracyDoubleSidedArrayWithUnitsArray;
                if (item_to_append == null)
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.BUNDLE_DATA_INVALID, "Tried to append the wrong type of data to a accuracy array item.");

                this._accuracy.Append(item_to_append._accuracy);
            }

            /// <summary>
            /// Assumes other is this variant. Compares high, low and unit at every index of this
            /// item.
            /// </summary>
            internal override bool EqualsOtherData(BVBundleItem other)
            {
                var other_aaccuracy = (AccuracyDoubleSidedArrayWithUnitsArray)other;

                //Must have the same accuracy amount.
                for (long i = 0; i < AccuracyValues.LongLength; i++)
                {
                    if (AccuracyValues[i].a_high != other_aaccuracy.AccuracyValues[i].a_high)
                        return false;
                    if (AccuracyValues[i].a_low != other_aaccuracy.AccuracyValues[i].a_low)
                        return false;
                    if (AccuracyValues[i].u != other_aaccuracy.AccuracyValues[i].u)
                        return false;
                }

                return true;
            }

            /// <summary>
            /// Each u[i] is cast to UnitsSingle. low and u must be at least as long as high.
            /// </summary>
            public AccuracyDoubleSidedArrayWithUnitsArray(double[] high, double[] low, Units[] u)
            {
                _accuracy = SpoolableArrayFactory<double_accuracy_struct>.CreateWithCapacity(high.Length);

                for (long i = 0; i < high.Length; i++)
                {
                    _accuracy[i] = new double_accuracy_struct(high[i], low[i], ((Units.UnitsSingle)u[i]).Unit);
                }
            }

            /// <summary>
            /// Each UnitEnum gives a unit with scale 1.0.
            /// </summary>
            public AccuracyDoubleSidedArrayWithUnitsArray(double[] high, double[] low, UnitEnum[] u)
            {
                _accuracy = SpoolableArrayFactory<double_accuracy_struct>.CreateWithCapacity(high.Length);

                for (long i = 0; i < high.Length; i++)
                {
                    _accuracy[i] = new double_accuracy_struct(high[i], low[i], new Units.UnitsSingle(u[i], 1.0d).Unit);
                }
            }
            /// <summary>
            /// Reached from the factory when the unit reports IsArray. Element i takes the
            /// UnitsSingle at index i of u.
            /// </summary>
            public AccuracyDoubleSidedArrayWithUnitsArray(double[] high, double[] low, Units u)
            {
                _accuracy = SpoolableArrayFactory<double_accuracy_struct>.CreateWithCapacity(high.Length);

                for (long i = 0; i < high.Length; i++)
                {
                    _accuracy[i] = new double_accuracy_struct(high[i], low[i], ((Units.UnitsSingle)u.ItemAtIndex(i)).Unit);
                }
            }

            #region BVBundleItem implementations

            public override int SizeOfOneElement { get { return (Marshal.SizeOf(typeof(double_accuracy_struct))); } }

            public override long NumElements { get { if (_is_snapshot == false) return AccuracyValues.LongLength; else return _snapshot_num_elements; } }

            public override bool IsArray { get { return true; } }

            /// <summary>
            /// Returns a new two-sided scalar built from element index and its own unit.
            /// </summary>
            public override BVBundleItem ItemAtIndex(long index)
            {
                return new AccuracyDoubleSided(AccuracyValues[index].a_high, AccuracyValues[index].a_low, new Units.UnitsSingle(AccuracyValues[index].u));
            }

            #endregion BVBundleItem implementations

            #region data storage and retrieval
            /// <summary>
            /// Uses fixed offsets 0, 8 and 16 with the predefined little-endian double, which is
            /// the same layout as double_accuracy_struct. Only the units handle is closed here.
            /// </summary>
            internal override H5DataTypeId GetHDF5DataType()
            {
                var units_type = Keysight.BenchVue.DataManagerShared.Units.GetHDF5DataTypeForClass();

                //Setup the array type using these two types.
                H5DataTypeId type = H5T.create(H5T.CreateClass.COMPOUND, 16 + H5T.getSize(units_type));
                H5T.insert(type, "AccuracyHigh", 0, H5T.H5Type.IEEE_F64LE);
                H5T.insert(type, "AccuracyLow", 8, H5T.H5Type.IEEE_F64LE);
                H5T.insert(type, "Units", 16, units_type);
                H5T.close(units_type);

                return type;
            }

            /// <summary>
            /// Saves only for a new dataset or a pending complete save, and then clears the flag.
            /// </summary>
            internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
            {
                H5DataTypeId type = null;
                H5DataSetId ds = null;

                try
                {
                    bool had_to_make_ds, has_different_tc;

                    ds = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 100 * 1, out type, out had_to_make_ds, out has_different_tc);

                    if ((had_to_make_ds == true) || (_must_save_data_completely == true))
                        this._accuracy.SaveToHDF5Dataset(ds, type, this.NumElements);

                    _must_save_data_completely = false;
                }
                finally
                {
                    if (type != null)
                        H5T.close(type);
                    if (ds != null)
                        H5D.close(ds);
                }
            }

            /// <summary>
            /// Starts with an empty array and fills it from the dataset.
            /// </summary>
            internal AccuracyDoubleSidedArrayWithUnitsArray(H5DataSetId target)
            {
                this._accuracy = SpoolableArrayFactory<double_accuracy_struct>.CreateWithCapacity(0);
                this._accuracy.ReadFromHDF5Dataset(target);
            }
            #endregion data storage and retrieval

            /// <summary>
            /// Checks index against the backing array's length, then returns both bounds and that
            /// element's own unit and scale.
            /// </summary>
            public override void GetAccuracy(long index, out double high_accuracy, out double low_accuracy, out UnitEnum unit, out double units_scale)
            {
                if ((index < 0) || (index >= this.AccuracyValues.LongLength))
                    throw new IndexOutOfRangeException("Index out of range on accuracy array");

                high_accuracy = AccuracyValues[index].a_high;
                low_accuracy = AccuracyValues[index].a_low;
                unit = AccuracyValues[index].u.unit;
                units_scale = AccuracyValues[index].u.scale;
            }

            /// <summary>
            /// Splits the structs into parallel high and low arrays and serializes the per-element
            /// units as one collection.
            /// </summary>
            internal override object GetSerializableData()
            {
                var ret = new ArgMap();
                var data_map = new ArgMap();

                var accuracy_data = new double[this.NumElements];
                var lower_accuracy_data = new double[this.NumElements];
                var units_data = new Units.UnitsSingle[NumElements];

                for (long i = 0; i < this.NumElements; i++)
                {
                    accuracy_data[i] = AccuracyValues[i].a_high;
                    lower_accuracy_data[i] = AccuracyValues[i].a_low;
                    units_data[i] = new Units.UnitsSingle(AccuracyValues[i].u);
                }

                data_map.Add(_accuracyKey, accuracy_data);
                data_map.Add(_lowerAccuracyKey, lower_accuracy_data);
                data_map.Add(_unitsKey, Units.CreateInstance(units_data).GetSerializableData());
                ret.Add(data_map);

                return ret;
            }

            /// <summary>
            /// Every chunk carries high values, low values and units for [start_index, stop_index).
            /// For example, start 2 and stop 5 give three of each.
            /// </summary>
            internal override object GetSerializableData(long start_index, long stop_index)
            {
                var ret = new ArgMap();

                var accuracy_data = new double[stop_index - start_index];
                var lower_accuracy_data = new double[stop_index - start_index];
                var units_data = new Units.UnitsSingle[stop_index - start_index];

                for (long i = start_index; i < stop_index; i++)
                {
                    accuracy_data[i - start_index] = AccuracyValues[i].a_high;
                    lower_accuracy_data[i - start_index] = AccuracyValues[i].a_low;
                    units_data[i - start_index] = new Units.UnitsSingle(AccuracyValues[i].u);
                }

                var data_map = new ArgMap();

                data_map.Add(_accuracyKey, accuracy_data);
                data_map.Add(_lowerAccuracyKey, lower_accuracy_data);
                data_map.Add(_unitsKey, Units.CreateInstance(units_data).GetSerializableData());

                ret.Add(data_map);

                return ret;
            }
        }

        #endregion inner classes
    }
}
