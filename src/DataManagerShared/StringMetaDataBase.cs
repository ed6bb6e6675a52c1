/*
 * Base for string metadata: it keeps the values in a string array, with _append_index counting the
 * filled slots, and carries them through the comms fabric as a plain string[] and through HDF5 as
 * a dataset of variable-length ANSI strings. Snapshots and indexing reach the concrete subclass by
 * reflection, so subclasses need constructors taking string and string[] and a public static
 * CreateInstance(string).
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Runtime.InteropServices;

namespace Keysight.BenchVue.DataManagerShared
{
    public abstract class StringMetaDataBase : Metadata
    {
        #region Constructors

        /// <summary>
        /// Backing store; after a cloning copy that reserves extra slots it can be longer than the
        /// filled part.
        /// </summary>
        protected string[] _value;
        /// <summary>
        /// Index of the next free slot in _value.
        /// </summary>
        protected long _append_index;

        public abstract override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType));

        /// <summary>
        /// First value; an empty array makes this throw.
        /// </summary>
        public string Value
        {
            get
            {
                return _value[0];
            }
        }

        /// <summary>
        /// Returns the array this item holds, so changes made by the caller show up in this item.
        /// </summary>
        public string[] ArrayValue { get { return _value; } }

        protected StringMetaDataBase(string u)
        {
            _value = new string[1];
            _value[0] = u;
            _append_index = 1;
        }
        protected StringMetaDataBase(string[] u)
        {
            _value = u;
            _append_index = u.Length;
        }

        protected StringMetaDataBase() { }

        /// <summary>
        /// Clone constructor: the source builds a fresh array for this new item through CopyTo.
        /// </summary>
        protected StringMetaDataBase(StringMetaDataBase other, AllocLengthDataType n = default(AllocLengthDataType)) { other.CopyTo(this, n); }

        /// <summary>
        /// Expects a string[] under ArgMapKey; the filled count is its length.
        /// </summary>
        protected StringMetaDataBase(ArgMap p) : base(p)
        {
            _value = (string[])p.Get(ArgMapKey);
            _append_index = _value.Length;
        }

        /// <summary>
        /// Rebuilds an item of the same concrete type through its string[] or string constructor,
        /// then copies snapshot state; if the subclass lacks the matching constructor, ci is null
        /// and the Invoke call throws.
        /// </summary>
        internal override BVBundleItem GetSnapshot()
        {
            System.Reflection.ConstructorInfo ci = null;
            if (IsArray)
                ci = GetType().GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(string[]) }, null);
            else
                ci = GetType().GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(string) }, null);

            StringMetaDataBase toReturn = null;
            if (IsArray)
                toReturn = (StringMetaDataBase)ci.Invoke(new object[] { _value });
            else
                toReturn = (StringMetaDataBase)ci.Invoke(new object[] { _value[0] });
            toReturn.SetSnapshotDataFrom(this);

            return toReturn;

        }

        public override int SizeOfOneElement { get { return 20; } }
        public override System.Type TypeOfOneElement { get { return typeof(string); } }
        /// <summary>
        /// A snapshot reports the count recorded when it was taken rather than the array length.
        /// </summary>
        public override long NumElements { get { return _is_snapshot ? _snapshot_num_elements : _value.Length; } }
        /// <summary>
        /// One value counts as scalar, so an array of one string is handled like a single string.
        /// </summary>
        public override bool IsArray { get { return NumElements > 1; } }

        #endregion

        #region Serialization/Deserialization

        #region For Transferring Payloads Across the Comms Fabric

        internal override object GetSerializableData() { return _value; }
        /// <summary>
        /// Copies the half-open range [start_index, stop_index); e.g. start 1, stop 3 returns the
        /// second and third strings.
        /// </summary>
        internal override object GetSerializableData(long start_index, long stop_index)
        {
            string[] toReturn = new string[stop_index - start_index];
            Array.Copy(_value, start_index, toReturn, 0, stop_index - start_index);
            return toReturn;
        }

        #endregion

        #endregion

        #region Other private/internal stuff

        /// <summary>
        /// Copies into a new array of num.Value slots, or exactly this length when num is zero;
        /// e.g. 3 strings with num 10 give 10 slots, 3 filled and _append_index 3. Asking for fewer
        /// slots than are held throws.
        /// </summary>
        private void CopyTo(StringMetaDataBase other, AllocLengthDataType num = default(AllocLengthDataType))
        {
            long elementsToReserve = num.Value;
            if (elementsToReserve == 0)
                elementsToReserve = _value.Length;

            if (elementsToReserve < _value.Length)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NVMS_EXCEPTION_OUT_OF_MEMORY_NOT_EXPECTED_THREE,
                    "Tried to clone an object but didn't reserve enough space for it.");

            string[] o = new string[elementsToReserve];

            Array.Copy(this._value, o, _value.Length);
            other._value = o;

            other._append_index = _value.Length;
        }

        public override void Append(BVBundleItem item)
        {
            // Only items whose element type is string can be appended; anything else throws
            // DataManagerException.
            if (!item.TypeOfOneElement.Equals(TypeOfOneElement))
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.BUNDLE_ITEM_WRONG_TYPE,
                    "Tried to append the wrong type of data to a metadata item.");

            long newSize = _append_index + item.NumElements;
            // Grows to exactly the new size: 3 held in 3 slots with 2 appended gives newSize 5, a
            // 5-slot array with the old values copied, and the new ones go to slots 3 and 4. When
            // there is spare room, no copy is made.
            if (newSize >= _value.Length) // make room at the end of _values, if needed
            {
                string[] n = new string[newSize];
                Array.Copy(_value, n, _append_index);
                _value = n;
            }

            // The cast requires the appended item to be a StringMetaDataBase.
            Array.Copy(((StringMetaDataBase)item)._value, 0, _value, _append_index, item.NumElements);

            _append_index += item.NumElements;
        }

        /// <summary>
        /// Compares array lengths and then each string ordinally; string.Equals treats two nulls as
        /// equal. The cast throws if other is not a StringMetaDataBase.
        /// </summary>
        internal override bool EqualsOtherData(BVBundleItem other)
        {
            StringMetaDataBase o = (StringMetaDataBase)other;

            if (o._value.Length != _value.Length)
                return false;

            for (long i = 0; i < _value.Length; ++i)
                if (!string.Equals(o._value[i], _value[i]))
                    return false;

            return true;
        }

        /// <summary>
        /// Builds a new scalar item from one value through the subclass's public static
        /// CreateInstance(string); a scalar accepts only index 0, and an array throws for an index
        /// past its end.
        /// </summary>
        public override BVBundleItem ItemAtIndex(long index)
        {
            if (_value.Length == 1 && index != 0)
                throw new IndexOutOfRangeException("Tried to get a scalar string-based metadata item with a non-zero index.");

            return (BVBundleItem)GetType()
                .InvokeMember("CreateInstance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, null, new object[] { _value[index] });
        }

        #endregion

        /// <summary>
        /// Size -1 is HDF5's variable-length marker, so each string is read and written as a
        /// pointer to a C string.
        /// </summary>
        internal override H5DataTypeId GetHDF5DataType() { return H5T.create(H5T.CreateClass.STRING, -1); }

        /// <summary>
        /// Reads every point as a string pointer and converts each one from ANSI; an empty dataset
        /// yields an empty array.
        /// </summary>
        internal StringMetaDataBase(H5DataSetId target)
        {
            H5DataSpaceId theSpace = H5D.getSpace(target);
            H5DataTypeId datatype = this.GetHDF5DataType();
            string[] readIn = new string[H5S.getSimpleExtentNPoints(theSpace)];

            int NumPoints = H5S.getSimpleExtentNPoints(theSpace);

            Array stringPointers = Array.CreateInstance(typeof(IntPtr), NumPoints);

            H5Array<IntPtr> readArray = new H5Array<IntPtr>((IntPtr[])stringPointers);
            H5D.read(target, datatype, readArray);
            for (long i = 0; i < NumPoints; ++i)
            {
                object newS = Marshal.PtrToStringAnsi((IntPtr)stringPointers.GetValue(i));
                readIn[i] = (string)newS;
            }
            H5S.close(theSpace);
            H5T.close(datatype);
            _value = readIn;
            _append_index = _value.Length;
        }

        internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
        {
            H5DataTypeId datatype = null;
            H5DataSetId dataset = null;
            try
            {
                bool created = false;
                bool responsible = false;
                dataset = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 128, out datatype, out created, out responsible);
                // Writes only when the dataset was just created or a full save is still due;
                // otherwise the existing dataset is left as it is.
                if (created || _must_save_data_completely)
                {
                    IntPtr[] dataToWrite = new IntPtr[NumElements];
                    for (long i = 0; i < NumElements; ++i)
                    {
                        object newS = ArrayValue[i];
                        // Each string is copied into unmanaged ANSI memory for the native write.
                        dataToWrite[i] = Marshal.StringToHGlobalAnsi((string)newS);
                    }

                    H5D.write(dataset, datatype, new H5Array<IntPtr>(dataToWrite));

                    // The unmanaged copies are freed right after the write; the pointers are reset
                    // to zero so each one is freed only once.
                    for (long i = 0; i < NumElements; ++i)
                    {
                        if (dataToWrite[i] != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(dataToWrite[i]);
                            dataToWrite[i] = IntPtr.Zero;
                        }
                    }
                    dataToWrite = null;

                    _must_save_data_completely = false;
                }
            }
            finally
            {
                if (datatype != null)
                    H5T.close(datatype);
                if (dataset != null)
                    H5D.close(dataset);
            }
        }
    }
}
