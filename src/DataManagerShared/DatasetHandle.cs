/*
 * Identifies a dataset by key, owning process id, owning data manager service and an optional
 * namespace, and moves that identity through an ArgMap. AddToArgMap writes all four under fixed
 * keys, and GetDatasetHandleFromArgmap reads them back. It throws argmapContentsNotComplete when
 * the key, owner or service is missing, while the namespace may be absent.
 */
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    public class DatasetHandle : BVHandle
    {
        private const string dataset_handle_string = "BVDatasetHandle";
        private const string dataset_owner_string = "BVDatasetOwningProcess";
        private const string dataset_DM_owner_string = "BVDatasetDMOwningProcess"; // This make sures we know which dataset we are talking to if we have more than one DM up. 
        private const string dataset_namespace_string = "BVDatasetNamespace"; // this is the namespace that the dataset might live in

        /// <summary>
        /// Null or empty both mean the dataset is not in a namespace, which is how IsNamespace
        /// decides.
        /// </summary>
        private string _namespace = null;
        public string Name { get { return _key; } }
        public string Namespace { get { return _namespace; } }
        public bool IsNamespace { get { return _namespace != null && _namespace.Length > 0; } }

        internal DatasetHandle(string key, int owning_process, string dmOwning_Service) : base(key, owning_process, dmOwning_Service) { }
        internal DatasetHandle(string key, int owning_process, string dmOwning_Service, string dataset_namespace) : base(key, owning_process, dmOwning_Service) { _namespace = dataset_namespace; }

        /// <summary>
        /// Computed on the first call and kept in the inherited _hash_code field. A non-null
        /// namespace is added to the base hash, so one key in two namespaces hashes differently. A
        /// sum of zero is not kept and is recomputed on each call.
        /// </summary>
        public override int GetHashCode()
        {
            if (_hash_code == 0)
            {
                _hash_code = base.GetHashCode();
                if (_namespace != null) _hash_code += _namespace.GetHashCode();
            }
            return _hash_code;
        }

        public void AddToArgMap(ArgMap p)
        {
            p.Put(dataset_handle_string, _key);
            p.Put(dataset_owner_string, _owning_process);
            p.Put(dataset_DM_owner_string, _owning_DataManager_Service);
            p.Put(dataset_namespace_string, _namespace);
        }
        public static DatasetHandle GetDatasetHandleFromArgmap(ArgMap p)
        {
            string key = p.GetString(dataset_handle_string);
            if (key == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.argmapContentsNotComplete, "Tried to extract a DatasetHandle that doesn't have a key value");
            }
            int owning_process = p.GetInt(dataset_owner_string);
            // An owner id of 0 is treated as absent and rejected.
            if (owning_process == 0)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.argmapContentsNotComplete, "Tried to extract a DatasetHandle that doesn't have a key value");
            }
            string DataManager_Service = p.GetString(dataset_DM_owner_string);
            if (DataManager_Service == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.argmapContentsNotComplete, "Tried to extract a DatasetHandle that doesn't have a DM Owning process id");
            }
            string dataset_namespace = p.GetString(dataset_namespace_string, null);
            // An empty namespace is turned into null, so the rebuilt handle hashes the same as one
            // created with no namespace, and IsNamespace stays false.
            if (dataset_namespace != null && dataset_namespace.Length == 0) dataset_namespace = null;
            DatasetHandle ds = new DatasetHandle(key, owning_process, DataManager_Service, dataset_namespace);
            return ds;
        }
    }
}
