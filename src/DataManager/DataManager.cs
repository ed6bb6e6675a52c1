using System;
using System.Collections.Generic;
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.SharedExceptions;
using Keysight.CommunicationsFabric.Protocol;
using System.Linq;
using Keysight.BenchVue.LogFile;
using Keysight.CommunicationsFabric.ServiceManagement;
using System.Threading;
using Keysight.BenchVue.Common;

using Newtonsoft.Json.Linq;

using csmatio.types;
using csmatio.io;
using HDF5DotNet;
using System.IO.Compression;
using System.Collections.Concurrent;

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

            foreach (var dd in Datasets)
            {
                foreach (var var in dd.Value.GetVarList(true))
                {
                    if (var.DependsOn(data_obj))
                    {
                        QueueUpdate(var.GetHandle(), data_was_appended_only);
                    }
                }
            }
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
        private void PublishUpdateForDeletedVariable(VarHandle v)
        {
            if (GetDatasetFromHandle(v.Dataset).GetVarFromHandle(v).AllowDataUpdatesToBePublished == false)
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
    }

}
