using System;
using System.Collections.Generic;
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;
using Protocol = Keysight.CommunicationsFabric.Protocol;
using System.Linq;
using System.Threading;
using Keysight.BenchVue.Common;

using Newtonsoft.Json.Linq;

using csmatio.types;
using csmatio.io;
using HDF5DotNet;
using System.IO.Compression;
using System.Collections.Concurrent;
using System.IO;

#if !Core
using System.Windows;
#endif

namespace Keysight.BenchVue.DataManager
{
    public partial class DataManager : IDataManager
    {
        private void QueueUpdate(VarHandle v, bool data_was_appended_only)
        {

            lock (_objectsBeingUpdated)
            {
                Variable var = GetDatasetFromHandle(v.Dataset).GetVarFromHandle(v);
                foreach (UpdateStuff us in _objectsBeingUpdated)
                {
                    foreach (var h in us.handles)
                    {
                        var data_obj = GetDatasetFromHandle(h.Dataset).GetDataFromHandle(h);
                        if (h != null && var.DependsOn(data_obj))
                        {
                            lock (_pending_updates)
                            {
                                Tuple<VarHandle, bool> temp_tuple = _pending_updates.Find(o => o.Item1 == v);
                                if (temp_tuple == null)
                                {
                                    _pending_updates.Add(new Tuple<VarHandle, bool>(v, data_was_appended_only));
                                }
                                else
                                {
                                    if (data_was_appended_only == false)
                                    {
                                        _pending_updates.Remove(temp_tuple);
                                        _pending_updates.Add(new Tuple<VarHandle, bool>(v, data_was_appended_only));
                                    }
                                }
                                return;
                            }
                        }
                    }
                }
            }

            var ap = new Protocol.ArgMap();
            ap.AddVarArray(new BVVarArray(v));
            GetDatasetFromHandle(v.Dataset).GetVarFromHandle(v).NotifyNewDataArrived(data_was_appended_only);

            if (GetDatasetFromHandle(v.Dataset).GetVarFromHandle(v).AllowDataUpdatesToBePublished == true)
            {
                new Thread(() =>
                {
                    _cm.Publish("VariableUpdateNotification", ap);
                }) { IsBackground = true }.Start();
            }
        }

        private void QueueUpdate(DataHandle d, bool data_was_appended_only)
        {
            var data_obj = GetDatasetFromHandle(d.Dataset).GetDataFromHandle(d);
            var dependents = new List<Variable>();

            foreach (var dd in Datasets)
            {
                foreach (var var in dd.Value.GetVarList(true))
                {
                    if (var.DependsOn(data_obj))
                    {
                        var.KillBackgroundEvaluationBecauseNewDataWillArriveSoon(); // every dependent is due before any starts again
                        dependents.Add(var);
                    }
                }
            }
            foreach (var var in dependents) QueueUpdate(var.GetHandle(), data_was_appended_only);
        }

        private void QueueUpdate(DataHandle[] data_objs, bool data_was_appended_only)
        {
            var dds = Datasets.ToArray();
            Data[] d = new Data[data_objs.Length];
            for (int i = 0; i < data_objs.Length; i++)
            {
                d[i] = GetDatasetFromHandle(data_objs[i].Dataset).GetDataFromHandle(data_objs[i]);
            }
            foreach (var dd in dds)
            {
                Variable[] var = dd.Value.GetVarList(true);
                for (int i = 0; i < var.Length; i++)
                {
                    foreach (Data dp in d)
                    {
                        if (var[i] != null)
                        {
                            if (var[i].DependsOn(dp))
                            {
                                QueueUpdate(var[i].GetHandle(), data_was_appended_only);
                                var[i] = null; //make it null so that it won't be evaluated again... we don't want multiple new-data-arrived notifications when it's update being queued
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void KillBackgroundEvaluationThreads(DataHandle[] darray)
        {
            Dataset[] ddarray = Datasets.Values.ToArray<Dataset>();
            Data[] d = new Data[darray.LongLength];
            for (long i = 0; i < darray.LongLength; i++)
            {
                d[i] = GetDatasetFromHandle(darray[i].Dataset).GetDataFromHandle(darray[i]);
            }
            foreach (var dd in ddarray)
            {
                Variable[] var = dd.GetVarList(true);
                foreach (Data dp in d)
                {
                    for (long i = 0; i < var.LongLength; i++)
                    {
                        Variable v = var[i];
                        if (v != null)
                        {
                            if (v.DependsOn(dp))
                            {
                                v.KillBackgroundEvaluationBecauseNewDataWillArriveSoon();
                                var[i] = null; //make it null so that it won't be evaluated again
                            }

                        }
                    }
                }
            }
        }
        private void DeleteVariablesUpdatesForDataset(Dataset d)
        {
            lock (_pending_updates)
            {
                try
                {

                    _pending_updates.RemoveAll(item => GetDatasetFromHandle(item.Item1.Dataset) == d);

                }
                catch { }
            }
        }
        private void PublishUpdates(DataHandle[] handles)
        {
            List<VarHandle> updated_var_handles = new List<VarHandle>();
            Tuple<VarHandle, bool>[] pending_updates = null;
            lock (_pending_updates)
            {
                pending_updates = _pending_updates.ToArray();
            }

            for (int i = 0; i < pending_updates.Length; i++)
            {
                var p_handle = pending_updates[i].Item1;
                if (p_handle != null)
                {
                    var dataset = GetDatasetFromHandle(p_handle.Dataset);
                    Variable var = dataset.GetVarFromHandle(p_handle);
                    if (var != null)
                    {
                        foreach (DataHandle handle in handles)
                        {
                            if (handle != null)
                            {
                                Data data_obj = GetDatasetFromHandle(handle.Dataset).GetDataFromHandle(handle);
                                if (data_obj != null && var.DependsOn(data_obj))
                                {
                                    var.NotifyNewDataArrived(pending_updates[i].Item2);
                                    if (var.AllowDataUpdatesToBePublished == true && !updated_var_handles.Contains(p_handle))
                                    {
                                        updated_var_handles.Add(p_handle);
                                    }
                                    break;
                                }
                            }

                        }
                    }
                }
            }

            if (updated_var_handles.Count > 0)
            {
                var ap = new Protocol.ArgMap();

                ap.AddVarArray(new BVVarArray(updated_var_handles.ToArray()));
                new Thread(() =>
                {
                    _cm.Publish("VariableUpdateNotification", ap);
                }) { IsBackground = true }.Start();

                lock (_pending_updates)
                {
                    foreach (var var_h in updated_var_handles)
                    {
                        _pending_updates.RemoveAll(v => v.Item1 == var_h);
                    }
                }
            }

        }
        private void PublishUpdateForDeletedVariable(VarHandle v, Variable deleted)
        {
            if (deleted.AllowDataUpdatesToBePublished == false)
            {
                return;
            }
            var ap = new Protocol.ArgMap();
            ap.AddVarArray(new BVVarArray(new VarHandle[] { v }));
            new Thread(() =>
            {
                _cm.Publish("VariableUpdateNotification", ap);
            }) { IsBackground = true }.Start();
        }
        private void PublishUpdateForDatasetCreation(DatasetHandle d)
        {
            var ap = new Protocol.ArgMap();
            ap.AddDatasetHandle(d);
            ap.AddDatasetEvent(DatasetActionEnum.createDatasetInMemory);

            new Thread(() =>
            {
                _cm.Publish("DatasetUpdateNotification", ap);
            }) { IsBackground = true }.Start();
        }
        private void PublishUpdateForDatasetWriteToDisk(DatasetHandle d, string path = null, string name = null)
        {
            var ap = new Protocol.ArgMap();
            ap.AddDatasetEvent(DatasetActionEnum.writeDatasetToDisk);
            ap.AddDatasetContents(GetDatasetFromHandle(d).GetDatasetContents(System.Int64.MaxValue, path, name));

            if (path != null && name != null)
            {
                d = new DatasetHandle(Dataset.GetFullDatasetPath(path, name), d.OwningProcess, d.OwningService);
            }
            ap.AddDatasetHandle(d);

            new Thread(() =>
            {
                _cm.Publish("DatasetUpdateNotification", ap);
            }) { IsBackground = true }.Start();
        }


        private void PublishUpdateForDatasetDeletion(DatasetHandle d)
        {
            var ap = new Protocol.ArgMap();
            ap.AddDatasetHandle(d);
            ap.AddDatasetEvent(DatasetActionEnum.deleteDatasetFromMemory);

            new Thread(() =>
            {
                _cm.Publish("DatasetUpdateNotification", ap);
            }) { IsBackground = true }.Start();
        }

        private void PublishDataManagerLowProcessMemoryNotification()
        {
            var ap = new Protocol.ArgMap();
            new Thread(() =>
            {
                _cm.Publish("BVDataManagerLowProcessMemory", ap);
            }) { IsBackground = true }.Start();
        }

        private void PublishDataManagerBusyNotification(bool is_busy)
        {
            if (is_busy)
                _busy_notification_count++;
            else
                if (_busy_notification_count > 0) _busy_notification_count--;

            if (is_busy || _busy_notification_count == 0)
            {
                try
                {
                    _is_busy = is_busy;
                    var ap = new Protocol.ArgMap();
                    ap.AddDatamanagerBusyStatus(is_busy);
                    _cm.Publish("DataManagerBusy", ap);
                }
                catch { }
            }
        }

        private void mservice_event_handler(ServiceParameters sp)
        {
            Protocol.ArgMap retval = DataManagerServiceHandler("", sp.OperationId, sp.Payload);
            sp.ResponseCallback(retval);
        }

        public ArgMap ServiceHandler(string opId, ArgMap payload)
        {
            return DataManagerServiceHandler("", opId, payload);
        }

        /*****************************************************************************
         * Service roles, registration and state
         *****************************************************************************/

        internal struct service_info_struct
        {
            public int procId;
            public MService service;
        }

        internal struct SlaveDM_info_struct
        {
            public int procId;
            public string serviceName;
        }

        /// <summary>
        /// The data handles of one BeginUpdate/EndUpdate (or AppendMultipleImmediate) sequence, and
        /// the event their dependent variables wait on until the sequence is committed.
        /// </summary>
        internal class UpdateStuff : IDisposable
        {
            internal DataHandle[] handles;
            internal ManualResetEvent variable_wait_event = new ManualResetEvent(false);

            internal UpdateStuff(DataHandle[] handles_to_update)
            {
                handles = handles_to_update;
            }

            internal DataHandle this[int i] { get { return handles[i]; } }

            internal int Count() { return handles.Length; }

            public void Dispose()
            {
                variable_wait_event.Dispose();
            }
        }

        private const ulong MIN_DISK_SPACE_ALLOWABLE = 25 * 1024 * 1024;

        /// <summary>
        /// The master also serves the global "BenchVueDataManager" service; other data managers
        /// register with it as slaves.
        /// </summary>
        internal static bool IsMaster { get; private set; }

        /// <summary>
        /// The service that hosts this process's datasets; every handle carries it.
        /// </summary>
        internal static string GetDMServiceName { get { return _dm_service_name; } }
        private static string _dm_service_name;

        internal static readonly object SnapshotLock = new object();

        private static List<UpdateStuff> _objectsBeingUpdated = new List<UpdateStuff>();

        private ICommunicationManager _cm;
        private List<MService> _services = new List<MService>();
        private string _ServiceName;
        private int _newServiceNumber;
        private ConcurrentDictionary<string, service_info_struct> OpenServicesList = new ConcurrentDictionary<string, service_info_struct>();
        private ConcurrentDictionary<string, SlaveDM_info_struct> SlaveDataManagerList = new ConcurrentDictionary<string, SlaveDM_info_struct>();
        private ConcurrentDictionary<DatasetHandle, Dataset> Datasets = new ConcurrentDictionary<DatasetHandle, Dataset>();
        private List<Tuple<VarHandle, bool>> _pending_updates = new List<Tuple<VarHandle, bool>>();
        private int _busy_notification_count;
        private volatile bool _is_busy;
        private object _dataset_file_creation_lock_object = new object();
        private List<ReturnLargeDataBuffer> LargeDataRetrievalThreadList = new List<ReturnLargeDataBuffer>();
        private List<ReturnLargeVarBuffer> LargeVarRetrievalThreadList = new List<ReturnLargeVarBuffer>();
        private List<DatasetCopyToNamespaceHandler> DatasetCopyToNamespaceThreadList = new List<DatasetCopyToNamespaceHandler>();
        private List<DataExportOperationHandler> DataExportOperationHandlerTaskList = new List<DataExportOperationHandler>();
        private Dictionary<string, CancellationTokenSource> DataExportTaskList = new Dictionary<string, CancellationTokenSource>();
        private List<ReturnDatasetContents> DatasetContentsReturnList = new List<ReturnDatasetContents>();
        private Thread _memory_management_thread;

        /// <summary>
        /// Registers the data manager service on the fabric under this process's local name and
        /// serves it until ShutDownDataManagerCommand. The master serves the global name as well;
        /// any other one registers itself with the master as a slave.
        /// </summary>
        public DataManager(bool isMaster)
        {
            IsMaster = isMaster;
            _ServiceName = DataManagerKeys.LocalDataManagerServiceName;
            _dm_service_name = _ServiceName;
            _cm = CommunicationManager.Instance;

            foreach (string name in isMaster ? new[] { _ServiceName, DataManagerKeys.DataManagerServiceName } : new[] { _ServiceName })
            {
                MService service = new MService(name);
                service.ServiceCalledCallback = service.ServiceCalledCallback + mservice_event_handler;
                service.RegistrationInfo["desc"] = "BenchVue Data Manager service";
                service.Start();
                _services.Add(service);
            }

            if (!isMaster)
            {
                ArgMap paramReq = new ArgMap();
                paramReq.AddCurrentProcessID();
                paramReq.AddNewServiceName(_ServiceName);
                ArgMap tempRet = _cm.CallWait(_cm.ServiceNode, DataManagerKeys.DataManagerServiceName, "RegisterSlaveDataManagerCommand", paramReq);
                if (tempRet.ContainsError())
                {
                    throw tempRet.GetException();
                }
            }
        }

        private void Shutdown()
        {
            foreach (var name in OpenServicesList.Keys.ToArray())
            {
                service_info_struct si;
                if (OpenServicesList.TryRemove(name, out si) && si.service != null)
                    si.service.Close();
            }
            foreach (var h in Datasets.Keys.ToArray())
            {
                DeleteDataset(h);
            }
            foreach (MService service in _services)
            {
                service.Close();
            }
        }

        /// <summary>
        /// A client process has exited: its services, slave registration and datasets go with it.
        /// </summary>
        private void ProcessExitHandler(object sender, EventArgs e)
        {
            int pid = ((System.Diagnostics.Process)sender).Id;
            foreach (var s in OpenServicesList.Where(x => x.Value.procId == pid).ToArray())
            {
                service_info_struct si;
                if (OpenServicesList.TryRemove(s.Key, out si) && si.service != null)
                    si.service.Close();
            }
            foreach (var s in SlaveDataManagerList.Where(x => x.Value.procId == pid).ToArray())
            {
                SlaveDM_info_struct si;
                SlaveDataManagerList.TryRemove(s.Key, out si);
            }
            foreach (var d in Datasets.Where(x => x.Value.Owner == pid).ToArray())
            {
                DeleteDataset(d.Key);
                PublishUpdateForDatasetDeletion(d.Key);
            }
        }

        internal static bool IsPartOfUpdateSequence(DataHandle h)
        {
            return _objectsBeingUpdated.ToArray().Any(u => u.handles.Contains(h));
        }

        /*****************************************************************************
         * Datasets
         *****************************************************************************/

        internal Dataset GetDatasetFromHandle(DatasetHandle h)
        {
            Dataset d = null;
            if (h != null && !Datasets.TryGetValue(h, out d) && h.IsNamespace)
            {
                Dataset outer = Datasets.FirstOrDefault(x => x.Key.Name == h.Name).Value;
                if (outer != null)
                    d = outer.GetNamespace(h.Namespace);
            }
            if (d == null)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.cannotFindDataset,
                    "Cannot find the dataset '" + (h == null ? "" : h.Name) + "'.");
            return d;
        }

        internal DatasetHandle AddDataset(string name, string path, int process_id)
        {
            Dataset d = new Dataset(name, path, process_id);
            DatasetHandle h = d.GetHandle();
            if (!Datasets.TryAdd(h, d))
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.nameConflict, "A dataset with that path/name already exists.");
            return h;
        }

        internal void DeleteDataset(DatasetHandle h)
        {
            Dataset d = GetDatasetFromHandle(h);
            d.IsBeingDeleted = true;
            DeleteVariablesUpdatesForDataset(d);
            Datasets.TryRemove(h, out d);
            d.Clear();
        }

        private void DeleteDatasetNamespace(DatasetHandle h)
        {
            DatasetNamespace ns = (DatasetNamespace)GetDatasetFromHandle(h);
            DeleteVariablesUpdatesForDataset(ns);
            ns.ContainingDataset.DeleteNamespace(ns);
        }

        private Dataset FindDataset(string path, string name)
        {
            string full_path = Dataset.GetFullDatasetPath(path, name);
            return Datasets.FirstOrDefault(x => x.Key.Name == full_path).Value;
        }

        private bool DatasetExists(string name, string path, bool check_in_memory_only)
        {
            if (FindDataset(path, name) != null)
                return true;
            return !check_in_memory_only && File.Exists(Dataset.GetFullDatasetPath(path, name) + ".hdf5");
        }

        /// <summary>
        /// The name itself while no dataset in memory has that path/name, else null.
        /// </summary>
        private string GetUniqueDatasetName(string name, string path)
        {
            return DatasetExists(name, path, true) ? null : name;
        }

        internal DatasetInfoStruct[] GetDatasetInfoArray()
        {
            return Datasets.Select(x => new DatasetInfoStruct(x.Key, x.Value.Owner, x.Value.DmOwner)).ToArray();
        }

        internal DatasetContents GetDatasetContentsFromMemory(string path, string name, int max_items_to_return)
        {
            Dataset d = FindDataset(path, name);
            return d == null ? null : d.GetDatasetContents(max_items_to_return);
        }

        internal void RestoreData(DatasetHandle h)
        {
            GetDatasetFromHandle(h).ReadFromHDF5(this);
        }

        internal VarHandle GetVariable(DatasetHandle ds, string name)
        {
            Variable v = GetDatasetFromHandle(ds).GetVarFromName(name);
            return v == null ? null : v.GetHandle();
        }

        internal DataHandle GetDataHandle(DatasetHandle ds, string name)
        {
            Data d = GetDatasetFromHandle(ds).GetDataFromName(name);
            return d == null ? null : d.GetHandle();
        }

        internal ArgMap CreateData(DatasetHandle ds, string name, BVDataBundle contents, int process_id, bool data_size_is_constant)
        {
            ArgMap p = new ArgMap();
            p.AddDatasetHandle(ds);
            p.AddDataName(name);
            p.AddDataBundle(contents);
            p.AddProcessID(process_id);
            p.AddDataConstantSizeFlag(data_size_is_constant);
            return DataManagerServiceHandler("", "CreateData", p);
        }

        private Variable[] BVVarArrayToVariableArray(BVVarArray v)
        {
            return ((IEnumerable<VarHandle>)v).Select(h => GetDatasetFromHandle(h.Dataset).GetVarFromHandle(h)).ToArray();
        }

        private void WaitForVariablesToFinishCopiesAndPauseThem(DataHandle[] handles, ManualResetEvent wait_for_this)
        {
            foreach (var d in Datasets.Values.ToArray())
                d.WaitForVariablesToFinishCopiesAndPauseThem(handles, wait_for_this);
        }

        private void RemoveWaitFromUpdatedVariables(ManualResetEvent wait_for_this)
        {
            foreach (var d in Datasets.Values.ToArray())
                d.RemoveWaitFromUpdatedVariables(wait_for_this);
        }

        private bool DatasetExistsInSlave(SlaveDM_info_struct slave, string path, string name)
        {
            ArgMap p = new ArgMap();
            p.AddName(name);
            p.AddPath(path);
            p.AddCheckInMemoryOnlyFlag(true);
            ArgMap r = CallSlaveDataManager(slave, "CheckDatasetExistence", p);
            return !r.ContainsError() && r.GetDatasetExistence();
        }

        private ArgMap CallSlaveDataManager(SlaveDM_info_struct slave, string opId, ArgMap payload)
        {
            return _cm.CallWait(_cm.ServiceNode, slave.serviceName, opId, payload);
        }

        /*****************************************************************************
         * Disk space and memory
         *****************************************************************************/

        private static bool DriveFreeBytes(string folder, out ulong free_bytes)
        {
            free_bytes = 0;
            try
            {
                free_bytes = (ulong)new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder))).AvailableFreeSpace;
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool TempDriveFreeBytes(out ulong free_bytes)
        {
            return DriveFreeBytes(Path.GetTempPath(), out free_bytes);
        }

        /// <summary>
        /// Merges the pieces of every dataset's data in the background, one pass at a time. When
        /// memory runs out, clients are told the data manager is busy while everything is packed,
        /// and then that process memory is low.
        /// </summary>
        internal void RunMemoryManagementThread()
        {
            lock (Datasets)
            {
                if (_memory_management_thread != null && _memory_management_thread.IsAlive)
                    return;
                _memory_management_thread = new Thread(() =>
                {
                    try
                    {
                        foreach (var d in Datasets.Values.ToArray())
                            d.TryToFreeMemory(false);
                    }
                    catch (Exception e) when (e is OutOfMemoryException || e is InsufficientMemoryException)
                    {
                        PublishDataManagerBusyNotification(true);
                        foreach (var d in Datasets.Values.ToArray())
                            d.FreeMaximumMemory();
                        PublishDataManagerBusyNotification(false);
                        PublishDataManagerLowProcessMemoryNotification();
                    }
                    catch (Exception)
                    {
                        // Items changed under the pass (added, deleted); the next command runs another.
                    }
                }) { IsBackground = true, Priority = ThreadPriority.BelowNormal };
                _memory_management_thread.Start();
            }
        }

        internal bool IsBusyWithMemoryManagement()
        {
            return _is_busy;
        }
    }

}
