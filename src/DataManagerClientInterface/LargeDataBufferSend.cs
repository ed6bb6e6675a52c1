/*
 * Sends one large data bundle to the data manager in chunks from a background thread. The
 * constructor asks the data manager for a dedicated service and waits up to 30 seconds for it to
 * be ready. StartSend may run only once per instance: it sizes the chunk buffer against available
 * memory, opens the transfer, and starts a thread that runs ContinueSend and then FinishSend.
 * Chunks are sent asynchronously with a bounded backlog. cbFunc counts acknowledgements and wakes
 * the sender, while errFunc records an error and calls Abort. TransferCompleteEvent is set on
 * finish, abort or finalization.
 */
using System;

using Keysight.CommunicationsFabric.Protocol;
using System.Threading;
using System.Runtime;

using Keysight.BenchVue.DataManagerShared;


namespace Keysight.BenchVue.DataManagerClientInterface
{
    /// <summary>
    /// This class handles sending large values.
    /// </summary> 
    public class LargeDataBufferSend
    {
        private DataHandle _dataHandle;
        private BVDataBundle _data;
        private ICommunicationManager _cm;

        private const string _name = "LargeTransfer";
        private string _errMsg;
        private string _service_name;
        private bool _appending;
        /// <summary>
        /// Upper bound on bytes per chunk. StartSend halves it under memory pressure and lowers it
        /// to a smaller size returned by the data manager.
        /// </summary>
        private int _max_buffer_transfer_size = 1024 * 1024;  //1MB

        /// <summary>
        /// Auto-reset event the sending thread waits on, either when too many chunks are
        /// unacknowledged or when waiting for the final acknowledgements. cbFunc and errFunc set
        /// it.
        /// </summary>
        private volatile AutoResetEvent _wait_until_transfer_catches_up = new AutoResetEvent(false);
        /// <summary>
        /// Guards the reuse check, and pairs each _aborting check with its chunk or end call.
        /// Because Abort sets _aborting under the same lock, no chunk or end message is sent after
        /// the abort request.
        /// </summary>
        private volatile object _lock_object = new object();

        private volatile int _percent_complete; public int percentComplete { get { return _percent_complete; } }
        /// <summary>
        /// The sender thread increments _packets_sent after each chunk call, and cbFunc increments
        /// _packets_received on each reply. The difference between them is the number of
        /// unacknowledged chunks.
        /// </summary>
        private volatile int _packets_sent;
        private volatile int _packets_received;
        private long _total_items_to_send;
        private long _total_items_already_sent;

        private volatile bool _transfer_complete; public bool isComplete { get { return _transfer_complete; } }
        private volatile bool _aborting;
        private bool _transfer_is_initialized;
        private volatile ManualResetEvent TransferCompleteEvent = new ManualResetEvent(false);

        public string ErrorMessage { get { return _errMsg; } }

        /// <summary>
        /// Block the calling thread until the transfer is complete.
        /// </summary>
        public void WaitUntilFinished()
        {
            TransferCompleteEvent.WaitOne();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data_handle">The associated data handle to send this value to.</param>
        /// <param name="data">The value to send.</param>
        public LargeDataBufferSend(DataHandle data_handle, BVDataBundle data)
        {
            _cm = CommunicationManager.Instance;
            var payload = new ArgMap();

            payload.AddCurrentProcessID();

            // A null service name, or a service that is not ready within 30000 ms, throws before
            // the handle and data are stored.
            payload = DataManagerClientProxy.CallDataManager(_cm, "BenchVueDataManager", "CreateNewService", payload);
            _service_name = payload.GetNewServiceName();
            if (_service_name == null)
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATA_MANAGER_SERVICE_DOESNT_EXIST, "Couldn't get a new service for large data transfer.");
            }

            if (!CommunicationDirectory.WaitForServiceReady(_service_name, "service", 30000))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATA_MANAGER_COMMUNICATIONS_TIMEOUT_ERROR,
                    "Timeout waiting for the custom data manager service for large data transfer.");
            }

            _dataHandle = data_handle;
            _data = data;
            _percent_complete = 0;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~LargeDataBufferSend()
        {
            // Asks the data manager to close the service and swallows any failure, since an
            // exception escaping a finalizer ends the process. The completion event is set and
            // disposed in every case.
            try
            {
                var payload = new ArgMap();
                payload.AddNewServiceName(_service_name);
                var resultMap = DataManagerClientProxy.CallDataManager(_cm, "BenchVueDataManager", "CloseService", payload);

                _wait_until_transfer_catches_up.Dispose();
            }
            catch
            {
            }
            finally
            {
                TransferCompleteEvent.Set();
                TransferCompleteEvent.Dispose();
            }
        }

        /// <summary>
        /// Start sending the data.
        /// </summary>
        /// <param name="append">Whether or not to append the data to existing data with the same name.</param>
        /// <exception cref="DataManagerException"></exception>
        public void StartSend(bool append = false)
        {
            var payload = new ArgMap();

            // Holding the lock makes the check and the set one step, so two concurrent calls
            // cannot both start a transfer.
            lock (_lock_object)
            {
                if (_transfer_is_initialized)  // prevent objects from being re-used because they keep getting the same thread ID (thanks .NET)
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATA_MANAGER_DONT_REUSE_DATA_TRANSFER_OBJECT, "Attempt to re-use a LargeDataBufferSend object -- not allowed.  Make a new one instead.");
                }
                _transfer_is_initialized = true;
            }

            bool didMem = true;
            MemoryFailPoint mfp = null;
            _appending = append;

            // Probes for memory for three buffers, in megabytes. For a 1048576-byte buffer that is
            // (3*1048576)>>20 + 1 = 4 MB. On failure the buffer is halved and the probe retried.
            // Once it reaches 65536 bytes or less, the loop ends at that size even without a
            // successful probe. The fail point is only a check and is disposed immediately.
            do
            {
                try
                {
                    mfp = new MemoryFailPoint(1 + ((_max_buffer_transfer_size * 3) >> 20));  // in MB
                }
                catch (NotImplementedException) { } // a runtime without MemoryFailPoint (Mono) cannot check
                catch (InsufficientMemoryException)
                {
                    didMem = false;
                    _max_buffer_transfer_size = _max_buffer_transfer_size / 2;
                    if (_max_buffer_transfer_size <= 65536)
                    {
                        didMem = true;
                    }

                    if (mfp != null)
                    {
                        mfp.Dispose();
                    }
                    mfp = null;
                }
                finally
                {
                    if (mfp != null)
                        mfp.Dispose();
                }
            } while (!didMem);

            payload.AddDataHandle(_dataHandle);
            payload.AddAppendOption(append);
            payload.AddCurrentProcessID();
            payload = DataManagerClientProxy.CallDataManager(_cm, _service_name, "StartLongTransfer", payload);
            // A smaller nonzero reply lowers the chunk size. A zero or larger reply leaves the
            // local size unchanged.
            long transferSz = payload.GetDataBufferSize();
            if (transferSz != 0 && transferSz < _max_buffer_transfer_size)
            {
                _max_buffer_transfer_size = (int)transferSz;
            }

            _packets_sent = _packets_received = 0;
            _total_items_already_sent = 0;
            _errMsg = null;

            // The element total is read before the error check. The send thread starts only if the
            // start reply had no error.
            _total_items_to_send = _data.GetTotalElements();
            if (payload.ContainsError())
            {
                throw payload.GetException();
            }

            // StartSend returns immediately; callers use WaitUntilFinished or isComplete to learn
            // when the transfer ends.
            Thread sendThread = new Thread(delegate ()
                       {
                           ContinueSend();
                           FinishSend();
                       });
            sendThread.Start();
        }

        private void ContinueSend()
        {
            // Items are sent one at a time in bundle order, and an abort during one item stops the
            // loop before the next.
            foreach (var item in _data)
            {
                this.SendOneItemFromBundle(item.Value);

                if (_aborting)  // abort could've happened through error.
                    return;
            }
        }

        private void SendOneItemFromBundle(BVBundleItem item)
        {
            // Splits an item into packets of as many whole elements as fit the buffer. For
            // example, a 1048576-byte buffer with 8-byte elements gives 131072 elements per
            // packet, so 300000 elements go out as 131072, 131072 and 37856. An item that is not
            // an array is added without a range.
            long index = 0;
            long totalRemaining = item.NumElements;
            int numItemsInCurrentPacket = _max_buffer_transfer_size / item.SizeOfOneElement;

            if (numItemsInCurrentPacket <= 0)
                numItemsInCurrentPacket = 1;  // Can have packets bigger than the buffer size if 1 element exceeds the buffer size.

            try
            {
                while (totalRemaining > 0)
                {
                    if (_aborting)
                    {
                        return;
                    }

                    var payload = new ArgMap();
                    payload.AddDataHandle(_dataHandle);

                    int packetNumItems = (int)Math.Min(numItemsInCurrentPacket, totalRemaining);

                    if (item.IsArray)
                    {
                        item.AddToArgMap(payload, index, index + packetNumItems);
                    }
                    else
                    {
                        item.AddToArgMap(payload);
                    }

                    // error stuff should only be modified on callback thread... double parentheses to fix suppression warning.
                    while ((_packets_sent > _packets_received + 3) && _errMsg == null)
                    {
                        // Waits while more than three chunks are unacknowledged. cbFunc only sets
                        // the event once at most one chunk is outstanding, so with 7 sent the
                        // sender resumes when 6 have replied, or sooner on an error.
                        _wait_until_transfer_catches_up.WaitOne();
                    }

                    lock (_lock_object)
                    {
                        if (_aborting)
                        {
                            return;
                        }

                        // Polls every 100 ms while the proxy reports the data manager busy.
                        while (DataManagerClientProxy.DataManagerIsBusy)
                        {
                            Thread.Sleep(100);
                        }

                        // The call is asynchronous: its outcome arrives through cbFunc or errFunc,
                        // which is why the counters and _errMsg are checked rather than the return
                        // value.
                        var rv = _cm.Call(_cm.ServiceNode, _service_name, "ContinueLongTransfer", payload, cbFunc, errFunc);
                    }

                    totalRemaining -= packetNumItems;
                    _total_items_already_sent += packetNumItems;
                    // For example, 262144 of 1000000 elements sent gives 100*262144/1000000 = 26.
                    this._percent_complete = (int)(100 * _total_items_already_sent / _total_items_to_send);
                    _packets_sent++;

                    index += packetNumItems;

                    // error stuff should only be modified on callback thread
                    if (_errMsg != null && !_aborting)
                    {
                        // An error recorded by errFunc ends this item. The catch below converts it
                        // into an Abort unless one is already under way.
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.DATA_MANAGER_LONG_RETRIEVAL_UNINITIALIZED, _errMsg);
                    }
                }
            }
            catch
            {
                // Exceptions never leave the send thread. They end in Abort, which marks the
                // transfer complete and sets the event.
                if (!_aborting)
                    this.Abort();
            }
        }

        /// <summary>
        /// Cancel the transfer.
        /// </summary> 
        public void Abort()
        {
            // Only the first call sends AbortLongTransfer. A failure of that call is ignored, and
            // the transfer is marked complete and the event set either way.
            lock (_lock_object)
            {
                if (_aborting)
                {
                    return;
                }

                ArgMap payload = new ArgMap();

                _transfer_complete = true;
                _aborting = true;

                payload.AddDataHandle(_dataHandle);
                try
                {
                    payload = DataManagerClientProxy.CallDataManager(_cm, _service_name, "AbortLongTransfer", payload);
                }
                catch
                {
                }
                TransferCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Called once when the long transfer is finished.
        /// </summary>      
        public void FinishSend()
        {
            // Waits for all outstanding replies, stopping early on an error or an abort. It then
            // sends EndLongTransfer with the append option, and stores an error reply or exception
            // in ErrorMessage instead of throwing.
            if (_aborting)
            {
                return;
            }

            ArgMap payload = new ArgMap();

            while (_packets_received < _packets_sent && _errMsg == null && !_aborting)
            {
                _wait_until_transfer_catches_up.WaitOne();
            }

            _transfer_complete = true;

            payload.AddDataHandle(_dataHandle);

            lock (_lock_object)
            {
                if (_aborting)
                {
                    return;
                }
                try
                {
                    payload.AddAppendOption(_appending);
                    payload = DataManagerClientProxy.CallDataManager(_cm, _service_name, "EndLongTransfer", payload);
                    if (payload.ContainsError())
                    {
                        _errMsg = payload.GetException().Message;
                    }
                }
                catch (Exception ex)
                {
                    _errMsg = ex.Message;
                }
            }
            TransferCompleteEvent.Set();
        }

        /// <summary>
        /// Called for each chunk reply. It wakes the sender only when at most one chunk is
        /// outstanding, for example at 5 sent and 4 received.
        /// </summary>
        private void cbFunc(ArgMap result)
        {
            _packets_received++;
            if (_packets_sent <= _packets_received + 1)
                _wait_until_transfer_catches_up.Set();
        }

        /// <summary>
        /// The error is stored first and the sender is woken so its wait loops see _errMsg, then
        /// the transfer is aborted.
        /// </summary>
        private void errFunc(String errMsg)
        {
            _errMsg = errMsg;
            this._wait_until_transfer_catches_up.Set();
            this.Abort();
        }
    }
}
