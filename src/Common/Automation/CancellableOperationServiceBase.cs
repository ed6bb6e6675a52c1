/*
 * Runs registered operations as background sessions. Each request is handled on a thread-pool
 * thread: a pooled ApplicationCommunicationSession is taken (a ready one is reused, otherwise a
 * new one is added), set up with the caller's channel name and the registered delegate, and
 * started. The reply carries only the session id, while the operation runs on the session's own
 * thread and reports progress over that channel. Cancel requests that reach a session are raised
 * again here with the session attached. Disposal sets IsDisposed first so GetSession stops handing
 * out sessions, then disposes every pooled session.
 */
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// Service base that can process cancel requests
    /// </summary>
    public class CancellableOperationServiceBase : SimpleServiceBase
    {        
        /// <summary>
        /// Is Disposed or not
        /// </summary>
        public bool IsDisposed;
        
        /// <summary>
        /// Raised whenever a cancel request comes in
        /// </summary>
        public event EventHandler<ApplicationCommunicationSessionCancelRequestArgs> CancelRequested;

        /// <summary>
        /// Copying the delegate to a local first means an unsubscribe between the null check and
        /// the call cannot leave a null handler.
        /// </summary>
        private void RaiseCancelRequested(ApplicationCommunicationSession session)
        {
            var handler = CancelRequested;
            if (handler != null)
            {
                handler(this, new ApplicationCommunicationSessionCancelRequestArgs(session));
            }
        }   

        /// <summary>
        /// Guards the pool list in GetSession and DestroySessions, so sessions are not handed out
        /// while they are being disposed.
        /// </summary>
        private object _SessionLock = new object();
        private List<ApplicationCommunicationSession> _SessionObjects = new List<ApplicationCommunicationSession>();

        /// <summary>
        /// Create service for provided operation 
        /// </summary>
        /// <param name="dispName">Dispaly name</param>
        public CancellableOperationServiceBase(string dispName) : base(dispName)
        {
            
        }

        private ApplicationCommunicationSession GetSession()
        {
            lock (_SessionLock)
            {
                // Once disposal has begun, no session is returned; the request handler then
                // replies with an empty map.
                if (IsDisposed)
                {
                    return null;
                }

                // Take a look for unused sessions and return that if it is available
                for (int i = 0; i < _SessionObjects.Count; i++)
                {
                    // A session sets ReadyForWork back to true at the end of its worker thread,
                    // after SessionComplete is raised, so only sessions whose last operation has
                    // finished are reused.
                    if (_SessionObjects[i].ReadyForWork)
                    {
                        // Marked busy before the lock is released, so no other request gets it.
                        _SessionObjects[i].ReadyForWork = false;
                        return _SessionObjects[i];
                    }
                }

                // The session's constructor starts its own interop service, and ConfigureWork
                // later uses that service's unique id as the SessionId.
                var session = new ApplicationCommunicationSession();
                session.ReadyForWork = false;
                _SessionObjects.Add(session);

                session.CancelRequested += Session_CancelRequested;
                session.SessionComplete += Session_SessionComplete;

                return session;
            }
        }

        /// <summary>
        /// Handle the requested service
        /// </summary>
        /// <param name="svcParms">Service parameters</param>
        protected override void OnServiceHandler(ServiceParameters svcParms)
        {         
            ThreadPool.QueueUserWorkItem((obj) =>
            {
                ArgMap responseMap = null;
                try
                {
                    // Only registered operations get a session; any other id falls through and is
                    // answered with a null map.
                    if ((svcParms.OperationId != null) && (_SupportedOperations.ContainsKey(svcParms.OperationId)))
                    {
                        // This is for background operations
                        var channelName = svcParms.Payload.GetString("AppCommunicationChannelName");
                        // Returns null only after disposal has begun.
                        var session = GetSession();

                        if (session == null)
                        {
                            // A reply is sent only while the remote connection is up; otherwise
                            // the request is left unanswered.
                            if (RemoteConnection.IsConnected())
                            {
                                svcParms.ResponseCallback(new ArgMap(), null);
                            }
                            return;
                        }

                        // ConfigureWork keeps svcParms for the worker, and StartSession runs the
                        // delegate on a dedicated thread, so this handler replies without waiting
                        // for the operation.
                        session.ConfigureWork(channelName, svcParms.OperationId, _SupportedOperations[svcParms.OperationId], svcParms);
                        session.StartSession();

                        responseMap = new ArgMap();
                        // CancellableAppCommChannel.CallWait reads this key and throws if it is
                        // missing, then waits for progress reports or polls the session by this
                        // id.
                        responseMap["AppSessionId"] = session.SessionId;
                        if (RemoteConnection.IsConnected())
                        {
                            svcParms.ResponseCallback(responseMap, null);
                        }
                        return;
                    }
                    if (RemoteConnection.IsConnected())
                    {
                        svcParms.ResponseCallback(responseMap, null);
                    }
                }
                catch (Exception e)
                {
                    // The failure reply carries this message with a null map, whereas the base
                    // handler sends null for both.
                    string error = string.Format("Keysight BenchVue encountered exception {0} handling request {1}.", e.Message, svcParms.OperationId);
                    BenchVueLogger.Instance.Log(error);
                    if (RemoteConnection.IsConnected())
                    {
                        svcParms.ResponseCallback(null, error);
                    }
                }
            });

        }

        private void Session_SessionComplete(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// The sender is the session whose AppSessionCancel handler ran; it is passed on so
        /// subscribers know which operation to stop.
        /// </summary>
        private void Session_CancelRequested(object sender, EventArgs e)
        {
            var session = sender as ApplicationCommunicationSession;
            RaiseCancelRequested(session);
        }

        private void RemoveSession(ApplicationCommunicationSession session)
        {
            // Detaches the two handlers that GetSession attached when it created the session.
            session.CancelRequested -= Session_CancelRequested;
            session.SessionComplete -= Session_SessionComplete;
        }

        /// <summary>
        /// Get Address
        /// </summary>
        /// <returns>Returns service address</returns>
        public ArgMap GetAddress()
        {
            return new ArgMap()
            {
                {"ServiceAddress", _CommUniqueId }
            };
        }

        /// <summary>
        /// Get address of service 
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        public static string AddressFromArgMap(ArgMap map)
        {
            // Reads the same key that GetAddress writes.
            return map.GetString("ServiceAddress", "");
        }

        /// <summary>
        /// Retrieve session object according to provided service parameter
        /// </summary>
        /// <param name="parms">Service parameters</param>
        /// <returns>Session</returns>
        public ApplicationCommunicationSession GetSession(ServiceParameters parms)
        {
            // StartSession writes the session's id into the payload before calling the delegate,
            // so an operation handler can find its own session here; the result is null when the
            // key is missing or no session matches.
            if (parms.Payload.ContainsKey("AppSessionId"))
            {
                var sessionId = parms.Payload.GetString("AppSessionId");

                return _SessionObjects.FirstOrDefault(s => s.SessionId == sessionId);
            }

            return null;
        }

        /// <summary>
        /// Destroy session 
        /// </summary>
        public void DestroySessions()
        {
            lock (_SessionLock)
            {
                foreach (var session in _SessionObjects)
                {
                    // Each session's dispose waits up to 30 seconds for its running operation, so
                    // this can block while holding the pool lock.
                    session.Dispose();
                }
            }
        }

        /// <summary>
        /// Dispose current session and disposed session flag is set to true
        /// </summary>
        protected override void OnDispose()
        {
            // Set before anything is closed so that GetSession refuses new work during teardown.
            IsDisposed = true;

            base.OnDispose();

            DestroySessions();

            if (_Service != null)
            {
                _Service.Close();
            }
        }
    }

    /// <summary>
    /// Event args for cancel request
    /// </summary>
    public class ApplicationCommunicationSessionCancelRequestArgs : EventArgs
    {
        /// <summary>
        /// Session object
        /// </summary>
        public ApplicationCommunicationSession Session;

        /// <summary>
        /// ApplicationCommunicationSessionCancelRequestArgs
        /// </summary>
        /// <param name="session">Session</param>
        public ApplicationCommunicationSessionCancelRequestArgs(ApplicationCommunicationSession session)
        {
            Session = session;
        }
    }
}
