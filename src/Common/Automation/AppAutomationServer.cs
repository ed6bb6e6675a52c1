namespace Keysight.BenchVue.Common.Automation
{
    using Keysight.CommunicationsFabric.Protocol;
    using Keysight.BenchVue.Common.AppEvents;
    using Keysight.BenchVue.Common.Resources;
    using Keysight.BenchVue.Common.TypeSystem;
    using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// KCF Interops Service class. 
    /// </summary>
    public abstract class AppAutomationServer : InteropsService, IBasicTFFeature, IDisposable
    {
        /// <summary>
        /// Static, so one monitor is shared by every server instance, slaves included. Monitor
        /// locks are re-entrant, so a method holding it can call a slave's locking method on the
        /// same thread, as RemoveProperty, ContainsProperty, GetProperties and
        /// UpdateOnLanguageChanged do.
        /// </summary>
        protected static object _AutomationServerLock = new object();

        /// <summary>
        /// The design-mode and cancel events are also forwarded to every slave's subscribers by
        /// their Raise helpers. The other four are raised per server, and the public methods below
        /// walk the slaves themselves.
        /// </summary>
        public event EventHandler<AutomationDesignModeChangedArgs> AutomationDesignModeChanged;
        public event EventHandler AutomationSequenceStarted;
        public event EventHandler AutomationSequenceStopped;
        public event EventHandler<ApplicationCommunicationSessionCancelRequestArgs> AutomationOperationCancelled;
        /// <summary>
        /// Raised for this server only; AutomationInUseBySequence makes the same raise on each
        /// direct slave.
        /// </summary>
        public event EventHandler AutomationAppInUse;
        public event EventHandler AutomationAppNotInUse;

        /// <summary>
        /// Notifies this server's subscribers, then recursively each slave and that slave's slaves,
        /// so the whole slave tree sees one cancel request with the same args object.
        /// </summary>
        protected void RaiseAutomationOperationCancelled(ApplicationCommunicationSessionCancelRequestArgs args)
        {
            if (AutomationOperationCancelled != null)
            {
                AutomationOperationCancelled(this, args);
            }
            if (_slaveServers != null)
            {
                foreach (string key in _slaveServers.Keys)
                {
                    _slaveServers[key].RaiseAutomationOperationCancelled(args);
                }
            }
        }

        /// <summary>
        /// Same depth-first fan-out as RaiseAutomationOperationCancelled: subscribers here, then
        /// each slave subtree, with a new args object built per server.
        /// </summary>
        protected void RaiseAutomationDesignModeChanged(bool on)
        {
            if (AutomationDesignModeChanged != null)
            {
                AutomationDesignModeChanged(this, new AutomationDesignModeChangedArgs(on));
            }
            if (_slaveServers != null)
            {
                foreach (string key in _slaveServers.Keys)
                {
                    _slaveServers[key].RaiseAutomationDesignModeChanged(on);
                }
            }
        }

        /// <summary>
        /// Subscribers run inside ChangeUICultureToMainThreadHelper, which is disposed when they
        /// return and is only created when someone has subscribed. Unlike the cancel and
        /// design-mode helpers, this raise does not visit slaves; AutomationStarted does that.
        /// </summary>
        protected void RaiseAutomationSequenceStarted()
        {
            if (AutomationSequenceStarted != null)
            {
                using (var change = new ChangeUICultureToMainThreadHelper())
                {
                    // Handlers receive null rather than EventArgs.Empty, so they must not
                    // dereference the args.
                    AutomationSequenceStarted(this, null);
                }
            }
        }

        protected void RaiseAutomationSequenceStopped()
        {
            if (AutomationSequenceStopped != null)
            {
                AutomationSequenceStopped(this, null);
            }
        }

        protected void RaiseAutomationAppInUse()
        {
            // The flag is set before handlers run, so a handler that reads IsAutomationAppInUse
            // already sees true.
            this.IsAutomationAppInUse = true;
            if (AutomationAppInUse != null)
            {
                AutomationAppInUse(this, null);
            }
        }

        protected void RaiseAutomationAppNotInUse()
        {
            // Cleared before handlers run, so they already read false.
            this.IsAutomationAppInUse = false;
            if (AutomationAppNotInUse != null)
            {
                AutomationAppNotInUse(this, null);
            }
        }

        /// <summary>
        /// Maps an app event's unique ID, as returned by AppEventsClient.GetEventUniqueID, to the
        /// handle a waiting thread blocks on. It is guarded by locking the dictionary itself, not
        /// _AutomationServerLock. An entry exists only while a wait is pending, because the code
        /// that signals an entry also disposes and removes it.
        /// </summary>
        private Dictionary<string, ManualResetEvent> _AppEvents = new Dictionary<string, ManualResetEvent>();

        /// <summary>
        /// Create a new instance of AutomationServer, with display name.  This should not be shown in the UI anywhere
        /// </summary>
        /// <param name="displayName">display name</param>
        public AppAutomationServer(string displayName) : base(displayName, InteropsServiceType.AppAutomationClient)
        {
            // This only touches the base class _SupportedOperations table, so it does not depend
            // on the dictionaries created next. Dictionary.Add throws on a repeated operation ID,
            // so an ID the base class already added would make construction fail.
            PopulateSupportedInteropOperations();
            this._AllProperties = new List<BenchVueAutomationProperty>();
            this._SupportedGetOperations = new Dictionary<string, BenchVueAutomationDelegate>();
            this._SupportedSetOperations = new Dictionary<string, BenchVueAutomationDelegate>();
            this._SupportedCancelOperations = new Dictionary<string, BenchVueAutomationDelegate>();

            // This must come last. CreateCancelServer starts the internal service, after which
            // requests can reach HandleGetProperty and HandleSetProperty, and those read the
            // handler dictionaries created just above.
            CreateCancelServer(displayName);
        }

        /// <summary>
        /// Adds a child server whose properties, handlers and notifications this server forwards
        /// to. The dictionary is created on first use, so a null _slaveServers means there are no
        /// slaves. A repeated slaveName makes Dictionary.Add throw ArgumentException and leaves the
        /// existing slave in place.
        /// </summary>
        public void RegisterSlaveAppAutomationServer(string slaveName, AppAutomationServer slaveServer)
        {
            if (this._slaveServers == null)
            {
                this._slaveServers = new Dictionary<string, AppAutomationServer>();
            }

            this._slaveServers.Add(slaveName, slaveServer);
        }

        /// <summary>
        /// Disposes and removes the named slave, then tells the sequence designer that the property
        /// list changed. An unknown name, or having no slaves at all, does nothing, and the publish
        /// is skipped too.
        /// </summary>
        public void DeRegisterSlaveAppAutomationServer(string deSlaveName)
        {
            if (this._slaveServers != null)
            {
                AppAutomationServer temp = null;
                if (this._slaveServers.TryGetValue(deSlaveName, out temp))
                {
                    temp.Dispose();
                    this._slaveServers.Remove(deSlaveName);

                    // notify Welcome  of properties change
                    this.PublishPropertyListChanged();
                }
            }
        }

        /// <summary>
        /// Tears down the base service, then the internal service, then every slave recursively.
        /// Keys are copied with ToList because removing entries while enumerating the live Keys
        /// collection would throw InvalidOperationException.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ShutdownInternalServer();

            if (this._slaveServers != null)
            {
                foreach (string key in this._slaveServers.Keys.ToList())
                {
                    this._slaveServers[key].Dispose();
                    this._slaveServers.Remove(key);
                }
            }
        }

        /// <summary>
        /// Optional hierarchy set by RegisterGroupHierarchy or InitializeRootGroup. While it is
        /// null, GetProperties builds a new flat group from _AllProperties on each call.
        /// </summary>
        protected BenchVueAutomationPropertyGroup _RootGroup;
        /// <summary>
        /// Every property registered through AddProperty, with no duplicates by Equals. It is only
        /// read or written under _AutomationServerLock.
        /// </summary>
        private List<BenchVueAutomationProperty> _AllProperties;

        /// <summary>
        /// Delegates keyed by PropertyID. The first delegate added for an ID stays, and later ones
        /// for the same ID are ignored. None of these three dictionaries is guarded by the lock.
        /// </summary>
        private Dictionary<string, BenchVueAutomationDelegate> _SupportedGetOperations;
        private Dictionary<string, BenchVueAutomationDelegate> _SupportedSetOperations;
        private Dictionary<string, BenchVueAutomationDelegate> _SupportedCancelOperations;

        /// <summary>
        /// Null until the first RegisterSlaveAppAutomationServer; each walk over slaves in this
        /// class checks for null first.
        /// </summary>
        protected IDictionary<string, AppAutomationServer> _slaveServers;

        private bool _isAutomationStarted;
        /// <summary>
        /// Set true by AutomationStarted and false by AutomationStopped. Each read and write takes
        /// the shared static lock, so accesses are serialized with every other locked section
        /// across all servers.
        /// </summary>
        public bool IsAutomationStarted
        {
            get
            {
                bool result = false;
                lock (_AutomationServerLock)
                {
                    result = this._isAutomationStarted;
                }
                return result;
            }
            set
            {
                lock (_AutomationServerLock)
                {
                    this._isAutomationStarted = value;
                }
            }
        }

        private bool _isAutomationAppInUse;
        /// <summary>
        /// Set through RaiseAutomationAppInUse and RaiseAutomationAppNotInUse when the sequencer
        /// reports whether this app is used in a sequence.
        /// </summary>
        public bool IsAutomationAppInUse
        {
            get
            {
                bool result = false;
                lock (_AutomationServerLock)
                {
                    result = this._isAutomationAppInUse;
                }
                return result;
            }
            set
            {
                lock (_AutomationServerLock)
                {
                    this._isAutomationAppInUse = value;
                }
            }
        }

        #region Internal Appliation Operation Server

        /// <summary>
        /// Interops service used as a separate port for receiving unobtrusive application specific Operation. 
        /// Eg., Cancel an active datalog request 
        /// </summary>
        private CancellableOperationServiceBase _InternalOperationServer;

        /// <summary>
        /// Create and Start an internal interops server for unobstrusive async operation request.
        /// </summary>
        /// <param name="displayName"></param>
        private void CreateCancelServer(string displayName)
        {
            // The internal service gets its own display name, the given one with "Internal"
            // appended; for example "Meter" becomes "MeterInternal".
            this._InternalOperationServer = new CancellableOperationServiceBase(displayName + "Internal");

            // The internal service answers every operation in the base table plus property get and
            // set. Those two exist only here, so a client must first fetch this service's address
            // through BenchVueAutomationGetInternalServer.
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueAutomationGetProperty, HandleGetProperty);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueAutomationSetProperty, HandleSetProperty);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueAutomationGetPropertyList, HandleGetPropertyList);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueAutomationToggleAutomation, HandleToggleAutomationDesignMode);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueAutomationStarted, HandleAutomationStarted);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueAutomationStopped, HandleAutomationStopped);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueAutomationGetMetaDataProperty, HandleGetApplicationMetaData);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueAutomationUsedInSequence, this.HandleBenchVueAutomationUsedInSequence);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueAutomationNotUsedInSequence, this.HandleBenchVueAutomationNotUsedInSequence);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueTestFlowIsFeatureSupported, this.HandleRequestIsFeatureSupported);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueTestFlowIsAppAvailable, this.HandleRequestIsAppAvailableForTestFlow);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueTestFlowStopAppDataLogging, HandleRequestStopAppDatalogging);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueAutomationGetInternalServer, this.HandleGetInternalServer);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueTestFlowCloseGetAppTraceSession, this.HandleRequestCloseGetAppTraceSession);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueAutomationSCPI, this.HandleAutomationSCPI);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueTestFlowWaitAppEventRaise, this.HandleRequestWaitAllOrAnyAppEventRaised);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueTestFlowGetAppEventList, this.HandleRequestGetAppEventList);
            this._InternalOperationServer.AddSupportedOperation(AutomationInteropConstants.BenchVueTestFlowCancelWaitAppEventRaise, this.HandleRequestCancelWaitAppEventRaise);

            // Subscribed before StartInterop so that cancel requests have a handler from the
            // moment the service starts. ShutdownInternalServer removes the same handler before
            // disposing.
            this._InternalOperationServer.CancelRequested += _InternalOperationServer_CancelRequested;
            this._InternalOperationServer.StartInterop();
        }

        /// <summary>
        /// Removes the internal Interop server
        /// </summary>
        public void ShutdownInternalServer()
        {
            // Guards against a null service. The field keeps its reference after disposal.
            if (this._InternalOperationServer != null)
            {
                this._InternalOperationServer.CancelRequested -= _InternalOperationServer_CancelRequested;
                this._InternalOperationServer.Dispose();
            }
        }

        /// <summary>
        /// Internal Operation Server Cancel Request Event. 
        /// Here all Cancel Datalog Requests are received.
        /// They need to be delegated to the respective FlowVars
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Cancel Request Arguments</param>
        private void _InternalOperationServer_CancelRequested(object sender, ApplicationCommunicationSessionCancelRequestArgs e)
        {
            // Cancelling a get or set is routed to the cancel delegate registered for that
            // property ID. Cancelling any other operation only raises
            // AutomationOperationCancelled.
            ServiceParameters parameters = e.Session.OperationParameters;
            if (parameters.OperationId == AutomationInteropConstants.BenchVueAutomationGetProperty ||
                parameters.OperationId == AutomationInteropConstants.BenchVueAutomationSetProperty)
            {
                bool AsyncOperationHandled = false;
                // The property is decoded from the "Property" entry of the cancelled request's
                // payload, and only its PropertyID is used for the lookup.
                BenchVueAutomationProperty prop = BenchVueAutomationProperty.FromArgMap(parameters.Payload.GetArgMap("Property"));
                if (_SupportedCancelOperations.ContainsKey(prop.PropertyID))
                {
                    // A delegate on this server takes precedence over slaves. It receives the
                    // decoded property with designTime false.
                    _SupportedCancelOperations[prop.PropertyID].Invoke(new BenchVueAutomationArgs(prop, false));
                }
                else
                {
                    // Slaves are tried in dictionary order, and only each slave's own cancel
                    // dictionary is checked, not its slaves'. Each slave that lacks the ID before
                    // an owner is found gets the event raised on its subtree. The first owner's
                    // delegate runs and the search stops. Example: with slaves A and B where B
                    // owns the ID, A's subscribers get the event, then B's delegate runs.
                    if (this._slaveServers != null)
                    {
                        foreach (string key in this._slaveServers.Keys)
                        {
                            if (_slaveServers[key]._SupportedCancelOperations.ContainsKey(prop.PropertyID))
                            {
                                _slaveServers[key]._SupportedCancelOperations[prop.PropertyID].
                                    Invoke(new BenchVueAutomationArgs(prop, false));
                                AsyncOperationHandled = true;
                                break;
                            }
                            else
                            {
                                _slaveServers[key].RaiseAutomationOperationCancelled(e);
                            }
                        }

                        // No slave owned the ID, so this server raises the event, and the
                        // recursive raise also passes it to every slave.
                        if (!AsyncOperationHandled)
                        {
                            this.RaiseAutomationOperationCancelled(e);
                        }
                    }
                    else
                    {
                        this.RaiseAutomationOperationCancelled(e);
                    }
                }
            }
            else
            {
                this.RaiseAutomationOperationCancelled(e);
            }
        }
        #endregion

        /// <summary>
        /// Adds supported interop operations to BenchVue. 
        /// </summary>
        private void PopulateSupportedInteropOperations()
        {

            _SupportedOperations.Add(AutomationInteropConstants.BenchVueAutomationGetPropertyList, HandleGetPropertyList);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueTestFlowIsAppAvailable, HandleRequestIsAppAvailableForTestFlow);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueAutomationToggleAutomation, HandleToggleAutomationDesignMode);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueAutomationStarted, HandleAutomationStarted);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueAutomationStopped, HandleAutomationStopped);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueAutomationUsedInSequence, HandleBenchVueAutomationUsedInSequence);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueAutomationNotUsedInSequence, HandleBenchVueAutomationNotUsedInSequence);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueAutomationGetMetaDataProperty, HandleGetApplicationMetaData);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueTestFlowIsFeatureSupported, HandleRequestIsFeatureSupported);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueAutomationGetInternalServer, HandleGetInternalServer);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueTestFlowCloseGetAppTraceSession, this.HandleRequestCloseGetAppTraceSession);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueTestFlowWaitAppEventRaise, this.HandleRequestWaitAllOrAnyAppEventRaised);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueTestFlowGetAppEventList, this.HandleRequestGetAppEventList);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueTestFlowCancelWaitAppEventRaise, this.HandleRequestCancelWaitAppEventRaise);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueAutomationSCPI, HandleAutomationSCPI);
            _SupportedOperations.Add(AutomationInteropConstants.BenchVueTestFlowStopAppDataLogging, this.HandleRequestStopAppDatalogging);
        }

        /// <summary>
        /// Returns the internal service's address map, which a client uses to send property get,
        /// set and cancel requests to that service.
        /// </summary>
        private ArgMap HandleGetInternalServer(ServiceParameters parms)
        {
            return this._InternalOperationServer.GetAddress();
        }

        /// <summary>
        /// The App Automation Server keeps an internal hierarchy of certain automation controls
        /// and trees of controls.  Typically, when the application changes from instrument to instrument
        /// (i.e. instrument mode switch), the BenchVueAutomation properties selectable by the user
        /// should change, reflecting the new instrument mode.  This is done by re-registering
        /// the controls in the app automation server.
        /// </summary>
        /// <param name="group">the parent grouping of a set of properties</param>
        public void RegisterGroupHierarchy(BenchVueAutomationPropertyGroup group)
        {
            // Replaces the hierarchy wholesale. The properties inside it are not added to
            // _AllProperties, and their handlers still come only from AddProperty.
            this._RootGroup = group;
        }

        /// <summary>
        /// Add a property to the automation server.  The property should be a control that automation is desired on.
        /// Optionally, an operation (get or set or both) may be specified.  This is typically the same function
        /// that would be called if the UI control changes.
        /// </summary>
        /// <param name="property">the property</param>
        /// <param name="setOperation">a delegate function to handle set events for the property</param>
        /// <param name="getOperation">a delegate function to handle get events for the property</param>
        /// <param name="cancelOperation">a delegate function to handle cancel request for the async property operations</param>
        public void AddProperty(BenchVueAutomationProperty property,
            BenchVueAutomationDelegate setOperation = null,
            BenchVueAutomationDelegate getOperation = null,
            BenchVueAutomationDelegate cancelOperation = null)
        {
            // Only the list update is locked; the handler dictionaries are updated outside the
            // lock.
            lock (_AutomationServerLock)
            {
                if (!this._AllProperties.Contains(property))
                {
                    this._AllProperties.Add(property);
                }
            }
            // Each delegate is stored by PropertyID and the first registration wins. Adding a
            // second property with the same ID and a new handler keeps the old handler.
            if (getOperation != null)
            {
                this.AddSupportedGet(property, getOperation);
            }
            if (setOperation != null)
            {
                this.AddSupportedSet(property, setOperation);
            }
            if (cancelOperation != null)
            {
                if (!this._SupportedCancelOperations.Keys.Contains(property.PropertyID))
                {
                    this._SupportedCancelOperations.Add(property.PropertyID, cancelOperation);
                }
            }

            // Stamps this server's metadata on the property. Wait, WaitAll, WaitAny, CancelWait
            // and CancelAll read BenchApplication.AppPluginID from the properties they are given
            // to reach the app's event service.
            property.BenchApplication = this.ApplicationMetaData;
        }

        /// <summary>
        /// Remove a given property from the automation server.  The property will no longer be available for automation.
        /// </summary>
        /// <param name="property">the target property</param>
        public void RemoveProperty(BenchVueAutomationProperty property)
        {
            // Removes the property from the flat list, from every level of the root group and from
            // every slave's tree, all under the one re-entrant lock. Get, set and cancel delegates
            // stay registered under its ID.
            lock (_AutomationServerLock)
            {
                if (this._AllProperties.Contains(property))
                {
                    this._AllProperties.Remove(property);
                }
                if (this._RootGroup != null)
                {
                    this._RootGroup.RemovePropertyRecursive(property);
                }
                if (this._slaveServers != null)
                {
                    foreach (string key in this._slaveServers.Keys)
                    {
                        this._slaveServers[key].RemoveProperty(property);
                    }

                }

            }

        }

        /// <summary>
        /// Check the server to see if it contains a given property.  Useful to avoid iterating through
        /// the full property set when inserting/deleting.
        /// </summary>
        /// <param name="property">the test property</param>
        /// <returns>true if present</returns>
        public bool ContainsProperty(BenchVueAutomationProperty property)
        {
            // Checks this server's list first, then each slave subtree until one reports true.
            // With no slaves the answer is just the local check.
            lock (_AutomationServerLock)
            {
                if (this._AllProperties.Contains(property))
                {
                    return true;
                }
                if (this._slaveServers != null)
                {
                    bool result = false;
                    foreach (string key in this._slaveServers.Keys)
                    {
                        result = this._slaveServers[key].ContainsProperty(property);
                        if (result)
                        {
                            break;
                        }

                    }
                    return result;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Clear the properties that the server knows about.
        /// </summary>
        public void ClearProperties()
        {
            // Clears the list, the get and set delegates and the hierarchy, then each slave in
            // turn. Cancel delegates are kept, so a property re-added with the same ID keeps its
            // old cancel handler even if a new one is passed.
            lock (_AutomationServerLock)
            {
                this._AllProperties.Clear();
            }
            this._SupportedGetOperations.Clear();
            this._SupportedSetOperations.Clear();
            this._RootGroup = null;

            if (this._slaveServers != null)
            {
                foreach (string key in this._slaveServers.Keys)
                {

                    this._slaveServers[key].ClearProperties();
                }
            }
        }

        /// <summary>
        /// Update all appliation defined automation properties on language changed via TestProject Setting
        /// </summary>
        public void UpdateOnLanguageChanged()
        {
            // ForceUpdate runs on each property under the lock so the list cannot change mid-loop.
            // Slaves are then updated while the lock is still held.
            lock (_AutomationServerLock)
            {
                foreach (BenchVueAutomationProperty prop in this._AllProperties)
                {
                    prop.ForceUpdate();
                }
                if (this._slaveServers != null)
                {
                    foreach (string key in this._slaveServers.Keys)
                    {
                        this._slaveServers[key].UpdateOnLanguageChanged();
                    }

                }

            }

        }

        /// <summary>
        /// Creates an ArgMap to report to automation.  These ArgMaps are all the same basic structure, and differ
        /// only in the payload (hence the delegation from the other methods).
        /// </summary>
        /// <param name="automationReturnCode">the return code, 0 for success, non-zero for failure</param>
        /// <param name="automationMessage">a message, typically set on failure</param>
        /// <param name="exp">an exception for failures, usually null</param>
        /// <returns>the arg map for return</returns>
        public ArgMap MakeReturnArgmap(int automationReturnCode = 0, string automationMessage = null, BenchVueException exp = null)
        {
            // Carries only status keys: ReturnCode, ReturnMessage (which may be null) and, when an
            // exception is given, its KingfisherObject under the key "ReturnExpception" exactly as
            // written. For example MakeReturnArgmap(100, "timeout") gives ReturnCode 100,
            // ReturnMessage "timeout" and no exception key. Handlers in this class use 0 for
            // success and 100 for any caught exception.
            ArgMap argMap = new ArgMap();
            argMap["ReturnCode"] = automationReturnCode;
            argMap["ReturnMessage"] = automationMessage;
            if (exp != null)
            {
                argMap["ReturnExpception"] = exp.KingfisherObject;
            }
            return argMap;
        }

        /// <summary>
        /// Creates an ArgMap to report to automation.  These ArgMaps are all the same basic structure, and differ
        /// only in the payload (hence the delegation from the other methods).
        /// </summary>
        /// <param name="property">target Automation Property</param>
        /// <param name="automationReturnCode">the return code, 0 for success, non-zero for failure</param>
        /// <param name="automationMessage">a message, typically set on failure</param>
        /// <param name="exp">an exception for failures, usually null</param>
        /// <returns>the arg map for return</returns>
        public ArgMap MakeReturnArgmap(BenchVueAutomationProperty property, int automationReturnCode = 0, string automationMessage = null, BenchVueException exp = null)
        {
            // Same map, with the property serialized under "Property" first. A null property
            // leaves that key out, which the handlers below use for errors not tied to a property.
            ArgMap argMap = new ArgMap();
            if (property != null)
            {
                argMap["Property"] = property.ToArgMap();
            }
            argMap["ReturnCode"] = automationReturnCode;
            argMap["ReturnMessage"] = automationMessage;
            if (exp != null)
            {
                argMap["ReturnExpception"] = exp.KingfisherObject;
            }
            return argMap;
        }

        /// <summary>
        /// See if design mode is on for the Sequence Designer...
        /// </summary>
        public void CheckDesignMode()
        {
            // Asks the sequence designer through a short-lived proxy and raises the answer to this
            // server and its slaves. Any exception is logged and swallowed, so no event is raised
            // and the caller is not told of the failure.
            try
            {
                using (SequenceDesignerProxyLite proxy = new SequenceDesignerProxyLite())
                {
                    bool designModeOn = proxy.GetDesignMode();
                    this.RaiseAutomationDesignModeChanged(designModeOn);
                }
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("[AppAutomationServer.CheckDesignMode] Exception checking design mode: {0} {1}",
                    ex.Message,
                    ex.StackTrace);
            }
        }

        /// <summary>
        /// This broadcast sends a notification to the proper service on the Sequencer that the set of 
        /// available properties has changed.  This will cause a delayed refresh of the list of properties
        /// in the sequencer.
        /// </summary>
        public void PublishPropertyListChanged()
        {
            // Publishes with this server's _CommUniqueId, then lets each slave publish its own ID
            // through its own proxy. An exception from any of them is logged and stops the
            // remaining slaves.
            try
            {
                using (SequenceDesignerProxyLite proxy = new SequenceDesignerProxyLite())
                {
                    proxy.PublishAutomationPropertiesChanged(this._CommUniqueId);

                    if (this._slaveServers != null)
                    {
                        foreach (string key in this._slaveServers.Keys)
                        {
                            this._slaveServers[key].PublishPropertyListChanged();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("[AppAutomationServer.PublishPropertyAvailabilityChanged] Exception setting property availability: {0} {1}",
                    ex.Message,
                    ex.StackTrace);
            }
        }

        /// <summary>
        /// Attempt to stop the Automation sequence.
        /// </summary>
        public void StopAutomationExecution()
        {
            // Requests a stop through the designer proxy. Failures are only logged, so the call
            // returns whether or not the sequence stopped.
            try
            {
                using (SequenceDesignerProxyLite proxy = new SequenceDesignerProxyLite())
                {
                    proxy.StopAutomationSequence();
                }
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("[AppAutomationServer.StopAutomationExecution] Exception stopping sequence: {0} {1}",
                    ex.Message,
                    ex.StackTrace);
            }
        }

        /// <summary>
        /// Turning design mode on is confirmed by asking the designer, and CheckDesignMode may then
        /// raise either true or false. Turning it off raises false directly without asking.
        /// </summary>
        public void SetDesignModeInternal(bool designModeOn)
        {
            if ( designModeOn)
            {
                this.CheckDesignMode();                
            }
            else
            {
                this.RaiseAutomationDesignModeChanged(false);
            }
        }

        public void InitializeRootGroup()
        {
            // Starts an empty hierarchy. This or RegisterGroupHierarchy must run before
            // SetRootGroupTitle, which writes to _RootGroup without a null check.
            this._RootGroup = new BenchVueAutomationPropertyGroup();

        }

        /// <summary>
        /// Sets the title of the root group from the given tile, in the current thread's language.
        /// </summary>
        /// <param name="tile">the tile that supplies index and title</param>
        public void SetRootGroupTitle(TileModel tile)
        {
            // A null tile leaves the title unchanged. The title is stored for one language only,
            // the current thread's; for example TileIndex 2 with RibbonTileTitle "Meter" gives "2
            // - Meter".
            if (tile != null)
            {
                Dictionary<enumLanguages, string> title = new Dictionary<enumLanguages, string>();
                enumLanguages language = StringProvider.GetCurrentThreadLanguage();
                title[language] = tile.TileIndex + " - " + tile.RibbonTileTitle;
                this._RootGroup.DefaultTitle = title;
            }
        }

        /// <summary>
        /// The derived class reports whether it can serve automation right now. A map whose int
        /// ReturnCode is 0 means yes; any other map is returned unchanged to the caller by the get
        /// and set handlers.
        /// </summary>
        public abstract ArgMap AppCanRespondToAutomation();

        /// <summary>
        /// Used only by AddProperty; the ContainsKey check makes the first handler for an ID the
        /// one that stays.
        /// </summary>
        private void AddSupportedGet(BenchVueAutomationProperty property, BenchVueAutomationDelegate handler)
        {
            if (!this._SupportedGetOperations.ContainsKey(property.PropertyID))
            {
                this._SupportedGetOperations.Add(property.PropertyID, handler);
            }
        }

        private void AddSupportedSet(BenchVueAutomationProperty property, BenchVueAutomationDelegate handler)
        {
            if (!this._SupportedSetOperations.ContainsKey(property.PropertyID))
            {
                this._SupportedSetOperations.Add(property.PropertyID, handler);
            }
        }

        /// <summary>
        /// True if this server or any server below it has a get handler for the ID; Any stops at
        /// the first owning slave. GetProperty uses this to pick which slave to forward to.
        /// </summary>
        private bool OwnsGetOperation(string propertyID)
        {
            return this._SupportedGetOperations.ContainsKey(propertyID) ||
                (this._slaveServers != null && this._slaveServers.Values.Any(s => s.OwnsGetOperation(propertyID)));
        }

        private bool OwnsSetOperation(string propertyID)
        {
            return this._SupportedSetOperations.ContainsKey(propertyID) ||
                (this._slaveServers != null && this._slaveServers.Values.Any(s => s.OwnsSetOperation(propertyID)));
        }

        /// <summary>
        /// Serializes the tree from GetProperties under "RootGroup". On an exception the message is
        /// logged and an empty map, with no ReturnCode, is returned.
        /// </summary>
        private ArgMap HandleGetPropertyList(ServiceParameters parms)
        {
            ArgMap argMap = new ArgMap();
            try
            {
                BenchVueAutomationPropertyGroup root = this.GetProperties();
                argMap["RootGroup"] = root.ToArgMap();
            }
            catch (Exception exc)
            {

                BenchVueLogger.Instance.Log("[HandleGetPropertyList]" + exc.Message);
            }
            return argMap;
        }

        /// <summary>
        /// Get the full list of properties the server know about.
        /// </summary>
        /// <returns>a root group</returns>
        public BenchVueAutomationPropertyGroup GetProperties()
        {
            // Works in two modes, both under the lock. With no hierarchy, a new group is built on
            // each call from _AllProperties plus the sub-groups of each slave's result; a slave's
            // own top-level properties are not copied. With a hierarchy, each slave's result group
            // is attached to _RootGroup unless its Groups already contain it, and that same
            // _RootGroup instance is returned, so callers share it.
            lock (_AutomationServerLock)
            {
                if (this._RootGroup == null)
                {
                    BenchVueAutomationPropertyGroup group = new BenchVueAutomationPropertyGroup();
                    foreach (BenchVueAutomationProperty prop in this._AllProperties)
                    {
                        group.Properties.Add(prop);
                    }
                    // Extend Slave System
                    if (this._slaveServers != null)
                    {
                        foreach (string key in this._slaveServers.Keys)
                        {
                            foreach (BenchVueAutomationPropertyGroup innergrp in this._slaveServers[key].GetProperties().Groups)
                            {
                                group.AddGroup(innergrp);
                            }
                        }
                    }

                    return group;
                }
                else
                {
                    if (this._slaveServers != null)
                    {
                        foreach (string key in this._slaveServers.Keys)
                        {
                            BenchVueAutomationPropertyGroup slavePropGroup = this._slaveServers[key].GetProperties();
                            if (!this._RootGroup.Groups.Contains(slavePropGroup))
                            {
                                this._RootGroup.AddGroup(slavePropGroup);
                            }
                        }
                    }
                    return this._RootGroup;
                }
            }
        }

        private ArgMap HandleGetProperty(ServiceParameters parms)
        {
            // Reads these payload keys: "Property" (the serialized property), "DesignTime" and,
            // for app events, "WaitTime".
            var prop = BenchVueAutomationProperty.FromArgMap(parms.Payload.GetArgMap("Property"));

            // App events skip the availability check, so a sequence can wait on an app event even
            // while the app reports that it cannot respond.
            if (prop.PropertyType != BenchVueAutomationPropertyTypes.AppEvent)
            {
                var result = this.AppCanRespondToAutomation();
                if ((int)result["ReturnCode"] != 0)
                {
                    return result;
                }
            }
            ArgMap getResult = new ArgMap();
            bool designTime = parms.Payload.GetBool("DesignTime");
            // The wait timeout travels in the payload, not in the property. It is -1 when absent,
            // which Wait treats as no limit because only values above 0 bound the wait; 1500, for
            // example, waits at most 1.5 s.
            if (prop is AppEventBenchVueAutomationProperty)
            {
                ((AppEventBenchVueAutomationProperty)prop).WaitTime = parms.Payload.GetFloat64("WaitTime", -1);
            }
            // Any exception from the handler or from a slave becomes ReturnCode 100 with the
            // exception message and the property echoed back.
            try
            {
                return this.GetProperty(prop, designTime);
            }
            catch (Exception exc)
            {
                return this.MakeReturnArgmap(prop, automationReturnCode: 100, automationMessage: exc.Message);
            }

        }

        /// <summary>
        /// The whole lookup and call run inside ChangeCultureToInvariantHelper. This server's
        /// handler is tried first. Otherwise the first slave, in dictionary order, whose subtree
        /// owns the ID is asked through its own GetProperty, which repeats this search further
        /// down. With no owner, or a handler that returns null, the result is an empty ArgMap.
        /// </summary>
        public ArgMap GetProperty(IBenchVueAutomationProperty property, bool designTime)
        {
            ArgMap getResult = new ArgMap();
            using (var change = new ChangeCultureToInvariantHelper())
            {
                if (this._SupportedGetOperations.Keys.Contains(property.PropertyID))
                {
                    // The interface is narrowed with as, so an implementation that is not a
                    // BenchVueAutomationProperty reaches the handler as null.
                    getResult = this._SupportedGetOperations[property.PropertyID]
                        .Invoke(new BenchVueAutomationArgs(
                            property as BenchVueAutomationProperty,
                            designTime));
                }
                else if (this._slaveServers != null)
                {
                    foreach (string key in this._slaveServers.Keys)
                    {
                        if (this._slaveServers[key].OwnsGetOperation(property.PropertyID))
                        {
                            getResult = this._slaveServers[key].GetProperty(property, designTime);
                            break;
                        }
                    }
                }

                if (getResult == null)
                {
                    getResult = new ArgMap();
                }

                return getResult;
            }
        }

        private ArgMap HandleSetProperty(ServiceParameters parms)
        {
            ArgMap setResult = new ArgMap();
            var prop = BenchVueAutomationProperty.FromArgMap(parms.Payload.GetArgMap("Property"));
            bool designTime = parms.Payload.GetBool("DesignTime");

            // Unlike the get path, every set is gated by AppCanRespondToAutomation, app events
            // included.
            var result = this.AppCanRespondToAutomation();
            if ((int)result["ReturnCode"] != 0)
            {
                return result;
            }

            try
            {
                return this.SetProperty(prop, designTime);
            }
            catch (Exception exc)
            {
                return this.MakeReturnArgmap(prop, automationReturnCode: 100, automationMessage: exc.Message, exp: null);
            }
        }

        /// <summary>
        /// Mirrors GetProperty, using set delegates and OwnsSetOperation. With no owner, the empty
        /// ArgMap created at the start is returned.
        /// </summary>
        public ArgMap SetProperty(IBenchVueAutomationProperty property, bool designTime)
        {
            var setResult = new ArgMap();
            using (var change = new ChangeCultureToInvariantHelper())
            {
                if (this._SupportedSetOperations.Keys.Contains(property.PropertyID))
                {
                    setResult = this._SupportedSetOperations[property.PropertyID]
                        .Invoke(new BenchVueAutomationArgs(property, designTime));
                }
                else if (this._slaveServers != null)
                {
                    foreach (string key in this._slaveServers.Keys)
                    {
                        if (this._slaveServers[key].OwnsSetOperation(property.PropertyID))
                        {
                            setResult = this._slaveServers[key].SetProperty(property, designTime);
                            break;
                        }
                    }
                }
                return setResult;
            }
        }

        /// <summary>
        /// Reads "DesignMode" from the payload. An empty map is returned on success, and also when
        /// the app cannot respond and the toggle is skipped; only an exception yields ReturnCode
        /// 100.
        /// </summary>
        private ArgMap HandleToggleAutomationDesignMode(ServiceParameters parms)
        {

            var result = new ArgMap();
            bool desiredDesignMode = parms.Payload.GetBool("DesignMode");

            try
            {
                this.ToggleAutomationDesignMode(desiredDesignMode);
            }
            catch (Exception exc)
            {
                return this.MakeReturnArgmap(property: null, automationReturnCode: 100, automationMessage: exc.Message);
            }
            return result;
        }

        /// <summary>
        /// Applies the requested mode only when the app reports ReturnCode 0; otherwise the request
        /// is dropped without notice.
        /// </summary>
        public void ToggleAutomationDesignMode(bool designModeEnabled)
        {
            var result = this.AppCanRespondToAutomation();
            if (result.GetInt("ReturnCode") == 0)
            {
                this.RaiseAutomationDesignModeChanged(designModeEnabled);
                if (this._slaveServers != null)
                {
                    foreach (string key in this._slaveServers.Keys)
                    {
                        this._slaveServers[key].RaiseAutomationDesignModeChanged(designModeEnabled);
                    }

                }
            }


        }

        /// <summary>
        /// Follows the pattern shared by the run-state handlers: success returns an empty ArgMap,
        /// and an exception returns ReturnCode 100 with its message and no property.
        /// </summary>
        private ArgMap HandleBenchVueAutomationUsedInSequence(ServiceParameters parms)
        {
            try
            {
                this.AutomationInUseBySequence();
            }
            catch (Exception exc)
            {
                return this.MakeReturnArgmap(property: null, automationReturnCode: 100, automationMessage: exc.Message);
            }
            return new ArgMap();
        }

        /// <summary>
        /// Marks this server and each direct slave as in use and raises their events.
        /// RaiseAutomationAppInUse does not recurse, so slaves of slaves are not reached.
        /// </summary>
        public void AutomationInUseBySequence()
        {
            this.RaiseAutomationAppInUse();
            if (this._slaveServers != null)
            {
                foreach (string key in this._slaveServers.Keys)
                {
                    this._slaveServers[key].RaiseAutomationAppInUse();
                }

            }
        }

        private ArgMap HandleBenchVueAutomationNotUsedInSequence(ServiceParameters parms)
        {
            try
            {
                this.AutomationNotInUseBySequence();
            }
            catch (Exception exc)
            {
                return this.MakeReturnArgmap(property: null, automationReturnCode: 100, automationMessage: exc.Message);
            }
            return new ArgMap();
        }

        public void AutomationNotInUseBySequence()
        {
            // Same reach as AutomationInUseBySequence: this server and its direct slaves only.
            this.RaiseAutomationAppNotInUse();
            if (this._slaveServers != null)
            {
                foreach (string key in this._slaveServers.Keys)
                {
                    this._slaveServers[key].RaiseAutomationAppNotInUse();
                }

            }
        }

        private ArgMap HandleAutomationStarted(ServiceParameters parms)
        {
            try
            {
                this.AutomationStarted();
            }
            catch (Exception exc)
            {
                return this.MakeReturnArgmap(property: null, automationReturnCode: 100, automationMessage: exc.Message);
            }
            return new ArgMap();
        }

        /// <summary>
        /// Sets the flag and raises Started here, then calls AutomationStarted on each slave, which
        /// recurses through the whole slave tree with parents before children.
        /// </summary>
        public void AutomationStarted()
        {
            this.IsAutomationStarted = true;

            this.RaiseAutomationSequenceStarted();
            if (this._slaveServers != null)
            {
                foreach (string key in this._slaveServers.Keys)
                {
                    this._slaveServers[key].AutomationStarted();
                }

            }
        }

        private ArgMap HandleAutomationStopped(ServiceParameters parms)
        {
            try
            {
                this.AutomationStopped();
            }
            catch (Exception exc)
            {
                return this.MakeReturnArgmap(property: null, automationReturnCode: 100, automationMessage: exc.Message);
            }
            return new ArgMap();
        }

        /// <summary>
        /// The order on each server is: clear the flag, raise Stopped, call RefreshSettings, then
        /// handle the slaves. A derived RefreshSettings therefore runs after subscribers have seen
        /// the stop.
        /// </summary>
        public void AutomationStopped()
        {
            this.IsAutomationStarted = false;
            this.RaiseAutomationSequenceStopped();

            // a feature for apps to cleanup variables when SQ stops
            this.RefreshSettings();
            if (this._slaveServers != null)
            {
                foreach (string key in this._slaveServers.Keys)
                {
                    this._slaveServers[key].AutomationStopped();
                }

            }
        }

        /// <summary>
        /// a change made for apps to cleanup variables after SQ stops
        /// </summary>
        public abstract void RefreshSettings();

        /// <summary>
        /// Answers with a success map plus the metadata serialized under
        /// "BenchVueAutomationApplication". A failure from ApplicationMetaData or ToArgMap becomes
        /// ReturnCode 100.
        /// </summary>
        private ArgMap HandleGetApplicationMetaData(ServiceParameters parms)
        {
            try
            {
                var result = this.MakeReturnArgmap(0);
                result["BenchVueAutomationApplication"] = this.GetApplicationMetaData().ToArgMap();
                return result;
            }
            catch (Exception exc)
            {
                return this.MakeReturnArgmap(property: null, automationReturnCode: 100, automationMessage: exc.Message);
            }
        }


        public IBenchVueAutomationApplication GetApplicationMetaData()
        {
            return this.ApplicationMetaData;
        }


        /// <summary>
        /// Wraps IsAppAvailableForTestFlow in a success map; ReturnCode stays 0 even when the
        /// answer is false.
        /// </summary>
        private ArgMap HandleRequestIsAppAvailableForTestFlow(ServiceParameters parms)
        {
            try
            {
                var result = this.MakeReturnArgmap(0);
                result["IsAppAvailableForTestFlow"] = this.IsAppAvailableForTestFlow;
                return result;
            }
            catch (Exception exc)
            {
                return this.MakeReturnArgmap(property: null, automationReturnCode: 100, automationMessage: exc.Message);
            }

        }


        /// <summary>
        /// True only if this server and each direct slave return ReturnCode 0 from
        /// AppCanRespondToAutomation, and the first failing slave ends the check. For example, 0
        /// here with slaves returning 0 and 3 gives false. Deeper slaves are not asked.
        /// </summary>
        public bool IsAppAvailableForTestFlow
        {
            get
            {
                if ((int)this.AppCanRespondToAutomation()["ReturnCode"] == 0)
                {
                    bool result = true;
                    if (this._slaveServers != null)
                    {
                        foreach (string key in this._slaveServers.Keys)
                        {
                            if ((int)this._slaveServers[key].AppCanRespondToAutomation()["ReturnCode"] != 0)
                            {
                                result = false;
                                break;
                            }
                        }

                    }

                    return result;
                }
                return false;
            }
        }

        public string AppPluginId
        {
            // Reads through the abstract ApplicationMetaData, so it works only once the derived
            // class can supply metadata.
            get { return ApplicationMetaData.AppPluginID; }
        }

        #region TestFlowFeatures

        /// <summary>
        /// Helper method used to create an AppDataLogging Feature and Automation Property
        /// Adds it to the server and autoamtin control as well
        /// </summary>
        /// <param name="startTitle">Default Start Title of the Property for Automation</param>
        /// <param name="stopTitle">Default Stop Title of the Property for Automation</param>
        /// <param name="featureGroup">Group to which the Feature has to be added to</param>
        /// <returns>The AppDataLog Automation Property created. Will not be null</returns>
        protected AppDatalogBenchVueAutomationProperty
            CreateAppDataloggingTFFeature(Dictionary<enumLanguages, string> startTitle,
            Dictionary<enumLanguages, string> stopTitle, BenchVueAutomationPropertyGroup featureGroup = null)
        {
            // Uses the fixed ID "AppDataloggingFeature". A second call on the same server adds a
            // property with the same ID but keeps the first call's handlers.
            AppDatalogBenchVueAutomationProperty dataloggingProp = new AppDatalogBenchVueAutomationProperty();
            dataloggingProp.PropertyID = "AppDataloggingFeature";
            dataloggingProp.SupportsSet = true;
            // The property is set-only: the sequencer starts logging by setting it. Cancelling
            // that set reaches HandleRequestCancelDatalog through the cancel dictionary, and
            // stopping arrives separately as BenchVueTestFlowStopAppDataLogging.
            dataloggingProp.SupportsGet = dataloggingProp.SupportsSweep = false;

            dataloggingProp.DefaultView = BenchVueAutomationPropertyOperations.Set;
            dataloggingProp.DefaultTitle = startTitle;
            dataloggingProp.DefaultDataloggingStopTitle = stopTitle;

            this.AddProperty(dataloggingProp, HandleRequestStartAppDatalogging,
                getOperation: null,
                cancelOperation: HandleRequestCancelDatalog);

            // The group is only for display; the property is registered with the server either
            // way.
            if (featureGroup != null) featureGroup.AddProperty(dataloggingProp);

            return dataloggingProp;
        }

        /// <summary>
        /// At design time this returns success without starting anything. At run time it casts this
        /// server to IAppDataloggingTFFeature; a derived class that does not implement it gets
        /// InvalidCastException, which becomes a failed CallResult like any other exception.
        /// </summary>
        private ArgMap HandleRequestStartAppDatalogging(BenchVueAutomationArgs parms)
        {
            IAppDatalogBenchVueAutomationProperty property = parms.Property as IAppDatalogBenchVueAutomationProperty;
            // The default result echoes the property with code 0, and that is exactly what a
            // design-time call returns.
            CallResult result = new CallResult(property, code: 0, message: "", exp: null);
            try
            {
                if (!parms.DesignTime)
                {
                    result = ((IAppDataloggingTFFeature)this).StartDatalogging(property);
                }
            }
            catch (Exception exc)
            {
                result = new CallResult(exc);
            }
            return result.ToArgMap();
        }

        /// <summary>
        /// Reached directly from the operation tables rather than through a property, and subject
        /// to the same cast rule as the start handler.
        /// </summary>
        private ArgMap HandleRequestStopAppDatalogging(ServiceParameters parms)
        {
            CallResult result = new CallResult();
            try
            {
                result = ((IAppDataloggingTFFeature)this).StopDatalogging();
            }
            catch (Exception exc)
            {
                result = new CallResult(exc);
            }
            return result.ToArgMap();
        }


        /// <summary>
        /// Runs from _InternalOperationServer_CancelRequested when a datalogging set is cancelled.
        /// Unlike the start handler, it does not check DesignTime.
        /// </summary>
        private ArgMap HandleRequestCancelDatalog(BenchVueAutomationArgs parms)
        {
            CallResult result = new CallResult();
            try
            {
                result = ((IAppDataloggingTFFeature)this).CancelDatalogging();
            }
            catch (Exception exc)
            {
                result = new CallResult(exc);
            }
            return result.ToArgMap();
        }



        /// <summary>
        /// Helper method used to create an GetAppTrace Feature and Automation Property
        /// Adds it to the server and autoamtin control as well
        /// </summary>
        /// <param name="startTitle">Default Title of the Property for Automation</param>
        /// <param name="featureGroup">Group to which the Feature has to be added to</param>
        /// <returns>The GetAppTrace Automation Property created. Will not be null</returns>
        protected DataArrayBenchVueAutomationProperty
            CreateGetAppTraceTFFeature(Dictionary<enumLanguages, string> startTitle, BenchVueAutomationPropertyGroup featureGroup = null)
        {
            // A get-only property with the fixed ID "GetAppTraceFeature". Its get delegate fetches
            // the trace and its cancel delegate stops a pending fetch.
            DataArrayBenchVueAutomationProperty getAppTraceProp = new DataArrayBenchVueAutomationProperty();
            getAppTraceProp.PropertyID = "GetAppTraceFeature";
            getAppTraceProp.SupportsGet = true;
            getAppTraceProp.SupportsSet = getAppTraceProp.SupportsSweep = false;

            getAppTraceProp.DefaultView = BenchVueAutomationPropertyOperations.Get;
            getAppTraceProp.DefaultTitle = startTitle;

            this.AddProperty(getAppTraceProp, setOperation: null,
                getOperation: HandleRequestGetAppTrace,
                cancelOperation: HandleCancelRequestGetAppTrace);

            if (featureGroup != null) featureGroup.AddProperty(getAppTraceProp);

            return getAppTraceProp;
        }


        /// <summary>
        /// Helper method used to create an GetAppScreenImage Feature and Automation Property
        /// Adds it to the server and autoamtin control as well
        /// </summary>
        /// <param name="startTitle">Default Title of the Property for Automation</param>
        /// <param name="featureGroup">Group to which the Feature has to be added to</param>
        /// <returns>The GetAppScreenImage Automation Property created. Will not be null</returns>
        protected ImageBenchVueAutomationProperty
            CreateGetAppScreenImageTFFeature(Dictionary<enumLanguages, string> startTitle, BenchVueAutomationPropertyGroup featureGroup = null)
        {
            // Same pattern as the trace feature, for screen images, with the ID
            // "GetAppScreenImageTFFeature".
            ImageBenchVueAutomationProperty getAppScreenImageProp  = new ImageBenchVueAutomationProperty();
            getAppScreenImageProp.PropertyID = "GetAppScreenImageTFFeature";
            getAppScreenImageProp.SupportsGet = true;
            getAppScreenImageProp.SupportsSet = getAppScreenImageProp.SupportsSweep = false;

            getAppScreenImageProp.DefaultView = BenchVueAutomationPropertyOperations.Get;
            getAppScreenImageProp.DefaultTitle = startTitle;

            this.AddProperty(getAppScreenImageProp, setOperation: null,
                getOperation: HandleRequestGetAppScreenImage,
                cancelOperation: HandleCancelRequestGetAppScreenImage);

            if (featureGroup != null) featureGroup.AddProperty(getAppScreenImageProp);

            return getAppScreenImageProp;
        }


        /// <summary>
        /// A design-time get returns a success CallResult with the property but no trace. A
        /// run-time call requires the server to implement IGetAppTraceTFFeature.
        /// </summary>
        private ArgMap HandleRequestGetAppTrace(BenchVueAutomationArgs parms)
        {
            IDataArrayBenchVueAutomationProperty property= parms.Property as IDataArrayBenchVueAutomationProperty;
            CallResult result = new CallResult(property, code: 0, message: "", exp: null);
            try
            {
                if (!parms.DesignTime)
                {
                    result = ((IGetAppTraceTFFeature)this).GetAppTrace(property);
                }
            }
            catch (Exception exc)
            {
                result = new CallResult(exc);
            }
            return result.ToArgMap();
        }

        /// <summary>
        /// Cancels only at run time; at design time a default CallResult is returned.
        /// </summary>
        private ArgMap HandleCancelRequestGetAppTrace(BenchVueAutomationArgs parms)
        {
            CallResult result = new CallResult();
            try
            {
                if (!parms.DesignTime)
                {
                    result = ((IGetAppTraceTFFeature)this).CancelGetAppTrace();
                }
            }
            catch (Exception exc)
            {
                result = new CallResult(exc);
            }
            return result.ToArgMap();
        }


        /// <summary>
        /// Decodes the property from the payload and casts it directly to
        /// IDataArrayBenchVueAutomationProperty. A payload describing another property type fails
        /// with InvalidCastException, which is reported as a CallResult.
        /// </summary>
        private ArgMap HandleRequestCloseGetAppTraceSession(ServiceParameters parms)
        {
            CallResult result = new CallResult();
            try
            {
                var property = (IDataArrayBenchVueAutomationProperty)BenchVueAutomationProperty.FromArgMap(parms.Payload.GetArgMap("Property"));
                DataManagerShared.DatasetHandle datasetHandle = property.DataArrayDatasetHandle;

                result = ((IGetAppTraceTFFeature)this).CloseAppTraceSession(property);
            }
            catch (Exception exc)
            {
                result = new CallResult(exc);
            }
            return result.ToArgMap();
        }


        /// <summary>
        /// Same as HandleRequestGetAppTrace, but through IGetAppScreenImageTFFeature.
        /// </summary>
        private ArgMap HandleRequestGetAppScreenImage(BenchVueAutomationArgs parms)
        {
            IImageBenchVueAutomationProperty property = parms.Property as IImageBenchVueAutomationProperty;
            CallResult result = new CallResult(property, code: 0, message: "", exp: null);
            try
            {
                if (!parms.DesignTime)
                {
                    result = ((IGetAppScreenImageTFFeature)this).GetAppScreenImage(property);
                }
            }
            catch (Exception exc)
            {
                result = new CallResult(exc);
            }
            return result.ToArgMap();
        }

        private ArgMap HandleCancelRequestGetAppScreenImage(BenchVueAutomationArgs parms)
        {
            CallResult result = new CallResult();
            try
            {
                if (!parms.DesignTime)
                {
                    result = ((IGetAppScreenImageTFFeature)this).CancelGetAppScreenImage();
                }
            }
            catch (Exception exc)
            {
                result = new CallResult(exc);
            }
            return result.ToArgMap();
        }

        #endregion

        #region AppEvents
        /// <summary>
        /// Registers a property that cannot be read, written or swept in the usual way. Its get
        /// delegate is the event wait and its cancel delegate releases that wait, so the ordinary
        /// get path and its cancellation drive app events.
        /// </summary>
        protected AppEventBenchVueAutomationProperty AddAppEvent(string id, Dictionary<enumLanguages, string> eventTitle, Dictionary<enumLanguages, string> description, BenchVueAutomationPropertyGroup featureGroup = null)
        {
            AppEventBenchVueAutomationProperty eventProp = new AppEventBenchVueAutomationProperty();
            eventProp.PropertyID = id;
            eventProp.DefaultTitle = eventTitle;
            eventProp.SupportsSet = eventProp.SupportsSweep = eventProp.SupportsGet = false;
            eventProp.DefaultView = BenchVueAutomationPropertyOperations.AppEvent;
            eventProp.Description = description;
            this.AddProperty(eventProp, setOperation: null, getOperation: this.HandleRequestWaitEventRaised, cancelOperation: this.HandleRequestCancelWaitEventRaised);
            if (featureGroup != null) featureGroup.AddProperty(eventProp);

            return eventProp;
        }
        /// <summary>
        /// Listener handed to AppEventsClient. When the topic matches a pending entry, it releases
        /// the waiter, disposes the handle and removes the entry, all under the dictionary lock. A
        /// topic with no entry, such as one arriving after a timeout cleanup, is ignored.
        /// </summary>
        private void ListenAppEventsHandler(string topic, ArgMap payload)
        {
            string propertyName = topic;
            lock (this._AppEvents)
            {
                if (this._AppEvents.ContainsKey(propertyName))
                {
                    // The handle is set before it is disposed, so the waiting thread is released
                    // rather than left blocked on a closed handle.
                    this._AppEvents[propertyName].Set();
                    this._AppEvents[propertyName].Dispose();
                    this._AppEvents.Remove(propertyName);
                }
            }
        }
        /// <summary>
        /// Cancel delegate for app events, reached from _InternalOperationServer_CancelRequested.
        /// It acts only at run time and requires IAppEventTFFeature.
        /// </summary>
        private ArgMap HandleRequestCancelWaitEventRaised(BenchVueAutomationArgs parms)
        {
            AppEventBenchVueAutomationProperty property = parms.Property as AppEventBenchVueAutomationProperty;
            CallResult result = new CallResult(property, code: 0, message: "", exp: null);
            try
            {
                if (!parms.DesignTime)
                {
                    result = ((IAppEventTFFeature)this).CancelWait(property);
                }
            }
            catch (Exception exc)
            {
                result = new CallResult(exc);
            }
            return result.ToArgMap();
        }
        /// <summary>
        /// Lists this server's app events under "GetAppEventList". The CallResult object itself,
        /// not its ArgMap, is stored under "CallResult".
        /// </summary>
        private ArgMap HandleRequestGetAppEventList(ServiceParameters parms)
        {
            ArgMap argMap = new ArgMap();
            CallResult result = new CallResult();
            try
            {
                AppEventBenchVueAutomationProperty[] appEvents = this.GetAppEventList();
                ArgList list = new ArgList();
                foreach (AppEventBenchVueAutomationProperty app in appEvents)
                {
                    list.Add(app.ToArgMap());
                }
                argMap["GetAppEventList"] = list;
            }
            catch (Exception exc)
            {
                result = new CallResult(exc);
            }
            argMap["CallResult"] = result;
            return argMap;
        }
        /// <summary>
        /// Called from HandleRequestGetAppEventList to get the list of App Event properties.
        /// </summary>
        /// <returns>An array of the AppEvent properties. </returns>
        public AppEventBenchVueAutomationProperty[] GetAppEventList()
        {
            // Only this server's own list is searched, so slaves' app events are not included.
            // Items are picked by PropertyType and converted with as, under the lock so the list
            // cannot change during the copy.
            AppEventBenchVueAutomationProperty[] myproperties = new AppEventBenchVueAutomationProperty[0];
            lock (_AutomationServerLock)
            {
                var lst = this._AllProperties.Where(item => item.PropertyType == BenchVueAutomationPropertyTypes.AppEvent).ToList();
                myproperties = new AppEventBenchVueAutomationProperty[lst.Count];
                int index = 0;
                foreach (var item in lst)
                {
                    myproperties[index++] = item as AppEventBenchVueAutomationProperty;
                }
            }
            return myproperties;

        }
        /// <summary>
        /// Get delegate for app events. It blocks the calling request until the event arrives, the
        /// wait times out or it is cancelled; at design time it returns at once.
        /// </summary>
        private ArgMap HandleRequestWaitEventRaised(BenchVueAutomationArgs parms)
        {

            AppEventBenchVueAutomationProperty propertyToWaitOn = parms.Property as AppEventBenchVueAutomationProperty;
            CallResult result = new CallResult(propertyToWaitOn, code: 0, message: "", exp: null);

            try
            {
                if (!parms.DesignTime)
                {
                    result = ((IAppEventTFFeature)this).Wait(propertyToWaitOn);
                }
            }
            catch (Exception exc)
            {
                result = new CallResult(exc);
            }
            return result.ToArgMap();

        }

        /// <summary>
        /// Blocks the sequencer until the app event UniqueId is not received from the specified application. The event properties come
        /// either from the CCLPropertiesAutomationServer for a CCL/Sweep or from the AppPropertiesAutomationServer for code behind applications.
        /// </summary>
        /// <param name="prop">see CallResult</param>
        /// <returns>see CallResult</returns>
        public CallResult Wait(AppEventBenchVueAutomationProperty prop)
        {
            // The sequence is: look up the event's unique ID, install a new unsignalled handle
            // under it, subscribe, wait, unsubscribe, then remove any leftover entry. The entry is
            // installed before subscribing, so an event arriving right after subscription finds a
            // handle to signal.
            using (new ChangeCultureToInvariantHelper())
            {
                using (var proxy = new AppEventsClient(prop.BenchApplication.AppPluginID))
                {
                    var topic = proxy.GetEventUniqueID(prop.PropertyID);
                    ManualResetEvent waiter;
                    lock (this._AppEvents)
                    {
                        // Any pending wait on the same event is released first, so each topic has
                        // at most one waiter. The earlier waiter returns as if its event had
                        // arrived.
                        if (this._AppEvents.ContainsKey(topic))
                        {
                            this._AppEvents[topic].Set();
                            this._AppEvents[topic].Dispose();
                            this._AppEvents.Remove(topic);
                        }

                        // The handle is created signalled and reset at once, so its net state is
                        // unsignalled.
                        this._AppEvents[topic] = new ManualResetEvent(true);
                        this._AppEvents[topic].Reset();
                        waiter = this._AppEvents[topic];
                    }

                    proxy.SubscribeEventListener(prop.PropertyID, this.ListenAppEventsHandler);

                    try
                    {
                        // WaitTime is in milliseconds, and values of 0 or less wait without limit.
                        // The WaitOne result is ignored, so a timeout and a received event both
                        // end in a default CallResult.
                        if (prop.WaitTime > 0)
                        {
                            waiter.WaitOne(TimeSpan.FromMilliseconds(prop.WaitTime));
                        }
                        else
                        {
                            waiter.WaitOne();
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // The entry is always signalled before it is disposed, so the wait is over.
                    }

                    proxy.UnsubscribeEventListener(prop.PropertyID, this.ListenAppEventsHandler);

                    // After a timeout the entry is still present and is removed here. After a
                    // signal, the listener or a cancel has already removed it.
                    lock (this._AppEvents)
                    {
                        if (this._AppEvents.ContainsKey(topic))
                        {
                            this._AppEvents[topic].Dispose();
                            this._AppEvents.Remove(topic);
                        }
                    }
                }
            }
            return new CallResult();
        }

        /// <summary>
        /// Payload: a "Properties" list of serialized properties, an optional "WaitAll" (false
        /// means wait for any) and "WaitTime" in ms (default -1, no limit). The CallResult from
        /// WaitAll or WaitAny is discarded. An entry that does not decode to an
        /// AppEventBenchVueAutomationProperty becomes null, fails when accessed, and is reported as
        /// an exception.
        /// </summary>
        private ArgMap HandleRequestWaitAllOrAnyAppEventRaised(ServiceParameters parms)
        {
            CallResult result = new CallResult();
            try
            {
                bool waitAll;
                double waitTime;
                ArgMap argMap = parms.Payload;
                ArgList properties = (ArgList)argMap["Properties"];
                waitAll = argMap.GetBool("WaitAll", false); // if key is not specified, default value will be used...
                waitTime = argMap.GetFloat64("WaitTime", -1);
                List<AppEventBenchVueAutomationProperty> propertiesToWaitOn = new List<AppEventBenchVueAutomationProperty>();
                for (int i = 0; i < properties.Count(); i++)
                {
                    var temp = BenchVueAutomationProperty.FromArgMap((ArgMap)properties.Get(i));
                    propertiesToWaitOn.Add(temp as AppEventBenchVueAutomationProperty);
                }
                IAppEventTFFeature fts = ((IAppEventTFFeature)this);
                if (waitAll)
                {
                    fts.WaitAll(propertiesToWaitOn.ToArray(), waitTime);
                }
                else
                {
                    fts.WaitAny(propertiesToWaitOn.ToArray(), waitTime);
                }
            }
            catch (Exception exc)
            {

                result = new CallResult(exc);
            }
            return result.ToArgMap();
        }

        /// <summary>
        /// Blocks the sequencer until all app event properties UniqueId are received from the specified application. The event properties come
        /// either from the CCLPropertiesAutomationServer for a CCL/Sweep or from the AppPropertiesAutomationServer for code behind applications.
        /// </summary>
        /// <param name="properties">see CallResult</param>
        /// <param name="waitTime">see CallResult</param>
        /// <returns>see CallResult</returns>
        public CallResult WaitAll(AppEventBenchVueAutomationProperty[] properties, double waitTime)
        {
            // Phase one creates an unsignalled handle for each property, keyed by its unique ID,
            // and subscribes the listener. Phase two blocks on all handles together. Phase three
            // unsubscribes and drops leftover entries. Each phase opens its own short-lived
            // AppEventsClient per property.
            using (new ChangeCultureToInvariantHelper())
            {
                List<ManualResetEvent> completionEvents = new List<ManualResetEvent>();

                foreach (AppEventBenchVueAutomationProperty prop in properties)
                {
                    using (var proxy = new AppEventsClient(prop.BenchApplication.AppPluginID))
                    {
                        var topic = proxy.GetEventUniqueID(prop.PropertyID);
                        lock (this._AppEvents)
                        {
                            // As in Wait, an existing waiter for the topic is released and
                            // replaced.
                            if (this._AppEvents.ContainsKey(topic))
                            {
                                this._AppEvents[topic].Set();
                                this._AppEvents[topic].Dispose();
                                this._AppEvents.Remove(topic);
                            }
                            ManualResetEvent mre = new ManualResetEvent(true);
                            this._AppEvents[topic] = mre;
                            mre.Reset();
                            completionEvents.Add(mre);
                        }


                        proxy.SubscribeEventListener(prop.PropertyID, this.ListenAppEventsHandler);
                    }
                }

                // WaitHandle.WaitAll accepts at most 64 handles, and its timed-out result is
                // ignored here. For example, a waitTime of 5000 returns after 5 s with a default
                // CallResult even if some events have not arrived.
                if (waitTime > 0)
                {
                    var waitHandles = completionEvents.ToArray();
                    WaitHandle.WaitAll(waitHandles, TimeSpan.FromMilliseconds(waitTime));
                }
                else
                {
                    var waitHandles = completionEvents.ToArray();
                    WaitHandle.WaitAll(waitHandles);
                }

                // Entries that are still present, meaning their events did not arrive, are
                // disposed and removed without being signalled.
                foreach (AppEventBenchVueAutomationProperty prop in properties)
                {
                    using (var proxy = new AppEventsClient(prop.BenchApplication.AppPluginID))
                    {
                        var topic = proxy.GetEventUniqueID(prop.PropertyID);
                        proxy.UnsubscribeEventListener(prop.PropertyID, this.ListenAppEventsHandler);

                        lock (this._AppEvents)
                        {
                            if (this._AppEvents.ContainsKey(topic))
                            {
                                this._AppEvents[topic].Dispose();
                                this._AppEvents.Remove(topic);
                            }
                        }
                    }
                }
                completionEvents.Clear();
                return new CallResult();
            }
        }

        /// <summary>
        /// Blocks the sequencer until one of the app event UniqueId is received from the specified application. The event properties come
        /// either from the CCLPropertiesAutomationServer for a CCL/Sweep or from the AppPropertiesAutomationServer for code behind applications.
        /// </summary>
        /// <param name="properties">see CallResult</param>
        /// <param name="waitTime">see CallResult</param>
        /// <returns>see CallResult</returns>
        public CallResult WaitAny(AppEventBenchVueAutomationProperty[] properties, double waitTime)
        {
            // Same three phases as WaitAll, but the wait ends when the first handle is signalled
            // or the timeout passes.
            using (new ChangeCultureToInvariantHelper())
            {
                List<ManualResetEvent> completionEvents = new List<ManualResetEvent>();
                foreach (AppEventBenchVueAutomationProperty prop in properties)
                {
                    using (var proxy = new AppEventsClient(prop.BenchApplication.AppPluginID))
                    {
                        var topic = proxy.GetEventUniqueID(prop.PropertyID);
                        lock (this._AppEvents)
                        {
                            if (this._AppEvents.ContainsKey(topic))
                            {
                                this._AppEvents[topic].Set();
                                this._AppEvents[topic].Dispose();
                                this._AppEvents.Remove(topic);
                            }
                            ManualResetEvent mre = new ManualResetEvent(true);
                            this._AppEvents[topic] = mre;
                            mre.Reset();
                            completionEvents.Add(mre);
                        }

                        proxy.SubscribeEventListener(prop.PropertyID, this.ListenAppEventsHandler);
                    }
                }

                try
                {
                    if (waitTime > 0)
                    {
                        var waitHandles = completionEvents.ToArray();
                        // WaitAny returns the index of the signalled handle or WaitTimeout, and
                        // that value is not used.
                        WaitHandle.WaitAny(waitHandles, TimeSpan.FromMilliseconds(waitTime));
                    }
                    else
                    {
                        var waitHandles = completionEvents.ToArray();
                        WaitHandle.WaitAny(waitHandles);
                    }
                }
                catch (ObjectDisposedException)
                {
                    // A disposed entry was signalled first, so one event has already arrived.
                }
                // Unlike WaitAll, each leftover entry is signalled before it is disposed and
                // removed.
                foreach (AppEventBenchVueAutomationProperty prop in properties)
                {
                    using (var proxy = new AppEventsClient(prop.BenchApplication.AppPluginID))
                    {
                        var topic = proxy.GetEventUniqueID(prop.PropertyID);
                        proxy.UnsubscribeEventListener(prop.PropertyID, this.ListenAppEventsHandler);

                        lock (this._AppEvents)
                        {
                            if (this._AppEvents.ContainsKey(topic))
                            {
                                this._AppEvents[topic].Set();
                                this._AppEvents[topic].Dispose();
                                this._AppEvents.Remove(topic);
                            }
                        }
                    }
                }
                completionEvents.Clear();
                return new CallResult();
            }

        }
        /// <summary>
        /// Chooses by count: none returns success at once, one goes to CancelWait, and more go to
        /// CancelAll. Both cancel paths release the matching waiters.
        /// </summary>
        private ArgMap HandleRequestCancelWaitAppEventRaise(ServiceParameters parms)
        {
            CallResult result = new CallResult();
            try
            {
                ArgList properties = (ArgList)parms.Payload["Properties"];
                List<AppEventBenchVueAutomationProperty> propertyArray = new List<AppEventBenchVueAutomationProperty>();
                for (int i = 0; i < properties.Count(); i++)
                {
                    var temp = BenchVueAutomationProperty.FromArgMap((ArgMap)properties.Get(i));
                    propertyArray.Add(temp as AppEventBenchVueAutomationProperty);
                }
                if (propertyArray.Count == 0)
                {
                    return result.ToArgMap();
                }
                IAppEventTFFeature appEvenFt = ((IAppEventTFFeature)this);
                if (propertyArray.Count > 1)
                {
                    appEvenFt.CancelAll(propertyArray.ToArray());
                }
                else
                {
                    appEvenFt.CancelWait(propertyArray[0]);
                }
            }
            catch (Exception exc)
            {

                result = new CallResult(exc);
            }
            return result.ToArgMap();
        }
        /// <summary>
        /// Releases a pending wait for this event by signalling, disposing and removing its entry,
        /// then unsubscribes the listener. Any exception, including one from the unique ID lookup,
        /// is swallowed, and a default CallResult is returned regardless.
        /// </summary>
        public CallResult CancelWait(AppEventBenchVueAutomationProperty prop)
        {
            using (var proxy = new AppEventsClient(prop.BenchApplication.AppPluginID))
            {
                try
                {
                    var topic = proxy.GetEventUniqueID(prop.PropertyID);
                    lock (this._AppEvents)
                    {
                        if (this._AppEvents.ContainsKey(topic))
                        {
                            this._AppEvents[topic].Set();
                            this._AppEvents[topic].Dispose();
                            this._AppEvents.Remove(topic);
                        }
                    }
                    proxy.UnsubscribeEventListener(prop.PropertyID, this.ListenAppEventsHandler);
                }
                catch
                {

                }
            }
            return new CallResult();
        }

        /// <summary>
        /// Does what CancelWait does for each property, under invariant culture. A failure on one
        /// property is swallowed and the loop moves on to the next.
        /// </summary>
        public CallResult CancelAll(AppEventBenchVueAutomationProperty[] properties)
        {
            using (new ChangeCultureToInvariantHelper())
            {
                foreach (AppEventBenchVueAutomationProperty prop in properties)
                {
                    using (var proxy = new AppEventsClient(prop.BenchApplication.AppPluginID))
                    {
                        try
                        {
                            var topic = proxy.GetEventUniqueID(prop.PropertyID);
                            lock (this._AppEvents)
                            {
                                if (this._AppEvents.ContainsKey(topic))
                                {
                                    this._AppEvents[topic].Set();
                                    this._AppEvents[topic].Dispose();
                                    this._AppEvents.Remove(topic);
                                }
                            }
                            proxy.UnsubscribeEventListener(prop.PropertyID, this.ListenAppEventsHandler);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            return new CallResult();
        }

        #endregion

        /// <summary>
        /// Reads "featureName" and returns the answer under "IsFeatureSupported", with ReturnCode 0
        /// either way.
        /// </summary>
        private ArgMap HandleRequestIsFeatureSupported(ServiceParameters parms)
        {
            string featureName = parms.Payload.GetString("featureName");
            var result = this.MakeReturnArgmap(0);
            result["IsFeatureSupported"] = this.IsFeatureSupported(featureName);
            return result;
        }

        /// <summary>
        /// Three checks run in order. First, whether this server's runtime type implements the
        /// interface that TestFlowFeatureHelper.GetFeatureType resolves from the name. Second,
        /// whether the name is "AppSCPITFFeature" and the metadata reports SCPI support. Third,
        /// whether any slave, recursively, supports it. A feature missing here is still reported as
        /// supported when some slave supports it.
        /// </summary>
        public bool IsFeatureSupported(string featureInterface)
        {
            BenchVueLogger.Instance.Log("[AppAutomationServer::HandleRequestIsFeatureSupported]:IsFeatureSupported called.");
            Type typeToCheck = TestFlowFeatureHelper.GetFeatureType(featureInterface);

            if (this.GetType().GetInterfaces().Contains(typeToCheck)) //This Automation Server Supports the given feature type..
            {
                BenchVueLogger.Instance.Log("[AppAutomationServer::HandleRequestIsFeatureSupported]:IsFeatureSupported return SUPPORTED.");
                return true;
            }

            // special case for SCPI
            if (featureInterface == "AppSCPITFFeature" && this.ApplicationMetaData.SupportsSCPI)
            {
                BenchVueLogger.Instance.Log("[AppAutomationServer::HandleRequestIsFeatureSupported]:IsFeatureSupported return SUPPORTED.");
                return true;
            }

            if (this._slaveServers != null)
            {
                bool result = false;
                foreach (string key in this._slaveServers.Keys)
                {
                    BenchVueLogger.Instance.Log("[AppAutomationServer::HandleRequestIsFeatureSupported:Slave Automation Server]:IsFeatureSupported Checking got Slave: " + key);
                    result = this._slaveServers[key].IsFeatureSupported(featureInterface);
                    if (result)
                    {
                        return result;
                    }
                }

            }
            BenchVueLogger.Instance.Log("[AppAutomationServer::HandleRequestIsFeatureSupported]:IsFeatureSupported return NOT SUPPORTED.");
            return false;
        }

        /// <summary>
        /// Reads the payload keys "IsQuery", "SCPIString", "ClearErrors" and "ReturnType", the last
        /// as an int cast to SCPISequenceStepReturnType. The map from SendSCPI is added to a
        /// success map. Any exception, COM or otherwise, becomes ReturnCode 100 with its message.
        /// </summary>
        public ArgMap HandleAutomationSCPI(ServiceParameters parms)
        {
            try
            {
                bool isQuery = parms.Payload.GetBool("IsQuery");
                string scpicmd = parms.Payload.GetString("SCPIString");
                bool clearErrors = parms.Payload.GetBool("ClearErrors");
                SCPISequenceStepReturnType returnType =
                    (SCPISequenceStepReturnType)parms.Payload.GetInt("ReturnType");
                ArgMap scpiResultsMap = this.SendSCPI(scpicmd, isQuery, clearErrors, returnType);
                var result = this.MakeReturnArgmap(0);
                result.Add(scpiResultsMap);
                return result;
            }
            catch (COMException exc)
            {
                return this.MakeReturnArgmap(automationReturnCode: 100, automationMessage: exc.Message);
            }
            catch (Exception exc)
            {
                return this.MakeReturnArgmap(automationReturnCode: 100, automationMessage: exc.Message);
            }
        }

        /// <summary>
        /// Implemented by the derived app; HandleAutomationSCPI adds the map it returns to the
        /// success reply.
        /// </summary>
        public abstract ArgMap SendSCPI(string cmd, bool isQuery, bool clearErrors, SCPISequenceStepReturnType returnType);

        /// <summary>
        /// Supplied by the derived class. AddProperty stamps it on each property, and AppPluginId
        /// and IsFeatureSupported read it.
        /// </summary>
        public abstract IBenchVueAutomationApplication ApplicationMetaData { get; }
        
    }
}
