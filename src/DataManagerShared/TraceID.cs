/*
 * Holds one or more trace id strings under its own metadata key. ArgMap, HDF5 and copy handling
 * are left to StringMetaDataBase, and construction is public only through CreateInstance.
 */
using System.Xml.Serialization;

using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    [KeysAttribute("BVTraceID")]         // Necessary for all metadata that are part of BVTrace bundle to format them uniquely for metadata search
    public class TraceID : StringMetaDataBase
    {
        //*************************************************************
        // Construction
        //*************************************************************
        [System.Reflection.Obfuscation(Exclude = true)]
        public static TraceID CreateInstance(string u) { return new TraceID(u); }
        public static TraceID CreateInstance(string[] u) { return new TraceID(u); }
        private TraceID(string u) : base(u) { }
        private TraceID(string[] u) : base(u) { }
        protected TraceID(ArgMap p) : base(p) { }
        private TraceID(TraceID other, AllocLengthDataType n = default(AllocLengthDataType)) : base(other, n) { }
        internal TraceID(H5DataSetId attr) : base(attr) { }

        /// <summary>
        /// Overridden so a clone is built by this type's copy constructor and stays a TraceID
        /// carrying the BVTraceID key. num is passed straight to the base copy constructor.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        {
            return new TraceID(this, num);
        }
    }
}
