/*
 * Gives every typed data item one backing store, a spoolable array of T, and builds storage,
 * copying, slicing, conversion and HDF5 saving on top of it. New items of the concrete type are
 * made by reflection. Clone calls a constructor taking (the same type, AllocLengthDataType); the
 * other factories call an AllocLengthDataType constructor and then swap in their own array.
 * Snapshots share the array with the item they came from and keep a fixed length, so Dispose
 * leaves a snapshot's array alone. Arithmetic throws unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Base of the data items that keep their values in a spoolable array of T. A subclass gives
    /// the element conversions, the arithmetic and the HDF5 type; this class keeps, copies, slices,
    /// serializes and saves the array.
    /// </summary>
    public abstract class GenericDataItemBase<T> : BVDataItem
    {
        /// <summary>
        /// Holds all element values. Snapshots can share it, so replacing or disposing it affects
        /// them.
        /// </summary>
        protected internal ISpoolableDataArray<T> _theData;

        protected GenericDataItemBase() : this(new T[0])
        {
        }

        protected GenericDataItemBase(T[] d)
        {
            _theData = SpoolableArrayFactory<T>.CreateWithData(d, MIN_ELEMENTS_TO_ALLOCATE);
        }

        /// <summary>n copies of d.</summary>
        protected GenericDataItemBase(T d, long n) : this(Enumerable.Repeat(d, (int)n).ToArray())
        {
        }

        /// <summary>Keeps d itself, without copying.</summary>
        protected GenericDataItemBase(ISpoolableDataArray<T> d)
        {
            _theData = d;
        }

        protected GenericDataItemBase(AllocLengthDataType n)
        {
            _theData = SpoolableArrayFactory<T>.CreateWithAllocLengthDataType(n);
        }

        /// <summary>
        /// Copy with room for num elements; 0 means the other's length, and fewer than that throws.
        /// </summary>
        protected GenericDataItemBase(GenericDataItemBase<T> other, AllocLengthDataType num = default(AllocLengthDataType))
        {
            // For example, if other holds 5 elements: num 0 gives room for 5, num 8 gives room for
            // 8 with 5 copied, and num 3 throws.
            long n = num.Value == 0 ? other.NumElements : num.Value;
            if (n < other.NumElements)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.kCloneBundleItemIsNotLongEnough, "Tried to clone an object but didn't reserve enough space for it.");
            _theData = SpoolableArrayFactory<T>.CreateWithCapacity(n);
            if (other.NumElements > 0)
                _theData.Append(other.GetDataAt(0, other.NumElements));
        }

        /// <summary>The subclass reads its values from the map after this runs.</summary>
        protected GenericDataItemBase(ArgMap p) : base(p)
        {
        }

        public T this[long n]
        {
            get { return _theData[n]; }
            set { _theData[n] = value; }
        }

        /// <summary>Elements start_index up to stop_index (exclusive).</summary>
        private T[] GetDataAt(long start_index, long stop_index)
        {
            // A stop before start gives an empty array rather than a negative size.
            T[] ret = new T[Math.Max(0, stop_index - start_index)];
            for (long i = 0; i < ret.LongLength; i++)
                ret[i] = _theData[start_index + i];
            return ret;
        }

        /// <summary>A new item of this item's own type holding d.</summary>
        private GenericDataItemBase<T> CreateOfThisType(ISpoolableDataArray<T> d)
        {
            // The concrete type needs a constructor taking one AllocLengthDataType, public or not.
            // The array that constructor builds is disposed at once and replaced by d.
            GenericDataItemBase<T> ret = (GenericDataItemBase<T>)Activator.CreateInstance(GetType(),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { new AllocLengthDataType(0) }, null);
            ret._theData.Dispose();
            ret._theData = d;
            return ret;
        }

        public override Type TypeOfOneElement { get { return typeof(T); } }
        /// <summary>
        /// A snapshot reports the length recorded when it was taken, so elements appended later to
        /// the shared array stay hidden from it.
        /// </summary>
        public override long NumElements { get { return _is_snapshot ? _snapshot_num_elements : _theData.NumElements; } }
        public override bool IsArray { get { return NumElements > 1; } } // as BVVariantArray and BVAutoIndex: one element is a scalar
        internal override bool IsCalculatedData { get { return false; } }
        internal override bool AllDataHasBeenSpooledToDisk { get { return _theData.AllDataHasBeenSpooledToDisk; } }

        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        {
            // Needs a constructor of the concrete type taking (that type, AllocLengthDataType),
            // such as the protected copy constructor of BVDoubleArray.
            return (BVBundleItem)Activator.CreateInstance(GetType(),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this, num }, null);
        }

        public override BVDataItem GetNewEmptyClone(long initial_capacity)
        {
            // The new item is empty but of the same concrete type, so Append(item, index) can fill
            // it with converted values.
            return CreateOfThisType(SpoolableArrayFactory<T>.CreateWithCapacity(initial_capacity));
        }

        /// <summary>The snapshot shares the array and keeps the length it has now.</summary>
        internal override BVBundleItem GetSnapshot()
        {
            // The snapshot and this item point at the same array. SetSnapshotDataFrom also links
            // their save flags.
            GenericDataItemBase<T> ret = CreateOfThisType(_theData);
            ret.SetSnapshotDataFrom(this);
            return ret;
        }

        public override void Append(BVBundleItem item)
        {
            // The types must be exactly equal; a derived or base type is rejected.
            if (item.GetType() != GetType())
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.CannotAppendThisTypeOfItemToDataItemError,
                    "Tried to append the wrong type of data to a " + GetType().ToString() + " data item.");
            GenericDataItemBase<T> other = (GenericDataItemBase<T>)item;
            // Copies the other item's elements; from a snapshot, only those within its recorded
            // length.
            _theData.Append(other.GetDataAt(0, other.NumElements));
        }

        public override void Append(IBVDataItemReadOnly item, long index)
        {
            object o = item.GetItemAsObject(index);
            // Values of another type go through Convert.ChangeType, which throws when no
            // conversion exists. For example, a double 2.6 appended to an item of long values
            // becomes 3, because Convert rounds rather than truncates.
            _theData.Append(new T[] { o is T ? (T)o : (T)Convert.ChangeType(o, typeof(T)) });
        }

        internal override bool EqualsOtherData(BVBundleItem other)
        {
            GenericDataItemBase<T> o = other as GenericDataItemBase<T>;
            // Items of a different type or length are unequal. Values are compared with
            // EqualityComparer<T>.Default, so two double NaN values count as equal.
            if (o == null || o.GetType() != GetType() || o.NumElements != NumElements)
                return false;
            for (long i = 0; i < NumElements; i++)
                if (!EqualityComparer<T>.Default.Equals(this[i], o[i]))
                    return false;
            return true;
        }

        public override string GetItemAsString(long n = 0)
        {
            return Convert.ToString(this[n]);
        }

        public override BVBundleItem ItemAtIndex(long index)
        {
            return GetIndexRange(index, index);
        }

        public override BVDataItem GetIndexRange(long start, long stop)
        {
            return CreateOfThisType(GetIndexRange<T>(start, stop, _theData));
        }

        public override BVDataItem Trim(ISpoolableDataArray<bool> trim_array)
        {
            return CreateOfThisType(Trim<T>(trim_array, _theData));
        }

        internal override object GetDataArrayAsObject()
        {
            // Returns the live array, not a copy.
            return _theData;
        }

        internal override ISpoolableDataArray<U> GetDataAsSpoolableDataArray<U>()
        {
            // Returns the backing array itself, not a copy. It throws typeMismatch when that array
            // is not an ISpoolableDataArray<U>.
            ISpoolableDataArray<U> ret = _theData as ISpoolableDataArray<U>;
            if (ret == null)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.typeMismatch,
                    "A " + GetType().Name + " does not hold " + typeof(U).Name + " values.");
            return ret;
        }

        internal override object GetSerializableData()
        {
            return GetSerializableData(0, NumElements);
        }

        internal override object GetSerializableData(long start_index, long stop_index)
        {
            // Returns a new T[] copy, not the live array.
            return GetDataAt(start_index, stop_index);
        }

        internal override bool CanAcceptDataWithoutMemoryThrashing(long elementsToAccept)
        {
            return _theData.CanAcceptDataWithoutMemoryThrashing(elementsToAccept);
        }

        internal override void SpoolAllDataToDiskImmediately()
        {
            _theData.RespondToMemoryReleaseEvent();
        }

        /// <summary>Arithmetic is only defined by the subclasses that override it.</summary>
        internal override BVDataItem AddTo(BVDataItem d) { throw NoArithmetic(); }
        internal override BVDataItem Subtract(BVDataItem d) { throw NoArithmetic(); }
        internal override BVDataItem Multiply(BVDataItem d) { throw NoArithmetic(); }
        internal override BVDataItem DivideBy(BVDataItem d) { throw NoArithmetic(); }

        private DataManagerException NoArithmetic()
        {
            return new DataManagerException(DataManagerException.ErrorNumberEnum.typeMismatch, "Cannot do arithmetic with a " + GetType().Name + ".");
        }

        #region HDF5

        /// <summary>
        /// Creates the dataset (extendable in chunks unless the size is constant; an existing one of
        /// that name is opened instead) and writes the values. The caller closes the returned dataset.
        /// </summary>
        internal override H5DataSetId SaveToHDF5Dataset(H5FileOrGroupId target, string name, bool data_is_constant_size = false, bool IviCompatible = false)
        {
            H5DataSpaceId dataspace = null;
            H5DataTypeId type = null;
            H5PropertyListId link = null, dscpl = null, access = null;
            H5DataSetId dataset = null;
            try
            {
                type = GetHDF5DataType();
                if (data_is_constant_size)
                {
                    // A fixed-size dataset has one dimension of exactly NumElements.
                    dataspace = H5S.create_simple(1, new long[] { NumElements });
                }
                else
                {
                    // A maximum size of -1 means unlimited, so later appends can extend the
                    // dataset. HDF5 allows this only with chunked layout, hence the chunks of 1024
                    // elements.
                    dataspace = H5S.create_simple(1, new long[] { NumElements }, new long[] { -1 });
                    link = H5P.create(H5P.PropertyListClass.LINK_CREATE);
                    dscpl = H5P.create(H5P.PropertyListClass.DATASET_CREATE);
                    access = H5P.create(H5P.PropertyListClass.DATASET_ACCESS);
                    H5P.setChunk(dscpl, new long[] { 1024 });
                }
                try
                {
                    dataset = data_is_constant_size ? H5D.create(target, name, type, dataspace)
                                                    : H5D.create(target, name, type, dataspace, link, dscpl, access);
                }
                catch (H5DcreateException)
                {
                    // When a dataset of that name already exists, it is opened and written with
                    // the type and size it already has.
                    dataset = H5D.open(target, name);
                }
                // An empty item creates the dataset but writes no values.
                if (NumElements > 0)
                    _theData.SaveToHDF5Dataset(dataset, type, NumElements);
            }
            finally
            {
                // Everything except the dataset is closed here, even on failure. The dataset stays
                // open for the caller.
                if (dataspace != null) H5S.close(dataspace);
                if (type != null) H5T.close(type);
                if (dscpl != null) H5P.close(dscpl);
                if (access != null) H5P.close(access);
                if (link != null) H5P.close(link);
            }
            // Reached only when creating and writing succeeded.
            if (!IviCompatible)
                AddArgmapKeyToHDF5Dataset(dataset);
            return dataset;
        }

        internal override void AppendToHDF5Dataset(H5FileOrGroupId target, string name, bool resave_completely)
        {
            H5DataSetId dataset;
            try
            {
                // Any failure to open, not just a missing dataset, falls back to a full save under
                // the same name.
                dataset = H5D.open(target, name);
            }
            catch
            {
                // Not there (or unreadable): save it anew.
                H5D.close(SaveToHDF5Dataset(target, name));
                // SaveToHDF5Dataset returns the dataset open, so it is closed before returning.
                return;
            }
            try
            {
                // The array receives resave_completely and the current length, and decides what to
                // write.
                _theData.AppendToHDF5Dataset(dataset, resave_completely, NumElements);
            }
            finally
            {
                H5D.close(dataset);
            }
        }

        internal override void ReadFromHDF5Dataset(H5DataSetId dataset)
        {
            _theData.ReadFromHDF5Dataset(dataset);
        }

        #endregion

        /// <summary>
        /// The array is released whether disposing is true or false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // A snapshot shares its array with the item it was taken from.
            if (!_is_snapshot && _theData != null)
                _theData.Dispose();
        }
    }
}
