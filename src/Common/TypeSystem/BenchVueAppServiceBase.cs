using Keysight.BenchVue.Common.Automation;
using Keysight.CommunicationsFabric.Protocol;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// This is the BenchVue AppService Base class. We are intentionally maintaining backwards compatibility between this base class and
    /// Service interface methodolgy because prior to version 2.1 of the Application SDK the base class and service interface _were_ synonymous.
    /// To date there are applications out there that utilize this class and its deprecated service interface methodology.  To remain compatible with
    /// these applications we must continue to support it.
    /// </summary>
    public abstract class BenchVueAppServiceBase : IDisposable
    {
        #region Protected Members
        //Service
        protected MService _Service = null;
        protected ICommunicationManager commManager = null;
        protected Dictionary<string, KCFServiceDelegate> _supportedOperations;
        protected Dictionary<InteropsServiceType, IInteropsServiceContract> _InteropsServices;
        /// <summary>
        /// Contains the status of whether a given interop service was visible on load.
        /// </summary>        
        protected Dictionary<InteropsServiceType, bool> _InteropServiceVisible;
        protected string _CommUniqueId; // This is the unique KCF Name for this particular BenchVue Application Instance
        protected string _displayName; // Name of the application
        
        /// <summary>
        /// _CommUniqueId carries a unique suffix for each instance. This key stays the plain
        /// display name, so repeated launches are grouped as one application.
        /// </summary>
        protected string _ApplicationKey; // This is a name that identifies a specific application, so iterative invocations will be registered as one thing

        protected ApplicationInteropServiceProxy appInteropProxy;
        #endregion

        #region Private Members
        private object _KingfisherLock = new object();
        private List<string> _RegisteredInstruments = new List<string>();
        #endregion

        public abstract AppAutomationServer GetAutomationServer();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dispName"></param>
        public BenchVueAppServiceBase(string dispName)
        {
            _displayName = dispName;
            _ApplicationKey = dispName;
            _InteropsServices = new Dictionary<InteropsServiceType, IInteropsServiceContract>();
            _InteropServiceVisible = new Dictionary<InteropsServiceType, bool>();
            // Each instance gets a distinct service name, so several copies of the same app can
            // run side by side.
            _CommUniqueId = _displayName + Constant.GetUniqueString(80);
        }

        /// <summary>
        /// Begin Communications Fabric Initialization, Setup and Registration
        /// </summary>
        protected void StartInterop()
        {

            // The operation table must exist before the service starts, because incoming calls
            // read _supportedOperations as soon as the callback is wired.
            PopulateOperations();
            //Setup Service;
            this._Service = new MService();
            this._Service.ServiceName = _CommUniqueId;
            this._Service.ServiceCalledCallback += new Action<ServiceParameters>(this.commPlugin_OnService);
            this._Service.Start();
            // Registration happens only after the service is reported ready, so the framework can
            // call back as soon as it learns the name.
            MUtilities.WaitForServiceReady(this._CommUniqueId, 10000);

            //Register with the framework class
            this.appInteropProxy = new ApplicationInteropServiceProxy();
            // The service types are taken at this moment. Interop services registered after
            // StartInterop are not in the list sent to the framework.
            var servicestypes = _InteropsServices.Keys.ToList();
            this.appInteropProxy.RegisterApplication(this._CommUniqueId, this._displayName, this._ApplicationKey, servicestypes, Process.GetCurrentProcess().Id, _InteropServiceVisible);
        }

        /// <summary>
        /// Destroy the Communications Fabric resources of this Application, and De-Register with the framework.
        /// </summary>
        protected void KFDestroy()
        {
            // Deregistration comes before the service is closed, so the framework stops routing
            // calls to a name that is about to disappear.
            BenchVueLogger.Instance.Log(string.Format("[BenchVueAppServiceBase.{0}] Deregistering self from framework", this._CommUniqueId));
            if (appInteropProxy != null)
            {
                this.appInteropProxy.DeregisterApplication(this._displayName, this._CommUniqueId);
            }
            // Destroy roaming service
            if (_Service != null)
                this._Service.Close();
            // Destroy possible client connections
            RemoteConnection.Close();
        }

        /// <summary>
        /// Callback to KCF message delegate. Coordinate the Interops Layers and handle KCF Service calling delegation
        /// </summary>
        /// <param name="svcParms">The Information about the Invocation of this service</param>
        private void commPlugin_OnService(ServiceParameters svcParms)
        {
            // The work runs on a thread-pool thread, so the fabric callback returns at once.
            // Handlers must therefore tolerate running concurrently.
            System.Threading.ThreadPool.QueueUserWorkItem((x) =>
            {
                ArgMap map = null;
                try
                {
                    // Check if the service operation is supported by one of our interops services. 
                    if (svcParms.OperationId != null)
                    {
                        // Built-in operations such as keep-alive are checked first. A registered
                        // interop service is consulted only when no built-in handler matches.
                        if (_supportedOperations.ContainsKey(svcParms.OperationId))
                        {
                            map = _supportedOperations[svcParms.OperationId](svcParms);
                        }
                        else // The other common Interops Services haven't handled this request, where do we go
                        {
                            // The first service whose CanHandleServiceRequest returns true gets
                            // the request, in dictionary enumeration order. If none matches, or
                            // OperationId is null, a null map is sent.
                            for (int i = 0; i < _InteropsServices.Count(); i++)
                            {
                                var service = _InteropsServices.Values.ElementAt(i);
                                if (service.CanHandleServiceRequest(svcParms.OperationId))
                                {
                                    // Delegate the onservice handling over to the specific custom plugin implementation service know about
                                    map = service.OnService(svcParms);
                                    break;
                                }

                            }
                        }

                    }
                    // Communication Manager disconnected, do not respond
                    if (RemoteConnection.IsConnected())
                        svcParms.ResponseCallback(map, null);
                }
                catch (Exception e)
                {
                    string error = string.Format(@"Keysight BenchVue encountered exception {0} handling request {1}.", e.Message, svcParms.OperationId);
                    BenchVueLogger.Instance.Log(error);
                    if (RemoteConnection.IsConnected())
                        svcParms.ResponseCallback(null, error);
                }
            });
        }

        /// <summary>
        /// Respond to the framework "KeepAlive" query.  ALL BenchVue Applications automatically respond to this query.  This lets us know that there's a legit, running
        /// application named DisplayName
        /// </summary>
        /// <param name="parms"></param>
        public ArgMap RespondToKeepAlive(ServiceParameters parms)
        {
            return new ArgMap();
        }

        /// <summary>
        /// The calling application should call this function supplying the created IInteropsService interface so BenchVue
        /// can communicate with the application instance
        /// </summary>
        /// <param name="oInteropsService">The interops service to be registered with BenchVue</param>
        /// <param name="visibleOnStartup">Flag used to indicate if Interops Service is visible on start up or not.</param>
        public void RegisterInteropsService(IInteropsServiceContract oInteropsService,  bool visibleOnStartup = true)
        {
            // Services are keyed by type, so registering a second service of the same type
            // replaces the first.
            _InteropsServices[oInteropsService.GetServiceType] = oInteropsService;
            this._InteropServiceVisible[oInteropsService.GetServiceType] = visibleOnStartup;
        }

        /// <summary>
        /// This function provides control over the display status of the interop services and therefore the publication status. This call
        /// should be used if the plugin developer which to disable or reenable a interops service to BenchVue.
        /// *Warning*
        /// Make sure the interopsService has been registered with BenchVue before using this function
        /// </summary>
        /// <param name="interopsService"></param>
        /// <param name="visible"></param>
        public void ToggleInteropServiceAvailability(IInteropsServiceContract interopsService, bool visible)
        {
            // Service types that were never registered are ignored, with no call to the framework.
            if (this._InteropsServices.ContainsKey(interopsService.GetServiceType))
            {
                this._InteropServiceVisible[interopsService.GetServiceType] = visible;
                using (var interopService = new ApplicationInteropServiceProxy())
                {
                    interopService.UpdateInteropAvailability(this._CommUniqueId, interopsService.GetServiceType, visible);
                }
            }
        }

        /// <summary>
        /// Controls the availability of automation interfaces for the given BenchVue Application instance. This may have a cascade effect
        /// and cause any scripts controlling this application to exit.
        /// </summary>
        public bool AutomationAvailablity
        {
            get
            {
                // Reads as false when no automation client service has been registered.
                bool automationsStatus = false;
                if (this._InteropsServices.ContainsKey(InteropsServiceType.AppAutomationClient))
                {
                    automationsStatus = this._InteropServiceVisible[InteropsServiceType.AppAutomationClient];
                }
                return automationsStatus;
            }
            set
            {
                // The framework is contacted only when the automation client is registered and the
                // value actually changes.
                if (this._InteropsServices.ContainsKey(InteropsServiceType.AppAutomationClient) && (this._InteropServiceVisible[InteropsServiceType.AppAutomationClient] != value))
                {
                    this._InteropServiceVisible[InteropsServiceType.AppAutomationClient] = value;
                    using (var interopService = new ApplicationInteropServiceProxy())
                    {
                        BenchVueLogger.Instance.Log(string.Format("[BenchVueAppServiceBase.AutomationAvailability] Setting app availability to {0}", value));
                        interopService.UpdateInteropAvailability(this._CommUniqueId, InteropsServiceType.AppAutomationClient, value);
                        BenchVueLogger.Instance.Log(string.Format("[BenchVueAppServiceBase.AutomationAvailability] Done setting app availability to {0}", value));
                    }
                }

                // Also update the AutomationServer itself - this makes it so that an already-taken-design-mode automation app can disable itself completely.
                AppAutomationServer autoServer = this.GetAutomationServer();
                if (autoServer != null)
                {
                    autoServer.SetDesignModeInternal(value);
                }
            }
        }
        /// <summary>
        /// This client request gets the list of currently registered instruments with the Service.
        /// </summary>
        public List<string> GetRegisteredInstruments()
        {
            // Callers get a copy, so changing it never affects the tracked list.
            var registeredInstruments = new List<string>(this._RegisteredInstruments);
            return registeredInstruments;
        }

        /// <summary>
        /// Deregister all instruments, possibly for the purpose of cleaning up data structures in idle state.
        /// </summary>
        public void DeregisterAllInstruments()
        {
            if (this._RegisteredInstruments == null || _RegisteredInstruments.Count == 0)
                return;

            var interopService = new ApplicationInteropServiceProxy();
            // Walking backwards keeps indices of entries not yet visited valid while items are
            // removed. RegisterInstrument never adds duplicates, so removing by value removes
            // index i.
            for (var i = _RegisteredInstruments.Count - 1; i >= 0; i--)
            {

                interopService.DeregisterInstrument(_RegisteredInstruments[i], this._CommUniqueId);
                this._RegisteredInstruments.Remove(_RegisteredInstruments[i]);
            }
        }

        /// <summary>
        /// This client request registers and tracks the instrument residing at resourceDescriptor(VISAAddress+IOLibraryID) with the service
        /// Instruments registered with BenchVue will persist the duration of application execution unless manually deregistered
        /// Instruments trying to be autodetected should use Connection Parameters VISAAddress and the IOLibraryID as the "resourceDescriptor"
        /// </summary>
        /// <param name="resourceDescriptor">VISAAddress+IOLibraryId</param>
        public void RegisterInstrument(string resourceDescriptor)
        {
            //Make the call to the framework to notify of resource registration
            var interopService = new ApplicationInteropServiceProxy();
            var result = interopService.RegisterInstrument(resourceDescriptor, _CommUniqueId);
            //update interoperable listener to
            if (result == true && !_RegisteredInstruments.Contains(resourceDescriptor))
            {
                this._RegisteredInstruments.Add(resourceDescriptor);
            }
        }

        /// <summary>
        /// These client request deregister and tracks the instrument residing at resourceDescriptor(VISAAddress+IOLibraryID) with the service
        /// </summary>
        public void DeregisterInstrument(string resourceDescriptor)
        {
            var interopService = new ApplicationInteropServiceProxy();
            interopService.DeregisterInstrument(resourceDescriptor, _CommUniqueId);
            // The local entry is dropped whatever the framework call did.
            this._RegisteredInstruments.Remove(resourceDescriptor);
        }

        //Determines if the resource descriptor is registered by this instance of application
        /// <summary>
        /// These client request determines if an instrument with resource descriptor is controlled by this application.
        /// </summary>
        /// <param name="resourceDescriptor">VISAAddress and IOLibraryID</param>
        public bool IsRegisterInstrument(string resourceDescriptor)
        {
            bool isRegisteredInstrument = false;
            foreach(var i in _RegisteredInstruments)
            {
                // The comparison is ordinal and case-sensitive, so the descriptor must match
                // exactly as it was registered.
                if (i.Equals(resourceDescriptor))
                {
                    isRegisteredInstrument = true;
                    break;
                }
            }
            return isRegisteredInstrument;
        }

        /// <summary>  
        /// Checks if there's an application currently running which is registered under DisplayName 
        /// </summary>
        /// <param name="DisplayName"></param>
        public static bool IsApplicationRunning(string DisplayName)
        {
            var interopService = new ApplicationInteropServiceProxy();
            return interopService.IsApplicationRunning(DisplayName, "");
        }

        /// <summary>
        /// Supply operation handlers, delegates the handling of operations to a specific function
        /// </summary>
        private void PopulateOperations()
        {
            this._supportedOperations = new Dictionary<string, KCFServiceDelegate>();
            this._supportedOperations.Add("BenchVueApplicationKeepAliveService", RespondToKeepAlive);
        }

        /// <summary>
        /// KCF ServiceName of the application
        /// </summary>
        public string UniqueID
        {
            get
            {
                return _CommUniqueId;
            }
        }

        /// <summary>
        /// Dispose of the Resources before termination of BenchVue
        /// </summary>
        public void Dispose()
        {
            // Interop services are disposed before the framework deregistration and service
            // shutdown in KFDestroy.
            for(int i=0;i< _InteropsServices.Count();i++)
            {
                var service = _InteropsServices.Values.ElementAt(i);
                service.Dispose();
            }
            KFDestroy();
        }

        /// <summary>
        /// Create Registry Entries Upon Startup
        /// </summary>
        /// <param name="oParser"></param>
        public static void CreateAppRegistyEntries(CommandLineArgumentsHelper oParser)
        {
            // Outside register mode this returns at once and the process keeps running.
            if (oParser.RegisterMode == false) // Only proceed when running in register mode
                return;

            Assembly asm = Assembly.GetEntryAssembly();
            // Add App installed location to local machine registery.
            try
            {
                // Writing under HKEY_LOCAL_MACHINE needs administrative rights. Each missing key
                // level is created, so the first run builds the whole path.
                RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Keysight", true);
                if (softwareKey == null)
                {
                    softwareKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Keysight");
                }
                RegistryKey benchVueKey = softwareKey.OpenSubKey("BenchVue", true);
                if (benchVueKey == null)
                {
                    benchVueKey = softwareKey.CreateSubKey("BenchVue");
                }
                RegistryKey applicationsKey = benchVueKey.OpenSubKey("ApplicationPlugins", true);
                if (applicationsKey == null)
                {
                    applicationsKey = benchVueKey.CreateSubKey("ApplicationPlugins");
                }

                // Add app entry to BenchVue registry area - which will cause the App to be registered when BenchVue runs

                RegistryKey plugInAppPlugIn = applicationsKey.OpenSubKey(asm.GetName().Name, true);   // Idempotent
                if (plugInAppPlugIn == null)
                    plugInAppPlugIn = applicationsKey.CreateSubKey(asm.GetName().Name);
                var modLocation = asm.Location;
                plugInAppPlugIn.SetValue("InstallLocation", modLocation, RegistryValueKind.String);
                // The Version object is stored in its string form, for example 2.1.0.0.
                plugInAppPlugIn.SetValue("CurrentVersion", asm.GetName().Version, RegistryValueKind.String);
                plugInAppPlugIn.SetValue("AssemblyName", asm.GetName().Name + ".exe", RegistryValueKind.String);
            }

            catch (Exception e)
            {
                MessageBox.Show(e.Message, asm.GetName().Name + ": Failed to register settings");
            }
            // The process always ends here, whether registration succeeded or failed.
            Environment.Exit(0); // Registration run is complete.

        }
    }
}
