/*
 * Stores string metadata, either one value or an array, under a key chosen by the caller, and
 * moves it between memory, ArgMaps and HDF5 files. The key is always combined with
 * CustomMetaDataArgmapPrefix: prefix plus key names the ArgMap entry and the HDF5 dataset. The
 * prefix alone names the dataset attribute that holds the bare key. SaveToHDF5Group writes that
 * attribute when the dataset was empty, and the H5DataSetId constructor reads it back to recover
 * _key. GetSnapshot finds a constructor by reflection, so the (key, data) constructors also serve
 * as the snapshot path.
 */
using System;
using System.Linq;
using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{
    public class CustomStringMetadata :  StringMetaDataBase
    {
        /// <summary>
        /// Prepended to every key to form the ArgMap entry name and the dataset name, and used on
        /// its own as the name of the HDF5 attribute that stores the bare key.
        /// </summary>
        internal static readonly string CustomMetaDataArgmapPrefix = "___BV___CUSTOM_STRING_METADATA__";
        protected string _key;

        /// <summary>
        /// Each public constructor passes the prefix to AddKeyToList before storing the key; this
        /// one leaves the value to the base's parameterless constructor.
        /// </summary>
        public CustomStringMetadata(string key)
        {
            AddKeyToList(CustomMetaDataArgmapPrefix);
            _key = key;
        }
        public CustomStringMetadata(string key,string data) :base(data)
        {
            AddKeyToList(CustomMetaDataArgmapPrefix);
            _key = key;
        }
        public CustomStringMetadata(string key,string[] data) : base(data)
        {
            AddKeyToList(CustomMetaDataArgmapPrefix);
             _key = key;
        }
        /// <summary>
        /// Restores from a dataset written by SaveToHDF5Group: the base constructor takes the
        /// dataset, then the key is read from the dataset's attribute named by the prefix.
        /// </summary>
        internal CustomStringMetadata(H5DataSetId attr) : base(attr)
        {            
            H5DataSpaceId attr_space = null;
            H5DataTypeId attr_type = null;
            H5AttributeId attr_id = null;
            try
            {
                attr_id = H5A.open(attr, _base_key);
                attr_space = H5A.getSpace(attr_id);
                attr_type = H5A.getType(attr_id);
                // The buffer is sized from the attribute's string type, which SaveToHDF5Group
                // created with one byte per key character, so the whole key is read back; e.g. key
                // "gain" gives a 4-byte type.
                Byte[] data = new Byte[H5T.getSize(attr_type)];
                H5A.read<byte>(attr_id, attr_type, new H5Array<Byte>(data));
                _key = (new System.Text.ASCIIEncoding()).GetString(data);
            }
            finally
            {
                // Handles are closed whether or not a read step threw; any handle that was never
                // opened is still null and is skipped.
                if (attr_id != null)
                    H5A.close(attr_id);
                if (attr_space != null)
                    H5S.close(attr_space);
                if (attr_type != null)
                    H5T.close(attr_type);
            }

        }
        /// <summary>
        /// Creates an instance of CustomStringMetadata object
        /// </summary>
        /// <param name="key" >Name that follows the custom metadata key prefix </param>
        /// <param name="data" >Data to be associated with the key </param>
        public static CustomStringMetadata CreateCustomMetadata(string key, string data)
        {
            return new CustomStringMetadata(key, data);
        }
        /// <summary>
        /// Creates an instance of CustomStringMetadata object
        /// </summary>
        /// <param name="key" >Name that follows the custom metadata key prefix </param>
        /// <param name="data" >Data to be associated with the key </param>
        public static CustomStringMetadata CreateCustomMetadata(string key, string[] data)
        {
            return new CustomStringMetadata(key, data);
        }

        /// <summary>
        /// Creates a copy of this metadata
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override BVBundleItem Clone(AllocLengthDataType num = new AllocLengthDataType())
        {
            // The length argument is ignored, and the key and a copy of every value are copied.
            return new CustomStringMetadata(_key, (string[])ArrayValue.Clone());
        }
        internal override void AddToArgMap(CommunicationsFabric.Protocol.ArgMap p)
        {
            p.Add(GetArgMapKey(), GetSerializableData());
        }

        /// <summary>
        /// The constructor is looked up on the runtime type, so a derived class gets an instance of
        /// its own type, but it must declare a (string, string[]) or (string, string) constructor.
        /// Array items pass the whole value array, and scalars pass only the first element.
        /// </summary>
        internal override BVBundleItem GetSnapshot()
        {
            System.Reflection.ConstructorInfo constructor = null;
            if (IsArray)
                constructor = GetType().GetConstructor(
                                  System.Reflection.BindingFlags.Instance |
                                  System.Reflection.BindingFlags.NonPublic |
                                  System.Reflection.BindingFlags.Public, null,
                                  new Type[] { typeof(string), typeof(string[]) }, null);
            else
                constructor = GetType().GetConstructor(
                                     System.Reflection.BindingFlags.Instance |
                                     System.Reflection.BindingFlags.NonPublic |
                                     System.Reflection.BindingFlags.Public, null,
                                     new Type[] { typeof(string), typeof(string) }, null);

            CustomStringMetadata snapshot = null;
            if (IsArray)
                snapshot = (CustomStringMetadata)constructor.Invoke(new Object[] { _key, _value });
            else
                snapshot = (CustomStringMetadata)constructor.Invoke(new Object[] { _key, _value[0] });
            snapshot.SetSnapshotDataFrom(this);
            return snapshot;
        }
        protected string _base_key
        {
            get { return CustomStringMetadata.CustomMetaDataArgmapPrefix; }
        }
        /// <summary>
        /// Example: key "gain" gives "___BV___CUSTOM_STRING_METADATA__gain", which is used both as
        /// the ArgMap key and as the dataset name.
        /// </summary>
        protected string GetArgMapKey()
        {
            return _base_key + _key;
        }
        internal override void AddToArgMap(CommunicationsFabric.Protocol.ArgMap p, long start_index, long stop_index)
        {
            p.Put(GetArgMapKey(), GetSerializableData(start_index, stop_index));
        }
        /// <summary>
        /// Strings are written only when the dataset was just created or a full save is pending.
        /// The key attribute is added only when the dataset was reported empty, so dset stays open
        /// past the first try and is closed on every path below.
        /// </summary>
        internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
        {
            H5DataTypeId ttype = null;
            H5DataSetId dset = null;

            H5DataSpaceId dspace = null, filespace = null;
            H5PropertyListId plist = null;
            bool dset_created=false, was_empty=true;
            try
            {
                dset = OpenOrCreateHDF5Dataset(target, GetArgMapKey(), append, 128, out ttype, out dset_created, out was_empty);
                
                if (dset_created || _must_save_data_completely )
                {
                    var offset = 0;
                    dspace = H5D.getSpace(dset);
                    // The dataset is already extended to NumElements, so all elements are written
                    // from position 0, the new ones included.

                    plist = new H5PropertyListId(H5P.Template.DEFAULT);
                    // With offset 0, the memory space and the file selection both cover elements 0
                    // to NumElements-1; e.g. 3 values select a hyperslab with start 0 and count 3.
                    filespace = H5S.create_simple(1, new long[] { NumElements - offset });
                    H5S.selectHyperslab(dspace, H5S.SelectOperator.SET, new long[] { offset }, new long[] { NumElements - offset });

                    // Each string is copied to an unmanaged ANSI buffer, so the write receives C
                    // string pointers. A null value yields IntPtr.Zero, which the free loop skips.
                    IntPtr[] ptr_arr = new IntPtr[NumElements];

                    for (long i = 0; i < NumElements; i++)
                    {
                        var v = ArrayValue[i];
                        ptr_arr[i] = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(v);
                    }
                    H5D.write<IntPtr>(dset, ttype, filespace, dspace, plist, new H5Array<IntPtr>(ptr_arr));
                    // The buffers are freed only after H5D.write returns, because the library
                    // reads them during the write.
                    for (long i = 0; i < NumElements; i++)
                    {
                        if (ptr_arr[i] != IntPtr.Zero)
                        {
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr_arr[i]);
                            ptr_arr[i] = IntPtr.Zero;
                        }
                    }
                    ptr_arr = null;
                    // Clearing the flag means a later save to an existing dataset skips the
                    // rewrite until the flag is set again.
                    _must_save_data_completely = false;
                }
            }
            catch
            {
                if (dset != null)
                    H5D.close(dset);
                if (dspace != null)
                    H5S.close(dspace);
                if (filespace != null)
                    H5S.close(filespace);
                if (plist != null)
                    H5P.close(plist);
                // Nulling dset and dspace stops the finally block and the attribute step from
                // closing them a second time before the exception is rethrown.
                dspace = null;
                dset = null;
                throw;
            }
            finally
            {
                if (ttype != null)
                    H5T.close(ttype);
                if (dspace != null)
                    H5S.close(dspace);
                if (filespace != null)
                    H5S.close(filespace);
                if (plist != null)
                    H5P.close(plist);
            }
            if (was_empty)
            {
                H5DataSpaceId key_space = null;
                H5DataTypeId key_type = null;
                H5AttributeId key_id = null;
                try
                {
                    // The string type is sized to the key's character count, and Encoding.ASCII
                    // writes one byte per character, turning non-ASCII characters into '?', so the
                    // buffer fits the type exactly.
                    var num_chars = _key.Count();
                    key_type = H5T.create(H5T.CreateClass.STRING, num_chars);
                    key_space = H5S.create(H5S.H5SClass.SCALAR); 
                    // If H5A.create throws H5AcreateException, the exception is ignored and the
                    // save still completes without the key attribute.
                    key_id = H5A.create(dset, _base_key, key_type, key_space);
                    var key_arr = new H5Array<byte>(System.Text.Encoding.ASCII.GetBytes(_key));
                    H5A.write<byte>(key_id, key_type, key_arr);
                    key_arr = null;
                }
                catch (H5AcreateException _)
                {

                }
                finally
                {
                    if (key_type != null)
                        H5T.close(key_type);
                    if (key_space != null)
                        H5S.close(key_space);
                    if (key_id != null)
                        H5A.close(key_id);
                    if (dset != null)
                        H5D.close(dset);
                }
            }
            else
            {
                if (dset != null)
                    H5D.close(dset);
            }
        }

        /// <summary>
        /// Returns the bare key, without the prefix.
        /// </summary>
        internal override string BundleKey
        {
            get
            {
                return _key;
            }
        }

    }
}
