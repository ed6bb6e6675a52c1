/*
 * Identifies a variable inside a dataset by its key, owning process and owning DataManager
 * service, all inherited from BVHandle, plus the DatasetHandle it belongs to, and carries it
 * between processes as ArgMap entries. AddToArgMap and GetVarHandleFromArgmap write and read the
 * same format through the three key constants, so both must change together.
 */
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    public class VarHandle : BVHandle
    {
        const string _var_handle_string = "BVVarHandle";
        const string _var_owning_process_string = "BVVarOwningProcess";
        const string _var_dm_owning_process_string = "BVVarDmOwningProcess";

        private DatasetHandle _dataset;
        internal DatasetHandle Dataset { get { return _dataset; } }

        public string Name { get { return _key; } }

        public override int GetHashCode()
        {
            // The sum is computed once and cached, with zero meaning not yet computed, so a sum
            // that is itself zero is worked out again on every call.
            if (_hash_code == 0)
            {
                _hash_code = base.GetHashCode() + _dataset.GetHashCode();
            }
            return _hash_code;
        }
        internal VarHandle(string key, int owning_process, DatasetHandle owning_dataset, string dmOwning_service) : base(key, owning_process, dmOwning_service)
        {
            _dataset = owning_dataset;
        }

        public void AddToArgMap(ArgMap p)
        {
            p.Put(_var_handle_string, _key);
            p.Put(_var_owning_process_string, _owning_process);
            p.Put(_var_dm_owning_process_string, _owning_DataManager_Service);
            // The dataset handle goes into the same map under its own keys and is read back by
            // GetDatasetHandle in GetVarHandleFromArgmap.
            p.AddDatasetHandle(_dataset);
        }
        // static version that creates a Var handle from an argmap
        public static VarHandle GetVarHandleFromArgmap(ArgMap p)
        {
            string key = p.GetString(_var_handle_string);
            if (key == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.CANT_OPEN, "Tried to extract a VarHandle that doesn't have a key value");
            }
            // A zero owning process ID, which is also the default passed to GetInt, is rejected as
            // missing.
            int owning_proccess = p.GetInt(_var_owning_process_string, 0);
            if (owning_proccess == 0)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.CANT_OPEN, "Tried to extract a VarHandle that doesn't have an owning process ID");
            }
            DatasetHandle owning_dataset = p.GetDatasetHandle();
            if (owning_dataset == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.CANT_OPEN, "Tried to extract a VarHandle that doesn't have an owning DatasetHandle");
            }
            string dm_owning_process = p.GetString(_var_dm_owning_process_string);
            if (dm_owning_process == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.CANT_OPEN, "Tried to extract a VarHandle that doesn't have a DM Owning process id");
            }
            return new VarHandle(key, owning_proccess, owning_dataset, dm_owning_process);
        }

        public override string ToString()
        {
            // Joins the dataset key and the variable key with a slash, so dataset "run1" and
            // variable "volts" give "run1/volts".
            return Dataset._key + "/" + _key;
        }
    }
}
