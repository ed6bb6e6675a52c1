using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Helpers for scalar 64-bit integer attributes.
    /// </summary>
    class HDF5AttributeHelper
    {
        /// <summary>
        /// Either flag value ends with the attribute written: true tries open before create, false
        /// tries create before open. Every failure is silently swallowed, so callers cannot tell
        /// whether the write happened.
        /// </summary>
        public static void AddLongAttribute(H5ObjectWithAttributes target, string attr_name, long attr_value, bool replace)
        {
            H5DataTypeId dataType = null;
            H5DataSpaceId spaceId = null;
            H5AttributeId attributeId = null;
            try
            {
                dataType = H5T.copy(H5T.H5Type.NATIVE_LLONG);
                spaceId = H5S.create(H5S.H5SClass.SCALAR);
                if (replace == true)
                {
                    try
                    {
                        attributeId = H5A.open(target, attr_name);
                    }
                    catch (H5AopenException)
                    {
                        attributeId = H5A.create(target, attr_name, dataType, spaceId);
                    }
                }
                else
                {
                    try
                    {
                        attributeId = H5A.create(target, attr_name, dataType, spaceId);
                    }
                    catch (H5AcreateException)
                    {
                        attributeId = H5A.open(target, attr_name);

                    }
                }
                // One long is written into the scalar space.
                H5A.write(attributeId, dataType, new H5Array<long>(new long[] { attr_value }));

            }
            catch
            {

            }
            finally
            {
                // Each id is closed only if it was obtained, so a failure part way through does
                // not leak the ids already opened.
                if (dataType != null) {H5T.close(dataType); }
                if (spaceId != null) { H5S.close(spaceId); }
                if (attributeId != null) { H5A.close(attributeId); }
            }
        }
        /// <summary>
        /// Returns default_val when the attribute is missing or cannot be read.
        /// </summary>
        public static long GetLongAttribute(H5ObjectWithAttributes target, string attr_name, long default_val = 0)
        {
            H5AttributeId attr_id = null;
            H5DataTypeId data_type_id = null;
            long answer = default_val;
            try
            {
                // "." names target itself as the object that holds the attribute.
                attr_id = H5A.openByName(target, ".", attr_name);
                // The attribute's stored type is passed as the memory type for the read into the
                // long buffer.
                data_type_id = H5A.getType(attr_id);
                long[] data = new long[1];
                H5Array<long> val = new H5Array<long>(data);
                H5A.read(attr_id, data_type_id, val);
                answer = data[0];
            }
            catch
            {
                answer = default_val;
            }
            finally
            {
                if (data_type_id != null) {H5T.close(data_type_id);}
                if (attr_id != null) {H5A.close(attr_id);}
            }
            return answer;
        }
        // we can verify if a particular dataset exists in a group (check w/ the string) but the getNameByIndex returns a null string, which crashes DMTS code
        //     so this helper, assumes there's an exception for its first attemp and doesn't crash and allows the subsequend checks to proceed.
        public static bool DatasetExistsInGroup(H5GroupId group, string name)
        {
            try
            {
                try
                {
                    if (H5L.Exists(group, name) == true)
                    {
                        return true;
                    }
                }
                catch
                {
                    // it failed so try by index as well
                }

                // nLinks counts every link in the group, not only datasets, so a name match here
                // can also be a subgroup.
                var count = (long)H5G.getInfo(group).nLinks;
                for (long i = 0; i < count; i++)
                {
                    string dataSetname = H5L.getNameByIndex(group, ".", H5IndexType.NAME, H5IterationOrder.INCREASING, i);
                    if (dataSetname == name)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                H5.GarbageCollect();
                // if we fail again, try to open the dataset directly
                H5DataSetId testExistanceofDataset = null;
                bool answer = false;
                try
                {
                    // If this last open throws, the dataset is reported as missing. The finally only
                    // closes a dataset that was opened.
                    testExistanceofDataset = H5D.open(group, name);
                    answer = true;
                }
                catch
                {
                    answer = false;
                }
                finally
                {
                    if (testExistanceofDataset != null) { H5D.close(testExistanceofDataset); }
                }
                return answer;
            }
        }


    }
}
