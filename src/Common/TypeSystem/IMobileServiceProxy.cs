using System;

namespace Keysight.BenchVue.Common.TypeSystem
{
    //------------------------------------------------
    /// <summary>
    /// A Mobile service proxy for exposing mobile service operations to applications
    /// </summary>
    public interface IMobileServiceProxy : IBenchVueServiceProxyBase, IDisposable
    {

        /// <summary>
        /// sets the app as running
        /// </summary>
        /// <param name="pcPluginName">pcPluginName</param>
        /// <param name="mobilePluginName"> mobile plugin name</param>
        /// <param name="mobileSvcPath">path to the mobile app</param>
        /// <remarks> The path to the mobile app will be set as --ptf pcPluginName mobilePluginName "mobileSvcPath/mobile.endpoints.json"</remarks>
        void SetAppIsRunning(string pcPluginName, string mobilePluginName, string mobileSvcPath);

        /// <summary>
        /// sets app as stopped
        /// </summary>
        /// <param name="pcPluginName">pcPluginName</param>
        /// <param name="mobilePluginName"> mobile plugin name</param>
        void SetAppIsStopped(string pcPluginName, string mobilePluginName);

        /// <summary>
        /// checks if Mobile is running on Application startup
        /// </summary>
        /// <returns>true if mobile access is running when app starts</returns>
        bool IsMobileRunningOnAppStartup();
        
        /// <summary>
        /// check if mobile shell has been password set
        /// </summary>
        /// <returns>true if password has been set and false otherwise</returns>
        bool IsMobileShellPasswordSet();
        
        /// <summary>
        /// queries wheter mobile shell is running or not
        /// </summary>
        /// <returns>true if shell is running</returns>
        bool IsMobileShellRunning();

        /// <summary>
        /// requests mobile shell to be started
        /// </summary>
        void RequestMobileShellStart();

        /// <summary>
        /// sets the application description to be used in
        /// desktop shell as well as mobile shell
        /// </summary>
        /// <param name="pcPluginName">pcPluginName</param>
        /// <param name="mobilePluginName"> mobile plugin name</param>
        /// <param name="description">application description</param>
        void SetAppDescription(string pcPluginName, string mobilePluginName, string description);

        /// <summary>
        /// sets mobile application supported type
        /// </summary>
        /// <param name="pcPluginName">pcPluginName</param>
        /// <param name="isMobileAccessSupported">supported flag(true) or not supported flag(false)</param>
        void SetMobileAccessSupported(string pcPluginName, bool isMobileAccessSupported);

        /// <summary>
        /// sets whether the app should be shown in mobile services
        /// default will be to make visible; notifier must call this to change it
        /// </summary>
        /// <param name="pcPluginName">pcPluginName</param>
        /// <param name="isVisible">if true makes it visible else makes it invisible</param>
        void SetMobileIsVisible(string pcPluginName, bool isVisible);

        /// <summary>
        /// set the app title for use in mobile services with or w/o bench index
        /// </summary>
        /// <param name="pcPluginName">pcPluginName</param>
        /// <param name="mobilePluginName"> mobile plugin name</param>
        /// <param name="title">app title</param>
        void SetAppTitle(string pcPluginName, string mobilePluginName, string title);
    }
    //------------------------------------------------

    /// <summary>
    /// List of mobile service operations
    /// </summary>
    public enum MobileServiceOperation
    {
        /// <summary>
        /// Operation identifiers of the mobile service. The ten members match, by name, the ten
        /// methods of IMobileServiceProxy above.
        /// </summary>
        IsShellRunning,
        /// <summary>
        /// In the proxy, start carries the mobile service path as well as both plugin names, while
        /// stop takes only the two names.
        /// </summary>
        ClientAppStart,
        ClientAppStop,
        ClientAppRequestShellStart,
        ClientAppSetTitle,
        ClientAppSetDescription,
        ClientAppSetMobileAccessSupported,
        /// <summary>
        /// Per the proxy contract, apps are visible by default, and only a set-visible request with
        /// false hides one.
        /// </summary>
        ClientAppSetIsVisible,
        /// <summary>
        /// Query operations: password state and whether mobile access runs at app startup.
        /// </summary>
        IsPasswordSet,
        IsMobileRunningOnAppStartup,
    }
}
