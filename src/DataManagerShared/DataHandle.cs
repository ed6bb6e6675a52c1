/*
 * Identifies one data item by its key, the owning process id, the owning data manager service and
 * the dataset that holds it, and moves that identity through an ArgMap. AddToArgMap writes all
 * four into one flat map, dataset included. GetDataHandleFromArgmap reads them back and throws
 * argmapContentsNotComplete for the first field it finds missing, checking in the order key,
 * owner, dataset, service.
 */
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    public class DataHandle : BVHandle
    {
        private const string data_handle_string = "BVDataHandle";
        private const string data_handle_owner_string = "BVDataOwningProcess";
        private const string data_handle_Dm_owner_string = "BVDataDmOwningProcess";

        private DatasetHandle _dataset;
        public DatasetHandle Dataset { get { return _dataset; } }

        public string Name { get { return _key; } }

        /// <summary>
        /// The hash is computed once and kept in the inherited _hash_code field. It adds the
        /// dataset's hash to the base hash, so the same key in two datasets hashes differently. A
        /// sum that comes out as zero is not kept and is recomputed on the next call.
        /// </summary>
        public override int GetHashCode()
        {
            if (_hash_code == 0)
            {
                _hash_code = base.GetHashCode() + _dataset.GetHashCode();
            }
            return _hash_code;
        }

        /// <summary>
        /// Internal, so code outside this assembly cannot construct a handle directly.
        /// </summary>
        internal DataHandle(string key, int owner, DatasetHandle dataset, string DataManager_Service)
            : base(key, owner, DataManager_Service)
        {
            _dataset = dataset;
        }
        public void AddToArgMap(ArgMap p)
        {
            p.Put(data_handle_string, _key);
            p.Put(data_handle_owner_string, _owning_process);
            p.Put(data_handle_Dm_owner_string, _owning_DataManager_Service);
            p.AddDatasetHandle(_dataset);
        }

        public static DataHandle GetDataHandleFromArgmap(ArgMap p)
        {
            string key = p.GetString(data_handle_string);
            if (key == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.argmapContentsNotComplete, "Tried to extract a DataHandle that doesn't have a key value");
            }
            // A missing owner reads as the default 0, so an owner id of 0 is treated as absent and
            // rejected.
            int owning_process = p.GetInt(data_handle_owner_string, 0);
            if (owning_process == 0)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.argmapContentsNotComplete, "Tried to extract a DataHandle that doesn't have an owning process ID");
            }
            DatasetHandle dataset = p.GetDatasetHandle();
            if (dataset == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.argmapContentsNotComplete, "Tried to extract a DataHandle that doesn have an owning DatasetHandle");
            }
            string DataManager_Service = p.GetString(data_handle_Dm_owner_string);
            if (DataManager_Service == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.argmapContentsNotComplete, "Tried to extract a DataHandle that doesn't have a DM Owning process id");
            }
            DataHandle ret = new DataHandle(key, owning_process, dataset, DataManager_Service);
            if (ret == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.cannotFindData, "Extracted a data handle but got a NULL value back.");
            }
            return ret;
        }
    }
}
