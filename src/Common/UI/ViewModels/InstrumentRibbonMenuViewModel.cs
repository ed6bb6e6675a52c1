using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Keysight.BenchVue.Common.Resources.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI.Controls;

namespace Keysight.BenchVue.Common.UI.ViewModels
{
    /// <summary>
    /// ViewModel for BottomRibbonMenu
    /// </summary>
    public class InstrumentRibbonMenuViewModel : ViewModelBase
    {
        #region Property Declarations....

        InstrumentServiceProxy InstrumentServiceProxy;

        ObservableCollection<BottomRibbonMenuItemViewModel> _IOLibOptions;
        bool _IsIOLibsMenuOpen;
        bool _IOLibsButtonEnabled;
        IOLibraryVendor _PrimaryVendor;
        string _Separators;
        string _SelectedWindow;

        ICommand openIOLibsCommand;

        ICommand _RequestRefresh;
        bool _IsRefreshInProgress;
        bool _IsRefreshButtonEnabled;
        bool _IsRefreshButtonVisibile;
        bool _ShowKeysightIOIcon;
        bool _ShowGenericIOIcon;
        bool _IgnoredInstrumentsPopupOpen;

        bool _IsMoreInstrumentsVisible;
        ObservableCollection<object> _InstrumentTiles;
        ObservableCollection<object> _ApplicationTiles;
        int _ViewModeSize = 4;
        DraggableListRemoveBehavior _InstrumentRemoveBehavior = DraggableListRemoveBehavior.AnimateLeft;
        bool _IsExpanded = true;
        bool _IsIconPanelExpanded = true;
        bool _IsIOLibraryKeysight17Installed;

        ICommand _ShowOnlyFavortiesToggleCommand;
        bool _IsShowOnlyFavoritesOn;
        string _ToggleShowOnlyFavortiesToolTip;
        string _PCShellInstrumentRibbonConfigureInstrumentListToolTip;
        
        string _FlipModeContent; 
        string _FlipModeTooltip;
        ICommand _FlipDemoModeCommand;
        Func<bool> CheckForAllowDemoModeFunc; //These are default dialog handlers but client apps can override this.
        SolidColorBrush _EllipseColor;
        bool _IsDemoMode;
        bool _DemoMode;

        #endregion
        #region Event Declarations...
        /// <summary>
        /// An event handler for RefreshRequested
        /// </summary>
        public event EventHandler RefreshRequested;
        #endregion

        #region Constructors....

        /// <summary>
        /// No Argument Constructor handles the call from the design supporters
        /// </summary>
        public InstrumentRibbonMenuViewModel() :this(null)
        { }

        /// <summary>
        /// Constructor for BottomRibbonMenu
        /// </summary>
        /// <param name="UserCheckForCanSwitchDemoModeFunction">Client app can overide the default dialog</param>
        public InstrumentRibbonMenuViewModel(Func<bool> UserCheckForCanSwitchDemoModeFunction)
        {
            IOLibOptions = new ObservableCollection<BottomRibbonMenuItemViewModel>();
            IsRefreshButtonEnabled = !IsRefreshInProgress; // if already in progress don't enable it.
            IOLibsButtonEnabled = false; // disable this until IOLibs are found
            ShowGenericIOIcon = true; // set up the IO icon to generic initially

            //add the favorites 
            IsShowOnlyFavoritesOn = GetShowOnlyFavoritesSettings();

            // The lookup is started before the InstrumentServiceProxy field is created.
            // UpdateIOLibraries opens its own proxies, so it does not depend on that field.
            UpdateIOLibraries();  //Start searching for IO Libs

            InstrumentServiceProxy = new InstrumentServiceProxy();
            // From here on, every simulation mode change reported by the service triggers a list
            // refresh.
            InstrumentServiceProxy.SimulationModeChanged += InstrumentServiceProxy_SimulationModeChanged;

            // A null function, which is what the parameterless constructor passes, selects
            // CheckAllowedToSwitchDemoMode. That check always allows the switch.
            if (UserCheckForCanSwitchDemoModeFunction == null)
            {
                CheckForAllowDemoModeFunc = CheckAllowedToSwitchDemoMode;
            }
            else
            {
                CheckForAllowDemoModeFunc = UserCheckForCanSwitchDemoModeFunction;
            }
        }

        /// <summary>
        /// Handles the SimulationModeChanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InstrumentServiceProxy_SimulationModeChanged(object sender, InstrumentManagerSimulationModeChangedEventArgs e)
        {
            // The refresh runs on a worker so the thread raising SimulationModeChanged is not held
            // by the blocking RequestListRefresh call. RefreshRequested is then raised on that
            // worker thread, so handlers that touch the UI must marshal to it themselves.
            BackgroundWorker RefreshInstrumentsBackgroundWorker = new BackgroundWorker();
            RefreshInstrumentsBackgroundWorker.DoWork += (a, b) =>
            {
                HandleRequestRefreshCommand();
            };
            RefreshInstrumentsBackgroundWorker.RunWorkerAsync();
        }

        #endregion

        #region Properties...

        /// <summary>
        /// Gets or sets the IOLibOptions.
        /// </summary>
        public ObservableCollection<BottomRibbonMenuItemViewModel> IOLibOptions
        {
            get { return _IOLibOptions; }
            set { _IOLibOptions = value; RaiseChanged(() => IOLibOptions); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the IOLibs menu is open.
        /// </summary>
        public bool IsIOLibsMenuOpen
        {
            get { return _IsIOLibsMenuOpen; }
            set { _IsIOLibsMenuOpen = value; RaiseChanged(() => IsIOLibsMenuOpen);}
        }

        /// <summary>
        /// Gets or sets a value indicating whether the open IO Libs menu is enabled
        /// </summary>
        public bool IOLibsButtonEnabled
        {
            get { return _IOLibsButtonEnabled; }
            set { _IOLibsButtonEnabled = value; RaiseChanged(() => IOLibsButtonEnabled);}
        }
        
        /// <summary>
        /// Gets or sets the primary vendor for the IO libs.
        /// </summary>
        public IOLibraryVendor PrimaryVendor
        {
            get { return _PrimaryVendor; }
            set { _PrimaryVendor = value; RaiseChanged(() => PrimaryVendor); }
        }

        /// <summary>
        /// Gets or sets the seperators.
        /// </summary>
        public string Separators
        {
            get { return _Separators; }
            set { _Separators = value; RaiseChanged(() => Separators); }
        }

        /// <summary>
        /// Gets or sets the string for the selected window.
        /// </summary>
        public string SelectedWindow
        {
            get { return _SelectedWindow; }
            set { _SelectedWindow = value; RaiseChanged(() => SelectedWindow); }
        }

        /// <summary>
        /// Gets or sets the OpenIOLibs command.
        /// </summary>
        public ICommand OpenIOLibsCommand
        {
            get
            {
                if (openIOLibsCommand == null)
                {
                    // Created on first access and then reused, so bindings always get the same
                    // command instance.
                    openIOLibsCommand = new RelayCommand(param => this.HandleOpenIOLibs());
                }

                return openIOLibsCommand;
            }
        }

        /// <summary>
        /// Gets or sets the RequestRefresh command.
        /// </summary>
        public ICommand RequestRefresh
        {
            get
            {
                if (_RequestRefresh == null)
                {
                    _RequestRefresh = new RelayCommand(param => this.HandleRequestRefreshCommand());
                }

                return _RequestRefresh;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsRefreshInProgress.
        /// </summary>
        public bool IsRefreshInProgress
        {
            get { return _IsRefreshInProgress; }
            set { _IsRefreshInProgress = value; RaiseChanged(() => IsRefreshInProgress); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the refresh button is enabled
        /// </summary>
        public bool IsRefreshButtonEnabled
        {
            get { return _IsRefreshButtonEnabled; }
            set { _IsRefreshButtonEnabled = value; RaiseChanged(() => IsRefreshButtonEnabled);}
        }

        /// <summary>
        /// Gets or sets a value indicating whether the refreh button is visible
        /// </summary>
        public bool IsRefreshButtonVisibile
        {
            get { return _IsRefreshButtonVisibile; }
            set { _IsRefreshButtonVisibile = value; RaiseChanged(() => IsRefreshButtonVisibile);}
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Keysight io icon is displayed
        /// </summary>
        public bool ShowKeysightIOIcon
        {
            get { return _ShowKeysightIOIcon; }
            set { _ShowKeysightIOIcon = value; RaiseChanged(() => ShowKeysightIOIcon);}
        }

        /// <summary>
        /// Gets or sets a value indicating if the generic IO libs icon should be displayed
        /// </summary>
        public bool ShowGenericIOIcon
        {
            get { return _ShowGenericIOIcon; }
            set { _ShowGenericIOIcon = value; RaiseChanged(() => ShowGenericIOIcon); }
        }

        /// <summary>
        /// Gets or sets a value indicating wheter the popup containing ignored instruments is open
        /// </summary>
        public bool IgnoredInstrumentsPopupOpen
        {
            get { return _IgnoredInstrumentsPopupOpen; }
            set { _IgnoredInstrumentsPopupOpen = value; RaiseChanged(() => IgnoredInstrumentsPopupOpen); }
        }
        
        /// <summary>
        /// Gets a value indicating whether more instruments is visible.
        /// </summary>
        public bool IsMoreInstrumentsVisible
        {
            get { return _IsMoreInstrumentsVisible; }
            set { _IsMoreInstrumentsVisible = value; RaiseChanged(() => IsMoreInstrumentsVisible); }
        }

        /// <summary>
        /// Gets or sets the tiles for the instruments.
        /// </summary>
        public ObservableCollection<object> InstrumentTiles
        {
            get { return _InstrumentTiles; }
            set { _InstrumentTiles = value; RaiseChanged(() => InstrumentTiles); }
        }

        /// <summary>
        /// Gets or sets the tiles for the applications.
        /// </summary>
        public ObservableCollection<object> ApplicationTiles
        {
            get { return _ApplicationTiles; }
            set { _ApplicationTiles = value; RaiseChanged(() => ApplicationTiles); }
        }
        
        /// <summary>
        /// Gets or sets the ViewModeSize.
        /// </summary>
        public int ViewModeSize
        {
            get { return _ViewModeSize; }
            set { _ViewModeSize = value; RaiseChanged(() => ViewModeSize);}
        }

        /// <summary>
        /// Gets or sets the animation behavior when removing instruments.
        /// </summary>
        public DraggableListRemoveBehavior InstrumentRemoveBehavior
        {
            get { return _InstrumentRemoveBehavior; }
            set { _InstrumentRemoveBehavior = value; RaiseChanged(() => InstrumentRemoveBehavior); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the icon panel is expanded
        /// </summary>
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set { _IsExpanded = value; RaiseChanged(() => IsExpanded); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the menu panel is expanded
        /// </summary>
        public bool IsIconPanelExpanded
        {
            get { return _IsIconPanelExpanded; }
            set { _IsIconPanelExpanded = value; RaiseChanged(() => IsIconPanelExpanded); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Keysight IO Libraries v17 is installed
        /// </summary>
        public bool IsIOLibraryKeysight17Installed
        {
            get { return _IsIOLibraryKeysight17Installed; }
            set { _IsIOLibraryKeysight17Installed = value; RaiseChanged(() => IsIOLibraryKeysight17Installed); }
        }

        #region Only Show Favorites property

        /// <summary>
        /// Gets the show only favorites toggle command.
        /// </summary>
        public ICommand ShowOnlyFavortiesToggleCommand
        {
            get
            {
                if (_ShowOnlyFavortiesToggleCommand == null)
                {
                    _ShowOnlyFavortiesToggleCommand = new RelayCommand(param => this.HandleShowOnlyFavortiesToggleCommand());
                }

                return _ShowOnlyFavortiesToggleCommand;
            }
        }

        /// <summary>
        /// Handles the favorites toggle command.
        /// </summary>
        public void HandleShowOnlyFavortiesToggleCommand()
        {
            // The event fires after the toggle, so handlers read the new value of
            // IsShowOnlyFavoritesOn. This path passes a new EventArgs, while
            // HandleRequestRefreshCommand passes null.
            this.IsShowOnlyFavoritesOn = !this.IsShowOnlyFavoritesOn;

            if (this.RefreshRequested != null)
            {
                this.RefreshRequested(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether only favorites show show on the panel.
        /// </summary>
        public bool IsShowOnlyFavoritesOn
        {
            get 
            { 
                return _IsShowOnlyFavoritesOn; 
            }
            set 
            { 
                // The field keeps the new value even if the service call throws. The change is
                // announced to bindings only after the service accepted it.
                _IsShowOnlyFavoritesOn = value;

                // Add the Favorites
                try
                {
                    // Each setter call opens and disposes its own proxy instead of using the
                    // InstrumentServiceProxy field, so it also works while the constructor runs.
                    // The constructor calls it before that field is assigned.
                    using (InstrumentServiceProxy proxy = new InstrumentServiceProxy())
                    {
                        proxy.SetShowOnlyFavorites(_IsShowOnlyFavoritesOn);
                    }

                    RaiseChanged(() => IsShowOnlyFavoritesOn); 
                }
                catch (Exception ex)
                {
                    BenchVueLogger.Instance.LogError("[InsrumentRibbonMenuViewMOdel.IsShowOnlyFavoritesOn] Exception signaling InstrumentServiceProxy.\n" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Get or sets the show only favorites toggle button tool tip.
        /// </summary>
        public String ToggleShowOnlyFavortiesToolTip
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

        /// <summary>
        /// Gets the ToggleFavorites popup string
        /// </summary>
        public String MsgToggleFavoritesOnly
        {
            get
            {
                return CommonStrings.MsgToggleFavoritesOnly;
            }
        }


        /// <summary>
        /// Attempts to get the instrumwent ribbon configuration. If there is an issue talking to the app
        /// then we default to false, means don't display only favorites.
        /// This method is virtual to allwo testing overides.
        /// </summary>
        /// <returns>true to show only favorites, false to show all instruments</returns>
        public virtual bool GetShowOnlyFavoritesSettings()
        {
            try
            {
                // The proxy is built through the class factory as IInstrumentServiceProxy, so
                // derived test classes can also override this method. The return below is reached
                // only when the call throws.
                using (IInstrumentServiceProxy proxy = BenchVueServiceProxyClassFactory.CreateInstance<IInstrumentServiceProxy>())
                {
                    return proxy.IsShowOnlyFavorites();
                }
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.LogError("[InsrumentRibbonMenuViewMOdel.GetShowOnlyFavoritesSettings] Exception signaling InstrumentServiceProxy.\n" + ex.ToString());
            }

            return false;
        }
        #endregion Only Show Favorites property

        #endregion

        #region Methods...

        /// <summary>
        /// A bug exists in Mid-2014.
        /// Adding a new View (in this case a UserControl) at runtime to the Keysight.BenchVue.Multitasking LayoutRoot causes 
        /// all of the Font Properties to reset in this new View. As a temporary fix to this issue, we set the control font through xaml and then
        /// reset the font here.
        /// </summary>
        private void FixStyleBug()
        {
        }

        /// <summary>
        /// Handles the isRefreshInProgress changed to manage locking down user input once a refresh is issued.
        /// </summary>
        /// <param name="sender">Is the sender object.</param>
        /// <param name="e">Is the event arguments.</param>
        private void InstManagerClient_IsRefreshInProgressChanged(object sender, InstrumentManagerIsRefreshInProgressEventArgs e)
        {
            // The refresh button is enabled exactly when no refresh is in progress.
            this.IsRefreshInProgress = e.isInProgress;

            if (e.isInProgress)
            {
                this.IsRefreshButtonEnabled = false;
            }
            else
            {
                this.IsRefreshButtonEnabled = true;
            }
        }

        /// <summary>
        /// Set or get the tooltip for when the user hover over the configure instrument list tooltip
        /// </summary>
        public string PCShellInstrumentRibbonConfigureInstrumentListToolTip
        {
            get
            {
                return _PCShellInstrumentRibbonConfigureInstrumentListToolTip;
            }
            set
            {
                _PCShellInstrumentRibbonConfigureInstrumentListToolTip = value;
                RaiseChanged(() => PCShellInstrumentRibbonConfigureInstrumentListToolTip);
            }
        }
        /// <summary>
        /// Gets resource string PCShellInstrumentRibbonRefreshToolTip
        /// </summary>
        public string PCShellInstrumentRibbonRefreshToolTip
        {
            get { return CommonStrings.PCShellInstrumentRibbonRefreshToolTip; }
        }

        /// <summary>
        /// Gets resource string PCShellManageBenchToolTip
        /// </summary>
        public string PCShellManageBenchToolTip
        {
            get { return CommonStrings.PCShellManageBenchToolTip; }
        }

        /// <summary>
        /// Gets resource string PCShellRefreshBenchString
        /// </summary>
        public string PCShellRefreshBenchString
        {
            get { return CommonStrings.PCShellRefreshBenchString; }
        }
        /// <summary>
        /// Gets resource string PCShellManageBenchMenuLaunchIOLib
        /// </summary>
        public string PCShellManageBenchMenuLaunchIOLib
        {
            get { return CommonStrings.PCShellManageBenchMenuLaunchIOLib; }
        }
        /// <summary>
        /// Handles the BenchSelect event
        /// </summary>
        void HandleBenchSelection()
        {
        }

        /// <summary>
        /// Handles the OpenIOLibs command
        /// </summary>
        public void HandleOpenIOLibs()
        {
            try
            {
                if(IOLibOptions != null)
                {
                    // Several libraries open the menu so the user can pick one. With one or none,
                    // the tool for PrimaryVendor is launched directly.
                    if(IOLibOptions.Count > 1)
                    {
                        IsIOLibsMenuOpen = true;
                    }
                    else
                    {
                        HandleLaunchIOLibs(PrimaryVendor);
                    }
                }
            }
            catch(Exception ex)
            {
                BenchVueLogger.Instance.Log("[InstrumentRibbonViewModel2.HandleOpenIOLibs] Exception trying to open io libs {0}", ex.Message);
            }
        }

        /// <summary>
        /// Handles the RequestRefresh command.
        /// Virtual to allow test overide
        /// </summary>
        public virtual void HandleRequestRefreshCommand()
        {
            if (this.RefreshRequested != null)
            {
                // The EventArgs here are null, so handlers must not dereference e.
                this.RefreshRequested(this, null);
            }

           
            // signal the app to execute refresh.
            try
            {
                // The request is sent even when no one handles RefreshRequested. Failures are only
                // logged, after the event has already fired.
                using (InstrumentServiceProxy proxy = new InstrumentServiceProxy())
                {
                    proxy.RequestListRefresh();
                }
            }
            catch( Exception ex)
            {
                BenchVueLogger.Instance.Log("[InstumentsConnectionControlViewModel] HandleRequestRefreshCommand failes {0}",ex.Message);
            }
        }

        /// <summary>
        /// Gets or sets the flip demo mode menu item caption
        /// </summary>
        public String FlipModeContent
        {
            get
            {
                return this._FlipModeContent;
            }

            set
            {
                this._FlipModeContent = value;
                this.RaiseChanged(() => FlipModeContent);
            }
        }
        /// <summary>
        /// Gets or sets the flip demo mode popup tool tip
        /// </summary>
        public String FlipModeTooltip
        {
            get
            {
                return this._FlipModeTooltip;
            }

            set
            {
                this._FlipModeTooltip = value;
                this.RaiseChanged(() => FlipModeTooltip);
            }
        }
        /// <summary>
        /// FlipDemoModeCommand - When the demo mode is flipped this command is invoked. override as needed.
        /// </summary>
        public ICommand FlipDemoModeCommand
        {
            get
            {
                if (_FlipDemoModeCommand == null)
                {
                    _FlipDemoModeCommand = new RelayCommand(param => this.HandleFlipDemoModeCommand());
                }

                return _FlipDemoModeCommand;
            }
        }

        /// <summary>
        /// Handles the Demo mode popup menu Click event
        /// </summary>
        public virtual void HandleFlipDemoModeCommand()
        {
            //check if we can switch from current mode - can be overiden by derived class
            IsIOLibsMenuOpen = false;
            // The IO libraries menu is closed before the check, so a dialog shown by a client
            // check does not appear over an open menu. If the check returns false, nothing is
            // sent.
            if (CheckForAllowDemoModeFunc())
            {
                try
                {
                    using (InstrumentServiceProxy proxy = new InstrumentServiceProxy())
                    {
                        // Requests the inverse of DemoMode, but DemoMode itself is not changed
                        // here. Callers must update DemoMode and call SwitchDemoModeUISettings
                        // once the service reports the new mode.
                        proxy.SetSimulationMode(!this.DemoMode);
                    }

                }
                catch (Exception ex)
                {
                    BenchVueLogger.Instance.LogError("[InsrumentRibbonMenuViewMOdel.HandleFlipDemoModeCommand] Exception signaling InstrumentServiceProxy.\n" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// default no dialog
        /// </summary>
        /// <returns>always true</returns>
        private bool CheckAllowedToSwitchDemoMode()
        {
            return true;
        }

        /// <summary>
        /// Updates the UI elements depending on value of Demo mode boolean
        /// </summary>
        public void SwitchDemoModeUISettings()
        {
            // The caption and tooltip name the action that leaves the current mode. The dot is
            // yellow while in demo mode and green otherwise.
            if (this.DemoMode)
            {
                FlipModeContent = CommonStrings.PCShellDemoModeDisable;
                EllipseColor = Brushes.Yellow;
                FlipModeTooltip = CommonStrings.PCShellDemoModeDisableToolTip;
            }
            else
            {
                FlipModeContent = CommonStrings.PCShellDemoModeEnable;
                EllipseColor = Brushes.Green;
                FlipModeTooltip = CommonStrings.PCShellDemoModeEnableToolTip;
            }
        }


        /// <summary>
        /// This method switches "only favorites" ui settings
        /// it also updates Configuration file settings used by "Get" method
        /// </summary>
        /// <param name="showOnlyFavorites"></param>
        public void SwitchShowOnlyFavoritesUISettings(bool showOnlyFavorites)
        {
            // Offload the actual switching to task SO the UI remains responsive
            Task.Factory.StartNew(() =>
                {
                    // The field is written directly, so the setter's service call and logging are
                    // skipped. This only syncs the view model with a value the service already
                    // holds.
                    this._IsShowOnlyFavoritesOn = showOnlyFavorites;
                    this.RaiseChanged(() => this.IsShowOnlyFavoritesOn);

                    //switch tool tip

                    if (!showOnlyFavorites)
                    {
                        // The tooltip describes what the next click does. While all instruments
                        // are shown it offers favourites only, and the reverse when favourites
                        // only is on.
                        ToggleShowOnlyFavortiesToolTip = CommonStrings.PCShellInstrumentRibbonToggleShowOnlyFavortiesToolTip;
                    }
                    else
                    {
                        ToggleShowOnlyFavortiesToolTip = CommonStrings.PCShellInstrumentRibbonToggleShowAllToolTip;
                    }

                }
            );
        }


        /// <summary>
        /// Gets or sets the Ellipse Fill color
        /// </summary>
        public SolidColorBrush EllipseColor
        {
            get { return _EllipseColor; }
            set { _EllipseColor = value; RaiseChanged(() => EllipseColor); }
        }

        /// <summary>
        /// Get or sets the whether main window is in Demo mode or not
        /// </summary>
        public bool IsDemoMode
        {
            get { return this._IsDemoMode; }
            set { this._IsDemoMode = value; RaiseChanged(() => IsDemoMode); }
        }


        /// <summary>
        /// Get or sets the whether instrument service is in DEmoMode or not
        /// </summary>
        public bool DemoMode
        {
            get { return this._DemoMode; }
            set { this._DemoMode = value; RaiseChanged(() => DemoMode); }
        }

        #endregion

        #region Internal throw-together Methods

        /// <summary>
        /// Tries to launch the vendors io libs app
        /// </summary>
        /// <param name="vendor"></param>
        public void HandleLaunchIOLibs(IOLibraryVendor vendor)
        {
            try
            {
                using (InstrumentServiceProxy isp = new InstrumentServiceProxy())
                {
                    isp.LaunchIOLibraryGUI(vendor);
                }
                // The library list is read again after the tool was launched. This step is skipped
                // if the launch throws.
                UpdateIOLibraries();
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("[InstrumentRibbonViewModel2.HandleLaunchIOLibs] Exception trying to launch {0}, {1}", vendor, ex.Message);
            }
        }

        /// <summary>
        /// Updates the IOLibraries.
        /// </summary>
        /// <param name="tries">Is the number of tryies left</param>
        public void UpdateIOLibraries(int tries = 3)
        {
            // Always reset the io libraries
            IOLibOptions.Clear();
            // The lookup runs on a BackgroundWorker because GetIOLibraries is a blocking service
            // call. All property changes in the DoWork body are therefore raised from the worker
            // thread.
            BackgroundWorker UpdateIOLibrariesBackgroundWorker = new BackgroundWorker();
            UpdateIOLibrariesBackgroundWorker.DoWork += (senderw, ew) =>
            {
                //guarantees we'll use en-US as much as possible.
                Utility.SetThreadUICultureToMainThreadCulture();
                //multithreading causes the InstrumentServiceProxy to startup multiple times. Given that the 
                // proxy is only to talk to instrument manager, this is not an issue. But it is an issue to init it twice,
                //so lets lock here to prevent that. 
                List<IOLibraryInfo> libs = null;
                // Only one lookup runs at a time on this instance. A second worker waits here
                // until the first has finished inserting its options. Monitor locks are
                // re-entrant, so the inner lock on the same object does not block the thread that
                // already holds it.
                lock (_IOLibsLock)
                {
                    try
                    {
                        try
                        {
                            lock (_IOLibsLock)
                            {
                                using (InstrumentServiceProxy isp = new InstrumentServiceProxy())
                                {
                                    libs = isp.GetIOLibraries();
                                }
                            }
                        }
                        catch (Exception excep)
                        {
                            BenchVueLogger.Instance.Log("[InstrumentRibbonViewModel] got timeout asking for IO Libraries: {0}", excep.Message);
                            BenchVueLogger.Instance.Log("[InstrumentRibbonViewModel]  Trying again {0}", tries);

                            // The retry is queued through BeginInvokeSafe instead of being called
                            // here, because UpdateIOLibraries clears IOLibOptions before starting
                            // a new worker. With the default of 3 there are at most four attempts:
                            // the calls run with 3, 2, 1 and 0, and at 0 no further retry is made.
                            Utility.BeginInvokeSafe(() =>
                            {
                                if (tries > 0)
                                {
                                    UpdateIOLibraries(tries - 1);
                                }
                            });
                            // Returning here leaves the icon flags and IOLibsButtonEnabled as they
                            // were. The catch below that hides both icons is not reached on this
                            // path.
                            return;
                        }

                        //check for null or no items, disable, otherwise enable.

                        if (libs != null && libs.Count > 0)
                        {
                            //find the primary library to display as icon and tools tip.
                            IOLibraryInfo primaryLib = libs[0];
                            IsIOLibraryKeysight17Installed = libs.Any(l => l.Vendor == IOLibraryVendor.Keysight);
                            foreach (IOLibraryInfo lib in libs)
                            {
                                if (IsIOLibraryKeysight17Installed)
                                {
                                    if (lib.Vendor == IOLibraryVendor.Keysight)
                                    {
                                        // Later matches replace earlier ones, so the last matching
                                        // entry becomes primary and sets PrimaryVendor.
                                        primaryLib = lib;
                                        this.PrimaryVendor = lib.Vendor;
                                    }
                                }
                                else
                                {
                                    if (lib.IsPrimary)
                                    {
                                        primaryLib = lib;
                                        this.PrimaryVendor = lib.Vendor;
                                    }
                                }

                                //insert the vendor into the list
                                var locllibVendor = lib.Vendor;
                                var menuItem = new BottomRibbonMenuItemViewModel(lib.ApplicationName,
                                   new RelayCommand(param => this.HandleLaunchIOLibs(locllibVendor)), true);

                                // An entry whose text is already in IOLibOptions is skipped, so
                                // each application name is listed once and the first one seen is
                                // kept. This relies on InsertIOOption having finished before the
                                // next entry is checked.
                                bool foundAlreadyInLibOptions = false;
                                if (this.IOLibOptions != null)
                                {
                                    foreach (BottomRibbonMenuItemViewModel option in IOLibOptions)
                                    {

                                        // string.Equals is an ordinal, case-sensitive match, so
                                        // names differing only in case both appear.
                                        if (option.MenuItemText.Equals(menuItem.MenuItemText))
                                        {
                                            foundAlreadyInLibOptions = true;
                                            break;
                                        }
                                    }
                                }
                                if (!foundAlreadyInLibOptions)
                                {
                                    InsertIOOption(lib, menuItem);
                                }

                            }

                            // The IO libraries button is enabled only after at least one library
                            // was found. It is never disabled again in this method, so a later
                            // empty result leaves it enabled.
                            this.IOLibsButtonEnabled = true;

                            // A Keysight primary shows the Keysight icon. NI and Other show the
                            // generic icon with their own tooltip. Any other vendor hides both
                            // icons and keeps the previous tooltip.
                            if (primaryLib.Vendor == IOLibraryVendor.Keysight)
                            {
                                this.ShowKeysightIOIcon = true;
                                this.ShowGenericIOIcon = false;
                                PCShellInstrumentRibbonConfigureInstrumentListToolTip = CommonStrings.PCShellInstrumentRibbonConfigureInstrumentListKeysightToolTip;
                            }
                            else if (primaryLib.Vendor == IOLibraryVendor.NI)
                            {
                                this.ShowKeysightIOIcon = false;
                                this.ShowGenericIOIcon = true;
                                PCShellInstrumentRibbonConfigureInstrumentListToolTip = CommonStrings.PCShellInstrumentRibbonConfigureInstrumentListNIToolTip;
                            }
                            else if (primaryLib.Vendor == IOLibraryVendor.Other)
                            {
                                this.ShowKeysightIOIcon = false;
                                this.ShowGenericIOIcon = true;
                                PCShellInstrumentRibbonConfigureInstrumentListToolTip = CommonStrings.PCShellInstrumentRibbonConfigureInstrumentListOtherToolTip;
                            }
                            else
                            {
                                this.ShowKeysightIOIcon = false;
                                this.ShowGenericIOIcon = false;

                            }
                        }
                        else
                        {
                            // A null or empty list hides both icons. The menu stays empty because
                            // it was cleared before the worker started.
                            this.ShowKeysightIOIcon = false;
                            this.ShowGenericIOIcon = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        BenchVueLogger.Instance.Log("[InstrumentRibbonViewModel] got exception looking for IO Libraries: {0} {1}", ex.Message, ex.StackTrace);
                        this.ShowKeysightIOIcon = false;
                        this.ShowGenericIOIcon = false;
                    }
                }
            };
            UpdateIOLibrariesBackgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Shared by all IO library lookups on this instance. No other code locks on it.
        /// </summary>
        private object _IOLibsLock = new object();
        //If you change this you need to change the order of the strings in the CommonStrings
        private void InsertIOOption(IOLibraryInfo info, BottomRibbonMenuItemViewModel menuModel)
        {
            // Blocks the calling thread until the queued insert has run on the UI side. Each
            // lookup for duplicates in UpdateIOLibraries therefore sees every earlier insert, and
            // the entries keep the order of the returned list.
            ManualResetEvent waitForInsert = new ManualResetEvent(false);
            Utility.BeginInvokeSafe(
                () =>
                {
                    try
                    {
                        // Primary libraries go to the front and all others are appended. If
                        // several entries are primary, the last one inserted ends up first.
                        if (info.IsPrimary)
                        {
                            IOLibOptions.Insert(0, menuModel);
                        }
                        else
                        {
                            IOLibOptions.Add(menuModel);
                        }
                    }
                    catch (Exception excep)
                    {
                        BenchVueLogger.Instance.Log("[InstrumentRibbonViewModel2.InsertIOOption] Failure inserting IO Libs option: {0}", excep.Message);

                    }
                   // Set sits outside the try so the waiting thread is released even when the
                   // insert throws. Without this the worker would wait forever.
                   waitForInsert.Set();
                });
            // Waits with no timeout, so the queued delegate must be able to run while the caller
            // is blocked.
            waitForInsert.WaitOne();
        }
        #endregion

    }
}
