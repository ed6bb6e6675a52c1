/*
 * Receives one variable from the data manager by hosting a uniquely named callback service that
 * the data manager drives. The public constructor registers the service and waits for it to be
 * ready, and StartGet then asks the data manager to begin the retrieval. The data manager calls
 * GetServiceHandler with StartLongVariableTransfer, then with sub-transfer operations that each
 * get a child receiver (LargeDataBufferGet for independent, dependent and metadata buffers, or a
 * nested LargeVariableBufferGet for each multidimensional item), and finally with
 * FinishLongVariableTransfer, which assembles VariableData. Callers block on WaitUntilFinished or
 * poll IsFinished and PercentFinished, and Abort or an abort callback ends the transfer early.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;
using AnArg = System.Collections.Generic.KeyValuePair<string, object>;
using ArgList = System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>>;
using ArgMap = Keysight.CommunicationsFabric.Protocol.ArgMap;

namespace Keysight.BenchVue.DataManagerClientInterface
{
    public class LargeVariableBufferGet
    {
        private const int NUM_MILLISECONDS_TO_WAIT = 60000;
        private ICommunicationManager _cm;
        readonly string _serviceName;
        BVMultidimensionalDataReadOnly _incomingData;
        BVDataBundle _theDependentData;
        BVDataBundle _theIndependentData;
        BVDataBundle _theMetadata;
        BVMultidimensionalDataReadOnly[] _theMultidimensionalData;
        bool _hasDependentData;
        bool _hasIndependentData;
        int _numMultidimensionalItems;
        int _multidimensionalItemIndex;
        LargeDataBufferGet _independentDataGet;
        LargeDataBufferGet _dependentDataGet;
        LargeDataBufferGet _metadataGet;
        LargeVariableBufferGet _multidimensionalDataGet;
        bool _aborted;
        /// <summary>
        /// Starts at 1 so that PercentFinished has a nonzero divisor before
        /// StartLongVariableTransfer reports the real size; an abort resets it to 1.
        /// </summary>
        long _numItemsToReceive = 1;
        /// <summary>
        /// Taken from the StartLongVariableTransfer payload and sent back on finish and abort so
        /// the data manager can identify this retrieval.
        /// </summary>
        int _server_thread_id;
        bool _data_only;
        bool _serviceRemoved;

        /// <summary>
        /// Shared by all instances; combined with the process name and id, it gives each instance
        /// its own service name, e.g. process "App" with id 1234 gets "AppBVGetVarService12341" for
        /// the first instance.
        /// </summary>
        private static int _serviceNum = 0;
        private static volatile object _name_lock = new object();
        private readonly string _getServiceNameBase = Process.GetCurrentProcess().ProcessName + "BVGetVarService" + Process.GetCurrentProcess().Id.ToString();
        private VarHandle _vh;
        /// <summary>
        /// Manual reset, so once set it stays set and every later WaitUntilFinished call returns at
        /// once.
        /// </summary>
        private volatile ManualResetEvent TransferCompleteEvent = new ManualResetEvent(false);
        private bool _isMultidimensional;
        private string _error_message;

        public void WaitUntilFinished()
        {
            // Waits with no timeout. The event is set by a finished or failed transfer, by an
            // abort, by Abort, or by the finalizer.
            TransferCompleteEvent.WaitOne();
        }
        /// <summary>
        /// WaitUntilFinished can return while this is still false, when assembling the result
        /// throws before VariableData is assigned; ErrorMessage then holds the message.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                return (_incomingData != null) || Aborted;
            }
        }
        public BVMultidimensionalDataReadOnly VariableData
        {
            get
            {
                return _incomingData;
            }
        }
        public bool Aborted
        {
            get
            {
                return _aborted;
            }
        }
        public string ErrorMessage
        {
            get
            {
                return _error_message;
            }
        }
        /// <summary>
        /// Progress is summed across all child receivers: item counts of the buffer receivers,
        /// element counts of multidimensional items already stored, and, recursively, the count of
        /// the nested receiver still in progress.
        /// </summary>
        long NumItemsReceived
        {
            get
            {
                long itemsReceived = 0;
                if (_independentDataGet != null)
                {
                    itemsReceived += _independentDataGet._numItemsReceived;
                }
                if (_dependentDataGet != null)
                {
                    itemsReceived += _dependentDataGet._numItemsReceived;
                }
                if (_theMultidimensionalData != null)
                {
                    foreach (var data in _theMultidimensionalData)
                    {
                        if (data != null)
                        {
                            itemsReceived += data.NumElements;
                        }
                    }
                }
                if (_multidimensionalDataGet != null)
                {
                    itemsReceived += _multidimensionalDataGet.NumItemsReceived;
                }
                if (_metadataGet != null)
                {
                    itemsReceived += _metadataGet._numItemsReceived;
                }
                return itemsReceived;
            }
        }
        /// <summary>
        /// A percent in the range of [0,100] of how much retrieving of data
        /// has completed.
        /// </summary>
        /// <returns>An integer in range [0,100].  If it is 100, all data has been retrieved.</returns>
        public int PercentFinished
        {
            get
            {
                // A reported size of zero yields 0 rather than a division by zero.
                if (_numItemsToReceive == 0)
                {
                    return 0;
                }
                // The 100L forces long arithmetic; e.g. 250 items received of 1000 gives 25000 /
                // 1000 = 25.
                return (int)((100L * NumItemsReceived) / _numItemsToReceive);
            }
        }

        /// <summary>
        /// Chains to the private constructor with wait set, so construction blocks until the
        /// callback service is ready or throws.
        /// </summary>
        public LargeVariableBufferGet(VarHandle vh, bool dataOnly = false) : this(true)
        {
            _data_only = dataOnly;
            _vh = vh;
        }

        /// <summary>
        /// Called with wait false for nested multidimensional receivers, which are created inside
        /// the handler while the data manager is calling back.
        /// </summary>
        LargeVariableBufferGet(bool wait)
        {
            _cm = CommunicationManager.Instance;
            var args = new ArgMap();
            RemoteConnection.Establish(null, _cm, args);
            // The increment and the read of the counter happen under one lock, so two instances
            // built at once cannot take the same number.
            lock (_name_lock)
            {
                Interlocked.Increment(ref _serviceNum);
                _serviceName = _getServiceNameBase + _serviceNum.ToString();
            }
            _cm.AddService(_serviceName, GetServiceHandler);
            // Waits up to 30000 ms for the service to report ready, then throws a
            // TestMeasCommunicationFailed error.
            if (wait && !CommunicationDirectory.WaitForServiceReady(_serviceName, "service", 30000))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.TestMeasCommunicationFailed, "Service failed to start up for LargeDataBufferGet");
            }
        }

        /// <summary>
        /// Sends this instance's service name, the variable handle and the process id; the data
        /// manager then calls back into GetServiceHandler. An error in the reply is thrown here.
        /// </summary>
        public void StartGet()
        {
            var args = new ArgMap();
            args.AddNewServiceName(_serviceName);
            args.AddVarHandle(_vh);
            args.AddCurrentProcessID();
            if (_data_only)
            {
                args = DataManagerClientProxy.CallDataManager(_cm, "BenchVueDataManager", "StartLongVariableRetrievalJustTheData", args);
            }
            else
            {
                args = DataManagerClientProxy.CallDataManager(_cm, "BenchVueDataManager", "StartLongVariableRetrieval", args);
            }
            if (args.ContainsError())
            {
                throw args.GetException();
            }
        }
        /// <summary>
        /// Removes the service if still registered and releases any thread blocked in
        /// WaitUntilFinished.
        /// </summary>
        ~LargeVariableBufferGet()
        {
            RemoveCallbackService();
            TransferCompleteEvent.Set();
        }
        /// <summary>
        /// The flag makes removal happen once, whichever of finish, abort or the finalizer gets
        /// here first.
        /// </summary>
        private void RemoveCallbackService()
        {
            if (!_serviceRemoved)
            {
                _serviceRemoved = true;
                _cm.RemoveService(_serviceName, GetServiceHandler);
            }
        }
        /// <summary>
        /// Blocks until the handler's abort case sets _aborted, so it returns only after the data
        /// manager calls back with AbortLongVariableRetrieval.
        /// </summary>
        public void Abort()
        {
            var args = new ArgMap();
            args.AddThreadID(_server_thread_id);
            DataManagerClientProxy.CallDataManager(_cm, "BenchVueDataManager", "AbortLongVariableRetrieval", args);
            SpinWait.SpinUntil(() => _aborted);
            TransferCompleteEvent.Set();
        }
        private ArgMap GetServiceHandler(string svcPath, string opId, ArgMap payload)
        {
            var retvalargs = new ArgMap();
            // Once aborted, every operation is answered with a DataTransferAborted error instead
            // of being handled.
            if (_aborted)
            {
                retvalargs.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.DataTransferAborted, "Variable transfer was aborted."));
                return retvalargs;
            }
            switch (opId)
            {
                case "StartLongVariableTransfer":
                    try
                    {
                        _isMultidimensional = payload.GetIsMultidimensional();
                        _numItemsToReceive = payload.GetDataBufferSize();
                        _hasDependentData = payload.GetHasDependentData();
                        _hasIndependentData = payload.GetHasIndependentData();
                        _numMultidimensionalItems = payload.GetNumMultidimensionalItems();
                        _server_thread_id = payload.GetThreadID();
                        // One slot per multidimensional item; the
                        // StartMultidimensionalDataTransfer calls and the finish fill them in
                        // order.
                        _theMultidimensionalData = new BVMultidimensionalDataReadOnly[_numMultidimensionalItems];
                        _multidimensionalItemIndex = 0;
                    }
                    catch (Exception e)
                    {
                        // DataManagerException is rethrown unchanged; any other exception is
                        // wrapped in one.
                        if (e is DataManagerException)
                        {
                            throw;
                        }

                        throw new DataManagerException(e);
                    }
                    break;
                case "StartIndependentDataTransfer":
                    try
                    {
                        // An empty payload gives the child a null handle. The child's service name
                        // is returned so the data manager sends the buffer to it.
                        _independentDataGet = new LargeDataBufferGet(false, payload.Count == 0 ? null : payload.GetDataHandle());
                        retvalargs.AddNewServiceName(_independentDataGet.ServiceName);
                    }
                    catch (Exception e)
                    {
                        // Failures are reported in the reply rather than thrown to the caller.
                        retvalargs.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.DataTransferAborted, e.Message));
                    }
                    break;
                case "StartDependentDataTransfer":
                    try
                    {
                        _dependentDataGet = new LargeDataBufferGet(false, payload.Count == 0 ? null : payload.GetDataHandle());
                        retvalargs.AddNewServiceName(_dependentDataGet.ServiceName);
                    }
                    catch (Exception e)
                    {
                        retvalargs.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.DataTransferAborted, e.Message));
                    }
                    break;
                case "StartVariableMetadataTransfer":
                    try
                    {
                        _metadataGet = new LargeDataBufferGet(false);
                        retvalargs.AddNewServiceName(_metadataGet.ServiceName);
                    }
                    catch (Exception e)
                    {
                        retvalargs.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.DataTransferAborted, e.Message));
                    }
                    break;
                // Each call stores the previous nested receiver's result before starting the next
                // one; with 3 items, the second and third calls fill slots 0 and 1, and the finish
                // fills slot 2.
                case "StartMultidimensionalDataTransfer":
                    try
                    {
                        if (_multidimensionalDataGet != null)
                        {
                            _theMultidimensionalData[_multidimensionalItemIndex++] = _multidimensionalDataGet.VariableData;
                        }
                        _multidimensionalDataGet = new LargeVariableBufferGet(false);
                        // Exceptions here are ignored, leaving the reply without a service name.
                        retvalargs.AddNewServiceName(_multidimensionalDataGet._serviceName);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "FinishLongVariableTransfer":
                    try
                    {
                        string indVarName = "";
                        string depVarName = "";
                        // When a dependent buffer is also present, its name replaces the one taken
                        // from the multidimensional data.
                        if (_multidimensionalDataGet != null)
                        {
                            _theMultidimensionalData[_multidimensionalItemIndex] = _multidimensionalDataGet.VariableData;
                            depVarName = _multidimensionalDataGet.VariableData.DependentDataName;
                        }
                        if (_dependentDataGet != null)
                        {
                            _theDependentData = _dependentDataGet.Data;
                            depVarName = _dependentDataGet.DataName;
                        }
                        if (_independentDataGet != null)
                        {
                            _theIndependentData = _independentDataGet.Data;
                            indVarName = _independentDataGet.DataName;
                        }
                        if (_metadataGet != null)
                        {
                            _theMetadata = _metadataGet.Data;
                        }
                        // The flag from StartLongVariableTransfer chooses between the per-item
                        // array and the single dependent buffer as the result's data.
                        if (_isMultidimensional)
                        {
                            _incomingData = new BVMultidimensionalDataReadOnly(_theMultidimensionalData, _theIndependentData, _theMetadata, depVarName, indVarName);
                        }
                        else
                        {
                            _incomingData = new BVMultidimensionalDataReadOnly(_theDependentData, _theIndependentData, _theMetadata, depVarName, indVarName);
                        }
                        var args = new ArgMap();
                        args.AddThreadID(_server_thread_id);
                        // Wait until data manager is not busy. The data manager may be busy receiving data that is
                        // not related to this variable retrieval.
                        while (DataManagerClientProxy.DataManagerIsBusy)
                        {
                            Thread.Sleep(100);
                        }
                        _cm.Call(_cm.ServiceNode, "BenchVueDataManager", "FinishLongVariableTransfer", args);
                        // The event is set before the service is removed, so waiters may resume
                        // while removal is still in progress.
                        TransferCompleteEvent.Set();
                        RemoveCallbackService();
                    }
                    catch (Exception e)
                    {
                        // Waiters are released and the message kept, but the service stays
                        // registered.
                        _error_message = e.Message;
                        retvalargs.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.DataTransferAborted, e.Message));
                        TransferCompleteEvent.Set();
                    }
                    break;
                case "AbortLongVariableRetrieval":
                    // Only the first abort callback acts; later ones change nothing.
                    if (!_aborted)
                    {
                        _aborted = true;
                        if (payload.ContainsError())
                        {
                            _error_message = payload.GetException().Message;
                        }
                        _theMultidimensionalData = null;
                        _theDependentData = null;
                        _theIndependentData = null;
                        _theMetadata = null;
                        _theMultidimensionalData = null;
                        _independentDataGet = null;
                        _dependentDataGet = null;
                        _metadataGet = null;
                        _multidimensionalDataGet = null;
                        _numItemsToReceive = 1;
                        // Setting _aborted earlier lets Abort's spin end; setting the event
                        // releases WaitUntilFinished.
                        TransferCompleteEvent.Set();
                        RemoveCallbackService();
                        // When the data manager reports an error, the abort is echoed back with
                        // the thread id and an exception carrying the reported message is thrown.
                        if (payload.ContainsError())
                        {
                            var args = new ArgMap();
                            args.AddThreadID(_server_thread_id);
                            DataManagerClientProxy.CallDataManager(_cm, "BenchVueDataManager", "AbortLongVariableRetrieval", args);
                            throw new DataManagerException(DataManagerException.ErrorNumberEnum.DataTransferAborted, "Error reported during data retrieval: " + payload.GetException().Message);
                        }
                    }
                    break;
                default:
                    // Any operation not listed above throws an Unknown error naming the operation.
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.Unknown, "Received an unknown command during a long variable data retrieval: " + opId);
            }
            return retvalargs;
        }
    }

}
