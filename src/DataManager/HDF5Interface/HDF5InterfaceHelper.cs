/*
 * Reads and writes small HDF5 attributes that tag objects with a file version, boolean flags,
 * strings and a type identifier. Each reader and writer creates the type, dataspace and attribute
 * handles it needs and closes each non-null one in a finally block. Missing or unreadable
 * attributes mostly resolve to a default: 0 for the version, the caller's default for booleans,
 * null for strings and types. The type identifier links an HDF5 object to a .NET type through the
 * key-value pairs in DataManagerItem.DataManagerItemInfo.
 */
using System;
using System.Linq;
using System.Text;
using HDF5DotNet;

namespace Keysight.BenchVue.DataManager.HDF5Interface
{
    public static class HDF5InterfaceHelper
    {
        private const string DataTypeAttributeIdentifier = "__BV__Data_Type_Attribute";
        private const string VersionAttributeIdentifier = "__BV_File_Version_Attribute";
        /// <summary>
        /// Stores the version as a one-element native int attribute. Every exception is swallowed,
        /// so the caller cannot tell whether the version was written.
        /// </summary>
        public static void AddVersionToHDF(H5ObjectWithAttributes target, int version)
        {
            H5DataTypeId dataTypeId = null;
            H5DataSpaceId dataSpaceId = null;
            H5AttributeId attributeId = null;

            try
            {
                dataTypeId = H5T.copy(H5T.H5Type.NATIVE_INT);
                dataSpaceId = H5S.create_simple(1, new long[] { 1 });
                attributeId = H5A.create(target, VersionAttributeIdentifier, dataTypeId, dataSpaceId);

                H5A.write<int>(attributeId, dataTypeId, new H5Array<int>(new int[] { version }));
            }
            catch { }
            finally
            {
                if (dataTypeId != null) H5T.close(dataTypeId);
                if (dataSpaceId != null) H5S.close(dataSpaceId);
                if (attributeId != null) H5A.close(attributeId);
            }
        }

        /// <summary>
        /// Writes a scalar 8-bit attribute holding 1 for true and 0 for false; like AddVersionToHDF
        /// it ignores every failure, so an existing attribute of the same name is not overwritten.
        /// </summary>
        public static void AddBooleanAttribute(H5ObjectWithAttributes target, string attr_name, bool attr_value)
        {
            H5DataTypeId dataTypeId = null;
            H5DataSpaceId dataSpaceId = null;
            H5AttributeId attributeId = null;

            try
            {
                dataTypeId = H5T.copy(H5T.H5Type.NATIVE_B8);
                dataSpaceId = H5S.create(H5S.H5SClass.SCALAR);
                attributeId = H5A.create(target, attr_name, dataTypeId, dataSpaceId);

                H5A.write<byte>(attributeId, dataTypeId, new H5Array<byte>(new byte[] { attr_value ? (byte)1 : (byte)0 }));
            }
            catch { }
            finally
            {
                if (dataTypeId != null) H5T.close(dataTypeId);
                if (dataSpaceId != null) H5S.close(dataSpaceId);
                if (attributeId != null) H5A.close(attributeId);
            }
        }

        /// <summary>
        /// Extension method that reads the attribute's first byte and treats any nonzero value as
        /// true; if the attribute is missing or any step throws, default_val is returned.
        /// </summary>
        public static bool GetBooleanAttribute(this H5ObjectWithAttributes target, string attr_name, bool default_val = false)
        {
            H5AttributeId attributeId = null;
            H5DataTypeId dataTypeId = null;
            bool attr_value = default_val;

            try
            {
                attributeId = H5A.openByName(target, ".", attr_name);
                dataTypeId = H5A.getType(attributeId);

                byte[] hdfValue = new byte[1];
                H5Array<byte> value = new H5Array<byte>(hdfValue);
                H5A.read<byte>(attributeId, dataTypeId, value);
                attr_value = hdfValue[0] != 0;
            }
            catch { attr_value = default_val; }
            finally
            {
                if (dataTypeId != null) H5T.close(dataTypeId);
                if (attributeId != null) H5A.close(attributeId);
            }

            return attr_value;
        }
        // Determines if a given group contains a child group
        public static bool GroupExists(H5GroupId group, string name)
        {
            // Walks the group's links by name in increasing order; exceptions from these HDF5
            // calls are not caught here.
            long childCount = H5G.getInfo(group).nLinks;

            for (long i = 0; i < childCount; i++)
            {
                // Get the name of this group
                string childName = H5L.getNameByIndex(group, ".", H5IndexType.NAME, H5IterationOrder.INCREASING, i);
                // If this group's name matches the name of the group we're searching for, check if it's a group
                if (childName == name)
                {
                    // The first link with a matching name decides the result, so a dataset or
                    // other non-group object with that name gives false.
                    if (H5O.getInfoByName(group, childName).objectType == H5ObjectType.GROUP)
                        return true;
                    else
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns 0 when the version attribute cannot be opened, so files without one read as
        /// version 0. Other HDF5 errors, such as a failed read, reach the caller.
        /// </summary>
        public static int GetVersionFromHDF(H5ObjectWithAttributes target)
        {
            H5AttributeId attributeId = null;
            H5DataTypeId dataTypeId = null;
            int version = 0;

            try
            {
                attributeId = H5A.openByName(target, ".", VersionAttributeIdentifier);
                dataTypeId = H5A.getType(attributeId);

                int[] NetVal = new int[1];
                H5Array<int> value = new H5Array<int>(NetVal);
                H5A.read<int>(attributeId, dataTypeId, value);
                version = NetVal[0];
            }
            catch (H5AopenException)
            { }
            finally
            {
                if (dataTypeId != null) H5T.close(dataTypeId);
                if (attributeId != null) H5A.close(attributeId);
            }

            return version;
        }

        /// <summary>
        /// Writes the key under which typeof(T) appears in DataManagerItem.DataManagerItemInfo.
        /// First() throws InvalidOperationException when T is absent from that table, and nothing
        /// is written then.
        /// </summary>
        public static void AddIdentifyingAttribute<T>(H5ObjectWithAttributes target)
        {
            string classname = null;

            // Find this classname in the supported data manager classes.
            classname = DataManagerItem.DataManagerItemInfo.Where(item => item.Value == typeof(T)).First().Key;

            // Add the name attribute to the specified object
            HDF5InterfaceHelper.AddStringAttribute(target, DataTypeAttributeIdentifier, classname);
        }

        /// <summary>
        /// Reverses AddIdentifyingAttribute. Returns null when the attribute is missing, is not a
        /// string, or holds a key absent from the table, since every failure is caught.
        /// </summary>
        public static Type GetDatasetType(H5ObjectWithAttributes target)
        {
            Type type = null;
            string identifier;

            try
            {
                identifier = HDF5InterfaceHelper.GetStringAttribute(target, DataTypeAttributeIdentifier);
                if (identifier != null)
                {
                    type = DataManagerItem.DataManagerItemInfo.Where(attr => attr.Key == identifier).First().Value;
                }
                return type;
            }
            catch { return null; }
        }

        /// <summary>
        /// Writes val as a fixed-length ASCII string attribute sized to its character count. Unlike
        /// the other writers, it lets exceptions reach the caller once the handles are closed.
        /// </summary>
        public static void AddStringAttribute(H5ObjectWithAttributes target, string name, string val)
        {
            H5AttributeId attrID = null;
            H5DataSpaceId spaceID = null;
            H5DataTypeId typeID = null;

            try
            {
                // Create dataspace for the attribute
                spaceID = H5S.create(H5S.H5SClass.SCALAR);
                // Create the string data type
                typeID = H5T.create(H5T.CreateClass.STRING, val.Count());
                // If the attribute doesn't already exist, create it
                try
                {
                    // An existing attribute with this name makes create fail; the handler deletes
                    // it and creates it again, so the call overwrites the old value.
                    attrID = H5A.create(target, name, typeID, spaceID);
                }
                // If the attribute already exists, throws an exception, at which point we delete the old attribute then create a new one
                catch (H5AcreateException)
                {
                    H5A.Delete(target, name);
                    attrID = H5A.create(target, name, typeID, spaceID);
                }

                // Encoding.ASCII yields one byte per character, replacing non-ASCII characters
                // with '?', so the byte count matches the type size set above.
                H5Array<byte> name_hdfVal = new H5Array<byte>(Encoding.ASCII.GetBytes(val));
                H5A.write<byte>(attrID, typeID, name_hdfVal);
                name_hdfVal = null;
            }
            finally
            {
                // Release all objects that were acquired
                if (typeID != null) H5T.close(typeID);
                if (spaceID != null) H5S.close(spaceID);
                if (attrID != null) H5A.close(attrID);
            }
        }

        /// <summary>
        /// Handles both HDF5 string layouts: a variable-length string comes back as a native
        /// pointer marshalled as ANSI text, a fixed-length one as getSize bytes decoded as ASCII.
        /// Returns null for a non-string attribute or when any step throws.
        /// </summary>
        public static string GetStringAttribute(H5ObjectWithAttributes target, string name)
        {
            H5AttributeId attributeId = null;
            H5DataTypeId dataTypeId = null;
            string attr_value = null;

            try
            {
                attributeId = H5A.openByName(target, ".", name);
                dataTypeId = H5A.getType(attributeId);
                int length = H5T.getSize(dataTypeId);
                if (H5T.getClass(dataTypeId) == H5T.H5TClass.STRING)
                {
                    if (H5T.isVariableString(dataTypeId))
                    {
                        IntPtr[] hdfVal = new IntPtr[1];
                        H5Array<IntPtr> value = new H5Array<IntPtr>(hdfVal);
                        H5A.read<IntPtr>(attributeId, dataTypeId, value);
                        attr_value = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(hdfVal[0]);
                    }
                    else
                    {
                        byte[] temp = new byte[length];
                        H5A.read<byte>(attributeId, dataTypeId, new H5Array<byte>(temp));
                        attr_value = new System.Text.ASCIIEncoding().GetString(temp);
                    }
                }
            }
            catch { attr_value = null; }
            finally
            {
                if (dataTypeId != null) H5T.close(dataTypeId);
                if (attributeId != null) H5A.close(attributeId);
            }

            return attr_value;
        }
    }
}
