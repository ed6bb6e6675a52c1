/*
 * Holds one or more trace colors as int values (the parameters are named argb) under its own
 * metadata key. Every constructor forwards to GenericMetaData<int>, which does the ArgMap, HDF5
 * and copy handling. The CreateInstance overloads are the only public way to build one.
 */
using System.Xml.Serialization;

using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    [KeysAttribute("BVTraceColor")]         // Necessary for all metadata that are part of BVTrace bundle to format them uniquely for metadata search
    public class TraceColor : GenericMetaData<int>
    {
        //*************************************************************
        // Construction
        //*************************************************************
        [System.Reflection.Obfuscation(Exclude = true)]
        public static TraceColor CreateInstance(int argb) { return new TraceColor(argb); }
        public static TraceColor CreateInstance(int[] argb) { return new TraceColor(argb); }
        private TraceColor(int argb) : base(argb) { }
        private TraceColor(int[] argb) : base(argb) { }
        protected TraceColor(ArgMap p) : base(p) { }
        private TraceColor(TraceColor other, AllocLengthDataType n = default(AllocLengthDataType)) : base(other, n) { }
        /// <summary>
        /// Loads from an HDF5 dataset through the base class, even though the parameter is named
        /// attr.
        /// </summary>
        internal TraceColor(H5DataSetId attr) : base(attr) { }
    }
}
