/*
 * Wraps the link to one named remote service. The constructor stores the service name and, unless
 * that name contains "pathwave" in any letter case, runs Connect. Connect attaches connection
 * handlers, establishes the shared remote connection if needed, waits for the service to be ready,
 * and then starts tracking directory changes. After that, requests go through the communication
 * manager either asynchronously (Call) or blocking (CallWait), and ServiceUtility turns enum
 * constant expressions into operation and topic names. Subscriptions are recorded in Subscribers
 * so Dispose can undo them, and directory events keep IsServiceAvailable current and raise
 * ServiceAvailabilityChanged when it changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    ///<summary> Base proxy class for Connectivity Services</summary>
	public class ServiceProxyBase : IDisposable
    {
        /// <summary>
        /// Name of the remote service; it is the target of every call and readiness wait, and the
        /// name looked up on each directory change.
        /// </summary>
        protected string serviceCommUniqueId;
        protected string proxyName;

        /// <summary>
        /// Assigned only near the end of a successful Connect, so it is null before that.
        /// </summary>
        public ICommunicationManager cm;
        /// <summary>
        /// Signalled by RemoteConnection_OnConnect; EstablishRemoteConnection blocks on it, so
        /// Connect has to create it before establishing the connection.
        /// </summary>
        protected ManualResetEvent connectionAttemptCompleteEvent;

        /// <summary>
        /// Written only in Connect; CallWait and the subscription methods refuse to work while it
        /// is false.
        /// </summary>
        protected bool isConnected;
        /// <summary>
        /// Written by Connect from the readiness waits, and afterwards by commDir_OnDirChanged when
        /// the service appears in or disappears from the directory.
        /// </summary>
        protected bool isServiceAvailable;

        /// <summary>
        /// Only the progress logging in EstablishRemoteConnection checks this flag.
        /// </summary>
        public bool SuppressLogs = false; //this reduces some logging..good for motion server.

        /// <summary>
        /// Topic-to-handler record of active subscriptions that lets Dispose remove them; because
        /// it is keyed by topic, it holds one handler per topic, and it is null until Connect
        /// creates it.
        /// </summary>
        public Dictionary<string, SubscriberCallback> Subscribers;

        public string ServiceCommUniqueId
        {
            get
            {
                return serviceCommUniqueId;
            }
        }

        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
        }

        public bool IsServiceAvailable
        {
            get
            {
                return isServiceAvailable;
            }
        }

        /// <summary>
        /// Raised from commDir_OnDirChanged only when IsServiceAvailable actually changes value.
        /// </summary>
        public event EventHandler ServiceAvailabilityChanged;

        public ServiceProxyBase()
        {
        }
        /// <summary>
        /// A null id still goes through Connect. An id whose lower-cased form contains "pathwave"
        /// is left unconnected, so cm and Subscribers stay null until Connect is called explicitly.
        /// </summary>
        public ServiceProxyBase(string serviceCommUniqueId, bool suppresslogs=false)
            : this()
        {
            this.serviceCommUniqueId = serviceCommUniqueId;

            SuppressLogs = suppresslogs;
            if (serviceCommUniqueId == null || !serviceCommUniqueId.ToLower().Contains("pathwave"))
            {
                     Connect();
            }
        }

        /// <summary>
        /// Runs in a fixed order: event, handlers, connection, readiness, then cm, the directory
        /// hook and Subscribers. Every failure path throws before the last three are set.
        /// </summary>
        public void Connect()
        {
            proxyName = serviceCommUniqueId + "Proxy";

			// Must exist before EstablishRemoteConnection waits on it and before OnConnect can
			// fire, or the handler's Set would find null.
			connectionAttemptCompleteEvent = new ManualResetEvent(false);

            // The handlers are attached before the connection check, so an OnConnect raised during
            // Establish is not missed.
            RemoteConnection.OnConnect += new EventHandler<ConnectionStatusEventArgs>(RemoteConnection_OnConnect);
            RemoteConnection.OnConnectionStatusChanged += new EventHandler<ConnectionStatusEventArgs>(RemoteConnection_ConnectionStatusEvent);

            isConnected = RemoteConnection.IsConnected();
            if (!isConnected)
            {
                // Throws if OnConnect does not arrive within 30000 ms, so reaching the next line
                // means the link is up, and isConnected can be set without checking again.
                EstablishRemoteConnection(30000);  //30 sec timeout
                isConnected = true;
            }

            Stopwatch watch = new Stopwatch();
            watch.Start();

            // A readiness check that throws is treated the same as one that returns false.
            try
            {
                isServiceAvailable = WaitForServiceReady(serviceCommUniqueId, 30000);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.LogException(ex, "Exception waiting for service ready");
                isServiceAvailable = false;
            }
            watch.Stop();

            // On the first failure, the recovery is a second wait of up to 30000 ms. Only if that
            // also fails are extra diagnostics enabled and the constructor aborted with an
            // exception, leaving cm and Subscribers unset.
            if (!isServiceAvailable)
            {
                //if its not available, try to troubleshoot by attempting to record various diagnostics info
                // and also try retrying.
                BenchVueLogger.Instance.Log("[ServiceProxyBase.Constructor] isServiceAvailable is false, entering failure mode. *******************************");
                BenchVueLogger.Instance.Log("[ServiceProxyBase.Constructor] RemoteConnection.IsConnected == {0}", RemoteConnection.IsConnected());

                //try to recover to see if it works the second time
                BenchVueLogger.Instance.Log("[ServiceProxyBase.Constructor] Attempting to recover with a retry...");

                BenchVueLogger.Instance.Log("[ServiceProxyBase.Constructor] Retry sent, doing another wait for service ready...");
                // Reset before Start, so the logged time covers only the second wait.
                watch.Reset();
                watch.Start();

                try
                {
                    isServiceAvailable = WaitForServiceReady(serviceCommUniqueId, 30000);
                }
                catch (Exception ex)
                {
                    BenchVueLogger.Instance.Log("[ServiceProxyBase.Constructor] Exception waiting for second service ready {0} {1}", ex.Message, ex.StackTrace);
                    isServiceAvailable = false;
                }
                watch.Stop();

                BenchVueLogger.Instance.Log("[ServiceProxyBase.Constructor] Second wait for service ready complete after {0}ms, isServiceAvailable == {1}", watch.ElapsedMilliseconds, isServiceAvailable);
                if (!isServiceAvailable)
                {
                    BenchVueLogger.Instance.Log("[ServiceProxyBase.Constructor] Connection attempt failed, could not connect to Keysight BenchVue Connectivity Services.. StackTrace: " + System.Environment.StackTrace);
                    BenchVueLogger.Instance.Log("[ServiceProxyBase.Constructor] Kicking off a KF diagnose timeout on {0}", serviceCommUniqueId);
                    //for future debugging, always enable KF logs, logger will keep them disabled.
                    BenchVueLogger.EnableKingfisherLogs();

                    //During a timeout it will print to kf to check and add the service
                    MUtilities.DiagnoseTimeout(serviceCommUniqueId);
                    throw new Exception("Connection attempt failed, could not connect to Keysight BenchVue Connectivity Services.");
                }
            }

            // Reached only once the service reported ready.
            cm = CommunicationManager.Instance;

            // From here on, directory changes keep isServiceAvailable current; Dispose detaches
            // this handler.
            CommunicationDirectory.GetInstance().OnDirectoryChanged += new EventHandler<CommunicationDirectoryEventArgs>(commDir_OnDirChanged);

            // A repeat Connect replaces this map and attaches all three event handlers again.
            Subscribers = new Dictionary<string, SubscriberCallback>();
        }

        /// <summary>
        /// Attached in Connect and detached in Dispose; it takes no action on status changes.
        /// </summary>
        void RemoteConnection_ConnectionStatusEvent(object sender, ConnectionStatusEventArgs e)
        {
        }

        /// <summary>
        /// Releases the wait in EstablishRemoteConnection.
        /// </summary>
        void RemoteConnection_OnConnect(object sender, ConnectionStatusEventArgs e)
        {
            connectionAttemptCompleteEvent.Set();
        }

        /// <summary>
        /// Closes the wait handle, unsubscribes every recorded topic, and detaches the handlers
        /// that Connect attached.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                if (connectionAttemptCompleteEvent != null)
                {
                    connectionAttemptCompleteEvent.Dispose();
                    connectionAttemptCompleteEvent = null;
                }

                // Iterates over a copy because Unsubscribe removes entries from Subscribers, and
                // changing a Dictionary while enumerating it throws.
                foreach (KeyValuePair<string, SubscriberCallback> pair in new Dictionary<string, SubscriberCallback>(Subscribers))
                {
                    Unsubscribe(pair.Key, pair.Value);
                }

                // Removing with new delegate instances works because delegates compare equal by
                // target and method.
                RemoteConnection.OnConnect -= new EventHandler<ConnectionStatusEventArgs>(RemoteConnection_OnConnect);
                RemoteConnection.OnConnectionStatusChanged -= new EventHandler<ConnectionStatusEventArgs>(RemoteConnection_ConnectionStatusEvent);
                CommunicationDirectory.GetInstance().OnDirectoryChanged -= new EventHandler<CommunicationDirectoryEventArgs>(commDir_OnDirChanged);
            }
            catch (Exception ex)
            {
                // Any failure, including Unsubscribe throwing when not connected, skips the
                // remaining detach steps and is only logged.
                BenchVueLogger.Instance.LogError("Error unsubscribing " + ex.ToString());
            }
        }

        /// <summary>
        /// Needs connectionAttemptCompleteEvent from Connect. The event is never reset here, so
        /// once it is signalled, a later call returns immediately after Establish.
        /// </summary>
        public void EstablishRemoteConnection(int timeoutMS)
        {
            RemoteConnection.Establish();

            Stopwatch watch = new Stopwatch();
            watch.Start();

            if (!SuppressLogs)
            {
                BenchVueLogger.Instance.Log("[ServiceProxyBase.Connect] Starting to wait for connect...", watch.ElapsedMilliseconds);
            }

            // WaitOne returns false on timeout; for example, no OnConnect within timeoutMS = 30000
            // becomes an exception that carries the elapsed milliseconds.
            if (connectionAttemptCompleteEvent.WaitOne(timeoutMS) == false)
            {
                throw new Exception(string.Format("Unable to connect to the Keysight Connectivity Fabric after {0}ms", watch.ElapsedMilliseconds));
            }

            if (!SuppressLogs)
            {
                BenchVueLogger.Instance.Log("[ServiceProxyBase.Connect] Connected to Kingfisher after {0}ms", watch.ElapsedMilliseconds);
            }

            watch.Restart();
        }

        public void Close()
        {
            RemoteConnection.Close();
        }

        /// <summary>
        /// Passes this proxy's cm to MUtilities together with the service name and timeout.
        /// </summary>
        public bool WaitForServiceReady(string serviceName, long msecTimeout)
        {
            return MUtilities.WaitForServiceReady(serviceName, msecTimeout, cm);
        }

        /// <summary>
        /// Recomputes availability from the directory each time it changes, so IsServiceAvailable
        /// follows the service coming and going after Connect.
        /// </summary>
        void commDir_OnDirChanged(object sender, CommunicationDirectoryEventArgs e)
        {
            CommunicationDirectory csdw = (CommunicationDirectory)sender;
            bool fireServiceAvailableChangedEvent = false;

            IMServiceDescription serviceDescription = null;
            // A lookup that throws counts as the service being absent.
            try { serviceDescription = csdw.FindServiceByName(serviceCommUniqueId, "service"); }
            catch { }

            // Only transitions fire the event. For example, available=false with a found
            // description flips to true and fires, while available=true with a found description
            // changes nothing.
            if (isServiceAvailable == false && serviceDescription != null)
            {
                isServiceAvailable = true;
                fireServiceAvailableChangedEvent = true;
            }
            else if (isServiceAvailable == true && serviceDescription == null)
            {
                isServiceAvailable = false;
                fireServiceAvailableChangedEvent = true;
            }

            if (fireServiceAvailableChangedEvent == true && ServiceAvailabilityChanged != null)
            {
                ServiceAvailabilityChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Polls up to 20 times, 250 ms apart (about 5 s), for the proxy to be connected and the
        /// service available, and throws SERVICE_NOT_AVAILABLE if that never happens. Within this
        /// code, only commDir_OnDirChanged can change IsServiceAvailable between passes, and only
        /// Connect sets IsConnected.
        /// </summary>
        public void VerifyService()
        {
            int maxRetries = 20;
            int retryCount = 0;
            bool retry = false;
            do
            {
                if (!IsConnected || !IsServiceAvailable)
                {
                    // If not connected or service available, refresh the directory
                    // and pause before retrying. 
                    retry = true;

                    CommunicationDirectory.GetInstance().Refresh();
                    Thread.Sleep(250);
                }
                else
                {
                    retry = false;
                    break;
                }

                retryCount++;

            } while (retryCount < maxRetries);

            // retry is still true only when all 20 passes found the proxy unready.
            if (retry)
            {
                throw new BenchVueException(CommonErrorCode.SERVICE_NOT_AVAILABLE);
            }
        }

        /// <summary>
        /// Passes only when the map holds ErrorCode equal to 0, so the returned value is always 0;
        /// a missing key or a non-zero code throws the exception built from the map.
        /// </summary>
        public int VerifyErrorCodeIsZero(ArgMap am)
        {
            int retValue = 0;
            // The || short-circuits, so the cast and assignment run only when the key exists.
            if (!am.ContainsKey("ErrorCode") ||
                (retValue = (int)am["ErrorCode"]) != 0)
            {
                throw BenchVueException.GetExceptionObject(am);
            }
            return retValue;
        }

        /// <summary>
        /// Records the handler locally before registering it with the manager. Dictionary.Add
        /// throws on a topic that is already subscribed, so a duplicate never reaches cm.
        /// </summary>
        public void Subscribe(string topic, SubscriberCallback handlerDelegate)
        {
            if (!IsConnected)
            {
                throw new BenchVueException("Inst studio service proxy is not connected with Backend services, subscribe failed", null);
            }
            //subscribe
            Subscribers.Add(topic, handlerDelegate);
            cm.AddSubscriber(topic, handlerDelegate);
        }

        /// <summary>
        /// Removes the local entry by topic alone (no error if it is absent) and hands the given
        /// handler to the manager for removal.
        /// </summary>
        public void Unsubscribe(string topic, SubscriberCallback handlerDelegate)
        {
            if (!IsConnected)
            {
                throw new BenchVueException("Inst studio service proxy is not connected with Backend services, unsubscribe failed", null);
            }
            Subscribers.Remove(topic);
            cm.RemoveSubscriber(topic, handlerDelegate);
        }

        /// <summary>
        /// Derives the topic from an enum constant expression. When no handler is given, it looks
        /// up an instance method on the runtime type, public or not, named after the constant plus
        /// Handler. For example, () =&gt; Topics.Changed yields topic Ns.Topics.Changed and handler
        /// ChangedHandler; CreateDelegate throws if that method's signature does not fit
        /// SubscriberCallback.
        /// </summary>
        protected void Subscribe<T>(Expression<Func<T>> topicExpression, SubscriberCallback handlerDelegate = null)
        {
            var topic = ServiceUtility.GetTopicNameFromEnum(topicExpression);
            if (handlerDelegate == null)
            {
                //handle event from another process
                var handlerName = ServiceUtility.GetTopicHandlerNameFromEnum(topicExpression);
                var methodInfo = GetType().GetMethod(handlerName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (methodInfo != null)
                {
                    handlerDelegate = (SubscriberCallback)Delegate.CreateDelegate(typeof(SubscriberCallback), this, methodInfo);
                }
                else
                {
                    throw new Exception("Unable to find handle method " + handlerName);
                }
            }
            Subscribe(topic, handlerDelegate);
        }

        /// <summary>
        /// Resolves the topic and default handler exactly as Subscribe&lt;T&gt; does, so the
        /// delegate it builds has the same target and method as the one that was registered.
        /// </summary>
        protected void Unsubscribe<T>(Expression<Func<T>> topicExpression, SubscriberCallback handlerDelegate = null)
        {
            var topic = ServiceUtility.GetTopicNameFromEnum(topicExpression);
            if (handlerDelegate == null)
            {
                //handle event from another process
                var handlerName = ServiceUtility.GetTopicHandlerNameFromEnum(topicExpression);
                var methodInfo = GetType().GetMethod(handlerName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (methodInfo != null)
                {
                    handlerDelegate = (SubscriberCallback)Delegate.CreateDelegate(typeof(SubscriberCallback), this, methodInfo);
                }
                else
                {
                    throw new Exception("Unable to find handle method " + handlerName);
                }
            }
            Unsubscribe(topic, handlerDelegate);
        }

        /// <summary>
        /// Asynchronous variant: results arrive through callback or errorCallback. Only exceptions
        /// thrown synchronously by the manager are logged and rethrown as BenchVueException.
        /// IsConnected is not checked first.
        /// </summary>
        public void Call(string opId, ArgMap payload = null, CallSuccessCallback callback = null, CallErrorCallback errorCallback = null, long timeoutMilliseconds = 30000)
        {
            try
            {
                cm.Call(cm.ServiceNode, this.serviceCommUniqueId, opId, payload, callback, errorCallback, timeoutMilliseconds);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.LogException(ex, "Failed during Call");
                throw new BenchVueException("Error doing a Call opId: " + opId + " Exception: " + ex, null);
            }
        }

        /// <summary>
        /// Blocking call that reports failures in the returned map instead of throwing. When not
        /// connected, it returns only ErrorCode SERVICE_NOT_AVAILABLE without contacting the
        /// service. On an exception, it returns SERVICE_RAISE_EXCEPTION together with the message
        /// and stack trace. The result suits VerifyErrorCodeIsZero.
        /// </summary>
        public ArgMap CallWait(string opId, ArgMap payload = null, TimeSpan? timeout = null)
        {
            int errorCode = 0;
            ArgMap retValue = new ArgMap();
            if (IsConnected == false)
            {
                retValue["ErrorCode"] = CommonErrorCode.SERVICE_NOT_AVAILABLE;
                return retValue;
            }

            try
            {
                // A null timeout selects the manager overload without a timeout argument, instead
                // of a fixed value from this class.
                if (timeout == null)
                {
                    retValue = cm.CallWait(cm.ServiceNode, this.serviceCommUniqueId, opId, payload);
                }
                else
                {
                    retValue = cm.CallWait(cm.ServiceNode, this.serviceCommUniqueId, opId, payload, timeout.Value);
                }
            }
            catch (Exception ex)
            {
                // The caught exception is logged here and then reported only through the returned
                // map.
                BenchVueLogger.Instance.Log("[ServiceProxyBase] Error during CallWait opdId:" + opId + " Exception: " + ex.Message + " " + ex.StackTrace);
                errorCode = CommonErrorCode.SERVICE_RAISE_EXCEPTION;
                retValue["ErrorDescription"] = ex.Message;
                retValue["CallStack"] = ex.StackTrace;
                retValue["ErrorCode"] = errorCode;
            }
            return retValue;
        }

        /// <summary>
        /// Gets Call's default 30000 ms timeout, because no timeout parameter is exposed here.
        /// </summary>
        public void Call<TProperty>(Expression<Func<TProperty>> propertyExpression, ArgMap payload = null, CallSuccessCallback callback = null, CallErrorCallback errorCallback = null)
        {
            var opId = ServiceUtility.GetOperationNameFromEnum(propertyExpression);
            Call(opId, payload, callback, errorCallback);
        }

        public ArgMap CallWait<TProperty>(Expression<Func<TProperty>> propertyExpression, ArgMap payload = null, TimeSpan? timeout = null)
        {
            var opId = ServiceUtility.GetOperationNameFromEnum(propertyExpression);
            return CallWait(opId, payload, timeout);
        }
    }

    /// <summary>
    /// Each method needs the expression body to be a constant, as a lambda returning an enum member
    /// compiles to. Any other body makes the as cast yield null, and the next line then throws
    /// NullReferenceException.
    /// </summary>
    public static class ServiceUtility
    {
        public static string GetOperationNameFromEnum<T>(Expression<Func<T>> enumExpression)
        {
            var body = enumExpression.Body as ConstantExpression;
            // Example: () => Ops.Start, with Ops in namespace A.B, gives A.B.Ops.Start. Operation
            // and topic names use the same format, and a nested enum's FullName contains a plus
            // sign.
            return string.Format("{0}.{1}", body.Type.FullName, body.Value);
        }

        public static string GetOperationHandlerNameFromEnum<T>(Expression<Func<T>> enumExpression)
        {
            var body = enumExpression.Body as ConstantExpression;
            // Just the constant's text, for example Start.
            return string.Format("{0}", body.Value);
        }

        public static string GetTopicNameFromEnum<T>(Expression<Func<T>> enumExpression)
        {
            var body = enumExpression.Body as ConstantExpression;
            return string.Format("{0}.{1}", body.Type.FullName, body.Value);
        }

        public static string GetTopicHandlerNameFromEnum<T>(Expression<Func<T>> enumExpression)
        {
            var body = enumExpression.Body as ConstantExpression;
            // Example: Changed becomes ChangedHandler, the method name that Subscribe<T> and
            // Unsubscribe<T> look up.
            return string.Format("{0}Handler", body.Value);
        }
    }

    public static class ServiceConstant
    {
        public static string ReturnValue = "ReturnValue";
    }
}
