using Keysight.CommunicationsFabric;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2
{
    /// <summary>
    /// Proxy used to send pop in/out related requests to a pop in client
    /// </summary>
    public class BenchPopInClientProxy : ServiceProxyBase
    {
        /// <summary>
        /// Initialize object
        /// </summary>
        /// <param name="popInClientInteropName">Interop name of the pop in client</param>
        public BenchPopInClientProxy(string popInClientInteropName) : base(popInClientInteropName, false)
        {
        }

        /// <summary>
        /// Requests a pop out
        /// </summary>
        public void HostPopOut()
        {
            // When the pop-in client service is unavailable, every call in this proxy silently
            // does nothing. All of them use the same 30000 timeout value.
            if (IsServiceAvailable)
            {
                Call("BenchInteropHostRequestPopOut", null, null, null, 30000L);
            }
        }

        /// <summary>
        /// Requests a pop in
        /// </summary>
        public void HostPopIn()
        {
            if (IsServiceAvailable)
            {
                Call("BenchInteropHostRequestPopIn", null, null, null, 30000L);
            }
        }

        /// <summary>
        /// Notifies that the window was moved
        /// </summary>
        public void WindowMoved()
        {
            if (IsServiceAvailable)
            {
                Call("BenchInteropHostRequestWindowMoved", null, null, null, 30000L);
            }
        }

        /// <summary>
        /// Notifies that the window was activated
        /// </summary>
        public void WindowActivated()
        {
            if (IsServiceAvailable)
            {
                Call("BenchInteropHostRequestWindowActivate", null, null, null, 30000L);
            }
        }

        /// <summary>
        /// Notifies the visibility of the app
        /// </summary>
        /// <param name="isVisible"></param>
        public void AppVisible(bool isVisible)
        {
            if (IsServiceAvailable)
            {
                ArgMap args = new ArgMap();
                args["IsVisible"] = isVisible;
                Call("BenchInteropHostRequestAppVisible", args, null, null, 30000L);
            }
        }

        /// <summary>
        /// Queries whether the app is currently popped in
        /// </summary>
        /// <returns></returns>
        public bool IsAppPoppedIn()
        {
            if (IsServiceAvailable)
            {
                // The reply must contain the key "IsPoppedIn" as a boxed bool. The method returns
                // false whenever the service is unavailable.
                return (bool)base.CallWait("BenchInteropHostRequestIsAppPoppedIn", null, null)["IsPoppedIn"];
            }
            return false;
        }
    }
}
