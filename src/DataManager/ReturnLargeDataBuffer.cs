/*
 * Streams a data bundle to a named communications service as a chunked long transfer. Start runs
 * on the caller's thread: it waits for the service, sizes chunks against free memory, and opens
 * the transfer with StartLongTransfer. It then sends every item in blocks through asynchronous
 * ContinueLongRetrieval calls, waits for all acknowledgements and sends FinishLongRetrieval. Start
 * and the acknowledgement callback share the sent and acknowledged block counters and an
 * auto-reset event, which together cap how many blocks are in flight. Abort sets a flag that each
 * check in the sending code copies into _has_been_aborted, and waits for that copy before telling
 * the service to abort.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Linq;
using System.Runtime;
using Keysight.BenchVue.DataManagerShared;
using System.Threading;

namespace Keysight.BenchVue.DataManager
{
    class ReturnLargeDataBuffer : IDisposable
    {
        /// <summary>
        /// Chunk size in bytes, starting at 1 MiB. Start may halve it down to 64 KiB when memory is
        /// short, and SendOneItemFromBundle divides it by the element size to get the number of
        /// elements per call.
        /// </summary>
        private int _max_buffer_transfer_size = 1048576;
        /// <summary>
        /// Items to send, grouped by key; each key maps to a list of bundle items.
        /// </summary>
        private Data.AppendableDataBundle _outgoing_data_list;
        /// <summary>
        /// Internal so that ReturnLargeVarBuffer can point each part at the service name returned
        /// for its sub-transfer before calling Start.
        /// </summary>
        internal string _serviceName;
        private int _receiver_process_id;
        /// <summary>
        /// Signalled by acknowledgements, errors and Abort to wake a sender blocked on flow
        /// control. Because it is an auto-reset event, a Set with no waiter stays pending, so the
        /// next WaitOne returns at once and the loop re-checks its condition.
        /// </summary>
        private volatile AutoResetEvent _wait_for_data_transfer_to_catch_up = new AutoResetEvent(false);
        /// <summary>
        /// Blocks handed to ContinueLongRetrieval, compared with blocks whose success callback has
        /// run; the difference is the number in flight.
        /// </summary>
        private volatile int _numBlocksSent;
        private volatile int _numBlocksAcked;
        /// <summary>
        /// Set when the transfer ends in any way: a normal finish, a failed start call, a send
        /// error, Abort or Dispose.
        /// </summary>
        public volatile ManualResetEvent TransferCompleteEvent = new ManualResetEvent(false);
        private int _threadId;
        /// <summary>
        /// Request to stop, set by Abort, errFunc or a send failure.
        /// </summary>
        private volatile bool _abort;
        /// <summary>
        /// Set by the sending code once it has seen _abort (each check assigns _abort to it) or has
        /// given up; Abort spins until this or _finished_normally is true.
        /// </summary>
        private volatile bool _has_been_aborted;
        private bool _finished_normally;
        private volatile bool _running;
        private DataManager _data_manager;
        private bool _disposed = false;

        public int receivingProcessId
        {
            get
            {
                return _receiver_process_id;
            }
        }
        public int threadId
        {
            get
            {
                return _threadId;
            }
        }
        private ReturnLargeDataBuffer(string service_name, int receivingProcessId, DataManager data_manager)
        {
            _serviceName           = service_name;
            _receiver_process_id   = receivingProcessId;
            _data_manager          = data_manager;
        }
        /// <summary>
        /// Builds the outgoing bundle from a snapshot of a Data object, passing justTheData to the
        /// snapshot call.
        /// </summary>
        public ReturnLargeDataBuffer(string service_name, bool justTheData, Data theDataObject, int receivingProcessId, DataManager data_manager) : this(service_name, receivingProcessId, data_manager)
        {
            _outgoing_data_list    = theDataObject.GetShallowDataSnapshot(justTheData);
        }
        public ReturnLargeDataBuffer(string service_name, BVDataBundle theItemsToReturn, int receivingProcessId, DataManager data_manager) : this(service_name, receivingProcessId, data_manager)
        {
            _outgoing_data_list    = new Data.AppendableDataBundle(theItemsToReturn);
        }
        ~ReturnLargeDataBuffer()
        {
            this.Dispose(true);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// TransferCompleteEvent is set before it is disposed, so threads waiting for completion
        /// are released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        if (_wait_for_data_transfer_to_catch_up != null)
                        {
                            _wait_for_data_transfer_to_catch_up.Dispose();
                            _wait_for_data_transfer_to_catch_up = null;
                        }
                        if(TransferCompleteEvent != null)
                        {
                            TransferCompleteEvent.Set();
                            TransferCompleteEvent.Dispose();
                            TransferCompleteEvent = null;
                        }
                    }
                    catch { }   // ignore any exceptions causing the dispose
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Zero when no bundle was set.
        /// </summary>
        public long GetTotalElements() 
        {
            if (_outgoing_data_list == null)
                return 0;

            return _outgoing_data_list.GetTotalElements();
        }
        /// <summary>
        /// Runs the whole transfer on the calling thread and returns when it is done, aborted or
        /// failed. A service error reply to StartLongTransfer is thrown to the caller; failures
        /// while sending are reported to the service with AbortLongRetrieval instead.
        /// </summary>
        public void Start()
        {
            // Lets Abort act; until this is set, Abort returns without doing anything.
            _running = true;

            var cm                      = CommunicationManager.Instance;

            // _has_been_aborted is set first because Abort, called here on this same thread, spins
            // until that flag is true and would otherwise never return. Abort then sends
            // AbortLongRetrieval from a new thread.
            if (!CommunicationDirectory.WaitForServiceReady(_serviceName, "service", 60000L))
            {
                _has_been_aborted = true;
                Abort();
                return;
            }

            // Probes whether about three chunk buffers fit in memory and halves the chunk size on
            // failure. The request is in megabytes: 1 + (3 × 1048576 >> 20) = 4 MB at first, 2 MB
            // at 512 KiB, and 1 MB from 256 KiB down. Halving stops at 64 KiB (1 MiB, 512, 256,
            // 128, then 64 KiB), which is used even if the probe still fails.
            bool not_too_big = true;
            do
            {
                try
                {
                    // The empty using statement reserves the memory and at once releases it;
                    // constructing the MemoryFailPoint is the check.
                    using (MemoryFailPoint memCheck = new MemoryFailPoint(1 + (_max_buffer_transfer_size * 3 >> 20))) ;
                }
                catch (NotImplementedException) { } // a runtime without MemoryFailPoint (Mono) cannot check
                catch (InsufficientMemoryException)
                {
                    not_too_big = false;
                    _max_buffer_transfer_size /= 2;
                    if (_max_buffer_transfer_size <= 64 * 1024)
                        not_too_big = true;
                }
            } while (!not_too_big);

            var argmap                  = new ArgMap();
            // Records the thread running the transfer; it is sent to the service and exposed
            // through threadId.
            _threadId                   = System.Threading.Thread.CurrentThread.ManagedThreadId;
            argmap.AddThreadID(this._threadId);
            // The service is told the total element count of the whole bundle before any block is
            // sent.
            argmap.AddDataBufferSize(this._outgoing_data_list.GetTotalElements());

            // Last point to stop before the service is told that a transfer is starting.
            if ((_has_been_aborted = _abort))
                return;

            try
            {
                // If this call throws, the transfer ends quietly: completion is signalled, no
                // abort is sent, and nothing is thrown.
                argmap                      = cm.CallWait(cm.ServiceNode, _serviceName, "StartLongTransfer", argmap);
            }
            catch
            {
                _has_been_aborted = true;
                TransferCompleteEvent.Set();
                return;
            }
            // A reply carrying an error stops the transfer by throwing, without sending
            // AbortLongRetrieval.
            if (argmap.ContainsError())
            {
                _has_been_aborted = true;
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.DM_LONG_RETRIEVAL_ABORTED, argmap.GetException().Message);
            }
            try
            {
                ContinueLongRetrieve();
                FinishLongRetrieve();
            }
            catch (Exception ex)
            {
                // Adds the exception to the reply from StartLongTransfer and sends that map as the
                // abort message; a failure of the abort call is ignored.
                _has_been_aborted = true;
                TransferCompleteEvent.Set();
                argmap.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.DM_LONG_RETRIEVAL_ABORTED, ex.Message));
                try
                {
                    cm.CallWait(cm.ServiceNode, _serviceName, "AbortLongRetrieval", argmap);
                }
                catch { }
            }
        }
        /// <summary>
        /// Sends every item of every key in bundle order. The sum of NumElements over a key's items
        /// is passed with the first item only and reset to 0 for the rest; for items of 100 and 50
        /// elements, the first carries 150.
        /// </summary>
        private void ContinueLongRetrieve()
        {
            foreach (var x in _outgoing_data_list)
            {
                long totalItemsInXArray = 0;
                foreach (BVBundleItem item in x.Value)
                    totalItemsInXArray += item.NumElements;
                foreach (BVBundleItem item in x.Value)
                {
                    // Polls every 100 ms until the data manager is not busy with memory
                    // management, sends one item, then starts memory management, so sending and
                    // memory management alternate item by item.
                    while(_data_manager.IsBusyWithMemoryManagement())
                    {
                        Thread.Sleep(100);
                    }
                    SendOneItemFromBundle(x.Key, item, totalItemsInXArray);
                    _data_manager.RunMemoryManagementThread();
                    totalItemsInXArray = 0;
                }
            }
        }

        /// <summary>
        /// Splits one item into blocks of at most items_per_call elements and sends each one
        /// asynchronously. For example, 8-byte elements with a 1 MiB chunk give 131072 per block,
        /// so 300000 elements go out as 131072, 131072 and 37856.
        /// </summary>
        private void SendOneItemFromBundle(string key, BVBundleItem item_to_send, long total_items_coming)
        {
            long total_items_to_send = item_to_send.NumElements;
            long first_item = 0;
            int items_per_call = _max_buffer_transfer_size / item_to_send.SizeOfOneElement;
            // An element larger than the chunk is still sent, one per block.
            if (items_per_call <= 0)
                items_per_call = 1;
            if ((_has_been_aborted = _abort))
                return;
            try
            {
                if ((_has_been_aborted = _abort))
                    return;
                while (total_items_to_send > 0)
                {
                    int items_to_send_now = (int)Math.Min(items_per_call, total_items_to_send);
                    var p = new ArgMap();
                    if (item_to_send.IsArray)
                    {
                        // Array items send the range from first_item to first_item +
                        // items_to_send_now; other items add themselves whole.
                        item_to_send.AddToArgMap(p, first_item, first_item + items_to_send_now);  
                    }
                    else
                    {
                        item_to_send.AddToArgMap(p);
                    }
                    // The key's total goes with the first block only.
                    if(total_items_coming != 0)
                    {
                        p.AddDataBufferSize(total_items_coming);
                        total_items_coming = 0;
                    }
                    // Flow control: while four or more blocks are unacknowledged, waits until
                    // cbFunc reports that at most one remains, or until an abort wakes it.
                    while (_numBlocksSent > _numBlocksAcked + 3)
                    {
                        _wait_for_data_transfer_to_catch_up.WaitOne();
                        if ((_has_been_aborted = _abort))
                            return;
                    }
                    if ((_has_been_aborted = _abort))
                        return;
                    // Call returns without waiting; cbFunc runs on success and errFunc on failure.
                    CommunicationManager.Instance.Call(CommunicationManager.Instance.ServiceNode, _serviceName, "ContinueLongRetrieval", p, cbFunc, errFunc);
                    _numBlocksSent++;
                    first_item += items_to_send_now;
                    total_items_to_send -= items_to_send_now;
                }
            }
            catch(Exception ex)
            {
                // Setting _abort makes the callbacks and Abort treat the transfer as stopped;
                // unlike errFunc, this path waits for the abort call to complete.
                _abort = true;
                _has_been_aborted = true;
                TransferCompleteEvent.Set();
                ArgMap argmap = new ArgMap();
                argmap.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.DM_LONG_RETRIEVAL_ABORTED, ex.Message));
                var cm = CommunicationManager.Instance;
                cm.CallWait(cm.ServiceNode, _serviceName, "AbortLongRetrieval", argmap);
            }    
        }

        /// <summary>
        /// Counts one acknowledgement and wakes the sender once at most one block is outstanding,
        /// for example 4 sent and 3 acknowledged. After an abort, acknowledgements are no longer
        /// counted.
        /// </summary>
        private void cbFunc(ArgMap p)
        {
            if (_abort)
                return;

            _numBlocksAcked++;
            if (_numBlocksSent <= _numBlocksAcked + 1)
            {
                _wait_for_data_transfer_to_catch_up.Set();
            }
        }
        /// <summary>
        /// Failure callback for a block: marks the transfer aborted, wakes a blocked sender so it
        /// sees the flag, and sends AbortLongRetrieval without waiting for a reply.
        /// </summary>
        private void errFunc(string errMsg)
        {
            _abort = true;
            _wait_for_data_transfer_to_catch_up.Set();
            ArgMap argmap = new ArgMap();
            argmap.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.DM_LONG_RETRIEVAL_ABORTED, errMsg));
            CommunicationManager.Instance.Call(CommunicationManager.Instance.ServiceNode, _serviceName, "AbortLongRetrieval", argmap);
        }
        /// <summary>
        /// Waits until every sent block is acknowledged; cbFunc wakes it at one outstanding block
        /// and again at zero, so the loop re-checks. _finished_normally is set before
        /// TransferCompleteEvent so an Abort arriving now returns early, and the finish message is
        /// sent without waiting.
        /// </summary>
        private void FinishLongRetrieve()
        {
            if ((_has_been_aborted = _abort))
                return;
            while (_numBlocksAcked < _numBlocksSent)
            {
                _wait_for_data_transfer_to_catch_up.WaitOne();
                if ((_has_been_aborted = _abort))
                    return;
            }
            ArgMap argmap = new ArgMap();
            _finished_normally = true;
            this.TransferCompleteEvent.Set();
            CommunicationManager.Instance.Call(CommunicationManager.Instance.ServiceNode, _serviceName, "FinishLongRetrieval", argmap);
        }
        /// <summary>
        /// Stops a running transfer. Returns at once if Start has not begun, the transfer has
        /// finished, or an abort is already under way.
        /// </summary>
        public void Abort()
        {
            if (!_running)
                return;

            if (_finished_normally)
                return;

            if (_abort)
                return;

            _abort = true;
            // Wakes a sender blocked on flow control so it sees _abort and sets _has_been_aborted.
            _wait_for_data_transfer_to_catch_up.Set();

            // Waits for the sending code to acknowledge the abort or to finish; if it finished, no
            // abort message is sent.
            SpinWait.SpinUntil(() => _has_been_aborted || _finished_normally);
            TransferCompleteEvent.Set();
            if (_finished_normally)
                return;

            // The abort message goes out on a new thread, so Abort returns without waiting for the
            // service; any error is ignored.
            Thread t = new Thread(delegate (object o)
            {
                try
                {
                    var argmap = new ArgMap();
                    CommunicationManager.Instance.CallWait(CommunicationManager.Instance.ServiceNode, _serviceName, "AbortLongRetrieval", argmap);
                }
                catch (Exception) { }
            });
            t.Start();
        }
    }
}
