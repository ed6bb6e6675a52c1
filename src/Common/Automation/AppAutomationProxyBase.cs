using Keysight.BenchVue.Common.Automation;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.BenchVue.Common.Automation {
    /// <summary>
    /// Client proxy for one automation app. Most requests go over _AppCommChannel. The
    /// internal-server lookup and the design-mode toggle instead use the base service call.
    /// </summary>
    public class AppAutomationProxyBase : ServiceProxyBase, IBasicTFFeature {

        protected ApplicationInteropServiceProxy _AppInteropProxy;

        protected IApplicationCommunicationChannel _AppCommChannel;

        protected IBenchVueAutomationApplication _App;


        /// <summary>
        /// To cancel in progress automation communication
        /// </summary>
        protected string _ID;


        /// <summary>
        /// Feature answers keyed by feature name. A name is only sent to the app once per proxy, so
        /// a later change on the app side is not seen.
        /// </summary>
        Dictionary<string, bool> _SupportedFeatures = null;

        internal AppAutomationProxyBase(IBenchVueAutomationApplication application) : base(application.AppPluginID, false) {

            _App = application;
            // Each instance gets its own GUID as its key in CancellableOperationTracker. This lets
            // CancelInternal and Dispose act on this proxy's channel and no other.
            this._ID = Guid.NewGuid().ToString();
            _AppInteropProxy = new ApplicationInteropServiceProxy();
            _AppInteropProxy.ApplicationRegistrationChanged += proxy_ApplicationRegistrationChanged;

            // The constructor already makes a blocking call to the app's service, because the
            // channel lookup in GetInternalCancellableProxy happens here.
            this.CreateCommChannel(application);

            _SupportedFeatures = new Dictionary<string, bool>();
        }

        private void CreateCommChannel(IBenchVueAutomationApplication application) {
            _AppCommChannel = this.GetInternalCancellableProxy(application);
            // The tracker registers with Dictionary.Add, so a repeated key would throw; a fresh
            // GUID per instance keeps the key unique.
            CancellableOperationTracker.RegisterCancellableOperation(this._ID, this._AppCommChannel);
            _AppCommChannel.CancelComplete += _AppCommChannel_CancelComplete;
        }


        private void proxy_ApplicationRegistrationChanged(object sender, ApplicationInteropListArgs e) {
            List<InteropApplication> applications = e.InteropApplications.Where(interopApp => interopApp.PluginName == serviceCommUniqueId).ToList();
        }

        public override void Dispose() {
            // Unregistering first means a CancelAll that takes the tracker lock afterwards no
            // longer reaches the channel disposed below.
            CancellableOperationTracker.RemoveOperation(this._ID);

            // Unsubscribing removes the interop proxy's reference back to this object before that
            // proxy is disposed.
            _AppInteropProxy.ApplicationRegistrationChanged -= proxy_ApplicationRegistrationChanged;
            _AppInteropProxy.Dispose();
            _AppCommChannel.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// All automations abandon in progress requests.
        /// </summary>
        public static void CancelAll() {
            CancellableOperationTracker.CancelAll();
        }

        /// <summary>
        /// The automation cancels its own in progress requests.
        /// </summary>
        protected void CancelInternal() {
            CancellableOperationTracker.CancelOperation(this._ID);
        }


        /// <summary>
        /// Returns AppCommChannel that is capable of cancellation. 
        /// This AppCommChannel is used for communication between Automation app and Test Flow
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        protected virtual IApplicationCommunicationChannel GetInternalCancellableProxy(IBenchVueAutomationApplication application) {
            // CheckResult turns a null or empty reply into a map holding only ReturnCode 0, so
            // AddressFromArgMap always gets a map. An empty address means the app exposes no
            // cancellable server, and a plain channel on the app's plugin ID is used instead.
            string cancellablePluginAddress = CancellableOperationServiceBase.AddressFromArgMap(CheckResult(base.CallWait(AutomationInteropConstants.BenchVueAutomationGetInternalServer, null)));
            if (string.IsNullOrEmpty(cancellablePluginAddress)) {
                return new NonCancellableAppCommChannel(application.AppPluginID);
            } else {
                return new CancellableAppCommChannel(cancellablePluginAddress);
            }
        }

        protected void _AppCommChannel_CancelComplete(object sender, EventArgs e) {
        }

        #region IBasicTFFeature implementation

        /// <summary>
        /// BenvueAutomation App PluginID. Example "com.keysight.SomeAppAutomation"
        /// </summary>
        public string AppPluginId {
            get { return _App.AppPluginID; }
        }

        /// <summary>
        /// Call this to check if the Automation version of application is available for test flow.
        /// </summary>
        public bool IsAppAvailableForTestFlow {
            get {
                bool result = true;
                ArgMap sendMap = new ArgMap();
                // A null or empty reply becomes a map without the key and takes the missing-key
                // branch below.
                ArgMap replyMap = CheckResult(
                     this._AppCommChannel.CallWait(
                        AutomationInteropConstants.BenchVueTestFlowIsAppAvailable,
                        sendMap)
                     );

                if (replyMap.ContainsKey("IsAppAvailableForTestFlow")) {
                    // Unboxing throws InvalidCastException if the app sends a value that is not a
                    // bool.
                    result = (bool)replyMap["IsAppAvailableForTestFlow"];
                }
                else {
                    // If reply does not contain this key it is an automation that does not support this feature
                    if (_AppCommChannel is NonCancellableAppCommChannel) {
                        // no worries here, we don't need to cancel, no need for server to be running
                        result = true;
                    }
                    else {
                        // Cancellable (non-local) communication channel, means the user has passed in the wrong app
                        // or it's a .Net installation that we don't support.
                        result = false;                    
                    }
                }
                return result;             
            }
        }

        /// <summary>
        /// Call this to check if a given feature is supported by the app version of the application.
        /// </summary>
        public bool IsFeatureSupported(string featureName) {

            // Cached answers, false included, return without a round trip.
            if (_SupportedFeatures.ContainsKey(featureName))
                return _SupportedFeatures[featureName];

            ArgMap sendMap = new ArgMap();
            sendMap.Add("featureName", featureName);
            BenchVueLogger.Instance.Log($"[AppAutomationProxyBase] Calling IsFeatureSupported");
            ArgMap replyMap = CheckResult(this._AppCommChannel
                .CallWait(AutomationInteropConstants.BenchVueTestFlowIsFeatureSupported, sendMap));

            if (replyMap.ContainsKey("IsFeatureSupported")) {
                BenchVueLogger.Instance.Log($"[AppAutomationProxyBase] Got Response IsFeatureSupported:" + replyMap["IsFeatureSupported"].ToString());
            } else {
                BenchVueLogger.Instance.Log($"[AppAutomationProxyBase] No Response IsFeatureSupported:");
            }
            // Without the key the result is the default passed here, false, and that is cached the
            // same as a real answer.
            bool result = replyMap.GetBool("IsFeatureSupported", false);
            _SupportedFeatures[featureName] = result;
            return result;
        }


        /// <summary>
        /// Retrieves the value/status of the requested Property. 
        /// </summary>
        /// <param name="property">Property value/status to retrieve.</param>
        /// <param name="designTime">TRUE = Evaluate Property in Design Mode, FALSE = Evaluate Property in Run Mode.</param>
        /// <returns>
        /// The requested BenchVueAutomationProperty is returned.
        /// </returns>
        /// <exception cref="NullReferenceException"></exception>
        public ArgMap GetProperty(IBenchVueAutomationProperty property, bool designTime) {
            ArgMap send = new ArgMap();
            // property must not be null; calling ToArgMap on null throws the
            // NullReferenceException listed above.
            send.Add("Property", property.ToArgMap());
            send.Add("DesignTime", designTime);
            // Never returns null: an empty reply comes back as a map holding only ReturnCode 0.
            return CheckResult(this._AppCommChannel.CallWait(AutomationInteropConstants.BenchVueAutomationGetProperty, send));
        }


        /// <summary>
        /// Sets the value/status of the given property to the value it holds. 
        /// </summary>
        /// <param name="property">Property whose value/status is to be Set.</param>
        /// <param name="designTime">TRUE = Evaluate Property in Design Mode, FALSE = Evaluate Property in Run Mode.</param>
        public ArgMap SetProperty(IBenchVueAutomationProperty property, bool designTime) {
            ArgMap send = new ArgMap();
            send.Add("Property", property.ToArgMap());
            send.Add("DesignTime", designTime);
            return CheckResult(this._AppCommChannel.CallWait(AutomationInteropConstants.BenchVueAutomationSetProperty, send));
        }

        /// <summary>
        /// Retrieves the BenchVueAutomationApplication associated with this automation instance.
        /// </summary>
        /// <returns>
        /// A BenchVueAutomationApplication with the information of Automation responding to the request.
        /// </returns>
        public IBenchVueAutomationApplication GetApplicationMetaData() {
            ArgMap retval = null;
            // This request sends a null payload; the other requests send an ArgMap.
            ArgMap ReplyMap = CheckResult(this._AppCommChannel.CallWait(AutomationInteropConstants.BenchVueAutomationGetMetaDataProperty, null));
            // Returns null when the reply lacks the application map, including when the app sent
            // nothing and CheckResult filled in only ReturnCode.
            if ((retval = ReplyMap.GetArgMap("BenchVueAutomationApplication")) == null) {
                return null;
            }
            return BenchVueAutomationApplication.FromArgMap(retval);
        }


        /// <summary>
        /// Retrieves the top level property group of the automation.
        /// </summary>
        /// <returns>
        /// The BenchVueAutomationPropertyGroup associated with a specific Automation App.
        /// </returns>
        public BenchVueAutomationPropertyGroup GetProperties() {
            ArgMap _Payload = new ArgMap();
            ArgMap ReplyMap = CheckResult(this._AppCommChannel.CallWait(AutomationInteropConstants.BenchVueAutomationGetPropertyList, _Payload));
            BenchVueAutomationPropertyGroup prop = BenchVueAutomationPropertyGroup.FromArgMap(ReplyMap.GetArgMap("RootGroup"));
            return prop;
        }


        /// <summary>
        /// Sets the state of the automation to be used within a sequence.
        /// This will stop communication with the server and enable sequence 
        /// to take over the connection.
        /// </summary>
        public void AutomationInUseBySequence() {
            ArgMap _Payload = new ArgMap();
            // Blocks until the app answers; the reply is not read, so a ReturnCode from the app is
            // not acted on here.
            ArgMap ReplyMap = CheckResult(this._AppCommChannel.CallWait(AutomationInteropConstants.BenchVueAutomationUsedInSequence, _Payload));
        }


        /// <summary>
        /// Sets the state of the automation to no longer being used within a sequence.
        /// This will enable communication with the server as desired.
        /// </summary>
        public void AutomationNotInUseBySequence() {
            ArgMap _Payload = new ArgMap();
            ArgMap ReplyMap = CheckResult(this._AppCommChannel.CallWait(AutomationInteropConstants.BenchVueAutomationNotUsedInSequence, _Payload));
        }

        /// <summary>
        /// Sets the state of the automation as having been started. 
        /// This allows ResultViewer to know that it should clean up 
        /// its tab when finished.
        /// </summary>
        public void AutomationStarted() {
            ArgMap _Payload = new ArgMap();
            // Same pattern as the sequence-state calls: blocks until the reply arrives and ignores
            // its content.
            ArgMap ReplyMap = CheckResult(this._AppCommChannel.CallWait(AutomationInteropConstants.BenchVueAutomationStarted, _Payload));
        }

        /// <summary>
        /// Sets the state of the automation as having been stopped. 
        /// This allows ResultViewer to know that it should clean up 
        /// its tab when finished. 
        /// </summary>
        public void AutomationStopped() {
            ArgMap _Payload = new ArgMap();
            ArgMap ReplyMap = CheckResult(this._AppCommChannel.CallWait(AutomationInteropConstants.BenchVueAutomationStopped, _Payload));
        }

        /// <summary>
        /// Sets the state of the automation design mode, if design mode == true 
        /// Automation will switch into design mode (ie. any waiting requests will return as if done,
        /// and not have timed out (connections / modals)).
        /// </summary>
        /// <param name="designMode"></param>
        public void ToggleAutomationDesignMode(bool designMode) {
            ArgMap _Payload = new ArgMap();
            _Payload["DesignMode"] = designMode;
            // Goes over the base service connection, not _AppCommChannel. That connection is not
            // registered with the tracker, so CancelInternal and CancelAll do not reach this call,
            // and its reply skips CheckResult.
            base.CallWait(AutomationInteropConstants.BenchVueAutomationToggleAutomation, _Payload);
        }

        #endregion

        /// <summary>
        /// Callers can look up keys without a null check. A non-empty reply is returned unchanged,
        /// whatever its ReturnCode.
        /// </summary>
        protected ArgMap CheckResult(ArgMap result) {
            if (result == null || result.Count == 0) {
                result = new ArgMap();
                result["ReturnCode"] = 0;
            }
            return result;
        }
    }
}
