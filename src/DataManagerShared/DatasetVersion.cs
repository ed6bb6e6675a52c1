/*
 * Integer scalar metadata marked with the key "BVDatasetVersion", created by CreateInstance or
 * restored from an ArgMap or an HDF5 dataset.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;


namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVDatasetVersion")]
    public class DatasetVersion : GenericScalarMetaData<int>
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        public static DatasetVersion CreateInstance(int u)
        {
            return new DatasetVersion(u);
        }
        DatasetVersion(int u) : base(u) { }
        protected DatasetVersion(ArgMap p) : base(p) { }
        /// <summary>
        /// This copy constructor forwards the allocation length to the base; the class declares no
        /// Clone override of its own.
        /// </summary>
        DatasetVersion(DatasetVersion other, AllocLengthDataType n=new AllocLengthDataType() ) : base(other, n) { }
        internal DatasetVersion(H5DataSetId attr) : base(attr) { }
    }


}
