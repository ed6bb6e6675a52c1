using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.Resources.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI.Controls;
using System.Windows;
using System.Linq;
using System.Windows.Input;
using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;
using Keysight.BenchVue.Common.ISServiceProxies.Interfaces;

namespace Keysight.BenchVue.Common.UI.ViewModels
{
    /// <summary>
    /// Represents a view that allows the user to filter the instruments
    /// available and connect to an instrument.
    /// </summary>
    public class InstrumentsConnectionControlViewModel : ViewModelBase, IHandleConnectCommand
    {
        /// <summary>
        /// The operation types that the filtering supports.
        /// </summary>
        public enum FilterType
        {
            ClassFilter,
            ApplicationFilter,
            ModelNumberFilter
        }

        List<string> _RelatedApplication;

        public List<string> ModelNumberFilter;

        /// <summary>
        /// Fixed at construction. FilterList reads only the filter list that matches this value, so
        /// entries added through the other Add*Filter methods are stored but have no effect.
        /// </summary>
        private FilterType _filterType;

        /// <summary>
        ///  Gets or sets proxy for service calls to the instrument service.
        /// </summary>
        private InstrumentServiceProxy InstrumentServiceProxy;

        #region Public Properties

        /// <summary>
        /// Event that a subscriber(usually the Window that hosts the overall connection control)
        /// can use to monitor connect button clicks
        /// </summary>
        public event EventHandler ConnectClicked;

        /// <summary>
        ///  Event that is raised when the ConnectionControl refreshes it's list
        /// </summary>
        public event EventHandler<TileListUpdatedEventArgs> InstrumentListUpdated;

        /// <summary>
        /// Gets or sets the filtered list of visible instruments.
        /// </summary>
        private ObservableCollection<ConnectionViewModel> _FilteredInstruments;

        public ObservableCollection<ConnectionViewModel> FilteredInstruments
        {
            get { return _FilteredInstruments; }
            set
            {
                _FilteredInstruments = value;
                RaiseChanged(() => FilteredInstruments);
            }
        }
    
        /// <summary>
        /// Gets or sets the list of instruments available.
        /// </summary>
        private List<ConnectionViewModel> _Instruments;

        public List<ConnectionViewModel> Instruments
        {
            get { return _Instruments; }
            set
            {
                _Instruments = value;
                RaiseChanged(() => Instruments);
            }
        }

        /// <summary>
        ///  Gets or sets the other currently selected instrument.
        /// </summary>
        private ConnectionViewModel _SelectedInstrument;

        public ConnectionViewModel SelectedInstrument
        {
            get { return _SelectedInstrument; }
            set
            {
                _SelectedInstrument = value;
                RaiseChanged(() => SelectedInstrument);
            }
        }

        private bool _DemoMode;

        public bool DemoMode
        {
            // The value is copied to the ribbon menu before the notification, so
            // InstrumentRibbonMenuViewModel must already be assigned.
            get { return _DemoMode; } set { _DemoMode = value; InstrumentRibbonMenuViewModel.DemoMode = value; RaiseChanged(() => DemoMode); }
        }

        public InstrumentRibbonMenuViewModel InstrumentRibbonMenuViewModel { get; set; }
       
        #region command
        /// <summary>
        /// Gets or sets whether the hint shown when no instruments are listed is visible.
        /// </summary>
        private bool _NoInstrumentsHintVisible;

        public bool NoInstrumentsHintVisible
        {
            get { return _NoInstrumentsHintVisible; }
            set
            {
                _NoInstrumentsHintVisible = value;
                RaiseChanged(() => NoInstrumentsHintVisible);
            }
        }

        /// <summary>
        /// Requests a refresh of the list of instruments for this control
        /// </summary>
        private ICommand _RequestRefresh;

        public ICommand RequestRefresh
        {
            get
            {
                if (_RequestRefresh == null)
                {
                    _RequestRefresh = new RelayCommand(param => HandleRequestRefreshCommand());
                }
                return _RequestRefresh;
            }
        }

        #region show all button
        private ICommand _ShowOnlyFavortiesToggleCommand;

        public ICommand ShowOnlyFavortiesToggleCommand
        {
            get
            {
                if (_ShowOnlyFavortiesToggleCommand == null)
                {
                    _ShowOnlyFavortiesToggleCommand = new RelayCommand(param => HandleShowOnlyFavortiesToggleCommand());
                }
                return _ShowOnlyFavortiesToggleCommand;
            }
        }
        #endregion show all button

        #endregion command

        #region Favorite Checkbox Button

        private bool _IsShowOnlyFavoritesOn;

        public void HandleShowOnlyFavortiesToggleCommand()
        {
            // Goes through the property setter, so the tooltip and the service are updated as
            // well.
            IsShowOnlyFavoritesOn = !IsShowOnlyFavoritesOn;// toggle
        }

        public bool IsShowOnlyFavoritesOn
        {
            get
            {
                return _IsShowOnlyFavoritesOn;
            }
            set
            {
                _IsShowOnlyFavoritesOn = value;
                if (!_IsShowOnlyFavoritesOn)
                {
                    ToggleShowOnlyFavortiesToolTip = CommonStrings.PCShellInstrumentRibbonToggleShowOnlyFavortiesToolTip;
                }
                else
                {
                    ToggleShowOnlyFavortiesToolTip = CommonStrings.PCShellInstrumentRibbonToggleShowAllToolTip;
                }

                // A new proxy is opened and disposed for this one call; the long-lived
                // InstrumentServiceProxy field is kept for its events. If the call throws, the
                // field and tooltip already hold the new value, but no notification for
                // IsShowOnlyFavoritesOn is raised and the error is only logged.
                try
                {
                    using (InstrumentServiceProxy serviceProxy = new InstrumentServiceProxy())
                    {
                        //signal server
                        serviceProxy.SetShowOnlyFavorites(_IsShowOnlyFavoritesOn);
                    }

                    RaiseChanged(() => IsShowOnlyFavoritesOn);
                }
                catch (Exception ex)
                {
                    BenchVueLogger.Instance.LogError("[InsrumentRibbonMenuViewMOdel.IsShowOnlyFavoritesOn] Exception signaling InstrumentServiceProxy.\n" + ex.ToString());
                }

            }
        }

        public string ToggleShowOnlyFavortiesToolTip
        {
            get
            {
                return _ToggleShowOnlyFavortiesToolTip;
            }
            set
            {
                _ToggleShowOnlyFavortiesToolTip = value;
                RaiseChanged(() => ToggleShowOnlyFavortiesToolTip);
            }
        }

        public string MsgToggleFavoritesOnly => CommonStrings.MsgToggleFavoritesOnly;

        /// <summary>
        /// set the tooltips using resources
        /// </summary>
        private string _ToggleShowOnlyFavortiesToolTip;

        #endregion Pin Button

        /// <summary>
        /// Gets the instruction that tells the user to make a selection from the tree.
        /// </summary>
        public string ConnectHintText
        {
            // Read on every access rather than cached, so the all-properties notification from
            // UpdateLanguage makes the view pick up the new language.
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonConnectionSelectHint"); }
        }

        /// <summary>
        /// Gets the message that is show to the user when no instruments are discovered.
        /// </summary>
        public string NoInstrumentsHint
        {
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonConnectionNoInstruments"); }
        }
        public string RefreshInstrumentList
        {
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIRefreshInstrument"); }
        }

        #endregion Public Properties
        public string PCShellManageBenchToolTip
        {
            get
            {
                return CommonStrings.PCShellManageBenchToolTip;
            }
        }

        public string ManageInstrumentPanelToolLabel
        {
            get
            {
                return CommonStrings.ManageInstrumentPanelToolLabel;
            }
        }

        #region Constructors
        /// <summary>
        /// Proxy to communicate with tile service for instrument list
        /// </summary>
        protected TileServiceProxy TileProxy;

        /// <summary>
        /// Set to true only by HandleConnectCommand, and only when ConnectClicked has a subscriber;
        /// nothing in this class resets it.
        /// </summary>
        protected bool ConnectionInProgress { get; set; }

        /// <summary>
        /// The filters to add to the optional list to refine the viewed instruments
        /// </summary>
        private List<string> _ClassFilters;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentsConnectionControlViewModel" /> class.
        /// </summary>
        /// <param name="tileServiceProxy"> proxy to get tileUpdates for instrument list.</param>
        public InstrumentsConnectionControlViewModel(ITileServiceProxy tileServiceProxy, FilterType filterType)
        {
            _ClassFilters = new List<string>();
            _RelatedApplication = new List<string>();
            ModelNumberFilter = new List<string>();
            _filterType = filterType;
            FilteredInstruments = new ObservableCollection<ConnectionViewModel>();
            Instruments = new List<ConnectionViewModel>();

            // Direct cast: an ITileServiceProxy that is not a TileServiceProxy throws
            // InvalidCastException here. Tile updates are not subscribed yet; see
            // ConnectTileServiceProxyUpdateEvent.
            TileProxy= (TileServiceProxy)tileServiceProxy;
            InstrumentServiceProxy = new InstrumentServiceProxy();

            InstrumentServiceProxy.SimulationModeChanged += OnSimulationModeChanged;
            InstrumentServiceProxy.ShowOnlyFavoritesChanged += OnShowOnlyFavoritesChanged;

            // The ribbon menu calls back into IsAllowedToSwitchDemoMode, so overrides in derived
            // classes also apply to its demo switch.
            InstrumentRibbonMenuViewModel = new InstrumentRibbonMenuViewModel(this.IsAllowedToSwitchDemoMode);
            InstrumentRibbonMenuViewModel.SwitchDemoModeUISettings();

            using (LanguageServiceProxy proxy = new LanguageServiceProxy())
            {
                var language = proxy.GetLanguage();
                // Subscribed before ChangeLanguage so a language change raised by that call
                // reaches UpdateLanguage. Instruments is still empty here, so only the
                // all-properties notification has an effect.
                CommonStringProvider.Instance.AppStringProvider.LanguageChangeEvent += AppStringProvider_LanguageChangeEvent;
                CommonStringProvider.Instance.AppStringProvider.ChangeLanguage(language);
            }

            InstrumentRibbonMenuViewModel.RefreshRequested += RefreshRequested;
        }

        /// <summary>
        /// Evaluates if the switch is allowed.
        /// Leaving demo mode is always allowed; entering it is refused while instruments are connected.
        /// </summary>
        public virtual bool IsAllowedToSwitchDemoMode()
        {
            if (DemoMode)
            {
                return true;
            }

            // The error dialog is shown only when the switch is refused, and the caller then
            // receives false.
            var areOtherInstrumentsConnected = AreOtherInstrumentsConnected();
            if (areOtherInstrumentsConnected)
            {
                BenchVueDialogWindow.ShowDialog(
                    "Demo Mode Request Error", 
                    $"Switching to Demo Mode not allowed when another instrument is connected.{Environment.NewLine}Disconnect before switching.",
                    BenchVueDialogButtonOptions.ButtonOK);
            }

            return !areOtherInstrumentsConnected;
        }

        public virtual bool AreOtherInstrumentsConnected()
        {
            // Only instruments that currently pass the filter are checked, so an in-use instrument
            // hidden by the filter does not block demo mode.
            return FilteredInstruments.Where(a => a.Model.IsInstrumentInUse).Any();
        }

        /// <summary>
        /// Empty hook attached to the ribbon menu's RefreshRequested; derived classes override it
        /// to react.
        /// </summary>
        public virtual void RefreshRequested(object sender, EventArgs e)
        {
        }

        public virtual void ConnectTileServiceProxyUpdateEvent()
        {
            // Not called by the constructor: until this runs, tile updates never reach the list.
            // Each call adds another subscription, so calling it twice handles every update twice.
            TileProxy.TileListUpdated += TileProxy_TileListSplitUpdateEvent;
        }
        #endregion Constructors

        #region Other Public Methods

        public void AppStringProvider_LanguageChangeEvent(enumLanguages newLanguage)

        {
            UpdateLanguage();
        }

        /// <summary>
        /// Method to dispose of all managed and unmanaged resources used by this control
        /// </summary>
        public void Destroy()
        {
            TileProxy.TileListUpdated -= TileProxy_TileListSplitUpdateEvent;
            TileProxy.Dispose();

            CommonStringProvider.Instance.AppStringProvider.LanguageChangeEvent -= AppStringProvider_LanguageChangeEvent;
            // Disposes every instrument, including those hidden by the filter, before clearing the
            // list.
            Instruments.ForEach(vm => { vm.Dispose(); });
            Instruments.Clear();
        }

        /// <summary>
        /// Handler for updates from the bench interop tile consumer that monitors for add and update events for
        /// tiles over the distributed message bus
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">
        /// List of tiles updated
        /// </param>
        protected virtual void TileProxy_TileListSplitUpdateEvent(object sender, TileListUpdatedEventArgs e)
        {
            UpdateInstruments(e.Instruments);
            BenchVueLogger.Instance.Log("[InstrumentConnectControlViewModel.TileUpdateEvent] Event trigger with {0} instrument", e.Instruments.Count());
            CheckForSwitchToDemoModeRestriction();
        }

        protected virtual void CheckForSwitchToDemoModeRestriction()
        {
            if (DemoMode)
            {
                var connectedInstrument = FilteredInstruments.Where(a => a.ConnectionState == ConnectionStates.Connected.ToString());
            }
        }

        /// <summary>
        /// Method that updates the local list of instruments beased on the newly recieved list of tiles
        /// </summary>
        /// <param name="newList"></param>
        protected virtual void UpdateInstruments(List<TileModel> newList)
        {
            BenchVueLogger.Instance.Log("[InstumentsConnectionControlViewModel] begin, new list count =" + newList.Count);

            Utility.BeginInvokeSafe(() =>
            {
                // FilterList takes this same lock again further down; a lock can be re-entered by
                // the thread that holds it, so the nested call does not block.
                lock (_ListLock)
                {

                    // remove items
                    for (int i = Instruments.Count - 1; i >= 0; i--)
                    {
                        //pare down the instruments list to remove tiles that don'r exist in the new list
                        if (!newList.Contains(Instruments[i].Model))
                        {
                            // The loop runs from the end so a removal does not shift entries not
                            // yet visited. Contains and IndexOf rely on TileModel equality, while
                            // the merge below matches on TileID.
                            Instruments.Remove(Instruments[i]);
                        }
                        // delete tiles that are housekeeping to be ignored
                        else if (newList[newList.IndexOf(Instruments[i].Model)].IsIgnored)
                        {
                            Instruments.Remove(Instruments[i]);
                        }
                    }
                    // Reset after each incoming model, so it only reflects whether that model was
                    // matched.
                    bool found = false;
                    //go through new list and fill old list with additional items
                    foreach (TileModel model in newList)
                    {
                        foreach (ConnectionViewModel consumer in Instruments)
                        {
                            // update/find with the incoming model that may have been created using a different instrument
                            if (consumer.Model.TileID == model.TileID)
                            {
                                found = true;
                                // update existing 
                                consumer.Model.PartialUpdateFromTile(model);
                                // The existing view model object is kept and only its model is
                                // updated in place; just the first entry with the same TileID is
                                // touched.
                                break;
                            }
                        }
                        // ignore if is not found AND is marked as ignored
                        if (!found && !model.RelatedResources[0].IsIgnored)
                        {
                            // Every incoming model must have at least one related resource:
                            // RelatedResources[0] is read here and in FilterList without a length
                            // check.
                            Instruments.Add(new ConnectionViewModel(model, this));
                        }

                        found = false;
                    }
                    FilterList();
                }
                NoInstrumentsHintVisible = (FilteredInstruments.Count == 0);
                if (InstrumentListUpdated != null)
                {
                    // Raised with null event args, so handlers must not read them.
                    InstrumentListUpdated(this, null);
                }
            });

            BenchVueLogger.Instance.Log("[InstumentsConnectionControlViewModel] end, new list count =" + newList.Count);
        }

        /// <summary>
        /// Adds a dynamic filter that searches for related application name.
        /// </summary>
        /// <param name="relatedApplication">
        /// The related application name used for filtering.
        /// </param>
        public void AddRelatedApplicationFilter(string relatedApplication)
        {
            // Duplicates are not checked. Each call re-runs the filter immediately.
            _RelatedApplication.Add(relatedApplication);
            FilterList();
        }

        /// <summary>
        /// Adds a dynamic filter that searches for the instrument class.
        /// </summary>
        /// <param name="instrumentClass"></param>
        public void AddInstrumentClassFilter(string instrumentClass)
        {
            _ClassFilters.Add(instrumentClass);
            FilterList();
        }

        /// <summary>
        /// Add dynamic filter for instrument model number
        /// </summary>
        /// <param name="modelNumberList"></param>
        public void AddInstrumentModelNumberFilter(List<string> modelNumberList)
        {
            // Appends; model numbers added earlier stay in the filter.
            ModelNumberFilter.AddRange(modelNumberList);
            FilterList();
        }

        /// <summary>
        /// Updates the instruments in the list so that the filtered list can display them.
        /// </summary>
        public void FilterList()
        {
            lock (_ListLock)
            {
                // Clear raises a reset on the bound collection and matches are then added one by
                // one. An empty filter list for the active type leaves no instruments shown.
                FilteredInstruments.Clear();
                switch (this._filterType)
                {
                    case FilterType.ModelNumberFilter:
                        ObservableCollection<ConnectionViewModel> toAdd1 = new ObservableCollection<ConnectionViewModel>(
                                Instruments.Where(l => ModelNumberFilter.Contains(l.Model.RelatedResources[0].Instrument.ModelNumber)));
                        foreach (ConnectionViewModel model in toAdd1)
                        {
                            FilteredInstruments.Add(model);
                        }

                        break;
                    case FilterType.ApplicationFilter:
                        ObservableCollection<ConnectionViewModel> toAdd = new ObservableCollection<ConnectionViewModel>(
                                Instruments.Where(l => _RelatedApplication.Contains(l.Model.RelatedResources[0].RelatedApplication)));
                        foreach (ConnectionViewModel model in toAdd)
                        {
                            FilteredInstruments.Add(model);
                        }

                        break;
                    case FilterType.ClassFilter:
                        //we need to add classes only as dictated by the filter
                        foreach (ConnectionViewModel model in Instruments)
                        {
                            if (_ClassFilters.Contains(model.Model.RelatedResources[0].InstrumentClass))
                            {
                                //First add it, then test to see if the supported instrument is correct.
                                FilteredInstruments.Add(model);

                                //Now, test for supported instruments.
                                AppMetaData matchingAppMetaData = null;
                                // A new application service proxy is created for every instrument
                                // whose class matches, so the number of service calls grows with
                                // the matching instruments.
                                using (IApplicationServiceProxy appServiceProxy = BenchVueServiceProxyClassFactory.CreateInstance<IApplicationServiceProxy>())
                                {
                                    // Oscilloscope is allowed to connect regardless of its supported model list
                                    matchingAppMetaData = appServiceProxy.GetApplicationMetaData(model.Model.RelatedResources[0].RelatedApplication);
                                    // Other applications keep the instrument only if their
                                    // SupportedInstruments contains its model number.
                                    if ((matchingAppMetaData.Id != "Keysight BenchVue Oscilloscope")
                                        && (matchingAppMetaData.SupportedInstruments.Contains(model.Model.RelatedResources[0].Instrument.ModelNumber) == false))
                                    {
                                        FilteredInstruments.Remove(model);
                                    }
                                }
                            }
                        }

                        break;
                    default:
                        // Reached only for a FilterType value outside the three named members,
                        // such as an integer cast to the enum.
                        throw new NotImplementedException();
                }
            }

            NoInstrumentsHintVisible = (FilteredInstruments.Count == 0);
        }

        /// <summary>
        /// Make connections for simulated instruments, given instrument model names
        /// </summary>
        /// <param name="defaults"></param>
        public void AddDefaultSimulatedInstruments(IList<string> defaults)
        {
            // A short-lived proxy is used for this call rather than the long-lived field.
            using (InstrumentServiceProxy serviceProxy = new InstrumentServiceProxy())
            {
                serviceProxy.InsertSimulatedInstrument(defaults);
            }
        }

        #endregion Other Public Methods

        #region Protected Members

        #region event handling

        /// <summary>
        /// Handles the logic when the refresh toolbar button is pressed
        /// </summary>
        public virtual void HandleRequestRefreshCommand()
        {
            InstrumentRibbonMenuViewModel.HandleRequestRefreshCommand();
        }

        protected virtual void SwitchDemoModeUISettings()
        {
            InstrumentRibbonMenuViewModel.SwitchDemoModeUISettings();
        }

        protected virtual void SwitchShowOnlyFavoritesUISettings(bool showOnlyFavorites)
        {
            InstrumentRibbonMenuViewModel.SwitchShowOnlyFavoritesUISettings(showOnlyFavorites);
        }

        #endregion event handling

        /// <summary>
        /// value to lock over operations changing the instrument list
        /// </summary>
        private object _ListLock = new object();
        public virtual void OnSimulationModeChanged(object sender, InstrumentManagerSimulationModeChangedEventArgs e)
        {
            // DemoMode is set first so the ribbon menu already holds the new value when its UI
            // settings are switched.
            DemoMode = e.SimulationMode;
            SwitchDemoModeUISettings();
        }

        //update the 'IsShowOnlyFavoritesOn' bit.
        private void OnShowOnlyFavoritesChanged(object sender, ShowOnlyFavortiesChangedEventArgs e)
        {
            //update BenchPC View Model
            if (this.InstrumentRibbonMenuViewModel != null)
            {
                // Only the ribbon menu is updated; the IsShowOnlyFavoritesOn setter is not called
                // here, so the change is not sent back to the service.
                this.InstrumentRibbonMenuViewModel.SwitchShowOnlyFavoritesUISettings(e.ShowOnlyFavorites);
            }
        }

        /// <summary>
        /// Disposes of all the resources held by this model
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            // The handler is detached before the proxy is disposed. TileProxy is null afterwards.
            TileProxy.TileListUpdated -= TileProxy_TileListSplitUpdateEvent;
            TileProxy.Dispose();
            TileProxy = null;
        }
        #endregion Protected Members

        #region Implementation of IHandleConnectCommand

        /// <summary>
        /// Saves the selected instrument, and raises the event for the control to close.
        /// </summary>
        /// <param name="connectInst">
        /// The selected instrument.
        /// </param>
        public void HandleConnectCommand(ConnectionViewModel connectInst)
        {
            // SelectedInstrument is stored even when nobody listens. ConnectionInProgress and the
            // event follow only when ConnectClicked has a subscriber, and the event carries null
            // args.
            this.SelectedInstrument = connectInst;
            if (this.ConnectClicked != null)
            {
                this.ConnectionInProgress = true;
                this.ConnectClicked(this, null);
            }
        }

        #endregion

        #region Public Members Relating to TextLanguage Changes

        public void UpdateLanguage()
        {
            foreach (var connectionView in this.Instruments)
            {
                connectionView.UpdateLanguage();
            }

            // An empty property name tells WPF that all properties changed, so the strings read
            // from the string provider are fetched again.
            OnPropertyChanged(string.Empty);
        }

        #endregion public members relating to textlanguage changes

    }
}
