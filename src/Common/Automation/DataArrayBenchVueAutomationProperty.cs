/*
 * Represents a read-only data array automation property that refers to its data through a
 * DatasetHandle instead of holding values itself. ToArgMap nests the handle's own ArgMap under one
 * key when a handle is set, and PropFromArgMap rebuilds the handle from that nested map. The
 * generic Value always reads as an empty string and ignores writes.
 */
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// DataArrayBenchVueAutomationProperty
    /// </summary>
    public class DataArrayBenchVueAutomationProperty : BenchVueAutomationProperty, IDataArrayBenchVueAutomationProperty
    {
        /// <summary>
        /// DataArrayBenchVueAutomationProperty
        /// </summary>
        public DataArrayBenchVueAutomationProperty()
            : base()
        {
            // Only Get is supported; Set and Sweep are both off.
            SupportsGet = true;
            SupportsSweep = false;
            SupportsSet = false;
            this.PropertyType = BenchVueAutomationPropertyTypes.DataArray;
        }

        #region Fields
        private DatasetHandle _datasetHandle;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Handle to the data in DataBlock
        /// </summary>
        public DatasetHandle DataArrayDatasetHandle
        {
            get { return _datasetHandle; }
            set { _datasetHandle = value; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// ToArgMap
        /// </summary>
        /// <returns></returns>
        public override Keysight.CommunicationsFabric.Protocol.ArgMap ToArgMap()
        {
            ArgMap argmap = base.ToArgMap();

            // With no handle the key is omitted, and PropFromArgMap then leaves any existing
            // handle unchanged.
            if (this.DataArrayDatasetHandle != null)
            {
                ArgMap datasetMap = new ArgMap();
                DataArrayDatasetHandle.AddToArgMap(datasetMap);
                argmap["DataArrayDatasetHandle"] = datasetMap;
            }
            return argmap;
        }

        /// <summary>
        ///  Builds the present argmap from an input ArgMap
        /// </summary>
        /// <param name="map">source argmap</param>
        public override void PropFromArgMap(ArgMap map)
        {
            if (map.ContainsKey("DataArrayDatasetHandle"))
            {
                ArgMap datasetMap = (ArgMap)map["DataArrayDatasetHandle"];
                // The handle is replaced only when the key is present, and the entry is cast to
                // ArgMap, so any other type throws InvalidCastException.
                this.DataArrayDatasetHandle = DatasetHandle.GetDatasetHandleFromArgmap(datasetMap);
            }
        }

        public override object Value
        {
            get
            {
                // The array data is reached through DataArrayDatasetHandle, not Value, which
                // always reads as an empty string; the setter discards whatever is assigned.
                return "";
            }
            set
            {
            }
        }
        #endregion Methods
    }
}
