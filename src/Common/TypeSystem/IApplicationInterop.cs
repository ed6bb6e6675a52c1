using Keysight.BenchVue.Common.Licensing;
using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;
using System.Collections.Generic;
using System.ComponentModel;
namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Service Topic for Application Interop service
    /// </summary>
    public enum ApplicationInteropServiceTopic
    {
        /// <summary>
        /// Emited when any App registration information changes.
        /// </summary>
        AppRegistrationChangedEvent,

        /// <summary>
        /// Emitted when a Launch app request fails at AppService process handling it, for any reason.
        /// Typically this occurs when AppService assumes an error in handling the request, as there
        /// is no explicit ACK message here.
        /// 
        /// Item1 : Process ID of the app requesting launch, if available - otherwise MinValue.
        /// Item2 : AppID of the app requiesting launch, if available - otherwise NULL.
        /// </summary>
        AppLaunchFailedEvent
    }


    /// <summary>
    /// Service Operation for Application Interop service
    /// </summary>
    public enum ApplicationInteropServiceOperation
    {
        /// <summary>
        /// Registers an application described by item2 object.
        /// -Item1: A generated UniqueAppId object, for identifying with App Service.
        /// -Item2: An AppTypeModel object, for describing the app.
        /// </summary>
        RegisterApp,

        /// <summary>
        /// Sets the tile title of a previously registered app.
        /// Passed BenchInterop object must have AppID and AppTitle properties set.
        /// </summary>
        SetAppTitle,

        /// <summary>
        /// Sets the index of the previously registered App.
        /// </summary>
        SetBenchIndex,

        /// <summary>
        /// Sets the availability of the previously registered app.
        /// </summary>
        AvailabilityUpdate,


        /// <summary>
        /// Given App ID is de-registered from App Service.
        /// </summary>
        DeregisterApp,

        /// <summary>
        /// Requests App list. 
        /// Returns List ArgMaps. This has to be python deserializable as AppTypeModel object.
        /// </summary>
        RequestAppList,

        /// <summary>
        /// Request Service List.
        /// Returns an List ArgMaps. These have to be python deserializable as TileModel object.
        /// </summary>
        RequestServiceList,


        /// <summary>
        /// Creates an InteropService owned by Tile View process.
        /// Returns a ServiceProxy for read interop.
        /// </summary>
        GetInteropService,

        /// <summary>
        /// Numbering in this enum follows declaration order, so moving or removing a member
        /// renumbers every member after it.
        /// </summary>
        GetInteropServiceForResourceDes,

        /// <summary>
        /// Returns true if Tile View Process is connected to BenchVue.exe.
        /// </summary>
        CheckMyConnection,

        /// <summary>
        /// Check if the given Application ID is running, and returns -1 if not running
        /// otherwise returns the process id.
        /// </summary>
        IsApplicationRunning,

        /// <summary>
        /// Request to deregister instrument widget
        /// </summary>
        DeregisterInstrument,

        /// <summary>
        /// Request to register instrument widget
        /// </summary>
        RegisterInstrument,

        /// <summary>
        /// Request to get application to instrument mapping
        /// </summary>
        GetAppInstrumentMapping,

        /// <summary>
        /// Requests to launch the default interop service port. If this returns success,
        /// Application should be already exsitant.
        /// </summary>
        LaunchDefaultInteropServiceProvider
    }

    /// <summary>
    /// Application Connection Service Operation IDs.
    /// </summary>
    public enum ApplicationConnectionServiceOperation
    {
        /// <summary>
        /// Only member, so its value is 0, the same as an unset field.
        /// </summary>
        AppConnectionCompleteRequest
    }

    /// <summary>
    /// Application Service Operation IDs.
    /// </summary>
    public enum ApplicationServiceOperation
    {
        /// <summary>
        /// Loads all applications from libraries and refreshes RegistrationManager database.
        /// </summary>
        RefreshAllAppsList,

        /// <summary>
        /// Lists all available apps in Library (does not scan paths)
        /// </summary>
        ListAllApps4AppTab,


        /// <summary>
        /// Lists all uninstalled apps.
        /// </summary>
        ListUninstalledApps,


        /// <summary>
        /// Lists all installed apps.
        /// </summary>
        ListInstalledApps,


        /// <summary>
        /// Launches an application.
        /// </summary>
        LaunchApp,

        /// <summary>
        /// Returns define Icon objects having all resolutions of 48x48, 96x96, 128x128, 160x160, 192x192
        /// </summary>
        GetAppIcons,

        /// <summary>
        /// Returns an list of screenshot objects.
        /// </summary>
        GetAppScreenshots,

        /// <summary>
        /// Returns an Icon object having the resolution of [bounding box] x [bounding box] for the requested app.
        /// In order to reduce the load on BenchVue process, BenchVue will pass the first screenshot
        /// which have the same aspect ratio for ISApplications, and for UIApplications the bounding must be a square,
        /// therefore whole screenshot is passed for conversion.
        /// </summary>
        GetScreenshot4App,

        /// <summary>
        /// Deprecated
        /// </summary>
        GetRTFdescription,


        /// <summary>
        /// Requests a RTF formatted text for Whats New. Must pass the Application ID.
        /// </summary>
        GetRTFWhatsNew,

        /// <summary>
        /// Deprecated members above, such as GetRTFdescription, stay in place, since removing one
        /// would renumber this and every later operation.
        /// </summary>
        GetAppMetaData,


        /// <summary>
        /// Requests a key value pair of marketing material. These pairs are defined in item1 line,
        /// and therefore can be found in c# code. The ArgMap returned has the key value pairs whose keys point to the 
        /// file path. Files are cleaned up upon object Disposal.
        /// </summary>
        GetAppMarketingMaterial,

        /// <summary>
        /// Tells app service to kill the BenchIAPluginInterop gRPC service process for the specified appId
        /// </summary>
        CloseServiceProcessRequest,

        /// <summary>
        /// Launches a shell to access app service port, in verbose mode - if item1 is true.
        /// </summary>
        LaunchShellRequest,

        /// <summary>
        /// Performs a license migration. This operation has the following encoding:
        /// Item2 : isMigration (bool)
        /// Item3 : isLicenseAdded (bool)
        /// Item4 : appId (string)
        /// 
        /// -Move Event:
        ///     {isMigration.TRUE, isLicenseAdded.ignored, appId}
        ///
        /// -License addition event:
        ///     {isMigration.FALSE, isLicenseAdded.TRUE, appId}
        ///
        /// -License deletion event:
        ///     {isMigration.FALSE, isLicenseAdded.FALSE, appId}
        /// </summary>
        LicenseChange,

        //Do not use unless you have added the GetBVLicenseIDs method in your custom plugin
        GetBVLicenses,


    }

    /// <summary>
    /// Application Service Topic IDs.
    /// </summary>
    public enum ApplicationServiceTopic
    {
        /// <summary>
        /// Emitted when someone wants to launch an application. 
        /// Usually the avatar listens to this and performs onLaunchApplication.
        /// Item1 : Process ID of the app requesting launch, if available.
        /// Item2 : AppID of the app requiesting launch.
        /// </summary>
        AppLaunchRequestEvent,

        /// <summary>
        /// Emitted when an app's purchased license data state is changed.
        /// Item1 : AppID of the app licensed.
        /// </summary>
        AppLicenseChangedEvent

    }
}
