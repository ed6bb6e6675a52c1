/*
 * Dispatches every command that reaches the data manager's service by its operation id, reading
 * arguments from the payload ArgMap and writing results or errors into a reply ArgMap. Most cases
 * look up datasets, data objects and variables through their handles, check write access against
 * the caller's process id where the case needs it, and turn failures into DataManagerException
 * entries in the reply. Long work (asynchronous saves and restores, large retrievals, namespace
 * copies and exports) is handed to threads or tasks, several of them kept on shared lists that
 * later Finish, Completed or Abort commands search by thread id or export path. After the switch
 * the memory management thread is run and any error in the reply is logged before the reply is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.Resources;
using System.Diagnostics;
namespace Keysight.BenchVue.DataManager
{
    public partial class DataManager : IDataManager
    {

        /*****************************************************************************
         * MServe service handler.
         * 
         * This is the main wrapper for all incoming data manager commands.
         *
         *****************************************************************************/

        private ArgMap DataManagerServiceHandler(String svcPath, String opId, ArgMap payload)
        {
            // Every case writes into this reply. A case that adds nothing returns it empty, and
            // since no error was added the check after the switch logs nothing for it.
            ArgMap returns = new ArgMap();
            // Cases fall into groups by subject: services and slave data managers, datasets,
            // namespaces, data objects, variables, metadata, previews, expressions and export.
            // Within a case, errors are reported by adding them to the reply rather than by
            // returning early with a status.
            switch (opId)
            {
                /*****************************************************
                ***** Misc Commands
                *****************************************************/

                case "CreateNewService":    // Used by ApplicationManager when a new application is running
                    {
                        // The counter is incremented before use, so if _ServiceName were "DM" the
                        // first call would give "DM-1" and the next "DM-2"; no two calls on one
                        // data manager get the same number.
                        String thisServiceName = _ServiceName + "-" + (++_newServiceNumber);
                        int appProcessId = payload.GetProcessId();
                        // The name goes into the reply before the service is built, so the caller
                        // receives it even when building or starting the service fails and an
                        // exception is added next to it.
                        returns.AddNewServiceName(thisServiceName);
                        MService newServiceWrapper = null;
                        try
                        {
                            newServiceWrapper = new MService(thisServiceName);
                            // The handler is combined with whatever callback is already set, so
                            // calls arriving on the new service are passed to
                            // mservice_event_handler.
                            newServiceWrapper.ServiceCalledCallback = newServiceWrapper.ServiceCalledCallback + mservice_event_handler;
                            newServiceWrapper.RegistrationInfo["desc"] = "BenchVue Data Manager service";

                            // First throws InvalidOperationException when no open service belongs
                            // to appProcessId. That exception, not a return value, leads into the
                            // catch that hooks the process's exit, so a process that already owns
                            // a service is not hooked a second time.
                            OpenServicesList.First(x => (x.Value.procId == appProcessId));
                        }
                        catch (System.InvalidOperationException)
                        {
                            //No service is registered for this process yet, so watch for it to exit.
                            Process p = Process.GetProcessById(appProcessId);
                            if (p != null)
                            {
                                try
                                {
                                    // Process.Exited fires only when EnableRaisingEvents is true,
                                    // so it is set before the handler is added. Any failure while
                                    // hooking the process is ignored so the new service is still
                                    // registered.
                                    p.EnableRaisingEvents = true;
                                    p.Exited += new EventHandler(ProcessExitHandler);
                                }
                                catch { }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Other failures are reported, but the case still goes on to record
                            // and start the service.
                            returns.AddException(new DataManagerException(ex));
                        }

                        try
                        {
                            service_info_struct serviceInfo;
                            // The service is recorded under its name together with the owning
                            // process id before it starts, so the process lookup on later
                            // CreateNewService calls and the name lookup in CloseService can find
                            // it.
                            serviceInfo.procId = appProcessId;
                            serviceInfo.service = newServiceWrapper;
                            OpenServicesList.TryAdd(thisServiceName, serviceInfo);
                            // Start is called only after the entry is in OpenServicesList.
                            newServiceWrapper.Start();
                        }
                        catch (Exception ex)
                        {
                            returns.AddException(new DataManagerException(ex));
                        }
                    }
                    break;

                case "CloseService":
                    {
                        try
                        {
                            // The name to close arrives in the same field that CreateNewService
                            // used to return the new name.
                            String thisServiceName = payload.GetNewServiceName();
                            if (thisServiceName == null)
                            {
                                // A missing name is refused before anything is removed.
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_INPUT,
                                    "Tried to close a service but didn't specify a name.");
                            }

                            // The service is taken off the communications manager first. First
                            // then throws InvalidOperationException for a name that was never
                            // opened, which comes back wrapped; otherwise the entry is taken out
                            // of OpenServicesList and its MService is closed.
                            _cm.RemoveService(thisServiceName, null);
                            var p = OpenServicesList.First(x => x.Key == thisServiceName);
                            service_info_struct pp = new service_info_struct();
                            OpenServicesList.TryRemove(p.Key, out pp);
                            pp.service.Close();
                        }
                        catch (Exception ex)
                        {
                            // DataManagerException and its subclasses go back unchanged so the
                            // caller keeps their error number; any other exception is wrapped in a
                            // new DataManagerException. Most catches in this switch that report an
                            // error follow the same rule.
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;

                case "RegisterSlaveDataManagerCommand":
                    {
                        // A slave data manager registers its process id under its service name;
                        // TryAdd leaves an existing entry with the same name as it was.
                        int processId = payload.GetProcessId();
                        String serviceName = payload.GetNewServiceName();
                        try
                        {
                            SlaveDM_info_struct slaveDMInfo;
                            slaveDMInfo.procId = processId;
                            slaveDMInfo.serviceName = serviceName;
                            SlaveDataManagerList.TryAdd(serviceName, slaveDMInfo);

                            // The slave's process is hooked to ProcessExitHandler in the same way
                            // as application processes in CreateNewService, so that handler also
                            // runs when a slave process exits.
                            Process p = Process.GetProcessById(processId);
                            if (p != null)
                            {
                                try
                                {
                                    p.EnableRaisingEvents = true;
                                    p.Exited += new EventHandler(ProcessExitHandler);
                                }
                                catch { }
                            }
                        }
                        catch (Exception ex)
                        {
                            returns.AddException(new DataManagerException(ex));
                        }
                    }
                    break;
                case "GetRegisterSlaveDataManagerCommand":
                    {
                        try
                        {
                            // The reply holds the names of all registered slaves, which are the
                            // keys of SlaveDataManagerList.
                            ICollection<string> slaveServiceNameList = SlaveDataManagerList.Keys;
                            returns.AddNameList(slaveServiceNameList);
                        }
                        catch (Exception ex)
                        {
                            returns.AddException(new DataManagerException(ex));
                        }
                    }
                    break;
                case "UnRegisterSlaveDataManagerCommand":
                    {
                        try
                        {
                            String serviceName = payload.GetNewServiceName();
                            // A missing name is refused with INVALID_INPUT.
                            if (serviceName == null)
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_INPUT,
                                    "Tried to unregister a slave service but didn't specify a name.");
                            }
                            try
                            {
                                // An unknown name makes First throw, and the inner catch swallows
                                // that, so unregistering a slave that is not registered returns no
                                // error.
                                var p = SlaveDataManagerList.First(x => x.Key == serviceName);
                                SlaveDM_info_struct pp = new SlaveDM_info_struct();
                                SlaveDataManagerList.TryRemove(p.Key, out pp);
                            }
                            catch { }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "ShutDownDataManagerCommand":
                    {
                        try
                        {
                            // A slave first asks the master, through the "BenchVueDataManager"
                            // service on the communications node, to unregister it. It sends its
                            // own process id and service name, the same values
                            // RegisterSlaveDataManagerCommand stores for it.
                            if (!IsMaster)
                            {
                                ArgMap paramReq = new ArgMap();
                                paramReq.AddCurrentProcessID();
                                paramReq.AddNewServiceName(_ServiceName);
                                ArgMap tempRet = _cm.CallWait(_cm.ServiceNode, "BenchVueDataManager", "UnRegisterSlaveDataManagerCommand", paramReq);
                                // An error reply from the master is thrown here, so Shutdown is
                                // skipped and that error is returned instead.
                                if (tempRet.ContainsError())
                                {
                                    throw tempRet.GetException();
                                }
                            }
                            // Reached by the master directly, or by a slave whose unregister call
                            // succeeded.
                            Shutdown();
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;

                /*****************************************************
                 ***** Dataset commands
                *****************************************************/
                case "CheckDatasetExistence":
                    {
                        try
                        {
                            // Name and path are trimmed of surrounding white space before the
                            // lookup; checkInMemoryOnly is passed to DatasetExists unchanged, and
                            // the reply carries its answer.
                            String name = payload.GetName().Trim();
                            String path = payload.GetPath().Trim();
                            bool checkInMemoryOnly = payload.GetCheckInMemoryOnlyFlag();

                            returns.AddDatasetExistence(this.DatasetExists(name, path, checkInMemoryOnly));
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "CreateDataset":
                    {
                        String name = payload.GetName().Trim();
                        String path = payload.GetPath().Trim();
                        int processID = payload.GetProcessId();

                        try
                        {
                            // The name is checked against the characters a file name may not hold
                            // and the path against those a path may not hold, so on Windows a name
                            // containing '?' or '*' is refused with INVALID_FUNCTION_ARGS before
                            // any dataset is made.
                            if( name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_FUNCTION_ARGS, "Illegal characters in file name");
                            if( path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_FUNCTION_ARGS, "Illegal characters in path name");
                            // The lock makes choosing a unique name and adding the dataset a
                            // single step, so two concurrent CreateDataset calls asking for the
                            // same name cannot be given the same one.
                            lock (_dataset_file_creation_lock_object)
                            {
                                name = GetUniqueDatasetName(name, path);
                                // GetUniqueDatasetName gives null when no usable name exists for
                                // that path and name; the case then fails with INVALID_ARGUMENT
                                // and nothing is added.
                                if (name == null)
                                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_ARGUMENT,
                                        "Cannot create a dataset with that path/name.");

                                // The handle is put in the reply first and read back from it for
                                // the creation update, which is published while the lock is still
                                // held.
                                returns.AddDatasetHandle(AddDataset(name, path, processID));
                                PublishUpdateForDatasetCreation(returns.GetDatasetHandle());
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                        break;
                    }
                case "GetDatasetInfo":
                    {
                        try
                        {
                            // The reply carries the array from GetDatasetInfoArray, with whatever
                            // entries it holds.
                            DatasetInfoStruct[] info = GetDatasetInfoArray();
                            returns.AddDatasetInfo(info);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "DeleteDataset":
                    // This command is issued by the Client (Data Layer)'s Unload().
                    {
                        DatasetHandle ds = payload.GetDatasetHandle();
                        int processID = payload.GetProcessId();
                        Dataset datasetToDelete = GetDatasetFromHandle(ds);
                        // Only a process with write access to the dataset may delete it; without
                        // it NO_ACCESS is returned and the dataset is left alone.
                        if (datasetToDelete.HasWriteAccess(processID))
                        {
                            try
                            {
                                // A namespace is deleted through DeleteDatasetNamespace, any other
                                // dataset through DeleteDataset; the deletion update is published
                                // only when the delete did not throw.
                                if (datasetToDelete is DatasetNamespace)
                                    DeleteDatasetNamespace(ds);
                                else
                                    DeleteDataset(ds);
                                PublishUpdateForDatasetDeletion(ds);
                            }
                            catch (Exception ex)
                            {
                                // Failures while deleting are written to the log as well as
                                // returned.
                                BenchVueLogger.Instance.Log("[DataManager] Error occurred while deleting Dataset {0} at {1}.",
                                    ex.Message, ex.StackTrace);
                                if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                                {
                                    returns.AddException((DataManagerException)ex);
                                }
                                else
                                {
                                    returns.AddException(new DataManagerException(ex));
                                }
                            }

                        }
                        else returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.NO_ACCESS,
                            "Tried to delete a dataset but don't have write access to it."));
                    }
                    break;
                case "SaveDataset":
                    {
                        DatasetHandle ds = payload.GetDatasetHandle();
                        try
                        {
                            // Free space is measured on the drive of the dataset's own file, the
                            // directory of ds.Name, even when the save targets another path. Below
                            // MIN_DISK_SPACE_ALLOWABLE nothing is written and the error is
                            // returned.
                            ulong bytesFree = 0;
                            DriveFreeBytes(Path.GetDirectoryName(ds.Name), out bytesFree);
                            if (bytesFree < MIN_DISK_SPACE_ALLOWABLE)
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INSUFFICIENT_DISK_SPACE_ALLOWABLE, "Saving data not allowed unless there is at least 25MBytes of space available");
                            }

                            String path = payload.GetPath();
                            String name = payload.GetName();

                            // Check to make sure we got file and Path
                            if ((path == null) && (name != null))
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_ARGUMENT, "Must supply both a file and path to save a dataset");
                            // With the check above, giving exactly one of path and name is an
                            // error; both given exports to that file, neither given saves the
                            // dataset in place.
                            if ((path != null) && (name == null))
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_ARGUMENT, "Must supply both a file and path to save a dataset");

                            // If given a file, save with the export function.  Otherwise, do it in-place.
                            if ((path != null) && (name != null))
                            {
                                // The same character checks as CreateDataset are run on the target
                                // name and path before writing.
                                if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_FUNCTION_ARGS, "Illegal characters in file name");
                                if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_FUNCTION_ARGS, "Illegal characters in path name");
                                // A trailing backslash is added so the directory ends in a
                                // separator, for example "C:\Data" becomes "C:\Data\", before path
                                // and name reach ExportAsHDF5.
                                if (!path.EndsWith(@"\"))
                                    path = path + @"\";
                                // The export works on the object GetSnapshot returns, and that
                                // object is cleared once it has been written.
                                Dataset dsToSave = GetDatasetFromHandle(ds).GetSnapshot();
                                dsToSave.ExportAsHDF5(path, name);
                                dsToSave.Clear();
                            }
                            else
                            {

                                // Called with neither a path nor a name, we're saving it in-place
                                GetDatasetFromHandle(ds).SaveAsHDF5();
                            }
                            // The write-to-disk update is published for both the export and the
                            // in-place save, with null for its two other arguments.
                            PublishUpdateForDatasetWriteToDisk(ds, null, null);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "AppendToHDF5File":
                    {
                        DatasetHandle ds = payload.GetDatasetHandle();
                        try
                        {
                            // Appends the dataset to its HDF5 file on the calling thread, then
                            // publishes the same write-to-disk update as SaveDataset.
                            GetDatasetFromHandle(ds).AppendToHDF5();
                            PublishUpdateForDatasetWriteToDisk(ds, null, null);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                            // Unlike most cases, this failure is also written to the log, after it
                            // is added to the reply.
                            BenchVueLogger.Instance.Log("[Data Manager] AppendToHDF5FileCommand encounter error: {0},{1}", ex.Message, ex.StackTrace);
                        }
                    }

                    break;
                case "SaveDatasetAsync":
                    {
                        // Runs the same checks as SaveDataset, but since there is no surrounding
                        // try, each failing check adds its exception and breaks out of the case
                        // instead of throwing.
                        DatasetHandle ds = payload.GetDatasetHandle();

                        ulong bytesFree = 0;
                        DriveFreeBytes(Path.GetDirectoryName( ds.Name), out bytesFree);
                        if (bytesFree < MIN_DISK_SPACE_ALLOWABLE)
                        {
                            returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.INSUFFICIENT_DISK_SPACE_ALLOWABLE, "Saving data not allowed unless there is at least 25MBytes of space available"));
                            break;
                        }

                        String path = payload.GetPath();
                        String name = payload.GetName();

                        // Check to make sure we got file and Path
                        if ((path == null) && (name != null))
                        {
                            returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_ARGUMENT, "Must supply both a file and path to save a dataset"));
                            break;
                        }
                        if ((path != null) && (name == null))
                        {
                            returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_ARGUMENT, "Must supply both a file and path to save a dataset"));
                            break;
                        }

                        // Do we have something else going on with this dataset right now?
                        if (GetDatasetFromHandle(ds).FileOperationInProgress)
                        {
                            // A second save is refused with
                            // DATASET_FILE_OPERATION_ALREADY_IN_PROGRESS while
                            // FileOperationInProgress is set for the dataset.
                            returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.DATASET_FILE_OPERATION_ALREADY_IN_PROGRESS,
                                "Tried to save a dataset to disk but it was already in the process of being saved or restored."));
                            break;
                        }

                        // If they gave us a path and a file, use the export function.
                        // Otherwise save in-place.
                        if ((path != null) && (name != null))
                        {
                            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                            {
                                returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_FUNCTION_ARGS, "Illegal characters in file name"));
                                break;
                            }
                            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                            {
                                returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_FUNCTION_ARGS, "Illegal characters in path name"));
                                break;
                            }
                            // Same trailing separator as SaveDataset; the lambda below captures
                            // the adjusted path.
                            if (!path.EndsWith(@"\"))
                                path = path + @"\";
                        }
                        // Progress is reset before the thread starts, so GetDatasetFileProgress
                        // reports this operation from its start.
                        GetDatasetFromHandle(ds).FileOperationProgressPercentReset();

                        // The save runs on its own thread and the reply returns at once. Its
                        // errors never reach the reply; they go to HandleFileOperationException on
                        // the dataset, and GetDatasetLastFileError reads them later.
                        Thread t = new Thread(() =>
                            {
                                try
                                {
                                    // path and name were checked before the thread started, so the
                                    // thread only chooses between export and in-place save.
                                    if ((path != null) && (name != null))
                                    {
                                        Dataset dsToSave = GetDatasetFromHandle(ds).GetSnapshot();
                                        dsToSave.ExportAsHDF5(path, name);
                                        dsToSave.Clear();
                                    }
                                    else
                                    {
                                        GetDatasetFromHandle(ds).SaveAsHDF5();
                                    }

                                    PublishUpdateForDatasetWriteToDisk(ds, null, null);
                                }
                                catch (DataManagerException ex)
                                {
                                    // This gets saved as "LastFileOperation", so we can query it later.
                                    GetDatasetFromHandle(ds).HandleFileOperationException(ex);
                                }
                                catch (Exception ex)
                                {
                                    // This gets saved as "LastFileOperation", so we can query it later.
                                    GetDatasetFromHandle(ds).HandleFileOperationException(ex);
                                }
                            });
                        // A foreground thread keeps the process running until the save has
                        // finished.
                        t.IsBackground = false;
                        t.Priority = System.Threading.ThreadPriority.Normal;
                        t.Start();
                    }
                    break;
                case "AppendToHDF5FileAsync":
                    {
                        // Like AppendToHDF5File but on its own foreground thread, and refused
                        // while another file operation is in progress on the dataset.
                        DatasetHandle ds = payload.GetDatasetHandle();

                        // Do we have something else going on with this dataset right now?
                        if (GetDatasetFromHandle(ds).FileOperationInProgress)
                        {
                            returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.DATASET_FILE_OPERATION_ALREADY_IN_PROGRESS,
                                "Tried to save a dataset to disk but it was already in the process of being saved or restored."));
                            break;
                        }

                        // Reset before starting so GetDatasetFileProgress follows this append.
                        GetDatasetFromHandle(ds).FileOperationProgressPercentReset();

                        Thread t = new Thread(() =>
                        {
                            try
                            {
                                GetDatasetFromHandle(ds).AppendToHDF5();
                                PublishUpdateForDatasetWriteToDisk(ds, null, null);
                            }
                            catch (DataManagerException ex)
                            {
                                // This gets saved as "LastFileOperation", so we can query it later.
                                GetDatasetFromHandle(ds).HandleFileOperationException(ex);
                            }
                            catch (Exception ex)
                            {
                                // This gets saved as "LastFileOperation", so we can query it later.
                                GetDatasetFromHandle(ds).HandleFileOperationException(ex);
                            }
                        });
                        t.IsBackground = false;
                        t.Priority = System.Threading.ThreadPriority.Normal;
                        t.Start();
                    }
                    break;
                case "RestoreDataset":
                    {
                        DatasetHandle ds = payload.GetDatasetHandle();
                        try
                        {
                            // Reads the dataset back from its HDF5 file on the calling thread, so
                            // the reply is sent only after the whole restore.
                            GetDatasetFromHandle(ds).ReadFromHDF5(this);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "RestoreDatasetAsync":
                    {
                        // Refused, like the asynchronous saves, while another file operation is in
                        // progress on the dataset.
                        DatasetHandle ds = payload.GetDatasetHandle();

                        // Do we have something else going on with this dataset right now?
                        if (GetDatasetFromHandle(ds).FileOperationInProgress)
                        {
                            returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.DATASET_FILE_OPERATION_ALREADY_IN_PROGRESS,
                                "Tried to restore a dataset from disk but it was already in the process of being saved or restored."));
                            break;
                        }

                        GetDatasetFromHandle(ds).FileOperationProgressPercentReset();
                        Thread t = new Thread((dSet) =>
                        {
                            try
                            {
                                // ThreadAbortException, raised when AbortRestore aborts this
                                // thread, is rethrown before the general catch so an abort is not
                                // recorded as a file-operation error.
                                GetDatasetFromHandle(ds).ReadFromHDF5(this); 
                            }
                            catch (DataManagerException ex)
                            {
                                // This gets saved as "LastFileOperation", so we can query it later.
                                GetDatasetFromHandle(ds).HandleFileOperationException(ex);
                            }
                            catch (ThreadAbortException) { throw; }
                            catch (Exception ex)
                            {
                                // This gets saved as "LastFileOperation", so we can query it later.
                                GetDatasetFromHandle(ds).HandleFileOperationException(ex);
                            }
                            

                        });
                        // The thread is stored on the dataset before it starts, so an AbortRestore
                        // arriving right away can find it.
                        GetDatasetFromHandle(ds).DatasetRestoreAsyncThread = t;
                        t.Start();
                    }
                    break;
                case "AbortRestore":
                    {
                        DatasetHandle ds = payload.GetDatasetHandle();
                        Dataset ourDataset = GetDatasetFromHandle(ds);

                        // With no file operation in progress or no recorded restore thread there
                        // is nothing to abort, and the reply is empty.
                        if (!ourDataset.FileOperationInProgress || ourDataset.DatasetRestoreAsyncThread == null)
                            break;
                        try
                        {
                            // Abort raises ThreadAbortException in the restore thread and Join
                            // waits until that thread has ended, so the dataset is no longer being
                            // read when the field is cleared and the partly restored dataset is
                            // deleted. Any failure in these steps is ignored and no error is
                            // returned.
                            ourDataset.DatasetRestoreAsyncThread.Abort();
                            ourDataset.DatasetRestoreAsyncThread.Join();
                            ourDataset.DatasetRestoreAsyncThread = null;
                            DeleteDataset(ds);
                        }
                        catch
                        {

                        }

                    }

                    break;
                case "GetDatasetLastFileError":
                    {
                        DatasetHandle ds = payload.GetDatasetHandle();
                        Dataset whichDataset = GetDatasetFromHandle(ds);

                        // When the last file operation left no error message, the reply carries no
                        // text at all.
                        if (whichDataset.LastFileOperationErrorMessage == null)
                            break;
                        returns.AddMessageText(whichDataset.LastFileOperationErrorMessage);
                    }

                    break;
                case "GetDatasetFileProgress":
                    {
                        DatasetHandle ds = payload.GetDatasetHandle();
                        Dataset whichDataset = GetDatasetFromHandle(ds);
                        // The value belongs to the dataset's current or most recent file
                        // operation; each asynchronous case resets it before starting.
                        returns.AddPercentComplete(whichDataset.FileOperationProgressPercent);
                    }
                    break;

                case "AddMetadataToDataset":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            BVDataBundle data = payload.GetDataBundle();
                            // The bundle is added to the dataset's metadata; this case checks no
                            // write access first.
                            GetDatasetFromHandle(ds).AddMetadata(data);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "AppendMetadataToDataset":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            BVDataBundle data = payload.GetDataBundle();
                            // Same as AddMetadataToDataset but through AppendMetadata with false.
                            GetDatasetFromHandle(ds).AppendMetadata(data, false);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "GetMetadataFromDataset":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            BVDataBundle data = GetDatasetFromHandle(ds).GetMetadata();
                            string objName = payload.GetName();
                            // With a name given, RemoveEverythingExcept cuts the bundle down to
                            // the item named by GetName and GetDataName; with no name or an empty
                            // one the whole metadata bundle is returned.
                            if (objName != null && objName != string.Empty)
                            {
                                string itemName = payload.GetName();
                                string itemValue = payload.GetDataName();
                                data.RemoveEverythingExcept(itemName, itemValue);
                            }
                            returns.AddDataBundle(data);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "GetDatasetContents":
                    {
                        try
                        {
                            Dataset ourDataset = null;
                            // Any failure in the handle path, including a missing or unknown
                            // handle, falls through to looking the dataset up by path and name.
                            try
                            {
                                DatasetHandle ds = payload.GetDatasetHandle();
                                ourDataset = GetDatasetFromHandle(ds);
                                returns.AddDatasetContents(ourDataset.GetDatasetContents(payload.GetMaxItems()));
                            }
                            catch
                            {
                                String path = payload.GetPath();
                                String name = payload.GetName();
                                // Datasets in memory are tried first; only when none matches, and
                                // the caller did not ask for memory only, are the contents read
                                // from the file on disk. With memory only set and no match, the
                                // reply carries no contents and no error.
                                DatasetContents dc = GetDatasetContentsFromMemory(path, name, payload.GetMaxItems());
                                if (dc != null)
                                    returns.AddDatasetContents(dc);
                                else
                                {
                                    if (!payload.GetCheckInMemoryOnlyFlag())
                                        returns.AddDatasetContents(Dataset.GetDatasetContentsFromDisk(path, name, payload.GetMaxItems()));
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "GetDatasetContentsAsync":
                    {
                        try
                        {
                            String path = payload.GetPath();
                            String name = payload.GetName();
                            String serviceName = payload.GetNewServiceName();
                            // The request is built with the caller's path, name, service name,
                            // process id and item limit.
                            ReturnDatasetContents dataCont = new ReturnDatasetContents(path, name, serviceName, payload.GetProcessId(), this, payload.GetMaxItems());
                            lock( DatasetContentsReturnList)
                            {
                                // The request is only queued here, under the list's lock; no
                                // contents come back in this reply. BVAsyncCommandFinalize later
                                // removes queued entries for the same process and service.
                                DatasetContentsReturnList.Add(dataCont); 
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                /***********************************************************
                 * Namespace calls
                 ***********************************************************/
                case "CreateDatasetNamespace":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            String namespaceName = payload.GetName();
                            Dataset ourDataset = GetDatasetFromHandle(ds);
                            int processID = payload.GetProcessId();
                            // AddNamespace creates the namespace in the dataset for the caller's
                            // process and returns its handle, which the reply carries.
                            DatasetHandle newspaceDatasetHandle = ourDataset.AddNamespace(namespaceName, processID);
                            returns.AddDatasetHandle(newspaceDatasetHandle);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                        break;
                    }
                case "DeleteDatasetNamespace":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            string namespacePath = payload.GetName();
                            Dataset ourDataset = GetDatasetFromHandle(ds);
                            int processID = payload.GetProcessId();
                            // Write access is checked on the namespace itself, not on the dataset
                            // that holds it; without it NO_ACCESS is returned and nothing is
                            // deleted.
                            DatasetNamespace theNamespace = ourDataset.GetNamespace(namespacePath);
                            if (!theNamespace.HasWriteAccess(processID))
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_ACCESS,
                                    "Tried to delete a namespace without write access to it.");
                            }
                            ourDataset.DeleteNamespace(theNamespace);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                        break;
                    }
                case "GetDatasetNamespaceHandle":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            String namespacePath = payload.GetName();
                            DatasetNamespace theNamespace = GetDatasetFromHandle(ds).GetNamespace(namespacePath);
                            // GetNamespace resolves the path given as the name; the namespace's
                            // handle is the reply.
                            returns.AddDatasetHandle(theNamespace.GetHandle());
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                        break;
                    }
                case "GetDatasetNamespaceList":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            Dataset ourDataset = GetDatasetFromHandle(ds);
                            // The reply holds the names of the dataset's namespaces.
                            returns.AddNameList(ourDataset.GetNamespaceNames());
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                        break;
                    }
                case "CopyDatasetToNamespaceCommand":
                    {
                        try
                        {
                            DatasetHandle sourceDatasetHandle = payload.GetDatasetCopySourceDatasetHandle();
                            DatasetHandle destDatasetNamespaceHandle = payload.GetDatasetCopyDestinationDatasetHandle();
                            int processID = payload.GetProcessId();
                            string namespacePath = payload.GetName();

                            // The caller needs write access to the destination namespace, or
                            // NO_NAMESPACE_ACCESS is returned; the source dataset's access is not
                            // checked here.
                            if (!GetDatasetFromHandle(destDatasetNamespaceHandle).GetNamespace(namespacePath).HasWriteAccess(processID))
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_NAMESPACE_ACCESS,
                                    "Tried to copy a dataset to a namespace without write access to it.");
                            }

                            string destinationServiceName = payload.GetNewServiceName();
                            // The copy handler gets the source, destination, namespace path, the
                            // service to report to and the caller's process id.
                            DatasetCopyToNamespaceHandler dsCopy = new DatasetCopyToNamespaceHandler(sourceDatasetHandle,
                                destDatasetNamespaceHandle,
                                namespacePath, destinationServiceName, processID, this);
                            // The handler is put on the list under its lock and then started on a
                            // task, so the reply returns before the copy ends; the Completed and
                            // Abort commands later find it by threadId.
                            lock (DatasetCopyToNamespaceThreadList)
                            {
                                DatasetCopyToNamespaceThreadList.Add(dsCopy);
                            }

                            Task.Factory.StartNew(() => dsCopy.Start());
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                        break;
                    }
                case "CompletedCopyDatasetToNamespaceCommand":
                    {
                        var threadId = payload.GetThreadID();
                        // An unknown thread id is ignored without an error; a known handler is
                        // removed and disposed under the list's lock.
                        DatasetCopyToNamespaceHandler dsCopy = DatasetCopyToNamespaceThreadList.Find(x => x.threadId == threadId);
                        if (dsCopy == null)
                            break;
                        lock (DatasetCopyToNamespaceThreadList)
                        {
                            DatasetCopyToNamespaceThreadList.Remove(dsCopy);
                            dsCopy.Dispose();
                        }
                        break;
                    }
                case "AbortCopyDatasetToNamespaceCommand":
                    {
                        var threadId = payload.GetThreadID();
                        DatasetCopyToNamespaceHandler dsCopy = DatasetCopyToNamespaceThreadList.Find(x => x.threadId == threadId);
                        if (dsCopy == null)
                            break;

                        // Abort is called outside the lock; the handler is then removed and
                        // disposed as for a completed copy.
                        dsCopy.Abort();
                        lock (DatasetCopyToNamespaceThreadList)
                        {
                            DatasetCopyToNamespaceThreadList.Remove(dsCopy);
                            dsCopy.Dispose();
                        }

                        break;
                    }
                /***********************************************************
                 * Data calls
                 ***********************************************************/
                // A BeginUpdate command is called when something wants to guarantee that
                // a group of data will all be updated together at the same time.
                case "BeginUpdate":
                    {
                        try
                        {
                            // BeginUpdate and EndUpdate bracket a group of data: EndUpdate must
                            // later receive the same handles in the same order.
                            DataHandle[] dataToUpdate = payload.GetDataHandleArray();
                            payload.GetProcessId();

                            lock (_objectsBeingUpdated)
                            {
                                // Under the lock, background evaluation for these handles is
                                // stopped and an UpdateStuff holding the list is recorded for
                                // EndUpdate to match.
                                KillBackgroundEvaluationThreads(dataToUpdate);
                                _objectsBeingUpdated.Add(new UpdateStuff(dataToUpdate));
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                //An EndUpdate command is called when everything is done in an update.
                //Publish an update to all affected variables.
                case "EndUpdate":
                    {
                        try
                        {
                            DataHandle[] dataToUpdate = payload.GetDataHandleArray();
                            UpdateStuff stuffToUpdate = null;

                            lock (_objectsBeingUpdated)
                            {
                                // A recorded update matches only with the same count and the same
                                // handle at each position, so [a, b] does not match [b, a]; the
                                // first matching record is used.
                                bool listsMatch = false;
                                foreach (UpdateStuff st in _objectsBeingUpdated)
                                {
                                    if (st.Count() == dataToUpdate.Count())
                                    {
                                        listsMatch = true;
                                        for (int i = 0; i < st.Count(); i++)
                                        {
                                            if (st[i] != dataToUpdate[i])
                                            {
                                                listsMatch = false;
                                                break;
                                            }
                                        }
                                        if (listsMatch)
                                        {
                                            stuffToUpdate = st;
                                            break;
                                        }
                                    }
                                }
                                if (!listsMatch)
                                {
                                    // An EndUpdate with no matching BeginUpdate returns
                                    // UPDATE_NOT_STARTED and changes nothing.
                                    returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.UPDATE_NOT_STARTED,
                                        "Called EndUpdate with a list of data objects that didn't previously have BeginUpate called."));
                                }
                                else
                                {
                                    // All steps run under the lock in this order: variables finish
                                    // copies and pause on the update's wait event, background
                                    // evaluation is stopped again, the record is dropped from the
                                    // list and each data object commits its cached data. Only
                                    // after every commit is the event set and removed from the
                                    // variables, and then updates are published for the handles.
                                    WaitForVariablesToFinishCopiesAndPauseThem(stuffToUpdate.handles, stuffToUpdate.variable_wait_event);
                                    KillBackgroundEvaluationThreads(dataToUpdate);
                                    _objectsBeingUpdated.Remove(stuffToUpdate);
                                    // Have everything commit their new data (if they have any).
                                    foreach (var d in dataToUpdate)
                                    {
                                        GetDatasetFromHandle(d.Dataset).GetDataFromHandle(d).CommitCachedData();
                                    }
                                    stuffToUpdate.variable_wait_event.Set();

                                    // Remove this from all the variables's ExceptThese list
                                    RemoveWaitFromUpdatedVariables(stuffToUpdate.variable_wait_event);

                                    PublishUpdates(stuffToUpdate.handles);

                                    // Disposed last, after its wait event has been set and removed
                                    // from the variables.
                                    stuffToUpdate.Dispose();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "ListData":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            // The reply holds the names of the dataset's data objects.
                            List<String> l = GetDatasetFromHandle(ds).GetDataList();
                            returns.AddNameList(l);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "ListDataHandle":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            // The reply holds the handles of all data objects in the dataset.
                            DataHandle[] l = GetDatasetFromHandle(ds).GetAllDataHandles();
                            returns.AddDataHandleArray(l);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "CreateEmptyData":
                    {
                        Data dataToCreate = null;
                        try
                        {
                            String name = payload.GetDataName().Trim();
                            DatasetHandle dsHandle = payload.GetDatasetHandle();
                            Dataset ourDataset = GetDatasetFromHandle(dsHandle);
                            // The new Data belongs to the caller's process; DataSizeIsConstant is
                            // taken from the payload before the Data is added to the dataset.
                            dataToCreate = new Data(payload.GetProcessId(), ourDataset, name);
                            dataToCreate.DataSizeIsConstant = payload.GetDataIsConstant();
                            ourDataset.AddDataToDataset(dataToCreate);
                            returns.AddDataHandle(dataToCreate.GetHandle());
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                            // When a later step fails, the Data built here is disposed.
                            if (dataToCreate != null)
                                dataToCreate.Dispose();
                        }
                    }
                    break;
                case "CreateListOfData":
                    {
                        Data createdData = null;
                        try
                        {
                            DatasetHandle dsHandle = payload.GetDatasetHandle();
                            Dataset ourDataset = GetDatasetFromHandle(dsHandle);
                            int processID = payload.GetProcessId();

                            DataCreationRequest[] dataCreationRequests = payload.GetDataCreationRequestArray();
                            // The handle array has one slot per request; a request with a null or
                            // empty name is skipped and leaves its slot null, so names ["a", "",
                            // "b"] give [handle of a, null, handle of b].
                            DataHandle[] dhArray = new DataHandle[dataCreationRequests.Length];

                            for (int i = 0; i < dataCreationRequests.Length; i++)
                            {
                                if (!String.IsNullOrEmpty(dataCreationRequests[i].Name))
                                {
                                    String name = dataCreationRequests[i].Name.Trim();
                                    createdData = null;
                                    // A request carrying data creates the Data filled with it;
                                    // otherwise the Data starts empty. Metadata, when present, is
                                    // added after the Data is in the dataset.
                                    if (dataCreationRequests[i].Data != null)
                                        createdData = new Data(processID, ourDataset, name, dataCreationRequests[i].Data);
                                    else
                                        createdData = new Data(processID, ourDataset, name);

                                    // The same DataSizeIsConstant value from the payload is
                                    // applied to every Data in the list.
                                    createdData.DataSizeIsConstant = payload.GetDataIsConstant(); 
                                    ourDataset.AddDataToDataset(createdData);
                                    dhArray[i] = createdData.GetHandle();
                                    if (dataCreationRequests[i].Metadata != null)
                                        createdData.AddMetadata(dataCreationRequests[i].Metadata);
                                }
                            }
                            returns.AddDataHandleArray(dhArray);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                            // Only createdData, the Data being handled when the failure came, is
                            // disposed here.
                            if (createdData != null)
                                createdData.Dispose();
                        }
                    }
                    break;
                case "CreateData":
                    {
                        try
                        {
                            String name = payload.GetDataName().Trim();
                            DatasetHandle dsHandle = payload.GetDatasetHandle();
                            Dataset ourDataset = GetDatasetFromHandle(dsHandle);
                            BVDataBundle contents = payload.GetDataBundle();
                            // Creates a Data filled from the payload bundle; unlike
                            // CreateEmptyData, nothing is disposed when a step fails.
                            Data dataToCreate = new Data(payload.GetProcessId(), ourDataset, name, contents);
                            dataToCreate.DataSizeIsConstant = payload.GetDataIsConstant();
                            ourDataset.AddDataToDataset(dataToCreate);
                            returns.AddDataHandle(dataToCreate.GetHandle());
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;

                case "GetDataHandleByName":
                    {
                        try
                        {
                            String name = payload.GetDataName().Trim();
                            DatasetHandle dsHandle = payload.GetDatasetHandle();
                            Data dataToGet = GetDatasetFromHandle(dsHandle).GetDataFromName(name);
                            // An unknown name adds no handle and no error, so the reply is simply
                            // empty.
                            if (dataToGet != null)
                                returns.AddDataHandle(dataToGet.GetHandle());
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }

                    }
                    break;
                case "AllowSpoolToDiskAfterDatalog":
                    {
                        try
                        {
                            DataHandle dh = payload.GetDataHandle();

                            ulong bytesFree = 0;
                            // Free space here is measured with TempDriveFreeBytes, not on a
                            // dataset's drive; below MIN_DISK_SPACE_ALLOWABLE the flag is not
                            // changed and the error is returned.
                            TempDriveFreeBytes(out bytesFree);
                            if (bytesFree < MIN_DISK_SPACE_ALLOWABLE)
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INSUFFICIENT_DISK_SPACE_ALLOWABLE, "Saving data not allowed unless there is at least 25MBytes of space available");
                            }

                            Data d = GetDatasetFromHandle(dh.Dataset).GetDataFromHandle(dh);
                            // Without write access on the data the flag keeps its value and no
                            // error is returned.
                            if (d.HasWriteAccess(payload.GetProcessId()))
                                d.CanSpoolToDiskAfterDatalogIsSaved = payload.GetAllowDataToSpoolAfterSave();
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                /********************************************************************
                 * Issued by the PythonExecutionHostService so that we won't 
                 * refuse a proposed overly-large memory allocation (because the python app
                 * should be independent, and we don't want an out-of-memory condition
                 * shutting down BenchVue.
                 ********************************************************************/
                case "UseSingleMemoryBuffer":
                    {
                        try
                        {
                            DataHandle dh = payload.GetDataHandle();
                            Data d = GetDatasetFromHandle(dh.Dataset).GetDataFromHandle(dh);
                            // As in the case above, a caller without write access leaves the
                            // option unchanged and gets no error.
                            if (d.HasWriteAccess(payload.GetProcessId()))
                                d.UseSingleMemoryBuffer = payload.GetUseSingleMemoryBufferOption();
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;

                case "DeleteData":
                    {
                        try
                        {
                            DataHandle dh = payload.GetDataHandle();
                            DatasetHandle dsh = dh.Dataset;
                            Dataset ds = GetDatasetFromHandle(dsh);
                            Data d = ds.GetDataFromHandle(dh);
                            // Access is checked twice: no write access to the dataset throws
                            // NO_WRITE_ACCESS, while no write access to the data adds
                            // NO_DELETE_ACCESS without throwing; both end as an error in the
                            // reply.
                            if (ds.HasWriteAccess(payload.GetProcessId()))
                            {
                                if (d.HasWriteAccess(payload.GetProcessId()))
                                    ds.DeleteData(d);
                                else
                                    returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.NO_DELETE_ACCESS,
                                        "Tried to delete data without write access."));
                            }
                            else
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_WRITE_ACCESS, " Tried to delete data in a dataset without write access.");
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "AppendData":
                    {
                        try
                        {
                            DataHandle dh = payload.GetDataHandle();
                            DatasetHandle dsh = dh.Dataset;
                            Dataset ds = GetDatasetFromHandle(dsh);
                            Data d = ds.GetDataFromHandle(dh);
                            BVDataBundle dataContents = payload.GetDataBundle();
                            if (ds.HasWriteAccess(payload.GetProcessId()))
                            {
                                if (d.HasWriteAccess(payload.GetProcessId()))
                                {
                                    // After the append an update is queued for the data with true;
                                    // ReplaceData queues with false.
                                    d.AppendData(dataContents);
                                    QueueUpdate(dh, true);
                                }
                                else
                                    returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.NO_WRITE_ACCESS,
                                        "Tried to append data without write access."));
                            }
                            else
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_WRITE_ACCESS, " Tried to append data into a dataset without write access.");
                            }
   
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                    case "AppendMultipleImmediate":
                    {
                        try
                        {
                            int processID = payload.GetProcessId();
                            Dictionary<DataHandle, BVDataBundle> dhList = payload.GetMultipleUpdateData();

                            // Write access on every target is checked before anything is appended,
                            // so one refused handle stops the whole request with nothing changed.
                            DataHandle[] dhArray = dhList.Keys.ToArray();

                            foreach (DataHandle dh in dhArray)
                            {
                                Data d = GetDatasetFromHandle(dh.Dataset).GetDataFromHandle(dh);
                                if (!d.HasWriteAccess(payload.GetProcessId()))
                                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_WRITE_ACCESS,
                                        "Tried to append data without write access.");
                            }


                            // The appends run as a built-in BeginUpdate/EndUpdate pair: the update
                            // is recorded, background evaluation stopped and variables paused on
                            // its event, then every bundle is appended, updates are queued and
                            // cached data committed.
                            using (UpdateStuff stuffToUpdate = new UpdateStuff(dhArray))
                            {
                                try
                                {
                                    lock (_objectsBeingUpdated)
                                    {
                                        _objectsBeingUpdated.Add(stuffToUpdate);
                                    }
                                    KillBackgroundEvaluationThreads(dhArray);
                                    WaitForVariablesToFinishCopiesAndPauseThem(dhArray, stuffToUpdate.variable_wait_event);
                                    foreach (var kvPair in dhList)
                                    {
                                        GetDatasetFromHandle(kvPair.Key.Dataset).GetDataFromHandle(kvPair.Key).AppendData(kvPair.Value);
                                    }

                                    DataHandle[] updatedDataHandles = dhList.Keys.ToArray();
                                    QueueUpdate(updatedDataHandles, true);
                                    foreach( DataHandle dh in updatedDataHandles)
                                    {
                                        GetDatasetFromHandle(dh.Dataset).GetDataFromHandle(dh).CommitCachedData();
                                    }
                                }
                                finally
                                {
                                    // The finally releases the variables and drops the record even
                                    // when an append fails, and publishes updates for all the
                                    // handles either way; the using block then disposes
                                    // UpdateStuff.
                                    stuffToUpdate.variable_wait_event.Set();
                                    RemoveWaitFromUpdatedVariables(stuffToUpdate.variable_wait_event);
                                    lock( _objectsBeingUpdated)
                                    {
                                        _objectsBeingUpdated.Remove(stuffToUpdate);
                                    }
                                    PublishUpdates(stuffToUpdate.handles);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;

                case "ReplaceData":
                    {
                        try
                        {
                            DataHandle dh = payload.GetDataHandle();
                            DatasetHandle dsh = dh.Dataset;
                            Dataset ds = GetDatasetFromHandle(dsh);
                            Data d = ds.GetDataFromHandle(dh);
                            BVDataBundle dataContents = payload.GetDataBundle();
                            // Same two-level access check as AppendData, with NO_REPLACE_ACCESS
                            // when only the data refuses the write.
                            if (ds.HasWriteAccess(payload.GetProcessId()))
                            {
                                if (d.HasWriteAccess(payload.GetProcessId()))
                                {
                                    // The contents are replaced and an update is queued with
                                    // false.
                                    d.ReplaceData(dataContents);
                                    QueueUpdate(dh, false);
                                }
                                else
                                    returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.NO_REPLACE_ACCESS,
                                        "Tried to replace data without write access."));
                            }
                            else
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_WRITE_ACCESS, " Tried to replace data in a dataset without write access.");
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "GetJustTheData":
                    {
                        try
                        {
                            DataHandle dh = payload.GetDataHandle();
                            DatasetHandle dsh = dh.Dataset;
                            Dataset ds = GetDatasetFromHandle(dsh);
                            Data d = ds.GetDataFromHandle(dh);
                            BVDataBundle dc = new BVDataBundle();
                            // Only the bare data is wrapped in a new bundle; GetEverything returns
                            // the data object's own full bundle instead.
                            dc.Add(d.GetJustTheData());
                            returns.AddDataBundle(dc);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "GetEverything":
                    {
                        try
                        {
                            DataHandle dh = payload.GetDataHandle();
                            DatasetHandle dsh = dh.Dataset;
                            Dataset ds = GetDatasetFromHandle(dsh);
                            Data d = ds.GetDataFromHandle(dh);
                            BVDataBundle dc = d.GetEverything();
                            returns.AddDataBundle(dc);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "AddMetadataToData":
                    {
                        try
                        {
                            DataHandle dh = payload.GetDataHandle();
                            BVDataBundle data = payload.GetDataBundle();
                            Data ourData = GetDatasetFromHandle(dh.Dataset).GetDataFromHandle(dh);
                            // Metadata is added to the data object with no write-access check in
                            // this case.
                            ourData.AddMetadata(data);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;

                case "GetMetadataFromData":
                    {
                        try
                        {
                            DataHandle dh = payload.GetDataHandle();
                            BVDataBundle data = GetDatasetFromHandle(dh.Dataset).GetDataFromHandle(dh).GetMetadata();
                            string objName = payload.GetName();
                            // Same name filter as GetMetadataFromDataset, applied to the data
                            // object's metadata.
                            if (objName != null && objName != string.Empty)
                            {
                                string itemName = payload.GetName();
                                string itemValue = payload.GetDataName();
                                data.RemoveEverythingExcept(itemName, itemValue);
                            }
                            returns.AddDataBundle(data);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "StartLongTransfer":
                    {
                        DataHandle dh = payload.GetDataHandle();
                        DatasetHandle dsh = dh.Dataset;
                        try
                        {
                            Data d = GetDatasetFromHandle(dsh).GetDataFromHandle(dh);
                            bool AppendOption = payload.GetAppendOption();
                            int processID = payload.GetProcessId();
                            // The error number tells the caller which kind of transfer was
                            // refused: NO_WRITE_ACCESS for an append, NO_REPLACE_ACCESS for a
                            // replace.
                            if (!d.HasWriteAccess(payload.GetProcessId()))
                            {
                                if (AppendOption)
                                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_WRITE_ACCESS,
                                        "Tried to append data without write access.");
                                else
                                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_REPLACE_ACCESS,
                                        "Tried to replace data without write access.");
                            }

                            // StartLongDataTransfer returns false while the data already takes a
                            // transfer from another source; the case then fails with
                            // INVALID_PROCEDURE_SEQ.
                            if (!d.StartLongDataTransfer(processID, AppendOption))
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_PROCEDURE_SEQ,
                                    "Tried to start a long data transfer to a data object that is already receiving data from another source.");

                            // The chunk size for the sender is half of
                            // SpoolableDataArray.MaxBytesToKeepInMemory kept between 65,536 and
                            // 1,048,576 bytes: a limit of 4,000,000 gives 2,000,000, capped to
                            // 1,048,576; a limit of 100,000 gives 50,000, raised to 65,536.
                            returns.AddDataBufferSize(Math.Max(65536, Math.Min(1048576, SpoolableDataArray.MaxBytesToKeepInMemory / 2)));
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "ContinueLongTransfer":
                    {
                        DataHandle dh = payload.GetDataHandle();
                        DatasetHandle dsh = dh.Dataset;
                        Data d = null;
                        try
                        {
                            d = GetDatasetFromHandle(dsh).GetDataFromHandle(dh);
                            BVDataBundle dc = payload.GetDataBundle();
                            // Each chunk is passed to ContinueLongDataTransfer; a failed chunk
                            // also aborts the transfer on the data object besides returning the
                            // error.
                            d.ContinueLongDataTransfer(dc);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                            if (d != null)
                                d.AbortLongDataTransfer();
                        }
                    }
                    break;
                case "EndLongTransfer":
                    {
                        DataHandle dh = payload.GetDataHandle();
                        DatasetHandle dsh = dh.Dataset;
                        try
                        {
                            Data d = GetDatasetFromHandle(dsh).GetDataFromHandle(dh);
                            // The transfer is finished first, then an update is queued with the
                            // append flag the sender passes, as AppendData (true) and ReplaceData
                            // (false) do.
                            d.FinishLongDataTransfer();
                            bool AppendOption = payload.GetAppendOption();
                            QueueUpdate(dh, AppendOption);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "AbortLongTransfer":
                    {
                        DataHandle dh = payload.GetDataHandle();
                        DatasetHandle dsh = dh.Dataset;
                        try
                        {
                            Data d = GetDatasetFromHandle(dsh).GetDataFromHandle(dh);
                            // Aborts the transfer on the data object; no update is queued.
                            d.AbortLongDataTransfer();
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "StartLongRetrieval":
                case "StartLongRetrievalJustTheData":
                    {
                        DataHandle dh = payload.GetDataHandle();
                        DatasetHandle dsh = dh.Dataset;
                        try
                        {
                            Data d = GetDatasetFromHandle(dsh).GetDataFromHandle(dh);
                            String serviceName = payload.GetNewServiceName();
                            int processId = payload.GetProcessId();
                            // Both operation ids share this case; the opId test picks the
                            // just-the-data form.
                            ReturnLargeDataBuffer transfer = new ReturnLargeDataBuffer(serviceName, (opId == "StartLongRetrievalJustTheData"), d, processId, this);
                            // The transfer is put on LargeDataRetrievalThreadList under its lock
                            // before its thread starts, so FinishLongRetrieval and
                            // AbortLongRetrieval can find it by threadId; the reply returns at
                            // once.
                            lock (LargeDataRetrievalThreadList)
                            {
                                LargeDataRetrievalThreadList.Add(transfer);
                            }
                            Thread t = new Thread(new ParameterizedThreadStart(obj => transfer.Start()));
                            t.Start();
                        }

                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "GetLargeMetadataFromDataset":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            BVDataBundle data = GetDatasetFromHandle(ds).GetMetadata();
                            string objName = payload.GetName();
                            if (objName != null && objName != string.Empty)
                            {
                                string itemName = payload.GetName();
                                string itemValue = payload.GetDataName();
                                data.RemoveEverythingExcept(itemName, itemValue);
                            }
                            String serviceName = payload.GetNewServiceName();
                            int processId = payload.GetProcessId();
                            // The metadata, cut down to one item when a name is given, goes back
                            // through the same large-buffer transfer as data retrieval, so
                            // FinishLongRetrieval or AbortLongRetrieval ends it.
                            ReturnLargeDataBuffer transfer = new ReturnLargeDataBuffer(serviceName, data, processId, this);
                            lock (LargeDataRetrievalThreadList)
                            {
                                LargeDataRetrievalThreadList.Add(transfer);
                            }
                            Thread t = new Thread(new ParameterizedThreadStart(obj => transfer.Start()));
                            t.Start();
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "GetLargeMetadataFromData":
                    {
                        try
                        {
                            DataHandle dh = payload.GetDataHandle();
                            // Same as the dataset form, for a data object's metadata.
                            BVDataBundle data = GetDatasetFromHandle(dh.Dataset).GetDataFromHandle(dh).GetMetadata();
                            string objName = payload.GetName();
                            if (objName != null && objName != string.Empty)
                            {
                                string itemName = payload.GetName();
                                string itemValue = payload.GetDataName();
                                data.RemoveEverythingExcept(itemName, itemValue);
                            }
                            String serviceName = payload.GetNewServiceName();
                            int processId = payload.GetProcessId();
                            ReturnLargeDataBuffer transfer = new ReturnLargeDataBuffer(serviceName, data, processId, this);
                            lock (LargeDataRetrievalThreadList)
                            {
                                LargeDataRetrievalThreadList.Add(transfer);
                            }
                            Thread t = new Thread(new ParameterizedThreadStart(obj => transfer.Start()));
                            t.Start();
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "GetLargeMetadataFromVar":
                    {
                        try
                        {
                            VarHandle varHandle = payload.GetVarHandle();
                            DatasetHandle ds = varHandle.Dataset;
                            // Same again for a variable's metadata; this transfer still goes on
                            // the data retrieval list, not on LargeVarRetrievalThreadList.
                            BVDataBundle data = GetDatasetFromHandle(ds).GetVarFromHandle(varHandle).GetMetadata();
                            string objName = payload.GetName();
                            if (objName != null && objName != string.Empty)
                            {
                                string itemName = payload.GetName();
                                string itemValue = payload.GetDataName();
                                data.RemoveEverythingExcept(itemName, itemValue);
                            }
                            String serviceName = payload.GetNewServiceName();
                            int processId = payload.GetProcessId();
                            ReturnLargeDataBuffer transfer = new ReturnLargeDataBuffer(serviceName, data, processId, this);
                            lock (LargeDataRetrievalThreadList)
                            {
                                LargeDataRetrievalThreadList.Add(transfer);
                            }
                            Thread t = new Thread(new ParameterizedThreadStart(obj => transfer.Start()));
                            t.Start();
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "AbortLongRetrieval":
                    {
                        var threadId = payload.GetThreadID();
                        ReturnLargeDataBuffer ldbt = LargeDataRetrievalThreadList.Find(x => x.threadId == threadId);
                        // An unknown thread id returns ABORT_RETRIEVAL_NOT_RUNNING.
                        if (ldbt == null)
                        {
                            returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.ABORT_RETRIEVAL_NOT_RUNNING,
                                    "Tried to abort a data retrieval that wasn't running."));
                            break;
                        }

                        // The transfer is aborted outside the lock, then removed and disposed
                        // under it.
                        ldbt.Abort();
                        lock (LargeDataRetrievalThreadList)
                        {
                            LargeDataRetrievalThreadList.Remove(ldbt);
                            ldbt.Dispose();
                        }
                    }
                    break;
                case "FinishLongRetrieval":
                    {
                        var threadId = payload.GetThreadID();
                        ReturnLargeDataBuffer ldbt = LargeDataRetrievalThreadList.Find(x => x.threadId == threadId);
                        // An id not on the data list but on LargeVarRetrievalThreadList ends the
                        // case with no error and nothing removed; an id on neither list returns
                        // FINISH_RETRIEVAL_NOT_RUNNING.
                        if (ldbt == null)
                        {
                            lock (LargeVarRetrievalThreadList)
                            {
                                if (LargeVarRetrievalThreadList.Find(x => x.threadId == threadId) != null)
                                    break;
                            }
                        }
                        if (ldbt == null)
                        {
                            returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.FINISH_RETRIEVAL_NOT_RUNNING,
                                    "Tried to finish a data retrieval that wasn't running."));
                            break;
                        }

                        // A known transfer is removed and disposed under the list's lock.
                        lock (LargeDataRetrievalThreadList)
                        {
                                LargeDataRetrievalThreadList.Remove(ldbt);
                                ldbt.Dispose();
                        }
                    }
                    break;

                /***********************************************************
                 * Variables
                 ***********************************************************/
                case "ListVariables":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            // The reply holds the names of the dataset's variables.
                            List<String> l = GetDatasetFromHandle(ds).GetVariableList();
                            returns.AddNameList(l);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "ListVariableInfo":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            Dataset ourDataset = GetDatasetFromHandle(ds);
                            // The visibility flag from the payload is passed to
                            // GetAllVariableInfo, which uses it to choose the variables listed.
                            bool getVisible = payload.GetVariableVisibilityFlag();
                            VariableInfo[] l = ourDataset.GetAllVariableInfo(getVisible);
                            returns.AddVarInfoArray(l);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "ListVariableHandles":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            Dataset ourDataset = GetDatasetFromHandle(ds);
                            bool getVisible = payload.GetVariableVisibilityFlag();
                            // The handles go back wrapped in a BVVarArray.
                            VarHandle[] l = ourDataset.GetAllVariableHandles(getVisible);
                            returns.AddVarArray(new BVVarArray(l));
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;

                // Returns the handle of a variable given its name
                case "GetVariableHandle":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            Dataset ourDataset = GetDatasetFromHandle(ds);
                            String name = payload.GetName().Trim();
                            if (name != null)
                            {
                                // An unknown name adds no handle and no error.
                                Variable var = ourDataset.GetVarFromName(name);
                                if (var != null)
                                {
                                    VarHandle v = var.GetHandle();
                                    returns.AddVarHandle(v);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                //Creates an empty variable and returns its handle.
                //This kind of variable can be used to get data evaluated
                //  From another variable or as an empty bucket to be
                //  filled in by the python script.
                case "CreateVariable":
                    {
                        try
                        {
                            String name = payload.GetVarName().Trim();
                            DatasetHandle dsHandle = payload.GetDatasetHandle();
                            // A name that is a reserved word of the expression evaluator is
                            // refused with INVALID_VAR_NAME, so no variable can share a name with
                            // one.
                            if (Expressions.ExpressionEvaluator.IsAReservedWord(name))
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_VAR_NAME,
                                    "Cannot create variable because '" + name + "' is a reserved word.");
                            }

                            Dataset ourDataset = GetDatasetFromHandle(dsHandle);
                            int processID = payload.GetProcessId();
                            // The variable belongs to the caller's process and is added to the
                            // dataset; its handle is the reply.
                            Variable varToCreate = new Variable(name, processID, GetDatasetFromHandle(dsHandle));
                            ourDataset.AddVariableToDataset(varToCreate);
                            returns.AddVarHandle(varToCreate.GetHandle());
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "AddIndependentData":
                    {
                        try
                        {
                            VarHandle vh = payload.GetVarHandle();
                            DatasetHandle DSH = vh.Dataset;

                            Dataset ds = GetDatasetFromHandle(DSH);
                            DataHandle dh = payload.GetDataHandle();
                            Variable v = ds.GetVarFromHandle(vh);
                            // Only a process with write access to the variable may set its
                            // independent data, which is looked up in the variable's own dataset.
                            if (v.HasWriteAccess(payload.GetProcessId()))
                                v.IndependentData = ds.GetDataFromHandle(dh);
                            else
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_INDEPENDENT_DATA_ACCESS,
                                    "Tried to add independent data to a variable without write access.");
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "AddDependentData":
                    {
                        try
                        {
                            VarHandle vh = payload.GetVarHandle();
                            DatasetHandle DSH = vh.Dataset;

                            Dataset ds = GetDatasetFromHandle(DSH);
                            DataHandle dh;
                            try
                            {
                                // A missing data handle makes GetDataHandle throw
                                // DataManagerException, which is read here as no single data
                                // given.
                                dh = payload.GetDataHandle();
                            }
                            catch (DataManagerException)
                            {
                                dh = null;
                            }
                            Variable v = ds.GetVarFromHandle(vh);
                            BVVarArray vArr = payload.GetVarArray();

                            // Exactly one of a data handle and a variable array must be given:
                            // neither returns NO_DEPENDENT_DATA_SUPPLIED, both return
                            // AMBIGUOUS_DEPENDENT_DATA.
                            if (dh == null && vArr == null)
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_DEPENDENT_DATA_SUPPLIED,
                                    "Tried to add dependent data to a variable but didn't supply any data.");

                            if (dh != null && vArr != null)
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.AMBIGUOUS_DEPENDENT_DATA,
                                    "Tried to add dependent data to a variable but gave it both single- and multi-dimensional data.");

                            if (!v.HasWriteAccess(payload.GetProcessId()))
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_DEPENDENT_DATA_ACCESS,
                                    "Tried to add dependent data to a variable without write access.");

                            // A data handle sets single dependent data; a variable array is turned
                            // into variables for multidimensional dependent data.
                            if (dh != null)
                                v.DependentData = ds.GetDataFromHandle(dh);
                            else
                                v.MultidimensionalDependentData = BVVarArrayToVariableArray(vArr);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                // Creates a set of variables and returns a BVVarArray of their handles.
                case "CreateListOfVariable":
                    {
                        try
                        {
                            DatasetHandle dsHandle = payload.GetDatasetHandle();
                            Dataset ourDataset = GetDatasetFromHandle(dsHandle);
                            int processID = payload.GetProcessId();
                            VariableCreationRequest[] variablesToCreate = payload.GetVariableCreationRequestArray();
                            // All names are checked for reserved words before any variable is
                            // made, so one bad name creates none of them.
                            foreach (VariableCreationRequest req in variablesToCreate)
                            {
                                string name = req.Name.Trim();
                                if (Expressions.ExpressionEvaluator.IsAReservedWord(name))
                                {
                                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_VAR_NAME,
                                        "Cannot create variable because '" + name + "' is a reserved word.");
                                }
                            }
                            VarHandle[] handleArr = new VarHandle[variablesToCreate.Count()];
                            int j = 0;
                            foreach (VariableCreationRequest vcr in variablesToCreate)
                            {
                                // Each variable is added to the dataset and its handle stored
                                // before its data is set; a write-access failure stops the loop,
                                // and variables added before it stay in the dataset.
                                Variable varToCreate = new Variable(vcr.Name.Trim(), processID, ourDataset);
                                ourDataset.AddVariableToDataset(varToCreate);
                                handleArr[j++] = varToCreate.GetHandle();
                                if (varToCreate.HasWriteAccess(processID))
                                {
                                    if (vcr.IndependentData != null)
                                        varToCreate.IndependentData = ourDataset.GetDataFromHandle(vcr.IndependentData);

                                    if (vcr.DependentData != null)
                                        varToCreate.DependentData = ourDataset.GetDataFromHandle(vcr.DependentData);

                                    if (vcr.DependentDataArray != null)
                                        varToCreate.MultidimensionalDependentData = BVVarArrayToVariableArray(vcr.DependentDataArray);

                                    // DependentVarNames is applied after DependentDataArray, so
                                    // when both are given the named variables replace the array as
                                    // multidimensional dependent data.
                                    if (vcr.DependentVarNames != null)
                                    {
                                        Variable[] dependents = new Variable[vcr.DependentVarNames.Count];
                                        for (int sweepNo = 0; sweepNo < vcr.DependentVarNames.Count; sweepNo++)
                                        {
                                            dependents[sweepNo] = ourDataset.GetVarFromName(vcr.DependentVarNames[sweepNo]);
                                        }
                                        varToCreate.MultidimensionalDependentData = dependents;
                                    }
                                }
                                else
                                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_INDEPENDENT_DATA_ACCESS,
                                        "Tried to add independent and dependent data to a variable without write access.");

                                // Visibility and metadata are set for each variable after its
                                // data.
                                varToCreate.IsVisibleInDatasetContents = vcr.Visibility;

                                if (vcr.Metadata != null)
                                    varToCreate.AddMetadata(vcr.Metadata, false);
                            }
                            BVVarArray varArray = new BVVarArray(handleArr);
                            returns.AddVarArray(varArray);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "AddSweepToVariable":
                    {
                        // argument 1-> Independent Variable
                        // Argument 2-> multidimensional variable
                        try
                        {
                            // Get both objects.
                            BVVarArray bvVarArr = payload.GetVarArray();
                            // Element 0 of the array is the variable receiving the sweep and
                            // element 1 the sweep variable; both must belong to the same dataset
                            // or DATASET_MISMATCH is returned.
                            VarHandleStruct indepVarHandle = bvVarArr[0];
                            DatasetHandle DSH = indepVarHandle.@var.Dataset;

                            VarHandleStruct dependentDataset = bvVarArr[1];
                            DatasetHandle dvH = dependentDataset.@var.Dataset;

                            if (DSH != dvH)
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATASET_MISMATCH,
                                    "When adding a sweep to a multidimensional variable, all data must be in the same dataset.");

                            Variable multiDimidependentVar = GetDatasetFromHandle(DSH).GetVarFromHandle(indepVarHandle.@var);
                            if (!multiDimidependentVar.HasWriteAccess(payload.GetProcessId()))
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_VARIABLE_WRITE_ACCESS,
                                    "Tried to add dependent data to a variable without write access.");
                            // A variable calculated by an expression cannot take a sweep and is
                            // refused with SWEEP_ON_EXPRESSION.
                            if (multiDimidependentVar is Expression)
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.SWEEP_ON_EXPRESSION,
                                    "Tried to add a sweep onto a variable that's calculated via an expression.");


                            Variable sweepVarBefore = GetDatasetFromHandle(dvH).GetVarFromHandle(dependentDataset.@var);

                            // After the sweep is added, an update is queued for the receiving
                            // variable with true.
                            multiDimidependentVar.AddSweep(sweepVarBefore);
                            QueueUpdate(indepVarHandle.@var, true);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                        break;
                    }
                case "PublishVariableUpdates":
                    {
                        try
                        {
                            VarHandle variableHandle = payload.GetVarHandle();
                            DatasetHandle DSH = variableHandle.Dataset;
                            Variable variableToUpdate = GetDatasetFromHandle(DSH).GetVarFromHandle(variableHandle);
                            // Sets whether the variable's data updates are published; no write
                            // access is checked.
                            variableToUpdate.AllowDataUpdatesToBePublished = payload.GetPublishVarUpdatesOption();

                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                        break;
                    }
                case "DeleteVariable":
                    {
                        try
                        {
                            VarHandle vh = payload.GetVarHandle();
                            DatasetHandle dsh = vh.Dataset;
                            Dataset ds = GetDatasetFromHandle(dsh);
                            Variable v = ds.GetVarFromHandle(vh);
                            // The dependency check comes before the access check, so OTHERS_DEPEND
                            // is returned even to a caller without write access.
                            if (ds.OtherVariablesDependOn(v))
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.OTHERS_DEPEND,
                                    "Can't delete '" + v.Name + "' because other variables depend on it.");
                            }

                            if (v.HasWriteAccess(payload.GetProcessId()))
                            {
                                // The deletion update is published with both the handle and the
                                // deleted variable.
                                ds.DeleteVariable(vh);
                                PublishUpdateForDeletedVariable(vh, v);
                            }
                            else
                            {

                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_VARIABLE_DELETE_ACCESS,
                                    "Tried to delete a variable without write access.");
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;

                case "GetVariableData":
                    {
                        try
                        {
                            VarHandle vh = payload.GetVarHandle();
                            DatasetHandle dsh = vh.Dataset;
                            Dataset ds = GetDatasetFromHandle(dsh);
                            Variable v = ds.GetVarFromHandle(vh);
                            // Waits for any evaluation in progress before reading;
                            // GetAllVariableData is the same with GetData(false).
                            v.WaitForEvaluationToFinish();
                            returns.AddVarData(v.GetData(true));
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;

                case "GetAllVariableData":
                    {
                        try
                        {
                            VarHandle vh = payload.GetVarHandle();
                            DatasetHandle dsh = vh.Dataset;
                            Dataset ds = GetDatasetFromHandle(dsh);
                            Variable v = ds.GetVarFromHandle(vh);
                            v.WaitForEvaluationToFinish();
                            returns.AddVarData(v.GetData(false));
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "StartLongVariableRetrieval":
                case "StartLongVariableRetrievalJustTheData":
                    {
                        VarHandle vh = payload.GetVarHandle();
                        DatasetHandle dsh = vh.Dataset;
                        try
                        {
                            Variable v = GetDatasetFromHandle(dsh).GetVarFromHandle(vh);
                            String serviceName = payload.GetNewServiceName();
                            int processId = payload.GetProcessId();
                            // Same as StartLongRetrieval for a variable, tracked on
                            // LargeVarRetrievalThreadList.
                            ReturnLargeVarBuffer transfer = new ReturnLargeVarBuffer(serviceName, (opId == "StartLongVariableRetrievalJustTheData"), v, processId, this);
                            lock (LargeVarRetrievalThreadList)
                            {
                                LargeVarRetrievalThreadList.Add(transfer);
                            }
                            Thread t = new Thread(new ThreadStart(() => transfer.Start()));
                            t.Start();
                        }

                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "FinishLongVariableTransfer":
                    {
                        try
                        {
                            var threadId = payload.GetThreadID();

                            ReturnLargeVarBuffer ldbt = LargeVarRetrievalThreadList.Find(x => x.threadId == threadId);
                            // An unknown id returns FINISH_VAR_RETRIEVAL_NOT_RUNNING; a known
                            // transfer is removed only once IsFinished is true, otherwise it stays
                            // listed and no error is returned.
                            if (ldbt == null)
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.FINISH_VAR_RETRIEVAL_NOT_RUNNING,
                                        "Tried to finish a variable retrieval that wasn't running.");
                            if (ldbt.IsFinished)
                            {
                                lock (LargeVarRetrievalThreadList)
                                {
                                    LargeVarRetrievalThreadList.Remove(ldbt);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "AbortLongVariableRetrieval":
                    {
                        var threadId = payload.GetThreadID();
                        ReturnLargeVarBuffer ldbt = LargeVarRetrievalThreadList.Find(x => x.threadId == threadId);
                        // An unknown id returns ABORT_VAR_RETRIEVAL_NOT_RUNNING; a known transfer
                        // is aborted and then removed from the list under its lock.
                        if (ldbt == null)
                        {
                            returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.ABORT_VAR_RETRIEVAL_NOT_RUNNING,
                                    "Tried to abort a variable retrieval that wasn't running."));
                            break;
                        }

                        ldbt.Abort();
                        lock (LargeVarRetrievalThreadList)
                        {
                            LargeVarRetrievalThreadList.Remove(ldbt);
                        }
                    }
                    break;
                /*******************************************************
                 * Metadata queries on variables
                 *******************************************************/
                case "AddMetadataToVar":
                    {
                        try
                        {
                            VarHandle varHandle = payload.GetVarHandle();
                            DatasetHandle ds = varHandle.Dataset;
                            BVDataBundle data = payload.GetDataBundle();
                            // Metadata is added to the variable through AddMetadata with false; no
                            // write access is checked.
                            GetDatasetFromHandle(ds).GetVarFromHandle(varHandle).AddMetadata(data, false);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "AppendMetadataToVar":
                    {
                        try
                        {
                            VarHandle varHandle = payload.GetVarHandle();
                            DatasetHandle ds = varHandle.Dataset;
                            BVDataBundle data = payload.GetDataBundle();
                            GetDatasetFromHandle(ds).GetVarFromHandle(varHandle).AppendMetadata(data, false);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "GetMetadataFromVar":
                    {
                        try
                        {
                            VarHandle varHandle = payload.GetVarHandle();
                            DatasetHandle ds = varHandle.Dataset;
                            Dataset theDataset = GetDatasetFromHandle(ds);
                            string objName = payload.GetName();
                            // With a name given, the variable's GetMetadata(itemName, itemValue)
                            // picks the item itself, instead of the RemoveEverythingExcept filter
                            // used for datasets and data objects.
                            if (objName != null && objName != string.Empty)
                            {
                                string itemName = payload.GetName();
                                string itemValue = payload.GetDataName();
                                BVDataBundle displayData = theDataset.GetVarFromHandle(varHandle).GetMetadata(itemName, itemValue);
                                returns.AddDataBundle(displayData);
                            }
                            else
                            {
                                BVDataBundle Data = theDataset.GetVarFromHandle(varHandle).GetMetadata();
                                returns.AddDataBundle(Data);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                /****************************************************************
                * Preview data for the Trace Viewer
                ****************************************************************/
                case "BVGetVariablePreviewData":
                    {
                        try
                        {
                            VarHandle varHandle = null;
                            Variable theVariable = null;
                            BVDataBundle displayData = new BVDataBundle();

                            var varName = string.Empty;
                            string filePath = null, fileName = null;
                            // The variable is first sought by handle; if reading or resolving the
                            // handle fails, it is sought by name in an in-memory dataset whose
                            // handle name equals the full path built from path and name.
                            try
                            {
                                varHandle = payload.GetVarHandle();
                                theVariable = GetDatasetFromHandle(varHandle.Dataset).GetVarFromHandle(varHandle);
                            }
                            catch
                            {
                                filePath = payload.GetPath();
                                fileName = payload.GetName();
                                varName = payload.GetVarName();

                                string fullPath = Dataset.GetFullDatasetPath(filePath,fileName);
                                // FirstOrDefault gives a default pair when no dataset matches; its
                                // Value is null, so theVariable stays null.
                                KeyValuePair<DatasetHandle, Dataset> datasetEntry = Datasets.FirstOrDefault(x => x.Key.Name == fullPath);
                                Dataset ourDataset = datasetEntry.Value;
                                if (ourDataset != null)
                                    theVariable = ourDataset.GetVarFromName(varName);
                            }
                            if (theVariable != null)
                            {
                                // Image and data previews stored as metadata are returned as they
                                // are; a trace preview info entry is added too, but it does not
                                // count as a preview.
                                bool addedMetadata = false;
                                BVDataBundle varMetadata = theVariable.GetMetadata();
                                if (varMetadata.ContainsMetadata<ImagePreview>())
                                {
                                    displayData.Add(varMetadata.Get<ImagePreview>());
                                    addedMetadata = true;
                                }
                                if (varMetadata.ContainsMetadata<DataPreview>())
                                {
                                    displayData.Add(varMetadata.Get<DataPreview>());
                                    addedMetadata = true;
                                }
                                if (varMetadata.ContainsMetadata<TracePreviewInfo>())
                                {
                                    displayData.Add(varMetadata.Get<TracePreviewInfo>());
                                }
                                // A data preview is built from the data only when no stored
                                // preview exists, the variable has at most 102,400 points and is
                                // not multidimensional; one of 102,401 points gets none.
                                if (!addedMetadata && (theVariable.TotalDataPoints <= 102400) && (!theVariable.IsMultidimensional))
                                {
                                    displayData.Add(DataPreview.CreateInstance(theVariable.GetData(true), theVariable.GetMetadata()));
                                }
                            }
                            else
                            {
                                bool foundInSlave = false;
                                // With a handle, the file name and directory for the slave and
                                // disk lookups come from the dataset handle's name.
                                if (varHandle != null)
                                {
                                    fileName = Path.GetFileName(varHandle.Dataset.Name);
                                    filePath = Path.GetDirectoryName(varHandle.Dataset.Name);
                                }


                                // The first registered slave data manager that holds the dataset
                                // answers the same command with the same payload, and its bundle
                                // becomes the reply.
                                foreach (KeyValuePair<string, SlaveDM_info_struct> OneSlave in SlaveDataManagerList)
                                {
                                    if (DatasetExistsInSlave(OneSlave.Value, filePath, fileName))
                                    {
                                        var temp = CallSlaveDataManager(OneSlave.Value, opId, payload);
                                        displayData = temp.GetDataBundle();
                                        foundInSlave = true;
                                        break;
                                    }
                                }

                                //This is to make sure that it is by design that we don't have anything
                                if (!foundInSlave)
                                {
                                    // The previews are read straight from the file; any of the
                                    // three that comes back null is left out of the reply.
                                    Dataset.ReadVariablePreviewData(filePath, fileName, varName, out ImagePreview imagePreview, out DataPreview dataPreview, out TracePreviewInfo tracePreview);
                                    if (imagePreview != null)
                                    {
                                        displayData.Add(imagePreview);
                                    }
                                    if (dataPreview != null)
                                    {
                                        displayData.Add(dataPreview);
                                    }

                                    if (tracePreview != null)
                                    {
                                        displayData.Add(tracePreview);
                                    }
                                }
                            }
                            returns.AddDataBundle(displayData);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "BVSetVariableVisibilityCommand":
                    {
                        try
                        {
                            VarHandle varHandle = payload.GetVarHandle();
                            DatasetHandle ds = varHandle.Dataset;
                            // Sets the variable's visibility in dataset contents; no write access
                            // is checked.
                            GetDatasetFromHandle(ds).GetVarFromHandle(varHandle).IsVisibleInDatasetContents = payload.GetVariableVisibilityFlag();
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;

                /***********************************************************
                 * Expression calls
                 ***********************************************************/
                case "CreateExpression":
                    {
                        try
                        {
                            string varName = payload.GetVarName().Trim();
                            string expression = payload.GetExpression().Trim();
                            DatasetHandle dsHandle = payload.GetDatasetHandle();

                            Dataset ourDataset = GetDatasetFromHandle(dsHandle);
                            int processID = payload.GetProcessId();
                            // The Expression takes the trimmed name and equation, belongs to the
                            // caller's process and is added to the dataset like a variable.
                            Variable varToCreate = new Expression(varName, expression, processID, GetDatasetFromHandle(dsHandle), true);
                            ourDataset.AddVariableToDataset(varToCreate);
                            returns.AddVarHandle(varToCreate.GetHandle());
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                        break;
                    }

                // This Returns a list of the names of all the
                //  expressions in the dataset.
                case "ListExpressions":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            Dataset ourDataset = GetDatasetFromHandle(ds);
                            // The reply holds the names of the dataset's expressions.
                            List<String> l = ourDataset.GetExpressionList();
                            returns.AddNameList(l);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "ListExpressionsInfo":
                    {
                        try
                        {
                            DatasetHandle ds = payload.GetDatasetHandle();
                            Dataset ourDataset = GetDatasetFromHandle(ds);
                            // The reply holds an info entry for each expression from
                            // GetAllExpressionInfo.
                            ExpressionInfo[] l = ourDataset.GetAllExpressionInfo();
                            returns.AddExpressionInfoArray(l);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;

                // This changes the equation of an expression
                //  It can be called by the user, for example if they want counting to
                //  stop at some value instead of counting forever.
                case "ChangeExpression":
                    {
                        try
                        {
                            VarHandle vh = payload.GetVarHandle();
                            string equation = payload.GetExpression().Trim();
                            Variable v = GetDatasetFromHandle(vh.Dataset).GetVarFromHandle(vh);
                            int processID = payload.GetProcessId();

                            // The checks run in order: no variable, not an expression, no write
                            // access; each stops the change before the equation is set.
                            if (v == null)
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.EXPRESSION_NOT_FOUND,
                                    "Cannot find the expression to change.");

                            if (!(v is Expression))
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NOT_AN_EXPRESSION,
                                    "Tried to change an expression on a variable that's just data.");
                            }

                            if (!v.HasWriteAccess(processID))
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_VARIABLE_WRITE_ACCESS,
                                    "Tried to set an expression on a variable that you don't have write access to.");
                            }
                            ((Expression)v).Equation = equation;
                            // The list of changed variables grows while it is walked: every
                            // variable that depends on one already in it is added once and has its
                            // background evaluation stopped. If B depends on A and C on B,
                            // changing A gives [A, B, C].
                            var changed = new List<Variable> { v };
                            for (int i = 0; i < changed.Count; i++)
                                foreach (Variable dependent in GetDatasetFromHandle(vh.Dataset).GetVarList(true))
                                    if (dependent.DependsOn(changed[i]) && !changed.Contains(dependent)) { changed.Add(dependent); dependent.KillBackgroundEvaluationBecauseNewDataWillArriveSoon(); }
                            // An update is queued with false for every changed variable, starting
                            // with the expression itself.
                            foreach (Variable c in changed) QueueUpdate(c.GetHandle(), false);

                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                        break;
                    }

                case "CalculateExpression":
                    {
                        try
                        {
                            string expression = payload.GetExpression().Trim();
                            DatasetHandle dsHandle = payload.GetDatasetHandle();
                            Dataset ourDataset = GetDatasetFromHandle(dsHandle);
                            int processID = payload.GetProcessId();


                            //Try to choose a name that's not already being used.
                            string varName = "BVTempVar";
                            // The temporary name starts as "BVTempVar" and, while taken, gets the
                            // next counter value appended: if "BVTempVar" is used it becomes
                            // "BVTempVar0", and if that is used too, "BVTempVar01".
                            List<String> varList = GetDatasetFromHandle(dsHandle).GetVariableList();
                            int varNumberAdd = 0;
                            while (varList.Contains(varName) == true)
                                varName = varName + varNumberAdd++;

                            // Unlike CreateExpression, this Expression is never added to the
                            // dataset; it only computes the reply data, with the data-only option
                            // from the payload.
                            Expression varToCreate = new Expression(varName, expression, processID, GetDatasetFromHandle(dsHandle), false);
                            returns.AddVarData(varToCreate.GetData(payload.GetDataOnlyOption(), false));
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                /************************************************************
                 *  File Export Command
               ************************************************************/
                case "GetFileExportTypes":
                    {
                        try
                        {
                            // All known export types are written into the reply.
                            FileExportGUIData.AddAllExportTypesToArgMap(returns);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "ExportVariables":
                    {
                        try
                        {
                            FileExportTypeEnum exportType = payload.GetFileExportType();
                            BVVarArray varArray = payload.GetVarArray();
                            string fullPath = payload.GetPath();
                            // An export type below zero, no variable array or no path ends with
                            // INSUFFICIENT_EXPORT_INFO; the export itself runs on this thread, so
                            // its errors come back in this reply.
                            if (exportType < 0 || varArray == null || fullPath == null)
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INSUFFICIENT_EXPORT_INFO,
                                    "Tried to export data but don't have enough information.");
                            }

                            ExportVariables(exportType, fullPath, varArray);
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "ExportDataUsingInbuiltLayout":
                    {
                        try
                        {
                            string serviceName = payload.GetNewServiceName();
                            DatasetHandle ds = payload.GetDatasetHandle();
                            Dataset ourDataset = GetDatasetFromHandle(ds);
                            int processID = payload.GetProcessId();
                            // OpenAfterExport is true when the payload does not carry it.
                            bool openDocAfterExport = payload.GetBool("OpenAfterExport", true);
                            BVDocument layoutDocument = payload.GetExportLayoutDocument();

                            DataExportOperationHandler dataExportTask = null;

                            // Without a layout document the export needs a path, an export type
                            // and a language from the payload; with one, the document carries the
                            // layout and only the open-after-export flag is set on it.
                            if (layoutDocument == null)
                            {
                                string fullPath = payload.GetPath();
                                if (string.IsNullOrEmpty(fullPath))
                                {
                                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.INSUFFICIENT_EXPORT_INFO,
                                      "Tried to export data using inbuilt layout, but don't have file name & path information.");
                                }

                                FileExportTypeEnum exportType = payload.GetFileExportType();
                                enumLanguages currentLanguage = payload.GetLanguage();

                                dataExportTask = new DataExportOperationHandler(ds, exportType, fullPath, openDocAfterExport, serviceName, processID, this);
                                dataExportTask.Language = currentLanguage;
                            }
                            else
                            {
                                layoutDocument.OpenDocAfterExporting = openDocAfterExport;
                                dataExportTask = new DataExportOperationHandler(ds, layoutDocument, serviceName, processID, this);
                            }

                            // The handler is listed under the lock before it starts, so the
                            // Completed and Abort commands can find it by threadId.
                            lock (DataExportOperationHandlerTaskList)
                            {
                                DataExportOperationHandlerTaskList.Add(dataExportTask);
                            }

                            dataExportTask.Start();
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "CompletedExportDataUsingInbuiltLayout":
                    {
                        var threadId = payload.GetThreadID();
                        // An unknown thread id is ignored; a known handler is removed and disposed
                        // under the list's lock.
                        DataExportOperationHandler dataExportTask = DataExportOperationHandlerTaskList.Find(x => x.threadId == threadId);
                        if (dataExportTask == null)
                            break;
                        lock (DataExportOperationHandlerTaskList)
                        {
                            DataExportOperationHandlerTaskList.Remove(dataExportTask);
                            dataExportTask.Dispose();
                        }
                    }
                    break;
                case "AbortExportDataUsingInbuiltLayout":
                    {
                        var threadId = payload.GetThreadID();
                        DataExportOperationHandler dataExportTask = DataExportOperationHandlerTaskList.Find(x => x.threadId == threadId);
                        if (dataExportTask == null)
                            break;

                        // The export is aborted outside the lock, then removed and disposed as for
                        // a completed one.
                        dataExportTask.Abort();
                        lock (DataExportOperationHandlerTaskList)
                        {
                            DataExportOperationHandlerTaskList.Remove(dataExportTask);
                            dataExportTask.Dispose();
                        }
                    }
                    break;
                case "ExportData":
                    {
                        try
                        {
                            // The request is an ArgMap under BVExportDocumentFormatArgkey, rebuilt
                            // into a BVDocument; a document of length zero or one without an
                            // export file path is refused.
                            ArgMap exportRequestObj = payload[BVDocument.BVExportDocumentFormatArgkey] as ArgMap;
                            BVDocument documentFormat = (BVDocument)LayoutElement.CreateInstance(exportRequestObj);

                            string strExportFilePath = documentFormat.ExportFilePath;
                            if (documentFormat.Length <= 0 || strExportFilePath == null)
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INSUFFICIENT_EXPORT_INFO,
                                    "Tried to export data but don't have enough information.");
                            }
                            CancellationTokenSource cts = new CancellationTokenSource();
                            CancellationToken cancellationToken = cts.Token;
                            // The export runs on a task and the reply returns at once; its
                            // progress and outcome go out through ExportData's status
                            // notifications, not this reply.
                            Task.Factory.StartNew(() => ExportData(documentFormat, cancellationToken), cancellationToken);
                            // The token's source is stored under the export file path, so a second
                            // export to the same path replaces the entry and
                            // CancelExportDataCommand reaches only the latest one.
                            DataExportTaskList[documentFormat.ExportFilePath] = cts;
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;
                case "CancelExportDataCommand":
                    {
                        try
                        {
                            ArgMap exportRequestObj = payload[BVDocument.BVExportDocumentFormatArgkey] as ArgMap;
                            BVDocument docFormat = (BVDocument)LayoutElement.CreateInstance(exportRequestObj);

                            string strExportFilePath = docFormat.ExportFilePath;
                            if (docFormat.Length <= 0 || strExportFilePath == null)
                            {
                                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INSUFFICIENT_EXPORT_INFO,
                                    "Tried to cancel the export data but don't have enough information.");
                            }

                            // A path with no stored export is ignored without an error; cancelling
                            // only sets the token, and ExportData then reports the export as
                            // cancelled when the filter returns.
                            if (DataExportTaskList.ContainsKey(docFormat.ExportFilePath ))
                            {
                                DataExportTaskList[docFormat.ExportFilePath].Cancel();
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is DataManagerException || ex.GetType().IsSubclassOf(typeof(DataManagerException)))
                            {
                                returns.AddException((DataManagerException)ex);
                            }
                            else
                            {
                                returns.AddException(new DataManagerException(ex));
                            }
                        }
                    }
                    break;

                case "BVAsyncCommandFinalize":
                    {
                        try
                        {
                            int proc = payload.GetProcessId();
                            string svc = payload.GetNewServiceName();
                            // Drops queued dataset-contents requests whose receiving process and
                            // service match; any failure is ignored and no error is returned.
                            DatasetContentsReturnList.RemoveAll(x => x.ReceivingProcessId == proc && x.ReceivingServiceName == svc);
                        }
                        catch
                        {

                        }
                        break;
                    }
                default:
                    {
                        // An unknown operation id is logged and answered with INVALID_FUNCTION in
                        // a fresh reply.
                        BenchVueLogger.Instance.LogError("[Data Manager] " + opId + " is an invalid command");
                        returns = new ArgMap();
                        returns.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.INVALID_FUNCTION, "Invalid operation."));
                    }
                    break;
            }
            // Runs after each command that reaches the end of the switch, whether it succeeded or
            // not.
            RunMemoryManagementThread();

            // Errors are logged, with their stack trace when there is one, before the reply goes
            // back; the reply is returned either way.
            if (returns.ContainsError())
            {
                BenchVueLogger.Instance.LogError("[Data Manager] Returning an error: " + returns.GetException().Message);
                if (returns.GetException().StackTrace != null)
                {
                    BenchVueLogger.Instance.LogError(returns.GetException().StackTrace);
                }
            }

            return returns;
        }
    }
}
