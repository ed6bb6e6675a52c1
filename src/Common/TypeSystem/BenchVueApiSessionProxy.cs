/*
 * Connects to one session by its id and pushes test flow execution status to it. The notification
 * is sent with Call and no callbacks, so it is not awaited. Any exception from building or sending
 * it is logged rather than thrown, so a failed notification does not interrupt the caller.
 */
using System;
using Keysight.CommunicationsFabric.Protocol;
using System.Threading;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class BenchVueApiSessionProxy : ServiceProxyBase
    {
        private int _errorCode;
        private string _errorMessage;
        private ManualResetEvent _asyncEvent;
        private ArgMap _lastAsyncResult;
        public BenchVueApiSessionProxy(string sessionId)
        {
            // The session id itself is the connection target, so it is assigned before Connect.
            this.serviceCommUniqueId = sessionId;
            this.Connect();

            _asyncEvent = new ManualResetEvent(true);

        }

        public override void Dispose()
        {
            if (_asyncEvent != null)
            {
                _asyncEvent.Dispose();
                _asyncEvent = null;
            }
            base.Dispose();            
        }

        public void NotifyTestFlowSequenceExecutionStatus(TestFlowExecutionStatus status)
        {
            
            try
            {
                // The status is sent as its integer value.
                ArgMap args = new ArgMap()
                {
                    {"TestFlowSequenceExecutionStatus", (int)status}
                };

                resetErrors();
                Call<BenchVueApiSessionOperation>(() => BenchVueApiSessionOperation.NotifyTestFlowSequenceExecutionStatus, args);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.LogError("Error NotifyTestFlowSequenceExecutionStatus " + ex);
            }

        }
        private void resetErrors()
        {
            _errorCode = 0;
            _errorMessage = "";
            _lastAsyncResult = null;
        }

        private void asyncOperationSuccessCallback(ArgMap result)
        {
            _lastAsyncResult = result;

            if (result.ContainsKey("ErrorCode"))
                _errorCode = (int)result["ErrorCode"];

            if (result.ContainsKey("ErrorDescription"))
                _errorMessage = (string)result["ErrorDescription"];

            _asyncEvent.Set();
        }

        private void asyncOperationErrorCallback(string error)
        {
            _errorCode = -1;
            _errorMessage = error;
            _asyncEvent.Set();
        }
    }
}
