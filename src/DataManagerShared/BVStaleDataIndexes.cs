/*
 * Integer metadata item stored under the key "BVStaleDataIndexes", holding either one int or an
 * int array. Every constructor forwards to GenericMetaData<int>, so storage, serialization and
 * HDF5 reading and writing all come from that base.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVStaleDataIndexes")]
    public class BVStaleDataIndexes : GenericMetaData<int>
    {
        #region Constructors
        [System.Reflection.Obfuscation(Exclude = true)]
        public static BVStaleDataIndexes CreateInstance(int u)
        { return new BVStaleDataIndexes(u); }

        public static BVStaleDataIndexes CreateInstance(int[] u)
        { return new BVStaleDataIndexes(u); }

        private BVStaleDataIndexes(int u) : base(u) { }
        private BVStaleDataIndexes(int[] u) : base(u) { }
        protected BVStaleDataIndexes(ArgMap p) : base(p)
        { }

        /// <summary>
        /// Copy constructor; the optional length is passed unchanged to the base copy.
        /// </summary>
        private BVStaleDataIndexes(BVStaleDataIndexes other, AllocLengthDataType n = default(AllocLengthDataType)) : base(other, n) { }

        #endregion

        internal BVStaleDataIndexes(H5DataSetId attr) : base(attr) { }
    }
}
