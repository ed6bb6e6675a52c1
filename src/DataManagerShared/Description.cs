/*
 * String metadata marked with the key "BVDescription". It is created through CreateInstance, since
 * the string constructor is private, or restored from an ArgMap or an HDF5 dataset.
 */
using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVDescription")]
    public class Description : StringMetaDataBase
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        public static Description CreateInstance(string u)
        {
            return new Description(u);
        }
        Description(string u) : base(u) { }
        protected Description(CommunicationsFabric.Protocol.ArgMap p) : base(p) { }
        Description(Description other, AllocLengthDataType n= new AllocLengthDataType()) : base(other, n) { }
        internal Description(H5DataSetId attr) : base(attr) { }
        /// <summary>
        /// Clone passes the allocation length through to the base copy constructor.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = new AllocLengthDataType())
        {
            return new Description(this,num);
        }
    }


}
