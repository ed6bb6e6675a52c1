using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;
using System.Threading;

namespace Keysight.BenchVue.DataManagerClientInterface
{
    /// <summary>
    /// Most DataManagerClient calls are synchronous unless otherwise stated.
    /// This class is used as a return type for functions that need to report progress(e.g. ExportData).
    /// After the client program calls the function, the progress can be queried using PercentComplete and the function can be cancelled using Cancel().
    /// </summary>
    public abstract class AsyncOperationBase
    {
        /// <summary>
        /// Shared by every instance in the process. The suffix it supplies keeps callback service
        /// names distinct.
        /// </summary>
        private static int _serviceNum = 0;
        private readonly string _getServiceNameBase;
        private ICommunicationManager _cm;
        private readonly string _serviceName;
        private readonly string _hostingServiceName;
        private volatile bool _aborted;
        private string _error_message;
        private volatile ManualResetEvent _transfer_complete_event;
        private volatile int _percent_complete;
        private bool _disposed;
        private static volatile object _name_lock = new object();
        private volatile System.Threading.ManualResetEvent _wait_for_abort_to_finish;

        public int PercentComplete
        {
            get => _percent_complete;
            set => _percent_complete = value;
        }

        /// <summary>
        /// Registers the callback service, sends the command, and throws if the first reply carries
        /// an error.
        /// </summary>
        internal AsyncOperationBase(string command, ArgMap command_initiation_payload, string hosting_service = "BenchVueDataManager")
        {
            // we can generate a unique serivice name to the BV application by combining process ID, process name and, a running number.
            // This id will be stable for the lifetime of this process
            _getServiceNameBase = System.Diagnostics.Process.GetCurrentProcess().ProcessName + "BVAsyncService" + System.Diagnostics.Process.GetCurrentProcess().Id;
            _transfer_complete_event = new ManualResetEvent(false);
            _wait_for_abort_to_finish = new ManualResetEvent(false);
            _hostingServiceName = hosting_service;

            _cm = CommunicationManager.Instance;


            // The services name must be unique so that when the DM decides to call us back, it knows which async operation it should service/report to
            // however, once the service is established and a (client)DM track is in place, there won't ever be messages destined for this particular async operation
            // again until the operation completes or aborts, at which point the service/track is removed entirely and no messages will be destined for that service/track anymore.
            // We use a lock here to get 2 async operations (that are happenning at the exact same time) to get unique ids
            lock (_name_lock)
            {
                System.Threading.Interlocked.Increment(ref _serviceNum);
                // For example, process "App" with id 42 and counter value 3 gives
                // "AppBVAsyncService423".
                _serviceName = _getServiceNameBase + _serviceNum.ToString();
            }
            _cm.AddService(_serviceName, BaseServiceHandler);

            // insert(append) the name of the callback service into the argument list of the incoming command
            // we do this after the AddService (above) so this way we can guarantee that the DM doesn't try to send messages to the service before its (ready) to recieve them
            command_initiation_payload.AddNewServiceName(_serviceName);
            command_initiation_payload.AddCurrentProcessID();


            // Polls every 100 ms with no timeout.
            while (DataManagerClientProxy.DataManagerIsBusy)
                Thread.Sleep(100);

            var old_reply = DataManagerClientProxy.CallDataManager(_cm, _hostingServiceName, command, command_initiation_payload);
            if (old_reply.ContainsError())
            {
                // The object is never returned after this throw, so the registered service is only
                // removed when the finalizer runs Shutdown.
                _aborted = true;
                _error_message = old_reply.GetException().Message;
                _transfer_complete_event.Set();
                throw old_reply.GetException();
            }
        }

        /// <summary>
        /// Cleans up only if Shutdown has not already run.
        /// </summary>
        ~AsyncOperationBase()
        {
            if (_disposed == false)
            {
                Shutdown();
                _wait_for_abort_to_finish.Dispose();
            }
        }

        /// <summary>
        /// The event is set before it is disposed, so current waiters are released. Setting
        /// _disposed makes later callbacks get empty replies.
        /// </summary>
        private void Shutdown()
        {
            _cm.RemoveService(_serviceName, BaseServiceHandler);
            _transfer_complete_event.Set();
            _transfer_complete_event.Dispose();
            _percent_complete = 100;
            _disposed = true;
        }

        /// <summary>
        /// Call this to wait until the operation is completely finished
        /// </summary>
        public void WaitUntilFinished()
        {
            // No timeout: this returns only on finalize, a reported error, or Shutdown.
            try
            {
                _transfer_complete_event.WaitOne();
            }
            catch (System.ObjectDisposedException) { }
        }

        public bool IsAsyncOperationCancelled
        {
            get => _aborted;
        }

        /// <summary>
        /// Call this to cancel an operation.  This call will be blocking until the background thread has finished with cancellation.
        /// </summary>
        public void Cancel()
        {
            // Nothing is sent from here. The wait ends only after the next callback reaches
            // BaseServiceHandler, which starts the finalize call whose completion sets
            // _wait_for_abort_to_finish.
            _aborted = true;
            _error_message = "Operation was cancelled";
            _wait_for_abort_to_finish.WaitOne();
        }

        /// <summary>
        /// The finalize call runs on a background thread so the handler can reply without waiting
        /// on the Data Manager. The catch covers only starting the thread.
        /// </summary>
        private void TellDataManagerWeAreDone()
        {
            try
            {
                new System.Threading.Thread(() =>
                {
                    ArgMap complete_payload = new ArgMap();
                    // we TellDM that the 'client' has finished so it can clean up the 'client' track
                    complete_payload.AddCurrentProcessID();    // tell the DM who we are
                    complete_payload.AddNewServiceName(_serviceName);          //tell the DM the service name(track identifier) for this async operation

                    while (DataManagerClientProxy.DataManagerIsBusy)
                        Thread.Sleep(100);

                    // call the the DM after our service has notified us that the transfer is complete and attach our process id to the message
                    DataManagerClientProxy.CallDataManager(_cm, _hostingServiceName, "BVAsyncCommandFinalize", complete_payload);
                    // This is set only after the finalize call returns, which releases Cancel.
                    _wait_for_abort_to_finish.Set();
                    return;
                })
                { IsBackground = true }.Start();
            }
            catch { }
        }

        /// <summary>
        /// The checks run in this order: disposed, then aborted, then a reported error, then the
        /// normal handler.
        /// </summary>
        private ArgMap BaseServiceHandler(string svcPath, string opId, ArgMap payload)
        {
            if (_disposed)
            {
                return new ArgMap();// we are already closed or closing, no need to return an error
            }

            if (_aborted)
            {
                //in this case we need to notify the client and get out
                var result = new ArgMap();
                result.AddException(new DataManagerException(DataManagerException.ErrorNumberEnum.ERROR_ASYNC_OPERATION_CANCELLED, "Cancelled"));
                new System.Threading.Thread(() =>
                {
                    TellDataManagerWeAreDone();
                    return;
                })
                { IsBackground = true, Priority = ThreadPriority.BelowNormal }.Start();
                Shutdown();
                return result;
            }

            // A reported error ends the operation. Shutdown removes the service and releases
            // WaitUntilFinished.
            if (payload.ContainsError())
            {
                _aborted = true;
                _error_message = payload.GetException().Message;
                TellDataManagerWeAreDone();
                Shutdown();
                return new ArgMap();
            }
            return ServiceHandler(svcPath, opId, payload);
        }

        /// <summary>
        /// This function is called every time there's an operation message with our returned servicename from DM (many times will occur during the transfer operation)
        /// </summary>
        /// <param name="svcPath"></param>
        /// <param name="opId"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        protected virtual ArgMap ServiceHandler(string svcPath, string opId, ArgMap payload)
        {
            ArgMap answer = new ArgMap();
            switch (opId)
            {
                // Other operation ids are ignored and get an empty reply.
                case "BVPercentComplete":
                    // The reported value is stored as it is, with no range check.
                    _percent_complete = payload.GetPercentComplete();
                    break;

                case "BVAsyncCommandFinalize":
                    // this is the operation completed callback, we just need to acknowledge it and cleanup
                    // transfer is done, notify the client thread and clean up async service
                    TellDataManagerWeAreDone();

                    if (payload.ContainsError())
                    {
                        _aborted = true;
                        _error_message = payload.GetException().Message;
                    }
                    // The value is forced to 100 even when the payload carried an error.
                    _percent_complete = 100;
                    _transfer_complete_event.Set();
                    break;
            }
            return answer;
        }
    }
}
