/*
 * Defines ApplicationID, a keyed string metadata item that holds one string or a string array
 * through the string metadata base. Instances come from the two public CreateInstance overloads,
 * an argument map, an HDF5 dataset, or the copy constructor used by Clone; none of the
 * constructors add logic of their own.
 */
using HDF5DotNet;
using System.Linq;
using Keysight.CommunicationsFabric.Protocol;



namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVApplicationID")]
    public class ApplicationID : StringMetaDataBase
    {
        // external creator
        [System.Reflection.Obfuscation(Exclude = true)]
        public static ApplicationID CreateInstance(/*BV Data Item*/ string u)
        {
            return new ApplicationID(u);
        }

        public static ApplicationID CreateInstance(string[] u)
        {
            return new ApplicationID(u);
        }

        private ApplicationID(string u) : base(u)
        { }
        private ApplicationID(string[] u) : base(u)
        { }
        private ApplicationID(ApplicationID other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num)
        { }
        protected ApplicationID(ArgMap p) : base(p)
        { }

        /// <summary>
        /// Create a new ApplicationID from an HDF5 Dataset who's label includes the corresponding ApplicationID.
        /// </summary>
        /// <param name="attr"></param>
        internal ApplicationID(H5DataSetId attr) : base(attr)
        { }

        /// <summary>
        /// Clone goes through the copy constructor, so the copy keeps this type and gets num passed
        /// on to the base.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        {
            return new ApplicationID(this, num);
        }
    }
}
