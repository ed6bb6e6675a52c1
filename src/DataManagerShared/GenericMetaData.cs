/*
 * Holds a metadata value of element type T in spoolable storage. Index 0 serves as the scalar
 * Value, and an item with more than one element counts as an array. Items are built from a value
 * or T[], an ArgMap payload under ArgMapKey, a clone source with a requested capacity, or an HDF5
 * dataset. They go back out through GetSerializableData, which produces the same forms the ArgMap
 * constructor reads, or through SaveToHDF5Group. Snapshots, clones and ItemAtIndex find
 * constructors or CreateInstance on the concrete type by reflection, so derived classes must
 * declare those members. Snapshot state copied by SetSnapshotDataFrom makes NumElements report a
 * frozen count instead of the live length.
 */
using System;
using System.Linq;
using Keysight.CommunicationsFabric.Protocol;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{
    public abstract class GenericMetaData<T> : Metadata
    {
        /// <summary>
        /// The backing storage that every accessor reads. Append grows it in place, and the
        /// snapshot and clone paths copy from it or share it.
        /// </summary>
        protected ISpoolableDataArray<T> _value;

        /// <summary>
        /// Reads element 0 only, so for an array item this is just the first element.
        /// </summary>
        public T Value
        {
            get
            {
                return _value[0];
            }
        }

        /// <summary>
        /// Returns the live storage itself rather than a copy, so changes made through it show up
        /// in this item.
        /// </summary>
        public ISpoolableDataArray<T> ArrayValue
        {
            get
            {
                return _value;
            }
        }

        /// <summary>
        /// Allocates exactly one slot and stores u there, so NumElements is 1 and IsArray is false.
        /// </summary>
        protected GenericMetaData(T u)
        {
            _value = SpoolableArrayFactory<T>.CreateWithCapacity(1);
            _value[0] = u;
        }

        /// <summary>
        /// Chaining to this() first sets _snapshot_parent to the new item; the factory then wraps
        /// the given array.
        /// </summary>
        protected GenericMetaData(T[] u)
            : this()
        {
            _value = SpoolableArrayFactory<T>.CreateWithData(u);
        }

        /// <summary>
        /// Adopts the caller's storage reference without copying, so the caller and this item share
        /// the same data.
        /// </summary>
        protected GenericMetaData(ISpoolableDataArray<T> u)
            : this()
        {
            _value = u;
        }

        /// <summary>
        /// Makes the new item its own snapshot parent. The T[], spoolable-array and copy
        /// constructors run this first.
        /// </summary>
        protected GenericMetaData()
            : base()
        {
            _snapshot_parent = this;
        }


        /// <summary>
        /// Copy constructor that Clone finds by reflection. num is the capacity to allocate and
        /// must be at least other.NumElements. For example, cloning a 10-element item with num 8
        /// throws, while num 16 gives 16 slots holding the 10 copied values.
        /// </summary>
        protected GenericMetaData(GenericMetaData<T> other, AllocLengthDataType num = new AllocLengthDataType())
            : this()
        {
            long newlength = num.Value;
            // NumElements is the frozen count when other is a snapshot, so a snapshot's clone only
            // needs room for that count.
            if (newlength < other.NumElements)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.TRIED_TO_ALLOCATE_LESS_THAN_EXISTING, "Tried to clone a metadata object but didn't specify enough space for it.");
            }
            _value = SpoolableArrayFactory<T>.CreateWithCapacity(newlength);
            _value.CopyDataFrom(other._value);
            // Copies the snapshot state over the parent that this() set. A clone of a snapshot
            // therefore stays a snapshot, with the same frozen count and the same parent.
            _is_snapshot = other._is_snapshot;
            _snapshot_num_elements = other._snapshot_num_elements;
            _snapshot_parent = other._snapshot_parent;

        }

        /// <summary>
        /// Decodes the payload under ArgMapKey. Primitive or non-serializable element types arrive
        /// as a plain T[]; other serializable types arrive as BinaryFormatter bytes of a T[].
        /// GetSerializableData produces these same two forms.
        /// </summary>
        protected GenericMetaData(ArgMap p)
            : base(p)
        {
            if (typeof(T).IsPrimitive || (typeof(T).IsSerializable == false))
            {
                _value = SpoolableArrayFactory<T>.CreateWithData((T[])p.Get(ArgMapKey));
            }
            else if (typeof(T).IsSerializable)
            {
                IFormatter formatter = new BinaryFormatter();
                MemoryStream s = new MemoryStream((byte[])p.Get(ArgMapKey));
                // The stream is disposed on both the success path and the failure path, and the
                // exception is rethrown unchanged.
                try
                {
                    _value = SpoolableArrayFactory<T>.CreateWithData((T[])formatter.Deserialize(s));
                    s.Dispose();
                }
                catch (Exception)
                {
                    s.Dispose();
                    throw;
                }
            }
            else
            {
                _value = SpoolableArrayFactory<T>.CreateWithData((T[])p.Get(ArgMapKey));
            }
        }

        /// <summary>
        /// Builds a new item through constructors of the concrete type, then copies the snapshot
        /// bookkeeping onto it. Array items first look for a constructor taking
        /// SpoolableDataArray&lt;T&gt; and fall back to one taking T[]. Other items use the
        /// constructor that takes a single T.
        /// </summary>
        internal override BVBundleItem GetSnapshot()
        {
            ConstructorInfo constructor_info=null;
            bool use_simple_array_overload = false;
            if(IsArray)
            {
                constructor_info = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,null,new Type[] { typeof(SpoolableDataArray<T>) },null);
                if (constructor_info == null)
                {
                    // Derived classes that declare only a T[] constructor, such as HWChannel, take
                    // this route, and the new item gets ToCustomArray of the data.
                    constructor_info = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(T[]) }, null);
                    use_simple_array_overload = true;
                }
            }
            else
            {
                // One-element items take this branch too, because IsArray needs more than one
                // element.
                constructor_info = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(T)}, null);
            }

            GenericMetaData<T> temp_value = null;
            if (IsArray)
            {
                if (use_simple_array_overload)
                {
                    temp_value = (GenericMetaData<T>)constructor_info.Invoke(new object[] { _value.ToCustomArray });
                }
                else
                {
                    // This overload receives the live storage object itself, so the snapshot
                    // shares it with this item.
                    temp_value = (GenericMetaData<T>)constructor_info.Invoke(new object[] { _value });
                }
            }
            else
            {
                temp_value = (GenericMetaData<T>)constructor_info.Invoke(new object[] { _value[0]});
            }
            // Until this call the new item is an ordinary item; this copies the snapshot
            // bookkeeping from this one.
            temp_value.SetSnapshotDataFrom(this);
            return temp_value;
        }

        public override int SizeOfOneElement
        {
            // Marshal.SizeOf gives the unmanaged size, for example 4 for int and 8 for double.
            get { return Marshal.SizeOf(typeof(T)); }
        }

        public override Type TypeOfOneElement
        {
            get { return typeof(T); }
        }

        /// <summary>
        /// A snapshot reports the count frozen when it was taken, so elements appended later to
        /// shared storage are not visible to it. A live item reports the storage length.
        /// </summary>
        public override long NumElements
        {
            get
            {
                if (_is_snapshot)
                {
                    return _snapshot_num_elements;
                }
                else
                {
                    return _value.LongLength;
                }
            }
        }

        public override bool IsArray
        {
            // Items with 0 or 1 elements both count as non-array.
            get { return NumElements > 1; }
        }

        /// <summary>
        /// Returns the payload form that the ArgMap constructor reads back: a plain T[] for
        /// primitive or non-serializable types, and BinaryFormatter bytes of a T[] otherwise.
        /// </summary>
        internal override object GetSerializableData()
        {
            if (typeof(T).IsPrimitive||(typeof(T).IsSerializable == false))
            {
                return _value.ToCustomArray;
            }
            else if (typeof(T).IsSerializable)
            {
                IFormatter formatter = new BinaryFormatter();
                MemoryStream s = new MemoryStream();
                try
                {
                    formatter.Serialize(s, _value.ToCustomArray);
                    var bytes = s.GetBuffer();
                    s.Dispose();
                    return bytes;
                }
                catch (Exception)
                {
                    s.Dispose();
                    throw;
                }
            }
            else
            {
                return _value;
            }
        }

        /// <summary>
        /// stop_index is passed to GetDataAt as stop_index - 1. For example, start 2 and stop 5
        /// request indexes 2 through 4.
        /// </summary>
        internal override object GetSerializableData(long start_index, long stop_index)
        {
            var raw_data = _value.GetDataAt(start_index, stop_index - 1);
            if (typeof(T).IsPrimitive||(typeof(T).IsSerializable == false))
            {
                return raw_data;
            }
            else if (typeof(T).IsSerializable)
            {
                IFormatter formatter = new BinaryFormatter();
                MemoryStream s = new MemoryStream();
                try
                {
                    formatter.Serialize(s, raw_data);
                    var bytes = s.GetBuffer();
                    s.Dispose();
                    return bytes;
                }
                catch (Exception)
                {
                    s.Dispose();
                    throw;
                }
            }
            else
            {
                return raw_data;
            }
        }

        /// <summary>
        /// n is a value type, so setting its Value changes only this local copy. A zero n means the
        /// current size: a 10-element item cloned with n 0 gets capacity 10. The copy comes from
        /// the concrete type's (own type, AllocLengthDataType) constructor, which then checks the
        /// capacity.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType n = new AllocLengthDataType())
        {
            if (n.Value == 0)
            {
                n.Value = this.NumElements;
            }
            Type type_of_this = this.GetType();
            var constructor_info = type_of_this.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { type_of_this, typeof(AllocLengthDataType) }, null);
            BVBundleItem copy = (BVBundleItem)constructor_info.Invoke(new object[] { this, n });
            return copy;
        }

        /// <summary>
        /// Gives other a fresh array of num capacity, where 0 means the current length, and fills
        /// it by appending this item's data. Throws if num is below the current length.
        /// </summary>
        private void CopyTo(GenericMetaData<T> other, AllocLengthDataType num = new AllocLengthDataType())
        {
            long newlength = num.Value;
            if (newlength == 0)
            {
                newlength = _value.LongLength;
            }
            if (newlength < _value.LongLength)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.TRIED_TO_ALLOCATE_LESS_THAN_EXISTING, "Tried to clone an object but didn't reserve enough space for it.");
            }
            ISpoolableDataArray<T> new_value = SpoolableArrayFactory<T>.CreateWithCapacity(newlength);
            new_value.Append(_value);
            other._value = new_value;
        }

        /// <summary>
        /// The element-type check turns a mismatch into a DataManagerException before the cast. The
        /// data is then appended in place to this item's storage.
        /// </summary>
        public override void Append(BVBundleItem item)
        {
            if (!item.TypeOfOneElement.Equals(TypeOfOneElement))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.TRIED_TO_APPEND_MEASUREMENT_DATA_OF_WRONG_TYPE_TO_METADATA_ITEM, "Tried to append the wrong type of data to a metadata item.");
            }
            _value.Append(((GenericMetaData<T>)item)._value);
        }

        /// <summary>
        /// Casts other first, so an item of another generic type throws InvalidCastException.
        /// Returns false on a length mismatch or on the first element whose T.Equals fails. Two
        /// empty items compare equal.
        /// </summary>
        internal override bool EqualsOtherData(BVBundleItem other)
        {
            GenericMetaData<T> other_metadata = (GenericMetaData<T>)other;
            if (other_metadata._value.LongLength != _value.LongLength)
            {
                return false;
            }
            for (long i = 0; i < _value.LongLength; ++i)
            {
                if (!other_metadata._value[i].Equals(_value[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps one element in a new item through the concrete type's public static
        /// CreateInstance, chosen by reflection with the element as the only argument. A
        /// one-element item rejects any index except 0.
        /// </summary>
        public override BVBundleItem ItemAtIndex(long index)
        {
            if (_value.LongLength == 1 && index != 0)
            {
                throw new IndexOutOfRangeException("Tried to get a scalar units item with a non-zero index.");
            }
            //Not too worried about performance here, facility units really shouldn't be arrays
            //Note that this will probably copy the data, but oh well.
            BVBundleItem item = (BVBundleItem)this.GetType().InvokeMember("CreateInstance", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, new object[] { _value[index] });
            return item;
        }

        internal override bool AllDataHasBeenSpooledToDisk
        {
            get { return _value.AllDataHasBeenSpooledToDisk; }
        }

        internal override void SpoolAllDataToDiskImmediately()
        {
            // Triggers the storage's memory-release handling right away instead of waiting for
            // such an event.
            _value.RespondToMemoryReleaseEvent();
        }

        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct complex_struct_for_hdf5
        {
            public double real;
            public double imag;
        }

        /// <summary>
        /// Maps T to a little-endian HDF5 type: double, int, long and byte map to native types.
        /// Complex maps to a compound of two doubles, Real at offset 0 and Imaginary at one
        /// double's size (8 and 16 bytes total). Any other T throws NotImplementedException. Each
        /// branch creates a new type id, which needs closing.
        /// </summary>
        internal override H5DataTypeId GetHDF5DataType()
        {
            H5DataTypeId type = null;
            if (typeof(T) == typeof(double))
            {
                type = H5T.copy(H5T.H5Type.NATIVE_DOUBLE);
            }
            else if (typeof(T) == typeof(int))
            {
                type = H5T.copy(H5T.H5Type.NATIVE_INT);
            }
            else if (typeof(T) == typeof(long))
            {
                type = H5T.copy(H5T.H5Type.NATIVE_LLONG);
            }
            else if (typeof(T) == typeof(byte))
            {
                type = H5T.copy(H5T.H5Type.NATIVE_INT8);
            }
            else if (typeof(T) == typeof(System.Numerics.Complex))
            {
                H5DataTypeId temp = H5T.copy(H5T.H5Type.NATIVE_DOUBLE);
                H5T.setOrder(temp,H5T.Order.LE);
                type = H5T.create(H5T.CreateClass.COMPOUND, 2 * H5T.getSize(temp));
                H5T.insert(type, "Real", 0, temp);
                H5T.insert(type, "Imaginary", H5T.getSize(temp), temp);
                H5T.close(temp);
            }
            else
            {
                throw new NotImplementedException();
            }
            H5T.setOrder(type, H5T.Order.LE);
            return type;
        }

        /// <summary>
        /// Load path: starts from an empty array and lets the storage fill itself from the dataset.
        /// </summary>
        internal GenericMetaData(H5DataSetId target)//load from hdf5 version
        {
            if (_value == null)
            {
                _value = SpoolableArrayFactory<T>.CreateWithCapacity(0);
            }
            _value.ReadFromHDF5Dataset(target);
        }

        /// <summary>
        /// Opens or creates the dataset named by ArgMapKey. Data is written only when the dataset
        /// was just created or a full save is pending; otherwise an existing dataset is left as it
        /// is. The pending flag is cleared in both cases, and both HDF5 ids are closed in finally
        /// even if writing throws.
        /// </summary>
        internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
        {
            H5DataTypeId type = null;
            H5DataSetId attr = null;
            try
            {
                bool created_dataspace, attr_already_exists;
                attr = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 128, out type, out created_dataspace, out attr_already_exists);
                if((created_dataspace) || (_must_save_data_completely))
                {
                    _value.SaveToHDF5Dataset(attr, type, NumElements);
                }
                _must_save_data_completely = false;
            }
            finally
            {
                if (type != null)
                {
                    H5T.close(type);
                }
                if (attr != null)
                {
                    H5D.close(attr);
                }
            }
        }
    }                   
}
