using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.DataManagerShared;
using System.Globalization;
using System.Threading;
using System.IO;
using Keysight.BenchVue.Common.TypeSystem;
using System.Reflection;

namespace Keysight.BenchVue.DataManagerClientInterface
{
    /// <summary>
    /// This class implements a client proxy for accessing the BenchVue data manager service.
    /// </summary>
    public static class DataManagerClientProxy
    {
        /// <summary>
        /// Timeout for each synchronous fabric call: 90000 ms = 90 s. It does not limit the busy
        /// wait before the call, nor calls handled in-process through IDataManager.
        /// </summary>
        private const int NUM_MILLISECONDS_TO_WAIT = 90000;
        
        // ----------------------------------------------------------------
        // Data Manager initialization/close 
        // ---------------------------------------------------------------- 
        
        #region Init and Close

        /// <summary>
        /// This method initializes connections with the BenchVue DataManager. It is called by a client application to establish a connection
        /// with the data manager service.  If the DataManager service is not running, this function will not start it up.
        /// </summary>
        public static void Init(IDataManager oDataManager = null)
        {
            // A non-null oDataManager makes Init also wait for the local data manager service and
            // use it as dataManagerServiceName. It also makes loopback calls run in-process
            // through its ServiceHandler.
            _DataManager = oDataManager;
            // Only allow us to init once
            if (serviceName != null)
            {
                // serviceName is set once CreateNewService answers and cleared by Close, so a
                // second Init without Close fails here.
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.MULTIPLE_CLIENTS_NOT_ALLOWED, "Only allowed to create a single instance of the data manager interface");
            }

            cm = CommunicationManager.Instance;

            var connectMap = new ArgMap();
            // Connects to the service fabric on this machine before any of the service lookups and
            // calls below.
            RemoteConnection.Establish(null, null, connectMap); // local service
            
            // Each readiness wait allows 30000 ms (30 s), separate from the 90 s per-call timeout.
            // The global service is always waited for, even when a local one will be used.
            if (!CommunicationDirectory.WaitForServiceReady("BenchVueDataManager", "service", 30000))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.TIMEOUT, "Timeout waiting for the global data manager service");
            }
            // dataManagerServiceName decides where CreateNewService and CreateDataset go and which
            // name counts as loopback. It stays the global name unless an IDataManager was
            // supplied.
            dataManagerServiceName = "BenchVueDataManager";

            if (_DataManager != null)
            {
                if (!CommunicationDirectory.WaitForServiceReady(DataManagerKeys.LocalDataManagerServiceName, "service", 30000))
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.TIMEOUT, "Timeout waiting for the Local data manager service");
                }
                dataManagerServiceName = DataManagerKeys.LocalDataManagerServiceName;
            }
            // Start a new dataset service
            var createNewServicePayload = new ArgMap();
            createNewServicePayload.AddCurrentProcessID();
            // Asks the chosen data manager for a service dedicated to this client. The returned
            // name becomes serviceName, the default target of the two-argument CallDataManager.
            var createNewServiceResponse = CallDataManager(dataManagerServiceName, "CreateNewService", createNewServicePayload);
            serviceName = createNewServiceResponse.GetNewServiceName();
            // A null name means no service was handed out. serviceName stays null, so Init may be
            // tried again.
            if (serviceName == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NO_MORE_CUSTOM_SERVICES_AVAILABLE, "Couldn't get a new service.");
            }

            // If this wait times out, serviceName is already set, so Close has to run before
            // another Init.
            if (!CommunicationDirectory.WaitForServiceReady(serviceName, "service", 30000))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.TIMEOUT, "Timeout waiting for the custom data manager service");
            }

            // set up to receive notifications
            cm.AddSubscriber("VariableUpdateNotification", VarUpdateSubscriberCallback);
            cm.AddSubscriber("DatasetUpdateNotification", DatasetUpdateSubscriberCallback);
            // This subscription drives _data_manager_is_busy, which every fabric call in this
            // class polls before sending.
            cm.AddSubscriber("DataManagerBusy", DataManagerBusyNotificationCallback);

            // The disk space update notification is sent by whoever is monitoring the disk space so we use the global communication manager
            cm.AddSubscriber("BVDiskSpaceUpdateNotification", DiskSpaceSubscriberCallback);
            // The payload is not read; the notification only signals, and the callbacks take no
            // arguments.
            cm.AddSubscriber("BVDataManagerLowProcessMemory", LowProcessMemorySpaceCallback);
        }

        /// <summary>
        /// This method closes connections with the BenchVue DataManager.
        /// </summary>
        public static void Close()
        {
            // cm doubles as the initialized flag, so Close does nothing before Init and a second
            // Close does nothing.
            if (cm != null)
            {
                var closeServicePayload = new ArgMap();
                closeServicePayload.AddNewServiceName(serviceName);
                // Failures from either call are swallowed, so cm and serviceName are always
                // cleared and Init can run again even if the service is gone.
                try
                {
                    CallDataManager("CloseService", closeServicePayload);
                    if(_DataManager != null)
                    {
                        // Only when an in-process data manager is in use is it told to shut down,
                        // and it receives the same payload naming the closed service.
                        // dataManagerServiceName is the loopback name, so this goes directly
                        // through _DataManager.ServiceHandler.
                        CallDataManager(dataManagerServiceName, "ShutDownDataManagerCommand", closeServicePayload);
                    }
                }
                catch (Exception)
                {
                }
                cm = null;
                serviceName = null;
            }
        }

        /// <summary>
        /// Reflects only the most recent DataManagerBusy notification. It starts false, so calls go
        /// through until the first busy notice.
        /// </summary>
        internal static bool DataManagerIsBusy
        { 
            get
            {
                return _data_manager_is_busy;
            } 
        }
 
        private static void DataManagerBusyNotificationCallback(string topic, ArgMap payload)
        {
            // Each notification overwrites the flag. A busy notice with no later not-busy notice
            // leaves every fabric call in this class waiting.
            _data_manager_is_busy = payload.GetDatamanagerBusyStatus();
        }

        /// <summary>
        /// serviceName is the per-client service from CreateNewService. It is null before Init and
        /// after Close, and Init uses it to refuse a second initialization.
        /// </summary>
        private static string serviceName = null;
        /// <summary>
        /// dataManagerServiceName starts as an empty string, not null, so before Init only an empty
        /// service name matches it in the loopback check.
        /// </summary>
        private static string dataManagerServiceName = "";

        #endregion


        #region Subscriber Callbacks

        /// <summary>
        /// This delegate type is used to register client callbacks for data item (variable) updates.
        /// </summary>
        /// <param name="v">A set of changed BVVarArray</param>
        public delegate void VarUpdateDelegate(BVVarArray v);

        /// <summary>
        /// This delegate type is used to register client callbacks for dataset events.
        /// </summary>
        /// <param name="d">A dataset associated with the event</param>
        /// <param name="whatHappened">The event type</param>
        public delegate void DatasetUpdateDelegate(DatasetHandle d, DatasetActionEnum whatHappened, DatasetContents oDatasetContent);

        /// <summary>
        /// This delegate type is used to register client callbacks for disk space updates.
        /// </summary>
        /// <param name="drive">The drive whose free space was reported</param>
        /// <param name="freebytes">The number of free bytes on the drive</param>
        public delegate void DiskSpaceUpdateDelegate(string drive, long freebytes);

        public delegate void LowProcessMemorySpaceDelegate();
        
        /// <summary>
        /// volatile because the notification callback writes it while polling loops on caller
        /// threads read it; without volatile a loop could keep reading a stale value.
        /// </summary>
        private static volatile bool _data_manager_is_busy = false;

        /// <summary>
        /// These are plain List instances. Adding the same delegate twice makes it run twice, and
        /// Remove drops only the first match. Adding or removing from inside a callback changes the
        /// list during the foreach and throws InvalidOperationException.
        /// </summary>
        private static List<VarUpdateDelegate> VarUpdateCallbackList = new List<VarUpdateDelegate>();
        private static List<DatasetUpdateDelegate> DatasetUpdateCallbackList = new List<DatasetUpdateDelegate>();
        private static List<DiskSpaceUpdateDelegate> DiskSpaceUpdateCallbackList = new List<DiskSpaceUpdateDelegate>();
        private static List<LowProcessMemorySpaceDelegate> LowProcessMemorySpaceCallbackList = new List<LowProcessMemorySpaceDelegate>();
        public static void AddDataUpdateCallback(VarUpdateDelegate cb)
        {
            VarUpdateCallbackList.Add(cb);
        }

        public static void RemoveDataUpdateCallback(VarUpdateDelegate cb)
        {
            VarUpdateCallbackList.Remove(cb);
        }

        public static void AddDatasetEventCallback(DatasetUpdateDelegate cb)
        {
            DatasetUpdateCallbackList.Add(cb);
        }

        public static void RemoveDatasetEventCallback(DatasetUpdateDelegate cb)
        {
            DatasetUpdateCallbackList.Remove(cb);
        }

        public static void AddDiskSpaceUpdateCallback(DiskSpaceUpdateDelegate cb)
        {
            DiskSpaceUpdateCallbackList.Add(cb);
        }

        public static void RemoveDiskSpaceUpdateCallback(DiskSpaceUpdateDelegate cb)
        {
            DiskSpaceUpdateCallbackList.Remove(cb);
        }

        public static void AddLowProcessMemorySpaceCallback(LowProcessMemorySpaceDelegate cb)
        {
            LowProcessMemorySpaceCallbackList.Add(cb);
        }

        public static void RemoveLowProcessMemorySpaceCallback(LowProcessMemorySpaceDelegate cb)
        {
            LowProcessMemorySpaceCallbackList.Remove(cb);
        }

        #endregion
        // ----------------------------------------------------------------
        // Utility functions 
        // ---------------------------------------------------------------- 

        #region Utility Functions

        public static bool IsLocalDataManagerEnabled
        {
            get
            {
                var isLocalEnabled = true;
                // The file is checked on every read. Its presence in the entry assembly's folder
                // turns the local data manager off; only existence matters, not content.
                // GetEntryAssembly returns null without a managed entry point, so this needs a
                // managed host.
                var enableRemoteTextFilepath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "EnableRemoteDM.txt");
                if (File.Exists(enableRemoteTextFilepath))
                {
                    isLocalEnabled = false;
                }

                return isLocalEnabled;
            }
        }

        private static void VarUpdateSubscriberCallback(string topic, ArgMap payload)
        {
            var variable_update = payload.GetVarArray();
            // Callbacks run in registration order. An exception from one skips the rest and
            // propagates out of this subscriber callback.
            foreach (var cb in VarUpdateCallbackList)
            {
                cb(variable_update);
            }
        }

        private static void DatasetUpdateSubscriberCallback(string topic, ArgMap payload)
        {
            // All three values are read before any callback runs, so every callback gets the same
            // handle, event and contents.
            var d = payload.GetDatasetHandle();
            var evt = payload.GetDatasetEvent();
            var oDatasetContents = payload.GetDatasetContents();
            foreach (var cb in DatasetUpdateCallbackList)
            {
                cb(d, evt, oDatasetContents);
            }
        }

        private static void DiskSpaceSubscriberCallback(string topic, ArgMap payload)
        {
            var drive = payload.GetDriveName();
            var diskFreeSpace = payload.GetDriveFreeBytes();
           
            foreach (var cb in DiskSpaceUpdateCallbackList)
            {
                cb(drive, diskFreeSpace);
            }
        }

        private static void LowProcessMemorySpaceCallback(string topic, ArgMap payload)
        {
            foreach (var cb in LowProcessMemorySpaceCallbackList)
            {
                cb();
            }
        }

        /// <summary>
        /// Init sets cm and Close clears it. CallDataManager and CallDataManagerAsync return
        /// without sending while cm is null, but Export and CancelExport use it directly.
        /// </summary>
        private static ICommunicationManager cm = null;
        private static IDataManager _DataManager;
        #endregion

        
        #region Helper functions
        /// <summary>
        /// helper function - makes the call to data manager, returns the response from the data manager. will throw an exception from communications fabric
        /// under certain specific circumstances. 
        /// </summary>
        /// <param name="cm"></param>
        /// <param name="service"></param>
        /// <param name="command"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        /// 
        internal static ArgMap CallDataManager(ICommunicationManager cm, string service, string command, ArgMap p)
        {
            // Before Init, or after Close has cleared cm and serviceName, this returns an empty
            // ArgMap instead of throwing. Callers then receive an empty response rather than a
            // connection error.
            if (service == null)
                return new ArgMap();
            if (cm == null)
                return new ArgMap();

            // This blocks the calling thread in 100 ms steps for as long as the last
            // DataManagerBusy notification said busy, with no upper bound. The flag changes only
            // when another DataManagerBusy notification arrives. The 90 second call timeout starts
            // only after this loop ends.
            while (DataManagerIsBusy)
            { Thread.Sleep(100); }

            try
            {
                // Waits up to 90000 ms for the reply. Any failure is rethrown with a bare throw,
                // which keeps the original stack trace.
                return cm.CallWait(cm.ServiceNode, service, command, p, NUM_MILLISECONDS_TO_WAIT);
            }
            catch (Exception)
            {
                // If we timeout a request it is likely to leave the
                // "response waiter" in limbo causing additional problems later when we
                // subsequently send requests because they appear as though they have not been responded to 
                // when in fact they most likely have.. if this timeout occurs leave the service in a bad 
                // state and let the user know they need to save their work and restart the application.
                //
                throw ;
            }
        }
        internal static ArgMap CallDataManager(string service, string command, ArgMap p)
        {
            // A call counts as loopback when it is addressed to the data manager chosen in Init or
            // to this client's own service. When Init was given an IDataManager, loopback calls go
            // straight to its ServiceHandler. That path skips the busy wait and the 90 second
            // timeout in the fabric overload. Every other name, slave data managers included,
            // always goes over the communication manager. string.Compare treats two nulls as
            // equal, so a null service matches while serviceName is still null.
            ArgMap response = null;
            //number 1. If the call to data manager is a loopback function then, don't go through the data manager object.
            if (string.Compare(service, dataManagerServiceName) == 0 || string.Compare(service, serviceName) == 0)
            {
                if (_DataManager != null)
                {
                    response = _DataManager.ServiceHandler(command, p);
                }
                else
                {
                    response = CallDataManager(cm, service, command, p);
                }
            }
            else
            {
                response = CallDataManager(cm, service, command, p);
            }
            return response;
        }

        private static ArgMap CallDataManager(string command, ArgMap p)
        {
            return CallDataManager(serviceName, command, p);
        }

        internal static void CallDataManagerAsync(ICommunicationManager cm, string service, string command, ArgMap p, CallSuccessCallback cbSucess = null, CallErrorCallback cbError = null)
        {
            // Before Init or after Close the call is dropped and neither callback fires.
            if (service == null)
                return;
            if (cm == null)
                return;

            // The busy wait runs on the caller's thread, so even this asynchronous path can block
            // before the call is handed off.
            while (DataManagerIsBusy)
            { Thread.Sleep(100); }

            try
            {
                cm.Call(cm.ServiceNode, service, command, p, cbSucess, cbError);
            }
            catch (Exception)
            {
                // If we timeout a request it is likely to leave the
                // "response waiter" in limbo causing additional problems later when we
                // subsequently send requests because they appear as though they have not been responded to 
                // when in fact they most likely have.. if this timeout occurs leave the service in a bad 
                // state and let the user know they need to save their work and restart the application.
                //
                throw ;
            }
        }

        /// <summary>
        /// Routing follows the same loopback rule as the synchronous CallDataManager. With an
        /// in-process IDataManager, each loopback command runs on a new thread of its own.
        /// Otherwise the call and both callbacks are handed to the communication manager.
        /// </summary>
        internal static void CallDataManagerAsync(string service, string command, ArgMap p, CallSuccessCallback cbSucess = null, CallErrorCallback cbError = null)
        {
            //number 1. If the call to data manager is a loopback function then, don't go through the data manager object.
            if (string.Compare(service, dataManagerServiceName) == 0 || string.Compare(service, serviceName) == 0)
            {
                if (_DataManager != null)
                {
                    //number 2. Create a thread to the service, maintaining asynchronous nature of the call.
                    //number 3. Create a lamda function which calls the service handler in the datamanager and calls the appropriate callbacks.
                    var thread = new Thread(new ParameterizedThreadStart((o) =>
                    {
                        // Every outcome ends in a callback. An error response goes to cbError with
                        // the exception message, a clean response goes to cbSucess, and an
                        // exception from ServiceHandler itself goes to cbError. Exceptions thrown
                        // by the callbacks are swallowed so they cannot end the thread.
                        try
                        {
                            ArgMap response = _DataManager.ServiceHandler(command, p);
                            if (response.ContainsError())
                            {
                                if (cbError != null)
                                {
                                    try
                                    {
                                        var e = response.GetException();
                                        // If an error response yields a null exception, neither
                                        // callback runs and the caller hears nothing for that
                                        // request.
                                        if (e != null)
                                        {
                                            cbError(e.Message);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    if (cbSucess != null)
                                        cbSucess(response);
                                }
                                catch
                                {
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                if (cbError != null)
                                    cbError(ex.Message);
                            }
                            catch
                            {
                            }
                        }
                    }));
                    // The thread keeps its default settings, so it is a foreground thread and
                    // keeps the process alive until ServiceHandler and the callbacks return.
                    // Nothing joins it, and this method returns as soon as it starts.
                    thread.Start();
                }
                else
                {
                    CallDataManagerAsync(cm, service, command, p, cbSucess, cbError);
                }
            }
            else
            {
                CallDataManagerAsync(cm, service, command, p, cbSucess, cbError);
            }
        }
        #endregion

        #region Dataset functions
        
        /// <summary>
        /// Given a dataset name, returns true if the dataset exists, false otherwise.
        /// </summary>
        /// <param name="name">The name of the dataset</param>
        /// <returns></returns>
        public static bool DatasetAlreadyExists(string path, string name)
        {
            var theRequest = new ArgMap();
            theRequest.AddName(name);
            theRequest.AddPath(path);
            theRequest.AddCurrentProcessID();

            // The global service is addressed here by its literal name. That name takes the
            // in-process path only if it equals dataManagerServiceName or serviceName while an
            // IDataManager is set; otherwise it goes over the communication manager.
            var theResponse = CallDataManager("BenchVueDataManager", "CheckDatasetExistence", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }

            var bDatasetExist = theResponse.GetDatasetExistence();
            // Slaves are asked only when the global service does not know the dataset. They are
            // asked in the order the list returns, and the first one that reports the dataset ends
            // the search. An error response or an exception from a slave counts as not found for
            // that slave. A failure to fetch the slave list itself escapes to the caller.
            if(!bDatasetExist)
            {
                // search in other think client dataset managers
                var SlaveDataManagerList = GetAllSlaveDatasetManagerServiceName();
                if (SlaveDataManagerList != null && SlaveDataManagerList.Count > 0)
                {
                    foreach(var oSlaveDataManagerServiceName in SlaveDataManagerList)
                    {
                        try
                        {
                            // The same request, with name, path and process ID, is sent unchanged
                            // to every slave.
                            theResponse = CallDataManager(oSlaveDataManagerServiceName, "CheckDatasetExistence", theRequest);
                            if (theResponse.ContainsError())
                            {
                                continue;
                            }

                            bDatasetExist = theResponse.GetDatasetExistence();
                            if (bDatasetExist)
                            {
                                break;
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
            }
            return bDatasetExist;
        }

        /// <summary>
        /// Asks the global service for the registered slave data managers. Each returned name is
        /// used directly as a service name, and callers here treat null and empty alike.
        /// </summary>
        public static List<string> GetAllSlaveDatasetManagerServiceName()
        {
            var theRequest = new ArgMap();
            var theResponse = CallDataManager("BenchVueDataManager", "GetRegisterSlaveDataManagerCommand", theRequest);
            if (theResponse.ContainsError())
            {
                var e = theResponse.GetException();
                throw e;
            }
            return theResponse.GetNameList();
        }

        /// <summary>
        /// Create a dataset with the specified name
        /// These datasets are bound to this client and will be automatically closed if the client exits
        /// <br /> 
        /// <b>Name of workflow command:</b> DataManagerCreateDataset
        /// </summary>
        /// <param name="name">The name for the dataset</param>
        /// <returns></returns>
        public static DatasetHandle CreateDataset(string path, string name)
        {
            var theRequest = new ArgMap();
            theRequest.AddName(name);
            theRequest.AddPath(path);
            theRequest.AddCurrentProcessID();

            // The dataset is created on the data manager chosen in Init, never on a slave. Later
            // calls on the returned handle route through its GetHostingDataManagerService.
            var theResponse = CallDataManager(dataManagerServiceName, "CreateDataset", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDatasetHandle();
        }

        /// <summary>
        /// This call allows the caller to obtain information about all local BenchVue datasets.
        /// </summary>
        /// <returns>Returns an array of DatasetInfoStruct.</returns>
        public static DatasetInfoStruct[] GetAllLocalDatasetInfo()
        {
            // Only this client's own service is asked, with no payload, so datasets held elsewhere
            // are not included.
            var theResponse = CallDataManager("GetDatasetInfo", null);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDatasetInfo();
        }


        public static DatasetInfoStruct[] GetDatasetInfo()
        {
            // Merges the datasets of the global service and every slave. The global entries come
            // first, then the slaves in list order, and duplicates are not removed. Slaves that
            // fail or answer with an error are left out silently, so the result can be partial.
            var theResponse = CallDataManager("BenchVueDataManager", "GetDatasetInfo", null);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }

            var masterList = new List<DatasetInfoStruct>();
            var localGlobalList = theResponse.GetDatasetInfo();
            if( localGlobalList != null && localGlobalList.Count() > 0 )
            {
                masterList.AddRange(localGlobalList);
            }
           
            // Get master dataset manager list
            var SlaveDataManagerList = GetAllSlaveDatasetManagerServiceName();
            if (SlaveDataManagerList != null && SlaveDataManagerList.Count > 0)
            {
                foreach (var oSlaveDataManagerServiceName in SlaveDataManagerList)
                {
                    try
                    {
                        theResponse = CallDataManager(oSlaveDataManagerServiceName, "GetDatasetInfo", theResponse);
                        if (theResponse.ContainsError())
                        {
                            continue;
                        }

                        var oSlaveDataManagerDatasetList = theResponse.GetDatasetInfo();
                        if( oSlaveDataManagerDatasetList != null && oSlaveDataManagerDatasetList.Count() > 0)
                        {
                            masterList.AddRange(oSlaveDataManagerDatasetList);
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            return masterList.ToArray();
        }

        public static DatasetHandle GetInMemoryDataset(string dataSetPath, string dataSetName)
        {
            DatasetHandle datasetHandle = null;
            string fullPath = null;
            try
            {
                // Trim drops stray spaces before combining; for example " data " and "run1 " give
                // the full path of data\run1 under the current directory. Null arguments or
                // illegal path characters throw inside the try and yield null.
                fullPath = Path.GetFullPath(Path.Combine(dataSetPath.Trim(), dataSetName.Trim()));
            }
            catch
            {
                return datasetHandle;
            }
           
            // GetDatasetInfo covers the global service and all slaves, so a dataset hosted on any
            // of them can be found.
            var response = GetDatasetInfo();
            foreach (var item in response)
            {
                // Matches full paths, ignoring case, against each handle's Name, and the first hit
                // wins. GetFullPath on the handle name is outside the try, so its exceptions reach
                // the caller.
                if (string.Equals(Path.GetFullPath(item.handle.Name), fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    datasetHandle = item.handle;
                    break;
                }
            }
            return datasetHandle;        
        }  
        /// <summary>
        /// This function allows the caller to delete a dataset.
        /// </summary>
        /// <param name="dataset">A handle to the dataset to delete.</param>
        public static void DeleteDataset(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            // Dataset, data and variable operations go to the service hosting that handle, not to
            // this client's own service. A handle obtained from a slave is therefore served by
            // that slave.
            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "DeleteDataset", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            Trace.WriteLine("Jordan: Dataset deleted :" +  dataset.Name);
        }

        /// <summary>
        /// Saves the dataset to the location specified by the dataset handle. The caller will be blocked until this call returns
        /// To save a dataset in the background, use SaveDatasetAsync
        /// 
        /// If the datset was opened from a file, its path and name will be specified in the dataset handle that was returned when you
        /// opened it
        ///
        /// If the dataset corresponds to a place in memory instead that is not stored on disk, the path and name will be specified.
        /// </summary>
        /// <param name="dataset">A handle for the in memory dataset</param>
        public static void SaveDataset(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "SaveDataset", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// Saves the dataset to location specified.  The caller will be blocked until this call returns
        /// to save a dataset in the background, use the Async version of the this command, SaveDatasetAsync
        /// After a call to this function,future SaveDataset calls will result in the dataset being stored at this location
        /// </summary>
        /// <param name="dataset">A handle for the in memory dataset</param>
        /// <param name="path">location where the dataset should be saved to</param>
        /// <param name="name">name of the dataset when it is saved</param>
        public static void SaveDataset(DatasetHandle dataset, string path, string name)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddPath(path);
            theRequest.AddName(name);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "SaveDataset", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// Appends the newly acquired data to the already saved dataset. This call will block the caller until completion.
        /// To append in the background, use AppendToSavedDatasetAsync
        /// The dataset must have already been saved prior to calling this command
        /// </summary>
        /// <param name="dataset">A handle for the in memory dataset</param>
        public static void AppendToSavedDataset(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            // The command sent is AppendToHDF5File, and it expects a dataset that has been saved
            // before.
            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "AppendToHDF5File", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }


        /// <summary>
        /// Functions Async do not block
        /// Appends the newly acquired data to the already saved dataset.  
        /// The callbacks are invoked when the operation completes.
        /// </summary>
        /// <param name="dataset">A handle for the dataset being appended to</param>
        public static void AppendToSavedDatasetAsync(DatasetHandle dataset, CallSuccessCallback cbSucess, CallErrorCallback cbError)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            // This overload is the asynchronous one. After any busy wait it returns without
            // waiting for a reply and reports through cbSucess or cbError.
            CallDataManagerAsync(dataset.GetHostingDataManagerService, "AppendToHDF5File", theRequest, cbSucess, cbError);
        }

        /// <summary>
        /// Functions Async do not block
        /// Saves the dataset to the location specified by the dataset handle.  
        /// If the datset was opened from a file, its path and name will be specified in the dataset handle that was returned when you
        /// opened it
        ///
        /// If the dataset corresponds to a place in memory instead that is not stored on disk, the path and name will need to be specified beforehand.
        /// </summary>
        /// <param name="dataset">A handle for the in memory dataset</param>
        public static void SaveDatasetAsync(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            // This still blocks until the service replies to the SaveDatasetAsync command, and
            // only an error in that reply is raised here.
            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "SaveDatasetAsync", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// Functions Async do not block
        /// Appends the newly acquired data to the already saved dataset. The call will return reover the dataset data was been writted into the dataset file.
        /// The dataset must have already been saved prior to calling this command
        /// </summary>
        /// <param name="dataset">A handle for the in memory dataset</param>
        public static void AppendToSavedDatasetAsync(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            // Blocks for the service's reply to AppendToHDF5FileAsync like any synchronous call.
            // The dataset must already have been saved.
            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "AppendToHDF5FileAsync", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// Restores the data for the specified dataset. All the data generated for the dataset is no longer valid.
        /// </summary>
        /// <param name="dataset">Handle to dataset to restore</param>
        public static void RestoreDataset(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "RestoreDataset", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This continues the dataset restore, continuing until the dataset is fully restored or the call AbortDatasetRestore is called
        /// </summary>
        /// <param name="dataset"></param>
        public static void RestoreDatasetAsync(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            // Blocks until the service answers the RestoreDatasetAsync command;
            // GetDatasetFileOperationPercentComplete then tracks the restore.
            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "RestoreDatasetAsync", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            
        }

        /// <summary>
        /// Stops the dataset from restoring all data of the dataset
        /// </summary>
        /// <param name="dataset"></param>
        public static void AbortDatasetRestore(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "AbortRestore", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This function is called by the BenchVue UI to check if a datasets progress. 
        /// </summary>
        /// <param name="dataset">The dataset to check on</param>
        /// <returns>The percent of the restore or save that has completed</returns>
        public static int GetDatasetFileOperationPercentComplete(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "GetDatasetFileProgress", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            // Progress is a percent value; RectifyData waits for it to reach exactly 100.
            return theResponse.GetPercentComplete();
        }

        /// <summary>
        /// This function is called by the BenchVue UI to get the last file operation error of a dataset.
        /// </summary>
        /// <param name="dataset"></param>
        /// <returns>A string that represents the last error message</returns>
        public static string GetLastDatasetFileOperationErrorMessage(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "GetDatasetLastFileError", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetMessageText();
        }


        /// <summary>
        /// Add a metadata object to the dataset. If an object of this type already exists, it is replaced by the new arguments.
        /// <br />             
        /// </summary>
        /// <param name="ds">Handle to the dataset</param>
        /// <param name="data">The data to add to the dataset</param>
        public static void AddMetadata(DatasetHandle ds, Metadata data)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(ds);
            theRequest.AddCurrentProcessID();

            // A single Metadata item is wrapped in a new bundle because the request carries
            // bundles; the next overload sends the caller's bundle as it is.
            var bundle = new BVDataBundle();
            bundle.Add(data);
            theRequest.AddDataBundle(bundle);
            
            var theResponse = CallDataManager(ds.GetHostingDataManagerService, "AddMetadataToDataset", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// Add Met data to the dataset
        /// <br />             
        /// </summary>
        /// <param name="ds">Handle to the dataset that you want to add met data</param>
        /// <param name="bundle">bundle which holds the met data</param>
        public static void AddMetadata(DatasetHandle ds, BVDataBundle bundle)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(ds);
            theRequest.AddCurrentProcessID();
            theRequest.AddDataBundle(bundle);

            var theResponse = CallDataManager(ds.GetHostingDataManagerService, "AddMetadataToDataset", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// Append the metadata item to the contents of the dataset, retains metadata objects of the same type already added
        /// An exception will be thrown if the item is from a type that cannot be contained multiple times (like session)
        /// <br />             
        /// </summary>
        /// <param name="ds">Handle to the dataset that you want to append met data</param>
        /// <param name="data">The data to append to the dataset</param>
        public static void AppendMetadata(DatasetHandle ds, Metadata data)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(ds);
            theRequest.AddCurrentProcessID();

            var bundle = new BVDataBundle();
            bundle.Add(data);
            theRequest.AddDataBundle(bundle);

            // AppendMetadataToDataset keeps existing items of the same type, whereas
            // AddMetadataToDataset replaces them.
            var theResponse = CallDataManager(ds.GetHostingDataManagerService, "AppendMetadataToDataset", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }


        /// <summary>
        /// This call allows the caller to get ALL metadata for a dataset.
        /// </summary>
        /// <param name="ds">Handle to the dataset that you want to get met data from</param>
        /// <returns>A bundle holding all the metadata</returns>
        public static BVDataBundle GetMetadata(DatasetHandle ds)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(ds);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(ds.GetHostingDataManagerService, "GetMetadataFromDataset", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDataBundle();
        }


        /// <summary>
        /// Get the Metadata for the dataset with the specified key, and cast it to a specific known type.
        /// </summary>
        /// <typeparam name="T">The metadata type to retrieve from the dataset</typeparam>
        /// <param name="ds">Handle to the dataset to retrieve it from</param>
        /// <param name="custom_key">Optional custom key to use to retrieve the data</param>
        /// <returns>The metadata that was associated with the key or (T)null</returns>
        public static T GetMetadata<T>(DatasetHandle ds, string custom_key = null) where T : Metadata
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(ds);
            theRequest.AddCurrentProcessID();
            // The name sent is the bundle key for T, and custom_key, when given, goes as the data
            // name.
            theRequest.AddName(BVBundleItem.BundleKeyForClass(typeof(T)));
            if (custom_key != null)
                theRequest.AddDataName(custom_key);

            var theResponse = CallDataManager(ds.GetHostingDataManagerService, "GetMetadataFromDataset", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            var b = theResponse.GetDataBundle();
            T val = null;
            if (custom_key != null)
            {
                // The value found under the custom key is cast through object. A null value gives
                // null, and a value of another type throws InvalidCastException. Without a key,
                // the bundle's typed Get<T> supplies the value.
                val = (T)(object)b.GetValue(custom_key);
            }
            else
            {
                val = b.Get<T>();
            }
            return val;
        }

        /// <summary>
        /// This function is called to retrieve a large amount of metadata bytes. This is done asynchronously both so that we break up the total amount
        /// of data being transferred into smaller pieces, but also to avoid tying up the smaller Dataset thread that services data requests.
        /// </summary>
        /// <param name="ds">Handle to the dataset that holds the metadata to retrieve</param>
        /// <returns>A transaction to monitor until it is completed</returns>
        public static LargeDataBufferGet GetLargeMetadata(DatasetHandle ds)
        {
            // The dataset overloads pass a null DataHandle to the constructor and name the dataset
            // in StartGet. The transfer is already running when the object is returned.
            var tr = new LargeDataBufferGet(null, false);
            tr.StartGet(ds, null, null);
            return tr;
        }

        public static LargeDataBufferGet GetLargeMetadata<T>(DatasetHandle ds, string custom_key = null) where T : Metadata
        {
            var tr = new LargeDataBufferGet(null, false);
            tr.StartGet(ds, typeof(T), custom_key);
            return tr;
        }


        /// <summary>
        /// Get a dump of all the data associated with a dataset.
        /// </summary>
        /// <param name="ds">The dataset whose contents are to be returned</param>
        /// <param name="max_items_to_return">To limit the return size, you can sepcify a maximum number of variables to return information for</param>
        /// <returns>A dump of data about everything in the dataset</returns>
        public static DatasetContents GetDatasetContents(DatasetHandle ds, int max_items_to_return = Int32.MaxValue)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(ds);
            theRequest.AddCurrentProcessID();
            // The default Int32.MaxValue puts no practical limit on how many variables are
            // described.
            theRequest.AddMaxItems(max_items_to_return);

            var theResponse = CallDataManager(ds.GetHostingDataManagerService, "GetDatasetContents", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDatasetContents();
        }

        public static DatasetContents GetDatasetContents(string path, string name, int max_items_to_return = Int32.MaxValue)
        {
            var theRequest = new ArgMap();
            theRequest.AddPath(path);
            theRequest.AddName(name);
            theRequest.AddCurrentProcessID();
            theRequest.AddMaxItems(max_items_to_return);

            // This overload has no handle to route by, so it goes to this client's own service.
            var theResponse = CallDataManager("GetDatasetContents", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDatasetContents();
        }

        /// <summary>
        /// This function is called to get a dump of information about a dataset. Because this operation can take a long time for larger
        /// datasets, it is implemented as a background operation that you can call IsDone() on until it is done.
        /// </summary>
        /// <param name="max_items_to_return">To limit the return size, you can sepcify a maximum number of variables to return information for</param>
        /// <returns>A transaction to monitor until it is completed</returns>
        public static DatasetContentsGet GetDatasetContentsAsync(string path, string name, int max_items_to_return = Int32.MaxValue)
        {
            var theRequest = new ArgMap();
            theRequest.AddPath(path);
            theRequest.AddName(name);
            theRequest.AddMaxItems(max_items_to_return);
            // The request goes to the returned DatasetContentsGet, which the caller polls with
            // IsDone().
            return new DatasetContentsGet(theRequest);
        }


        /// <summary>
        /// Add a BenchVueUIData containing the screen dump to the metadata for the dataset. If an object of this type already exists, it is replaced by the new arguments.
        /// <br />             
        /// </summary>
        /// <param name="ds">The dataset to add the like metadata to</param>
        /// <param name="screen_dump">The contents of the screendump file</param>
        /// <param name="screen_dump_type">The ScreenDumpEnum the type of the file.</param>
        public static void SetDatasetPreview(DatasetHandle ds, byte[] screen_dump, ScreenDumpType screen_dump_type)
        {
            // Replaces any existing ImagePreview on the dataset, since AddMetadata replaces items
            // of the same type.
            AddMetadata(ds, ImagePreview.CreateInstance(screen_dump, screen_dump_type));
        }

        /// <summary>
        /// Add a BenchVueUIData containing the result of the expression to the metadata for the dataset. If an object of this type already exists, it is replaced by the new arguments.
        /// <br />             
        /// </summary>
        /// <param name="ds">The dataset to add the like metadata to</param>
        /// <param name="exp">The expression whose outcome should be added as the preview</param>
        public static void SetDatasetPreview(DatasetHandle ds, string exp)
        {
            // The expression is calculated with data_only false, and the result replaces any
            // existing DataPreview on the dataset.
            AddMetadata(ds, DataPreview.CreateInstance(CalculateExpression(ds, exp, false), null));
        }

        /// <summary>
        /// Creates an empty namespace within the Dataset document
        /// </summary>
        /// <param name="ds"> handle to the dataset whose namespace you want to add to</param>
        /// <param name="name">name of the namespace to add</param>
        /// <returns>The handle to the new Dataset namespace</returns>
        public static DatasetHandle CreateDatasetNamespace(DatasetHandle ds, string name)
        {
            var theRequest = new ArgMap();
            theRequest.AddName(name);
            theRequest.AddDatasetHandle(ds);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(ds.GetHostingDataManagerService, "CreateDatasetNamespace", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDatasetHandle();
        }

        /// <summary>
        /// Deletes a namespace that exists within a Dataset
        /// </summary>
        /// <param name="ds">handle to the dataset that holds the namespace to delete</param>
        /// <param name="name">the name of the namespace to delete</param>
        public static void DeleteDatasetNamespace(DatasetHandle ds, string name)
        {
            var theRequest = new ArgMap();
            theRequest.AddName(name);
            theRequest.AddDatasetHandle(ds);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(ds.GetHostingDataManagerService, "DeleteDatasetNamespace", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// Provides a handle to a namespace at the dataset level
        /// </summary>
        /// <param name="ds">Handle to the dataset that has the desired namespace</param>
        /// <param name="name">Name of the namespace you wish to get</param>
        /// <returns>A handle to the namespace</returns>
        public static DatasetHandle GetDatasetNamespaceHandle(DatasetHandle ds, string name)
        {
            var theRequest = new ArgMap();
            theRequest.AddName(name);
            theRequest.AddDatasetHandle(ds);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(ds.GetHostingDataManagerService, "GetDatasetNamespaceHandle", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDatasetHandle();
        }

        /// <summary>
        /// Gets a list of the namespaces at the dataset level
        /// </summary>
        /// <param name="ds">Handle to the dataset that is holding the namespaces</param>
        /// <returns></returns>
        public static List<string> GetDatasetNamespaceList(DatasetHandle ds)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(ds);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(ds.GetHostingDataManagerService, "GetDatasetNamespaceList", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetNameList();
        }

        /// <summary>
        /// This function initializes the transfer of the data of a dataset from one dataset into the dataset of another.
        /// </summary>
        /// <param name="dsSource">From dataset.</param>
        /// <param name="dsDestination">To dataset</param>
        /// <param name="name">The namespace in the to dataset that will contain the copy</param>
        /// <returns>An asynchrnous transaction sequence to monitor until completion</returns>
        public static DatasetCopyToNamespaceOperation CopyDatasetToNamespace(DatasetHandle dsSource, DatasetHandle dsDestination, string name)
        {
            var tr = new DatasetCopyToNamespaceOperation(dsSource, dsDestination, name);
            // The copy is started before returning; the returned operation tracks it to
            // completion.
            tr.StartCopy();
            return tr;
        }

        /// <summary>
        /// This function is called so that you can issue several updates atomically. Otherwise the UI will parse through several times as
        /// the data is updated.  Pass in the list of objects that you plan to update
        /// </summary>
        /// <param name="data_objects_to_update">The list of changed objects, including Data, Variables, and Datasets</param>
        public static void BeginUpdate(DataHandle[] data_objects_to_update)
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandleArray(data_objects_to_update);
            theRequest.AddCurrentProcessID();

            // Routing uses only the first handle, so all handles must belong to the same hosting
            // service. An empty array throws IndexOutOfRangeException before anything is sent.
            var theResponse = CallDataManager(data_objects_to_update[0].GetHostingDataManagerService, "BeginUpdate", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This function is called after the BeginUpdate command to notify BenchVue that the update is over and it should re-parse the changed items.
        /// </summary>
        /// <param name="data_objects_to_update"></param>
        public static void EndUpdate(DataHandle[] data_objects_to_update)
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandleArray(data_objects_to_update);
            theRequest.AddCurrentProcessID();

            // List the same handles as the matching BeginUpdate; routing again uses the first one.
            var theResponse = CallDataManager(data_objects_to_update[0].GetHostingDataManagerService, "EndUpdate", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }
        #endregion


        // ----------------------------------------------------------------
        // Data manager client interface
        // ----------------------------------------------------------------
        #region Data Functions


        /// <summary>
        /// This function allows the caller to get the names for all the data items (which could be a metadata item or an independent or dependent data array) 
        /// that are not associated with a variable.
        /// </summary>
        /// <param name="dataset">The dataset whose data names are to be returned.</param>
        /// <returns>A list of the names of the data items.</returns>
        public static List<string> GetDataList(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "ListData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetNameList();
        }

        /// <summary>
        /// This function allows the caller to get the handles for all the data items in a dataset.  This includes any floating data items (not associated with a variable) as well
        /// as the data items associated with a variable.  You can use a handle to a data item in any function where you pass it a dataset.
        /// </summary>
        /// <param name="dataset">The dataset whose data handles are to be returned.</param>
        /// <returns>A list of the handles of all the data items.</returns>
        public static DataHandle[] GetAllDataHandle(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "ListDataHandle", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDataHandleArray();
        }

        /// <summary>
        /// This function allows the caller to create a data item (not associated with a variable) and return a handle to it.
        /// </summary>
        /// <param name="dataset">The dataset that will own this piece of data.</param>
        /// <param name="name">The name of the data item.  It can be different from the variable name. </param>
        /// <param name="data_size_is_constant">If this is set to true then the dataset manager will optimize how it writes this dataset to disk.
        /// The <paramref name="data_size_is_constant"/> parameter indicates whether each data item will always contain the same amount of data.
        /// So, if this variable is always a 2x variable or a 1D data array this is true. If
        /// it may at some point (and is in support of) having a different sized array, then set this to be false.  The savings of setting to true is to
        /// throw out unused space when appending since there are multiple writes that are done with fixed locations that are relative.</param>
        /// <returns>A handle to the newly created data item.</returns>
        public static DataHandle CreateData(DatasetHandle dataset, string name, bool data_size_is_constant = false)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddDataName(name);
            theRequest.AddCurrentProcessID();
            // Pass true only when every write to this item has the same element count; the service
            // then uses fixed-size allocation.
            theRequest.AddDataConstantSizeFlag(data_size_is_constant);

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "CreateEmptyData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDataHandle();
        }

        /// <summary>
        /// Create multiple pieces of data, described by a list of requests, all at the same time. 
        /// </summary>
        /// <param name="dataset">The dataset that will own this data</param>
        /// <param name="requests">The list of requests for new pieces of data</param>
        /// <param name="data_size_is_constant">If the data has a fixed disk size and should be allocated all at once as opposed to dynamically</param>
        /// <returns>An array of handles to the new pieces of data</returns>
        public static DataHandle[] CreateDatas(DatasetHandle dataset, List<DataCreationRequest> requests, bool data_size_is_constant = false)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddDataCreationRequestArray(requests);
            theRequest.AddCurrentProcessID();
            theRequest.AddDataConstantSizeFlag(data_size_is_constant);

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "CreateListOfData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDataHandleArray();
        }

        /// <summary>
        /// Create a data item from a named list within a metadata item.  This is useful to create Black Box data that doesn't fit into the Complex Data Set Model
        /// </summary>
        /// <param name="dataset"> Handle to the dataset that will own this piece of data</param>
        /// <param name="name"> Name for the new piece of data</param>
        /// <param name="data">Data to save with this piece of data</param>
        /// <param name="data_size_is_constant">If the data has a fixed disk size and should be allocated all at once as opposed to dynamically</param>
        /// <returns>A handle to the newly added data</returns>
        public static DataHandle CreateData(DatasetHandle dataset, string name, BVDataBundle data, bool data_size_is_constant = false)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddDataName(name);
            theRequest.AddDataBundle(data);
            theRequest.AddCurrentProcessID();
            theRequest.AddDataConstantSizeFlag(data_size_is_constant);

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "CreateData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDataHandle();
        }

        /// <summary>
        /// This function allows the caller to get the handle of a data item given both the dataset that it belongs to and the name.
        /// </summary>
        /// <param name="dataset">The dataset that that owns the data item to find.</param>
        /// <param name="name">The name of the data item to look for.</param>
        /// <returns>The handle if the data item was found.  Otherwise returns null.</returns>
        public static DataHandle GetDataByName(DatasetHandle dataset, string name)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddDataName(name);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "GetDataHandleByName", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }

            DataHandle foundData = null;
            try
            {
                // A DataManagerException while reading the handle is how a missing item shows up,
                // and it becomes null. Other exception types still propagate.
                foundData = theResponse.GetDataHandle();
            }
            catch (DataManagerException)
            {
                foundData = null;
            }
            return foundData;
        }

        /// <summary>
        /// The data manager handles removing large datasets from memory and saving them to disk and reloading when needed for performance. If you have data
        /// in memory that needs to stay in memory (because, for example, of using it as part of an expression), you can call this function to declare that
        /// datas data should not be removed from memory and stored on disk when the dataset is saved.
        /// </summary>
        /// <param name="data">The data to set the option for</param>
        /// <param name="allow">To allow the spooling or not</param>
        public static void AllowDataToBeSpooledToDiskAfterDatasetSave(DataHandle data, bool allow)
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandle(data);
            theRequest.AddAllowDataToSpoolAfterSave(allow);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(data.GetHostingDataManagerService, "AllowSpoolToDiskAfterDatalog", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This command tells the Data Manager to disallow multiple data objects in memory at once to allow memory consumption to remain low on log operations.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="allow"></param>
        public static void UseSingleMemoryBuffer(DataHandle data, bool allow)
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandle(data);
            theRequest.AddUseSingleMemoryBufferOption(allow);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(data.GetHostingDataManagerService, "UseSingleMemoryBuffer", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This function allows the caller to send a block of data to the data manager. It is designed to be used when this block is larger than 500K so replaces SendData.
        /// It is used to send a large variable or independent/dependent data to the manager.
        /// <br />             
        /// </summary>
        /// <param name="d">Handle to the dependent data</param>
        /// <param name="append">Whether to append to the existing data, or to clear it and set it with this new data.</param>
        /// 
        public static LargeDataBufferSend SendLargeDataArray(DataHandle d, bool append, BVDataBundle data)
        {
            var tr = new LargeDataBufferSend(d, data);
            // Sending starts before the transaction is returned, and the caller watches that
            // object for completion.
            tr.StartSend(append);
            return tr;
        }

        /// <summary>
        /// This function allows the caller to delete a data item.
        /// </summary>
        /// <param name="d">The handle to the data item.</param>
        public static void DeleteData(DataHandle d)
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandle(d);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(d.GetHostingDataManagerService, "DeleteData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This function allows the caller to append data to the metadata field of a piece of data. If metadata with that type already exists, it is appended.
        /// The data is not saved to the associated file.
        /// </summary>
        /// <param name="d">Handle to the data</param>
        /// <param name="data">The data to append</param>
        public static void AppendData(DataHandle d, BVDataBundle data)
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandle(d);
            theRequest.AddDataBundle(data);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(d.GetHostingDataManagerService, "AppendData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        public static void AppendDataMultipleImmediate(Dictionary<DataHandle, BVDataBundle> items_to_append)
        {
            var theRequest = new ArgMap();
            theRequest.AddCurrentProcessID();
            theRequest.AddMultipleUpdateData(items_to_append);

            // Routing uses the first key only, so every handle must be hosted by the same service.
            // An empty dictionary throws ArgumentOutOfRangeException from ElementAt(0).
            var theResponse = CallDataManager(items_to_append.Keys.ElementAt(0).GetHostingDataManagerService, "AppendMultipleImmediate", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        public static void AppendDataMultipleImmediate(Dictionary<DataHandle, BVDataItem> items_to_append)
        {
            // Each item gets a bundle of its own, the shape the bundle overload sends. The
            // capacity is preset to the item count.
            var toAppend = new Dictionary<DataHandle, BVDataBundle>(items_to_append.Count());
            foreach (var kvp in items_to_append)
            {
                var bundle = new BVDataBundle();
                bundle.Add(kvp.Value);
                toAppend.Add(kvp.Key, bundle);
            }
            AppendDataMultipleImmediate(toAppend);
        }

        /// <summary>
        /// This version is here so that BenchVue can construct a bundle around a BVDataItem to make the call to this function a little easier.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="data"></param>
        public static void AppendData(DataHandle d, BVDataItem data)
        {
            BVDataBundle bundle = new BVDataBundle();
            bundle.Add(data);
            AppendData(d, bundle);
        }

        /// <summary>
        /// This function allows the ability to replace a sub-section of data for client applications that will not need the ability to insert a range of data.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="data"></param>
        public static void ReplaceData(DataHandle d, BVDataBundle data)
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandle(d);
            theRequest.AddDataBundle(data);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(d.GetHostingDataManagerService, "ReplaceData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This version is here so that BenchVue can construct a bundle around a BVDataItem to make the call to this function a little easier.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="data"></param>
        public static void ReplaceData(DataHandle d, BVDataItem data)
        {
            var bundle = new BVDataBundle();
            bundle.Add(data);
            ReplaceData(d, bundle);
        }


        /// <summary>
        /// This function allows the caller to get the data of a data item from the data manager.
        /// </summary>
        /// <param name="data">The data item to retrieve</param>
        public static BVDataBundle GetData(DataHandle data)
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandle(data);

            // Unlike most requests here, GetJustTheData and GetEverything go without the process
            // ID.
            var theResponse = CallDataManager(data.GetHostingDataManagerService, "GetJustTheData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDataBundle();
        }

        /// <summary>
        /// This function allows the caller to get a bundle containing all of the metadata in a data bundle.
        /// <br />             
        /// </summary>
        /// <param name="data">The data item to retrieve</param>
        public static BVDataBundle GetEverything(DataHandle data)
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandle(data);

            var theResponse = CallDataManager(data.GetHostingDataManagerService, "GetEverything", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDataBundle();
        }

        /// <summary>
        /// This command is called to get a large data array as an asynchronous operation. The larger handlers of dependent and independent vars are wrapped
        /// around this command to do so.
        /// </summary>
        /// <param name="d">handle to the data that you're retrieving</param>
        /// <param name="data_only">Whether to ask for just the data, or all the related metadata as well</param>
        /// <returns>The transaction that you call IsDone() on to determine that it is over</returns>
        public static LargeDataBufferGet GetLargeDataArray(DataHandle d, bool data_only)
        {
            var tr = new LargeDataBufferGet(d, data_only);
            // The transfer begins in StartGet; call IsDone() on the returned object.
            tr.StartGet();
            return tr;
        }

        /// <summary>
        /// Add a metadata item to the contents of the data, if metadata objects of the same type were already added they are replaced.
        /// <br />             
        /// </summary>
        /// <param name="d">Handle to the task variable that you want to add met data</param>
        /// <param name="data">The data to add to the like metadata</param>
        public static void AddMetadata(DataHandle d, Metadata data)
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandle(d);
            theRequest.AddCurrentProcessID();

            var bundle = new BVDataBundle();
            bundle.Add(data);
            theRequest.AddDataBundle(bundle);

            var theResponse = CallDataManager(d.GetHostingDataManagerService, "AddMetadataToData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }
        /// <summary>
        /// Add met data to the data
        /// <br />             
        /// </summary>
        /// <param name="d">Handle to the data that you want to add met data</param>
        /// <param name="bundle">bundle which holds the met data</param>
        public static void AddMetadata(DataHandle d, BVDataBundle bundle)
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandle(d);
            theRequest.AddCurrentProcessID();
            theRequest.AddDataBundle(bundle);

            var theResponse = CallDataManager(d.GetHostingDataManagerService, "AddMetadataToData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This call allows the caller to get ALL metadata for a piece of data.
        /// </summary>
        /// <param name="d">The data handle to access metadata for</param>
        /// <returns>A bundle holding all the metadata</returns>
        public static BVDataBundle GetMetadata(DataHandle d)
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandle(d);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(d.GetHostingDataManagerService, "GetMetadataFromData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDataBundle();
        }

        /// <summary>
        /// Get the Metadata for the object with the specified key, and cast it to a specific known type
        /// </summary>
        /// <typeparam name="T">The metadata type to retrieve from the data</typeparam>
        /// <param name="d">Handle to the data to retrieve it from</param>
        /// <param name="custom_key">Optional custom key to use to retrieve the data</param>
        /// <returns>The metadata that was associated with the key or (T)null</returns>
        public static T GetMetadata<T>(DataHandle d, string custom_key = null) where T : Metadata
        {
            var theRequest = new ArgMap();
            theRequest.AddDataHandle(d);
            theRequest.AddCurrentProcessID();
            // Same key and cast rules as the dataset overload of GetMetadata<T>.
            theRequest.AddName(BVBundleItem.BundleKeyForClass(typeof(T)));
            if (custom_key != null)
                theRequest.AddDataName(custom_key);

            var theResponse = CallDataManager(d.GetHostingDataManagerService, "GetMetadataFromData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            var b = theResponse.GetDataBundle();
            T val = null;
            if (custom_key != null)
            {
                val = (T)(object)b.GetValue(custom_key);
            }
            else
            {
                val = b.Get<T>();
            }
            return val;
        }

        /// <summary>
        /// This function is called to retrieve a large amount of metadata bytes. This is done asynchronously both so that we break up the total amount
        /// of data being transferred into smaller pieces, but also to avoid tying up the smaller Dataset thread that services data requests.
        /// </summary>
        /// <param name="d">Handle to the data that holds the metadata to retrieve</param>
        /// <returns>A transaction to monitor until it is completed</returns>
        public static LargeDataBufferGet GetLargeMetadata(DataHandle d)
        {
            var tr = new LargeDataBufferGet(d, false);
            // The data overloads put the handle in the constructor, so StartGet needs only the
            // type and key.
            tr.StartGet(null, null);
            return tr;
        }

        public static LargeDataBufferGet GetLargeMetadata<T>(DataHandle d, string custom_key = null) where T : Metadata
        {
            var tr = new LargeDataBufferGet(d, false);
            tr.StartGet(typeof(T), custom_key);
            return tr;
        }

        #endregion


        #region Variable and Expression Functions

        /// <summary>
        /// This function is called to get basic info about all the variables in a dataset.
        /// </summary>
        /// <param name="dataset">The dataset to retrieve variable info from</param>
        /// <returns></returns>
        public static VariableInfo[] GetAllVariableInfo(DatasetHandle dataset, bool onlyVisibleVariable = false)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();
            theRequest.AddVariableVisibilityFlag(onlyVisibleVariable);
            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "ListVariableInfo", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetVarInfoArray();
        }

        /// <summary>
        /// This function is called to get a list of all the variables in a dataset.
        /// </summary>
        /// <param name="dataset">The dataset to list variables for.</param>
        /// <returns>A list of all the variable names.</returns>
        public static List<string> GetVariableList(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "ListVariables", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetNameList();
        }

        /// <summary>
        /// This function is called to get a list of handles of variables in a dataset.
        /// It also has an option to return either all variables, or only the ones that are visible to the user
        /// </summary>
        /// <param name="dataset">The dataset to get variable handles for</param>
        /// <param name="onlyVisibleVariable"> If true - will return only user visible variables</param>
        /// <returns></returns>
        public static VarHandle[] GetAllVariableHandles(DatasetHandle dataset, bool onlyVisibleVariable = false)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();
            theRequest.AddVariableVisibilityFlag(onlyVisibleVariable);

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "ListVariableHandles", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetVarArray().ToArray();
        }

        /// <summary>
        /// This function allows the caller to get a variable by name.
        /// </summary>
        /// <param name="dataset">Dataset containing the variable</param>
        /// <param name="name">Variable name</param>
        /// <returns>Returns the variable if it exists, and null if it doesn't.</returns>
        public static VarHandle GetVariableByName(DatasetHandle dataset, string name)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();
            theRequest.AddName(name);

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "GetVariableHandle", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }

            VarHandle foundVar = null;
            try
            {
                foundVar = theResponse.GetVarHandle();
            }
            catch (Exception)
            {
                // Unlike GetDataByName, any exception while reading the handle counts as not found
                // here.
                return null;
            }
            return foundVar;
        }

        /// <summary>
        /// This function is called to create a new variable in the dataset.  This variable won't have any data associated with it.
        /// </summary>
        /// <param name="dataset">The dataset that will contain this variable.</param>
        /// <param name="name">The name of the variable.  This can be different from any of the names of the data items.</param>
        /// <returns>A handle to the newly created data variable.</returns>
        public static VarHandle CreateVariable(DatasetHandle dataset, string name)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddVarName(name);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "CreateVariable", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetVarHandle();
        }


        /// <summary>
        /// This function allows the caller to attach dependent data items to a variable.  These data items should usually have been created already using CreateData.
        /// BenchVue only supports one dependent data per variable and this will return an error if there is already dependent data set for this variable.
        /// </summary>
        /// <param name="var">The variable handle to use to group the data with</param>
        /// <param name="data">The handle to the data item to use as the dependent data</param>
        public static void AddDependentData(VarHandle var, DataHandle data)
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(var);
            theRequest.AddDataHandle(data);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(var.GetHostingDataManagerService, "AddDependentData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This function allows the client to add a list of dependent data items to a variable.  This routine is used to add a multidimensional variable to a dataset.
        /// </summary>
        /// <param name="var">The variable handle to use to group the data with</param>
        /// <param name="data">The list of pieces of data that make up the dependent data</param>
        public static void AddDependentData(VarHandle var, BVVarArray data)
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(var);
            theRequest.AddVarArray(data);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(var.GetHostingDataManagerService, "AddDependentData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This function allows the caller to attach independent data items to a variable. These data items should usually have been created already using CreateData.
        /// BenchVue only supports one independent data per variable and this will return an error if there is already independent data set for this variable.
        /// </summary>
        /// <param name="var">The variable handle to use to group the data with</param>
        /// <param name="data">The handle to the data item to use as the independent data</param>
        public static void AddIndependentData(VarHandle var, DataHandle data)
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(var);
            theRequest.AddDataHandle(data);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(var.GetHostingDataManagerService, "AddIndependentData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This function allows the caller to add a sweep to a multidimensional variable.
        /// </summary>
        /// <param name="var">The variable to add the sweep to</param>
        /// <param name="new_sweep">A variable that contains only independent data applies to all of the previous first dimensions (i.e. if the sweep is [1 dimension x 1 dimension x 2], the sweep is a 2 length array).</param>
        public static void AddSweepToMultidimensionalVariable(VarHandle var, VarHandle new_sweep)
        {
            var theRequest = new ArgMap();
            theRequest.AddCurrentProcessID();
            // Order matters: the variable receiving the sweep comes first and the sweep second,
            // since the request carries them only as an array.
            theRequest.AddVarArray(new VarHandle[] { var, new_sweep });

            var theResponse = CallDataManager(var.GetHostingDataManagerService, "AddSweepToVariable", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This function is called when we need to create several variables at one time.
        /// </summary>
        /// <param name="dataset"></param>
        /// <param name="varRequests"></param>
        /// <returns></returns>
        public static VarHandle[] CreateVariables(DatasetHandle dataset, List<VariableCreationRequest> varRequests)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();
            theRequest.AddVariableCreationRequestArray(varRequests);

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "CreateListOfVariable", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetVarArray().ToArray();
        }

        /// <summary>
        /// This function allows the caller to create a new variable, and specify the dependent and independent data items in one call.
        /// </summary>
        /// <param name="dataset">The dataset to add the variable to</param>
        /// <param name="name">The name of the variable</param>
        /// <param name="indep_data">Handle of the independent data</param>
        /// <param name="dep_data">Handle of the dependent data</param>
        /// <returns></returns>
        public static VarHandle CreateVariable(DatasetHandle dataset, string name, DataHandle indep_data, DataHandle dep_data)
        {
            // Three round trips: create, then dependent, then independent. If either add fails,
            // the exception propagates and the variable from the first call stays in the dataset.
            var newVar = CreateVariable(dataset, name);
            AddDependentData(newVar, dep_data);
            AddIndependentData(newVar, indep_data);
            return newVar;
        }

        /// <summary>
        /// Allows the clinet to create a new multidimensional variable, specifying the dependent and independent data items in one call.
        /// </summary>
        /// <param name="dataset">The dataset to add the variable to</param>
        /// <param name="name">The name of the variable</param>
        /// <param name="indep_data">Handle of the independent data</param>
        /// <param name="dep_data">Handle of the dependent data</param>
        /// <returns>The handle to the created variable</returns>
        public static VarHandle CreateVariable(DatasetHandle dataset, string name, DataHandle indep_data, BVVarArray dep_data)
        {
            // Same sequence as the single-handle overload, with the dependent side given as an
            // array of parts.
            var newVar = CreateVariable(dataset, name);
            AddDependentData(newVar, dep_data);
            AddIndependentData(newVar, indep_data);
            return newVar;
        }

        /// <summary>
        /// This function is called to get a bundle with all the data of a variable (including metadata). This does not return the complete independent or dependent data
        /// but you can wrap it (see the client code classes) to retrieve the full data.
        /// </summary>
        /// <param name="var">The variable to retrieve</param>
        /// <param name="data_only">Whether to return just the data, or all the metadata as well</param>
        /// <returns>A read only bundle of the data and metadata</returns>
        public static BVMultidimensionalDataReadOnly GetVariableData(VarHandle var, bool data_only)
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(var);
            theRequest.AddCurrentProcessID();

            // data_only selects the command: GetVariableData for values only, GetAllVariableData
            // for values and metadata.
            var theResponse = CallDataManager(var.GetHostingDataManagerService, data_only ? "GetVariableData" : "GetAllVariableData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return BVMultidimensionalDataReadOnly.GetFromArgMap(theResponse);
        }

        /// <summary>
        /// This function is to fetch a Variable's data asynchronously. Note that all the other functions that are provided in this module are synchronous. This is because they are likely to be fast because the data is already in memory.
        /// However, large amounts of data might not be in memory, hence it won't be able to be fetched quickly.  Since it won't be able fetch it quickly in this case, we provide a method here to do so asynchronously.
        /// There are also other functions that can determine if the data is in memory - see the BenchVue GetStatistics function as well as GetDataSetInfo which allow the calling client to deterimine how large the data is.
        /// <br/>
        /// If you do use this function, you should attach event handlers to the VarUpateNotification signal so that you will be notified once the data is finally available in memory or ready to be consumed.
        /// </summary>
        /// <param name="v"></param>
        /// <param name="data_only"></param>
        /// <returns></returns>
        public static LargeVariableBufferGet GetLargeVariableData(VarHandle v, bool data_only)
        {
            // Returns once the fetch has started; WaitUntilFinished on the returned object waits
            // for the data, as RectifyData does.
            var tr = new LargeVariableBufferGet(v, data_only);
            tr.StartGet();
            return tr;
        }


        /// <summary>
        /// This function is called to control whether we notify interested UI portions that data has changed. The default behavior is to 'Publish' the updates. Normally
        /// this is true so that whenever you add new data, the UI will re-query data manager to get the new waveform.
        /// <br />
        /// You may not want to do this if, for example, you are a client that is doing a complex operation that stretches over multiple calls. In this case you may not want
        /// the UI to do a query between calls because the results may be incomplete or nonsense. In this case you can stop the publishing of the data and then start it again
        /// when you are ready to finish writing all the data.
        /// </summary>
        public static void PublishVariableUpdates(VarHandle v, bool publish)
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(v);
            theRequest.AddCurrentProcessID();
            // While publishing is off, listeners get no updates for this variable, so turn it back
            // on when the multi-call write is complete.
            theRequest.AddPublishVarUpdatesOption(publish);

            var theResponse = CallDataManager(v.GetHostingDataManagerService, "PublishVariableUpdates", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This funtion deletes a variable.  Shouldn't be used much but required so that we can have a variable in our tree that is not linked to a variable in the dataset manager.
        /// </summary>
        /// <param name="vh"></param>
        public static void DeleteVariable(VarHandle vh)
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(vh);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(vh.GetHostingDataManagerService, "DeleteVariable", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This function allows the caller to add a bundle to a variable.
        /// The data is not saved to the associated file.
        /// </summary>
        /// <param name="v">Handle to the data</param>
        /// <param name="data">The data to insert</param>
        /// 

        public static void AddMetadata(VarHandle v, Metadata data)
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(v);
            theRequest.AddCurrentProcessID();

            var bundle = new BVDataBundle();
            bundle.Add(data);
            theRequest.AddDataBundle(bundle);

            var theResponse = CallDataManager(v.GetHostingDataManagerService, "AddMetadataToVar", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This function allows the caller to add a bundle to a variable.
        /// The data is not saved to the associated file.
        /// </summary>
        /// <param name="v">Handle to the data</param>
        /// <param name="data">The data to insert</param>
        /// 

        public static void AppendMetadata(VarHandle v, Metadata data)
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(v);
            theRequest.AddCurrentProcessID();

            var bundle = new BVDataBundle();
            bundle.Add(data);
            theRequest.AddDataBundle(bundle);

            var theResponse = CallDataManager(v.GetHostingDataManagerService, "AppendMetadataToVar", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// Add met data to a variable
        /// <br />             
        /// </summary>
        /// <param name="v">Handle to the variable that you want to add met data</param>
        /// <param name="bundle">bundle which holds the met data</param>
        public static void AddMetadata(VarHandle v, BVDataBundle bundle)
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(v);
            theRequest.AddCurrentProcessID();
            theRequest.AddDataBundle(bundle);

            var theResponse = CallDataManager(v.GetHostingDataManagerService, "AddMetadataToVar", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }

        /// <summary>
        /// This call allows the caller to get ALL metadata for a variable.
        /// </summary>
        /// <param name="v">The variable handle to access metadata for</param>
        /// <returns>The bundle holding all the metadata</returns>
        public static BVDataBundle GetMetadata(VarHandle v)
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(v);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(v.GetHostingDataManagerService, "GetMetadataFromVar", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetDataBundle();
        }

        /// <summary>
        /// Get the Metadata for the variable with the specified key, and cast it to a specific known type
        /// </summary>
        /// <typeparam name="T">The metadata type to retrieve from the variable</typeparam>
        /// <param name="v">Handle to the variable to retrieve it from</param>
        /// <param name="custom_key">Optional custom key to use to retrieve the data</param>
        /// <returns>The metadata that was associated with the key or (T)null</returns>
        public static T GetMetadata<T>(VarHandle v, string custom_key = null) where T : Metadata
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(v);
            theRequest.AddCurrentProcessID();
            theRequest.AddName(BVBundleItem.BundleKeyForClass(typeof(T)));
            if (custom_key != null)
                theRequest.AddDataName(custom_key);

            var theResponse = CallDataManager(v.GetHostingDataManagerService, "GetMetadataFromVar", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            var b = theResponse.GetDataBundle();
            // Only the variable overload turns a missing bundle into null.
            if (b == null)
            {
                return null;
            }
            T val = null;
            if (custom_key != null)
            {
                val = (T)(object)b.GetValue(custom_key);
            }
            else
            {
                val = b.Get<T>();
            }
            return val;
        }

        /// <summary>
        /// Large amounts of data need to be retrieved asynchronously to keep it from sending massive amounts at once. This command performs the default behavior of
        /// querying for the metadata bundle.
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static LargeDataBufferGet GetLargeMetadata(VarHandle v)
        {
            var tr = new LargeDataBufferGet(null, false);
            // The variable overloads also pass a null DataHandle and name the variable in
            // StartGet.
            tr.StartGet(v, null, null);
            return tr;
        }

        /// <summary>
        /// Use this if you know what you are expecting as a type of metadata. NOTE: it will throw an exception if it isn't using a data set based call.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="v"></param>
        /// <returns></returns>
        public static LargeDataBufferGet GetLargeMetadata<T>(VarHandle v, string custom_key = null) where T : Metadata
        {
            var tr = new LargeDataBufferGet(null, false);
            tr.StartGet(v, typeof(T), custom_key);
            return tr;
        }
        /// <summary>
        /// Add a BenchVueUIData type to the data for the specified variable. This can work for both dataset based variables, and for those
        /// under data correlation control
        /// <br />             
        /// </summary>
        /// <param name="var">The variable to add met data to</param>
        /// <param name="screen_dump">The contents of the screendump</param>
        /// <param name="screen_dump_type">The ScreenDumpEnum type of the file.</param>
        public static void SetVariablePreview(VarHandle var, byte[] screen_dump, ScreenDumpType screen_dump_type)
        {
            AddMetadata(var, ImagePreview.CreateInstance(screen_dump, screen_dump_type));
        }
        
        /// <summary>
        /// Add a BenchVueUIData type to the data for the specified variable. This can work for both dataset based variables, and for those
        /// under data correlation control
        /// <br />             
        /// </summary>
        /// <param name="var">The variable to add the like metadata to</param>
        /// <param name="exp">The expression whose results should be added as a preview image</param>
        public static void SetVariablePreview(VarHandle var, string exp)
        {
            // Uses data_only true, unlike SetDatasetPreview, and runs the expression on the
            // variable's dataset. The variable's current metadata goes to
            // DataPreview.CreateInstance along with the result, in three round trips.
            var bundle = CalculateExpression(var.Dataset, exp, true);
            var extingData = GetMetadata(var);
            AddMetadata(var, DataPreview.CreateInstance(bundle, extingData));
        }
        
        /// <summary>
        /// Returns the preview information about the image preview attached to the variable or null if there is no image
        /// </summary>
        /// <param name="var">The subject variable</param>
        /// <return>The Text preview</return>
        public static PreviewDataStruct GetVariablePreview(VarHandle var)
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(var);

            // Sent to this client's own service rather than the variable's hosting service, and
            // without the process ID.
            var theResponse = CallDataManager("BVGetVariablePreviewData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }

            var bundle = theResponse.GetDataBundle();
            var data = new PreviewDataStruct();
            // Each field stays null when its metadata type is missing, and a null bundle yields a
            // struct with all three fields null.
            if (bundle != null)
            {
                data.image = bundle.ContainsMetadata<ImagePreview>()?bundle.Get<ImagePreview>():null;
                data.data = bundle.ContainsMetadata<DataPreview>()?bundle.Get<DataPreview>():null;
                data.previewInfo = bundle.ContainsMetadata<TracePreviewInfo>()?bundle.Get<TracePreviewInfo>():null;
            }
            return data;
        }
        /// <summary>
        /// This function allows the caller to get the list of low level Task preview and the preview info data for the variable
        /// in a dataset
        /// </summary>
        /// <param name="path">the path to where the dataset is located</param>
        /// <param name="name">the name of the dataset that holds the required variable</param>
        /// <param name="varname">name of the variable for which the data is to be fetched</param>
        /// <returns>ImagePreview and DataPreview (cast to base)</returns>
        public static PreviewDataStruct GetVariablePreview(string path, string name, string varname)
        {
            var theRequest = new ArgMap();
            theRequest.AddPath(path);
            theRequest.AddName(name);
            theRequest.AddVarName(varname);

            var theResponse = CallDataManager("BVGetVariablePreviewData", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }

            var bundle = theResponse.GetDataBundle();
            var data = new PreviewDataStruct();
            if (bundle != null)
            {
                data.image = bundle.ContainsMetadata<ImagePreview>() ? bundle.Get<ImagePreview>() : null;
                data.data = bundle.ContainsMetadata<DataPreview>() ? bundle.Get<DataPreview>() : null;
                data.previewInfo = bundle.ContainsMetadata<TracePreviewInfo>() ? bundle.Get<TracePreviewInfo>() : null;
            }
            return data;
        }

        public static void SetUserVisibility(VarHandle vh, bool visibility)
        {
            var theRequest = new ArgMap();

            theRequest.AddVarHandle(vh);
            theRequest.AddCurrentProcessID();
            theRequest.AddVariableVisibilityFlag(visibility);

            // Uses the same request field as the onlyVisibleVariable filter of
            // GetAllVariableHandles and GetAllVariableInfo.
            var theResponse = CallDataManager(vh.GetHostingDataManagerService, "BVSetVariableVisibilityCommand", theRequest);

            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }
        #endregion

        #region expression functions


        /// <summary>
        /// This function allows the caller to get a list of all the expressions in the dataset.
        /// </summary>
        /// <param name="dataset">The dataset for which to get the list of expressions</param>
        /// <returns>The names of all the expressions</returns>
        public static List<string> GetExpressionList(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "ListExpressions", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetNameList();
        }
        
        /// <summary>
        /// This function allows the caller to get a list of all the expressions, and hidden state, and assocated expression info.
        /// </summary>
        /// <param name="dataset">THe dataset to get the expressions for</param>
        /// <returns>The list of expressions and their hidden state</returns>
        public static ExpressionInfo[] GetAllExpressionInfo(DatasetHandle dataset)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "ListExpressionsInfo", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetExpressionInfoArray();
        }

        /// <summary>
        /// This function is called to create an expression.
        /// Note that the list of expressions is seperate from the list of variables and is stored in BenchVue.
        /// </summary>
        /// <param name="dataset">The dataset to add the expressions to.</param>
        /// <param name="name">The name of the expression.</param>
        /// <param name="expression">The expression text.</param>
        /// <returns>A handle to the variable.</returns>
        public static VarHandle CreateExpression(DatasetHandle dataset, string name, string expression)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddVarName(name);
            theRequest.AddCurrentProcessID();
            theRequest.AddExpression(expression);

            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "CreateExpression", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return theResponse.GetVarHandle();
        }

        /// <summary>
        /// This function allows the caller to change the value of an expression for a given variable that was created using the CreateExpression call.
        /// </summary>
        /// <param name="v">The handle to the variable.</param>
        /// <param name="expression">The new expression text.</param>
        public static void ChangeExpression(VarHandle v, string expression)
        {
            var theRequest = new ArgMap();
            theRequest.AddVarHandle(v);
            theRequest.AddExpression(expression);
            theRequest.AddCurrentProcessID();

            var theResponse = CallDataManager(v.GetHostingDataManagerService, "ChangeExpression", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }


        /// <summary>
        /// This function allows the caller to request that a mathematical expression be calculated as a single step  between the BenchVue
        /// UI and DataManager. It is also used to get different data into the var editor, for example it is the query 'highThreshold()' when
        /// you are editing a var.
        /// <br />             
        /// This function specifies the result to be a BVMultidimensionalData object, hence all the data returned here are not part of the
        /// Dataset and are not associated with a variable, hence it returns a bundle that will help the calling client parse the data
        /// and metadata returned.  This helper call is valid for standard 2 dimensional data only as it uses the two independent and
        /// two independent variable names the response may include.         
        /// </summary>
        public static BVMultidimensionalDataReadOnly CalculateExpression(DatasetHandle dataset, string expression, bool data_only = false)
        {
            var theRequest = new ArgMap();
            theRequest.AddDatasetHandle(dataset);
            theRequest.AddCurrentProcessID();
            theRequest.AddExpression(expression);
            theRequest.AddDataOnlyOption(data_only);

            // The result is neither stored in the dataset nor tied to a variable; it is read from
            // the response into a read-only bundle.
            var theResponse = CallDataManager(dataset.GetHostingDataManagerService, "CalculateExpression", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return BVMultidimensionalDataReadOnly.GetFromArgMap(theResponse);
        }

        
        /// <summary>
        /// Gets a handle for the dataset at path/name through CreateDataset and loads it fully. For
        /// each one-dimensional variable whose dependent and independent arrays differ in length,
        /// the longer array is cut to the length of the shorter one and the dataset is saved.
        /// Results: NoDataSetExist if no data manager knows the dataset, RectifiedSuccessfully if
        /// anything was cut, NoFaultyDataSetFound otherwise, and Failed on any exception after
        /// logging it.
        /// </summary>
        public static RectifyStatus RectifyData(string path, string datasetName)
        {
            bool bIsFaultyData = false;
            DatasetHandle datasetHandle = null;
            try
            {
                // Asks the global service and then the slaves. A missing dataset returns before
                // anything is opened; datasetHandle is still null, so the finally block does
                // nothing.
                if(!DataManagerClientProxy.DatasetAlreadyExists(path, datasetName))
                {
                    return RectifyStatus.NoDataSetExist;
                }

                datasetHandle = DataManagerClientProxy.CreateDataset(path, datasetName);
                DataManagerClientProxy.RestoreDatasetAsync(datasetHandle);
                DataHandle dataHandle = null;
                BVDataItem bundle = null;
                long numDatapoint = 0;
                var datasetRestoreStatus = DataManagerClientProxy.GetDatasetFileOperationPercentComplete(datasetHandle);
                // Polls every 500 ms until the service reports exactly 100 percent. Variables are
                // read right after, so they must be fully restored first. This loop has no time
                // limit.
                while (datasetRestoreStatus != 100)
                {
                    datasetRestoreStatus = DataManagerClientProxy.GetDatasetFileOperationPercentComplete(datasetHandle);
                    Thread.Sleep(500);
                }

                foreach (var oVariable in DataManagerClientProxy.GetAllVariableHandles(datasetHandle))
                {
                    var oLargeVariableGet = DataManagerClientProxy.GetLargeVariableData(oVariable, false);
                    // Blocks until the whole variable, metadata included because data_only is
                    // false, has arrived.
                    oLargeVariableGet.WaitUntilFinished();
                    var oVariableData = oLargeVariableGet.VariableData;
                    // Multidimensional variables are skipped; only plain dependent/independent
                    // pairs are compared.
                    if (oVariableData.IsMultiDimensional == false)
                    {
                        var dependentDataPoints = oVariableData.DependentData.GetData().NumElements;
                        var independentDataPoints = oVariableData.IndependentData.GetData().NumElements;
                        if ((Math.Abs(dependentDataPoints - independentDataPoints) != 0))
                        {
                            bIsFaultyData = true;
                            if (dependentDataPoints - independentDataPoints > 0)
                            {
                                // The data item is looked up by the variable's data name so that
                                // ReplaceData can target that item.
                                dataHandle = DataManagerClientProxy.GetDataByName(datasetHandle, oVariableData.DependentDataName);
                                // The longer array keeps index 0 through the shorter length minus
                                // one. Example: 10 dependent and 8 independent points give
                                // numDatapoint 7, so GetIndexRange(0, 7) is taken from the
                                // dependent data.
                                numDatapoint = independentDataPoints - 1;
                                bundle = oVariableData.DependentData.GetData();
                            }
                            else
                            {
                                dataHandle = DataManagerClientProxy.GetDataByName(datasetHandle, oVariableData.IndependentDataName);
                                numDatapoint = dependentDataPoints - 1;
                                bundle = oVariableData.IndependentData.GetData();
                            }
                            var updatedData = bundle.GetIndexRange(0, numDatapoint);
                            var databundle = new BVDataBundle();
                            databundle.Add(updatedData);
                            // ReplaceData writes the cut array over the whole data item, and
                            // DisposeContents then releases the local bundle. The dataset is saved
                            // after each repaired variable, not once at the end.
                            DataManagerClientProxy.ReplaceData(dataHandle, databundle);
                            databundle.DisposeContents();
                            DataManagerClientProxy.SaveDataset(datasetHandle);
                        }
                    }
                }
                // bIsFaultyData is set as soon as one variable needed cutting, however many others
                // were fine.
                if (bIsFaultyData)
                {
                    return RectifyStatus.RectifiedSuccessfully;
                }
                return RectifyStatus.NoFaultyDataSetFound;
            }
            catch(Exception ex)
            {
                // Any exception is logged and reported as Failed, including one from the existence
                // check, the restore or a save; the finally block still releases the handle.
                BenchVueLogger.Instance.LogException(ex);
                return RectifyStatus.Failed;
            }
            finally
            {
                if (datasetHandle != null)
                {
                    // Runs on every exit once a handle exists, including the success returns and
                    // the Failed path, so the dataset opened here does not stay loaded. An
                    // exception from DeleteDataset inside finally is not caught and replaces the
                    // method's return value.
                    DataManagerClientProxy.DeleteDataset(datasetHandle);
                }

            }
        }
        #endregion
        
        // ----------------------------------------------------------------
        // EXPORTING
        // ----------------------------------------------------------------

        #region Exporting


        /// <summary>
        /// This function allows the client to get a list of the export types that the data manager supports.
        /// </summary>
        /// <returns>A list of strings representing the export types which correspond to the values of FileExportTypeEnum</returns>
        public static List<FileExportGUIData> GetSupportedFileExportTypes()
        {
            var theRequest = new ArgMap();
            theRequest.AddCurrentProcessID();

            // Asks this client's own service for the export types it supports.
            var theResponse = CallDataManager("GetFileExportTypes", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
            return FileExportGUIData.GetAllExportTypesFromArgMap(theResponse);
        }

        /// <summary>
        /// This function allows the client to export a set of variables.
        /// </summary>
        /// <param name="variables">A list of variables to export</param>
        /// <param name="type">The format for the export</param>
        /// <param name="path">The file path to export the variables to</param>
        public static void ExportVariablesToFile(VarHandle[] variables, FileExportTypeEnum type, string path)
        {
            var theRequest = new ArgMap();
            theRequest.AddCurrentProcessID();
            theRequest.AddFileExportData(variables, type);
            theRequest.AddPath(path);

            // Routing uses the first variable only, so an empty array throws
            // IndexOutOfRangeException.
            var theResponse = CallDataManager(variables[0].GetHostingDataManagerService, "ExportVariables", theRequest);
            if (theResponse.ContainsError())
            {
                throw theResponse.GetException();
            }
        }


        /// <summary>
        /// This function allows the user to create a bundle with all the export information and parameters.
        /// <br/>
        /// The keys, bundles and functions should use the following prefixes for constructors 'BVExport<Item>'
        /// The Variables object should be a 'metadata' bundle to allow variables or commands or actual data.
        /// </summary>
        /// <param name="oExportRequest"></param>
        public static void Export(BVDocument oExportRequest)
        {
            var theRequest = new ArgMap();
            theRequest.AddCurrentProcessID();

            // pass the whole bundle over on the key. Functions can use the bundle as metadata to thier functions but as a final 
            // resort will hand off the information to the client (which should be open at this point).
            theRequest[BVDocument.BVExportDocumentFormatArgkey] = oExportRequest.ToArgMap();

            // Fire-and-forget through cm.Call with no callbacks. It skips the busy wait and
            // loopback routing, so it always crosses the fabric and needs cm from Init.
            cm.Call(cm.ServiceNode, serviceName, "ExportData", theRequest);
        }

        public static void CancelExport(BVDocument oExportRequest)
        {
            var theRequest = new ArgMap();
            theRequest.AddCurrentProcessID();

            // pass the whole bundle over on the key. Functions can use the bundle as metadata to thier functions but as a final 
            // resort will hand off the information to the client (which should be open at this point).
            theRequest[BVDocument.BVExportDocumentFormatArgkey] = oExportRequest.ToArgMap();

            // Same shape as Export: the whole document is sent, and nothing waits for or reports
            // the reply.
            cm.Call(cm.ServiceNode, serviceName, "CancelExportDataCommand", theRequest);
        }

        /// <summary>
        /// This function is called to export a dataset according to a certain format and using a BenchVue built file format.
        /// </summary>
        /// <param name="dsHandle">The dataset to export</param>
        /// <param name="exportType">The export type such as CSV or PROPRIETARY_TEXT</param>
        /// <param name="fileNameWithPath">The output file path</param>
        public static DataExportOperation ExportUsingInBuiltLayout(DatasetHandle dsHandle, FileExportTypeEnum exportType, string fileNameWithPath, bool openAfterExport)
        {
            // The export starts before returning, with no BVDocument passed.
            var oExporter = new DataExportOperation(dsHandle, exportType, fileNameWithPath, openAfterExport, null);
            oExporter.StartExport();
            return oExporter;
        }

        public static DataExportOperation ExportUsingInBuiltLayout(DatasetHandle dsHandle, bool openAfterExport, BVDocument document)
        {
            // The type and file path come from the document, which is passed along as well.
            var oExporter = new DataExportOperation(dsHandle, document.ExportFileType, document.ExportFilePath, openAfterExport, document);
            oExporter.StartExport();
            return oExporter;
        }
        #endregion
        
        /// <summary>
        /// This function extracts and returns data arrays of data from a BVMultidimensionalData that has only one set of independent and dependent data.
        /// </summary>
        /// <typeparam name="X"></typeparam>
        /// <typeparam name="Y"></typeparam>
        /// <param name="bundle"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static void GetDataArraysFromBundle<X, Y>(BVMultidimensionalDataReadOnly bundle, out SpoolableDataArray<X> x, out SpoolableDataArray<Y> y) where X : struct where Y : struct
        {
            // make sure that the variable is NOT multidimensional
            if (bundle.IsMultiDimensional)
            {
                // Only a one-dimensional bundle has the single independent/dependent pair that
                // maps onto x and y.
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.MIXED_TYPES_IN_QUERY, "Cannot retrieve multidimensional data with the GetDataArraysFromBundle convenience function.");
            }

            // ensure the types match up
            if (bundle.IndependentData != null)
            {
                // Both type checks run before either out value is assigned, so a mismatch throws
                // without partial output.
                if (bundle.IndependentData.GetData().TypeOfOneElement != typeof(X))
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATASET_WRITE_TYPE_MISMATCH, "Independent data types don't match.");
                }
            }
            if (bundle.DependentData != null)
            {
                if (bundle.DependentData.GetData().TypeOfOneElement != typeof(Y))
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATASET_WRITE_TYPE_MISMATCH, "Dependent data types don't match.");
                }
            }

            // here we handle the cases where we have null data but want to return it, otherwise we cast the item
            if (bundle.IndependentData == null)
            {
                // A missing side is not an error; its out value is null, so callers must check
                // each one.
                x = null;
            }
            else
            {
                BVDataItem item = bundle.IndependentData.GetData();
                // The as cast yields null instead of throwing if the object is not a
                // SpoolableDataArray<X>.
                x = item.GetDataAsSpoolableDataArray<X>() as SpoolableDataArray<X>;
            }

            if (bundle.DependentData == null)
            {
                y = null;
            }
            else
            {
                BVDataItem item = bundle.DependentData.GetData();
                y = item.GetDataAsSpoolableDataArray<Y>() as SpoolableDataArray<Y>;
            }
        }

        /// <summary>
        /// This function allows the caller to get a pair of independent and dependent  data items.
        /// </summary>
        /// <param name="var">Handle for the variable</param>
        /// <param name="x">The dependent data (vertical axis values)</param>
        /// <param name="y">The independent data (horizontal axis values)</param>
        public static void GetData<X, Y>(VarHandle var, out SpoolableDataArray<X> x, out SpoolableDataArray<Y> y) where X : struct where Y : struct
        {
            GetDataArraysFromBundle<X, Y>(GetVariableData(var, true), out  x, out  y);
        }

        /// <summary>
        /// This function allows the caller to get a pair of independent and dependent  data items for a range inside of the variable.  This does NOT
        /// get the data if it is a multidimensional variable, it uses the expression engine to select the data from the first dimension of the variable.
        /// </summary>
        /// <param name="var">Handle for the variable</param>
        /// <param name="x">The dependent data (vertical axis values)</param>
        /// <param name="y">The independent data (horizontal axis values)</param>
        /// <param name="rangeStart">The independent variable value where to start the selection</param>
        /// <param name="rangeEnd">The independent variable value where to end the selection</param>
        public static void GetData<X, Y>(VarHandle var, X rangeStart, X rangeEnd, out SpoolableDataArray<X> x, out SpoolableDataArray<Y> y, bool data_is_sorted = false) where X : struct where Y : struct
        {
            string call=null;
            if (data_is_sorted)
            {
                // Builds an expression-engine call. For a variable Trace1 with range 0 to 10 and
                // sorted data it reads dataInRange('Trace1', 0, 10, TRUE); the fourth argument is
                // added only when the data is sorted.
                call = "dataInRange('" + var.Name + "', " + Convert.ToString(rangeStart, CultureInfo.InvariantCulture) + ", " + Convert.ToString(rangeEnd, CultureInfo.InvariantCulture) + ", TRUE)";
            }
            else
            {
                call = "dataInRange('" + var.Name + "', " + Convert.ToString(rangeStart, CultureInfo.InvariantCulture) + ", " + Convert.ToString(rangeEnd, CultureInfo.InvariantCulture) + ")";
            }
            // The selection is evaluated on the variable's dataset, and multidimensional results
            // are rejected by GetDataArraysFromBundle.
            GetDataArraysFromBundle<X, Y>(CalculateExpression(var.Dataset, call), out x, out y);
        }
        /// <summary>
        /// Call this method to retrieve the data for a variable using index locations count from zero to indicate the range between data points.
        /// Note that this call will return the data inclusive of the end of the range.
        /// </summary>
        /// <typeparam name="X"></typeparam>
        /// <typeparam name="Y"></typeparam>
        /// <param name="var"></param>
        /// <param name="rangeStart"></param>
        /// <param name="rangeEnd"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static void GetDataByIndexRange<X, Y>(VarHandle var, long rangeStart, long rangeEnd, out SpoolableDataArray<X> x, out SpoolableDataArray<Y> y) where X : struct where Y : struct
        {
            // Index ranges are zero-based and include the end, so Trace1 with 5 and 9 gives
            // 'Trace1'[5:9], five points.
            string call = "'" + var.Name + "'[" + rangeStart.ToString() + ":" + rangeEnd.ToString() + "]";
            GetDataArraysFromBundle<X, Y>(CalculateExpression(var.Dataset, call), out x, out y);
        }

        /// <summary>
        /// This function allows the caller to get a pair of independent and dependent  data items for a range inside of the variable AND
        /// specifies a maximum number of points to return.  If you are not on a MLX or MMA and don't have the algorithm installed or don't have
        /// a license you will see an error.This does
        /// NOT get the data if it is a multidimensional variable, it uses the expression engine to select the data from the first dimension of the variable.
        /// <br />             
        /// Will cause an exception to be thrown if this function is requested for a variable that is multidimensional or if the algorithm is not in
        /// place or is not licensed.
        /// </summary>
        /// <param name="var">Handle for the variable</param>
        /// <param name="x">The dependent data (vertical axis values)</param>
        /// <param name="y">The independent data (horizontal axis values)</param>
        /// <param name="rangeStart">The independent variable value where to start the selection</param>
        /// <param name="rangeEnd">The independent variable value where to end the selection</param>
        /// <param name="maxPoints">The maximum number of pairs of data to return</param>
        public static void GetData<X, Y>(VarHandle var, X rangeStart, X rangeEnd, long maxPoints, out SpoolableDataArray<X> x, out SpoolableDataArray<Y> y, bool data_is_sorted = false) where X : struct where Y : struct
        {
            string call = null;
            if (data_is_sorted)
            {
                // Wraps the range in reduceDataToNPoints. For maxPoints 500 that gives
                // reduceDataToNPoints(dataInRange('Trace1', 0, 10, TRUE), 500). A service that
                // cannot reduce answers with an error, which is thrown.
                call = "reduceDataToNPoints(dataInRange('" + var.Name + "', " + Convert.ToString(rangeStart, CultureInfo.InvariantCulture) + ", " + Convert.ToString(rangeEnd, CultureInfo.InvariantCulture) + ", TRUE), " + maxPoints.ToString() + ")";
            }
            else
            {
                call = "reduceDataToNPoints(dataInRange('" + var.Name + "', " + Convert.ToString(rangeStart, CultureInfo.InvariantCulture) + ", " + Convert.ToString(rangeEnd, CultureInfo.InvariantCulture) + "), " + maxPoints.ToString() + ")";
            }
            GetDataArraysFromBundle<X, Y>(CalculateExpression(var.Dataset, call), out x, out y);
        }

        /// <summary>
        /// An overloaded call using index ranges
        /// </summary>
        /// <typeparam name="X"></typeparam>
        /// <typeparam name="Y"></typeparam>
        /// <param name="var"></param>
        /// <param name="rangeStart"></param>
        /// <param name="rangeEnd"></param>
        /// <param name="maxPoints"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static void GetDataByIndexRange<X, Y>(VarHandle var, long rangeStart, long rangeEnd, long maxPoints, out SpoolableDataArray<X> x, out SpoolableDataArray<Y> y) where X : struct where Y : struct
        {
            // Index form of the same reduction: 'Trace1'[0:999] with maxPoints 100 becomes
            // reduceDataToNPoints('Trace1'[0:999], 100).
            string call = "reduceDataToNPoints('" + var.Name + "'[" + rangeStart.ToString() + ":" + rangeEnd.ToString() + "], " + maxPoints.ToString() + ")";
            GetDataArraysFromBundle<X, Y>(CalculateExpression(var.Dataset, call), out x, out y);
        }

        /// <summary>
        /// This function is called to find the exact X value in the variable, or if that cannot be determined, the one closest to it assuming sorted
        /// data with linear interploation allowed.
        /// </summary>
        /// <typeparam name="X"></typeparam>
        /// <typeparam name="Y"></typeparam>
        /// <param name="var">The variable to interrogate</param>
        /// <param name="target">The value to search for</param>
        /// <param name="independentValue">The value of the independent axis if found</param>
        /// <param name="dependentValue">The value of the dependent axis if found</param>
        /// <param name="dataIsSorted">A hint that the data in the variable is sorted by X value already</param>
        public static void GetDataAtIndepValue<X, Y>(VarHandle var, X target, out X independentValue, out Y dependentValue, bool dataIsSorted = false) where X : struct where Y : struct
        {
            // build the argument up
            string argument = "getDataNearestTo('" + var.Name + "', " + Convert.ToString(target, CultureInfo.InvariantCulture) + ", TRUE, ";
            // InvariantCulture keeps a dot as decimal separator, so target 1.5 on sorted Trace1
            // yields getDataNearestTo('Trace1', 1.5, TRUE, TRUE).
            if (dataIsSorted)
                argument += "TRUE";
            else
                argument += "FALSE";
            argument += ")";

            // query the data
            var bundle = CalculateExpression(var.Dataset, argument);
            // Any missing side or type mismatch throws, so out values are never usable after an
            // exception.
            if (bundle.IndependentData == null)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.VARIABLE_NOT_FOUND, "No independent data");
            if (bundle.IndependentData.GetData().TypeOfOneElement != typeof(X))
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATASET_WRITE_TYPE_MISMATCH, "Type mismatch - independent value is not the same as the requested type");
            // Only element 0 of each result array is read; the query is expected to return one
            // point.
            independentValue = bundle.IndependentData.GetData().GetDataAsSpoolableDataArray<X>()[0];

            if (bundle.DependentData == null)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.VARIABLE_NOT_FOUND, "No dependent data");
            if (bundle.DependentData.GetData().TypeOfOneElement != typeof(Y))
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATASET_WRITE_TYPE_MISMATCH, "Type mismatch - dependent value is not the same as the requested type");
            dependentValue = bundle.DependentData.GetData().GetDataAsSpoolableDataArray<Y>()[0];
        }


        /// <summary>
        /// This function is called to get the independent and dependent values of the variable at the given index.
        /// </summary>
        /// <typeparam name="X"></typeparam>
        /// <typeparam name="Y"></typeparam>
        /// <param name="var">The variable to interrogate</param>
        /// <param name="index">The index of the data point</param>
        /// <param name="independentValue">The value of the independent axis if found</param>
        /// <param name="dependentValue">The value of the dependent axis if found</param>
        public static void GetDataAtIndex<X, Y>(VarHandle var, long index, out X independentValue, out Y dependentValue) where X : struct where Y : struct
        {
            // build the argument up
            string argument = "'" + var.Name + "'[" + index.ToString() + "]";

            // query the data
            var bundle = CalculateExpression(var.Dataset, argument);
            // Index 42 on Trace1 is sent as 'Trace1'[42], and only element 0 of each result is
            // read.
            if (bundle.IndependentData == null)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.VARIABLE_NOT_FOUND, "No independent data");
            if (bundle.IndependentData.GetData().TypeOfOneElement != typeof(X))
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATASET_WRITE_TYPE_MISMATCH, "Type mismatch - independent value is not the same as the requested type");
            independentValue = bundle.IndependentData.GetData().GetDataAsSpoolableDataArray<X>()[0];

            if (bundle.DependentData == null)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.VARIABLE_NOT_FOUND, "No dependent data");
            if (bundle.DependentData.GetData().TypeOfOneElement != typeof(Y))
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATASET_WRITE_TYPE_MISMATCH, "Type mismatch - dependent value is not the same as the requested type");
            dependentValue = bundle.DependentData.GetData().GetDataAsSpoolableDataArray<Y>()[0];
        }


        /// <summary>
        /// This checks the total number of data points in the variable and is supported by MLX or MMA
        /// </summary>
        /// <param name="var"></param>
        /// <returns></returns>
        public static long TotalDataPoints(VarHandle var)
        {
            long dppoints = 0;
            // The count comes from NumPoints metadata, not from counting data, so a variable
            // without it reports 0, the same as an empty one.
            var numpoint = GetMetadata<NumPoints>(var);
            if (numpoint != null)
            {
                dppoints = numpoint.Value;
            }
            return dppoints;
        }

    }
}
