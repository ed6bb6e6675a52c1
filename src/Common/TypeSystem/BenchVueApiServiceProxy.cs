/*
 * Wraps the bench API service's remote operations as blocking calls over the communications
 * fabric. The constructor finds the interop service through a short-lived application proxy, takes
 * its plugin name as the target id and connects before any call is made. Queries and simple
 * commands use CallWait and turn a non-zero ErrorCode in the reply into an exception. The sequence
 * operations send an asynchronous Call and block on a shared ManualResetEvent until a success or
 * error callback stores the code. Because that event and the error fields are shared, sequence
 * operations on one instance must not overlap.
 */
using System;
using Keysight.CommunicationsFabric.Protocol;


using System.Threading;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class BenchVueApiServiceProxy : ServiceProxyBase
    {
        private int _errorCode;
        private string _errorMessage;
        /// <summary>
        /// Starts signalled in the constructor; each sequence operation resets it before sending,
        /// and one of the two callbacks sets it again, which releases the waiting caller.
        /// </summary>
        private ManualResetEvent _asyncEvent;
        private ArgMap _lastAsyncResult;
        public BenchVueApiServiceProxy()
        {
            ApplicationInteropServiceProxy appProxy = new ApplicationInteropServiceProxy();
            InteropApplication apiService = appProxy.GetInteropService(InteropsServiceType.BenchApiServiceInterop, false);
            if (apiService == null)
            {
                throw new Exception("Unable to connect to shell.");
            }

            // The interop service's plugin name is assigned before Connect below, so the
            // connection targets the service found above.
            this.serviceCommUniqueId = apiService.PluginName;

            appProxy.Dispose();
            this.Connect();

            _asyncEvent = new ManualResetEvent(true);

        }

        public override void Dispose()
        {
            // Nulling the event after disposing it lets Dispose run more than once without
            // disposing the event twice.
            if (_asyncEvent != null)
            {
                _asyncEvent.Dispose();
                _asyncEvent = null;
            }
            base.Dispose();
        }

        public bool IsTestFlowRunning()
        {
            int returnErrorCode = 0;
            ArgMap args = new ArgMap();
            // The flag is returned as soon as the reply carries it, and the error code is only
            // read when the flag is absent. A reply with neither the flag nor a non-zero ErrorCode
            // falls through to the generic exception at the end.
            ArgMap result = base.CallWait<BenchVueApiServiceOperation>(() => BenchVueApiServiceOperation.IsTestFlowRunning, args);
            if (result.ContainsKey("IsTestFlowRunning"))
                return (bool)result["IsTestFlowRunning"];
            if (result.ContainsKey("ErrorCode"))
                returnErrorCode = (int)result["ErrorCode"];

            if (returnErrorCode != 0)
            {
                string errorDescription = "Unspecified Error";
                if (result.ContainsKey("ErrorDescription"))
                    errorDescription = (string)result["ErrorDescription"];

                throw new Exception(errorDescription);
            }
            throw new Exception("Something gone wrong !");
        }

        public void StartTestFlow()
        {
            int returnErrorCode = 0;
            ArgMap args = new ArgMap();
            
            ArgMap result = base.CallWait<BenchVueApiServiceOperation>(() => BenchVueApiServiceOperation.StartTestFlow, args);
            

            // Success is a reply with no ErrorCode or with ErrorCode 0; anything else throws with
            // the reply's ErrorDescription, or with "Unspecified Error" when there is none.
            if (result.ContainsKey("ErrorCode"))
                returnErrorCode = (int)result["ErrorCode"];

            if (returnErrorCode != 0)
            {
                string errorDescription = "Unspecified Error";
                if (result.ContainsKey("ErrorDescription"))
                    errorDescription = (string)result["ErrorDescription"];

                throw new Exception(errorDescription);
            }
            
        }

        public int ConnectWithAPIService(string sessionComId)
        {            
            int returnErrorCode = 0;
            ArgMap args = new ArgMap()
            {
                { "sessionComId", sessionComId }
            };
            ArgMap result = base.CallWait<BenchVueApiServiceOperation>(() => BenchVueApiServiceOperation.ConnectWithAPIService, args);

            if (result.ContainsKey("ErrorCode"))
                returnErrorCode = (int)result["ErrorCode"];

            if (returnErrorCode != 0)
            {
                string errorDescription = "Unspecified Error";
                if (result.ContainsKey("ErrorDescription"))
                    errorDescription = (string)result["ErrorDescription"];

                throw new Exception(errorDescription);
            }
            // Non-zero codes have already thrown above, so this always returns 0.
            return returnErrorCode;
        }

        public int DisconnectWithAPIService()
        {
            int returnErrorCode = 0;
            ArgMap args = new ArgMap();
            ArgMap result = base.CallWait<BenchVueApiServiceOperation>(() => BenchVueApiServiceOperation.DisconnectWithAPIService, args);

            if (result.ContainsKey("ErrorCode"))
                returnErrorCode = (int)result["ErrorCode"];

            if (returnErrorCode != 0)
            {
                string errorDescription = "Unspecified Error";
                if (result.ContainsKey("ErrorDescription"))
                    errorDescription = (string)result["ErrorDescription"];

                throw new Exception(errorDescription);
            }
            // As in ConnectWithAPIService, only 0 reaches this return.
            return returnErrorCode;
        }

        public int LoadTestFlowSequence(string filePath)
        {
            ArgMap args = new ArgMap()
            {
                { "SequenceFilePath", filePath }
            };

            resetErrors();

            // Reset must come before Call. If the reply arrived first and set the event, a later
            // Reset would clear it and WaitOne would never return.
            _asyncEvent.Reset();
            Call<BenchVueApiServiceOperation>(() => BenchVueApiServiceOperation.LoadTestFlowSequence, args,asyncOperationSuccessCallback,asyncOperationErrorCallback);
            // Waits with no time limit. The returned value is the reply's ErrorCode (0 when the
            // reply has none), or -1 when the error callback fired.
            _asyncEvent.WaitOne();
            return _errorCode;
        }

        public void CloseBenchVue()
        {
            ArgMap args = new ArgMap();
            
            // Sent without callbacks and not awaited, so no result or error from the close reaches
            // the caller.
            Call<BenchVueApiServiceOperation>(() => BenchVueApiServiceOperation.CloseBenchVue, args);
            
        }

        public int ValidateTestFlowSequence()
        {
            
            ArgMap args = new ArgMap();
            
            resetErrors();
    
            _asyncEvent.Reset();
            Call<BenchVueApiServiceOperation>(() => BenchVueApiServiceOperation.ValidateTestFlowSequence, args, asyncOperationSuccessCallback, asyncOperationErrorCallback);
            _asyncEvent.WaitOne();

            return _errorCode;
            

        }

        public int ExecuteTestFlowSequence()
        {
            ArgMap args = new ArgMap();

            resetErrors();

            _asyncEvent.Reset();
            Call<BenchVueApiServiceOperation>(() => BenchVueApiServiceOperation.ExecuteTestFlowSequence, args, asyncOperationSuccessCallback, asyncOperationErrorCallback);
            _asyncEvent.WaitOne();

            return _errorCode;
            
        }

        public int StopSequenceExecution()
        {
            ArgMap args = new ArgMap();

            resetErrors();

            _asyncEvent.Reset();
            Call<BenchVueApiServiceOperation>(() => BenchVueApiServiceOperation.StopSequenceExecution, args, asyncOperationSuccessCallback, asyncOperationErrorCallback);
            _asyncEvent.WaitOne();

            return _errorCode;
            
        }

        public int CloseTestFlow()
        {
            ArgMap args = new ArgMap();
            
            resetErrors();
            
            _asyncEvent.Reset();
            Call<BenchVueApiServiceOperation>(() => BenchVueApiServiceOperation.CloseTestFlow, args, asyncOperationSuccessCallback, asyncOperationErrorCallback);
            
            _asyncEvent.WaitOne();
            

            return _errorCode;
        }
        public int ExportSequenceData(string fileName, BenchInteropExportOptions exportType, BenchInteropExportTargets exportDestination )
        {
            // The two enum arguments are sent as their int values under keys named after their
            // types.
            ArgMap args = new ArgMap()
            {
                { "BenchInteropExportOptions", (int)exportType},
                { "BenchInteropExportTargets", (int)exportDestination},
                { "FileName", fileName }
            };

            resetErrors();

            _asyncEvent.Reset();
            Call<BenchVueApiServiceOperation>(() => BenchVueApiServiceOperation.ExportSequenceData, args, asyncOperationSuccessCallback, asyncOperationErrorCallback);
            _asyncEvent.WaitOne();

            return _errorCode;
            
        }
        /// <summary>
        /// Clears the previous operation's outcome, so a reply without ErrorCode leaves _errorCode
        /// at 0.
        /// </summary>
        private void resetErrors ()
        {
            _errorCode = 0;
            _errorMessage = "";
            _lastAsyncResult = null;
        }

        /// <summary>
        /// Runs when the service replies. It stores the whole reply and any ErrorCode or
        /// ErrorDescription, and it sets the event last, so the waiting method reads the code only
        /// after it has been written.
        /// </summary>
        private void asyncOperationSuccessCallback(ArgMap result)
        {
            _lastAsyncResult = result;

            if (result.ContainsKey("ErrorCode"))
                _errorCode = (int)result["ErrorCode"];

            if (result.ContainsKey("ErrorDescription"))
                _errorMessage = (string)result["ErrorDescription"];

            _asyncEvent.Set();
        }

        /// <summary>
        /// Runs when the call itself fails rather than the service reporting an error. -1 marks
        /// this case in the returned code, and setting the event keeps the caller from staying
        /// blocked.
        /// </summary>
        private void asyncOperationErrorCallback(string error)
        {
            _errorCode = -1;
            _errorMessage = error;
            _asyncEvent.Set();
        }
    }
}
