/*
 * Provides user-keyed custom metadata items for byte, double and long values, each either a scalar
 * or an array. The generic base keeps the user key next to a fixed per-type prefix: argument-map
 * entries and the HDF5 dataset use prefix plus user key, and the user key is also written as a
 * string attribute named by the prefix, which the dataset constructor reads back. Each derived
 * class supplies its prefix, public factories, a reflection-based snapshot copy and map output
 * under the combined key, while saving to HDF5 is shared in the base.
 */
using HDF5DotNet;
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    abstract public class CustomMetaDataBase<T> : GenericMetaData<T> where T : struct
    {
        /// <summary>
        /// The user key without prefix: derived constructors set it after the base constructor
        /// runs, the copy constructor takes it from the other item, and the dataset constructor
        /// reads it from the key attribute.
        /// </summary>
        protected string _key;

        /// <summary>
        /// The fixed per-type prefix; it is read from inside this base's dataset constructor,
        /// before any derived constructor body runs, so the overrides return a static field that is
        /// already set by then.
        /// </summary>
        abstract protected string _base_key { get; }

        /// <summary>
        /// Each public constructor passes key to AddKeyToList; the derived classes pass their
        /// prefix here, not the user key.
        /// </summary>
        public CustomMetaDataBase(string key) : base()
            {
                AddKeyToList(key);
            }
            public CustomMetaDataBase(T data, string key) : base(data)
            {
                AddKeyToList(key);
            }

            public CustomMetaDataBase(T[] data, string key) : base(data)
            {
                AddKeyToList(key);
            }

            public CustomMetaDataBase(ISpoolableDataArray<T> data, string key) : base(data)
            {
                AddKeyToList(key);
            }

            /// <summary>
            /// Copies the user key so the copy saves and serializes under the same combined key.
            /// </summary>
            protected CustomMetaDataBase(CustomMetaDataBase<T> other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num)
            {
                _key = other._key;
            }

            internal CustomMetaDataBase(H5DataSetId attr) : base(attr)
            {
                H5AttributeId key_attr_id = null;
                H5DataSpaceId key_attr_space = null;
                H5DataTypeId key_attr_data_type = null;
                try
                {
                    // The attribute is named by the prefix and holds the user key that
                    // SaveToHDF5Group writes.
                    key_attr_id = H5A.open(attr, _base_key);
                    key_attr_space = H5A.getSpace(key_attr_id);

                    key_attr_data_type = H5A.getType(key_attr_id);
                    // The buffer is sized from the attribute's string type, which save creates
                    // with one byte per key character, so a 4-character key such as gain reads
                    // back as 4 bytes.
                    var key_data = new byte[H5T.getSize(key_attr_data_type)];
                    var h5_key_data = new H5Array<byte>(key_data);

                    H5A.read(key_attr_id, key_attr_data_type, h5_key_data);
                    // Decoded as ASCII, mirroring the ASCII encoding used when the attribute is
                    // written.
                    _key = new ASCIIEncoding().GetString(key_data);
                }
                finally
                {
                    // Free any unmanaged objects here.
                    if (key_attr_data_type != null)
                        H5T.close(key_attr_data_type);

                    if (key_attr_space != null)
                        H5S.close(key_attr_space);

                    if (key_attr_id != null)
                        H5A.close(key_attr_id);
                }
            }

        /// <summary>
        /// Combines prefix and user key: with key gain, a double item gives
        /// ___BV___CUSTOM_DOUBLE_METADATA__gain, so equal user keys of different element types do
        /// not collide.
        /// </summary>
        protected string GetArgMapKey()
        {
            return _base_key + _key;
        }

        #region HDF5 Save

        /// <summary>
        /// Saves in two phases: the data goes into the dataset, then, if the open reports that the
        /// key attribute must be made, the user key is attached as an attribute. The dataset handle
        /// stays open across both phases and is closed at the end on each path that does not throw.
        /// </summary>
        internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
            {
                H5DataTypeId data_type_id = null;
                H5DataSetId dest_id = null;

                bool save_is_appending = false;
                bool recreate_attr = false;

                try
                {
                    if (dest_id == null)
                    {
                        // The dataset is opened under the combined key; the open also reports
                        // whether this save appends and whether the key attribute must be
                        // recreated.
                        dest_id = OpenOrCreateHDF5Dataset(target, GetArgMapKey(), append, 128, out data_type_id, out save_is_appending, out recreate_attr);
                    }

                    // Data is written only when appending or when a full save is pending;
                    // otherwise the dataset content is left as it is.
                    if (save_is_appending || _must_save_data_completely )
                    {
                        var data_2D = new H5Array<T>(ArrayValue.ToCustomArray);
                        H5D.write(dest_id, data_type_id, data_2D);
                        // Clearing the flag means a later non-appending save skips rewriting the
                        // same data.
                        _must_save_data_completely = false;
                    }
                }
                catch
                {
                    // Close the datum if the save fails
                    if (dest_id != null)
                        H5D.close(dest_id);
                    // The handle is nulled after closing and the original exception is rethrown;
                    // the finally still closes the type handle.
                    dest_id = null;
                    throw;
                }
                finally
                {
                    // Free any unmanaged objects here.
                    if (data_type_id != null)
                        H5T.close(data_type_id);
                }

                // Runs only when the open asked for the attribute to be recreated; this branch's
                // finally also closes the dataset handle.
                if (recreate_attr)
                {
                    H5AttributeId destId_key_attr_id = null;
                    H5DataSpaceId key_attr_space_id = null;
                    H5DataTypeId key_attr_data_type_id = null;

                    try
                    {
                        // A fixed-length string type with one byte per character of the user key.
                        key_attr_data_type_id = H5T.create(H5T.CreateClass.STRING, _key.Count());

                        // Scalar dataspace: the attribute holds a single string, not an array.
                        key_attr_space_id = H5S.create(H5S.H5SClass.SCALAR);

                        // Creation throws H5AcreateException when the dataset already has an
                        // attribute of this name; that is caught below and the existing attribute
                        // is kept.
                        destId_key_attr_id = H5A.create(dest_id, _base_key, key_attr_data_type_id, key_attr_space_id);

                        // Encoding.ASCII writes any non-ASCII character as a question mark, so
                        // only ASCII keys read back unchanged.
                        var key_2D = new H5Array<byte>(Encoding.ASCII.GetBytes(_key));
                        H5A.write(destId_key_attr_id, key_attr_data_type_id, key_2D);
                    }
                    catch (H5AcreateException)
                    {
                        // If this excaption occures it means the destination already has an Attribute with _base_key
                        // We do nothing in this case, assuming that if a user is cleanly appending to a data set from the DLL API
                        // then they are using the same key and the already existing key attribute is just fine.
                    }
                    finally
                    {
                        if (key_attr_data_type_id != null)
                            H5T.close(key_attr_data_type_id);

                        if (key_attr_space_id != null)
                            H5S.close(key_attr_space_id);

                        if (destId_key_attr_id != null)
                            H5A.close(destId_key_attr_id);

                        if (dest_id != null)
                            H5D.close(dest_id);
                    }
                }
                else
                {
                    // Close the datum if we early abort
                    if (dest_id != null)
                        H5D.close(dest_id);
                }
            }
            #endregion

        /// <summary>
        /// Items of these types are keyed in a bundle by the bare user key, without the prefix.
        /// </summary>
        internal override string BundleKey
        {
            get
            {
                return _key;
            }
        }
    }

    /// <summary>
    /// Byte-valued custom metadata; the byte, array and spoolable factories each pass the prefix to
    /// the base and then set the user key.
    /// </summary>
    public sealed class CustomByteMetadata : CustomMetaDataBase<byte>
    {
        /// <summary>
        /// Prefix for byte items, used as the start of their map keys and as the name of their key
        /// attribute in HDF5.
        /// </summary>
        internal static readonly string CustomMetaDataArgmapPrefix = "___BV___CUSTOM_BYTE_METADATA__";

        protected override string _base_key { get { return CustomMetaDataArgmapPrefix; } }

        public static CustomByteMetadata CreateCustomMetadata(string key, byte data)
        {
            return new CustomByteMetadata(key, data);
        }

        public static CustomByteMetadata CreateCustomMetadata(string key, byte[] data)
        {
            return new CustomByteMetadata(key, data);
        }

        public static CustomByteMetadata CreateCustomMetadata(string key, ISpoolableDataArray<byte> data)
        {
            return new CustomByteMetadata(key, data);
        }

        internal CustomByteMetadata(string key, byte data) : base(data, CustomMetaDataArgmapPrefix)
        {
            _key = key;
        }

        internal CustomByteMetadata(string key, byte[] data) : base(data, CustomMetaDataArgmapPrefix)
        {
            _key = key;
        }

        internal CustomByteMetadata(string key, ISpoolableDataArray<byte> data) : base(data, CustomMetaDataArgmapPrefix)
        {
            _key = key;
        }

        internal CustomByteMetadata(CustomByteMetadata other, AllocLengthDataType num = default(AllocLengthDataType)) : base (other, num)
        {
        }

        internal CustomByteMetadata(H5DataSetId attr) : base(attr)
        { }

        #region BVBundleItem implementation
        /// <summary>
        /// Builds the copy by finding a constructor through reflection and invoking it with the
        /// user key and the current value, then copies snapshot state from this item.
        /// </summary>
        internal override BVBundleItem GetSnapshot()
        {
            // get this object's constructor
            ConstructorInfo cinfo = null;
            bool passed_array_as_array = false;
            // For arrays, a constructor taking SpoolableDataArray<byte> is tried first; when none
            // is found, the byte[] constructor is used and the value goes through ToCustomArray
            // instead.
            if (IsArray)
            {
                cinfo = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new Type[2] { typeof(string), typeof(SpoolableDataArray<byte>) }, null);

                if (cinfo == null)
                {
                    cinfo = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                        null, new Type[2] { typeof(string), typeof(byte[]) }, null);
                    passed_array_as_array = true;
                }
            }
            else
                cinfo = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new Type[2] { typeof(string), typeof(byte) }, null);

            // now invoke the constructor
            CustomByteMetadata copy = null;
            // The argument must fit the constructor found above: the spoolable value itself, its
            // plain array, or for a scalar its first element.
            if (IsArray)
            {
                if (passed_array_as_array)
                    copy = (CustomByteMetadata)cinfo.Invoke(new object[] { _key, _value.ToCustomArray });
                else
                    copy = (CustomByteMetadata)cinfo.Invoke(new object[] { _key, _value });
            }
            else
                copy = (CustomByteMetadata)cinfo.Invoke(new object[] { _key, _value[0] });

            copy.SetSnapshotDataFrom(this);
            return copy;
        }
        #endregion

        /// <summary>
        /// Adds unspecialized pair to a response
        /// </summary>
        /// <param name="p"></param>
        internal override void AddToArgMap(ArgMap p)
        {
            // Writes the whole value under the combined key from GetArgMapKey, not under the bare
            // bundle key.
            p.Add(GetArgMapKey(), GetSerializableData());
        }

        /// <summary>
        /// Ranged form: puts only the elements between start_index and stop_index under the same
        /// combined key.
        /// </summary>
        internal override void AddToArgMap(ArgMap p,  long start_index, long stop_index)
        {
            p.Put(GetArgMapKey(), GetSerializableData(start_index, stop_index));
        }
    }

    /// <summary>
    /// Double-valued counterpart of the byte class, with its own prefix, factories, snapshot and
    /// map output.
    /// </summary>
    public sealed class CustomDoubleMetadata : CustomMetaDataBase<double>
    {
        internal static readonly string CustomMetaDataArgmapPrefix = "___BV___CUSTOM_DOUBLE_METADATA__";

        protected override string _base_key { get { return CustomMetaDataArgmapPrefix; } }

        public static CustomDoubleMetadata CreateCustomMetadata(string key, double data)
        {
            return new CustomDoubleMetadata(key, data);
        }

        public static CustomDoubleMetadata CreateCustomMetadata(string key, double[] data)
        {
            return new CustomDoubleMetadata(key, data);
        }

        public static CustomDoubleMetadata CreateCustomMetadata(string key, ISpoolableDataArray<double> data)
        {
            return new CustomDoubleMetadata(key, data);
        }

        internal CustomDoubleMetadata(string key, double data) : base(data, CustomMetaDataArgmapPrefix)
        {
            _key = key;
        }

        internal CustomDoubleMetadata(string key, double[] data) : base(data, CustomMetaDataArgmapPrefix)
        {
            _key = key;
        }

        internal CustomDoubleMetadata(string key, ISpoolableDataArray<double> data) : base(data, CustomMetaDataArgmapPrefix)
        {
            _key = key;
        }

        internal CustomDoubleMetadata(CustomDoubleMetadata other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num)
        {
        }

        internal CustomDoubleMetadata(H5DataSetId attr) : base(attr)
        { }

        #region BVBundleItem implementation
        internal override BVBundleItem GetSnapshot()
        {
            // get this object's constructor
            ConstructorInfo cinfo = null;
            bool passed_array_as_array = false;
            if (IsArray)
            {
                // Same search as the byte class, with SpoolableDataArray<double> first and
                // double[] as the fallback; scalars use the double constructor.
                cinfo = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new Type[2] { typeof(string), typeof(SpoolableDataArray<double>) }, null);

                if (cinfo == null)
                {
                    cinfo = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                        null, new Type[2] { typeof(string), typeof(double[]) }, null);
                    passed_array_as_array = true;
                }
            }
            else
                cinfo = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new Type[2] { typeof(string), typeof(double) }, null);

            // now invoke the constructor
            CustomDoubleMetadata copy = null;
            if (IsArray)
            {
                if (passed_array_as_array)
                    copy = (CustomDoubleMetadata)cinfo.Invoke(new object[] { _key, _value.ToCustomArray });
                else
                    copy = (CustomDoubleMetadata)cinfo.Invoke(new object[] { _key, _value });
            }
            else
                copy = (CustomDoubleMetadata)cinfo.Invoke(new object[] { _key, _value[0] });

            copy.SetSnapshotDataFrom(this);
            return copy;
        }
        #endregion

        /// <summary>
        /// Adds unspecialized pair to a response
        /// </summary>
        /// <param name="p"></param>
        internal override void AddToArgMap(ArgMap p)
        {
            p.Add(GetArgMapKey(), GetSerializableData());
        }

        internal override void AddToArgMap(ArgMap p, long start_index, long stop_index)
        {
            p.Put(GetArgMapKey(), GetSerializableData(start_index, stop_index));
        }

        /// <summary>
        /// Copied through the copy constructor, passing num on.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        {
            return base.Clone(num);
        }
    }

    /// <summary>
    /// Long-valued counterpart, keyed under its own prefix so long items never share a map key with
    /// byte or double items of the same user key.
    /// </summary>
    public sealed class CustomLongMetadata : CustomMetaDataBase<long>
    {
        internal static readonly string CustomMetaDataArgmapPrefix = "___BV___CUSTOM_LONG_METADATA__";

        protected override string _base_key { get { return CustomMetaDataArgmapPrefix; } }

        public static CustomLongMetadata CreateCustomMetadata(string key, long data)
        {
            return new CustomLongMetadata(key, data);
        }

        public static CustomLongMetadata CreateCustomMetadata(string key, long[] data)
        {
            return new CustomLongMetadata(key, data);
        }

        public static CustomLongMetadata CreateCustomMetadata(string key, ISpoolableDataArray<long> data)
        {
            return new CustomLongMetadata(key, data);
        }

        internal CustomLongMetadata(string key, long data) : base(data, CustomMetaDataArgmapPrefix)
        {
            _key = key;
        }

        internal CustomLongMetadata(string key, long[] data) : base(data, CustomMetaDataArgmapPrefix)
        {
            _key = key;
        }

        internal CustomLongMetadata(string key, ISpoolableDataArray<long> data) : base(data, CustomMetaDataArgmapPrefix)
        {
            _key = key;
        }

        internal CustomLongMetadata(CustomLongMetadata other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num)
        {
        }

        internal CustomLongMetadata(H5DataSetId attr) : base(attr)
        { }

        #region BVBundleItem implementation
        internal override BVBundleItem GetSnapshot()
        {
            // get this object's constructor
            ConstructorInfo cinfo = null;
            bool passed_array_as_array = false;
            if (IsArray)
            {
                // Same constructor search with SpoolableDataArray<long> first and long[] as the
                // fallback; scalars use the long constructor.
                cinfo = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new Type[2] { typeof(string), typeof(SpoolableDataArray<long>) }, null);

                if (cinfo == null)
                {
                    cinfo = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                        null, new Type[2] { typeof(string), typeof(long[]) }, null);
                    passed_array_as_array = true;
                }
            }
            else
                cinfo = GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new Type[2] { typeof(string), typeof(long) }, null);

            // now invoke the constructor
            CustomLongMetadata copy = null;
            if (IsArray)
            {
                if (passed_array_as_array)
                    copy = (CustomLongMetadata)cinfo.Invoke(new object[] { _key, _value.ToCustomArray });
                else
                    copy = (CustomLongMetadata)cinfo.Invoke(new object[] { _key, _value });
            }
            else
                copy = (CustomLongMetadata)cinfo.Invoke(new object[] { _key, _value[0] });

            copy.SetSnapshotDataFrom(this);
            return copy;
        }
        #endregion

        /// <summary>
        /// Adds unspecialized pair to a response
        /// </summary>
        /// <param name="p"></param>
        internal override void AddToArgMap(ArgMap p)
        {
            p.Add(GetArgMapKey(), GetSerializableData());
        }

        internal override void AddToArgMap(ArgMap p, long start_index, long stop_index)
        {
            p.Put(GetArgMapKey(), GetSerializableData(start_index, stop_index));
        }
    }

}
