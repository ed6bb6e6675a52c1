/*
 * Lets a WPF element live inside a child window that a host can reparent. BenchPopInClient wraps
 * the element in a transfer HwndSource and opens a fabric service under a unique name; when
 * popping in, it sends the window handle and that name to the pop-in service. Incoming requests
 * are queued to the thread pool and dispatched by operation id. The window, activation and
 * visibility handlers raise their events through Utility.BeginInvokeSafe. State tracks in transit,
 * popped in or popped out, and gates the activation and visibility events.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2
{
    public class ClientPopEventArgs : EventArgs
    {
        public String ApplicationName;
        public BenchPopInClientArgs Args;

        public ClientPopEventArgs(String appName, BenchPopInClientArgs args = null)
        {
            this.ApplicationName = appName;
            this.Args = args;
        }
    }

    public class BenchIndexChangedEventArgs : System.EventArgs
    {
        public int NewIndex { get; set; }
        public BenchIndexChangedEventArgs(int newIndex)
        {
            NewIndex = newIndex;
        }
    }

    public class TitleChangedEventArgs : System.EventArgs
    {
        public string Title { get; set; }
        public TitleChangedEventArgs(string title)
        {
            Title = title;
        }
    }

    public class IsAppSafeMessage
    {
        public bool Safe;
        public string Message;
        public bool AppHasCustomDialog;
        public int AppStateCode;

        public IsAppSafeMessage() { }

        public IsAppSafeMessage(bool safe, string msg, int appStateCode, bool appCustom = false)
        {
            Safe = safe;
            Message = msg;
            AppStateCode = appStateCode;
            AppHasCustomDialog = appCustom;
        }

        public ArgMap ToArgMap()
        {
            return new ArgMap { { "Safe", Safe }, { "Message", Message }, { "AppStateCode", AppStateCode }, { "AppHasCustomDialog", AppHasCustomDialog } };
        }

        /// <summary>
        /// Safe and AppStateCode are unboxed with casts, so they must be present as bool and int.
        /// Message uses as and becomes null for a non-string value, and AppHasCustomDialog goes
        /// through GetBool.
        /// </summary>
        public static IsAppSafeMessage FromArgMap(ArgMap map)
        {
            return new IsAppSafeMessage
            {
                Safe = (bool)map["Safe"],
                Message = map["Message"] as string,
                AppStateCode = (int)map["AppStateCode"],
                AppHasCustomDialog = map.GetBool("AppHasCustomDialog")
            };
        }
    }

    public class BenchPopInClient
    {
        /// <summary>
        /// This is the child HwndSource built in Setup, and its handle is what the host reparents.
        /// Content is its RootVisual only between PrepareForPopIn and ExecutePopOut.
        /// </summary>
        public HwndSource TransferWindow;
        public UIElement Content;
        public String InteropName;

        /// <summary>
        /// InTransit after construction, PoppedIn after ExecutePopIn and PoppedOut after
        /// ExecutePopOut; activation and visibility events fire only while PoppedIn.
        /// </summary>
        public BenchPopInClientStates State;
        /// <summary>
        /// Holds the latest IsVisible value received; it is written on a pool thread and read later
        /// by the queued event callback.
        /// </summary>
        public bool LastVisibleMessage;

        public event EventHandler HostPopOut;
        public event EventHandler HostPopIn;
        public event EventHandler HostWindowMoved;
        public event EventHandler HostWindowActivated;
        public event EventHandler<BenchPopInVisibleArgs> HostIsVisible;

        private MService _ServiceObject;
        private String _ServerName;

        #region Supported Operations
        protected Dictionary<String, KCFServiceDelegate> _SupportedOperations;
        #endregion

        #region Constructor
        public BenchPopInClient(UIElement element, String serverName = null)
        {
            if (serverName == null)
                serverName = BenchAppServiceConstants.BenchInteropBenchPopServiceName;

            this._ServerName = serverName;
            // A fresh GUID suffix gives each instance its own service and window name, so several
            // clients can run at once. The name reaches the host inside the map from
            // ToInteropObject.
            this.InteropName = "BenchPopInClient" + Guid.NewGuid().ToString();

            // The handler table is filled before CreateInteropListener starts the service, so no
            // incoming call can find it null.
            PopulateSupportedOperations();

            Content = element;
            Setup(element);

            this.CreateInteropListener();

            State = BenchPopInClientStates.InTransit;
        }

        public void Setup(UIElement control)
        {
            HwndSourceParameters sourceParams = new HwndSourceParameters(InteropName);
            // Style 0 plus ConvertToChildWindow makes the transfer window a plain child that the
            // host can reparent. Manual sizing leaves its size to whoever hosts it, and the
            // transparent background shows wherever Content does not paint.
            sourceParams.WindowStyle = 0;
            TransferWindow = new HwndSource(sourceParams);

            Win32Helpers.ConvertToChildWindow(TransferWindow.Handle);

            TransferWindow.CompositionTarget.BackgroundColor = Colors.Transparent;
            TransferWindow.SizeToContent = SizeToContent.Manual;
        }


        #endregion

        #region Destructor
        public void Destroy()
        {
            _ServiceObject.Close();
            _ServiceObject = null;
        }

        #endregion

        #region Pop In
        public void PrepareForPopIn()
        {
            // Attaching Content here lets it render inside the transfer window once the host
            // adopts that window.
            TransferWindow.RootVisual = Content;
        }

        public void ExecutePopIn(string applicationName)
        {
            // State is set before sending, so it reads PoppedIn even if the message below fails
            // and is only logged.
            State = BenchPopInClientStates.PoppedIn;
            var lInteropStruct = this.ToInteropObject();

            var popinArgs = lInteropStruct.InteropSafeObject;

            // send the message off to the client service proxy.
            try
            {
                // A new proxy is made for each call; its constructor connects and waits for the
                // pop-in service before PopIn sends the handle-and-name map.
                using (var benchClient = new BenchPopInShellServiceProxy(_ServerName))
                {
                    benchClient.PopIn(applicationName, popinArgs);
                }
                // If the app app is local (isn't inside of a BV_Container) this will automatically check
                // the menu item for us. However if the app is remote, it will fail,
                // in which case it doesn't do harm, we just need to manually request BV check the menu item
                var shellClient = new ShellServiceProxy();
                shellClient.SelectApp(applicationName);
                shellClient.Dispose();
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log("[BenchPopInClient.ExecutePopIn] Exception trying to pop in {0}",e.Message);
            }
        }
        #endregion

        #region Pop Out
        public void PrepareForPopOut(string applicationName)
        {
            // Waits for the pop-in service to handle the pop-out request; unlike in ExecutePopIn,
            // exceptions here reach the caller.
            using (var client = new BenchPopInShellServiceProxy(_ServerName))
            {
                client.PopOut(applicationName);
            }
        }

        public UIElement ExecutePopOut()
        {
            // Clearing RootVisual detaches Content from the transfer window, so the caller can
            // place the returned element elsewhere.
            State = BenchPopInClientStates.PoppedOut;
            TransferWindow.RootVisual = null;
            return Content;
        }
        #endregion

        public void CreateInteropListener()
        {
            ICommunicationManager _Manager = CommunicationManager.Instance;

            this._ServiceObject = new MService(this.InteropName);
            // Each incoming call is handed straight to the thread pool, so the callback returns at
            // once and handlers may run concurrently on pool threads.
            this._ServiceObject.ServiceCalledCallback += this._ServiceObject_ServiceCall;
            this._ServiceObject.Start();
        }

        private void _ServiceObject_ServiceCall(ServiceParameters parms)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(ServiceHandler, parms);
        }

        private void ServiceHandler(Object oParms)
        {
            ServiceParameters parms = (ServiceParameters)oParms;
            try
            {
                // An id with no handler falls through with this empty map, so an unknown request
                // still gets a success response.
                ArgMap retVal = new ArgMap();
                foreach (var key in this._SupportedOperations.Keys)
                {
                    if (key.Equals(parms.OperationId))
                    {
                        retVal = this._SupportedOperations[key](parms);
                        break;
                    }
                }
                parms.ResponseCallback(retVal, null);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("[BenchPopInClient] Failed to handle {0} in BenchPopInClient: {1}", parms.OperationId, ex.Message);
                // When a handler throws, the caller receives a null result together with the error
                // text.
                parms.ResponseCallback(null, "Failure during pop in handling: " + ex.Message);
            }
        }

        /// <summary>
        /// Populates the list of supported operations.
        /// </summary>
        private void PopulateSupportedOperations()
        {
            this._SupportedOperations = new Dictionary<string, KCFServiceDelegate>();
            this._SupportedOperations.Add(BenchAppServiceConstants.BenchInteropHostRequestWindowMoved, HandleWindowMoved);
            this._SupportedOperations.Add(BenchAppServiceConstants.BenchInteropHostRequestWindowActivate, HandleWindowActivated);
            this._SupportedOperations.Add(BenchAppServiceConstants.BenchInteropHostRequestAppVisible, HandleHostAppVisible);
            this._SupportedOperations.Add(BenchAppServiceConstants.BenchInteropHostRequestPopIn, HandleHostRequestPopIn);
            this._SupportedOperations.Add(BenchAppServiceConstants.BenchInteropHostRequestPopOut, HandleHostRequestPopOut);
            // Wraps the virtual HandleIsAppPoppedIn so a derived class can change the answer,
            // which is returned under IsPoppedIn.
            this._SupportedOperations.Add(BenchAppServiceConstants.BenchInteropHostRequestIsAppPoppedIn, parms => new ArgMap { { "IsPoppedIn", HandleIsAppPoppedIn() } });
        }

        private ArgMap HandleWindowMoved(ServiceParameters parms)
        {
            // The event is queued through BeginInvokeSafe, and the empty reply returns without
            // waiting for it to run.
            Utility.BeginInvokeSafe(new Action(() =>
            {
                if (HostWindowMoved != null)
                {
                    this.HostWindowMoved(null, null);
                }
            }));
            return new ArgMap();
        }

        private ArgMap HandleWindowActivated(ServiceParameters parms)
        {
            Utility.BeginInvokeSafe(new Action(() =>
            {
                // State is checked when the queued action runs, not when the message arrived, so
                // activation is dropped if the content is no longer popped in by then.
                if (State == BenchPopInClientStates.PoppedIn && HostWindowActivated != null)
                {
                    this.HostWindowActivated(null, null);
                }
            }));
            return new ArgMap();
        }

        private ArgMap HandleHostAppVisible(ServiceParameters parms)
        {
            var value = parms.Payload.GetBool("IsVisible");
            this.LastVisibleMessage = value;

            // The queued action reads LastVisibleMessage when it runs, so if two visibility
            // messages arrive close together both callbacks may report the later value.
            Utility.BeginInvokeSafe(new Action(() =>
            {
                if (State == BenchPopInClientStates.PoppedIn)
                {
                    if (HostIsVisible != null)
                    {
                        this.HostIsVisible(null, new BenchPopInVisibleArgs(this.LastVisibleMessage));
                    }
                }
            }));

            return new ArgMap();
        }

        public ArgMap HandleHostRequestPopIn(ServiceParameters parms)
        {
            // This event is raised directly on the pool thread, without the BeginInvokeSafe hop
            // the window handlers use. HostPopIn must have a subscriber; otherwise the exception
            // becomes a failure response in ServiceHandler.
            this.HostPopIn(this, null);
            return new ArgMap();
        }

        public ArgMap HandleHostRequestPopOut(ServiceParameters parms)
        {
            this.HostPopOut(this, null);
            return new ArgMap();
        }

        /// <summary>
        /// Packs the transfer window handle and InteropName into the map that the host's
        /// BenchPopInClientArgs reads; with no transfer window, the handle is IntPtr.Zero.
        /// </summary>
        public BenchPopInClientArgs ToInteropObject()
        {
            // BV UI should close anyways, so it's ok for this to be null
            if (this.TransferWindow == null)
                return new BenchPopInClientArgs(IntPtr.Zero, this.InteropName);
            else
                return new BenchPopInClientArgs(this.TransferWindow.Handle, this.InteropName);
        }

        public virtual void HandleAppVisible(bool isVisible) { }
        public virtual void HandleWindowActivated() { }
        public virtual void HandleWindowMoved() { }
        /// <summary>
        /// Answers the IsAppPoppedIn request: true only in PoppedIn, and false in any other state.
        /// </summary>
        public virtual bool HandleIsAppPoppedIn() { return this.State == BenchPopInClientStates.PoppedIn; }

    }

    public class BenchPopInVisibleArgs : EventArgs
    {
        public bool IsVisible;

        public BenchPopInVisibleArgs(bool isVis)
        {
            IsVisible = isVis;
        }
    }
}
