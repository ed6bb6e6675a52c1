using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// application interops service
    /// </summary>
    public interface IApplicationInteropServiceProxy:IBenchVueServiceProxyBase, IDisposable
    {      
        /// <summary>
        /// Occurs when application crash detected
        /// </summary>
        event EventHandler<LaunchFailureArgs> ApplicationCrashDetected;

        /// <summary>
        /// occurs when application registration has changed
        /// </summary>
        event EventHandler<ApplicationInteropListArgs> ApplicationRegistrationChanged;

        /// <summary>
        /// Registers the given application with the given launch and visible parameters
        /// </summary>
        /// <param name="pluginName">Plugin Name</param>
        /// <param name="displayName"> Expected Bench Tile Title (not the Tile Title) </param>
        /// <param name="applicationId">Application Id</param>
        /// <param name="interopServiceType">List of Interops supported</param>
        /// <param name="processId"> App Process Id</param>
        /// <param name="visibleOnStartup">List of Interop's visiblity at Startup</param>
        void RegisterApplication(string pluginName, string displayName, string applicationId, IList<InteropsServiceType> interopServiceType, Int32 processId,Dictionary<InteropsServiceType, bool> visibleOnStartup);

        /// <summary>
        /// Registers the given application to be removed when the app de-registers itself from SDK library with the given Resouce Name.
        /// </summary>
        /// <param name="displayName">Expected Bench Tile Title (not the Tile Title) <param>
        /// <param name="pluginName">Plugin Name</param> <param> 
        void DeregisterApplication(string displayName, string pluginName);

        /// <summary>
        /// get all interops services registered
        /// </summary>
        /// <returns>A list of interop names, application ids, interop Address and instrument address</returns
        List<InteropApplication> GetAllInteropsServices();


        /// <summary>
        /// get all interops services registered
        /// </summary>
        /// <returns>A list of interop names, application ids, interop Address and instrument address</returns
        List<InteropApplication> GetAllInteropsServicesByType(InteropsServiceType interopServiceType);

        /// <summary>
        /// gets list of instruments supported by each application that is registered
        /// </summary>
        /// <returns>A list of instruments supported by each application registered</returns
        Dictionary<string, List<string>> GetAppInstrumentMapping();

        /// <summary>
        /// get interop service info by service type
        /// </summary>
        /// <param name="interopServiceType">The service type of the interop</param>
        /// <param name="bStartIfNotRunning">Whether to start application if its not running</param>
        /// <returns>application interop infomation</returns>
        InteropApplication GetInteropService(InteropsServiceType interopServiceType, bool bStartIfNotRunning);

        /// <summary>
        /// get interop service info by service type and resource
        /// </summary>
        /// <param name="interopServiceType">The service type of the interop</param>
        /// <param name="resourceDescriptor">descriptor describing the resource held by the instrument</param>
        /// <returns>application interop infomation</returns>
        InteropApplication GetInteropService(InteropsServiceType interopServiceType, string resourceDescriptor);

        /// <summary>
        /// check if the given application is running
        /// </summary>
        /// <param name="applicationId">The application Id</param>
        /// <param name="resourceDescriptor">The the target instrument to access with this application. This has to be set for plugins running under 2022.10 or later
        /// server version</param>
        /// <returns>true if running false otherwise</returns>
        bool IsApplicationRunning(string applicationId, string resourceDescriptor = "");

        /// <summary>
        /// Registers instrument against the plugin. May not be supported by some plugins in which case return value will be false.
        /// </summary>
        /// <param name="resourceDescriptor">The resource descriptor of the plugin</param>
        /// <param name="pluginName">The plugin name</param>
        /// <returns>true if recorded, false otherwise</returns>
        bool RegisterInstrument(string resourceDescriptor, string pluginName);

        /// <summary>
        /// De-registers instrument against the plugin.
        /// </summary>
        /// <param name="resourceDescriptor">The resource descriptor of the plugin</param>
        /// <param name="pluginName">The plugin name</param>
        void DeregisterInstrument(string resourceDescriptor, string pluginName);

        /// <summary>
        /// Get complete list of all Application Interops
        /// </summary>
        /// <returns>List of Application Interops</returns>
        List<InteropApplication> GetAllApplicationInterops();

        /// <summary>
        /// Set the title of the plugin
        /// </summary>
        /// <param name="pluginName">Plugin Name (mandatory for BenchVue 2019.0 and beyond)</param>
        /// <param name="title">Title for the application</param>
        /// <param name="titleWithoutBenchIndex">Title for the application, without bench index value</param>
        /// <param name="ribbonTitle">Title for application shown in the ribbon selection</param>
        void SetTitle(string pluginName, string title, string titleWithoutBenchIndex, string ribbonTitle);

        /// <summary>
        /// Updates interops availability
        /// </summary>
        /// <param name="pluginName">Plugin Name (mandatory for BenchVue 2019.0 and beyond)</param>
        /// <param name="interopServiceType">Interop to update</param>
        /// <param name="isAvailable">Flag to indicate whether interops is available or not</param>
        void UpdateInteropAvailability(string pluginName, InteropsServiceType interopServiceType, bool isAvailable);
    }
}
