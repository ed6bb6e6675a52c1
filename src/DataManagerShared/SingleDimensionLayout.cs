/*
 * Layout element that exports a single DataHandle, given as ExportData. The public constructor
 * passes Word to MaskTheExportTarget. ToArgMap nests the handle's ArgMap under one key, and the
 * protected ArgMap constructor reads it back.
 */
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    public class SingleDimensionLayout : LayoutElement
    {
        private DataHandle _DataHandle;
        private const string SingleDimensionLayoutHandleKey = "SingleDimensionLayoutHandle";

        public SingleDimensionLayout(string label, DataHandle dataHandle, LayoutElementFormator formator = null) : base(label, formator)
        {
             _DataHandle = dataHandle;

            MaskTheExportTarget(FileExportTypeEnum.Word);
        }

        /// <summary>
        /// Without the handle key, ExportData stays null, which matches a layout written with no
        /// handle.
        /// </summary>
        protected SingleDimensionLayout(ArgMap oKfmap) : base(oKfmap)
        {
            _DataHandle = null;

            if (oKfmap.ContainsKey(SingleDimensionLayoutHandleKey))
            {
                ArgMap oArgMap =  oKfmap[SingleDimensionLayoutHandleKey] as ArgMap;
                _DataHandle = DataHandle.GetDataHandleFromArgmap(oArgMap);
            }
        }

        public DataHandle ExportData
        {
            get { return _DataHandle; }
            set { _DataHandle = value; }
        }

        internal override ArgMap ToArgMap()
        {
            ArgMap oMap = null;
            lock (_SyncObject)
            {
                oMap = base.ToArgMap();
                // A null handle writes no key rather than an empty map.
                if (_DataHandle != null)
                {
                    ArgMap oDataMap = new ArgMap();
                    _DataHandle.AddToArgMap(oDataMap);
                    oMap[SingleDimensionLayoutHandleKey] = oDataMap;
                }
            }

            return oMap;
        }

    }
}
