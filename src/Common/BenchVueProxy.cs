/*
 * Keeps local, lock-guarded caches of the bench tiles and the registered interop applications.
 * Both constructors fill these caches from two service proxies that are created on background
 * tasks, and lookup queries are answered from snapshot arrays of the caches. Each tile-list update
 * replaces the tile cache, re-appends tiles whose AppID contains "pathwave", releases any pending
 * launch wait and then re-reads the interop list. That interop handler in turn re-inserts
 * "pathwave" interops and raises BenchUpdateEvent. Launching an application records the target
 * address and id under _syncRoot, resets a ManualResetEvent and blocks on it until a tile update
 * shows the app or a crash notice for the same resource arrives. The AddPW, RemovePathwave and
 * UpdateBenhService methods edit the caches directly between service updates.
 */
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Keysight.BenchVue.Common
{
    /// <summary>
    /// This class provides us the abstraction layer over the whole chunk of service proxies and provide
    /// purpose oriented methods. We can extend this class in future for more specialized functions or...
    /// for additional security checks. The idea is always procted from the services not the shell...
    /// </summary>
    public class BenchVueProxy : ServiceProxyBase
    {
        /// <summary>
        /// Created on a background task by StartTilesUpdateListener, so it stays null until that
        /// task has run, and it is null again after Dispose.
        /// </summary>
        private TileServiceProxy _TileProxy = null;
        /// <summary>
        /// Set by StartAppInteropsListener on a background task and cleared by Dispose;
        /// RefreshAppInterops does nothing while it is null.
        /// </summary>
        private ApplicationInteropServiceProxy _appInteropProxy = null;

        //collection...
        private object _tileLock = new object();  //lock for tiles..
        /// <summary>
        /// Replaced as a whole on each tile update rather than edited in place, and handed to
        /// callers only as a GetAllTiles copy; guarded by _tileLock.
        /// </summary>
        private List<TileModel> _BenchTiles = new List<TileModel>();

        /// <summary>
        /// Guards every read and every replacement of _interopsApplications.
        /// </summary>
        private object _interopsLock = new object();  // lock for interops
        /// <summary>
        /// Replaced on each registration change by the service's list plus any preserved "pathwave"
        /// entries; read through GetAllInterops copies.
        /// </summary>
        private List<InteropApplication> _interopsApplications = new List<InteropApplication>();

        /// <summary>
        /// Raised after the interop cache has been rebuilt, which also happens at the end of every
        /// tile update.
        /// </summary>
        public event EventHandler BenchUpdateEvent;

        /// <summary>
        /// Passes null as the event args; an exception thrown by any subscriber is logged and
        /// swallowed, so a cache update never fails because of a listener.
        /// </summary>
        private void RaiseBenchUpdateEvent()
        {
            try
            {
                if (BenchUpdateEvent != null)
                {
                    BenchUpdateEvent(this, null);
                }
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("[RaiseBenchUpdateEvent] : " + ex.Message);
            }
        }

        //app launch and user interaction...
        private object _syncRoot = new object();
        /// <summary>
        /// Address and id of the application a StartBenchApplication call is waiting on. Empty when
        /// no launch is pending, which makes IsAppRunning return false and the crash handler ignore
        /// crashes; written and cleared under _syncRoot.
        /// </summary>
        private string _launchingAppInstAddres = "";
        private string _launchingAppId = "";
        /// <summary>
        /// Starts signalled so nothing blocks before a launch. Each launch resets it, and it is set
        /// again by a matching tile update, a matching crash or a failed LaunchApp call.
        /// </summary>
        private ManualResetEvent _appLaunchEvent = new ManualResetEvent(true);
        /// <summary>
        /// Set by the crash handler when the crashing resource matches the pending launch address;
        /// read after the wait to turn the launch result into -1.
        /// </summary>
        private bool _appCrashedOnStartUp = false;

        //flag to identify if app gets closed during start up.

        //constructor.
        public BenchVueProxy()
        {
            // Both listeners start on background tasks and return at once, so the caches may still
            // be empty and the proxies null when the constructor finishes.
            StartTilesUpdateListener();
            StartAppInteropsListener();
        }

        /// <summary>
        /// Performs the same listener startup as the parameterless constructor once the base class
        /// has been initialised with the plugin name.
        /// </summary>
        public BenchVueProxy(string sourcePluginName) : base(sourcePluginName, false)
        {
            StartTilesUpdateListener();
            StartAppInteropsListener();
        }

        public override void Dispose()
        {
            // Unsubscribes before disposing; removing a handler through a new delegate instance
            // works because delegates compare equal by target and method.
            if (_appInteropProxy != null)
            {
                _appInteropProxy.ApplicationRegistrationChanged -= new EventHandler<ApplicationInteropListArgs>(_AppInteropProxy_ApplicationRegistrationChanged);
                _appInteropProxy.ApplicationCrashDetected -= new EventHandler<LaunchFailureArgs>(_appInteropProxy_ApplicationCrashDetected);
                _appInteropProxy.Dispose();
                _appInteropProxy = null;
            }

            // Same order for the tile proxy: detach the handler, dispose the proxy, then null the
            // field so a second Dispose skips it.
            if (_TileProxy != null)
            {
                _TileProxy.TileListUpdated -= new EventHandler<TileListUpdatedEventArgs>(_TileProxy_TileListSplitUpdateEvent);
                _TileProxy.Dispose();
                _TileProxy = null;
            }
        }

        /// <summary>
        /// Subscribes before fetching the current tiles so that an update arriving between the two
        /// calls is not lost, then feeds the fetched list through the same handler that live
        /// updates use. Any failure, including an unreachable service, is only logged, and
        /// _TileProxy may then be left null or unsubscribed.
        /// </summary>
        private void StartTilesUpdateListener()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _TileProxy = new TileServiceProxy();

                    if (_TileProxy != null)
                    {
                        _TileProxy.TileListUpdated += _TileProxy_TileListSplitUpdateEvent;
                        TileListUpdatedEventArgs args = _TileProxy.GetTiles();
                        _TileProxy_TileListSplitUpdateEvent(this, args);
                    }
                }
                catch (Exception ex)
                {
                    BenchVueLogger.Instance.Log("[BenchVueProxy.StartTilesUpdateListener] Failed to subscribe to tile proxy: {0} {1}", ex.Message, ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Mirrors the tile listener: it subscribes to registration and crash events first, then
        /// wraps the full interop list in args and runs the registration handler, which rebuilds
        /// the cache and raises BenchUpdateEvent. Failures are only logged.
        /// </summary>
        private void StartAppInteropsListener()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _appInteropProxy = new ApplicationInteropServiceProxy();

                    if (_appInteropProxy != null)
                    {
                        _appInteropProxy.ApplicationRegistrationChanged += new EventHandler<ApplicationInteropListArgs>(_AppInteropProxy_ApplicationRegistrationChanged);
                        _appInteropProxy.ApplicationCrashDetected += new EventHandler<LaunchFailureArgs>(_appInteropProxy_ApplicationCrashDetected);

                        ApplicationInteropListArgs args = new ApplicationInteropListArgs(_appInteropProxy.GetAllInteropsServices());
                        _AppInteropProxy_ApplicationRegistrationChanged(this, args);
                    }
                }
                catch (Exception ex)
                {
                    BenchVueLogger.Instance.Log("[BenchVueProxy.StartAppInteropsListener] Failed to subscribe to app interop proxy: {0} {1}", ex.Message, ex.StackTrace);
                }
            });
        }

        /// <summary>
        /// Synchronous form of the initial interop fetch; it is silently skipped while the interop
        /// proxy has not been created, and any exception is logged.
        /// </summary>
        public void RefreshAppInterops()
        {
            try
            {
                if (_appInteropProxy != null)
                {
                    ApplicationInteropListArgs args = new ApplicationInteropListArgs(_appInteropProxy.GetAllInteropsServices());
                    _AppInteropProxy_ApplicationRegistrationChanged(this, args);
                }

            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("[BenchVueProxy.RefreshAppInterops] Failed to refresh to app interop proxy: {0} {1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Acts only while a launch is pending. The crash's resource descriptor is compared with
        /// the pending address ignoring case; on a match it sets the flag first and then the event,
        /// so the waiting launcher sees the flag once it wakes.
        /// </summary>
        private void _appInteropProxy_ApplicationCrashDetected(object sender, LaunchFailureArgs e)
        {
            lock (_syncRoot)
            {
                // check if we were trying to launch this app
                if (!string.IsNullOrEmpty(_launchingAppInstAddres) &&
                   !string.IsNullOrEmpty(_launchingAppId))
                {
                    // There is no other way to get access to the instrument address from a 
                    // Launch failure args - so we'll just check if the resource descriptor matches
                    if (string.Compare(e.ResourceDescriptor, _launchingAppInstAddres, true) == 0)
                    {
                        _appCrashedOnStartUp = true;

                        // unblock the launch request now...
                        _appLaunchEvent.Set();
                    }

                }
            }
        }

        private void _AppInteropProxy_ApplicationRegistrationChanged(object sender, ApplicationInteropListArgs e)
        {
            lock (_interopsLock)
            {

                // This deferred query is bound to the previous list object, so even after the
                // field is reassigned below it still enumerates the old entries whose AppId
                // contains "pathwave", ignoring case.
                IEnumerable<InteropApplication> tempinteropsApplications = _interopsApplications.Where(p => p.AppId.ToLower().Contains("pathwave"));
                _interopsApplications = e.InteropApplications;

                if (tempinteropsApplications != null && tempinteropsApplications.Count() > 0)
                {
                    // Example: preserved entries have BenchIndex 3 and 5, so the maximum is 5; the
                    // first new entry with BenchIndex 5 becomes 6, and the preserved items are
                    // then inserted at positions 2 and 4 of the new list.
                    InteropApplication lastApplication = _interopsApplications.FirstOrDefault(p => p.BenchIndex == tempinteropsApplications.Max(k => k.BenchIndex));
                    if (lastApplication != null)
                    {
                        lastApplication.BenchIndex = lastApplication.BenchIndex + 1;
                    }

                    foreach (InteropApplication item in tempinteropsApplications)
                    {
                        // Inserts into the list received in the event args, so each preserved
                        // entry lands at its BenchIndex minus one in list order.
                        _interopsApplications.Insert(item.BenchIndex - 1, item);
                    }
                }

            }

            // Raised after the lock is released, once the new list is in place.
            RaiseBenchUpdateEvent();
        }

        private void _TileProxy_TileListSplitUpdateEvent(object sender, TileListUpdatedEventArgs e)
        {
            var instrument = e.Instruments;
            var applications = e.Applications;

            // Applications are appended after instruments, so the rebuilt cache holds all
            // instruments first.
            List<TileModel> AllInstruments = new List<TileModel>(e.Instruments);

            AllInstruments.AddRange(applications);

            lock (_tileLock)
            {
                // Deferred query over the previous list object; it is enumerated only after the
                // reassignment below and still yields the old tiles whose AppID contains
                // "pathwave", ignoring case and skipping empty AppIDs.
                IEnumerable<TileModel> pathWaveInstruments = _BenchTiles.Where(p => (!String.IsNullOrEmpty(p.AppID)) && p.AppID.ToLower().Contains("pathwave"));

                _BenchTiles = AllInstruments;

                if (pathWaveInstruments != null && pathWaveInstruments.Any())
                {
                    foreach (TileModel local_Tile in pathWaveInstruments)
                    {
                        // Each preserved tile gets the index of the current last slot before it is
                        // appended: with 5 fresh tiles the first one gets TileIndex 4 and the
                        // second gets 5.
                        local_Tile.TileIndex = _BenchTiles.Count - 1;
                        _BenchTiles.Add(local_Tile);
                    }
                }
            }
            // Releases a pending launch once the new tiles show the launching application on its
            // address; with no launch pending IsAppRunning returns false and the event is left
            // untouched.
            if (IsAppRunning(_launchingAppInstAddres, _launchingAppId))
            {
                _appLaunchEvent.Set();
            }
            Stopwatch timer = new Stopwatch();
            timer.Start();
            BenchVueLogger.Instance.Log("[BenchVueProxy] About to call GetAllInteropsServices.");
            // Each tile update also re-reads the interop list and runs the registration handler,
            // and that handler is what raises BenchUpdateEvent for tile changes. The time of the
            // service call and of the whole step is logged.
            ApplicationInteropListArgs args = new ApplicationInteropListArgs(_appInteropProxy.GetAllInteropsServices());
            BenchVueLogger.Instance.Log("[BenchVueProxy] Call to GetAllInteropsService (ms)" + timer.ElapsedMilliseconds);
            _AppInteropProxy_ApplicationRegistrationChanged(this, args);
            timer.Stop();
            BenchVueLogger.Instance.Log("[BenchVueProxy] Call to GetAllInteropsService and its registration changed handler took (ms)" + timer.ElapsedMilliseconds);
        }

        /// <summary>
        /// Copies the list under the lock so that callers can iterate without holding it; the
        /// TileModel objects themselves are still shared with the cache.
        /// </summary>
        public TileModel[] GetAllTiles()
        {
            TileModel[] tiles = new TileModel[] { };

            lock (_tileLock)
            {
                tiles = _BenchTiles.ToArray();
            }
            return tiles;
        }

        /// <summary>
        /// Returns the first tile whose AppID equals the id exactly, with case counting, or null
        /// when none does.
        /// </summary>
        public TileModel GetRelatedTile(string appPluginId)
        {
            TileModel returnTile = null;

            var tiles = GetAllTiles();

            foreach (TileModel tile in tiles)
            {
                if (tile.AppID == appPluginId)
                {
                    returnTile = tile;
                    break;
                }
            }

            return returnTile;
        }

        /// <summary>
        /// Matches ApplicationKey and resource descriptor with exact string equality, unlike
        /// IsAppRunning, which ignores case; the first match wins and null means no match.
        /// </summary>
        public TileModel GetTile(string instAddress, string applicationId)
        {
            TileModel returnTile = null;

            var tiles = GetAllTiles();

            foreach (TileModel tile in tiles)
            {
                if (tile.ApplicationKey == applicationId)
                {
                    var matchlist = tile.RelatedResources.Where(x => (x.ResourceDescriptor == instAddress)).ToList();
                    if (matchlist.Count > 0)
                    {
                        returnTile = tile;
                        break;
                    }
                }
            }

            return returnTile;
        }

        /// <summary>
        /// Appends without checking for duplicates. The entries last until the next registration
        /// change replaces the list, except those whose AppId contains "pathwave", which the
        /// handler carries over.
        /// </summary>
        public void AddPWInteropsInBenchService(List<InteropApplication> interopApplication)
        {
            lock (_interopsLock)
            {
                _interopsApplications.AddRange(interopApplication);
            }
        }
        /// <summary>
        /// Appends to the current tile list; added tiles whose AppID contains "pathwave" survive
        /// later tile updates because the handler re-appends them.
        /// </summary>
        public void AddPWTiles(List<TileModel> tileModels)
        {
            lock (_tileLock)
            {
                _BenchTiles.AddRange(tileModels);
            }
        }
        /// <summary>
        /// Rebuilds both caches without the entries tied to "pathwave", matched ignoring case on
        /// PluginName for interops and on AppID for tiles. Tiles with an empty AppID are kept, and
        /// an empty list is left as it is. Interops are filtered first, then tiles, each under its
        /// own lock.
        /// </summary>
        public void RemovePathwaveFromBenchService()
        {
            lock (_interopsLock)
            {
                if (_interopsApplications != null && _interopsApplications.Any())
                {
                    IEnumerable<InteropApplication> notPWApps = _interopsApplications.Where(p => !p.PluginName.ToLower().Contains("pathwave"));
                    List<InteropApplication> laterApp = new List<InteropApplication>();
                    foreach (InteropApplication interop in notPWApps)
                    {
                        laterApp.Add(interop);
                    }

                    _interopsApplications = laterApp;
                }
            }
            lock (_tileLock)
            {
                if (_BenchTiles != null && _BenchTiles.Any())
                {
                    IEnumerable<TileModel> notPWApps = _BenchTiles.Where(p => String.IsNullOrEmpty(p.AppID) || !p.AppID.ToLower().Contains("pathwave"));
                    List<TileModel> tiles = new List<TileModel>();
                    // If enumeration throws, the exception is swallowed and the tiles copied up to
                    // that point still replace the cache.
                    try
                    {
                        foreach (TileModel tile in notPWApps)
                        {
                            tiles.Add(tile);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    _BenchTiles = tiles;
                }
            }
        }

        /// <summary>
        /// Renames a plugin id in place, using exact comparison, on every interop whose PluginName
        /// matches and every tile whose AppID matches; no event is raised.
        /// </summary>
        public void UpdateBenhService(string oldAppPlugInId, string newAppPlugInId)
        {
            lock (_interopsLock)
            {
                foreach (InteropApplication interop in _interopsApplications.Where(p => p.PluginName == oldAppPlugInId))
                {
                    interop.PluginName = newAppPlugInId;
                }
            }
            lock (_tileLock)
            {
                foreach (TileModel tile in _BenchTiles.Where(p => p.AppID == oldAppPlugInId))
                {
                    tile.AppID = newAppPlugInId;
                }
            }
        }

        /// <summary>
        /// Copies the list under the lock, like GetAllTiles; the InteropApplication objects stay
        /// shared with the cache.
        /// </summary>
        public InteropApplication[] GetAllInterops()
        {
            InteropApplication[] interopApps = new InteropApplication[] { };
            lock (_interopsLock)
            {
                interopApps = _interopsApplications.ToArray();
            }
            return interopApps;
        }

        /// <summary>
        /// Returns the first interop whose PluginName equals the id exactly, or null.
        /// </summary>
        public InteropApplication GetInteropService(string pluginId)
        {
            InteropApplication returnInterop = null;

            InteropApplication[] allInterops = GetAllInterops();

            foreach (InteropApplication application in allInterops)
            {
                if (application.PluginName == pluginId)
                {
                    returnInterop = application;
                    break;
                }
            }
            return returnInterop;
        }

        /// <summary>
        /// Filters a snapshot by supported service type and returns an empty list when none match.
        /// </summary>
        public List<InteropApplication> GetAllInteropsServicesByType(InteropsServiceType serviceType)
        {
            List<InteropApplication> returnInterops = new List<InteropApplication>();

            InteropApplication[] allInterops = GetAllInterops();

            foreach (InteropApplication application in allInterops)
            {
                if (application.DoesItSupportInteropsServiceType(serviceType))
                {
                    returnInterops.Add(application);
                }
            }
            return returnInterops;
        }

        /// <summary>
        /// Walks the tiles in cache order. For the first tile that holds a resource for the address
        /// and whose AppID names an interop supporting the type, it returns that interop; a tile
        /// that holds the address but has no such interop does not stop the search.
        /// </summary>
        public InteropApplication GetInteropService(InteropsServiceType serviceType, string instAddress)
        {
            InteropApplication returnInterop = null;
            InteropApplication[] allInterops = GetAllInterops();
            TileModel[] tiles = GetAllTiles();

            foreach (TileModel tile in tiles)
            {
                if (tile.GetResource(instAddress) != null)
                {
                    foreach (InteropApplication application in allInterops)
                    {
                        if (application.PluginName == tile.AppID)
                        {
                            if (application.DoesItSupportInteropsServiceType(serviceType))
                            {
                                returnInterop = application;
                                break;
                            }
                        }
                    }
                }

                if (returnInterop != null) { break; }
            }
            return returnInterop;
        }


        /// <summary>
        /// Is BenchVue Running.
        /// </summary>
        /// <returns></returns>
        public bool IsBenchVueRunning()
        {
            // True only when BenchVue is installed and its service is running; an exception from
            // either check yields false.
            bool returnValue = false;

            try
            {
                if (BenchVue.IsBenchVueInstalled)
                {
                    if (BenchVue.IsBenchVueServiceRunning)
                    {
                        returnValue = true;
                    }
                }
            }
            catch
            {
            }

            return returnValue;
        }

        /// <summary>
        /// Launch BenchVue.
        /// </summary>
        /// <returns></returns>
        public bool LaunchBenchVue()
        {
            return BenchVue.LaunchBenchVue();
        }

        /// <summary>
        /// This method will shutdown the Bench service...
        /// </summary>
        /// <returns></returns>
        public bool ShutDownBenchVue()
        {
            // Always returns true, since the outcome of KillShell is not inspected; an exception
            // it throws still propagates to the caller.
            ShellServiceProxy proxy = new ShellServiceProxy();
            proxy.KillShell();
            return true;
        }

        #region Launch and Close Benchview application...

        /// <summary>
        /// True when any tile has a resource whose descriptor equals the address and whose
        /// ApplicationKey equals the id, both ignoring case. Empty or null input returns false at
        /// once, which is how tile updates skip the launch check when nothing is pending. Takes
        /// _syncRoot and then _tileLock through GetAllTiles.
        /// </summary>
        private bool IsAppRunning(string instAddress, string applicationID)
        {
            bool returnValue = false;

            if (string.IsNullOrEmpty(instAddress)) { return returnValue; }
            if (string.IsNullOrEmpty(applicationID)) { return returnValue; }

            lock (_syncRoot)
            {
                foreach (TileModel tile in GetAllTiles())
                {
                    foreach (InstrumentResource inst in tile.RelatedResources)
                    {
                        if (string.Compare(inst.ResourceDescriptor, instAddress, true) == 0)
                        {
                            if (string.Compare(tile.ApplicationKey, applicationID, true) == 0)
                            {
                                returnValue = true;
                                break;
                            }
                        }
                    }

                    if (returnValue) { break; }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Looks up the app metadata for the resource's related application. If that app already
        /// runs on Inst.ResourceDescriptor it returns 0 without launching; otherwise it launches
        /// with language 0 and waits as described below.
        /// </summary>
        public int StartBenchApplication(InstrumentResource Inst)
        {
            int result = 0;

            IApplicationServiceProxy appServiceProxy = BenchVueServiceProxyClassFactory.CreateInstance<IApplicationServiceProxy>();
            AppMetaData appMetaData = null;
            appMetaData = appServiceProxy.GetApplicationMetaData(Inst.RelatedApplication);

            if (!IsAppRunning(Inst.ResourceDescriptor, appMetaData.Id))  // no need to launch if already running
            {
                CommandLineArgumentsHelper helper = new CommandLineArgumentsHelper();
                helper.InstrumentAddress = Inst.Instrument.Address;
                helper.DemoMode = Inst.IsSimulated;
                helper.BenchPopIn = true;

                helper.Language = 0;
                string args = helper.CreateArgs();
                int proccessID = -1;

                // The pending launch is recorded before LaunchApp, so a tile update or crash that
                // arrives during the call is matched; resetting the event here is what makes the
                // later WaitOne block.
                lock (_syncRoot)
                {
                    _launchingAppInstAddres = Inst.Instrument.Address;
                    _launchingAppId = appMetaData.Id;
                    _appLaunchEvent.Reset();
                    _appCrashedOnStartUp = false;
                }

                result = appServiceProxy.LaunchApp(appMetaData.Id, Inst.Instrument.Address, Inst.Instrument.IsSimulatedInstrument, args, out proccessID);
                // A nonzero LaunchApp result is returned as it is, after the event is set again so
                // that it no longer blocks.
                if (result != 0)
                {
                    _appLaunchEvent.Set();  // set if the app launch errors out...
                    return result;
                }

                _appLaunchEvent.WaitOne();  // wait for the the next BenchView update if app launched properly or app crashed.
                                            // to avoid synchronization invalidation due to launch and Benchview update 
                                            // on different threads the launching application is blocked until there 
                                            // is a confirmation from TBS on a new BV update being propagated  
                bool appCrashDuringLaunch = false;
                // Clearing the fields stops later tile updates and crashes from matching this
                // launch; the crash flag is read under the same lock the crash handler uses to
                // write it.
                lock (_syncRoot)
                {
                    _launchingAppInstAddres = "";
                    _launchingAppId = "";
                    appCrashDuringLaunch = _appCrashedOnStartUp;
                }

                // The result becomes -1 when the app crashed, or when after the wait the tiles
                // still do not show it on Inst.ResourceDescriptor; otherwise LaunchApp's 0 stays.
                if (!appCrashDuringLaunch)
                {
                    if (!IsAppRunning(Inst.ResourceDescriptor, appMetaData.Id))
                    {
                        result = -1;
                    }
                }
                else
                {
                    result = -1;
                }
            }

            // Reached both after a launch and when the app was already running.
            appServiceProxy.Dispose();
            return result;
        }

        /// <summary>
        /// Uses the same launch and wait protocol, but first refuses apps that are being updated
        /// and takes the language from the UI culture; it does no already-running check.
        /// </summary>
        public int StartBenchApplication(string applicationId, string resourceDesc)
        {
            int result = 0;
            bool isSimulated = false;

            // The app is treated as simulated when the descriptor contains "SIM::" anywhere, with
            // case counting.
            if (resourceDesc.Contains("SIM::"))
            {
                isSimulated = true;
            }

            bool appIsUpdating = false;
            // Asks the shell for apps currently being updated; an Id match makes the method return
            // CanNotStartAppAsItsUnderUpdate without launching, while a null or empty list counts
            // as nothing updating.
            using (ShellServiceProxy proxy = new ShellServiceProxy())
            {
                List<AppMetaData> apps = proxy.GetAppsInUpdation();
                if (apps != null)
                {
                    if (apps.Count > 0)
                    {
                        if (apps.Where(x => x.Id == applicationId).ToList().Count > 0)
                        {
                            appIsUpdating = true;
                        }

                    }
                }
            }


            if (appIsUpdating)
            {
                result = CommonErrorCode.CanNotStartAppAsItsUnderUpdate;
                return result;
            }

            CommandLineArgumentsHelper helper = new CommandLineArgumentsHelper();
            helper.InstrumentAddress = resourceDesc;
            helper.DemoMode = isSimulated;
            helper.BenchPopIn = true;

            // The culture is read while the helper is in scope, and its name is mapped to the
            // language enum that is passed on as an int.
            using (ChangeUICultureToMainThreadHelper cultureHelper = new ChangeUICultureToMainThreadHelper())
            {
                CultureInfo info = Thread.CurrentThread.CurrentUICulture;
                helper.Language = (int)Resources.enumLanguagesExtension.ToEnumLanguages(info.Name);
            }

            string args = helper.CreateArgs();
            int proccessID = -1;


            // The proxy is disposed by using on every path, including the early return of a failed
            // launch.
            using (IApplicationServiceProxy appServiceProxy = BenchVueServiceProxyClassFactory.CreateInstance<IApplicationServiceProxy>())
            {
                lock (_syncRoot)
                {
                    _launchingAppInstAddres = resourceDesc;
                    _launchingAppId = applicationId;
                    _appLaunchEvent.Reset();
                    _appCrashedOnStartUp = false;
                }

                result = appServiceProxy.LaunchApp(applicationId, resourceDesc, isSimulated, args, out proccessID);

                if (result != 0)
                {
                    _appLaunchEvent.Set();  // set if the app launch errors out...
                    return result;
                }


                _appLaunchEvent.WaitOne();  // wait for the the next BenchView update if app launched properly or app crashed.

                bool appCrashDuringLaunch = false;
                lock (_syncRoot)
                {
                    _launchingAppInstAddres = "";
                    _launchingAppId = "";
                    appCrashDuringLaunch = _appCrashedOnStartUp;
                }

                // As in the other overload: -1 on a crash, or when the tiles do not show the app
                // on resourceDesc after the wait.
                if (!appCrashDuringLaunch)
                {
                    if (!IsAppRunning(resourceDesc, applicationId))
                    {
                        result = -1;
                    }
                }
                else
                {
                    result = -1;
                }


            }
            return result;
        }

        /// <summary>
        /// Always returns 0. It asks a new interop proxy for the bench-view interop that serves the
        /// descriptor and, if there is one, closes that application through a proxy for its plugin
        /// name; otherwise it does nothing.
        /// </summary>
        public int CloseBenchApplication(InstrumentResource instrument)
        {
            int returnValue = 0;

            ApplicationInteropServiceProxy proxy = new ApplicationInteropServiceProxy();
            // first method is to use the tile related inst and applicationID to launch the app
            InteropApplication appInterop = proxy.GetInteropService(InteropsServiceType.AppBenchView, instrument.ResourceDescriptor);
            if (appInterop != null)
            {
                BenchAppServiceProxy appView = new BenchAppServiceProxy(appInterop.PluginName);
                appView.CloseApplication(false);
            }

            return returnValue;
        }

        /// <summary>
        /// Matches the title against the display names of self-test interops, ignoring case, and
        /// returns a proxy for the first match; it returns null when nothing matches or when any
        /// exception occurs.
        /// </summary>
        public BenchVueSelfTestProxy ConnectWithSelfTestModule(string Title)
        {
            BenchVueSelfTestProxy ReturnValue = null;
            try
            {
                ApplicationInteropServiceProxy proxy = new ApplicationInteropServiceProxy();
                var ITS = proxy.GetAllInteropsServicesByType(InteropsServiceType.BenchVueSelfTest);

                foreach (var item in ITS)
                {
                    if (String.Compare(item.DisplayName, Title, true) == 0)
                    {
                        ReturnValue = new BenchVueSelfTestProxy(item.PluginName);
                        break;
                    }
                }
            }
            catch
            {
            }
            return ReturnValue;
        }
        #endregion


    }
}
