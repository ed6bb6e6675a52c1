// Stands in for the outside messaging library's services, calls, publish/subscribe and directory
// (Keysight.CommunicationsFabric), working inside this process: services are registered here, calls are
// handed to the registered handler on a worker thread, and maps travel as copies through the binary coder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Keysight.CommunicationsFabric.IO
{
    /// <summary>A call could not be delivered or was answered with an error.</summary>
    public class CommunicationIOException : IOException
    {
        public CommunicationIOException(string message) : base(message) { }
    }
}

namespace Keysight.CommunicationsFabric.Protocol
{
    using Keysight.CommunicationsFabric.IO;

    public delegate void SubscriberCallback(string topic, ArgMap payload);
    public delegate void CallSuccessCallback(ArgMap result);
    public delegate void CallErrorCallback(string error);
    /// <summary>Handler of a service added with AddService: (service path, operation id, payload) -> reply.</summary>
    public delegate ArgMap ServiceCallback(string servicePath, string operationId, ArgMap payload);

    public class ConnectionStatusEventArgs : EventArgs
    {
        public ConnectionStatusEventArgs(bool isConnected) { IsConnected = isConnected; }
        public bool IsConnected { get; }
    }

    public class CommunicationDirectoryEventArgs : EventArgs { }

    public interface IMServiceDescription
    {
        string Name { get; }
    }

    /// <summary>One incoming call, handed to an MService; the service answers through ResponseCallback.</summary>
    public class ServiceParameters
    {
        readonly Action<ArgMap, string> _respond;
        internal ServiceParameters(string servicePath, string operationId, ArgMap payload, Action<ArgMap, string> respond)
        {
            ServicePath = servicePath; OperationId = operationId; Payload = payload; _respond = respond;
        }
        public string ServicePath { get; }
        public string OperationId { get; }
        public ArgMap Payload { get; }
        /// <summary>Answers the call: a result, or (null, error message) for a failure.</summary>
        public void ResponseCallback(ArgMap result, string error = null) => _respond(result, error);
    }

    public interface ICommunicationManager
    {
        string ServiceNode { get; }
        ArgMap CallWait(string node, string service, string operationId, ArgMap payload);
        ArgMap CallWait(string node, string service, string operationId, ArgMap payload, long timeoutMilliseconds);
        ArgMap CallWait(string node, string service, string operationId, ArgMap payload, TimeSpan timeout);
        bool Call(string node, string service, string operationId, ArgMap payload, CallSuccessCallback success = null, CallErrorCallback error = null, long timeoutMilliseconds = CommunicationManager.DefaultTimeout);
        void AddService(string serviceName, ServiceCallback handler);
        void RemoveService(string serviceName, ServiceCallback handler);
        void Publish(string topic, ArgMap payload);
        void AddSubscriber(string topic, SubscriberCallback callback);
        void RemoveSubscriber(string topic, SubscriberCallback callback);
    }

    /// <summary>The endpoint of this process: its services, calls and published topics.</summary>
    public class CommunicationManager : ICommunicationManager
    {
        public const long DefaultTimeout = 30000;
        public static CommunicationManager Instance { get; } = new CommunicationManager();

        readonly object _lock = new object();
        readonly Dictionary<string, Action<ServiceParameters>> _services = new Dictionary<string, Action<ServiceParameters>>();
        readonly Dictionary<string, SubscriberCallback> _subscribers = new Dictionary<string, SubscriberCallback>();
        readonly Dictionary<string, Task> _queues = new Dictionary<string, Task>();
        readonly HashSet<Timer> _callTimers = new HashSet<Timer>();   // keeps pending call timers alive

        CommunicationManager() { }

        public string ServiceNode => "local";

        internal void Register(string serviceName, Action<ServiceParameters> handler)
        {
            lock (_lock) { _services[serviceName] = handler; Monitor.PulseAll(_lock); }
            CommunicationDirectory.GetInstance().Refresh();
        }

        internal void Unregister(string serviceName)
        {
            bool removed;
            lock (_lock) { removed = serviceName != null && _services.Remove(serviceName); _queues.Remove("call:" + serviceName); }
            if (removed) CommunicationDirectory.GetInstance().Refresh();
        }

        internal bool IsRegistered(string serviceName)
        {
            lock (_lock) return serviceName != null && _services.ContainsKey(serviceName);
        }

        internal string[] ServiceNames { get { lock (_lock) return _services.Keys.ToArray(); } }

        /// <summary>Waits until a service of that name is registered; false after the timeout.</summary>
        internal bool WaitForService(string serviceName, long timeoutMilliseconds)
        {
            var watch = Stopwatch.StartNew();
            lock (_lock)
            {
                while (!_services.ContainsKey(serviceName))
                {
                    long left = timeoutMilliseconds - watch.ElapsedMilliseconds;
                    if (left <= 0) return false;
                    Monitor.Wait(_lock, (int)Math.Min(left, int.MaxValue));
                }
                return true;
            }
        }

        public void AddService(string serviceName, ServiceCallback handler)
        {
            Register(serviceName, sp => sp.ResponseCallback(handler(sp.ServicePath, sp.OperationId, sp.Payload)));
        }

        public void RemoveService(string serviceName, ServiceCallback handler) => Unregister(serviceName);

        /// <summary>
        /// Hands a copy of the payload to the service on a worker thread; done gets a copy of the reply, or
        /// the error: the service's own, its exception's message, or that no such service is registered.
        /// Calls made without waiting (ordered) reach a service one after another, in the order sent.
        /// </summary>
        void Dispatch(string service, string operationId, ArgMap payload, bool ordered, Action<ArgMap, string> done)
        {
            Action<ServiceParameters> handler;
            lock (_lock) _services.TryGetValue(service ?? "", out handler);
            if (handler == null) { done(null, "Service not found: " + service); return; }
            var request = LxiBinaryObjectCoder.Copy(payload);
            int answered = 0;
            Action<ArgMap, string> respond = (result, error) =>
            {
                if (Interlocked.Exchange(ref answered, 1) != 0) return;
                ArgMap reply = null;
                if (error == null) try { reply = LxiBinaryObjectCoder.Copy(result); } catch (Exception ex) { error = ex.Message; }
                done(reply, error);
            };
            Action run = () =>
            {
                try { handler(new ServiceParameters(service, operationId, request, respond)); }
                catch (Exception ex) { respond(null, ex.Message); }
            };
            if (!ordered) { new Thread(() => run()) { IsBackground = true, Name = service + " " + operationId }.Start(); return; }
            lock (_lock)
            {
                Task last;
                _queues.TryGetValue("call:" + service, out last);
                _queues["call:" + service] = (last ?? Task.FromResult(0)).ContinueWith(_ => run());
            }
        }

        public ArgMap CallWait(string node, string service, string operationId, ArgMap payload) => CallWait(node, service, operationId, payload, DefaultTimeout);

        public ArgMap CallWait(string node, string service, string operationId, ArgMap payload, TimeSpan timeout) => CallWait(node, service, operationId, payload, (long)timeout.TotalMilliseconds);

        public ArgMap CallWait(string node, string service, string operationId, ArgMap payload, long timeoutMilliseconds)
        {
            ArgMap reply = null;
            string error = null;
            using (var answered = new ManualResetEvent(false))
            {
                bool waiting = true;
                Dispatch(service, operationId, payload, false, (result, err) => { lock (answered) if (waiting) { reply = result; error = err; answered.Set(); } });
                bool inTime = answered.WaitOne((int)Math.Min(timeoutMilliseconds, int.MaxValue));
                lock (answered) waiting = false;
                if (!inTime) throw new TimeoutException("Timeout waiting for " + service + " to answer " + operationId + " after " + timeoutMilliseconds + " ms");
            }
            if (error != null) throw new CommunicationIOException(error);
            return reply;
        }

        /// <summary>Calls without waiting; success or error (also a timeout) is reported to the callbacks.</summary>
        public bool Call(string node, string service, string operationId, ArgMap payload, CallSuccessCallback success = null, CallErrorCallback error = null, long timeoutMilliseconds = DefaultTimeout)
        {
            int finished = 0;
            Timer timer = null;
            Action<ArgMap, string> done = (result, err) =>
            {
                if (Interlocked.Exchange(ref finished, 1) != 0) return;
                lock (_callTimers) _callTimers.Remove(timer);
                timer?.Dispose();
                if (err == null) success?.Invoke(result);
                else error?.Invoke(err);
            };
            lock (_callTimers) _callTimers.Add(timer = new Timer(_ => done(null, "Timeout waiting for " + service + " to answer " + operationId), null, timeoutMilliseconds, Timeout.Infinite));
            Dispatch(service, operationId, payload, true, (result, err) => ThreadPool.QueueUserWorkItem(_ => done(result, err)));
            return IsRegistered(service);
        }

        /// <summary>Every subscriber of the topic gets its own copy; a topic's messages arrive in order.</summary>
        public void Publish(string topic, ArgMap payload)
        {
            var bytes = payload == null ? null : LxiBinaryObjectCoder.EncodeToBytes(payload);
            lock (_lock)
            {
                SubscriberCallback callbacks;
                if (!_subscribers.TryGetValue(topic, out callbacks)) return;
                Task last;
                _queues.TryGetValue("topic:" + topic, out last);
                _queues["topic:" + topic] = (last ?? Task.FromResult(0)).ContinueWith(_ =>
                {
                    foreach (SubscriberCallback cb in callbacks.GetInvocationList())
                    {
                        try { cb(topic, bytes == null ? null : LxiBinaryObjectCoder.ArgMapFromBytes(bytes)); }
                        catch (Exception ex) { Trace.WriteLine("Subscriber of " + topic + " failed: " + ex); }
                    }
                });
            }
        }

        public void AddSubscriber(string topic, SubscriberCallback callback)
        {
            lock (_lock) { SubscriberCallback cb; _subscribers.TryGetValue(topic, out cb); _subscribers[topic] = cb + callback; }
        }

        public void RemoveSubscriber(string topic, SubscriberCallback callback)
        {
            lock (_lock)
            {
                SubscriberCallback cb;
                if (!_subscribers.TryGetValue(topic, out cb)) return;
                cb -= callback;
                if (cb == null) _subscribers.Remove(topic); else _subscribers[topic] = cb;
            }
        }
    }

    /// <summary>A named service hosted by this process; each call goes to ServiceCalledCallback.</summary>
    public class MService
    {
        public Action<ServiceParameters> ServiceCalledCallback;
        public MService() { }
        public MService(string serviceName) { ServiceName = serviceName; }
        public string ServiceName { get; set; }
        public ArgMap RegistrationInfo { get; } = new ArgMap();

        public void Start()
        {
            CommunicationManager.Instance.Register(ServiceName, sp =>
            {
                var cb = ServiceCalledCallback;
                if (cb == null) sp.ResponseCallback(null, "Service " + ServiceName + " has no handler");
                else cb(sp);
            });
        }

        public void Close() => CommunicationManager.Instance.Unregister(ServiceName);
    }

    /// <summary>The services registered in this process.</summary>
    public class CommunicationDirectory
    {
        class Description : IMServiceDescription { public string Name { get; set; } }
        static readonly CommunicationDirectory _instance = new CommunicationDirectory();

        public static CommunicationDirectory GetInstance() => _instance;

        public event EventHandler<CommunicationDirectoryEventArgs> OnDirectoryChanged;

        /// <summary>Waits until the service is registered; false after the timeout.</summary>
        public static bool WaitForServiceReady(string name, string kind, long timeoutMilliseconds) => CommunicationManager.Instance.WaitForService(name, timeoutMilliseconds);

        public IMServiceDescription FindServiceByName(string name, string kind) => CommunicationManager.Instance.IsRegistered(name) ? new Description { Name = name } : null;

        /// <summary>Tells the listeners to look at the directory again.</summary>
        public void Refresh() => OnDirectoryChanged?.Invoke(this, new CommunicationDirectoryEventArgs());
    }

    public static class MUtilities
    {
        public static bool WaitForServiceReady(string name, long timeoutMilliseconds, ICommunicationManager cm = null) => CommunicationDirectory.WaitForServiceReady(name, "service", timeoutMilliseconds);

        /// <summary>Writes to the trace whether the service is registered, and which services are.</summary>
        public static void DiagnoseTimeout(string serviceName)
        {
            var cm = CommunicationManager.Instance;
            Trace.WriteLine(string.Format("Service {0} {1} registered; registered services: {2}", serviceName,
                cm.IsRegistered(serviceName) ? "is" : "is not", string.Join(", ", cm.ServiceNames)));
        }
    }

    /// <summary>The connection to the fabric: this process itself, so it is there from the start until Close.</summary>
    public static class RemoteConnection
    {
        static bool _connected = true;
        public static event EventHandler<ConnectionStatusEventArgs> OnConnect;
        public static event EventHandler<ConnectionStatusEventArgs> OnConnectionStatusChanged;

        public static bool IsConnected() => _connected;

        public static void Establish() => Establish(null, null, null);

        public static void Establish(string address, ICommunicationManager cm, ArgMap options)
        {
            _connected = true;
            OnConnect?.Invoke(null, new ConnectionStatusEventArgs(true));
            OnConnectionStatusChanged?.Invoke(null, new ConnectionStatusEventArgs(true));
        }

        public static void Close()
        {
            _connected = false;
            OnConnectionStatusChanged?.Invoke(null, new ConnectionStatusEventArgs(false));
        }
    }
}
