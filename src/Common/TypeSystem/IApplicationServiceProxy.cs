using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// application(plugin) launcher
    /// </summary>
    /// <remarks>
    /// application is running model based software since BenchVue 2018.11
    /// (which supports app statup time reduction etc.), there can be many applications running, but only one
    /// is engaged with user and the others are blocked by blackout screen and/or disabled UI contorls.
    /// All of the applicaiton instances(app runtime) are range from 0 to min(4, instrument connections available), each instance
    /// has a bench index which indicates which instrument connection it's going to supply data (SCPI connection etc.), here is the use case scenerio:
    /// 1. user initiate to launch the app, a new application runtime will popup and then users has two connection options, one is to connect the 
    /// instrument right away. Another is to do something else in the app like mock up the UI without connection. Depending on what user
    /// chooses, the new application runtime is either blocked by blackout screen in which no UI control can be interacted at all, or user has the
    /// full access to the app and the instrument connection created, the instrument connection thus becomes unavailable for launching any other
    /// applications;
    /// 2. if there is one instrument connection available, user switch from  one application to a different one (from plugin1 to plugin2). The UI will
    /// be transfered from plugin1 to plugin2, ready for end user interaction. The instrument connection will be transfered to plugin 2 as well, while
    /// plugin1 will be black outed and ready for disposal
    ///
    /// the use cases from the application's perspective:
    /// 1. when user connect to an instrument and use an application to collect data from it, the app may was asked to go to background as the end user may
    /// want to switch to concourrent tasks. There is a black out screen applied to the app and blocking the ability to disconnect to the instrument, but the app
    /// can still continue the data collection and push data to data store. If app has run to completion or errored out while in the background, the sys should start 
    /// to dispose the app to conserve resources. In the use case of data collection, data may still there when user re-activate the app, but of cause it is not guranteed;
    /// 2. the app may asked to go to eternal background state and notified to kill itself softly (no pressure, not taking over PCUI), end user is aware of the process;
    /// 3. the app may killed by the system forcefully in case to handle error/exception case or release critical resource. The end user is not aware of it.;
    /// 
    /// If application is created by "LaunchApp", a plugin name which is not zero length string will be assigned to the corresponding 
    /// application. The plugin name is unique and will keep the same forever. Plugin name will be used to address the target application / plugin
    /// so if user loads a plugin more than once (if the plugin is allowed to do so as some states as to be single instance in the lifetime of its execution, 
    /// like reading the value into a visa resource pointer, the plugin has to make sure the c# static member 
    /// { public static readonly bool FreezeVisaResMgr = true; } to stop more than one instance, such plugin is considered as single instance application) 
    /// of an an application in the life time of PCUI execution, the plugin name will be unique for each instance and should not be changed at all during its execution.
    /// Under this circumstance, in order to communicate with the right application, caller has to specify the target application's plugin name, otherwise the command
    /// will be sent to all running instances of the application, which may cause instrument connection error or confusion as the multiple instance may decide
    /// to shutdown or hide the UI from end user for example.
    /// </remarks>
    public interface IApplicationServiceProxy : IBenchVueServiceProxyBase, IDisposable
    {
        /// <summary>
        /// This event gets fired when end application license changes its state from FMS flow
        /// </summary>
        event EventHandler<ApplicationLicenseChangedArgs> ApplicationLicenseChanged;

        /// <summary>
        /// get application meta data
        /// </summary>
        /// <param name="ApplicationId">The application id to be found</param>
        /// <returns>Null is return if can't find the appliation</returns>
        AppMetaData GetApplicationMetaData(string ApplicationId);

        /// <summary>
        /// get application icons
        /// </summary>
        /// <param name="appIds">a list of application's id</param>
        /// <param name="width">the icon's desired width</param>
        /// <param name="height">the icon's desired height</param>
        /// <returns></returns>
        Dictionary<string, AppIcon> GetAppIcons(List<string> appIds, int width, int height);

        /// <summary>
        /// launch shell
        /// </summary>
        void LaunchShell();

        /// <summary>
        /// launch application
        /// </summary>
        /// <param name="appId">application id</param>
        /// <param name="resourceDescriptor">the instrument connection (resource descriptor). This has to be set for plugins running under 2022.10 or later
        /// server version</param>
        /// <param name="bDemo">true means use "Demo Mode", this is usually used for mock-up </param>
        /// <param name="commandLineArguments">The command lines which app may consume</param>
        /// <param name="pid">the process id of the new application.
        /// In case of Demo mode, it will be 0 for the application which is being created for Mockup experience. 
        /// For plugins running under 2022.10 or later server version, the same app can be launched multiple times. Pid in 
        /// such case will uniquely identify the instance which can be used to connect to app or close app.
        /// </param>
        /// <returns>the bench index starts from 0 under normal connected mode, -1 means no instrument connection slots are available. Under Demo Mode, bench index is the same
        /// as current instrument connection and is 0</returns>
        int LaunchApp(string appId, string resourceDescriptor, bool bDemo, string commandLineArguments, out Int32 pid);

        /// <summary>
        /// Passes a license change through the proxy using the same ApplicationLicenseChangedArgs
        /// type that ApplicationLicenseChanged carries. PluginName in the args names the
        /// application instance concerned. The remarks above say a plugin name is unique per
        /// instance and fixed for its lifetime, so it is the key that singles out one running copy
        /// when the same application runs more than once.
        /// </summary>
        void LicenseChange(ApplicationLicenseChangedArgs args);
    }
}
