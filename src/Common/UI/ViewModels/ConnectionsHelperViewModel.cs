/*
 * Keeps a list of ConnectionViewModel items in step with the tile service. It loads the tiles at
 * construction and applies each TileListUpdated event through UpdateInstruments, which removes
 * missing or ignored tiles, updates matching ones in place and adds new ones. FilterList then
 * rebuilds FilteredInstruments from the class filters and each application's supported-instrument
 * list, and both steps share _ListLock. Connect requests from the items come back through
 * IHandleConnectCommand, which stores the chosen item in SelectedInstrument and raises
 * ConnectClicked. Destroy or OnDispose removes the tile subscription and disposes the proxy.
 */
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.UI.ViewModels
{
    /// <summary>
    /// UI ViewModel to populate all available instruments
    /// </summary>
    public class ConnectionsHelperViewModel : ViewModelBase, IHandleConnectCommand
    {
        public event EventHandler ConnectClicked;

        #region Public Members

        /// <summary>
        /// Refresh starts enabled.
        /// </summary>
        private bool _IsRefreshEnabled = true;
        /// <summary>
        /// Guards Instruments and FilteredInstruments against concurrent rebuilds from tile events
        /// and filter changes.
        /// </summary>
        private object _ListLock = new object();

        #region --Data members--

        private InstrumentRibbonMenuViewModel _InstrumentRibbonMenuViewModel;
        private ObservableCollection<ConnectionViewModel> _FilteredInstruments;
        private List<ConnectionViewModel> _Instruments;
        /// <summary>
        /// Set by HandleConnectCommand before ConnectClicked fires, so handlers can read it.
        /// </summary>
        private ConnectionViewModel _SelectedInstrument;
        private ICommand _CloseTileCommand;
        private bool _NoInstrumentsHintVisible;
        private bool _SimulationMode;

        #endregion

        #region --Query and Setter properties--
        /// <summary>
        /// SubViewModel that describes the content of the Instrument List Ribbon Menu
        /// </summary>
        public InstrumentRibbonMenuViewModel InstrumentRibbonMenuViewModel
        {
            get
            {
                if (_InstrumentRibbonMenuViewModel == null)
                {
                    _InstrumentRibbonMenuViewModel = new InstrumentRibbonMenuViewModel();
                }
                return _InstrumentRibbonMenuViewModel;
            }
            set
            {
                _InstrumentRibbonMenuViewModel = value;
                RaiseChanged(() => InstrumentRibbonMenuViewModel);
            }
        }

        /// <summary>
        /// Filtered list of instruments
        /// </summary>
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
        /// Instruments connection viewmodel list
        /// </summary>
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
        /// The clicked instrument to be filled and used as selected one
        /// </summary>
        public ConnectionViewModel SelectedInstrument
        {
            get { return _SelectedInstrument; }
            set
            {
                _SelectedInstrument = value;
                RaiseChanged(() => SelectedInstrument);
            }
        }


        public ICommand CloseTileCommand
        {
            get
            {
                if (_CloseTileCommand == null)
                {
                    _CloseTileCommand = new RelayCommand((param) => this.HandleCloseTileCommand());
                }
                return _CloseTileCommand;
            }
        }

        /// <summary>
        /// Flag whether refresh is enabled
        /// </summary>
        public bool IsRefreshEnabled
        {
            get { return _IsRefreshEnabled; }
            set
            {
                _IsRefreshEnabled = value;
                RaiseChanged(() => IsRefreshEnabled);
            }
        }

        /// <summary>
        /// Method to handle the CloseTileCommand
        /// </summary>
        public void HandleCloseTileCommand()
        {
            try
            {
                // request a refresh from the shell
                ShellServiceProxy proxy = new ShellServiceProxy();
                // Closing the tile asks the shell for a refresh of the instrument list.
                proxy.RequestRefresh();
            }
            catch
            {
                // Any failure of the proxy is logged and swallowed, so the command never throws.
                BenchVueLogger.Instance.Log("[ConnectionHelperViewModel.HandleCloseTileCommand] Service Proxy not abailable for refresh");
            }
        }



        /// <summary>
        /// Determines whether the hint for an empty instrument list is visible
        /// </summary>
        public bool NoInstrumentsHintVisible
        {
            get
            {
                return _NoInstrumentsHintVisible;
            }
            set
            {
                _NoInstrumentsHintVisible = value;
                RaiseChanged(() => NoInstrumentsHintVisible);
            }
        }

        /// <summary>
        /// Flag set when the UI was launched in SimulationMode
        /// </summary>
        public bool SimulationMode
        {
            get
            {
                return _SimulationMode;
            }
            set
            {
                _SimulationMode = value;
                RaiseChanged(() => SimulationMode);
            }
        }

        #region --Resource Text--
        public String ConnectHintText
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonConnectionSelectHint");
            }
        }

        public String NoInstrumentsHint
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonConnectionNoInstruments");
            }
        }

        public String CloseTileText
        {
            get
            {
                // The close button reuses the refresh-instrument text, which matches the refresh
                // that its command requests.
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIRefreshInstrument");
            }
        }
        #endregion

        #endregion

#endregion

        #region --c'tor + d'tor--

        /// <summary>
        /// Constructor to initialize filtered instrument list and update it with tile service data
        /// </summary>
        /// <param name="simulation"></param>
        public ConnectionsHelperViewModel(bool simulation)
        {
            // The filter list must exist before UpdateInstruments runs, because that method calls
            // FilterList.
            _ClassFilters = new List<string>();
            this.FilteredInstruments = new ObservableCollection<ConnectionViewModel>();
            this.Instruments = new List<ConnectionViewModel>();

            this.TileProxy = new TileServiceProxy();
            // Subscribing before the initial GetTiles means updates that arrive during loading are
            // handled too.
            this.TileProxy.TileListUpdated += _TileProxy_TileListSplitUpdateEvent;
            TileListUpdatedEventArgs tlua = this.TileProxy.GetTiles();

            this.UpdateInstruments(tlua.Instruments);

            // Set from the list as it stands here; FilterList sets it again once its queued
            // rebuild has run.
            NoInstrumentsHintVisible = FilteredInstruments.Count == 0;
            SimulationMode = simulation;

            using (LanguageServiceProxy proxyLanguage = new LanguageServiceProxy())
            {
                enumLanguages language = proxyLanguage.GetLanguage();

                // Subscribing before ChangeLanguage lets the language set here trigger
                // UpdateLanguage, which refreshes every label.
                CommonStringProvider.Instance.AppStringProvider.LanguageChangeEvent += AppStringProvider_LanguageChangeEvent;
                CommonStringProvider.Instance.AppStringProvider.ChangeLanguage(language);
            }
        }

        /// <summary>
        /// Update all view models on language change
        /// </summary>
        /// <param name="newLanguage"></param>
        public void AppStringProvider_LanguageChangeEvent(enumLanguages newLanguage)
        {
            UpdateLanguage();
        }

        /// <summary>
        /// Destruct proxy and remove event subscriptions
        /// </summary>
        public void Destroy()
        {
            this.TileProxy.TileListUpdated -= _TileProxy_TileListSplitUpdateEvent;
            this.TileProxy.Dispose();

            CommonStringProvider.Instance.AppStringProvider.LanguageChangeEvent -= AppStringProvider_LanguageChangeEvent;

            // Each child item is disposed before the list is emptied, which clears its parent
            // link.
            foreach (ConnectionViewModel ins in Instruments)
            {
                ins.Dispose();
            }
            Instruments.Clear();
        }
        #endregion

        #region --Event handling--

        /// <summary>
        /// Event handler for tile services list update events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _TileProxy_TileListSplitUpdateEvent(object sender, TileListUpdatedEventArgs e)
        {
            this.UpdateInstruments(e.Instruments);
        }
        
        /// <summary>
        /// Update instrument list with a new one
        /// </summary>
        /// <param name="newList"></param>
        protected virtual void UpdateInstruments(List<TileModel> newList)
        {
            lock (_ListLock)
            {
                // delete instruments that are missing or ignored in the new list
                for (int i = Instruments.Count - 1; i >= 0; i--)
                {
                    // Matching uses TileModel equality. For example, with Instruments [A, B, C]
                    // and a new list [A, C], where C is ignored, B is removed as missing and C as
                    // ignored, leaving A.
                    if (!newList.Contains(Instruments[i].Model))
                    {
                        Instruments.Remove(Instruments[i]);
                    }
                    else
                    {
                        if (newList[newList.IndexOf(Instruments[i].Model)].IsIgnored)
                        {
                            Instruments.Remove(Instruments[i]);
                        }
                    }
                }

                // add new instrument to list
                bool found = false;
                // Existing items are matched by TileID and refreshed in place, so a bound item
                // keeps its identity while its model takes the new tile data.
                foreach (TileModel tile in newList)
                {
                    foreach (ConnectionViewModel ins in Instruments)
                    {
                        if (ins.Model.TileID == tile.TileID)
                        {
                            found = true;
                            ins.Model.UpdateFromTile(tile);
                            break;
                        }
                    }

                    // A new item is added only when the tile's first resource is not ignored, so
                    // each tile reaching this point needs at least one related resource.
                    if (!found && !tile.RelatedResources[0].IsIgnored)
                    {
                        Instruments.Add(new ConnectionViewModel(tile, this));
                    }

                    // Reset for the next tile; otherwise one match would mark every later tile as
                    // found.
                    found = false;
                }
                
                FilterList();
            }

            NoInstrumentsHintVisible = FilteredInstruments.Count == 0;
        }
        #endregion

        #region --Instrument list filtering--

        #region --Data members--

        private List<string> _ClassFilters;
        #endregion

        #region --Public methods--
        /// <summary>
        /// Add a filter, applicable if FilteredInstruments gets updated
        /// </summary>
        /// <param name="instrumentClass"></param>
        public void AddInstrumentClassFilter(String instrumentClass)
        {
            // Filters accumulate: each call adds one class and rebuilds the filtered list at once.
            _ClassFilters.Add(instrumentClass);
            FilterList();
        }

        /// <summary>
        /// Rebuild the filtered instrument list from the added instrument class filters
        /// </summary>
        public void FilterList()
        {
            // The rebuild goes through Utility.BeginInvokeSafe, so it may run after this method
            // returns; inside it takes _ListLock itself.
            Utility.BeginInvokeSafe(() =>
            {
                lock (_ListLock)
                {
                    FilteredInstruments.Clear();

                    foreach (ConnectionViewModel item in this.Instruments)
                    {
                        // An item is kept only if its first resource's class is among the added
                        // filters, so with no filters the filtered list stays empty.
                        if (_ClassFilters.Contains(item.Model.RelatedResources[0].InstrumentClass))
                        {
                            FilteredInstruments.Add(item);

                            AppMetaData data = null;
                            using (IApplicationServiceProxy proxy = BenchVueServiceProxyClassFactory.CreateInstance<IApplicationServiceProxy>())
                            {
                                // Asks the application service for the metadata of the application
                                // related to the item.
                                data = proxy.GetApplicationMetaData(item.Model.RelatedResources[0].RelatedApplication);
                                // An item that passed the class filter is dropped again unless the
                                // application Id equals one particular value or the model number
                                // is in the application's SupportedInstruments. For example, an
                                // item whose application lists models X and Y stays only when its
                                // model number is X or Y.
                                if (data.Id != "Keysight BenchVue Oscilloscope" && !data.SupportedInstruments.Contains(item.Model.RelatedResources[0].Instrument.ModelNumber))
                                {
                                    FilteredInstruments.Remove(item);
                                }
                            }

                        }
                    }
                }

                NoInstrumentsHintVisible = FilteredInstruments.Count == 0;
            });
        }

        /// <summary>
        /// Clears the usage filter completely
        /// </summary>
        public void ClearFilters()
        {
        }
        
        /// <summary>
        /// Refreshes the children first, then sends an empty name so all of this model's own
        /// bindings are read again.
        /// </summary>
        public void UpdateLanguage()
        {
            foreach (ConnectionViewModel ins in Instruments)
            {
                ins.UpdateLanguage();
            }

            this.OnPropertyChanged(String.Empty);
        }
        #endregion

        #endregion

        #region --IHandleConnectCommand--

        public void HandleConnectCommand(ConnectionViewModel connectInst)
        {
            SelectedInstrument = connectInst;

            if (ConnectClicked != null)
            {
                // Raised with null event arguments; listeners take the choice from
                // SelectedInstrument.
                ConnectClicked(this, null);
            }
        }

        #endregion

        protected override void OnDispose()
        {
            // After the base cleanup, detaches from the tile service and drops the proxy, so no
            // later tile events reach this model.
            base.OnDispose();

            this.TileProxy.TileListUpdated -= _TileProxy_TileListSplitUpdateEvent;
            this.TileProxy.Dispose();
            this.TileProxy = null;
        }

        /// <summary>
        /// Created in the constructor and set to null in OnDispose.
        /// </summary>
        protected TileServiceProxy TileProxy;
    }
}
