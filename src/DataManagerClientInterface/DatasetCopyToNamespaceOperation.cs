/*
 * Runs a client-side dataset copy into a namespace, driven by progress messages that the data
 * manager sends to a service this object registers. The constructor registers a uniquely named
 * service and waits until it is ready. StartCopy then sends the copy command that names that
 * service. GetServiceHandler takes the started, continue, aborted and finished messages, updates
 * shared progress state under lock(this) and sets TransferCompleteEvent, which WaitUntilFinished
 * blocks on. Abort and the finished path send follow-up commands on separate threads, using the
 * thread id from the started message. Dispose unregisters the service and releases the event.
 */
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.Common.TypeSystem;

using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

namespace Keysight.BenchVue.DataManagerClientInterface
{
    public class DatasetCopyToNamespaceOperation : IDisposable
    {
        //Make a copy name for the copy target destination (namespace).
        private readonly string _getServiceNameBase = Process.GetCurrentProcess().ProcessName
                                                  + "BVDatasetCopyService"
                                                  + Process.GetCurrentProcess().Id.ToString();
        /// <summary>
        /// Shared by all instances, so each operation in this process gets a different numeric
        /// suffix; _serviceNameLock guards the increment and the read together.
        /// </summary>
        private static int _serviceNum = 0;
        private static volatile object _serviceNameLock = new object();

        //Communication Manager related.
        private ICommunicationManager _cm = null;
        private readonly string _serviceName;

        /// <summary>
        /// Names of data items whose reported progress has reached 100. Because it is a set, an
        /// item reported complete several times counts only once toward PercentFinished.
        /// </summary>
        private HashSet<string> _dataItemCopiedList = new HashSet<string>();

        private volatile bool _copyStarted = false;

        /// <summary>
        /// Lists every item in the copy, as given by the started message, and is empty until then;
        /// the length check in PercentFinished stops an empty list from causing a division by zero.
        /// </summary>
        private DataHandle[] _dataHandleTobeCopied;

        private DataHandle _dataItemUnderCopied;       
        private int _currentDataItemCopyPercentage = 0;


        private bool _aborted = false;
        /// <summary>
        /// Thread id the data manager reported in the started message, sent back with the abort and
        /// completion commands; it is 0 until the started message arrives.
        /// </summary>
        private int _server_thread_id = 0;
        private DatasetHandle _dsSource;
        private DatasetHandle _dsDestination;
        private string _namespaceName;

        /// <summary>
        /// Counts only whole items copied, as a share of all items, using integer division: 3 of 4
        /// items gives 75 and 1 of 3 gives 33. A partly copied item adds nothing, and the value is
        /// 0 before the started message or when the item list is empty.
        /// </summary>
        public int PercentFinished
        {
            get
            {
                int pctFinished = 0;

                if (!IsCopyStarted)
                    return pctFinished;
                   
                lock (this)
                {
                    if (_dataHandleTobeCopied.Length > 0)
                        pctFinished = 100 * _dataItemCopiedList.Count / _dataHandleTobeCopied.Length;
                }

                return pctFinished;
            }
        }

        public bool IsCopyStarted
        {
            get
            {
                bool bIsTransferring = false;
                lock (this)
                {
                    bIsTransferring = _copyStarted;
                }
                return bIsTransferring;
            }
        }

        /// <summary>
        /// Set only by the finished message, so an aborted copy leaves it false.
        /// </summary>
        private bool _is_all_done = false;

        public bool IsComplete
        {
            get { return _is_all_done; }
        }

        public bool Aborted { get { return _aborted; } }

        private string _error_message = null;

        public string ErrorMessage
        {
            get
            {
                return _error_message;
            }
        }


        internal string ServiceName
        {
            get { return _serviceName; }
        }

        /// <summary>
        /// Signalled by the aborted and finished messages and by Dispose, and never reset, so any
        /// wait after that returns at once.
        /// </summary>
        private volatile ManualResetEvent TransferCompleteEvent = new ManualResetEvent(false);

        public void WaitUntilFinished()
        {
            TransferCompleteEvent.WaitOne();
        }

        /// <summary>
        /// Returns false if the timeout passes before the copy finishes, aborts or is disposed.
        /// </summary>
        public bool WaitUntilFinished(TimeSpan timeout)
        {
            return TransferCompleteEvent.WaitOne(timeout);
        }

        public DatasetCopyToNamespaceOperation(DatasetHandle dsSource, DatasetHandle dsDestination, string namespaceName)
        {
            _namespaceName = namespaceName;
            _dsSource = dsSource;
            _dsDestination = dsDestination;

            _dataHandleTobeCopied = new DataHandle[0] { };
            _cm = CommunicationManager.Instance;
            ArgMap copyTracePayload = new ArgMap();

            // The name joins the process name, the text BVDatasetCopyService, the process id and
            // the counter: a process App with id 42 on its third operation gives
            // AppBVDatasetCopyService423.
            lock (_serviceNameLock)
            {
                System.Threading.Interlocked.Increment(ref _serviceNum);
                _serviceName = _getServiceNameBase + _serviceNum.ToString();
            }

            _cm.AddService(_serviceName, GetServiceHandler);

            //just make sure the namespace service has finished starting up...
            ArgMap p = new ArgMap();

            p.AddNewServiceName(_serviceName);
            // Waits up to 30000 ms for the newly added service to report ready, and the
            // constructor throws if it does not.
            bool bResult = CommunicationDirectory.WaitForServiceReady(_serviceName, "service", 30000);

            if (!bResult)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NamespaceServiceStartupFailure, "Service failed to start up for Dataset Copy operation");
            }
        }

        ~DatasetCopyToNamespaceOperation()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed;
        /// <summary>
        /// Runs its cleanup once, under lock(this). Only the explicit path unregisters the service
        /// and sets the event before disposing it, which releases threads blocked in
        /// WaitUntilFinished.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        _cm.RemoveService(_serviceName, GetServiceHandler);

                        TransferCompleteEvent.Set();
                        TransferCompleteEvent.Dispose();
                        TransferCompleteEvent = null;

                        _dataHandleTobeCopied = null;

                        _dataItemUnderCopied = null;

                        _dataItemCopiedList.Clear();
                        _dataItemCopiedList = null;
                    }
                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// Polls every 100 ms until the data manager is not busy, then sends the copy command to
        /// the service hosting the destination dataset. On an error reply it marks the operation
        /// aborted, keeps the message, disposes this object and rethrows the reply's exception.
        /// </summary>
        internal void StartCopy()
        {
            ArgMap p = new ArgMap();

            p.AddNewServiceName(_serviceName);
            p.AddName(_namespaceName);
            p.AddDatasetCopySourceDatasetHandle(_dsSource);
            p.AddDatasetCopyDestinationDatasetHandle(_dsDestination);
            p.AddCurrentProcessID();
            while (DataManagerClientProxy.DataManagerIsBusy)
            {
                Thread.Sleep(100);
            }
            ArgMap getResp = DataManagerClientProxy.CallDataManager(_dsDestination.GetHostingDataManagerService, "CopyDatasetToNamespaceCommand", p);

            if (getResp.ContainsError())
            {
                _aborted = true;
                _error_message = getResp.GetException().Message;
                Dispose(true);
                throw getResp.GetException();
            }
        }
   
        /// <summary>
        /// Does nothing once the copy has finished. Otherwise it sends the abort command
        /// asynchronously on a new thread and logs any failure instead of throwing it. Aborted is
        /// set only by the aborted message or by a failed StartCopy.
        /// </summary>
        public void Abort()
        {
            if (IsComplete)
                return;

            Thread cb = new Thread(delegate (object o)
            {
                try
                {
                    ArgMap p = new ArgMap();
                    p.AddThreadID(_server_thread_id);
                    DataManagerClientProxy.CallDataManagerAsync(_dsDestination.GetHostingDataManagerService, "AbortCopyDatasetToNamespaceCommand", p, null, null);
                }
                catch (Exception exc)
                {
                    BenchVueLogger.Instance.Log("[DatasetCopyToNamespaceOperation: ServiceHandler] Error: Failed while aborting Trace copy : " + exc.Message);
                }
            });
            cb.Start();
        }

        /* 
         * Service Handler that processes the incoming commands from data service during the dataset copy and calculates data copy percentage.
         */
        private ArgMap GetServiceHandler(string svcPath, string opId, ArgMap payload)
        {
            ArgMap response = new ArgMap();
            // Once aborted, every later message is rejected with an exception, and its text
            // becomes ErrorMessage.
            if (_aborted)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.NamespaceServiceStartupFailure, _error_message = "Dataset copy to namsepace was aborted.");
            }                
            
            switch (opId)
            {
                case "DatasetCopyToNamespaceStarted":
                    try
                    {
                        lock (this)
                        {
                            _copyStarted = true;
                            // Takes the full item list and the server thread id that the later
                            // abort and completion commands use.
                            _dataHandleTobeCopied = payload.GetDataHandleArray();
                            _server_thread_id = payload.GetThreadID();

                        }
                    }
                    catch (Exception exc)
                    {
                        _error_message = exc.Message;
                        throw new DataManagerException(exc);
                    }
                    break;
                case "DatasetCopyToNamespaceContinue":
                    try
                    {
                        lock (this)
                        {
                            _dataItemUnderCopied = payload.GetDataHandle();
                            _currentDataItemCopyPercentage = payload.GetPercentComplete();

                            // An item counts as copied only when its own progress reaches 100.
                            // Tracking items by name keeps repeated final reports from pushing
                            // PercentFinished up.
                            if ( _currentDataItemCopyPercentage >= 100 && !_dataItemCopiedList.Contains(_dataItemUnderCopied.Name) )
                            {
                                _dataItemCopiedList.Add(_dataItemUnderCopied.Name);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        _error_message = exc.Message;
                        throw new DataManagerException(exc);
                    }
                    break;
                case "DatasetCopyToNamespaceAborted":
                    //data manager notification of an abort...
                    _aborted = true;

                    // Only an abort that carries an error sends the abort command back and records
                    // the error; in every case waiters are released below.
                    if (payload.ContainsError())
                    {
                        ArgMap p = new ArgMap();

                        p.AddThreadID(_server_thread_id);
                        // Started on a separate thread, so the handler returns without waiting for
                        // this call.
                        Thread bt = new Thread(delegate (object o)
                        {
                            try
                            {
                                DataManagerClientProxy.CallDataManager(_dsDestination.GetHostingDataManagerService, "AbortCopyDatasetToNamespaceCommand", p);
                            }
                            catch (Exception exc)
                            {
                                BenchVueLogger.Instance.Log("[DatasetCopyToNamespaceOperation: ServiceHandler] Error : Exception caught in while notifying backend service for copy abort operation :" + exc.Message);
                            }
                        });
                        bt.Start();
                        _error_message = payload.GetException().Message;
                    }
                    TransferCompleteEvent.Set();
                    break;
                case "DatasetCopyToNamespaceFinished":
                    // Waiters are released before the completion command is sent. That command
                    // goes out on a separate thread after polling every 100 ms until the data
                    // manager is not busy.
                    _is_all_done = true;
                    TransferCompleteEvent.Set();

                    ArgMap pf = new ArgMap();
                    pf.AddThreadID(_server_thread_id);
                    Thread bf = new Thread(delegate (object o)
                    {
                        try
                        {
                            while (DataManagerClientProxy.DataManagerIsBusy)
                            {
                              Thread.Sleep(100);
                            }

                            DataManagerClientProxy.CallDataManager(_dsDestination.GetHostingDataManagerService, "CompletedCopyDatasetToNamespaceCommand", pf);
                        }
                        catch (Exception exc)
                        {
                            BenchVueLogger.Instance.Log("[DatasetCopyToNamespaceOperation: ServiceHandler] Error : Exception caught in while notifying backend service for copy dataset finished operation :" + exc.Message);
                        }
                    });
                    bf.Start();
                    break;
                default:
                    // Unknown commands are not rejected: the message is recorded and an empty
                    // response is returned, as for the other commands.
                    _error_message = "Received an unknown command during a dataset to namespace copy operation.";
                    break;

            }
            return response;
        }
    }
}
