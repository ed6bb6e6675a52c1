using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Derived class representing an array of BVVariant's. Note that this is an object array
    /// in the most generic example. The main DataManagerBundle will recognize the derived
    /// data type and know how to keep track of it for you
    /// </summary>
    [Keys("BVBundleData", "BVVariantArrayData")]
    [ContainedType(typeof(BVVariant))]  /* this is used for discovery */
    class BVVariantArray : BVDataItem
    {
        /// <summary>
        /// For allocating more memory in this array class, we don't want to allocate just one
        /// more element, because then we'd have to copy the data converting over and over.
        /// instead, we allocate them in large chunks, 64 at a time (a 64 "page size"). That way,
        /// we know we will have 64 consecutive elements available before we need to reallocate and
        /// copy again.
        /// </summary>
        private const int NUM_OBJECTS_TO_ALLOCATE_AT_ONE_TIME = 64;

        /// <summary>
        /// This is where we will hold the array of variants
        /// </summary>
        private BVVariant[] _theData;

        /// <summary>
        /// Quick access to see how many elements are stored in here.
        /// </summary>
        private long _num_elements;

        /// <summary>
        /// This constructor initializes that array with the one initial element
        /// passed in.
        /// </summary>
        /// <param name="s"></param>
        public BVVariantArray(BVVariant s)
        {
            // A full 64-slot chunk is allocated, so 63 appends fit before the first reallocation.
            _theData = new BVVariant[NUM_OBJECTS_TO_ALLOCATE_AT_ONE_TIME];

            _theData[0] = s;
            _num_elements = 1;
        }

        /// <summary>
        /// This constructor initializes that array with the one initial element
        /// passed in.
        /// </summary>
        /// <param name="s"></param>
        public BVVariantArray(BVVariant[] s)
        {
            // The caller's array is adopted without copying, so later writes by the caller show
            // through. Its whole Length counts as elements, and with no spare capacity the next
            // Append reallocates.
            _theData = s;
            _num_elements = _theData.Length;
        }

        public BVVariantArray() 
        {
            // There is no capacity at all, and _num_elements keeps its default of zero. The first
            // Append grows the array to 64 slots.
            _theData = new BVVariant[0];
        }

        public BVVariantArray(long initial_capacity)
        {
            // Capacity is reserved but no element is counted yet. A negative capacity throws when
            // the array is allocated.
            _theData = new BVVariant[initial_capacity];
            _num_elements = 0;
        }

        protected BVVariantArray(BVVariantArray other, AllocLengthDataType num = default(AllocLengthDataType))
        {
            // The array is sized exactly to the element count. Every slot gets its own wrapper
            // through BVVariant.Copy, while the content objects are shared. The num argument is
            // not used.
            _theData = new BVVariant[other.NumElements];
            for (long i = 0; i < other.NumElements; i++)
            {
                _theData[i] = BVVariant.Copy(other._theData[i]);
            }

            _num_elements = other._num_elements;
        }
        
        public BVVariantArray(ArgMap p) : base(p)
        {
            // The map holds an ArgList stored under this class's key, one variant map per element,
            // as written by GetSerializableData. An entry that is not an ArgMap reaches the
            // BVVariant constructor as null.
            ArgList list = (ArgList)p.Get(BVBundleItem.ArgMapKeyForClass(this.GetType()));
            BVVariant[] variantArray = new BVVariant[list.Count];
            
            for(int i=0; i < list.Count; i++)
            {
                variantArray[i] = new BVVariant(list.Get(i) as ArgMap);
            }

            _theData = variantArray;
            _num_elements = this._theData.Length;
        }

        /// <summary>
        /// This accessor will return the variant stored at the index n. If
        /// you access an element past the end of the array, an ArgumentException
        /// is thrown.
        /// NOTE - watch out for readonly access to this member variable if you are
        /// using a subset of the data. Even though this is readonly, the member
        /// function used to subset the data will return a copy of a readonly subset
        /// in order to preserve readonly access to the underlying data.
        /// </summary>
        public BVVariant this[long n]
        {
            get
            {
                // Only the upper bound is checked, and it is checked against the element count
                // rather than the capacity, so spare slots stay hidden. A negative n is passed
                // straight to the array and throws IndexOutOfRangeException.
                if (n >= _num_elements) {
                    throw new ArgumentException("Tried to index into a BVVariantArray item with an index that's too big.");
                }
                return _theData[n];
            }
       }

        #region dataaccessors

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override System.Numerics.Complex GetItemAsComplex(long n = 0)
        {
            try
            {
                // The value is unboxed directly, so only a stored Complex succeeds. Any other
                // content, or a bad index, silently returns zero.
                return (System.Numerics.Complex)this[n].ContentValue;
            }
            catch
            {
                return default(System.Numerics.Complex);
            }
        }


        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override double GetItemAsDouble(long n = 0)
        {
            try
            {
                // Convert accepts any IConvertible content, so an int or long converts as the
                // getters below do. A failure returns 0 instead of throwing.
                return Convert.ToDouble(this[n].ContentValue);
            }
            catch
            {
                return (double)0;
            }
        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override float GetItemAsFloat(long n = 0)
        {
            try
            {
                // Convert accepts any IConvertible content and parses strings with the current
                // culture. A failure returns 0 instead of throwing.
                return Convert.ToSingle(this[n].ContentValue);
            }
            catch
            {
                return (float)0;
            }
        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override int GetItemAsInt(long n = 0)
        {
            try
            {
                return Convert.ToInt32(this[n].ContentValue);
            }
            catch
            {
                return (int)0;
            }
        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override long GetItemAsLong(long n = 0)
        {
            try
            {
                return Convert.ToInt64(this[n].ContentValue);
            }
            catch
            {
                return (long)0;
            }
        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override object GetItemAsObject(long n = 0)
        {
            // The variant itself is returned, not its ContentValue.
            return (object)this[n];
        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override BVVariant GetItemAsVariant(long n = 0)
        {
            return this[n];
        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override MinMaxAvgDataPoint GetItemAsMinMaxAvgDataPoint(long n = 0)
        {
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.CannotTurnThisDataTypeIntoMinMaxAvgDataPointStructError,
                "Cannot turn a BVVariant into a min/max/avg value");
        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override string GetItemAsString(long n = 0)
        {
            try
            {
                // Convert.ToString gives "" for null content and otherwise the content's own
                // ToString. The catch also turns a bad index into "".
                return System.Convert.ToString(this[n].ContentValue);
            }
            catch
            {
                return "";
            }
        }
        #endregion

        #region concreteMethodOverrideImplementation

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override BVDataItem GetNewEmptyClone(long initial_capacity)
        {
            return new BVVariantArray(initial_capacity);
        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override BVDataItem GetIndexRange(long start, long stop)
        {
            // The stop index is inclusive and both ends are clamped. With 10 elements, start -3
            // and stop 20 become 0 and 9, giving 10 copies. A stop of start - 1 gives an empty
            // result.
            if (NumElements == 0) {
                return new BVVariantArray();
            }
            if (start < 0) {
                start = 0;
            } if (start >= NumElements) {
                // If the start index is past the range of this data item, then
                // return an empty data item with no length and no capacity here
                return new BVVariantArray();
            } if (stop >= NumElements) {
                stop = NumElements - 1;
            }
            BVVariant[] read = new BVVariant[stop - start + 1];
            for (long i = start; i <= stop; i++) {
                read[i - start] = BVVariant.Copy(this[i]);
            }

            return new BVVariantArray(read);
        }

        /// <summary>
        /// Override for the formal parent class Trim method
        /// </summary>
        /// <param name="trim_array"></param>
        /// <returns></returns>
        public override BVDataItem Trim(ISpoolableDataArray<bool> trim_array)
        {
            // The kept entries are counted first so the result is sized exactly. True positions
            // are kept in order: a mask of {true, false, true} over [a, b, c] gives copies of a
            // and c.
            long found = 0;
            foreach (bool b in trim_array) {
                if (b) {
                    found++;
                }
            }
            BVVariant[] build_result = new BVVariant[found];
            long o = 0;
            for (long i = 0; i < trim_array.LongLength; i++) {
                if (trim_array[i]) {
                    build_result[o++] = BVVariant.Copy(this._theData[i]);
                }
            }
            return new BVVariantArray(build_result);

        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override long NumElements
        {
            get { return _num_elements; }
        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override System.Type TypeOfOneElement
        {
            get { return typeof(BVVariant); }
        }


        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override bool IsArray
        {
            // A single element counts as a scalar. Only two or more elements make this an array.
            get { return NumElements > 1; }
        }


        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        public override int SizeOfOneElement
        {
            // This is a fixed nominal size, not measured from the contents.
            get { return 100; }
        }

        /// <summary>
        /// Variant arrays are never generated calculations
        /// </summary>
        internal override bool IsCalculatedData
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// So far, BVVariantArrays are always in RAM
        /// </summary>
        internal override bool AllDataHasBeenSpooledToDisk
        {
            get
            {
                return false;
            }
        }

        public override BVBundleItem ItemAtIndex(long index)
        {
            // The stored variant is wrapped without copying, inside a fresh 64-slot array. The
            // index is only limited by the capacity of _theData.
            return new BVVariantArray(_theData[index]);
        }
        #endregion

        #region copyingAndCloning
        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        internal override ISpoolableDataArray<T> GetDataAsSpoolableDataArray<T>()
        {
            throw new DataManagerException(
                    DataManagerException.ErrorNumberEnum.CannotTurnThisDataTypeIntoMinMaxAvgDataPointStructError,
                    "Cannot return BVVariant as spoolable data array");
        }

        /// <summary>
        /// see base class for an explanation
        /// </summary>
        /// <returns></returns>
        internal override BVBundleItem GetSnapshot()
        {
            // The snapshot shares _theData with this array. The array constructor counts the full
            // Length, so the initializer resets the count to the live total and keeps spare slots
            // hidden. Later appends here write past the snapshot's count, and a reallocation
            // detaches the two arrays.
            BVVariantArray array = new BVVariantArray(_theData)
            {
                _num_elements = this._num_elements
            };

            array.SetSnapshotDataFrom(this);
            return array;
        }
        #endregion

        internal override bool EqualsOtherData(BVBundleItem other)
        {
            if (!(other is BVVariantArray))
            {
                return false;
            }
            if (other.NumElements != NumElements)
            {
                return false;
            }

            for (long i = 0; i < NumElements; i++)
            {
                // != uses BVVariant's operator, so this compares the variants the way
                // BVVariant.Equals does.
                if (this[i] != ((BVVariantArray)other)[i])
                {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// see base class for an explanation
        /// </summary>
        /// <returns></returns>
        internal override object GetDataArrayAsObject()
        {
            // The new array is exactly NumElements long, which trims any spare capacity. The
            // variants in it are shared, not copied.
            BVVariant[] variants = new BVVariant[this.NumElements];
            for (long i = 0; i < this.NumElements; i++)
            {
                variants[i] = this[i];
            }
            return variants;
        }

        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        {
            // The backing array is shared with this instance, and no variants are copied.
            return new BVVariantArray(_theData)
            {
                _num_elements = this._num_elements
            };
        }

        /// <summary>
        /// Make sure this data array contains at least a certain number of items. If it does not,
        /// then allocate more data space as needed
        /// </summary>
        /// <param name="num_items"></param>
        private void MakeSureDataArrayContainsAtLeast(long num_items)
        {
            // If we already have allocated enough space in the array, then we don't have to do anything here
            if (num_items <= _theData.Length) {
                // Existing capacity is enough, so nothing is moved. Append relies on this early
                // return to keep the array it already indexes.
                return;
            }

            // Let's copy all the data we currently have into a new array that is large enough to hold
            // all of it. Since the data arrays will sometimes grow in chunks, let's make our new array
            // at an increased length we know will contain the item
            long alloc_diff = num_items - _theData.Length;
            // Growth comes in whole 64-slot chunks, rounded up. Going from 64 slots to a need of
            // 200 gives a shortfall of 136, which is 2 chunks plus a remainder of 8, so 3 chunks
            // and a new length of 256.
            long num_chunks_to_alloc = alloc_diff / NUM_OBJECTS_TO_ALLOCATE_AT_ONE_TIME;
            if (alloc_diff % NUM_OBJECTS_TO_ALLOCATE_AT_ONE_TIME > 0) {
                num_chunks_to_alloc++;
            }

            BVVariant[] new_data_array = new BVVariant[_theData.Length + num_chunks_to_alloc * NUM_OBJECTS_TO_ALLOCATE_AT_ONE_TIME];
            Array.Copy(_theData, new_data_array, _theData.Length);

            _theData = new_data_array;
        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        /// <param name="item"></param>
        /// <param name="index"></param>
        public override void Append(IBVDataItemReadOnly item, long index)
        {
            MakeSureDataArrayContainsAtLeast(_num_elements + 1);
            // The index refers to a position in item, not in this array. The variant it returns is
            // stored without copying.
            _theData[_num_elements] = item.GetItemAsVariant(index);
            _num_elements++;
        }

        /// <summary>
        /// Append a data item to this one
        /// </summary>
        /// <param name="item"></param>
        public override void Append(BVBundleItem item)
        {
            // The runtime type must match exactly, so derived types are rejected too.
            if (!item.GetType().Equals(this.GetType()))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.CannotAppendThisTypeOfItemToDataItemError,
                    "Tried to append the wrong type of data to a " + this.GetType().ToString() + " data item.");
            }

            // Room for every incoming element is ensured before any slot is written.
            MakeSureDataArrayContainsAtLeast(_num_elements + item.NumElements + 1);

            for (long i = _num_elements; i < (_num_elements + item.NumElements); i++)
            {
                // The source index runs from 0 to item.NumElements - 1. Each incoming variant gets
                // its own wrapper through Copy.
                _theData[i] = BVVariant.Copy(((BVVariantArray)item)[i-_num_elements]);
            }
            _num_elements += item.NumElements;
        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        /// <returns></returns>
        internal override object GetSerializableData()
        {
            ArgList p_array = new ArgList();
            for (long i = 0; i < this.NumElements; i++) {
                // This is the list format that the ArgMap constructor reads back.
                p_array.Add(this[i].ToArgMap());
            }
            return p_array;
        }

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        /// <param name="start_index"></param>
        /// <param name="stop_index"></param>
        /// <returns></returns>
        internal override object GetSerializableData(long start_index, long stop_index)
        {
            // The range follows GetIndexRange: the stop index is inclusive, out-of-range ends are
            // clamped, and the elements are copied.
            return GetIndexRange(start_index, stop_index).GetSerializableData();
        }

        #region HDFfileManagement

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        /// <param name="elementsToAccept"></param>
        /// <returns></returns>
        internal override bool CanAcceptDataWithoutMemoryThrashing(long elementsToAccept)
        {
            // The comparison is strict, so exactly filling the capacity reports false. For
            // example, 60 elements in 64 slots accepting 4 gives 64 < 64.
            return (NumElements + elementsToAccept < _theData.Length);
        }

        /// <summary>
        /// Writes out all data from the data array immediately. In this case,
        /// there is no such thing as writing out data to disk immediately.
        /// </summary>
        internal override void SpoolAllDataToDiskImmediately()
        {
            return;
        }
        #endregion

        /// <summary>
        /// see parent class for an explanation
        /// </summary>
        /// <returns></returns>
        internal override HDF5DotNet.H5DataTypeId GetHDF5DataType()
        {
            // The -1 size asks HDF5DotNet for a variable-length string type. Each element is
            // stored as the hex text from ConvertToStringRepresentation.
            return HDF5DotNet.H5T.create(HDF5DotNet.H5T.CreateClass.STRING, -1);
        }


        /// <summary>
        /// see parent class for an explanation
        /// 
        /// NOTE when you change this, don't forget to modify the parallel function
        /// "AppendToHDF5Dataset"
        /// </summary>
        /// <param name="target"></param>
        /// <param name="name"></param>
        /// <param name="data_is_constant_size"></param>
        /// <param name="IviCompatible">used when saving TW3000 for IVID files. Allows for omitting some required fields</param>
        /// <returns></returns>
        internal override HDF5DotNet.H5DataSetId SaveToHDF5Dataset(HDF5DotNet.H5FileOrGroupId target, string name, bool data_is_constant_size = false, bool IviCompatible = false)
        {
            HDF5DotNet.H5DataSpaceId dataspaceId = null;
            HDF5DotNet.H5DataTypeId dataType = null;
            HDF5DotNet.H5DataSetId datasetId = null;
            HDF5DotNet.H5PropertyListId dscpl = null;
            HDF5DotNet.H5PropertyListId accessPropertyList = null;
            HDF5DotNet.H5PropertyListId linkPropertyList = null;

            try
            {
                dataType = this.GetHDF5DataType();
                if (data_is_constant_size)
                {
                    dataspaceId = HDF5DotNet.H5S.create_simple(1, new long[] { NumElements });
                }
                else
                {
                    // A maximum of -1 makes the dimension unlimited so AppendToHDF5Dataset can
                    // extend it later. HDF5 requires chunked layout for such datasets, hence the
                    // 1024-element chunk below.
                    dataspaceId = HDF5DotNet.H5S.create_simple(1, new long[] { NumElements }, new long[] { -1 });
                    dscpl = H5P.create(H5P.PropertyListClass.DATASET_CREATE);
                    accessPropertyList = H5P.create(H5P.PropertyListClass.DATASET_ACCESS);
                    linkPropertyList = H5P.create(H5P.PropertyListClass.LINK_CREATE);

                    H5P.setChunk(dscpl, new long[] { 1024 });
                }

                // create the dataset and write out all the elements stored in the array object.
                try
                {
                    if (data_is_constant_size)
                    {
                        datasetId = HDF5DotNet.H5D.create(target, name, dataType, dataspaceId);
                    }
                    else
                    {
                        datasetId = HDF5DotNet.H5D.create(target, name, dataType, dataspaceId, linkPropertyList, dscpl, accessPropertyList);
                    }
                }
                catch (HDF5DotNet.H5DcreateException)
                {
                    // When creation fails, for example because a dataset of that name already
                    // exists, the existing one is opened and written as it is.
                    datasetId = HDF5DotNet.H5D.open(target, name);
                }

                IntPtr[] stringPtr = new IntPtr[NumElements];
                for (long i = 0; i < NumElements; i++)
                {
                    BVVariant variant = _theData[i];
                    // ANSI marshalling is used, and the hex text is pure ASCII. Each string is
                    // unmanaged memory and is freed after the write below.
                    stringPtr[i] = Marshal.StringToHGlobalAnsi(BVVariant.ConvertToStringRepresentation(variant));
                }

                // There is no selection, so the whole in-memory array is written: one string per
                // element.
                HDF5DotNet.H5D.write(datasetId, dataType, new H5Array<IntPtr>(stringPtr));

                /* release the pointer */
                for (long i = 0; i < NumElements; i++)
                {
                    if (stringPtr[i] != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(stringPtr[i]);
                        stringPtr[i] = IntPtr.Zero;
                    }
                }

                stringPtr = null;


            }
            finally
            {
                if (dataspaceId != null)
                {
                    HDF5DotNet.H5S.close(dataspaceId);
                }

                if (dataType != null)
                {
                    HDF5DotNet.H5T.close(dataType);
                }

                if (dscpl != null)
                {
                    H5P.close(dscpl);
                }

                if (accessPropertyList != null)
                {
                    H5P.close(accessPropertyList);
                }

                if (linkPropertyList != null)
                {
                    H5P.close(linkPropertyList);
                }
            }

            // In IVI-compatible mode the argmap key is left off. The dataset handle stays open and
            // is returned, so the caller is responsible for closing it.
            if (!IviCompatible)
            {
                AddArgmapKeyToHDF5Dataset(datasetId);
            }

            HDF5DotNet.H5.GarbageCollect();
            return datasetId;
        }

        /// <summary>
        /// 
        /// NOTE that when you change this, don't forget to modify the parallel function
        /// "SaveToHDF5Dataset"
        /// </summary>
        /// <param name="target"></param>
        /// <param name="name"></param>
        /// <param name="resave_completely"></param>
        internal override void AppendToHDF5Dataset(HDF5DotNet.H5FileOrGroupId target, string name, bool resave_completely)
        {
            HDF5DotNet.H5DataSetId datasetId = null;
            HDF5DotNet.H5DataSpaceId fileDataSpaceId = null;
            HDF5DotNet.H5DataSpaceId memoryDataSpaceId = null;
            HDF5DotNet.H5PropertyListId transferPropertyList = null;
            HDF5DotNet.H5DataTypeId dataType = null;

            try
            {
                datasetId = HDF5DotNet.H5D.open(target, name);
                fileDataSpaceId = HDF5DotNet.H5D.getSpace(datasetId);
            }
            catch
            {
                // If we can't open it, the file representation may be acting up, just try to make it over again
                datasetId = this.SaveToHDF5Dataset(target, name);
                if (datasetId != null)
                {
                    HDF5DotNet.H5D.close(datasetId);
                }
                if (fileDataSpaceId != null)
                {
                    HDF5DotNet.H5S.close(fileDataSpaceId);
                }

                datasetId = null;
                fileDataSpaceId = null;
                return;
            }

            long numToSave = 0;
            long alreadySaved = 0;

            try
            {
                if (resave_completely)
                {
                    // A full resave keeps alreadySaved at 0, so every element is written from the
                    // start.
                    numToSave = NumElements;
                }
                else
                {
                    // Only the tail is written. If the file holds 100 elements and the array 130,
                    // 30 are written starting at index 100.
                    alreadySaved = HDF5DotNet.H5S.getSimpleExtentNPoints(fileDataSpaceId);
                    numToSave = NumElements - alreadySaved;

                    // Returning here still runs the finally block, which closes the dataset and
                    // the file dataspace.
                    if (numToSave <= 0)
                    {
                        // There's nothing to do here because we've already written out all
                        // the data in our array
                        return;
                    }
                }

                transferPropertyList = new H5PropertyListId(H5P.Template.DEFAULT);
                memoryDataSpaceId = HDF5DotNet.H5S.create_simple(1, new long[] { numToSave });
                dataType = GetHDF5DataType();



                // Grow the dataset on the file to be big enough to hold all the extra data
                HDF5DotNet.H5D.setExtent(datasetId, new long[] { NumElements });
                // After setExtent the old dataspace no longer describes the file, so it is closed
                // and fetched again before selecting.
                HDF5DotNet.H5S.close(fileDataSpaceId);
                fileDataSpaceId = HDF5DotNet.H5D.getSpace(datasetId);
                // This selects the elements from alreadySaved up to alreadySaved + numToSave,
                // which matches the numToSave-element memory space.
                HDF5DotNet.H5S.selectHyperslab(fileDataSpaceId,
                    HDF5DotNet.H5S.SelectOperator.SET,
                    new[] { alreadySaved },
                    new[] { numToSave });


                /* START CODE SPECIFIC to BVVariant Type */
                IntPtr[] stringPtr = new IntPtr[numToSave];
                for (long i = 0; i < numToSave; i++)
                {
                    // The offset skips the elements the file already holds.
                    BVVariant variant = _theData[i + alreadySaved];
                    stringPtr[i] = Marshal.StringToHGlobalAnsi(BVVariant.ConvertToStringRepresentation(variant));
                }

                HDF5DotNet.H5D.write(datasetId, dataType, memoryDataSpaceId, fileDataSpaceId,
                                     transferPropertyList,
                                     new H5Array<IntPtr>(stringPtr));

                /* release the pointer */
                for (long i = 0; i < numToSave; i++)
                {
                    if (stringPtr[i] != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(stringPtr[i]);
                        stringPtr[i] = IntPtr.Zero;
                    }
                }

                stringPtr = null;
                /* END CODE SPECIFIC to BVVariant Type */



            }
            finally
            {
                if (datasetId != null)
                {
                    HDF5DotNet.H5D.close(datasetId);
                }
                if (fileDataSpaceId != null)
                {
                    HDF5DotNet.H5S.close(fileDataSpaceId);
                }
                if (memoryDataSpaceId != null)
                {
                    HDF5DotNet.H5S.close(memoryDataSpaceId);
                }

                if (transferPropertyList != null)
                {
                    HDF5DotNet.H5P.close(transferPropertyList);
                }
                if (dataType != null)
                {
                    HDF5DotNet.H5T.close(dataType);
                }
            }


        }

        /// <summary>
        /// 
        /// NOTE that when you change this, don't forget to modify the parallel function
        /// "SaveToHDF5Dataset"
        /// </summary>
        /// <param name="dataset"></param>
        /// <returns></returns>
        internal override void ReadFromHDF5Dataset(HDF5DotNet.H5DataSetId dataset)
        {
            HDF5DotNet.H5DataSpaceId dataspaceId = null;
            HDF5DotNet.H5DataTypeId datatypeId = null;

            try
            {
                dataspaceId = HDF5DotNet.H5D.getSpace(dataset);
                datatypeId = HDF5DotNet.H5D.getType(dataset);

                // The element count comes from the file. The contents are replaced completely, and
                // the capacity becomes exactly this count.
                _num_elements = HDF5DotNet.H5S.getSimpleExtentNPoints(dataspaceId);

                /* START CODE SPECIFIC to BVVariant */
                IntPtr[] stringPtr = new IntPtr[_num_elements];
                HDF5DotNet.H5Array<IntPtr> jagged = new HDF5DotNet.H5Array<IntPtr>(stringPtr);

                HDF5DotNet.H5D.read(dataset, datatypeId, jagged);
                _theData = new BVVariant[_num_elements];
                for (long i = 0; i < _num_elements; i++)
                {
                    // A null pointer gives a null string, and parsing a null string throws.
                    string rep = Marshal.PtrToStringAnsi(stringPtr[i]);
                    _theData[i] = BVVariant.ReteriveObjectFromStringRepresentation(rep);
                }

                /* END CODE SPECIFIC to BVVariant */
            }
            finally
            {
                if (dataspaceId != null)
                {
                    HDF5DotNet.H5S.close(dataspaceId);
                }

                if (datatypeId != null)
                {
                    HDF5DotNet.H5T.close(datatypeId);
                }
            }

        }


        #region arithmetic
        /// <summary>
        /// Variants have no arithmetic. Add, subtract, multiply and divide all throw.
        /// </summary>
        internal override BVDataItem AddTo(BVDataItem d)
        {
            throw new DataManagerException(
                DataManagerException.ErrorNumberEnum.CannotTurnThisDataTypeIntoMinMaxAvgDataPointStructError,
                "Cannot Add BVVariant");
        }

        internal override BVDataItem Subtract(BVDataItem d)
        {
            throw new DataManagerException(
                DataManagerException.ErrorNumberEnum.CannotTurnThisDataTypeIntoMinMaxAvgDataPointStructError,
                "Cannot subtract BVVariant");
        }

        internal override BVDataItem Multiply(BVDataItem d)
        {
            throw new DataManagerException(
                DataManagerException.ErrorNumberEnum.CannotTurnThisDataTypeIntoMinMaxAvgDataPointStructError,
                "Cannot multiple BVVariant");
        }

        internal override BVDataItem DivideBy(BVDataItem d)
        {
            throw new DataManagerException(
                DataManagerException.ErrorNumberEnum.CannotTurnThisDataTypeIntoMinMaxAvgDataPointStructError,
                "Cannot divide BVVariant");
        }
        #endregion
    }

    /// <summary>
    /// For struct used to store Waveform Min Max Average data.
    /// </summary>
    [Serializable]
    public struct MinMaxAvgDataPoint
    {
        /// <summary>
        /// Minimum value in the data point
        /// </summary>
        public double min;
        /// <summary>
        /// Average value in the data point
        /// </summary>
        public double average;
        /// <summary>
        /// Maximum value in the data point
        /// </summary>
        public double max;


        /// <summary>
        /// The == comparison operator for min/max/avg structs that will compare min, max, and
        /// avg against one another
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator ==(MinMaxAvgDataPoint a, MinMaxAvgDataPoint b)
        {
            // The fields are compared exactly. NaN never equals itself, so a point containing NaN
            // is unequal even to itself.
            if (a.min != b.min)
            {
                return false;
            }
            if (a.max != b.max)
            {
                return false;
            }
            if (a.average != b.average)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// One argument constructor that sets min, max, and average to all be
        /// the same value
        /// </summary>
        /// <param name="d"></param>
        public MinMaxAvgDataPoint(double d)
        {
            // All three fields hold the same value, so a single sample reads the same as min,
            // average and max.
            min = max = average = d;
        }

        /// <summary>
        /// The implicit conversion lets a plain double be used wherever a point is expected.
        /// </summary>
        public static implicit operator MinMaxAvgDataPoint(double d)
        {
            return new MinMaxAvgDataPoint(d);
        }

        /// <summary>
        /// This constructor allows you to set min, max, and avg individually.
        /// Note that it does not check to make sure you set the min to be the
        /// absolute minimum and the max to be the absolute max. All compressed
        /// calculations that count on this being true will break down if you
        /// set the min or max to be some other value.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="avg"></param>
        public MinMaxAvgDataPoint(double min, double max, double avg)
        {
            // No ordering of min, average and max is checked.
            this.min = min;
            this.max = max;
            average = avg;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        /// <summary>
        /// The != comparison operator for the MinMaxAvgDataPoint struct
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator !=(MinMaxAvgDataPoint a, MinMaxAvgDataPoint b)
        {
            return !(a == b);
        }

        /// <summary>
        /// The .Equals() overload for this struct so that it can act like a primitive type.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public override bool Equals(object other)
        {
            if (!(other is MinMaxAvgDataPoint))
            {
                return false;
            }

            else
            {
                return (this == (MinMaxAvgDataPoint)other);
            }
        }

        /// <summary>
        /// The ToString() to give behavior like a primitive type
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The order is min, average, max, for example "<1,2,3>". Numbers use current-culture
            // formatting, so a decimal comma can make the separators ambiguous.
            return "<" + min.ToString() + "," + average.ToString() + "," + max.ToString() + ">";
        }
    }
}
