using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.UI.Assets.Wsl;
using Keysight.CommunicationsFabric;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2
{
    /// <summary>
    /// Interface to supported commands in a BenchVue app
    /// </summary>
    public abstract class BenchAppService : InteropsService
    {
        /// <summary>
        /// Export the data from this application to bench app
        /// </summary>
        /// <param name="context"></param>
        public abstract void InitiateBenchExport(AppExportContext context);

        /// <summary>
        /// Cancels any on-going export
        /// </summary>
        public abstract void CancelExport();

        /// <summary>
        /// App export Prerequisites
        /// </summary>
        /// <param name="options"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public abstract bool VerifyExportPrerequisites(BenchInteropExportOptions options, BenchInteropExportTargets target);

        /// <summary>
        ///  Queries if app is currently in a safe mode?
        ///  Returns a failure structure that gives detailed reasons if not.
        /// </summary>
        /// <param name="operation"></param>
        /// <returns>return failure structure</returns>
        public abstract IsAppSafeMessage IsAppSafeToPerformOperation(BenchOperation operation);

        /// <summary>
        /// Issue a close request to application
        /// </summary>
        /// <param name="appCanCancel">Close request app can cancel?</param>
        public abstract void CloseApplication(bool appCanCancel);

        /// <summary>
        /// Play @time in apps time domain
        /// </summary>
        /// <param name="time"></param>
        public abstract void Play(DateTime time);

        /// <summary>
        /// Stop at any time
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// Load the App state including acquired data etc from the supplied serialized content from SaveState.
        /// </summary>
        /// <param name="stateFile"></param>
        /// <returns></returns>
        public abstract int StateLoad(byte[] stateFile);

        /// <summary>
        /// Save App's state including data.
        /// </summary>
        /// <returns></returns>
        public abstract ArgMap StateSave();

        /// <summary>
        /// Instruct a resource to become available for reservation when app closes.
        /// </summary>
        /// <remarks>
        /// The resource must be currently reserved or the call will fail. If the window is closed       
        /// while the resource is reserved, it will be released. If the window is closed when this call
        /// has been made, the resource will become available immediately.
        /// </remarks>
        /// <returns></returns>
        public abstract bool BenchAvailability();

        /// <summary>
        /// Call to open and display the on-line help for the application window.
        /// </summary>
        public abstract void Help();

        /// <summary>
        /// Launches metering for demo
        /// </summary>
        /// <param name="enabled"></param>
        public abstract void LicenseEnable(bool enabled);

        /// <summary>
        /// Call to instruct UI to Change Language
        /// </summary>
        /// <param name="eLanguage"></param>
        public abstract void LanguageChange(enumLanguages eLanguage);

        /// <summary>
        /// Deletes apps data file that was created.
        /// </summary>
        public abstract void AppDataClear();

        /// <summary>
        /// Request* UI to Enable and Clear all SCPI Commands Data (if any)
        /// </summary>
        public abstract void DeviceClear();

        /// <summary>
        /// Request UI to Enable and Clear all SCPI Commands Data (if any)
        /// </summary>
        public abstract void DeviceRefresh();

        /// <summary>
        /// To display the pause logging warning and Pause the logging
        /// </summary>
        public abstract void PauseErrorLogging();

        /// <summary>
        /// To notify the app service of window being moved
        /// </summary>
        public abstract void WindowMoved();

        /// <summary>
        /// To notify the app service the window being brought to front
        /// </summary>
        public abstract void WindowActivated();

        /// <summary>
        /// To notify the app that it has been pushed into "the viewing stack". When this is the top most app,
        /// then the app has to start notifying data into BV. 
        /// </summary>
        /// <param name="isVisible"></param>
        public abstract void AppVisible(bool isVisible);

        /// <summary>
        /// Used in popped in/out scenarios. Host has a command to host an instance and pop it out.
        /// </summary>
        public event EventHandler HostPopOut;

        /// <summary>
        /// Used in popped in/out scenarios. Host has to command to be the top level app of the bench multitasking sandbox
        /// </summary>
        public event EventHandler HostPopIn;

        /// <summary>
        /// Raised when the host notifies the export status
        /// </summary>
        public event ExportStatusNotificationHandler ExportStatusNotification;

        /// <summary>
        /// Used in small viewer mode
        /// </summary>
        public bool IsInSmallView = false;

        /// <summary>
        /// True if this app allows the small viewer mode
        /// </summary>
        public bool IsSmallViewAllowed = true;

        /// <summary>
        /// Pop in client, that's the UI side of the popped in/out of co-located controls. Only one session at a time
        /// can be maintained by an app isntance.
        /// </summary>
        public BenchPopInClient _Client;

        /// <summary>
        /// Tile model that's currently connected to app. When disposed tile is set to reserved by framework.
        /// </summary>
        public TileModel ConnectedTile;

        /// <summary>
        /// Proxy to the Tile manager
        /// </summary>
        TileServiceProxy _TileManagerProxy;

        /// <summary>
        /// Proxy to the BenchViewer
        /// </summary>
        private BenchShellServiceProxy _oBenchViewerServiceProxy;

        /// <summary>
        /// Reports PoppedOut whenever no pop-in session exists; otherwise the session client's own
        /// state is returned.
        /// </summary>
        public BenchPopInClientStates State
        {
            get
            {
                if (_Client != null)
                    return _Client.State;

                return BenchPopInClientStates.PoppedOut;
            }
        }
        
        /// <summary>
        /// Initialize object
        /// </summary>
        /// <param name="displayName">Calling application name</param>
        public BenchAppService(string displayName, bool viewerMode = false) : base(displayName, viewerMode ? InteropsServiceType.Viewer : InteropsServiceType.App)
        {
            // The handler table is filled during construction, so every host command listed below
            // can be dispatched as soon as the object exists.
            KFInit(displayName);
        }

        /// <summary>
        /// Initialization logic
        /// </summary>
        /// <param name="displayName"></param>
        private void KFInit(string displayName)
        {
            PopulateOperations();
        }

        /// <summary>
        /// Destroy logic
        /// </summary>
        private void KFDestroy()
        {
            // Removing pop in session
            DestroyPopInSession();
            // Disconnect from the tile if not already disconnected
            if (ConnectedTile != null)
            {
                // DisconnectFromTile uses _TileManagerProxy, which ConnectToTile creates before it
                // ever assigns ConnectedTile.
                DisconnectFromTile();
            }
        }

        /// <summary>
        /// Populates the Bench App Operations.
        /// Never try to Populate using the build-in User functions. Here Sequence is very important
        ///  otherwise will fail assigning the Property to another one. 
        /// </summary>
        private void PopulateOperations()
        {
            // Each key must match the command string the host sends character for character,
            // including spellings such as "Prerequiste"; renaming a key on one side only stops
            // that command from reaching its handler.
            _SupportedOperations.Add("BenchInteropHostRequestBenchExport", HandleBenchExport);
            _SupportedOperations.Add("BenchInteropHostRequestCancelExport", HandleCancelExport);
            _SupportedOperations.Add("BenchInteropHostRequestVerifyExportPrerequiste", HandleVerifyExportPrerequiste);
            _SupportedOperations.Add("BenchInteropHostRequestIsAppSafeToPerformOperation", HandleIsAppSafeToPerformOperation);
            _SupportedOperations.Add("BenchInteropHostRequestCloseApplication", HandleCloseApplication);
            _SupportedOperations.Add("BenchInteropHostRequestPlay", HandlePlay);
            _SupportedOperations.Add("BenchInteropHostRequestStop", HandleStop);
            _SupportedOperations.Add("BenchInteropHostRequestStateLoad", HandleStateLoad);
            _SupportedOperations.Add("BenchInteropHostRequestStateSave", HandleStateSave);
            _SupportedOperations.Add("BenchInteropHostRequestHelp", HandleHelp);
            _SupportedOperations.Add("BenchInteropHostRequestLicenseEnable", HandleLicenseEnable);
            _SupportedOperations.Add("BenchInteropHostRequestLanguageChange", HandleLanguageChanged);
            _SupportedOperations.Add("BenchInteropHostRequestAppDataClear", HandleAppDataClear);
            _SupportedOperations.Add("BenchInteropHostRequestSkinChanged", HandleHostRequestSkinChanged);
            _SupportedOperations.Add("BenchInteropHostRequestDeviceClear", HandleDeviceClear);
            _SupportedOperations.Add("BenchInteropHostRequestDeviceRefresh", HandleDeviceRefresh);
            _SupportedOperations.Add("BenchInteropHostRequestPauseErrorLogging", HandlePauseErrorLogging);
            _SupportedOperations.Add("BenchInteropHostRequestDataExportNotification", HandleDataExportNotification);
            // The host's top-level pop-in command routes to the same path as the pop-in client's
            // HostPopIn signal.
            _SupportedOperations.Add("BenchInteropHostRequestPopInTopLevel", HandleHostRequestPopIn);
        }

        /// <summary>
        /// Handles export progress updates
        /// </summary>
        /// <param name="oExportStatus"></param>
        private void ProgressupdateHandler(BVExportStatusNotification oExportStatus)
        {
            //Get the Bench Viewer UID
            if (_oBenchViewerServiceProxy == null)
                _oBenchViewerServiceProxy = new BenchShellServiceProxy();

            // The proxy is created on the first progress update and reused; passing this app's
            // comm id lets the shell attribute the progress to this app.
            _oBenchViewerServiceProxy.HostExportProgressUpdate(oExportStatus, this._CommUniqueId);
        }

        /// <summary>
        /// Exxport Exception Handler
        /// </summary>
        /// <param name="oExp"></param>
        private void ExportExceptionHandler(Exception oExp)
        {
        }

        /// <summary>
        /// Handle export request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleBenchExport(ServiceParameters parms)
        {
            // The export itself runs later on the UI thread. This handler replies with an empty
            // map at once, so a successful reply carries no ErrorCode, and exceptions thrown
            // inside the queued action are not reported back through this reply.
            int nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                ArgMap argMap = new ArgMap();
                // BeginInvoke only queues the work. The payload is read inside the action, so bad
                // or missing payload values surface on the dispatcher, not in the catch below.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                    BenchInteropExportOptions options = (BenchInteropExportOptions)parms.Payload["BenchInteropExportOptions"];
                    BenchInteropExportTargets targets = (BenchInteropExportTargets)parms.Payload["BenchInteropExportTargets"];
                    string path = (string)parms.Payload["BenchInteropExportGlobalPath"];
                    AppExportContext context = new AppExportContext();

                    ExportDataPreference1 pref = new ExportDataPreference1();
                    pref.ExportTarget = targets;
                    pref.ExportOption = options;
                    pref.ExportDirectoryPath = path;
                    context.ExportPreferences = pref;

                    context.IsBenchExport = true;
                    context.ExceptionReportHandler += ExportExceptionHandler;
                    // Progress reported through the context is forwarded to the shell by
                    // ProgressupdateHandler.
                    context.ExportProgressHandler += ProgressupdateHandler;

                    InitiateBenchExport(context);
                }));
                // The catch below is reached only if queuing fails, for example when
                // Application.Current is null.
                return argMap;
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle export cancel request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleCancelExport(ServiceParameters parms)
        {
            int nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                ArgMap argMap = new ArgMap();
                // Queued at the same priority as an export start, so a cancel sent after an export
                // request runs after that export has been started.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CancelExport();
                }));

                return argMap;
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle verify export prerequiste request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleVerifyExportPrerequiste(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                ArgMap retVal = new ArgMap();

                // Unlike the export handler, the payload is read synchronously here, so a failed
                // cast returns ErrorCode -1.
                BenchInteropExportOptions options = (BenchInteropExportOptions)(parms.Payload["BenchInteropExportOptions"]);
                BenchInteropExportTargets target = (BenchInteropExportTargets)(parms.Payload["BenchInteropExportTargets"]);
                Boolean bPrerequiste = false;
                // The app decides first; the Office installation checks can only turn a true
                // result into false, and they are skipped when the app already said no.
                bPrerequiste = VerifyExportPrerequisites(options, target);
                if (bPrerequiste)
                {
                    // Check for Word or Excel Installation only when Data Export is chosen
                    // and for other targets we assume it will be supported.
                    if (options == BenchInteropExportOptions.Data && target == BenchInteropExportTargets.Word)
                    {
                        if (!Utility.IsMSOfficeWordInstalled())
                            bPrerequiste = false;
                    }
                    if (options == BenchInteropExportOptions.Data && target == BenchInteropExportTargets.Excel)
                    {
                        if (!Utility.IsMSOfficeExcelInstalled())
                            bPrerequiste = false;
                    }
                }
                // A success reply is keyed by the command name and has no ErrorCode; a failure
                // reply has ErrorCode -1 and no result key.
                retVal.Add("BenchInteropHostRequestVerifyExportPrerequiste", bPrerequiste);
                return retVal;
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle if app is safe to perform operation from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleIsAppSafeToPerformOperation(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                // The value must be boxed as Int32. A differently boxed number, such as a long,
                // throws InvalidCastException and yields ErrorCode -1.
                BenchOperation operation = (BenchOperation)(Int32)parms.Payload["BenchOperation"];
                IsAppSafeMessage isSafe = IsAppSafeToPerformOperation(operation);
                // The success reply is whatever the app's IsAppSafeMessage serialises to, with no
                // ErrorCode added.
                return isSafe.ToArgMap();
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle close application request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleCloseApplication(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            // This is read before the try block, so any exception from reading AppCanCancel
            // propagates out of the handler instead of becoming ErrorCode -1.
            bool appCanCancel = parms.Payload.GetBool("AppCanCancel");
            try
            {
                CloseApplication(appCanCancel);
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle Play request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandlePlay(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                // TimeData must be a boxed long holding a Windows file time, in 100 ns ticks since
                // 1601-01-01 UTC. FromFileTime converts it to local time; for example, 10,000,000
                // is one second after that epoch.
                DateTime time = DateTime.FromFileTime((long)parms.Payload["TimeData"]);
                Play(time);
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle Stop request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleStop(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                Stop();
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle stateload request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleStateLoad(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                // A value that is not a byte array reaches StateLoad as null instead of throwing
                // here.
                byte[] stateFile = parms.Payload["StateFile"] as byte[];
                // The app's return code is sent back under the command name. ErrorCode appears
                // only when an exception occurs.
                nError = StateLoad(stateFile);
                return new ArgMap()
                {
                    {"BenchInteropHostRequestStateLoad", nError}
                };
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle statesave request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleStateSave(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                // The app's map is returned unchanged, so the app decides the success reply
                // format.
                return StateSave();
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle HandleHelp request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleHelp(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                Help();
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle HandleLanguageChanged request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleLanguageChanged(ServiceParameters parms)
        {
            // This is read before the try block, so a bad Language value propagates out of the
            // handler instead of becoming ErrorCode -1.
            enumLanguages language = (enumLanguages)parms.Payload.GetInt("Language");
            ArgMap oResult = new ArgMap();
            Int32 nError = 0;
            try
            {
                LanguageChange(language);
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle HandleLicenseEnable request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleLicenseEnable(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                // GlobalLicense must be a boxed bool, or the cast throws and the reply carries
                // ErrorCode -1.
                bool enabled = (bool)parms.Payload["GlobalLicense"];
                LicenseEnable(enabled);
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle HandleAppDataClear request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleAppDataClear(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                AppDataClear();
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Handle HandleSkinChanged request from the host
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleHostRequestSkinChanged(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            // This is parsed outside the try block, so a missing or malformed skin payload
            // propagates out of the handler.
            var skinChangedArgs = BenchVueSkinChangedEventArgs.FromArgMap((ArgMap)parms.Payload["BenchVueSkinChangedEventArgs"]);
            try
            {
                SkinChanged(skinChangedArgs);
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        public ArgMap HandleDeviceClear(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                DeviceClear();
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        public ArgMap HandleDeviceRefresh(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                DeviceRefresh();
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        public ArgMap HandlePauseErrorLogging(ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                PauseErrorLogging();
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        public ArgMap HandleDataExportNotification (ServiceParameters parms)
        {
            Int32 nError = 0;
            ArgMap oResult = new ArgMap();
            try
            {
                // Parsing happens synchronously, so a bad notification payload is reported as
                // ErrorCode -1.
                ArgMap exportStatus = (ArgMap)parms.Payload["BVExportStatusNotification"];
                var oExportStatus = new BVExportStatusNotification(exportStatus);
                // Subscribers run on a thread-pool thread after the reply has been sent. They must
                // marshal to the UI thread themselves, and their exceptions are only logged.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ExportStatusNotification?.Invoke(oExportStatus);
                    }
                    catch (Exception ex)
                    {
                        BenchVueLogger.Instance.LogError("[BenchInteropClient] ExportStatusNotification Start Task encounter a problem: " + ex.Message, ex);
                    }
                });
            }
            catch (Exception ex)
            {
                nError = -1;
                oResult.Add("ErrorDescription", ex.Message);
                oResult.Add("CallStack", ex.StackTrace);
            }

            oResult.Add("ErrorCode", nError);
            return oResult;
        }

        /// <summary>
        /// Creates popin session and wires up events
        /// </summary>
        /// <param name="content"></param>
        public void CreatePopInSession(UIElement content)
        {
            // This overwrites _Client without unwiring an existing session; PopIn destroys any
            // previous session before calling this.
            _Client = new BenchPopInClient(content, null);
            _Client.HostPopIn += _Client_HostPopIn;
            _Client.HostPopOut += _Client_HostPopOut;
            _Client.HostWindowActivated += _Client_HostWindowActivated;
            _Client.HostWindowMoved += _Client_HostWindowMoved;
            _Client.HostIsVisible += _Client_HostIsVisible;
        }

        /// <summary>
        /// Destroys current popin session and unwires events
        /// </summary>
        public void DestroyPopInSession()
        {
            if (_Client != null)
            {
                // Handlers are detached before Destroy, so the released client keeps no delegates
                // pointing back at this service.
                _Client.HostPopIn -= _Client_HostPopIn;
                _Client.HostPopOut -= _Client_HostPopOut;
                _Client.HostWindowActivated -= _Client_HostWindowActivated;
                _Client.HostWindowMoved -= _Client_HostWindowMoved;
                _Client.HostIsVisible -= _Client_HostIsVisible;
                _Client.Destroy();
                // Clearing the field makes State report PoppedOut and makes a repeated call do
                // nothing.
                _Client = null;
            }
        }

        private void _Client_HostIsVisible(object sender, BenchPopInVisibleArgs e)
        {
            // Visibility, move and activation are forwarded on the raising thread, unlike pop in
            // and pop out, which go through Utility.BeginInvokeSafe.
            AppVisible(e.IsVisible);
        }

        private void _Client_HostWindowMoved(object sender, EventArgs e)
        {
            WindowMoved();
        }

        private void _Client_HostWindowActivated(object sender, EventArgs e)
        {
            WindowActivated();
        }

        private void _Client_HostPopOut(object sender, EventArgs e)
        {
            BenchVueLogger.Instance.Log("[BenchInteropClient.HostPopOut] Host pop out signal received");
            // The event is queued rather than raised inline. Subscribers receive this as sender
            // and null event args, so they must not dereference e.
            Utility.BeginInvokeSafe(() =>
            {
                BenchVueLogger.Instance.Log("[BenchInteropClient.HostPopOut] Raising pop out event");
                HostPopOut?.Invoke(this, null);
            });
        }

        /// <summary>
        /// Test function for simulating a pop in from the host.
        /// </summary>
        public void SimulateHostPopIn()
        {
            // This goes through the same path as a real host signal, with a null sender and null
            // args.
            _Client_HostPopIn(null, null);
        }

        /// <summary>
        /// Handles user request to bring this window to top level of the application
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public ArgMap HandleHostRequestPopIn(ServiceParameters parms)
        {
            // The host receives an empty reply at once; HostPopIn is raised afterwards.
            InvokeHostPopIn();
            return new ArgMap();
        }

        private void _Client_HostPopIn(object sender, EventArgs e)
        {
            InvokeHostPopIn();
        }

        private void InvokeHostPopIn()
        {
            Utility.BeginInvokeSafe(() =>
            {
                HostPopIn?.Invoke(this, null);
            });
        }

        /// <summary>
        /// Pops in a UIElement. Only supports one window at a time per app instance.
        /// </summary>
        /// <param name="content"></param>
        public void PopIn(UIElement content)
        {
            // Only one session is kept per instance, so any existing session is torn down and its
            // handlers detached before the new content is hosted.
            if (_Client != null)
            {
                DestroyPopInSession();
            }
            CreatePopInSession(content);
            // Preparation must come before execution; the comm id tells the host which app is
            // being popped in.
            _Client.PrepareForPopIn();
            _Client.ExecutePopIn(_CommUniqueId);
        }

        /// <summary>
        /// Pops out the UIElement previously popped in.
        /// </summary>
        /// <returns></returns>
        public UIElement PopOut()
        {
            if (_Client != null)
            {
                // The session is kept after popping out, so State then reports the client's own
                // state. Null is returned when no session exists.
                _Client.PrepareForPopOut(_CommUniqueId);
                return _Client.ExecutePopOut();
            }
            return null;
        }

        /// <summary>
        /// Connnect to any available tile
        /// </summary>
        public void ConnectToTile()
        {
            ConnectToTile(0);
        }

        /// <summary>
        /// Connect to available tile, wait until time out if no tile is available
        /// </summary>
        /// <param name="timeout"></param>
        public void ConnectToTile(Int32 timeout)
        {
            // Lazy init TileMangerProxy
            if (_TileManagerProxy == null)
            {
                // The proxy is created only on the first connect; the TileUpdated subscription
                // is renewed on every connect.
                _TileManagerProxy = new TileServiceProxy();
            }
            _TileManagerProxy.TileUpdated -= _TileManagerProxy_TileUpdateEvent;
            _TileManagerProxy.TileUpdated += _TileManagerProxy_TileUpdateEvent;

            TileModel oTile = null;
            try
            {
                oTile = this._TileManagerProxy.GetTileForApp(this._CommUniqueId, timeout);
            }
            // workaround to ignore exception if TM is temporarily not available - the next attempt will usually work (Extended startup timeout)
            catch (Exception ex) 
            {
                // Only an error whose message contains "no tile found", compared
                // case-insensitively, gets a single retry with the same timeout. An exception from
                // that retry propagates, and any other exception is rethrown.
                if (ex.Message.ToLowerInvariant().Contains("no tile found".ToLowerInvariant()))
                {
                    oTile = this._TileManagerProxy.GetTileForApp(this._CommUniqueId, timeout);
                }
                else
                {
                    throw;
                }
            }
            this._TileManagerProxy.SubscribeToTileEvents(oTile);

            // ConnectedTile must be assigned before OnTileUpdated, because the title comparison
            // there reads ConnectedTile.TileTitle.
            ConnectedTile = oTile;
            OnTileUpdated(ConnectedTile);
        }

        /// <summary>
        /// Disconnects from the tile
        /// </summary>
        public void DisconnectFromTile()
        {
            // The proxy is kept but this app stops receiving tile updates.
            _TileManagerProxy.TileUpdated -= _TileManagerProxy_TileUpdateEvent;
            // This is done to prevent the TM from holding on to a reference of this app.

            _TileManagerProxy.SubscribeToTileEvents(null);
            // Clearing this makes Dispose skip the disconnect.
            ConnectedTile = null;
        }

        private void _TileManagerProxy_TileUpdateEvent(object sender, TileUpdatedEventArgs e)
        {
            try
            {
                // Exceptions from an override or from the title call are logged here and not
                // thrown back into the proxy's event raise.
                OnTileUpdated(e.Tile);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("[BenchInteropClient] Tile update failed: {0}, {1}",ex.Message, ex.StackTrace );
            }
        }

        /// <summary>
        /// Handles when the tile is updated. Default implementation updates the window title
        /// </summary>
        /// <param name="newTile">Updated TileModel</param>
        public virtual void OnTileUpdated(TileModel newTile)
        {
            // default implementation handles update to tile title
            string appTitle = "";
            string titleWithoutIndex = "";
            string ribbonTitle = "";
            // Only the first related resource is used. For example, index 2 with class "Scope" and
            // descriptor "Lab A" gives "2 // Scope // Lab A", "Scope // Lab A" without the index,
            // and "Scope\nLab A" for the ribbon.
            if (newTile.RelatedResources != null && newTile.RelatedResources.Count > 0)
            {
                titleWithoutIndex = newTile.RelatedResources[0].InstrumentClass + " // " + newTile.RelatedResources[0].UserFriendlyDescriptor;
                appTitle = newTile.TileIndex + " // " + titleWithoutIndex;
                ribbonTitle = newTile.RelatedResources[0].InstrumentClass + "\n" + newTile.RelatedResources[0].UserFriendlyDescriptor;
            }
            else
            {
                // GetExecutingAssembly is the assembly holding this method, not necessarily the
                // derived app's assembly. The ribbon title stays empty in this branch.
                var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                titleWithoutIndex = appTitle = assemblyName;
            }

            // Only the full indexed title is compared, so the host call is skipped whenever it is
            // unchanged, even if the other two strings would differ. ConnectedTile must be
            // non-null here, and newTile may be a different object from it.
            if (appTitle.Equals(ConnectedTile.TileTitle))
            {
                return;
            }

            // The cached title is updated first so that a repeat update with the same title
            // returns early.
            ConnectedTile.TileTitle = appTitle;
            SetTileTitle(appTitle, titleWithoutIndex, ribbonTitle);
        }

        /// <summary>
        /// Sets the Tile title in the bench viewer
        /// </summary>
        /// <param name="newTitle"></param>
        public void SetTileTitle(string newTitle, string titleWithoutIndex, string ribbonTitle)
        {
            // A new proxy is created for every title change.
            ApplicationInteropServiceProxy applicationInteropServiceProxy = new ApplicationInteropServiceProxy();
            applicationInteropServiceProxy.SetTitle(_CommUniqueId, newTitle, titleWithoutIndex, ribbonTitle);
        }

        /// <summary>
        /// To notify Skin changed 
        /// </summary>
        /// <param name="skinChangedArgs"></param>
        public void SkinChanged(BenchVueSkinChangedEventArgs skinChangedArgs)
        {
            Bv_WslUtility.OnSkinChanged(skinChangedArgs);
        }

        /// <summary>
        /// Called by framework when the interop service needs to be disposed. Either
        /// when the app is freed by the framework, or when the using block is done in host.
        /// </summary>
        public override void Dispose()
        {
            // The pop-in session is removed first, then the tile is disconnected if one is still
            // connected.
            KFDestroy();
        }
    }
}
