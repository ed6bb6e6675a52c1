/*
 * Holds a single value-type metadata value directly in a field, with the same ArgMap, snapshot,
 * clone and HDF5 paths as the array-backed variant but fixed at one element. NumElements always
 * returns 1 and IsArray always returns false, Append always throws, and ItemAtIndex accepts only
 * index 0. Clone, GetSnapshot and ItemAtIndex find constructors or the static CreateInstance on
 * the concrete type by reflection, so derived classes must declare them. HDF5 loading reads one
 * element into a temporary array using GetHDF5DataType, and saving writes a one-element array.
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
    public abstract class GenericScalarMetaData<T> : Metadata where T: struct//scalar variant of generic(non-scalar) metadata items
    {
        /// <summary>
        /// Because T is a struct, the value lives inline: copies between items duplicate it, and no
        /// storage is ever shared.
        /// </summary>
        protected T _value;

        public T Value
        {
            get
            {
                return _value;
            }
        }

        protected GenericScalarMetaData(T u)
            : base()
        {
            _value = u;
        }

        /// <summary>
        /// Leaves _value at default(T).
        /// </summary>
        protected GenericScalarMetaData()
            : base()
        {
        }

        /// <summary>
        /// Requires num to be exactly 1. Clone with no argument turns 0 into NumElements, which is
        /// 1, so it passes, while Clone with 2 throws. Only the value is copied.
        /// </summary>
        protected GenericScalarMetaData(GenericScalarMetaData<T> other, AllocLengthDataType num = new AllocLengthDataType())
        {
            if (num.Value != 1)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.TRIED_TO_ALLOCATE_LESS_THAN_EXISTING,"Tried to clone a scalar metadata object with more than 1 element");
            }
            _value = other._value;
        }

        /// <summary>
        /// Primitive or non-serializable T arrives as a boxed T, and other serializable structs
        /// arrive as BinaryFormatter bytes. The unboxing cast needs the exact boxed type: a boxed
        /// int read for T = long throws InvalidCastException.
        /// </summary>
        protected GenericScalarMetaData(ArgMap p)
            : base(p)
        {
            if (typeof(T).IsPrimitive || (typeof(T).IsSerializable == false))
            {
                _value = (T)p.Get(ArgMapKey);
            }
            else if (typeof(T).IsSerializable)
            {
                IFormatter formatter = new BinaryFormatter();
                MemoryStream s = new MemoryStream((byte[])p.Get(ArgMapKey));
                try
                {
                    _value = (T)formatter.Deserialize(s);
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
                _value = (T)p.Get(ArgMapKey);
            }
        }

        /// <summary>
        /// Byte size of T for memory accounting. The built-in numeric types, bool and char use
        /// sizeof (8 for Int64, 16 for decimal). Other serializable structs use Marshal.SizeOf, and
        /// anything else counts as 0.
        /// </summary>
        public override Int32 SizeOfOneElement
        {
            get 
            {
                Type t = typeof(T);
                if (t == typeof(sbyte))
                {
                    return sizeof(sbyte);
                }
                else if (t == typeof(byte))
                {
                    return sizeof(byte);
                }
                else if (t == typeof(short))
                {
                    return sizeof(short);
                }
                else if (t == typeof(ushort))
                {
                    return sizeof(ushort);
                }
                else if (t == typeof(int))
                {
                    return sizeof(int);
                }
                else if (t == typeof(uint))
                {
                    return sizeof(uint);
                }
                else if (t == typeof(long))
                {
                    return sizeof(long);
                }
                else if (t == typeof(ulong))
                {
                    return sizeof(ulong);
                }
                else if (t == typeof(char))
                {
                    // Same as sizeof(char): one UTF-16 code unit.
                    return 2;
                }
                else if (t == typeof(float))
                {
                    return sizeof(float);
                }
                else if (t == typeof(double))
                {
                    return sizeof(double);
                }
                else if (t == typeof(decimal))
                {
                    return sizeof(decimal);
                }
                else if (t == typeof(bool))
                {
                    return sizeof(bool);
                }
                else if (typeof(T).IsSerializable)
                {
                    return Marshal.SizeOf(typeof(T));
                }
                else
                {
                    return 0;//weird custom pod structure, just don't count it against the memory manager
                }
            }
        }

        public override Type TypeOfOneElement
        {
            get { return typeof(T); }
        }

        public override long NumElements
        {
            get { return 1; }
        }

        public override bool IsArray
        {
            get { return false; }
        }

        /// <summary>
        /// Builds a new item from the current value through the concrete type's T constructor found
        /// by reflection, then copies the snapshot bookkeeping onto it. A derived class without
        /// that constructor makes GetConstructor return null, and Invoke then fails.
        /// </summary>
        internal override BVBundleItem GetSnapshot()
        {
            GenericScalarMetaData<T> temp_value = (GenericScalarMetaData<T>)GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(T) }, null).Invoke(new object[] {_value});
            temp_value.SetSnapshotDataFrom(this);
            return temp_value;
        }

        /// <summary>
        /// Mirrors the ArgMap constructor. Primitive or non-serializable T is returned boxed; other
        /// serializable T is returned as BinaryFormatter bytes.
        /// </summary>
        internal override object GetSerializableData()
        {
            if (typeof(T).IsPrimitive || (typeof(T).IsSerializable == false))
            {
                return _value;
            }
            else if (typeof(T).IsSerializable)
            {
                IFormatter formatter = new BinaryFormatter();
                MemoryStream s = new MemoryStream();
                try
                {
                    formatter.Serialize(s, _value);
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
        /// A scalar has no range to slice, so both indexes are ignored and the whole value is
        /// returned.
        /// </summary>
        internal override object GetSerializableData(long start_index,long stop_index)
        {
            return GetSerializableData();
        }

        /// <summary>
        /// With no argument, n becomes NumElements, which is 1, the only value the copy constructor
        /// accepts. Any other nonzero n makes that constructor throw.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType n = new AllocLengthDataType())
        {
            if (n.Value == 0)
            {
                n.Value = this.NumElements;
            }
            Type type_of_this = this.GetType();
            var constructor_info = type_of_this.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { type_of_this, typeof(AllocLengthDataType) }, null);
            BVBundleItem copy = (BVBundleItem)constructor_info.Invoke(new object[] { this,n });
            return copy;
        }

        private void CopyTo(GenericScalarMetaData<T> other, AllocLengthDataType num = new AllocLengthDataType())
        {
            long newlength = num.Value;
            other._value = _value;
        }

        public override void Append(BVBundleItem item)
        {
            // A scalar cannot grow, so any append throws whatever the item is.
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.TRIED_TO_APPEND_MEASUREMENT_DATA_OF_WRONG_TYPE_TO_METADATA_ITEM, "Tried to append to a scalar metatata item");
        }

        /// <summary>
        /// Throws InvalidCastException if other is not the same generic type; otherwise compares
        /// with T.Equals.
        /// </summary>
        internal override bool EqualsOtherData(BVBundleItem other)
        {
            GenericScalarMetaData<T> other_metadata = (GenericScalarMetaData<T>)other;
            return _value.Equals(other_metadata._value);
        }

        /// <summary>
        /// Index 0 is the only valid index. The value is wrapped in a new item through the concrete
        /// type's public static CreateInstance, found by reflection.
        /// </summary>
        public override BVBundleItem ItemAtIndex(long index)
        {
            if (index != 0)
            {
                throw new IndexOutOfRangeException("Tried to get a scalar metadata item with a non-zero index.");
            }
            //Not too worried about performance here, facility units really shouldn't be arrays
            //Note that this will probably copy the data, but oh well.
            BVBundleItem item = (BVBundleItem)this.GetType().InvokeMember("CreateInstance", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, new object[] { _value });
            return item;
        }

        internal override bool AllDataHasBeenSpooledToDisk
        {
            // The value exists only in the field and is never spooled, so this reports false.
            get { return false; }
        }

        internal override void SpoolAllDataToDiskImmediately()
        {
            //this object has no big data, do nothing
            return;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct complex_struct_for_hdf5
        {
            public double real;
            public double imag;
        }

        /// <summary>
        /// Same mapping as the array-backed variant, except that byte is not listed here and throws
        /// NotImplementedException. Each branch creates a new type id, which needs closing.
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
            else if (typeof(T) == typeof(System.Numerics.Complex))
            {
                H5DataTypeId temp = H5T.copy(H5T.H5Type.NATIVE_DOUBLE);
                H5T.setOrder(temp, H5T.Order.LE);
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
        /// Wraps a one-slot T[] as an H5Array and lets H5D.read fill it using GetHDF5DataType, so T
        /// must be one of the types that method maps. The type id is closed in finally.
        /// </summary>
        internal GenericScalarMetaData(H5DataSetId target)//load from hdf5 version
        {
            H5DataTypeId type = null;
            try
            {
                T[] temp_arr = new T[1];
                H5Array<T> h5_array = new H5Array<T>(temp_arr);
                type = GetHDF5DataType();
                H5D.read(target, type, h5_array);
                _value = temp_arr[0];
            }
            finally
            {
                if (type != null)
                {
                    H5T.close(type);
                }
            }
        }

        /// <summary>
        /// Passes 0 where the array-backed variant passes 128. A one-element array is written only
        /// when the dataset was just created or a full save is pending, and the pending flag is
        /// cleared either way. Both ids are closed in finally.
        /// </summary>
        internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
        {
            H5DataTypeId type = null;
            H5DataSetId attr = null;
            try
            {
                bool created_dataspace, attr_already_exists;
                attr = OpenOrCreateHDF5Dataset(target, ArgMapKey, append, 0, out type, out created_dataspace, out attr_already_exists);
                if((created_dataspace) || (_must_save_data_completely))
                {
                    H5D.write<T>(attr, type, new H5Array<T>(new T[]{_value}));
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
