using Keysight.CommunicationsFabric.Protocol;using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;

using XmlConvert = System.Xml.XmlConvert;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// @ApplicationInteropServiceProxy called the application interop service, which includes the application list
    /// and the interop services. This class provides the methods to interact with the service.  
    /// 
    /// </summary>
    public class ApplicationInteropServiceProxy : BenchVueServiceProxyBase, IApplicationInteropServiceProxy
    {
        /// <summary>
        /// Event that is triggered when the application list change (registration, deregistration, update).
        /// </summary>
        public event EventHandler<ApplicationInteropListArgs> ApplicationRegistrationChanged;

        /// <summary>
        /// Event that is triggered when the application launch fails, and the application crash is detected.
        /// The requestor can wake up if waiting or use this event to tell the resource descriptor. For example,
        /// while waiting to be able to return the interop service, if the error happens, the waiting thread shall
        /// wake up and report back the error.
        /// </summary>
        public event EventHandler<LaunchFailureArgs> ApplicationCrashDetected;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ApplicationInteropServiceProxy()
        {
            // subscribe the needed topics
            Subscribe<ApplicationInteropServiceTopic>(() => ApplicationInteropServiceTopic.AppRegistrationChangedEvent, RegistrationChangesHandler);
            // Both handlers hand the payload to a BackgroundWorker, so the delivery thread returns
            // at once even if subscribers block.
            Subscribe<ApplicationInteropServiceTopic>(() => ApplicationInteropServiceTopic.AppLaunchFailedEvent, LaunchFailureHandler);
            
        }

        private void LaunchFailureHandler(string topic, ArgMap payload)
        {
            // DoWork runs on a thread-pool thread, so subscribers are raised off the UI thread and
            // must marshal to the dispatcher themselves. An exception thrown in DoWork is caught
            // by BackgroundWorker and lands in RunWorkerCompleted, which nothing here handles.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler((sender, e) =>
            {
                LaunchFailureArgs args = new LaunchFailureArgs(payload);
                if (ApplicationCrashDetected != null)
                    ApplicationCrashDetected(this, args);
            });
            worker.RunWorkerAsync();
        }

        private void RegistrationChangesHandler(string topic, ArgMap payload)
        {
            //Note to BenchVue Team:  Please follow this pattern for event handlers that might cause Blocking
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler((sender, e) =>
                {
                    // Parsing happens on the worker as well. It requires the payload to carry its
                    // list under ServiceConstant.ReturnValue.
                    List<InteropApplication> apps = ParseAppList(payload);
                    if (ApplicationRegistrationChanged != null)
                        ApplicationRegistrationChanged(this, new ApplicationInteropListArgs(apps));
                });

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Register one application to the interop services.
        /// </summary>
        /// <param name="pluginName">Plugin name</param>
        /// <param name="displayName">Display name</param>
        /// <param name="applicationId">Application Id</param>
        /// <param name="oInteropsServices">Interop services list</param>
        /// <param name="processId">Process Id</param>
        /// <param name="visibleOnStartup">Whether the service need to be visible on startup</param>
        public void RegisterApplication(string pluginName, string displayName, string applicationId, IList<InteropsServiceType> oInteropsServices, int processId, Dictionary<InteropsServiceType, bool> visibleOnStartup)
        {
            // These key names are the contract with the service, so keep them exactly as written.
            ArgMap argMap = new ArgMap();
            argMap.Add("PluginName", pluginName);
            argMap.Add("DisplayName", displayName);
            argMap.Add("ProcessId", processId);
            argMap.Add("ApplicationId", applicationId);

            ArgList serviceList = new ArgList();
            // Services are sent as their integer enum values, in list order.
            for (int i = 0; i < oInteropsServices.Count(); i++)
                serviceList.Add((int)oInteropsServices[i]);

            argMap.Add("Interops", serviceList);

            ArgMap interopVisibleMap = new ArgMap();
            foreach (InteropsServiceType serviceType in visibleOnStartup.Keys)
            {
                // ArgMap keys are strings, so each service type is keyed by its integer written in
                // decimal. For example, a type whose value is 3 becomes key "3".
                interopVisibleMap.Add(((int)serviceType).ToString(), visibleOnStartup[serviceType]);
            }
            argMap.Add("InteropsVisibility", interopVisibleMap);


            // Uses blocking call here to register the app
            ArgMap retMap = CallWait(() => ApplicationInteropServiceOperation.RegisterApp, argMap);


            // Handles whether an error exists or not
            int error = 0;
            // A reply without ErrorCode counts as success. A non-zero code turns the whole reply
            // map into an exception. A code that is not a boxed int fails the cast.
            if (retMap.ContainsKey("ErrorCode"))
                error = (int)retMap["ErrorCode"];
            if (error != 0)
                throw BenchVueException.GetExceptionObject(retMap);
        }

        /// <summary>
        /// Deregister the application from the interops service.
        /// </summary>
        /// <param name="applicationId">The Id of the application to deregister.</param>
        /// <param name="pluginName">The plugin name of the application.</param>
        public void DeregisterApplication(string applicationId, string pluginName)
        {
            ArgMap argMap = new ArgMap();
            argMap.Add("ApplicationId", applicationId);
            argMap.Add("PluginName", pluginName);
            

            // Fire-and-forget, so no reply and no error code is checked.
            Call(() => ApplicationInteropServiceOperation.DeregisterApp, argMap);
                
        }
        
        /// <summary>
        /// Set the title of the registered application.
        /// </summary>
        /// <param name="pluginName">PluginName</param>
        /// <param name="title">New title</param>
        /// <param name="titleWithoutBenchIndex">TitleWithoutBenchIndex </param>
        /// <param name="ribbonTitle">RibbonTitle of active window </param>
        public void SetTitle(string pluginName, string title, string titleWithoutBenchIndex, string ribbonTitle )
        {
            ArgMap argMap = new ArgMap();
            argMap.Add("PluginName", pluginName);
            argMap.Add("Title", title);
            argMap.Add("RibbonTitle", ribbonTitle);
            argMap.Add("TitleWithoutBenchIndex", titleWithoutBenchIndex);

            // Fire-and-forget, like DeregisterApplication.
            Call(() => ApplicationInteropServiceOperation.SetAppTitle, argMap);

        }

        /// <summary>
        /// Update the availability of one interop service that belongs to the application identified using @name.
        /// </summary>
        /// <param name="name">The name of the application.</param>
        /// <param name="interopsServiceType">The interops service type that is being updated.</param>
        /// <param name="isAvailable">Whether the interops service is available.</param>
        public void UpdateInteropAvailability(string name, InteropsServiceType interopsServiceType, bool isAvailable)
        {
            ArgMap argMap = new ArgMap();
            argMap["PluginName"] = name;
            argMap["InteropsServiceType"] = (int)interopsServiceType;
            // The key is sent exactly as spelled here, so renaming it changes what goes over the
            // wire.
            argMap["Availablity"] = isAvailable;

            // Blocks without an explicit timeout, and the reply is ignored.
            CallWait(() => ApplicationInteropServiceOperation.AvailabilityUpdate, argMap);
        }

        /// <summary>
        /// Get the list of all application's interop services.
        /// </summary>
        /// <returns>The list of application interop services</returns>
        public List<InteropApplication> GetAllApplicationInterops()
        {
            // Returns null when the reply has no ReturnValue. GetAllInteropsServices returns an
            // empty list in the same case.
            ArgMap retObj = CallWait(() => ApplicationInteropServiceOperation.RequestAppList, new ArgMap(), Constant.DefaultKFCallTimeout);
            List<InteropApplication> appList = null;

            // Handle the error code
            int error = 0;
            if (retObj.ContainsKey("ErrorCode"))
                error = (int)retObj["ErrorCode"];
            if (error != 0)
            {
                throw BenchVueException.GetExceptionObject(retObj);
            }

            if (retObj.ContainsKey(ServiceConstant.ReturnValue))
            {
                appList = ParseAppList(retObj);
            }
            return appList;
        }

        private List<InteropApplication> ParseAppList(ArgMap args)
        {
            List<InteropApplication> applist = new List<InteropApplication>();

            // If ReturnValue is not an ArgList, `as` yields null and the foreach throws
            // NullReferenceException. Entries that are not ArgMaps reach InteropApplication as
            // null.
            ArgList appParamList = args[ServiceConstant.ReturnValue] as ArgList;
            foreach (object am in appParamList)
            {
                applist.Add(new InteropApplication(am as ArgMap));
            }

            return applist;
        }

        /// <summary>
        /// Get the list of all application's interop services.
        /// </summary>
        /// <returns>The list of application interop services</returns>
        public List<InteropApplication> GetAllInteropsServices()
        {
            ArgMap argMap = new ArgMap();
            List<InteropApplication> interopsServiceList = new List<InteropApplication>();

            //All calls to Blocking KF RPC calls should include an explict timeout, otherwise BenchVue can deadlock.
            ArgMap retObj = CallWait(() =>
                    ApplicationInteropServiceOperation.RequestServiceList, argMap, Constant.DefaultKFCallTimeout);

            // Handle the error code
            int error = 0;
            if (retObj.ContainsKey("ErrorCode"))
                error = (int)retObj["ErrorCode"];
            if (error != 0)
                throw BenchVueException.GetExceptionObject(retObj);

            if (retObj.ContainsKey(ServiceConstant.ReturnValue))
            {
                // The same shape rules as ParseAppList apply: a non-ArgList ReturnValue throws in
                // the foreach.
                ArgList interopsListParams = retObj[ServiceConstant.ReturnValue] as ArgList;
                foreach (object am in interopsListParams)
                {
                    interopsServiceList.Add(new InteropApplication(am as ArgMap));
                }
            }
            return interopsServiceList;
        }

        /// <summary>
        /// Get the list of specific interop application interop services.
        /// </summary>
        /// <returns>The list of application interop services</returns>
        public List<InteropApplication> GetAllInteropsServicesByType(InteropsServiceType interopServiceType)
        {
            ArgMap argMap = new ArgMap();
            // Uses the same RequestServiceList operation as GetAllInteropsServices, narrowed by
            // the added type key.
            argMap["InteropsServiceType"] = (int)interopServiceType;
            List<InteropApplication> interopsServiceList = new List<InteropApplication>();

            //All calls to Blocking KF RPC calls should include an explict timeout, otherwise BenchVue can deadlock.
            ArgMap retObj = CallWait(() =>
                    ApplicationInteropServiceOperation.RequestServiceList, argMap, Constant.DefaultKFCallTimeout);

            // Handle the error code
            int error = 0;
            if (retObj.ContainsKey("ErrorCode"))
                error = (int)retObj["ErrorCode"];
            if (error != 0)
                throw BenchVueException.GetExceptionObject(retObj);

            if (retObj.ContainsKey(ServiceConstant.ReturnValue))
            {
                ArgList interopsListParams = retObj[ServiceConstant.ReturnValue] as ArgList;
                foreach (object am in interopsListParams)
                {
                    interopsServiceList.Add(new InteropApplication(am as ArgMap));
                }
            }
            return interopsServiceList;
        }

        /// <summary>
        /// Get the specific application's interop services.
        /// </summary>
        /// <param name="interopServiceType">The intended service type</param>
        /// <param name="bStartIfNotRunning">Whether to launch it if no related app is running</param>
        /// <returns>The specified application interop service</returns>
        public InteropApplication GetInteropService(InteropsServiceType interopServiceType, bool bStartIfNotRunning)
        {
            ArgMap argMap = new ArgMap();
            argMap["InteropsServiceType"] = (int)interopServiceType;
            argMap["StartIfNotRunning"] = bStartIfNotRunning;
            InteropApplication service = null;

            //All calls to Blocking KF RPC calls should include an explict timeout.  In this case we do not want an infinite timeout.
            //If no service is found, LaunchDefaultInteropServiceProvider is run independently.
            ArgMap retObj = CallWait(() =>
                    ApplicationInteropServiceOperation.GetInteropService, argMap, TimeSpan.FromMilliseconds(60000.0));

            // Handle the error code
            int error = 0;
            if (retObj.ContainsKey("ErrorCode"))
                error = (int)retObj["ErrorCode"];
            if (error != 0)
                throw BenchVueException.GetExceptionObject(retObj);

            // A launch is attempted only when the reply has no ReturnValue and bStartIfNotRunning
            // is true. Otherwise the result may be null.
            if (retObj.ContainsKey(ServiceConstant.ReturnValue))
            {
                service = new InteropApplication((ArgMap)retObj[ServiceConstant.ReturnValue]);
            }
            else if (bStartIfNotRunning) //fall through case to launch if there's no result found, but BLOCK until it is completed - only blocks calling thread
            {
                // Blocks the calling thread through the launch call, a 5 s sleep and a second
                // lookup of up to 8 s.
                service = LaunchDefaultInteropServiceProvider(interopServiceType, bStartIfNotRunning);
            }

            return service;
        }

        /// <summary>
        /// Get the specific application's interop services.
        /// </summary>
        /// <param name="interopServiceType">The intended service type</param>
        /// <param name="ResourceDescriptor">Resource descriptor</param>
        /// <returns>The specified application interop service</returns>
        public InteropApplication GetInteropService(InteropsServiceType interopServiceType, string ResourceDescriptor)
        {
            ArgMap argMap = new ArgMap();
            argMap["InteropsServiceType"] = (int)interopServiceType;
            argMap["ResourceDescriptor"] = ResourceDescriptor;
            InteropApplication service = null;

            // No explicit timeout is passed here, unlike the other lookup overload, which uses
            // 60000 ms (60 s).
            ArgMap retObj = CallWait(() =>
                    ApplicationInteropServiceOperation.GetInteropServiceForResourceDes, argMap);

            // Handle the error code
            int error = 0;
            if (retObj.ContainsKey("ErrorCode"))
                error = (int)retObj["ErrorCode"];
            if (error != 0)
                throw BenchVueException.GetExceptionObject(retObj);

            if (retObj.ContainsKey(ServiceConstant.ReturnValue))
            {
                service = new InteropApplication((ArgMap)retObj[ServiceConstant.ReturnValue]);
            }
            return service;
        }

        private InteropApplication LaunchDefaultInteropServiceProvider(InteropsServiceType interopServiceType, bool bStartIfNotRunning)
        {
            ArgMap argMap = new ArgMap();
            argMap["InteropsServiceType"] = (int)interopServiceType;
            argMap["StartIfNotRunning"] = bStartIfNotRunning;
            InteropApplication service = null;

            // argMap is reused for the follow-up GetInteropService call, which therefore sends the
            // same type and start flag.
            ArgMap retObj = CallWait(() => ApplicationInteropServiceOperation.LaunchDefaultInteropServiceProvider, argMap);
            int error = 0;
            if (retObj.ContainsKey("ErrorCode"))
                error = (int)retObj["ErrorCode"];
            if (error != 0)
                throw BenchVueException.GetExceptionObject(retObj);
            else
            {
                // Fixed 5 s wait for the provider to start, then one lookup with an 8 s timeout,
                // so about 13 s plus the launch call. The result is null if the provider has still
                // not answered with a ReturnValue.
                System.Threading.Thread.Sleep(5000);
                //wait 5 seconds for the provider to start before asking for the service again.
                retObj = CallWait(() =>
                        ApplicationInteropServiceOperation.GetInteropService, argMap, TimeSpan.FromMilliseconds(8000.0));
                // Handle the error code
                error = 0;
                if (retObj.ContainsKey("ErrorCode"))
                    error = (int)retObj["ErrorCode"];
                if (error != 0)
                    throw BenchVueException.GetExceptionObject(retObj);

                if (retObj.ContainsKey(ServiceConstant.ReturnValue))
                {
                    service = new InteropApplication((ArgMap)retObj[ServiceConstant.ReturnValue]);
                }
            }

            return service;
        }

        /// <summary>
        /// Check whether the application is running or not.
        /// </summary>
        /// <param name="applicationId">Application Id that needs to be checked.</param>
        /// <param name="resourceDescriptor">Instrument descriptor that is used by the specified app.</param>
        /// <returns>Whether the application is running or not.</returns>
        public bool IsApplicationRunning(string applicationId, string resourceDescriptor = "")
        {
            bool bRunning = false;

            ArgMap argMap = new ArgMap();
            argMap["ApplicationId"] = applicationId;
            argMap["ResourceDescriptor"] = resourceDescriptor;

            ArgMap retObj = CallWait(() =>
                    ApplicationInteropServiceOperation.IsApplicationRunning, argMap);

            // Handle the error code
            int error = 0;
            if (retObj.ContainsKey("ErrorCode"))
                error = (int)retObj["ErrorCode"];
            if (error != 0)
                throw BenchVueException.GetExceptionObject(retObj);

            if (retObj.ContainsKey(ServiceConstant.ReturnValue))
            {
                // Defaults to false when the reply carries no ReturnValue.
                bRunning = retObj.GetBool(ServiceConstant.ReturnValue);
            }
            return bRunning;
        }

        /// <summary>
        /// Register instrument.
        /// </summary>
        /// <param name="resourceDescriptor">The instrument resource descriptor.</param>
        /// <param name="pluginName">The plugin name that uses this instrument.</param>
        public bool RegisterInstrument(string resourceDescriptor, string pluginName)
        {
            ArgMap argMap = new ArgMap();
            argMap.Add("ResourceDescriptor", resourceDescriptor);
            argMap.Add("PluginName", pluginName);
            // The current process id is sent under "PId". That differs in case from the
            // "ProcessId" key used by RegisterApplication.
            argMap.Add("PId", Process.GetCurrentProcess().Id);
            ArgMap retObj = CallWait(() =>
                    ApplicationInteropServiceOperation.RegisterInstrument, argMap, Constant.DefaultKFCallTimeout);

            // Handle the error code
            int error = 0;
            if (retObj.ContainsKey("ErrorCode"))
                error = (int)retObj["ErrorCode"];
            // A non-zero ErrorCode is reported as false rather than thrown. DeregisterInstrument
            // throws instead.
            if (error != 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Deregister instrument.
        /// </summary>
        /// <param name="resourceDescriptor">The instrument resource descriptor.</param>
        /// <param name="pluginName">The plugin name that uses this instrument.</param>
        public void DeregisterInstrument(string resourceDescriptor, string pluginName)
        {
            ArgMap argMap = new ArgMap();
            argMap.Add("ResourceDescriptor", resourceDescriptor);
            argMap.Add("PluginName", pluginName);

            ArgMap retObj = CallWait(() =>
                    ApplicationInteropServiceOperation.DeregisterInstrument, argMap, Constant.DefaultKFCallTimeout);

            // Handle the error code
            int error = 0;
            if (retObj.ContainsKey("ErrorCode"))
                error = (int)retObj["ErrorCode"];
            if (error != 0)
                throw BenchVueException.GetExceptionObject(retObj);
        }

        /// <summary>
        /// Get a dictionary of all of the app instrument connections managed by the service
        /// </summary>
        /// <returns>Dictionary of all of the app instrument connections managed by the service.
        /// Key - PluginName, Value - string list of connections.
        /// </returns>
        public Dictionary<string, List<string>> GetAppInstrumentMapping()
        {
            ArgMap argMap = new ArgMap();
            ArgMap retObj = CallWait(() =>
                    ApplicationInteropServiceOperation.GetAppInstrumentMapping, argMap);

            // Handle the error code
            Dictionary<string, List<string>> mappings = new Dictionary<string, List<string>>();
            int error = 0;
            if (retObj.ContainsKey("ErrorCode"))
                error = (int)retObj["ErrorCode"];
            if (error != 0)
                throw BenchVueException.GetExceptionObject(retObj);
            else
            {
                if (retObj.ContainsKey(ServiceConstant.ReturnValue))
                {
                    // Each key is a plugin name, and its value is an ArgList of resource
                    // descriptors.
                    ArgMap appInsts = retObj[ServiceConstant.ReturnValue] as ArgMap;
                    foreach (string pluginName in appInsts.Keys)
                    {
                        List<string> rIds = DataUtilities.Instance.ConvertArgListToGenericList<string>(appInsts[pluginName] as ArgList);
                        mappings.Add(pluginName, rIds);
                    }
                }
            }
            return mappings;
        }
    }

    /// <summary>
    /// Arguments for events related to the application list from @InteropService
    /// </summary>
    public class ApplicationInteropListArgs : EventArgs
    {
        /// <summary>
        /// List of interop applications.
        /// </summary>
        public List<InteropApplication> InteropApplications;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="apps">List of applications</param>
        public ApplicationInteropListArgs(List<InteropApplication> apps)
        {
            // The list is stored as given, not copied, so subscribers share it.
            InteropApplications = apps;
        }
    }
}
