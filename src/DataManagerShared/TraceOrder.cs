/*
 * Holds one or more trace order strings under its own metadata key. ArgMap, HDF5 and copy handling
 * are left to StringMetaDataBase, and construction is public only through the two CreateInstance
 * overloads.
 */
using System.Xml.Serialization;

using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    [KeysAttribute("BVTraceOrder")]         // Necessary for all metadata that are part of BVTrace bundle to format them uniquely for metadata search
    public class TraceOrder : StringMetaDataBase
    {
        //*************************************************************
        // Construction
        //*************************************************************
        [System.Reflection.Obfuscation(Exclude = true)]
        public static TraceOrder CreateInstance(string u) { return new TraceOrder(u); }
        public static TraceOrder CreateInstance(string[] u) { return new TraceOrder(u); }
        private TraceOrder(string u) : base(u) { }
        private TraceOrder(string[] u) : base(u) { }
        protected TraceOrder(ArgMap p) : base(p) { }
        private TraceOrder(TraceOrder other, AllocLengthDataType n = default(AllocLengthDataType)) : base(other, n) { }
        internal TraceOrder(H5DataSetId attr) : base(attr) { }

        /// <summary>
        /// Overridden so a clone is built by this type's copy constructor and stays a TraceOrder
        /// carrying the BVTraceOrder key. num is passed straight to the base copy constructor.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        {
            return new TraceOrder(this, num);
        }
    }
}
