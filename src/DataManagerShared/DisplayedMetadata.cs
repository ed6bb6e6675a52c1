/*
 * String metadata marked with the key "BVDisplayedMetadata" that holds one string or an array of
 * them, depending on which CreateInstance overload is called. It can also be restored from an
 * ArgMap or an HDF5 dataset.
 */
using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVDisplayedMetadata")]
    public class DisplayedMetadata : StringMetaDataBase
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        public static DisplayedMetadata CreateInstance(string u)
        {
            return new DisplayedMetadata(u);
        }
        public static DisplayedMetadata CreateInstance(string[] u)
        {
            return new DisplayedMetadata(u);
        }
        DisplayedMetadata(string u) : base(u) { }
        DisplayedMetadata(string[] u) : base(u) { }
        protected DisplayedMetadata(CommunicationsFabric.Protocol.ArgMap p) : base(p) { }
        DisplayedMetadata(DisplayedMetadata other,  AllocLengthDataType n= new AllocLengthDataType() ) : base(other, n) { }
        internal DisplayedMetadata(H5DataSetId attr) : base(attr) { }
        /// <summary>
        /// Clone passes the allocation length through to the base copy constructor, for both single
        /// and array values.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = new AllocLengthDataType())
        {
            return new DisplayedMetadata(this, num);
        }
    }
}
