/*
 * Retrieves one large data item, or its metadata, from the hosting data manager in pieces, by
 * registering a uniquely named local service that the data manager calls back into. The
 * constructor registers that service and can wait until it is ready. A StartGet overload then asks
 * the data manager to begin pushing data to it. GetServiceHandler handles StartLongTransfer, then
 * a series of ContinueLongRetrieval chunks that it assembles into a bundle, and finally
 * FinishLongRetrieval or AbortLongRetrieval, both of which set the completion event. Callers poll
 * PercentFinished or IsComplete, or block on WaitUntilFinished, and then read Data, Aborted and
 * ErrorMessage.
 */
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Keysight.BenchVue.DataManagerClientInterface
{
    /// <summary>
    /// Class for calling BenchVue and getting large data (mostly used for waveforms.)
    /// </summary>
    public class LargeDataBufferGet : IDisposable
    {
        /// <summary>
        /// Counter shared by every instance in the process. It is appended to the name base so each
        /// instance registers a distinct service name, and it is incremented under _name_lock.
        /// </summary>
        private static int _serviceNum = 0;
        private static volatile object _name_lock = new object();
        /// <summary>
        /// Process name and process ID keep names from different processes apart, and the counter
        /// suffix separates instances within one process. For example, a process named App with ID
        /// 42 and counter 3 gives AppBVGetDataService423.
        /// </summary>
        private readonly string _getServiceNameBase = Process.GetCurrentProcess().ProcessName + "BVGetDataService" + Process.GetCurrentProcess().Id.ToString();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dh">The data handle to retrieve.</param>
        /// <param name="dataOnly">Whether to retrieve only the data and not the metadata.</param>
        public LargeDataBufferGet(DataHandle dh, bool dataOnly = false) : this(true)
        {
            // The chained internal constructor has already registered the service and waited for
            // it. The dataset handle is taken from dh only when dh is present. StartGet() and
            // Abort dereference _dh, so they need a non-null handle here.
            _data_only = dataOnly;
            if (dh != null)
            {
                _d = dh.Dataset;
            }

            _dh = dh;
        }

        private ICommunicationManager _cm;
        private readonly String _serviceName;

        /// <summary>
        /// The total starts at 1 so PercentFinished computes 0 by division before StartLongTransfer
        /// arrives. _index stays -1 until StartLongTransfer, which is how the continue and finish
        /// cases detect a call made out of order.
        /// </summary>
        private long _numItemsToReceive = 1;
        private long _index = -1;

        /// <summary>
        /// _theData holds finished items. _theItem and _theKey hold the item still being assembled
        /// from chunks, which moves into _theData only when the next item starts or the transfer
        /// finishes.
        /// </summary>
        private BVDataBundle _theData;
        private BVBundleItem _theItem;
        private string _theKey;

        /// <summary>
        /// Sum of the element counts of the received chunks. It is compared with _numItemsToReceive
        /// at finish.
        /// </summary>
        internal long _numItemsReceived = 0;

        private bool _aborted = false;

        /// <summary>
        /// Thread ID supplied by the data manager in StartLongTransfer. It is sent back in the
        /// AbortLongRetrieval and FinishLongRetrieval payloads.
        /// </summary>
        private int _server_thread_id;

        private bool _data_only;

        private DataHandle _dh;
        private DatasetHandle _d;
        /// <summary>
        /// Set on finish, abort, start failure and Dispose. Because it is a manual-reset event,
        /// every waiter is released and later waits return at once.
        /// </summary>
        private volatile ManualResetEvent TransferCompleteEvent = new ManualResetEvent(false);
        private bool _is_all_done = false;

        public string DataName
        {
            get
            {
                // Returns an empty string when no data handle was supplied.
                string key = "";
                if (_dh != null)
                {
                    key = _dh._key; ;
                }
                return key;
            }
        }


        /// <summary>
        /// Get the percent the transfer is completed, or 100 if it's all done.
        /// </summary>
        public int PercentFinished
        {
            get
            {
                // A zero total comes from StartLongTransfer with size 0 or from an abort, and in
                // that case the result depends only on completion. Otherwise 250 of 1000 gives
                // 100*250/1000 = 25. The multiplication is done first in long arithmetic, so the
                // fraction is not truncated to 0.
                if (_numItemsToReceive == 0)
                    return _is_all_done ? 100 : 0;
                return (int)(100 * _numItemsReceived / _numItemsToReceive);
            }
        }

        /// <summary>
        /// Returns whether or not the transfer is complete.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return _is_all_done;
            }
        }

        /// <summary>
        /// Block the calling thread until the transfer is complete.
        /// </summary>
        public void WaitUntilFinished()
        {
            // Blocks with no timeout. It returns after finish, abort, a failed StartGet or
            // Dispose.
            TransferCompleteEvent.WaitOne();
        }

        /// <summary>
        /// Block the calling thread until the transfer is complete or the timeout expires.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool WaitUntilFinished(TimeSpan timeout)
        {
            return TransferCompleteEvent.WaitOne(timeout);
        }

        /// <summary>
        /// Returns the data retrieved once the transfer is complete.
        /// </summary>
        public BVDataBundle Data
        {
            get
            {
                // Null before StartLongTransfer, after an abort clears it, and after Dispose.
                return _theData;
            }
        }

        /// <summary>
        /// Whether the transfer settled for BenchVue erroring out or
        /// the user manually aborting.
        /// </summary>
        public bool Aborted
        {
            get
            {
                return _aborted;
            }
        }

        private string _error_message;
        /// <summary>
        /// The error message if the transfer failed.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _error_message;
            }
        }

        internal string ServiceName
        {
            get
            {
                return _serviceName;
            }
        }

        /// <summary>
        /// Registers GetServiceHandler under a fresh name before any request goes to the data
        /// manager, so callbacks have a target. With wait false, readiness is not checked. With
        /// wait true, a service that is not ready within 30000 ms causes a DataManagerException.
        /// </summary>
        internal LargeDataBufferGet(bool wait, DataHandle dh = null)
        {
            _dh = dh;
            _cm = CommunicationManager.Instance;
            var map = new ArgMap();

            // Holding the lock makes the increment and the read of _serviceNum one step, so two
            // constructors cannot build the same name.
            lock (_name_lock)
            {
                Interlocked.Increment(ref _serviceNum);
                _serviceName = _getServiceNameBase + _serviceNum.ToString();
            }
            _cm.AddService(_serviceName, GetServiceHandler);  // This adds a new service that will handle large data transfers, which can take a while, hence the thread.

            map.AddNewServiceName(_serviceName);
            if (wait && !CommunicationDirectory.WaitForServiceReady(_serviceName, "service", 30000))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATA_MANAGER_SERVICE_DOESNT_EXIST,
                    "Service failed to start up for LargeDataBufferGet");
            }
        }

        /// <summary>
        /// Asks the hosting data manager to push the whole item, or only its data when _data_only
        /// is set, to this instance's service. It polls every 100 ms while the proxy reports the
        /// data manager busy. On an error reply it marks the instance aborted and sets the event
        /// before rethrowing, so threads in WaitUntilFinished are released.
        /// </summary>
        internal void StartGet()
        {
            ArgMap arg = new ArgMap();

            arg.AddNewServiceName(_serviceName);
            arg.AddDatasetHandle(_d);
            arg.AddDataHandle(_dh);
            arg.AddCurrentProcessID();

            while (DataManagerClientProxy.DataManagerIsBusy)
            {
                Thread.Sleep(100);
            }

            // Either call func to get any and all data, or only actual data from dataman (not metadata).
            if (_data_only)
                arg = DataManagerClientProxy.CallDataManager(_cm, _dh.GetHostingDataManagerService, "StartLongRetrievalJustTheData", arg);
            else
                arg = DataManagerClientProxy.CallDataManager(_cm, _dh.GetHostingDataManagerService, "StartLongRetrieval", arg);

            if (arg.ContainsError())
            {
                _aborted = true;
                _error_message = arg.GetException().Message;
                TransferCompleteEvent.Set();
                throw arg.GetException();
            }
        }

        /// <summary>
        /// Same flow as StartGet(), but it requests metadata attached to the data handle. The
        /// metadata is selected by the bundle key for metadata_type, by custom_key, or by both. A
        /// null argument is simply left out of the request.
        /// </summary>
        internal void StartGet(Type metadata_type, string custom_key)
        {
            ArgMap arg = new ArgMap();

            arg.AddNewServiceName(_serviceName);
            arg.AddDatasetHandle(_d);
            arg.AddDataHandle(_dh);
            if (metadata_type != null)
                arg.AddName(BVBundleItem.BundleKeyForClass(metadata_type));
            if (custom_key != null)
                arg.AddDataName(custom_key);
            arg.AddCurrentProcessID();

            while (DataManagerClientProxy.DataManagerIsBusy)
            {
                Thread.Sleep(100);
            }

            arg = DataManagerClientProxy.CallDataManager(_cm, _dh.GetHostingDataManagerService, "GetLargeMetadataFromData", arg);

            if (arg.ContainsError())
            {
                _aborted = true;
                _error_message = arg.GetException().Message;
                TransferCompleteEvent.Set();
                throw arg.GetException();
            }
        }

        /// <summary>
        /// Metadata variant for a variable. _d is replaced by the variable's dataset, and the
        /// request goes to the data manager hosting the variable. Abort and the finish reply still
        /// use _dh, so those paths need a data handle from construction.
        /// </summary>
        internal void StartGet(VarHandle v, Type metadata_type, string custom_key)
        {
            ArgMap arg = new ArgMap();

            arg.AddNewServiceName(_serviceName);

            _d = v.Dataset;
            arg.AddDatasetHandle(_d);
            arg.AddVarHandle(v);

            if (metadata_type != null)
                arg.AddName(BVBundleItem.BundleKeyForClass(metadata_type));
            if (custom_key != null)
                arg.AddDataName(custom_key);

            arg.AddCurrentProcessID();

            while (DataManagerClientProxy.DataManagerIsBusy)
            {
                Thread.Sleep(100);
            }

            arg = DataManagerClientProxy.CallDataManager(_cm, v.GetHostingDataManagerService, "GetLargeMetadataFromVar", arg);

            if (arg.ContainsError())
            {
                _aborted = true;
                _error_message = arg.GetException().Message;
                TransferCompleteEvent.Set();
                throw arg.GetException();
            }
        }

        /// <summary>
        /// Metadata variant for a dataset. The dataset parameter is sent in place of _d, and _d is
        /// left unchanged.
        /// </summary>
        internal void StartGet(DatasetHandle dataset, Type metadata_type, string custom_key)
        {
            ArgMap arg = new ArgMap();

            arg.AddNewServiceName(_serviceName);

            arg.AddDatasetHandle(dataset);
            if (metadata_type != null)
                arg.AddName(BVBundleItem.BundleKeyForClass(metadata_type));
            if (custom_key != null)
                arg.AddDataName(custom_key);

            arg.AddCurrentProcessID();

            while (DataManagerClientProxy.DataManagerIsBusy)
            {
                Thread.Sleep(100);
            }

            arg = DataManagerClientProxy.CallDataManager(_cm, dataset.GetHostingDataManagerService, "GetLargeMetadataFromDataset", arg);

            if (arg.ContainsError())
            {
                _aborted = true;
                _error_message = arg.GetException().Message;
                TransferCompleteEvent.Set();
                throw arg.GetException();
            }
        }

        /// <summary>
        /// Stop the transfer.
        /// </summary>
        public void Abort()
        {
            // Does nothing once finished. Otherwise it asks the data manager to abort the transfer
            // identified by the server thread ID, then spins until the handler's abort case, or
            // another path that sets _aborted, runs on the callback side.
            if (IsComplete) return;

            var payload = new ArgMap();
            payload.AddThreadID(_server_thread_id);
            DataManagerClientProxy.CallDataManager(_cm, _dh.GetHostingDataManagerService, "AbortLongRetrieval", payload);
            SpinWait.SpinUntil(() => { return _aborted; });  // wait until we get the abort, which will get here asynchronously.
            TransferCompleteEvent.Set();
        }

        /// <summary>
        /// Called through the communication manager for each message sent to this service, with
        /// opId selecting the step. Once the instance is aborted, every later message is rejected
        /// with an exception, and the throw also stores the message in _error_message.
        /// </summary>
        private ArgMap GetServiceHandler(string svcPath, string opId, ArgMap payload)
        {
            ArgMap result = new ArgMap();

            if (_aborted)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATA_MANAGER_SERVICE_DOESNT_EXIST, _error_message = "Data transfer was aborted.");
            }

            switch (opId)
            {
                case "StartLongTransfer":
                    // Resets state for a new transfer: the expected element count from the
                    // buffer-size field, a fresh bundle, the thread ID for later abort and finish
                    // calls, and a zeroed progress count. A payload read failure is rethrown as a
                    // DataManagerException with its message kept.
                    _index = 0;
                    try
                    {
                        _numItemsToReceive = payload.GetDataBufferSize();
                        _theData = new BVDataBundle();
                        _server_thread_id = payload.GetThreadID();
                        _numItemsReceived = 0;
                    }
                    catch (Exception e)
                    {
                        _error_message = e.Message;
                        throw new DataManagerException(e);
                    }
                    break;

                case "ContinueLongRetrieval":
                    if (_index == -1)  // if their didn't' call start first.
                    {
                        // Stop the DM transfer from a separate thread; waiting here would block the callback thread.
                        _aborted = true;
                        var abortPl = new ArgMap();
                        abortPl.AddThreadID(_server_thread_id);
                        new Thread(delegate (object o)
                        {
                            DataManagerClientProxy.CallDataManager(_cm, _dh.GetHostingDataManagerService, "AbortLongRetrieval", abortPl);
                        }).Start();
                        TransferCompleteEvent.Set();
                        _error_message = "Got a " + opId + " command before the transfer was initialized.";
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATA_MANAGER_LONG_RETRIEVAL_UNINITIALIZED, _error_message);
                    }
                    // A positive buffer size marks the first chunk of a new item. The previous
                    // item, if any, is moved into _theData, and a new item is created from this
                    // chunk with that allocation length. A size of 0 means the chunk is appended
                    // to the current item. For example, chunk sizes 3000, 0, 0 produce one item
                    // built from the first chunk plus two appends.
                    BVDataBundle newData = null;
                    try
                    {
                        newData = payload.GetDataBundle();
                        long bufSize = payload.GetDataBufferSize();
                        var firstItem = newData.First();

                        // handle special case of getting one unbroken primitive value that's longer than our transfer buffer (e.g., DH)
                        if (bufSize > 0)  // if non-zero, then this is first time resolving this item
                        {
                            if (_theItem != null)
                            {
                                _theData.Add(_theKey, _theItem);
                            }

                            _theItem = firstItem.Value.Clone((AllocLengthDataType)bufSize);
                            _theKey = firstItem.Key;
                        }
                        else
                        {
                            _theItem.Append(firstItem.Value);
                        }

                        // Progress counts only the first entry's elements, while _index advances
                        // by every element in the chunk. _index is only compared with -1.
                        _numItemsReceived += firstItem.Value.NumElements;
                        _index += newData.GetTotalElements();
                    }
                    catch (Exception e)
                    {
                        _error_message = e.Message;
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATA_MANAGER_LONG_RETRIEVAL_UNINITIALIZED, _error_message);  // if we didn't' initialize, then it'll bail.
                    }
                    finally
                    {
                        // The received bundle's contents are disposed after every chunk, whether
                        // the merge succeeded or failed.
                        if (newData != null)
                            newData.DisposeContents();
                    }

                    break;

                case "AbortLongRetrieval":
                    if (_is_all_done) break; // a completed transfer keeps its result
                    // Clears partial results and zeroes both counts, so Data is null and
                    // PercentFinished reports 0.
                    _aborted = true;

                    _theData = null;
                    _theItem = null;
                    _numItemsReceived = _numItemsToReceive = 0;

                    if (payload.ContainsError())
                    {
                        // On a separate thread, make sure the DM stops its transfer.
                        // on the same thread, the abort from the user causes the DM to wait for this thread to finish
                        // but we're waiting for it to clean itself up, hence the deadlock.
                        var pl = new ArgMap();
                        pl.AddThreadID(_server_thread_id);
                        Thread t = new Thread(delegate (object o)
                        {
                            DataManagerClientProxy.CallDataManager(_cm, _dh.GetHostingDataManagerService, "AbortLongRetrieval", pl);
                        });
                        t.Start();

                        _error_message = payload.GetException().Message;
                    }

                    TransferCompleteEvent.Set();
                    break;

                case "FinishLongRetrieval":
                    // A count mismatch or a missing start only records a message. The transfer is
                    // still marked complete, and whatever was assembled stays in Data.
                    if (_numItemsReceived != _numItemsToReceive)
                    {
                        _error_message = "Data retrieval finished before all of the data was received.";
                    }

                    if (_index == -1)  // if their didn't' call start first.
                    {
                        _error_message = "Got a " + opId + " command before the transfer was initialized.";
                    }

                    // The last item is added here because items move into _theData only when the
                    // next item starts.
                    if (_theItem != null)
                        _theData.Add(_theKey, _theItem);

                    // Completion is signalled before the acknowledgement is sent, so waiters can
                    // resume while the finish call is still in progress.
                    _is_all_done = true;
                    TransferCompleteEvent.Set();

                    ArgMap payload2 = new ArgMap();
                    payload2.AddThreadID(_server_thread_id);
                    while (DataManagerClientProxy.DataManagerIsBusy)
                    {
                        Thread.Sleep(100);
                    }

                    // Acknowledges the finish to the hosting data manager, using the server thread
                    // ID.
                    _cm.Call(_cm.ServiceNode, _dh.GetHostingDataManagerService, "FinishLongRetrieval", payload2);
                    break;

                default:
                    // An unknown operation records a message and still returns the empty result.
                    _error_message = "Received an unknown command during a long data retrieval.";
                    break;
            }

            return result;
        }

        #region IDisposable Support
        private bool _disposed = false;

        ~LargeDataBufferGet()
        {
        }

        /// <summary>
        /// Dispose of the data transfer object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of the data transfer object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose(false) does nothing. With disposing true, removing the service stops further
            // callbacks. The event is set before it is disposed so blocked waiters are released,
            // and all assembled data is disposed, which leaves Data null.
            if (_disposed) return;
            if (disposing)
            {
                _cm.RemoveService(_serviceName, GetServiceHandler);
                // get rid of managed resources
                TransferCompleteEvent.Set();
                TransferCompleteEvent.Dispose();

                if (_theData != null)
                    _theData.DisposeContents();
                _theData = null;

                if (_theItem != null)
                {
                    _theItem.Dispose();
                }
                _theItem = null;
                _disposed = true;
            }
        }
        #endregion
    }
}
