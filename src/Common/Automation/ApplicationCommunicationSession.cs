using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Diagnostics;
using System.Threading;

namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// Application communcation session for v3.1 and above automation apps
    /// </summary>
    public class ApplicationCommunicationSession : SimpleServiceBase
    {
        /// <summary>
        /// Session ID
        /// </summary>
        public string SessionId;
        /// <summary>
        /// Application channel name
        /// </summary>
        public string ApplicationChannelName;
        /// <summary>
        /// Operation ID
        /// </summary>
        public string OpId;
        /// <summary>
        /// Operation delegate
        /// </summary>
        public KCFServiceDelegate OperationDelegate;
        /// <summary>
        /// Operation Parameters
        /// </summary>
        public ServiceParameters OperationParameters;
        /// <summary>
        /// Result output
        /// </summary>
        public ArgMap Result;
        /// <summary>
        /// Application was cancelled or not
        /// </summary>
        public bool WasCancelled;
        /// <summary>
        /// Application is disposed or not
        /// </summary>
        public bool IsDisposed;
        /// <summary>
        /// Application session status flag
        /// </summary>
        public ApplicationCommunicationSessionStatus SessionStatus;

        /// <summary>
        /// Runs one delegate per ConfigureWork/StartSession pair.
        /// </summary>
        Thread _OperationWorker;
        /// <summary>
        /// Set when a run finishes. OnDispose waits on it.
        /// </summary>
        ManualResetEvent _OperationWorkerCompleted;

        /// <summary>
        /// Raised whenever a cancel reuest is made
        /// </summary>
        public event EventHandler CancelRequested;

        private void RaiseCancelRequested()
        {
            var handler = CancelRequested;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        /// <summary>
        /// Raised when the session is complete
        /// </summary>
        public event EventHandler SessionComplete;

        private void RaiseSessionComplete()
        {
            var handler = SessionComplete;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        /// <summary>
        /// Criteria used to determine if a session is (re)usable. True when it is ready to do work.
        /// </summary>
        public bool ReadyForWork = true;

        /// <summary>
        /// Application communication session
        /// </summary>
        public ApplicationCommunicationSession() : base("AppCommSession")
        {            
            _OperationWorkerCompleted = new ManualResetEvent(false);            

            // The service starts in the constructor, so GetResult, GetStatus and Cancel can be
            // reached under the session id before any work is queued.
            InitSession();
            
        }

        /// <summary>
        /// Initialize application Comunication session and attach callback for updates to Kingfisher server
        /// </summary>
        public void InitSession()
        {
            // Supported Operations
            AddSupportedOperation("AppSessionGetResult", HandleGetResult);
            AddSupportedOperation("AppSessionGetStatus", HandleGetStatus);
            AddSupportedOperation("AppSessionCancel", HandleCancel);

            StartInterop();
        }

        /// <summary>
        /// Queue up some work and configure the session
        /// </summary>
        /// <param name="channelName"></param>
        /// <param name="opId"></param>
        /// <param name="action"></param>
        /// <param name="parms"></param>
        public void ConfigureWork(string channelName, string opId, KCFServiceDelegate action, ServiceParameters parms)
        {
            // Reset so that Dispose waits for this new run.
            _OperationWorkerCompleted.Reset();
            // Marks the session busy. GetSession will not hand it out again until the run ends.
            ReadyForWork = false;
            WasCancelled = false;
            Result = null;

            // The session id is the service name, which is what
            // ApplicationCommunicationSessionProxy connects to.
            SessionId = _CommUniqueId;

            ApplicationChannelName = channelName;
            OperationDelegate = action;
            OperationParameters = parms;
            OpId = opId;
        }

        ArgMap HandleGetResult(ServiceParameters parms)
        {            
            // Null until the delegate has returned.
            return Result;
        }

        ArgMap HandleGetStatus(ServiceParameters parms)
        {
            Stopwatch sw = new Stopwatch();
            sw.Restart();
            ArgMap results = new ArgMap();
            AppStatusHelper.ToArgMap(SessionStatus, results);
            sw.Stop();
            BenchVueLogger.Instance.Log("[ApplicationCommunicationSession] HandleGetStatus took in ms: " + sw.ElapsedMilliseconds);
            return results;
        }

        ArgMap HandleCancel(ServiceParameters parms)
        {            
            // Cancel only sets a flag and raises an event. The delegate keeps running until it
            // notices. After it returns, the outcome is reported as Cancelled.
            WasCancelled = true;
            RaiseCancelRequested();
            return new ArgMap();
        }

        /// <summary>
        /// Start the session
        /// </summary>
        public void StartSession()
        {
            // Set before the thread starts, so a poll that arrives early sees a running session.
            SessionStatus = ApplicationCommunicationSessionStatus.Ok;
            
            _OperationWorker = new Thread(() =>
        {
            try
            {
                // Now invoke the passed in delegate
                WaitForSafePayload(OperationParameters);
                // Writing to the payload requires it to be writable, which is why
                // WaitForSafePayload runs first. The delegate can read its session id here.
                OperationParameters.Payload["AppSessionId"] = SessionId;

                Result = OperationDelegate(OperationParameters);

                // A run that ends after a cancel request is reported as Cancelled, even when it
                // finished normally.
                if (!WasCancelled)
                {
                    // Done
                    ReportProgress(ApplicationCommunicationSessionStatus.Done);
                }
                else
                {
                    ReportProgress(ApplicationCommunicationSessionStatus.Cancelled);
                }
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log("[ApplicationCommunicationSession] got exception while executing operation handler: {0} {1}", e.Message, e.StackTrace);

                // Report an error back
                try
                {
                    // A throw after a cancel request counts as Cancelled, not Bad.
                    if (!WasCancelled)
                    {
                        ReportProgress(ApplicationCommunicationSessionStatus.Bad);
                    }
                    else
                    {
                        ReportProgress(ApplicationCommunicationSessionStatus.Cancelled);
                    }
                }
                catch (Exception e2)
                {
                    BenchVueLogger.Instance.Log("[ApplicationCommunicationSession] Session failed unrecoverably: {0} {1}", e2.Message, e2.StackTrace);
                }
            }

            // Order matters. The final status has already been sent before ReadyForWork allows
            // reuse, and the completion event for Dispose is set last.
            RaiseSessionComplete();
            ReadyForWork = true;
            _OperationWorkerCompleted.Set();
        });

            _OperationWorker.Start();
        }

        /// <summary>
        /// Report current application staus to kingfisher server
        /// </summary>
        /// <param name="status">Current application staus</param>
        public void ReportProgress(ApplicationCommunicationSessionStatus status)
        {
            // Once disposed, nothing is sent and SessionStatus stays as it was.
            if (IsDisposed)
            {
                return;
            }

            // Set before sending, so a GetStatus poll gives the same answer as the push.
            SessionStatus = status;

            // A new proxy is made for each report and disposed after it.
            using (AppCommunicationChannelProxy channel = new AppCommunicationChannelProxy(ApplicationChannelName))
            {
                channel.ReportProgress(status, Result);
            }
        }

        /// <summary>
        /// Set application IsDisposed flag and dispose application communication session
        /// </summary>
        protected override void OnDispose()
        {
            // Set first, so a run that ends while Dispose waits sends no further reports.
            IsDisposed = true;

            // Waits at most 30 s for a running operation before the service is closed.
            _OperationWorkerCompleted.WaitOne(30000);

            base.OnDispose();
        }

        private void WaitForSafePayload(ServiceParameters parms)
        {
            // There could be a race condition during shutdown. We have already closed the comm channel so we don't have to worry about getting a new request - 
            // However there might still be an existing message being processed by service handler, which could then try to write to this payload object while we are closing the service
            // so let's just conservatively retry this for a while.

            // Retry up to five times
            int waitCount = 0;
            // Sleeps 0, 10, 20, 30 and 40 ms, about 100 ms in all, before giving up.
            while (parms.Payload.IsReadOnly && waitCount < 5)
            {
                Thread.Sleep(waitCount * 10);
                waitCount++;
            }

            if (parms.Payload.IsReadOnly)
            {
                // Thrown on the worker thread. It is reported as Bad, or as Cancelled if a cancel
                // came in.
                throw new Exception("ServiceParameters payload is still readonly after five attempts to wait for it to be safe.");
            }
        }
    }
}
