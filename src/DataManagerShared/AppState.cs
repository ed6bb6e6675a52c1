/*
 * Defines two keyed metadata item types: AppState, a byte value or byte array kept by the generic
 * byte metadata base, and AxisLabel, a string kept by the string metadata base. Outside code
 * creates them through the public static CreateInstance methods. Internally they are also built
 * from an argument map, from another instance with an allocation length, or from an HDF5 dataset
 * read back from file; each constructor hands its input to the base, which does the storage and
 * conversion.
 */
using HDF5DotNet;
using System.Linq;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVAppState")]
    public class AppState : GenericMetaData<byte>
    {
        [System.Reflection.Obfuscation(Exclude = true)] 
        public static AppState CreateInstance(byte u)
        {
            return new AppState(u);
        }

        /// <summary>
        /// Array overload: the whole byte array becomes the value, where the overload above stores
        /// a single byte.
        /// </summary>
        public static AppState CreateInstance(byte[] u)
        {
            return new AppState(u);
        }

        private AppState(byte u) : base(u)
        { }
        private AppState(byte[] u) : base(u)
        { }
        protected AppState(ArgMap p) : base(p)
        { }
        private AppState( AppState other, AllocLengthDataType n = default(AllocLengthDataType)) : base(other, n)
        { }

        /// <summary>
        /// Create a new AppState from an HDF5 Dataset who's label includes the corresponding AppState.
        /// </summary>
        /// <param name="attr"></param>
        internal AppState(H5DataSetId attr) : base(attr)
        { }
    }

    [Keys("BVAxisLabel")]
    public class AxisLabel : StringMetaDataBase
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        public static AxisLabel CreateInstance(string u)
        {
            return new AxisLabel(u);
        }

        private AxisLabel(string u) : base(u)
        { }
        protected AxisLabel(ArgMap p) : base(p)
        { }
        private AxisLabel(AxisLabel other, AllocLengthDataType n = default(AllocLengthDataType)) : base(other, n)
        { }
        internal AxisLabel(H5DataSetId attr) : base(attr)
        { }

        /// <summary>
        /// Copies through the private copy constructor, so the result keeps this type and num
        /// reaches the base unchanged.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        {
            return new AxisLabel(this, num);
        }
    }
}
