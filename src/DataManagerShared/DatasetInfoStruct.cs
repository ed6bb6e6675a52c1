/*
 * Bundles a dataset handle with the id of the process owning it and the id of the Data Manager
 * process, all read-only; only the internal constructor sets them, so a default instance holds a
 * null handle and zero ids.
 */
namespace Keysight.BenchVue.DataManagerShared
{

    public struct DatasetInfoStruct
    {
        private DatasetHandle _handle;
        private int _owningProcessId;
        private int _owning_DataManager_process;

        public DatasetHandle handle
        {
            get
            {
                return _handle;
            }
        }

        public int owningProcessId
        {
            get
            {
                return _owningProcessId;
            }
        }

        public int owningDataManagerProcessId
        {
            get
            {
                return _owning_DataManager_process;
            }
        }

        internal DatasetInfoStruct(DatasetHandle h, int p, int dmProcess)
        {
            _handle = h;
            _owningProcessId = p;
            _owning_DataManager_process = dmProcess;
        }
    }
}
