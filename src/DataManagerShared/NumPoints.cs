/*
 * Scalar long metadata item under the key "BVNumPoints"; all behaviour comes from
 * GenericScalarMetaData<long>, and its CreateInstance is internal, so only this assembly can
 * create one directly.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVNumPoints")]
    public class NumPoints : GenericScalarMetaData<long>
    {
        #region Constructors

        [System.Reflection.Obfuscation(Exclude = true)]
        internal static NumPoints CreateInstance(long u)
        { return new NumPoints(u); }

        private NumPoints(long u) : base(u) { }
        protected NumPoints(ArgMap p) : base(p)
        { }

        private NumPoints(NumPoints other, AllocLengthDataType n = default(AllocLengthDataType)) : base(other, n) { }

        #endregion

        internal NumPoints(H5DataSetId attr) : base(attr) { }
    }
}
