/*
 * String metadata marked with the key "BVDatasetIdentifier". Because its string constructor is
 * private, instances come from CreateInstance, an ArgMap or an HDF5 dataset.
 */
using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{   
    [Keys("BVDatasetIdentifier")]
    public class DatasetIdentifier : StringMetaDataBase
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        public static DatasetIdentifier CreateInstance(string u)
        {
            return new DatasetIdentifier(u);
        }
        DatasetIdentifier(string u) : base(u) {  }
        protected DatasetIdentifier(CommunicationsFabric.Protocol.ArgMap p) : base(p) { }
        DatasetIdentifier(DatasetIdentifier other, AllocLengthDataType n=new AllocLengthDataType()) : base(other, n) {  }
        internal DatasetIdentifier(H5DataSetId attr) : base(attr) { }
        /// <summary>
        /// Copies through the base copy constructor and passes the allocation length on to it.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = new AllocLengthDataType())
        {
            return new DatasetIdentifier(this, num);
        }
    }

}
