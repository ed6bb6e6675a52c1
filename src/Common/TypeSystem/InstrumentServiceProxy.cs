/*
 * Forwards instrument-management requests to a remote service as named operations carrying ArgMap
 * parameters, and turns the replies into InstrumentResource lists, lock data, IO library info and
 * settings flags. It also relays four pushed service topics as .NET events. The constructor
 * subscribes to those topics, and each handler reads one field of the payload and raises the
 * matching event. Blocking methods use CallWait and treat a reply with no "ErrorCode" key as
 * success. Callback methods use Call with success and error callbacks built by the private maker
 * methods. GetAllInformation and GetAllInformationAsync both chain the same three steps: list the
 * resources, fetch IDN data, then attach icons.
 */
using Keysight.BenchVue.Common.Threading;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class InstrumentServiceProxy : BenchVueServiceProxyBase, IInstrumentServiceProxy
    {
        /// <summary>
        /// Receives the result of the callback-style methods; a null list means the error callback
        /// of one of the service calls fired.
        /// </summary>
        public delegate void ResourceManagerCallback(List<InstrumentResource> resources);

        /// <summary>
        /// Raised only from InstrumentListUpdateEventHandler, with arguments parsed from the pushed
        /// payload by InstrumentManagerListChangedEventArgs.FromArgMap.
        /// </summary>
        public event EventHandler<InstrumentManagerListChangedEventArgs> InstrumentListUpdateEvent;

        public event EventHandler<InstrumentManagerIsRefreshInProgressEventArgs> IsRefreshInProgressChanged;

        public event EventHandler<ShowOnlyFavortiesChangedEventArgs> ShowOnlyFavoritesChanged;

        public event EventHandler<InstrumentManagerSimulationModeChangedEventArgs> SimulationModeChanged;

        public InstrumentServiceProxy()
        {
            // Each topic is chosen by a lambda, and each handler receives the topic string and its
            // ArgMap payload, so the four events can fire as soon as the object is built.
            Subscribe<InstrumentServiceTopic>(() => InstrumentServiceTopic.InstrumentListUpdateEvent, InstrumentListUpdateEventHandler);
            Subscribe<InstrumentServiceTopic>(() => InstrumentServiceTopic.IsRefreshInProgressEvent, InstManagerIsRefreshInProgressEventHandler);
            Subscribe<InstrumentServiceTopic>(() => InstrumentServiceTopic.ShowOnlyFavoritesChangedEvent, InstManagerShowOnlyFavoritesChangedEventHandler);
            Subscribe<InstrumentServiceTopic>(() => InstrumentServiceTopic.SimulationModeChangedEvent, SimulationModeChangedEventHandler);
        }

        protected void InstrumentListUpdateEventHandler(string topic, ArgMap payload)
        {
            // The payload is parsed only when at least one listener is attached, so an odd payload
            // goes unnoticed until someone subscribes.
            if (InstrumentListUpdateEvent != null)
            {
                InstrumentManagerListChangedEventArgs args = InstrumentManagerListChangedEventArgs.FromArgMap(payload);
                InstrumentListUpdateEvent(this, args);
            }
        }

        protected void InstManagerIsRefreshInProgressEventHandler(string topic, ArgMap payload)
        {
            if (IsRefreshInProgressChanged != null)
            {
                // The value under "IsInProgress" is unboxed straight to bool, so a payload holding
                // anything but a boxed bool makes this handler throw instead of raising the event.
                bool inProgress = (bool)payload["IsInProgress"];
                IsRefreshInProgressChanged(this, new InstrumentManagerIsRefreshInProgressEventArgs(inProgress));
            }
        }

        protected void InstManagerShowOnlyFavoritesChangedEventHandler(string topic, ArgMap payload)
        {
            if (ShowOnlyFavoritesChanged != null)
            {
                // Same unboxing rule as the refresh handler, here for the "ShowOnlyFavorites" key.
                bool favorites = (bool)payload["ShowOnlyFavorites"];
                ShowOnlyFavoritesChanged(this, new ShowOnlyFavortiesChangedEventArgs(favorites));
            }
        }

        protected void SimulationModeChangedEventHandler(string topic, ArgMap payload)
        {
            if (SimulationModeChanged != null)
            {
                // Same unboxing rule, for the "IsSimulated" key.
                bool isSimulated = (bool)payload["IsSimulated"];
                SimulationModeChanged(this, new InstrumentManagerSimulationModeChangedEventArgs(isSimulated));
            }
        }

        /// <summary>
        /// Asks the service for its simulation flag and returns false when the reply can't be read.
        /// A bad or missing "IsSimulated" value is only logged, while the service check and
        /// error-code check run first and are not wrapped by the try.
        /// </summary>
        public bool IsSimulationMode()
        {
            VerifyService();

            bool isSimulated = false;
            // Null parameters are passed because the operation takes no arguments, and the call
            // waits up to the default timeout.
            ArgMap results = CallWait(() => InstrumentServiceOperation.IsSimulationMode, null, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(results);

            try
            {
                isSimulated = (bool)results["IsSimulated"];
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log("[PCShell.InstManagerServiceProxy] Got bad results in IsSimulationMode: " + e.Message);
            }

            return isSimulated;
        }

        /// <summary>
        /// Sends the new flag under "Simulated" and waits for the reply, which is not inspected, so
        /// this method reports no service-side error code.
        /// </summary>
        public void SetSimulationMode(bool simulated)
        {
            VerifyService();
            ArgMap parameters = new ArgMap();
            parameters["Simulated"] = simulated;
            this.CallWait(() => InstrumentServiceOperation.SetSimulationMode, parameters);
        }

        /// <summary>
        /// Sends the flag under "ShowOnlyFavorites" and waits; as with SetSimulationMode, the reply
        /// is not read.
        /// </summary>
        public void SetShowOnlyFavorites(bool showOnlyFavorites)
        {
            VerifyService();
            ArgMap parameters = new ArgMap();
            parameters["ShowOnlyFavorites"] = showOnlyFavorites;
            this.CallWait(() => InstrumentServiceOperation.SetShowOnlyFavorites, parameters);
        }

        /// <summary>
        /// The caller's list of model numbers is put into the map as-is under "DemoModelNumbers",
        /// with no per-item checks.
        /// </summary>
        public void InsertSimulatedInstrument(IList<string> modelNumbers)
        {
            VerifyService();
            var parameters = new ArgMap();
            parameters["DemoModelNumbers"] = modelNumbers;
            this.CallWait(() => InstrumentServiceOperation.InsertSimulatedInstrument, parameters);
        }

        /// <summary>
        /// Sends an empty parameter map, not null as the query methods do, and waits without
        /// reading the reply.
        /// </summary>
        public void RefreshOnStartup()
        {
            VerifyService();
            ArgMap parameters = new ArgMap();
            this.CallWait(() => InstrumentServiceOperation.RefreshOnStartup, parameters);
        }

        /// <summary>
        /// Fire-and-forget: Call gets null success and error callbacks, and no VerifyService check
        /// runs first. The resource goes out in its no-icon form next to the connect flag.
        /// </summary>
        public void NotifyResourceIsAbleToConnect(InstrumentResource instrumentResource, bool isAbleToConnect)
        {
            ArgMap parameters = new ArgMap();
            parameters.Add("Resource", instrumentResource.ToArgArrayNoIcon());
            parameters.Add("IsAbleToConnect", isAbleToConnect);
            Call(() => InstrumentServiceOperation.NotifyResourceIsAbleToConnect, parameters, null, null);
        }

        /// <summary>
        /// Runs three blocking calls in order, and each takes the list the previous one returned.
        /// So the icon step works on the resources rebuilt from the IDN reply, not on the list from
        /// GetResourceList, and any step's exception reaches the caller.
        /// </summary>
        public List<InstrumentResource> GetAllInformation()
        {
            List<InstrumentResource> resources = GetResourceList();
            resources = GetIDNInformation(resources);
            resources = GetResourceIcons(resources);
            return resources;
        }

        /// <summary>
        /// Same three-step chain without blocking: each step's callback starts the next step, and a
        /// null list at any point goes straight to the caller's callback, skipping the remaining
        /// steps.
        /// </summary>
        public void GetAllInformationAsync(ResourceManagerCallback callback)
        {
            ResourceManagerCallback idnCaller = delegate (List<InstrumentResource> resources)
            {
                // A null here means the list request's error callback fired, so the IDN and icon
                // requests are never sent.
                if (resources == null)
                {
                    callback(null);
                    return;
                }
                GetAllAyncIDNStep(resources, callback);
            };
            GetResourceListAsync(idnCaller);
        }

        /// <summary>
        /// Second link of the async chain: the IDN reply feeds iconCaller, which stops on null just
        /// like idnCaller does.
        /// </summary>
        private void GetAllAyncIDNStep(List<InstrumentResource> resources, ResourceManagerCallback callback)
        {
            ResourceManagerCallback iconCaller = delegate (List<InstrumentResource> rsrcs)
            {
                if (rsrcs == null)
                {
                    callback(null);
                    return;
                }
                GetAllIconStep(rsrcs, callback);
            };
            GetIDNInformationAsync(resources, iconCaller);
        }

        /// <summary>
        /// Last link: hands the caller's callback straight to GetResourceIconsAsync, so the final
        /// list the caller gets is the one IconListCallbackMaker builds.
        /// </summary>
        private void GetAllIconStep(List<InstrumentResource> resources, ResourceManagerCallback callback)
        {
            GetResourceIconsAsync(resources, callback);
        }

        /// <summary>
        /// Sends all model numbers in one request along with the optional icon size (0 by default),
        /// then attaches one icon per resource, looked up by model number. For example, two
        /// resources both with model "X" send ["X","X"], and both get the icon found under
        /// returnMap["X"].
        /// </summary>
        public List<InstrumentResource> GetResourceIcons(List<InstrumentResource> resources, int height = 0, int width = 0)
        {
            List<string> modelNums = new List<string>();

            foreach (InstrumentResource resource in resources)
            {
                // A resource with a null or empty model number stops the whole batch with a
                // NullReferenceException before any request goes out.
                if (string.IsNullOrEmpty(resource.Instrument.ModelNumber))
                    throw new NullReferenceException(); //Cannot query an Instrument resource with a null model number
                else
                    modelNums.Add(resource.Instrument.ModelNumber);
            }

            ArgMap parameters = new ArgMap();
            parameters.Add("ModelNumbers", DataUtilities.Instance.ConvertToArgList(modelNums));
            parameters.Add("Height", height);
            parameters.Add("Width", width);

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // Stays empty when the reply has no ReturnValue, so in that case the caller gets an
            // empty list rather than an exception, unlike GetResourceList.
            List<InstrumentResource> results = new List<InstrumentResource>();

            var iresult = CallWait(() => InstrumentServiceOperation.GetInstIcon, parameters, Constant.DefaultKFCallTimeout);

            stopWatch.Stop();
            // The elapsed time covers only the CallWait round trip and goes to the console, not to
            // BenchVueLogger.
            Console.WriteLine(" (InstProxy) Total time for meta data call transport: " + stopWatch.ElapsedMilliseconds);

            // A reply without an "ErrorCode" key counts as success; any nonzero code becomes the
            // exception built by BenchVueException.GetExceptionObject.
            int errorCode = 0;
            if (iresult.ContainsKey("ErrorCode"))
                errorCode = (int)iresult["ErrorCode"];

            if (errorCode != 0)
                throw BenchVueException.GetExceptionObject(iresult);

            //Loop through return_values and attach to each InstrumentResource
            if (iresult.ContainsKey(ServiceConstant.ReturnValue))
            {
                ArgMap returnMap = iresult[ServiceConstant.ReturnValue] as ArgMap;
                foreach (InstrumentResource resource in resources)
                {
                    // The icon is set on the caller's own resource objects, and those same objects
                    // go into results. A model number absent from the reply map makes the lookup
                    // or cast fail for the whole call.
                    resource.Icon = InstrumentIcon.FromArgArray((ArgMap)returnMap[resource.Instrument.ModelNumber]);
                    results.Add(resource);
                }
            }

            return results;
        }

        /// <summary>
        /// Callback form of GetResourceIcons: it sends only the model numbers, with no height or
        /// width, and returns at once. The empty-model-number check still throws synchronously on
        /// the caller's thread.
        /// </summary>
        public void GetResourceIconsAsync(List<InstrumentResource> resources, ResourceManagerCallback callback)
        {
            List<string> modelNums = new List<string>();
            foreach (InstrumentResource resource in resources)
            {
                if (string.IsNullOrEmpty(resource.Instrument.ModelNumber))
                    throw new NullReferenceException(); //Cannot query an Instrument resource with a null model number
                else
                    modelNums.Add(resource.Instrument.ModelNumber);
            }

            ArgMap parameters = new ArgMap();
            parameters.Add("ModelNumbers", DataUtilities.Instance.ConvertToArgList(modelNums));

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            Call(() => InstrumentServiceOperation.GetInstIcon, parameters,
                                IconListCallbackMaker(callback, resources),
                                ResourceListErrorCallbackMaker(callback));
        }

        /// <summary>
        /// Serializes each resource in its simple form under "ResourcesToUpdate" and blocks for the
        /// reply. The returned list holds new objects rebuilt from the reply, not the input ones,
        /// and it is empty when the reply has no ReturnValue.
        /// </summary>
        public List<InstrumentResource> GetIDNInformation(List<InstrumentResource> resources)
        {
            List<InstrumentResource> output = new List<InstrumentResource>();
            ArgMap parameters = new ArgMap();

            ArgList resourceList = new ArgList();

            foreach (InstrumentResource resource in resources)
                resourceList.Add(resource.ToArgArraySimple());

            parameters.Add("ResourcesToUpdate", resourceList);

            // No timeout is passed here, unlike most other blocking calls, so CallWait's own
            // default applies.
            var results = CallWait(() => InstrumentServiceOperation.IDNResources, parameters);

            int errorCode = 0;
            if (results.ContainsKey("ErrorCode"))
                errorCode = (int)results["ErrorCode"];

            if (errorCode != 0)
                throw BenchVueException.GetExceptionObject(results);

            if (results.Contains(ServiceConstant.ReturnValue))
            {
                foreach (var resource in results[ServiceConstant.ReturnValue] as ArgList)
                {
                    // Each reply entry is cast to ArgMap with as, so an entry of any other type
                    // reaches FromArgArray as null.
                    output.Add(InstrumentResource.FromArgArray(resource as ArgMap));
                }
            }

            return output;
        }

        /// <summary>
        /// Sends the same request as GetIDNInformation, but the reply is parsed by
        /// ResourceListCallbackMaker, the same parser the resource listing uses.
        /// </summary>
        public void GetIDNInformationAsync(List<InstrumentResource> resources, ResourceManagerCallback callback)
        {
            List<InstrumentResource> output = new List<InstrumentResource>();
            ArgMap parameters = new ArgMap();
            ArgList resourceList = new ArgList();

            foreach (InstrumentResource resource in resources)
                resourceList.Add(resource.ToArgArraySimple());

            parameters.Add("ResourcesToUpdate", resourceList);

            Call(() => InstrumentServiceOperation.IDNResources, parameters, ResourceListCallbackMaker(callback),
                                                                            ResourceListErrorCallbackMaker(callback));
        }

        /// <summary>
        /// Sends the resources under "Resources" with a fixed 30-second timeout instead of
        /// Constant.DefaultKFCallTimeout. Whatever VerifyErrorCodeIsZero returns is logged, and
        /// nothing is returned to the caller.
        /// </summary>
        public void DeviceClear(List<InstrumentResource> resources)
        {
            List<InstrumentResource> output = new List<InstrumentResource>();
            ArgMap parameters = new ArgMap();
            ArgList resourceList = new ArgList();

            foreach (InstrumentResource resource in resources)
                resourceList.Add(resource.ToArgArraySimple());

            parameters.Add("Resources", resourceList);

            var results = CallWait(() => InstrumentServiceOperation.DeviceClear, parameters, TimeSpan.FromSeconds(30));
            var errorCode = VerifyErrorCodeIsZero(results);
            BenchVueLogger.Instance.Log("[PCShell.InstManagerServiceProxy] clear instrument return with: " + errorCode);

        }

        /// <summary>
        /// Unlike the icon and IDN methods, a reply without ReturnValue throws here, so a
        /// successful return always gives a non-null list, though the list may have no entries.
        /// </summary>
        public List<InstrumentResource> GetResourceList()
        {
            VerifyService();

            List<InstrumentResource> resourceList = null;
            ArgMap parameters = new ArgMap();
            ArgMap results = CallWait(() => InstrumentServiceOperation.ListResources, parameters, Constant.DefaultKFCallTimeout);

            int errorCode = 0;
            if (results.ContainsKey("ErrorCode"))
                errorCode = (int)results["ErrorCode"];

            if (errorCode != 0)
                throw BenchVueException.GetExceptionObject(results);

            if (results.ContainsKey(ServiceConstant.ReturnValue))
            {
                ArgList rsrcList = results[ServiceConstant.ReturnValue] as ArgList;
                resourceList = new List<InstrumentResource>();

                foreach (var resource in rsrcList)
                {
                    // Each entry is cast directly to ArgMap, so an entry of another type throws
                    // InvalidCastException partway through the list.
                    resourceList.Add(InstrumentResource.FromArgArray((ArgMap)resource));
                }
            }
            else
            {
                throw new Exception("Failed to receive a valid instrument list.");
            }

            return resourceList;
        }

        /// <summary>
        /// Looks up one resource by address, sent as "ResourceId". A nonzero error code is logged
        /// with the whole reply before the exception is thrown, and a missing ReturnValue throws
        /// too, so null is never returned.
        /// </summary>
        public InstrumentResource GetResource(string Address)
        {
            BenchVueLogger.Instance.Log("[InstrumnetServiceProxy][GetResource] address = {0}", Address);
            VerifyService();

            InstrumentResource resource = null;
            ArgMap parameters = new ArgMap();
            parameters["ResourceId"] = Address;
            ArgMap results = CallWait(() => InstrumentServiceOperation.GetResource, parameters);

            int errorCode = 0;
            if (results.ContainsKey("ErrorCode"))
                errorCode = (int)results["ErrorCode"];

            if (errorCode != 0)
            {
                BenchVueLogger.Instance.Log("[InstrumnetServiceProxy][GetResource] nErrorCode = {0} {1}", errorCode, results); 
                throw BenchVueException.GetExceptionObject(results);
            }

            if (results.ContainsKey(ServiceConstant.ReturnValue))
            {
                resource = InstrumentResource.FromArgArray(results[ServiceConstant.ReturnValue] as ArgMap);
            }
            else
            {
                throw new Exception("Failed to receive a valid instrument Information.");
            }

            return resource;
        }

        /// <summary>
        /// Returns at once; the parsed list, or null on a transport error, arrives later through
        /// callback.
        /// </summary>
        public void GetResourceListAsync(ResourceManagerCallback callback)
        {
            ArgMap parameters = new ArgMap();
            Call(() => InstrumentServiceOperation.ListResources, parameters,
                                ResourceListCallbackMaker(callback),
                                ResourceListErrorCallbackMaker(callback));
        }

        /// <summary>
        /// Fire-and-forget refresh request with no VerifyService check and no callbacks, so this
        /// method sees no result or failure.
        /// </summary>
        public void RequestListRefresh()
        {
            ArgMap parameters = new ArgMap();
            Call(() => InstrumentServiceOperation.Refresh, parameters, null, null);
        }

        /// <summary>
        /// Like RequestListRefresh, but it runs VerifyService before sending.
        /// </summary>
        public void RequestInstrumentMetaDataListRefresh()
        {
            VerifyService();
            ArgMap parameters = new ArgMap();
            Call(() => InstrumentServiceOperation.RequestInstrumentMetaDataRefresh, parameters, null, null);
        }

        /// <summary>
        /// Builds the success callback for both the list and IDN requests. A nonzero "ErrorCode" is
        /// only printed to the console and parsing goes on; a missing or non-ArgList ReturnValue
        /// throws inside the callback, so func is never called.
        /// </summary>
        private CallSuccessCallback ResourceListCallbackMaker(ResourceManagerCallback func)
        {
            return (returnValue) =>
            {
                if (returnValue.ContainsKey("ErrorCode"))
                {
                    int nError = (int)returnValue["ErrorCode"];
                    if (nError != 0)
                        Console.WriteLine("\n Error Occured : " + nError);
                }

                List<InstrumentResource> resourceList = null;
                ArgList rsrcList = null;

                if (returnValue.ContainsKey(ServiceConstant.ReturnValue))
                {
                    rsrcList = returnValue[ServiceConstant.ReturnValue] as ArgList;
                }

                if (rsrcList != null)
                {
                    resourceList = new List<InstrumentResource>();

                    foreach (var resource in rsrcList)
                    {
                        resourceList.Add(InstrumentResource.FromArgArray((ArgMap)resource));
                    }
                }
                else
                {
                    throw new Exception("Failed to receive a valid instrument list.");
                }

                func(resourceList);
            };
        }

        /// <summary>
        /// Builds the error callback: it prints the error and passes null to func, which is what
        /// makes the async chain in GetAllInformationAsync stop early.
        /// </summary>
        private CallErrorCallback ResourceListErrorCallbackMaker(ResourceManagerCallback func)
        {
            return (returnValue) =>
            {
                Console.WriteLine(returnValue);
                func(null);

            };
        }

        /// <summary>
        /// Captures the resource list the request was made for. On success it sets each object's
        /// Icon, matched by model number, marks it IsModified (the blocking GetResourceIcons
        /// doesn't), and passes that same list instance to callback.
        /// </summary>
        private CallSuccessCallback IconListCallbackMaker(ResourceManagerCallback callback, List<InstrumentResource> rsrc)
        {
            return (returnValue) =>
            {
                int errorCode = 0;
                if (returnValue.ContainsKey("ErrorCode"))
                    errorCode = (int)returnValue["ErrorCode"];

                // Here a nonzero error code throws inside the callback instead of being printed,
                // so callback is not invoked in that case.
                if (errorCode != 0)
                    throw BenchVueException.GetExceptionObject(returnValue);

                //Loop through return_values and attach to each InstrumentResource
                if (returnValue.ContainsKey(ServiceConstant.ReturnValue))
                {
                    List<InstrumentResource> resourceList = rsrc;
                    ArgMap returnMap = returnValue[ServiceConstant.ReturnValue] as ArgMap;

                    foreach (var resource in resourceList)
                    {
                        resource.Icon = InstrumentIcon.FromArgArray((ArgMap)returnMap[resource.Instrument.ModelNumber]);
                        resource.IsModified = true;
                    }

                    callback(resourceList);
                }
                else
                {
                    throw new Exception("Failed to receive a valid icon list");
                }
            };
        }

        /// <summary>
        /// Same pattern as IsSimulationMode: query with no parameters, run the error-code check,
        /// then read "ShowOnlyFavorites", falling back to false and logging if the read fails.
        /// </summary>
        public bool IsShowOnlyFavorites()
        {
            VerifyService();

            bool isShowOnlyFavorites = false;
            ArgMap results = CallWait(() => InstrumentServiceOperation.IsShowOnlyFavorites, null, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(results);

            try
            {
                isShowOnlyFavorites = (bool)results["ShowOnlyFavorites"];
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log("[PCShell.InstManagerServiceProxy] Got bad results in IsShowOnlyFavorites: " + e.Message);
            }

            return isShowOnlyFavorites;
        }

        /// <summary>
        /// Reads "IsInProgress" the same way; it returns false when the value can't be read, which
        /// a caller can't tell apart from "not refreshing".
        /// </summary>
        public bool IsRefreshInProgress()
        {
            VerifyService();

            bool isShowOnlyFavorites = false;
            ArgMap results = CallWait(() => InstrumentServiceOperation.IsRefreshInProgress, null, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(results);

            try
            {
                isShowOnlyFavorites = (bool)results["IsInProgress"];
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log("[PCShell.InstManagerServiceProxy] Got bad results in IsRefreshInProgress: " + e.Message);
            }

            return isShowOnlyFavorites;
        }

        /// <summary>
        /// Uses a fixed 15-second timeout. Parsing errors are logged, not thrown, and the list
        /// keeps any entries parsed before the failure. For example, if the third entry is
        /// malformed, the first two are returned.
        /// </summary>
        public List<IOLibraryInfo> GetIOLibraries()
        {
            VerifyService();

            ArgMap results = CallWait(() => InstrumentServiceOperation.GetIOLibrariesInfo, null, TimeSpan.FromSeconds(15));
            VerifyErrorCodeIsZero(results);

            List<IOLibraryInfo> output = new List<IOLibraryInfo>();
            try
            {
                ArgList list = (ArgList)results["IOLibraries"];
                // The foreach casts every element of the list to ArgMap, so a non-map element
                // throws and is caught like any other parsing error.
                foreach (ArgMap entry in list)
                {
                    IOLibraryInfo info = IOLibraryInfo.FromArgMap(entry);
                    output.Add(info);
                }
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log("[PCShell.InstManagerServiceProxy] Got bad results in GetIOLibraries: " + e.Message);
            }

            return output;
        }

        public void LaunchIOLibraryGUI(IOLibraryVendor vendor)
        {
            VerifyService();
            ArgMap parameters = new ArgMap();
            // The enum goes over the wire as its integer value.
            parameters.Add("Vendor", (int)vendor);
            Call(() => InstrumentServiceOperation.LaunchIOLibraryGUI, parameters, null, null);
        }

        /// <summary>
        /// Returns the service's error code instead of throwing. It starts at -1, so a reply
        /// without an "ErrorCode" key reads as failure and only an explicit 0 means success.
        /// </summary>
        public int LockResources(string resourceid, ResourceLockContext oContext)
        {
            int errorCode = -1;
            VerifyService();

            ArgMap parameters = new ArgMap();

            parameters.Add("ResourceId", resourceid);
            parameters.Add("Context", oContext.ToArgArray());
            var results = CallWait(() => InstrumentServiceOperation.LockResource, parameters, Constant.DefaultKFCallTimeout);

            if (results.ContainsKey("ErrorCode"))
                errorCode = (int)results["ErrorCode"];

            return errorCode;
        }

        /// <summary>
        /// Throws only when the reply has an "ErrorCode" key with a nonzero value; a reply without
        /// the key returns silently even though errorCode starts at -1.
        /// </summary>
        public void UnLockResources(string resourceid, ResourceLockContext oContext)
        {
            VerifyService();

            ArgMap parameters = new ArgMap();

            parameters.Add("ResourceId", resourceid);
            parameters.Add("Context", oContext.ToArgArray());
            var results = CallWait(() => InstrumentServiceOperation.UnLockResource, parameters, Constant.DefaultKFCallTimeout);

            int errorCode = -1;

            if (results.ContainsKey("ErrorCode"))
                errorCode = (int)results["ErrorCode"];

            if (results.ContainsKey("ErrorCode") && errorCode != 0)
                throw BenchVueException.GetExceptionObject(results);
        }

        public LockStatus GetLockStatus(string resourceid)
        {
            int errorCode = -1;
            // The Locked default never reaches the caller: the method either overwrites it from
            // the reply or throws.
            LockStatus status = LockStatus.Locked;
            VerifyService();

            ArgMap parameters = new ArgMap();

            parameters.Add("ResourceId", resourceid);
            var results = CallWait(() => InstrumentServiceOperation.GetLockStatus, parameters, Constant.DefaultKFCallTimeout);

            if (results.ContainsKey("ErrorCode"))
                errorCode = (int)results["ErrorCode"];

            if (errorCode != 0)
                throw BenchVueException.GetExceptionObject(results);

            if (results.ContainsKey(ServiceConstant.ReturnValue))
            {
                // The reply value is unboxed as int and then cast to LockStatus, so it has to be a
                // boxed int.
                status = (LockStatus)(int)results[ServiceConstant.ReturnValue];
            }
            else
            {
                throw new Exception("Failed to receive a valid lock status.");
            }
            return status;
        }

        /// <summary>
        /// Builds a ResourceLockContext from the ReturnValue map. A nonzero error code or a missing
        /// ReturnValue throws, so null is never returned.
        /// </summary>
        public ResourceLockContext GetLockOwner(string resourceid)
        {
            ResourceLockContext context = null;
            VerifyService();

            ArgMap parameters = new ArgMap();

            parameters.Add("ResourceId", resourceid);
            var results = CallWait(() => InstrumentServiceOperation.GetLockOwner, parameters, Constant.DefaultKFCallTimeout);

            int errorCode = 0;

            if (results.ContainsKey("ErrorCode"))
                errorCode = (int)results["ErrorCode"];

            if (errorCode != 0)
                throw BenchVueException.GetExceptionObject(results);

            if (results.ContainsKey(ServiceConstant.ReturnValue))
            {
                context = new ResourceLockContext((ArgMap)results[ServiceConstant.ReturnValue]);
            }
            else
            {
                throw new Exception("Failed to receive a valid lock owner result.");
            }
            return context;
        }

        public int LockResourcesWait(string resourceid, ResourceLockContext LockContext)
        {
            return 0;
        }
    }
}
