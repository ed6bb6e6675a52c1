/*
 * Sends requests to the shell over the communications fabric through ServiceProxyBase's Call and
 * CallWait. The constructor finds the plugin that provides the shell interop, stores its plugin
 * name as the connection id and then connects. Each method packs its arguments into an ArgMap and
 * sends one ShellServiceOperation. CallWait methods then unbox a single named entry from the
 * reply, while Call methods read no reply. Dispose is overridden with an empty body.
 */
using System;
using Keysight.CommunicationsFabric.Protocol;
using System.Collections.Generic;
using Keysight.BenchVue.Common.Licensing;
using Keysight.BenchVue.Common.UI.Assets.Wsl;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// This will hold the methods that the apss expect when sending commands to shell
    /// </summary>
    public class ShellServiceProxy : ServiceProxyBase
    {
        /// <summary>
        /// Constructor - sets the this.serviceCommUniqueId so it can make a connection
        /// </summary>
        public ShellServiceProxy()
        {
            // This helper proxy is used only for the lookup and is disposed once the plugin name
            // has been taken.
            ApplicationInteropServiceProxy appInteropServiceProxy = new ApplicationInteropServiceProxy();

            InteropApplication shellAppInfo = appInteropServiceProxy.GetInteropService(InteropsServiceType.ShellInterop, false);
            // A null result means no interop application offering ShellInterop was found, so
            // construction fails instead of yielding an unconnected proxy.
            if (shellAppInfo == null)
            {
                throw new Exception("Unable to connect to shell.");
            }

            // Assigned before Connect below, so the connection targets the plugin found above.
            this.serviceCommUniqueId = shellAppInfo.PluginName;
            appInteropServiceProxy.Dispose();

            this.Connect();
        }

        /// <summary>
        /// This will call the Call method in the base class to send the request
        /// </summary>
        /// <param name="tab">The tab to show</param>
        public void ShowTab(PCShellTabViewVisible tab)
        {
            ArgMap args = new ArgMap();
            args.Add("TabToShow", (int)tab);
            this.Call(() => ShellServiceOperation.ShowTabRequest, args, null, null);
        }

        /// <summary>
        /// This will focus on the shell
        /// </summary>
        public void FocusShell()
        {
            this.Call(() => ShellServiceOperation.FocusRequest, null, null, null);
        }

        /// <summary>
        /// Kills the shell process
        /// </summary>
        public bool KillShell()
        {
            // Waits up to two minutes, while the other waiting calls pass null or the shared
            // default timeout.
            return (bool)this.CallWait(() => ShellServiceOperation.KillRequest, new ArgMap(), TimeSpan.FromMinutes(2))["KillResult"];
        }

        public int GetInstrumentNumber(string resourceDescriptor)
        {
            ArgMap args = new ArgMap();
            args["ResourceDescriptor"] = resourceDescriptor;

            // The reply's InstrumentNumber is unboxed with (int), so the reply must hold a boxed
            // Int32.
            return (int)this.CallWait(() => ShellServiceOperation.GetInstrumentNumberRequest, args, null)["InstrumentNumber"];
        }

        /// <summary>
        /// Selects an app in the shell.
        /// </summary>
        /// <param name="appID">The app ID of the app to select.</param>
        public void SelectApp(string appID)
        {
            ArgMap parms = new ArgMap();
            parms["AppID"] = appID;
            this.Call(() => ShellServiceOperation.SelectAppRequest, parms, null, null);
        }

        public bool GetGlobalLicense()
        {
            return (bool)this.CallWait(() => ShellServiceOperation.GlobalLicenseRequest, new ArgMap(), null)["GlobalLicense"];
        }

        public IntPtr GetShellWindowHandle()
        {
            ArgMap response = this.CallWait(() => ShellServiceOperation.GetWindowHandleRequest, new ArgMap(), null);
            IntPtr shellMainWindowHandle = IntPtr.Zero;

            // The unbox follows this process's pointer size: int when IntPtr.Size is 4, long
            // otherwise. Unboxing to any type other than the one boxed throws
            // InvalidCastException.
            if (IntPtr.Size == 4)
            {
                shellMainWindowHandle = new IntPtr((int)response["Handle"]);
            }
            else
            {
                shellMainWindowHandle = new IntPtr((long)response["Handle"]);
            }

            return shellMainWindowHandle;
        }


        public void ShowSettings(PCShellSettingsTabs tab)
        {
            ArgMap parms = new ArgMap();
            parms.Add("Tab", (int)tab);
            this.Call(() => ShellServiceOperation.ShowSettingsRequest, parms, null, null);
        }

        public void CancelGlobalExport()
        {
            this.Call(() => ShellServiceOperation.CancelExport, null, null, null);
        }

        public void RequestRefresh()
        {
            this.Call(() => ShellServiceOperation.RequestRefresh, null, null, null);
        }

        public BenchVueSkinInfo GetCurrentBenchVueSkin()
        {
            // The BenchVueSkin entry is itself an ArgMap, which BenchVueSkinInfo.FromArgMap turns
            // into the result.
            return BenchVueSkinInfo.FromArgMap((ArgMap)this.CallWait(() => ShellServiceOperation.RequestCurrentBenchVueSkin, new ArgMap(), null)["BenchVueSkin"]);
        }

        public bool GetAnalyticsInfo()
        {
            return (bool)this.CallWait(() => ShellServiceOperation.GetAnalyticsIsOptedFor, new ArgMap(), null)["GlobalAnalytics"];
        }

        public List<AppMetaData> GetAppsInUpdation()
        {
            // The entry is cast straight to List<AppMetaData>, so the reply must carry that object
            // type.
            return (List<AppMetaData>)this.CallWait(() => ShellServiceOperation.RequestAppsInUpdation, new ArgMap(), null)["AppsInUpdation"];
        }

        public string GetAppLocalInstalledVersionSupported(string AppID)
        {
            ArgMap args = new ArgMap
            {
                { "AppID", AppID }
            };
            // Uses the shared default fabric timeout rather than null.
            return (string)this.CallWait(() => ShellServiceOperation.RequestGetAppLocalInstalledVersionSupported, args, Constant.DefaultKFCallTimeout)["InstSupported"];
        }

        public bool IsAppUpdationInProgress()
        {
            return (bool)this.CallWait(() => ShellServiceOperation.RequestIsAppUpdationInProgress, new ArgMap(), null)["IsAppUpdationIsInProgress"];
        }

        public bool IsApplicationReady()
        {
            return (bool)this.CallWait(() => ShellServiceOperation.IsApplicationReady, new ArgMap(), null)["IsApplicationReady"];
        }

        /// <summary>
        /// Because the body is empty, disposing this proxy leaves the connection made in the
        /// constructor in place.
        /// </summary>
        public override void Dispose()
        {
            //Do NOT dispose the base class for this proxy
        }
    }
}
