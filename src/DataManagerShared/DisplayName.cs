/*
 * String metadata marked with the key "BVDisplayName". It is created through CreateInstance, since
 * the string constructor is private, or restored from an ArgMap or an HDF5 dataset.
 */
using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVDisplayName")]
    public class DisplayName : StringMetaDataBase
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        public static DisplayName CreateInstance(string u)
        {
            return new DisplayName(u);
        }
		DisplayName(string u) : base(u) { }
        protected DisplayName(CommunicationsFabric.Protocol.ArgMap p) : base(p) { }
        DisplayName(DisplayName other, AllocLengthDataType n = new AllocLengthDataType() ) : base(other, n) { }
        internal DisplayName(H5DataSetId attr) : base(attr) { }
        /// <summary>
        /// Clone passes the allocation length through to the base copy constructor.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num= new AllocLengthDataType())
        {
            return new DisplayName(this, num);
        }
    }
}
