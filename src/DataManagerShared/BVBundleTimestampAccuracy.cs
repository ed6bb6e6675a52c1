using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Numerics;
using csmatio;


using Keysight.CommunicationsFabric.Protocol;
using ArgMap = Keysight.CommunicationsFabric.Protocol.ArgMap;

using HDF5DotNet;


namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// These are classes relating to accuracies of timestamps.
    /// </summary>
    [Keys(new string[]{"BVBundleTimestampAccuracy"})]
    public abstract class TimestampAccuracy : Accuracy
    {
        // These are the keys inside the nested map of a serialized accuracy. They hold the
        // accuracy value (the high value in the double-sided form), the units, and the low value
        // used only by the double-sided form.
        protected const String _timestampAccuracyKey = "BVBundleTimestampAccuracy";
        protected const String _timestampUnitsKey    = "BVBundleTimestampAccuracyUnits";
        protected const String _timestampLowerAccuracyKey = "BVBundleTimestampLowerAccuracy";

        /// <summary>
        /// Gets the type of one element. A type of <see cref="TimestampAccuracy"/> or a derived class type. Overridden from <see cref="BVBundleItem.TypeOfOneElement"/>
        /// </summary>
        /// <value>Returns <see cref="TimestampAccuracy"/></value>
        public override Type TypeOfOneElement { get { return typeof(TimestampAccuracy); } }

        /// <summary>
        /// Creates the object from a serialized <see cref="ArgMap"/>. This is an abstract class, so the return object will be one of the subclasses.
        /// </summary>
        /// <param name="p">The ArgMap.</param>
        protected TimestampAccuracy(ArgMap p) : base(p) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="TimestampAccuracy"/> class.
        /// </summary>
        protected TimestampAccuracy() { }

        /// <summary>
        /// Creates a single accuracy item from an accuracy value and units scale.
        /// </summary>
        /// <param name="a">The accuracy. If this is meant for both positive and negative directions, then this should be twice some +/- bound. If instead the values are only meant for positive values, then make it be the positive bound.</param>
        /// <param name="u">The units, in the form of a <see cref="Units.UnitsSingle"/> object.</param>
        public static TimestampAccuracy CreateInstance(Double a, Units.UnitsSingle u)
        {
            // Always a TimestampAccuracySingle. Following the parameter note, a symmetric bound of
            // +/-0.5 is passed as 1.0.
            return new TimestampAccuracySingle(a, u);
        }

        /// <summary>
        /// Creates a single accuracy item from two accuracy values and a units scale.
        /// </summary>
        /// <param name="h">The accuracy of the higher direction.</param>
        /// <param name="l">The accuracy of the lower direction.</param>
        /// <param name="u">The units, in the form of a <see cref="Units.UnitsSingle"/> object.</param>
        public static TimestampAccuracy CreateInstance(Double h, Double l, Units.UnitsSingle u)
        {
            // Always a TimestampAccuracyDoubleSided, which keeps the high and low values apart.
            return new TimestampAccuracyDoubleSided(h, l, u);
        }

        /// <summary>
        /// A class for when you have an accuracy with the same value in either direction, and units that represent a scale.
        /// </summary>
        [Keys(new string[]{"BVBundleTimestampAccuracy", "BVBundleTimestampAccuracySingle"})]
        class TimestampAccuracySingle : TimestampAccuracy
        {
            /// <summary>
            /// Gets the AccuracyValue. This is an accuracy for both positive and negative directions.
            /// </summary>
            /// <value>The accuracy.</value>
            public Double AccuracyValue { get; set; }

            /// <summary>
            /// Gets the units.
            /// </summary>
            /// <value>The units.</value>
            public Units.UnitsSingle Unit { get; set; }

            // Stores the value and units as given, with no check on range or sign.
            public TimestampAccuracySingle(Double v, Units.UnitsSingle u)
            {
                AccuracyValue = v;
                Unit = u;
            }

            /// <summary>
            /// Gets the size of one element. In this class, we have one accuracy and its associated units. Overridden from <see cref="BVBundleItem.SizeOfOneElement"/>
            /// </summary>
            /// <value>The size of one element in bytes.</value>
            public override Int32 SizeOfOneElement { get { return sizeof(Double) + Unit.SizeOfOneElement; } }

            /// <summary>
            /// Gets the number of elements in this object. Here, 1. Overridden from <see cref="BVBundleItem.NumElements"/>
            /// </summary>
            /// <value>1.</value>
            public override Int64 NumElements { get { return 1; } }

            /// <summary>
            /// Gets a value indicating whether this instance is an array. Overridden from <see cref="BVBundleItem.IsArray"/>
            /// </summary>
            /// <value><c>true</c> if this instance is array; otherwise, <c>false</c>.</value>
            public override Boolean IsArray { get { return false; } }

            /// <summary>
            /// Gets the item at the specified index. Overridden from <see cref="BVBundleItem.ItemAtIndex"/>
            /// </summary>
            /// <returns>The item at the index.</returns>
            /// <param name="index">The only valid value is zero, or the operation throws an error.</param>
            public override BVBundleItem ItemAtIndex(Int64 index)
            {
                // Index 0 returns this instance itself, not a copy.
                if (index != 0)
                {
                    throw new IndexOutOfRangeException("Tried to get a scalar timestamp accuracy value with a non-zero index.");
                }
                else
                {
                    return this;
                }
            }

            /// <summary>
            /// Gets a value indicating whether all data has been spooled to disk. For this class here, we always return false because we don't spool to disk.
            /// </summary>
            /// <value>Always false.</value>
            internal override bool AllDataHasBeenSpooledToDisk { get { return false; } }

            /// <summary>
            /// Initializes a new instance of the <see cref="TimestampAccuracySingle"/> class.
            /// </summary>
            /// <param name="map">The <see cref="ArgMap"/> containing a serialized accuracy.</param>
            protected TimestampAccuracySingle(ArgMap map) : base(map)
            {
                // The value lives in a nested ArgMap stored under ArgMapKey. It must be a boxed
                // Double, because unboxing any other numeric type throws InvalidCastException.
                var internal_map = (ArgMap)(map.Get(ArgMapKey));
                this.AccuracyValue = (Double)(internal_map.Get(_timestampAccuracyKey));
                this.Unit =  (Units.UnitsSingle)Units.GetUnitsFromSerializedData(internal_map.Get(_timestampUnitsKey));
            }

            internal override H5DataTypeId GetHDF5DataType()
            {
                // The compound has a Double at offset 0 followed by the units compound at offset
                // 8. The layout must match single_accuracy_struct, which is read and written with
                // it. The caller owns the returned handle and must close it, as the HDF5
                // constructor below does.
                H5DataTypeId units_type = Units.GetHDF5DataTypeForClass();
                H5DataTypeId accuracy = H5T.create(H5T.CreateClass.COMPOUND, sizeof(Double) + H5T.getSize(units_type));
                H5T.insert(accuracy, "TimestampAccuracy", 0, H5T.H5Type.NATIVE_DOUBLE);
                H5T.insert(accuracy, "TimestampAccuracyUnits", sizeof(Double), units_type);
                H5T.close(units_type);
                return accuracy;
            }

            // Writes only when the dataset reports changed data or a full save was requested, and
            // clears the flag after writing. Handles are closed in finally even if the write
            // throws.
            internal override void SaveToHDF5Group(H5GroupId target, Boolean append = false)
            {
                H5DataTypeId stringType = null;
                H5DataSetId dset = null;

                try
                {
                    Boolean data_changed;
                    Boolean attributes_changed;
                    dset = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 128, out stringType, out data_changed, out attributes_changed);

                    if (data_changed || _must_save_data_completely)
                    {
                        // NumElements is 1, so this array has exactly one entry.
                        single_accuracy_struct[] accuracies = new single_accuracy_struct[NumElements];

                        accuracies[0].a = AccuracyValue;
                        // Only Unit.Unit is stored. On load it is passed back to the UnitsSingle
                        // constructor.
                        accuracies[0].u = Unit.Unit;

                        H5Array<single_accuracy_struct> chunk = new H5Array<single_accuracy_struct>(accuracies);

                        H5D.write(dset, stringType, chunk);

                        _must_save_data_completely = false;
                    }
                }
                finally
                {
                    if(stringType != null)
                    {
                        H5T.close(stringType);
                    }
                    if(dset != null)
                    {
                        H5D.close(dset);
                    }
                }
            }

            internal TimestampAccuracySingle(H5DataSetId target)
            {
                H5DataSpaceId dataspace = H5D.getSpace(target);
                H5DataTypeId type = GetHDF5DataType();

                // Reads every point but keeps only the first, so an empty dataset makes t[0]
                // throw. Both handles are closed before the fields are set.
                single_accuracy_struct[] t = new Accuracy.single_accuracy_struct[H5S.getSimpleExtentNPoints(dataspace)];
                H5Array<single_accuracy_struct> h5_timestamp = new H5Array<Accuracy.single_accuracy_struct>(t);

                H5D.read(target, type, h5_timestamp);

                H5S.close(dataspace);
                H5T.close(type);

                this.AccuracyValue = t[0].a;
                this.Unit = new Units.UnitsSingle(t[0].u);
            }

            /// <summary>
            /// Gets the accuracy and units at the specified index. Overridden from <see cref="TimestampAccuracy.GetAccuracy"/>
            /// </summary>
            /// <param name="index">Index. This must be 0 or we throw an error.</param>
            /// <param name="high_accuracy">High accuracy. In this case, we have a scalar, so the value is constant over the whole array.</param>
            /// <param name="low_accuracy">Low accuracy. In this case, this is the same as the high accuracy.</param>
            /// <param name="unit">The type of units in a <see cref="UnitEnum"/>.</param>
            /// <param name="units_scale">The scale of the units.</param>
        public override void GetAccuracy(Int64 index, out Double high_accuracy, out Double low_accuracy, out UnitEnum unit, out Double units_scale)
            {
                if (index != 0)
                {
                    throw new IndexOutOfRangeException("Non-zero index on scalar accuracy value.");
                }

                // The accuracy is symmetric, so high and low both report AccuracyValue. Units come
                // from index 0 of Unit.
                high_accuracy = low_accuracy = AccuracyValue;
                Unit.GetUnit(0, out unit, out units_scale);
            }

            /// <summary>
            /// Gets a snapshot of this object. Overridden from <see cref="BVBundleItem.GetSnapshot"/>
            /// </summary>
            /// <returns>The snapshot.</returns>
            internal override BVBundleItem GetSnapshot()
            {
                // Clone copies the value, so later changes to AccuracyValue on the source do not
                // reach the snapshot.
                BVBundleItem result = this.Clone();
                ((TimestampAccuracySingle)result).SetSnapshotDataFrom(this);
                return result;
            }

            /// <summary>
            /// Clone this object into an object of same type. Overridden from <see cref="Accuracy.Clone"/>
            /// </summary>
            /// <returns>The clone.</returns>
            /// <param name="num">Ignored.</param>
            public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
            {
                // The num argument is ignored, because a scalar clone always holds one value.
                return new TimestampAccuracySingle(AccuracyValue, Unit);
            }

            /// <summary>
            /// This is not a valid operation because this object is a scalar. Overridden from <see cref="BVBundleItem.Append"/>
            /// </summary>
            /// <param name="item">The value.</param>
            public override void Append(BVBundleItem item)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DMEBundleAppnedWrongDataType, "Tried to append data onto a scalar timestamp accuracy object.");
            }

            internal override Boolean EqualsOtherData(BVBundleItem other)
            {
                // Other must be a TimestampAccuracySingle or the cast throws. Values are compared
                // with !=, so two NaN accuracies never compare equal.
                TimestampAccuracySingle other_val = (TimestampAccuracySingle)other;
                if (other_val.AccuracyValue != this.AccuracyValue)
                {
                    return false;
                }
                if (!this.Unit.EqualsOtherData(other_val.Unit))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// This gets the internal object data that is to be sent and saved. Overridden from <see cref="BVBundleItem.GetSerializableData()"/>
            /// </summary>
            /// <returns>The serializable data object. This is a dictionary of accuracy and units, which are themselves ArgMaps.</returns>
            internal override object GetSerializableData()
            {
                // The nested map uses the same keys the ArgMap constructor reads. The units go in
                // as their own serialized form.
                ArgMap result = new ArgMap();
                ArgMap sub = new ArgMap();
                sub.Add(_timestampAccuracyKey, AccuracyValue);
                sub.Add(_timestampUnitsKey, Unit.GetSerializableData());
                result.Add(sub);
                return result;
            }

            /// <summary>
            /// This returns a segment of the serializable data, in the form of a serializable object. This supports behavior
            /// like spooled or partial loading of data. Overridden from <see cref="BVBundleItem.GetSerializableData()"/>
            /// </summary>
            /// <returns>The serializable data.</returns>
            /// <param name="start_index">Ignored.</param>
            /// <param name="stop_index">Ignored.</param>
            internal override object GetSerializableData(Int64 start_index, Int64 stop_index)
            {
                // This should not ever happen, timestamps are scalars
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DMEBundleGetTimestampSerializableSlice, "Tried to get a sub-array of accuracy data from a value that's not an array.");
            }
        }

        /// <summary>
        /// A class for when you have an accuracy with different values in each direction, plus associated units.
        /// </summary>
        [Keys(new string[]{"BVBundleTimestampAccuracy", "BVBundleTimestampAccuracyDoubleSided"})]
        class TimestampAccuracyDoubleSided : TimestampAccuracy
        {
            /// <summary>
            /// Gets the positive accuracy value.
            /// </summary>
            /// <value>The accuracy.</value>
            public Double AccuracyHighValue { get; set; }

            /// <summary>
            /// Gets the negative accuracy value.
            /// </summary>
            /// <value>The accuracy (negative, so could be thought "more negative".</value>
            public Double AccuracyLowValue { get; set; }

            /// <summary>
            /// Gets the units.
            /// </summary>
            /// <value>The units.</value>
            public Units.UnitsSingle Unit { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="TimestampAccuracyDoubleSided"/> class.
            /// </summary>
            /// <param name="high">The physical accuracy added onto a trace, in the positive direction.</param>
            /// <param name="low">The physical accuracy added onto a trace, in the negative direction.</param>
            /// <param name="u">The units, in the form of a single a <see cref="Units.UnitsSingle"/> type.</param>
            public TimestampAccuracyDoubleSided(Double high, Double low, Units.UnitsSingle u)
            {
                // High and low are stored as given. Nothing checks their signs or which one is
                // larger.
                AccuracyHighValue = high;
                AccuracyLowValue = low;
                Unit = u;
            }

            /// <summary>
            /// Gets the size of one element. In this class, we have two accuracies and their associated units. Overridden from <see cref="BVBundleItem.SizeOfOneElement"/>
            /// </summary>
            /// <value>The size of one element in bytes.</value>
            public override Int32 SizeOfOneElement { get { return sizeof(Double) * 2 + Unit.SizeOfOneElement; } }

            /// <summary>
            /// Gets the number of elements in this object. Here, 1. Overridden from <see cref="BVBundleItem.NumElements"/>
            /// </summary>
            /// <value>1.</value>
            public override Int64 NumElements { get { return 1; } }

            /// <summary>
            /// Gets a value indicating whether this instance is an array. Overridden from <see cref="BVBundleItem.IsArray"/>
            /// </summary>
            /// <value><c>true</c> if this instance is array; otherwise, <c>false</c>.</value>
            public override Boolean IsArray { get { return false; } }

            /// <summary>
            /// Gets the item at the specified index. Overridden from <see cref="BVBundleItem.ItemAtIndex"/>
            /// </summary>
            /// <returns>The item at the index, in our case this is always the same object because it's a scalar.</returns>
            /// <param name="index">The only valid value is zero, or the operation throws an error.</param>
            public override BVBundleItem ItemAtIndex(Int64 index)
            {
                if (index != 0)
                {
                    throw new IndexOutOfRangeException("Tried to get a scalar double-sided timestamp accuracy with a non-zero index.");
                }
                else
                {
                    // Index 0 returns this instance itself, not a copy.
                    return this;
                }
            }

            /// <summary>
            /// Gets a value indicating whether all data has been spooled to disk. For this class here, we always return false because we don't spool to disk.
            /// </summary>
            /// <value>Always false.</value>
            internal override bool AllDataHasBeenSpooledToDisk { get { return false; } }

            // Uses the same nested-map layout as the single form, plus the lower-accuracy key.
            // Both values must be boxed Doubles or the unboxing casts throw.
            protected TimestampAccuracyDoubleSided(ArgMap map) : base(map)
            {
                var internal_map = (ArgMap)(map.Get(ArgMapKey));
                this.AccuracyHighValue = (Double)(internal_map.Get(_timestampAccuracyKey));
                this.AccuracyLowValue = (Double)(internal_map.Get(_timestampLowerAccuracyKey));
                Unit =  (Units.UnitsSingle)Units.GetUnitsFromSerializedData(internal_map.Get(_timestampUnitsKey));
            }

            internal override H5DataTypeId GetHDF5DataType()
            {
                H5DataTypeId units_type = Units.GetHDF5DataTypeForClass();
                // The compound has high at offset 0, low at offset 8 and the units compound at
                // offset 16. It must match double_accuracy_struct. The caller owns and closes the
                // returned handle.
                H5DataTypeId accuracy = H5T.create(H5T.CreateClass.COMPOUND, sizeof(Double)*2 + H5T.getSize(units_type));
                H5T.insert(accuracy, "TimestampAccuracyHigh", 0, H5T.H5Type.NATIVE_DOUBLE);
                H5T.insert(accuracy, "TimestampAccuracyLow", sizeof(Double), H5T.H5Type.NATIVE_DOUBLE);
                H5T.insert(accuracy, "TimestampAccuracyUnits", sizeof(Double)*2, units_type);
                H5T.close(units_type);
                return accuracy;
            }

            // Follows the same save rule as the single form: write only when data changed or a
            // full save is requested, clear the flag after writing, and close the handles in
            // finally.
            internal override void SaveToHDF5Group(H5GroupId target, Boolean append = false)
            {
                H5DataTypeId stringType = null;
                H5DataSetId dset = null;

                try
                {
                    Boolean data_changed;
                    Boolean attributes_changed;
                    dset = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 0, out stringType, out data_changed, out attributes_changed);

                    if (data_changed || _must_save_data_completely)
                    {
                        // NumElements is 1, so exactly one struct is written.
                        double_accuracy_struct[] accuracies = new double_accuracy_struct[NumElements];

                        accuracies[0].a_high = AccuracyHighValue;
                        accuracies[0].a_low = AccuracyLowValue;
                        accuracies[0].u = Unit.Unit;

                        H5Array<double_accuracy_struct> chunk = new H5Array<double_accuracy_struct>(accuracies);

                        H5D.write(dset, stringType, chunk);

                        _must_save_data_completely = false;
                    }
                }
                finally
                {
                    if(stringType != null)
                    {
                        H5T.close(stringType);
                    }
                    if(dset != null)
                    {
                        H5D.close(dset);
                    }
                }
            }

            internal TimestampAccuracyDoubleSided(H5DataSetId target)
            {
                H5DataSpaceId dataspace = H5D.getSpace(target);
                H5DataTypeId type = GetHDF5DataType();

                // Reads every point but keeps only the first, so an empty dataset throws on t[0].
                double_accuracy_struct[] t = new Accuracy.double_accuracy_struct[H5S.getSimpleExtentNPoints(dataspace)];
                H5Array<double_accuracy_struct> h5_timestamp = new H5Array<Accuracy.double_accuracy_struct>(t);

                H5D.read(target, type, h5_timestamp);

                this.AccuracyHighValue = t[0].a_high;
                this.AccuracyLowValue = t[0].a_low;
                this.Unit = new Units.UnitsSingle(t[0].u);

                H5S.close(dataspace);
                H5T.close(type);
            }

            /// <summary>
            /// Gets the accuracy and units at the specified index. Overridden from <see cref="TimestampAccuracy.GetAccuracy"/>
            /// </summary>
            /// <param name="index">Index. This must be 0 or we throw an error.</param>
            /// <param name="high_accuracy">High accuracy. In this case, we have a scalar, so the value is constant over the whole array, and we return AccuracyHighValue.</param>
            /// <param name="low_accuracy">Low accuracy. In this case, AccuracyLowValue.</param>
            /// <param name="unit">The type of units in a <see cref="UnitEnum"/>.</param>
            /// <param name="units_scale">The scale of the units.</param>
        public override void GetAccuracy(Int64 index, out Double high_accuracy, out Double low_accuracy, out UnitEnum unit, out Double units_scale)
            {
                // Index must be 0. High and low are reported separately, and units come from index
                // 0 of Unit.
                if (index != 0)
                {
                    throw new IndexOutOfRangeException("Non-zero index on scalar accuracy value.");
                }

                high_accuracy = AccuracyHighValue;
                low_accuracy = AccuracyLowValue;
                Unit.GetUnit(0, out unit, out units_scale);
            }

            /// <summary>
            /// Gets a snapshot of this object. Overridden from <see cref="BVBundleItem.GetSnapshot"/>
            /// </summary>
            /// <returns>The snapshot.</returns>
            internal override BVBundleItem GetSnapshot()
            {
                // Clone copies both values, so the snapshot keeps them as they were when taken.
                BVBundleItem result = this.Clone();
                ((TimestampAccuracyDoubleSided)result).SetSnapshotDataFrom(this);
                return result;
            }

            /// <summary>
            /// Clone this object into an object of same type. Overridden from <see cref="Accuracy.Clone"/>
            /// </summary>
            /// <returns>The clone.</returns>
            /// <param name="num">Ignored.</param>
            public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
            {
                // The num argument is ignored, because a scalar clone always holds one value.
                return new TimestampAccuracyDoubleSided(AccuracyHighValue, AccuracyLowValue, Unit);
            }

            /// <summary>
            /// This is not a valid operation because this object is a scalar. Overridden from <see cref="BVBundleItem.Append"/>
            /// </summary>
            /// <param name="item">The value.</param>
            public override void Append(BVBundleItem item)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DMEBundleGetTimestampSerializableSlice, "Tried to append data onto a scalar timestamp accuracy object.");
            }

            internal override Boolean EqualsOtherData(BVBundleItem other)
            {
                TimestampAccuracyDoubleSided other_val = (TimestampAccuracyDoubleSided)other;
                // Both values and the units must match. Doubles are compared exactly, so a NaN
                // value never equals another NaN.
                if (other_val.AccuracyHighValue != this.AccuracyHighValue)
                {
                    return false;
                }
                if (other_val.AccuracyLowValue != this.AccuracyLowValue )
                {
                    return false;
                }
                if (!this.Unit.EqualsOtherData(other_val.Unit))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// This gets the internal object data that is to be sent and saved. Overridden from <see cref="BVBundleItem.GetSerializableData()"/>
            /// </summary>
            /// <returns>The serializable data object. This is a dictionary of accuracy and units, which are themselves ArgMaps.</returns>
            internal override object GetSerializableData()
            {
                ArgMap result = new ArgMap();
                ArgMap sub = new ArgMap();
                // The high value goes under the plain accuracy key, and the ArgMap constructor
                // reads it back from there as AccuracyHighValue.
                sub.Add(_timestampAccuracyKey, AccuracyHighValue);
                sub.Add(_timestampLowerAccuracyKey, AccuracyLowValue);
                sub.Add(_timestampUnitsKey, Unit.GetSerializableData());
                result.Add(sub);
                return result;
            }

            /// <summary>
            /// This returns a segment of the serializable data, in the form of a serializable object. This supports behavior
            /// like spooled or partial loading of data. Overridden from <see cref="BVBundleItem.GetSerializableData()"/>
            /// </summary>
            /// <returns>The serializable data.</returns>
            /// <param name="start_index">Ignored.</param>
            /// <param name="stop_index">Ignored.</param>
            internal override object GetSerializableData(Int64 start_index, Int64 stop_index)
            {
                // This should not ever happen, timestamps are scalars
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DMEBundleGetTimestampSerializableSlice, "Tried to get a sub-array of timestamp accuracy data from a value that's not an array.");
            }
        }
    }

    /// <summary>
    /// This class is for annotating points on a trace. Currently, the Begin, End, Span, and Center markers are serialized differently because they need to be draggable in the client.
    /// </summary>
    [Serializable]
    public struct TraceAnnotationStruct
    {
        /// <summary>
        /// An annotation must have an ID, this is the marker ID.
        /// </summary>
        public Int32 Id;
        /// <summary>
        /// Id of annotation category (Begin, End, etc.)  The client annotation controls defines this mapping.
        /// </summary>
        public Int32 CategoryId;
        /// <summary>
        /// The note about the annotation. 
        /// </summary>
        public String Note;
        /// <summary>
        /// The annotation. This is the index in the trace.  
        /// This should be between zero and the number of points - 1.  Negative numbers indicate the annotation is in time 
        /// rather than relative to the trace data index.  
        /// Because it's of type <see cref="Int64"/> ,we can represent any index in even the biggest traces possible.
        /// For instance, if the user wants to annotate point 237, but they have an MSO with 6,000,000 records,
        /// we can still annotate just fine.
        /// </summary>
        public Int64 DataIndex;
        /// <summary>
        /// The timestamp when the marker was moved or modified. This is excluded from the serialized message.
        /// </summary>
        [NonSerialized]
        public Timestamp.TimestampSingle LastEdit;
   
        /// <summary>
        /// DataIndex is stored unchecked. Following the field's rule, a negative value means a
        /// position in time rather than a trace index.
        /// </summary>
        public TraceAnnotationStruct(int id, int category_id, String note, Int64 i, Timestamp.TimestampSingle last_edit)
        {
            this.Note = note;
            this.DataIndex = i;
            this.Id = id;
            this.CategoryId = category_id;
            this.LastEdit = last_edit;
        }

        public TraceAnnotationStruct(int id, int category_id, String note, Int64 i, DateTime last_edit)
        {
            this.Note = note;
            this.DataIndex = i;
            this.Id = id;
            this.CategoryId = category_id;
            // CreateInstance(DateTime) always returns a TimestampSingle, so this cast holds.
            this.LastEdit = (Timestamp.TimestampSingle)Timestamp.CreateInstance(last_edit);
        }
    }
}
