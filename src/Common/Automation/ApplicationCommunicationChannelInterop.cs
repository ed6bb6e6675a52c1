using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// Calling automation applications through KCF-interop
    /// </summary>
    public static class ApplicationCommunicationChannelFactory
    {
        /// <summary>
        /// Provided automation applciation communicate with the channel.
        /// </summary>
        /// <param name="appName">Pass the AppName</param>
        /// <param name="version">AppSDK version of automation app</param>
        /// <returns>CommunicationChannel accroding to version of app</returns>
        public static IApplicationCommunicationChannel GetCommunicationChannel(string appName, Version version)
        {
            // Only major and minor are compared, so 3.0, 3.0.0 and 3.0.1.0 are all v3.0 apps.
            // On .NET Framework a null version throws here.
            if (new Version(version.Major, version.Minor) <= new Version(3,0))
            {
                // Older apps only answer a plain blocking call and cannot be cancelled remotely.
                return new NonCancellableAppCommChannel(appName);
            }
            else
            {
                // Newer apps reply at once with a session id and report progress back to this
                // channel.
                return new CancellableAppCommChannel(appName);
            }
        }
    }
    
    /// <summary>
    /// Application communication channel for v2.0 and v3.0
    /// </summary>
    public class NonCancellableAppCommChannel : SimpleServiceBase, IApplicationCommunicationChannel, IDisposable
    {
        /// <summary>
        /// Application name
        /// </summary>
        public string ApplicationName;

        /// <summary>
        /// Communication name
        /// </summary>
        private string CommUniqueId;

        /// <summary>
        /// Raised when cancelling pending operation is completed.
        /// </summary>
        public event EventHandler CancelComplete;

        /// <summary>
        /// The handler is copied to a local first. An unsubscribe between the null check and the
        /// call then cannot leave a null delegate.
        /// </summary>
        private void RaiseCancelComplete()
        {
            var handler = CancelComplete;
            if (handler != null)
            {
                // No event data is passed. Subscribers get null as the args.
                handler(this, null);
            }
        }

        private object _Lock = new object();

        /// <summary>
        /// Application communication channel constructor
        /// </summary>
        /// <param name="appName">Application name</param>
        public NonCancellableAppCommChannel(string appName) : base("CommChannel")
        {
            CommUniqueId = _CommUniqueId;
            ApplicationName = appName;
        }

        /// <summary>
        /// Call the automation application and wait for the completion
        /// </summary>
        /// <param name="opId">Operation ID </param>
        /// <param name="parameters">Input parameters</param>
        /// <param name="timeout">Waiting time for provide updates</param>
        /// <returns>Output from automation app</returns>
        public ArgMap CallWait(string opId, ArgMap parameters, TimeSpan? timeout = null)
        {
            // Calls on one channel run one at a time. A second caller blocks until the first call
            // returns.
            lock (_Lock)
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                
                try
                {
                    // A new proxy is made for every call and disposed when the call returns or
                    // throws.
                    using (ServiceProxyBase serviceProxy = new ServiceProxyBase(ApplicationName,false))
                    {
                        return serviceProxy.CallWait(opId,parameters);
                    }
                }
                catch(Exception e)
                {
                    // The exception is logged and not rethrown. The caller sees a failure only as
                    // the null return below.
                    BenchVueLogger.Instance.Log("[ApplicationCommunicationChannel3] Exception in call wait: {0} {1}", e.Message, e.StackTrace);                    
                }
                sw.Stop();
            }
            // Reached only when the call threw.
            return null;
        }

        /// <summary>
        /// Cancel operation if the automation app is currently running
        /// </summary>
        public void CancelOperationInProgress()
        {
            // No cancel request goes to the app, and a running call keeps going until it returns.
            // The event is raised at once so that anyone waiting on cancel is not blocked.
            RaiseCancelComplete();    
        }
    }

    /// <summary>
    /// Application communication channel for v3.1 and above
    /// </summary>
    public class CancellableAppCommChannel : SimpleServiceBase, IApplicationCommunicationChannel, IDisposable
    {
        /// <summary>
        /// This is replaced every time a status worker starts, and cancelled and disposed when it
        /// stops. Access is guarded by _StatusWorkerLock.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource = null;
        /// <summary>
        /// Application name
        /// </summary>
        public string ApplicationName;

        /// <summary>
        /// Application status flag
        /// </summary>
        public ApplicationCommunicationSessionStatus ApplicationStatus;

        /// <summary>
        /// Result output
        /// </summary>
        public ArgMap Result;

        /// <summary>
        /// Communication channel name
        /// </summary>
        private string CommUniqueId;

        /// <summary>
        /// Raised when cancelling pending operation is completed.
        /// </summary>
        public event EventHandler CancelComplete;

        private void RaiseCancelComplete()
        {
            var handler = CancelComplete;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        /// <summary>
        /// The poll period of the status worker. A hung app can take longer to be noticed, because
        /// each poll may retry a 10 s status call 3 times.
        /// </summary>
        TimeSpan _StatusCheckInterval = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// The first short wait gives a fast operation time to push Done through the callback, so
        /// no poller is started.
        /// </summary>
        TimeSpan _InitialWait = TimeSpan.FromMilliseconds(100);

        private ApplicationCommunicationSessionProxy _CurrentSession;
        private string _CurrentSessionId;
        /// <summary>
        /// Guards the per-call state (session id, Result, ApplicationStatus). CallWait holds it for
        /// the whole wait.
        /// </summary>
        private object _Lock = new object();
        private object _StatusWorkerLock = new object();

        /// <summary>
        /// Set when a session ends as Done, Bad or Cancelled. It is reset at the start of every
        /// CallWait.
        /// </summary>
        ManualResetEvent _WaitToken;

        /// <summary>
        /// Application communication channel
        /// </summary>
        /// <param name="appName">Application name</param>
        public CancellableAppCommChannel(string appName) : base("CommChannel")
        {
            // The id comes from the base constructor: "CommChannel" plus a new GUID. The app is
            // given this name so it can report progress back.
            CommUniqueId = _CommUniqueId;
            ApplicationName = appName;

            // Starts unsignalled, so the first wait blocks until a session ends.
            _WaitToken = new ManualResetEvent(false);

            // The callback service is started in the constructor. It is already listening before
            // any call sends its name to an app.
            CreateCallbackServer();
        }    

        private void CreateCallbackServer()
        {
            if (CommUniqueId == null)
            {
                CommUniqueId = Guid.NewGuid().ToString();                                
            }
                        
            // This name must match the operation that AppCommunicationChannelProxy.ReportProgress
            // calls.
            AddSupportedOperation("AppCommunicationChannelReportProgress", HandleSessionProgressReport);
            StartInterop();
        }

        /// <summary>
        /// Handles progress pushed by the session. The result is stored before the status is
        /// handled. That way Result is already set when a Done status wakes CallWait, and GetResult
        /// needs no extra round trip.
        /// </summary>
        private ArgMap HandleSessionProgressReport(ServiceParameters parms)
        {
            try
            {
                CheckForResult(parms);

                // ParseStatus throws when the status key is missing. The exception is logged and
                // passed back to the service handler.
                HandleStatusCheckResult(AppStatusHelper.ParseStatus(parms.Payload));
                
                return new ArgMap();
            }
            catch(Exception e)
            {
                BenchVueLogger.Instance.LogException(e,"Session progress report");
                
                throw e;
            }
        }

        private void CheckForResult(ServiceParameters parms)
        {
            if (parms.Payload.ContainsKey("AppSessionResultKey"))
            {
                Result = parms.Payload.GetArgMap("AppSessionResultKey");                
            }
        }

        /// <summary>
        /// Uses the result pushed with the callback when there is one. Otherwise it asks the
        /// session service for it.
        /// </summary>
        private ArgMap GetResult()
        {
            if (Result != null)
            {
                return Result;
            }

            try
            {
                if (_CurrentSession == null)
                {
                    // A proxy is made here only if none exists yet for this call.
                    _CurrentSession = new ApplicationCommunicationSessionProxy(_CurrentSessionId);
                }

                return _CurrentSession.GetResult();
            }
            catch(Exception e)
            {
                BenchVueLogger.Instance.LogException(e,"GetResult");
                
                throw e;
            }            
        }

        /// <summary>
        /// TimeSpan.MaxValue means wait with no limit. It needs its own branch because WaitOne
        /// rejects a TimeSpan longer than Int32.MaxValue ms.
        /// </summary>
        private void WaitForSessionComplete(TimeSpan timeout)
        {
            if (timeout == TimeSpan.MaxValue)
            {
                _WaitToken.WaitOne();
            }
            else
            {
                _WaitToken.WaitOne(timeout);
            }
        }

        #region Status Check

        private void StartSessionStatusWorker()
        {
            // Any earlier worker is stopped first, so at most one poller runs for this channel.
            StopSessionStatusWorker();
            lock (_StatusWorkerLock)
            {               
                _cancellationTokenSource = new CancellationTokenSource();
                // The token is captured locally. The loop keeps watching its own token even after
                // the field is replaced or set to null.
                var cancellationToken = _cancellationTokenSource.Token;

                // Check if session is complete every X seconds
                Task worker = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        while(!cancellationToken.IsCancellationRequested)
                        {
                            // The app could have just crashed, in which case a timeout will be triggered here.                            
                            var status = _CurrentSession.GetStatus();

                            // The token is checked again under the lock. A status fetched just
                            // before a stop is then never applied after CleanUpSession.
                            lock (_StatusWorkerLock)
                            {
                                if (!cancellationToken.IsCancellationRequested)
                                {
                                    HandleHealthCheckResult(status);
                                }
                            }
                            Thread.Sleep(_StatusCheckInterval);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception, including a failed status call, ends polling for this
                        // session.
                        BenchVueLogger.Instance.LogException(e, "Session Worker");
                    }

                },cancellationToken);                
            }
        }

        private void StopSessionStatusWorker()
        {
            // Does nothing when no worker is running.
            lock (_StatusWorkerLock)
            {                
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }

            }            
        }

        /// <summary>
        /// Status pushed by the app. Every end state releases the waiter; Ok is only recorded.
        /// Cancelled also raises CancelComplete once cleanup is done.
        /// </summary>
        private void HandleStatusCheckResult(ApplicationCommunicationSessionStatus status)
        {
            // An end state stops the poller before it is recorded, so a poll that was under way
            // can't put Ok back over it.
            if (status != ApplicationCommunicationSessionStatus.Ok)
                StopSessionStatusWorker();
            ApplicationStatus = status;

            switch (status)
            {
                case ApplicationCommunicationSessionStatus.Bad:
                    BenchVueLogger.Instance.Log("[CancellableAppCommChannel.HandleStatusCheckResult] Got a BAD status!");
                    CleanUpSession();
                    break;
                case ApplicationCommunicationSessionStatus.Done:
                    CleanUpSession();                    
                    break;
                case ApplicationCommunicationSessionStatus.Cancelled:
                    CleanUpSession();
                    RaiseCancelComplete();                    
                    break;                
            }
        }

        /// <summary>
        /// Status from polling. Only Bad releases the waiter here. Done and Cancelled are recorded,
        /// and the wait ends when the matching progress callback arrives.
        /// </summary>
        private void HandleHealthCheckResult(ApplicationCommunicationSessionStatus status)
        {
            switch(status)
            {
                case ApplicationCommunicationSessionStatus.Bad:
                    BenchVueLogger.Instance.Log("[CancellableAppCommChannel.HandleHealthCheckResult] Got a BAD status!");
                    ApplicationStatus = status;
                    CleanUpSession();
                    break;
                case ApplicationCommunicationSessionStatus.Ok:
                case ApplicationCommunicationSessionStatus.Done:
                case ApplicationCommunicationSessionStatus.Cancelled:
                    ApplicationStatus = status;
                    break;
            }
        }

        private void CleanUpSession()
        {            
            // The poller is stopped before the waiter is released, so it cannot change the status
            // after CallWait wakes.
            StopSessionStatusWorker();
            _WaitToken.Set();            
        }

        #endregion

        /// <summary>
        /// Call the automation application and wait for the completion
        /// </summary>
        /// <param name="opId">Operation ID </param>
        /// <param name="parameters">Input parameters</param>
        /// <param name="timeout">Waiting time for provide updates</param>
        /// <returns>Output from automation app</returns>
        public ArgMap CallWait(string opId, ArgMap parameters, TimeSpan? timeout = null)
        {
            lock (_Lock)
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Reset before the request goes out. A Set left over from the previous session
                // must not end this wait early.
                _WaitToken.Reset();
                
                // Ok marks the session as running, which is the only state in which
                // CancelOperationInProgress sends a cancel.
                ApplicationStatus = ApplicationCommunicationSessionStatus.Ok;
                Result = null;
                _CurrentSession = null;

                if (timeout == null)
                {
                    timeout = TimeSpan.MaxValue;
                }

                ArgMap results = new ArgMap();
                
                if (parameters == null)
                {
                    parameters = new ArgMap();
                }

                // The caller's map is changed in place. The app reads this key to know where to
                // send progress reports.
                parameters["AppCommunicationChannelName"] = CommUniqueId;

                // Issue the request
                using(ServiceProxyBase serviceProxy = new ServiceProxyBase(ApplicationName,true))
                {
                    var resultParms = serviceProxy.CallWait(opId,parameters);
                    // The app's immediate reply carries only the session id. The real result
                    // arrives later.
                    _CurrentSessionId = resultParms.GetString("AppSessionId");

                    if (_CurrentSessionId == null)
                    {
                        throw new Exception("Failed to retrieve a valid communication session Id");
                    }
                }

                // Ensure that our service thread is up and running
                if (!MUtilities.WaitForServiceReady(CommUniqueId, 500))
                {
                    throw new Exception("Internal callback service failed to start properly");
                }

                // Wait just a bit - if the app is done it will tell us here
                WaitForSessionComplete(_InitialWait);                

                // Make sure that the service thread is still alive before we try anything
                if (MUtilities.WaitForServiceReady(CommUniqueId,500) == false)
                {
                    throw new Exception("Internal callback service died after initial wait");
                }

                // Done within the initial wait means the result came with the callback. No poller
                // is started.
                if (ApplicationStatus == ApplicationCommunicationSessionStatus.Done)
                {
                    results = GetResult();
                }
                else
                {
                    // A fresh proxy is made for each call and used for polling, cancel and, if
                    // needed, GetResult.
                    _CurrentSession = new ApplicationCommunicationSessionProxy(_CurrentSessionId);

                    StartSessionStatusWorker();
                    // Waits with no limit. The wait ends on a Done, Bad or Cancelled callback, or
                    // on Bad from the poller.
                    WaitForSessionComplete(TimeSpan.MaxValue);

                    if (ApplicationStatus == ApplicationCommunicationSessionStatus.Done)
                    {
                        results = GetResult();
                    }
                    else if (ApplicationStatus == ApplicationCommunicationSessionStatus.Cancelled)
                    {
                        // A cancelled session returns only ReturnCode 202, with no result data.
                        results["ReturnCode"] = AutomationConstant.AUTOMATION_CANCELLED;
                    }
                }

                sw.Stop();

                // A Bad session returns an empty map.
                return results;
            }
        }

        /// <summary>
        /// Cancel operation if the automation app is currently running
        /// </summary>
        public void CancelOperationInProgress()
        {
            // Does not take _Lock, which CallWait holds while it waits, so this can run from
            // another thread during a call. Completion comes back as a Cancelled callback, which
            // raises CancelComplete.
            if (ApplicationStatus == ApplicationCommunicationSessionStatus.Ok && _CurrentSession != null)
            {
                _CurrentSession.Cancel();
            }            
        }        
    }

    /// <summary>
    /// AppCommunicationChannel for BV and App interop
    /// </summary>
    public class AppCommunicationChannelProxy : ServiceProxyBase
    {        
        /// <summary>
        /// Create AppCommunicationChannelProxy
        /// </summary>
        /// <param name="channelName">Channel name</param>
        public AppCommunicationChannelProxy(string channelName) : base(channelName, true)
        {

        }

        /// <summary>
        /// Report updates from App to BV
        /// </summary>
        /// <param name="status">Current application status</param>        
        public void ReportProgress(ApplicationCommunicationSessionStatus status, ArgMap result = null)
        {
            // Status is always sent. The result is added only when given, so the channel can skip
            // a GetResult call.
            ArgMap parms = new ArgMap();
            AppStatusHelper.ToArgMap(status, parms);

            if (result != null)
            {
                parms["AppSessionResultKey"] = result;
            }

            // The operation name must match the one the channel registered. Each report waits up
            // to 30000 ms.
            this.Call("AppCommunicationChannelReportProgress", parms, null, null, 30000);
        }
    }
}
