/*
 * View models for picking an instrument tile to connect to. The helper builds a master list of
 * InstrumentConnectionViewModel from the tile service and keeps it in sync on each TileListUpdated
 * event. It copies that list into FilteredInstruments, keeping entries whose instrument class has
 * been added as a filter and whose model number the related application supports. Each child
 * routes its connect, double-click and two-quick-click commands to the helper's
 * HandleConnectCommand. That method sets SelectedInstrument and then raises ConnectClicked.
 * _ListLock guards the lists between tile updates and the filter pass queued through
 * Utility.BeginInvokeSafe, and the constructor also subscribes to language changes so localized
 * text can be refreshed.
 */
namespace Keysight.BenchVue.Common.UI.Controls
{
    using Keysight.BenchVue.Common.Resources;
    using Keysight.BenchVue.Common.TypeSystem;
    using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;

    public class InstrumentConnectionHelperViewModel : ViewModelBase
    {
        #region private variables

        /// <summary>
        /// Display list that each FilterList pass clears and rebuilds from Instruments.
        /// </summary>
        private ObservableCollection<InstrumentConnectionViewModel> _FilteredInstruments;

        /// <summary>
        /// Master list kept in step with the tile service by UpdateInstruments and disposed entry
        /// by entry in Destroy.
        /// </summary>
        private List<InstrumentConnectionViewModel> _Instruments;

        private InstrumentConnectionViewModel _SelectedInstrument;

        private ICommand _CloseTileCommand;

        private bool _NoInstrumentsHintVisible;

        private bool _SimulationMode;

        private TileServiceProxy _TileProxy;

        /// <summary>
        /// Starts empty, so FilterList shows nothing until AddInstrumentClassFilter adds a class;
        /// adding the same class twice just stores it twice.
        /// </summary>
        private List<string> _ClassFilters;

        private bool _IsRefreshEnabled = true;

        /// <summary>
        /// Held by UpdateInstruments and the queued FilterList body, so the master list is not
        /// edited while the display list is being rebuilt from it.
        /// </summary>
        private object _ListLock = new object();

        #endregion private variables

        #region events

        /// <summary>
        /// Raised with null event args after SelectedInstrument has been set to the instrument that
        /// asked to connect.
        /// </summary>
        public event EventHandler ConnectClicked;

        #endregion events

        #region properties

        public ObservableCollection<InstrumentConnectionViewModel> FilteredInstruments
        {
            get
            {
                return _FilteredInstruments;
            }
            set
            {
                _FilteredInstruments = value;
                RaiseChanged(() => FilteredInstruments);
            }
        }

        public List<InstrumentConnectionViewModel> Instruments
        {
            get
            {
                return _Instruments;
            }
            set
            {
                _Instruments = value;
                RaiseChanged(() => Instruments);
            }
        }

     
        public InstrumentConnectionViewModel SelectedInstrument
        {
            get { return _SelectedInstrument; }
            set
            {
                _SelectedInstrument = value;
                RaiseChanged(() => SelectedInstrument);
            }
        }

        /// <summary>
        /// Created on first read; running it asks the shell service to refresh.
        /// </summary>
        public ICommand CloseTileCommand
        {
            get
            {
                if (_CloseTileCommand == null)
                {
                    _CloseTileCommand = new RelayCommand(param => HandleCloseTileCommand());
                }
                return _CloseTileCommand;
            }
        }

        public bool IsRefreshEnabled
        {
            get
            {
                return _IsRefreshEnabled;
            }
            set
            {
                _IsRefreshEnabled = value;
                RaiseChanged(() => IsRefreshEnabled);
            }
        }

        


        /// <summary>
        /// Creates a shell service proxy for each call and sends it a refresh request.
        /// </summary>
        public void HandleCloseTileCommand()
        {
            var si = new ShellServiceProxy();
            si.RequestRefresh();
        }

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

        public bool SimulationMode
        {
            get { return _SimulationMode; }
            set
            {
                _SimulationMode = value;
                RaiseChanged(() => SimulationMode);
            }
        }
        public string ConnectHintText { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonConnectionSelectHint"); } }

        public string NoInstrumentsHint { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonConnectionNoInstruments"); } }
        public string CloseTileText { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIRefreshInstrument"); } }
  
        #endregion properties

        #region Constructor

        /// <summary>
        /// Creates the lists and filters first because UpdateInstruments and FilterList read them.
        /// It subscribes to tile updates and loads the current snapshot from GetTiles.
        /// </summary>
        public InstrumentConnectionHelperViewModel(bool simulation)
        {
            _ClassFilters = new List<string>();
            FilteredInstruments = new ObservableCollection<InstrumentConnectionViewModel>();
            Instruments = new List<InstrumentConnectionViewModel>();
            _TileProxy = new TileServiceProxy();
            _TileProxy.TileListUpdated += _TileProxy_TileListSplitUpdateEvent;
            var tileListUpdateEvent = _TileProxy.GetTiles();
            UpdateInstruments(tileListUpdateEvent.Instruments);
            NoInstrumentsHintVisible = FilteredInstruments.Count == 0;
            SimulationMode = simulation;
            using (var languageService = new LanguageServiceProxy())
            {
                var currentLanguage = languageService.GetLanguage();
                // Subscribes before calling ChangeLanguage, so a language change raised by that
                // call reaches UpdateLanguage.
                CommonStringProvider.Instance.AppStringProvider.LanguageChangeEvent += AppStringProvider_LanguageChangeEvent;
                CommonStringProvider.Instance.AppStringProvider.ChangeLanguage(currentLanguage);
            }
            
        }
        public void AppStringProvider_LanguageChangeEvent(enumLanguages newLanguage)
        {
            UpdateLanguage();
        }

        /// <summary>
        /// Unsubscribes from tile and language events, disposes the tile proxy, then disposes and
        /// clears every master entry; FilteredInstruments keeps its references.
        /// </summary>
        public void Destroy()
        {
            _TileProxy.TileListUpdated -= _TileProxy_TileListSplitUpdateEvent;
            _TileProxy.Dispose();
            CommonStringProvider.Instance.AppStringProvider.LanguageChangeEvent -= AppStringProvider_LanguageChangeEvent;
            foreach(var inst in Instruments)
            {
                inst.Dispose();
            }
            Instruments.Clear();
        }

        private void _TileProxy_TileListSplitUpdateEvent(object sender, TileListUpdatedEventArgs e)
        {
            UpdateInstruments(e.Instruments);
        }

        /// <summary>
        /// Syncs Instruments with newList under the lock, then queues a refilter. Every incoming
        /// tile needs at least one RelatedResources entry, because element 0 is read.
        /// </summary>
        private void UpdateInstruments(List<TileModel> newList)
        {
            lock(_ListLock)
            {
                //Remove Instruments that don't exist
                for(int i = Instruments.Count -1; i >= 0; i--)
                {
                    // Walks backwards so Remove does not shift entries not yet visited. An entry
                    // leaves if its Model is not in newList by equality, or if the matching tile
                    // is IsIgnored.
                    if(!newList.Contains( Instruments[i].Model))
                    {
                        Instruments.Remove(Instruments[i]);
                    }
                    else if (newList[newList.IndexOf(Instruments[i].Model)].IsIgnored)
                    {
                        Instruments.Remove(Instruments[i]);
                    }
                }
                //Update the list of instruments
                bool exists = false;
                foreach (var inst in newList)
                {
                    foreach (var instVM in Instruments)
                    {
                         // Matches by TileID and updates the existing model in place, so its view
                         // model and bindings survive the refresh.
                         if (instVM.Model.TileID == inst.TileID)
                        {
                            exists = true;
                            instVM.Model.UpdateFromTile(inst);
                            break;
                        }
                    }
                    // A tile with no match is added only when its first related resource is not
                    // ignored.
                    if (!exists && !(inst.RelatedResources[0].IsIgnored))
                        Instruments.Add(new InstrumentConnectionViewModel(inst, this));
                    // Reset for every incoming tile so one match does not suppress adding the
                    // next.
                    exists = false;
                }               
                FilterList();              
            }           
            NoInstrumentsHintVisible = FilteredInstruments.Count == 0;
        }

        /// <summary>
        /// Adds a class and refilters at once.
        /// </summary>
        public void AddInstrumentClassFilter(string instrumentClass)
        {
            _ClassFilters.Add(instrumentClass);
            FilterList();
        }

        /// <summary>
        /// Matches the from the master list (InstrumentsList) to the display list (FilteredInstrumentsList) 
        /// </summary>
        public void FilterList()
        {
            // The filter pass runs inside the action given to Utility.BeginInvokeSafe, not inline
            // in the caller.
            Utility.BeginInvokeSafe(new Action(() => 
            {
                lock (_ListLock)
                {                 
                    FilteredInstruments.Clear();                 
	                foreach (var instVM in Instruments)
	                {
                        // Only the first related resource's InstrumentClass is compared against
                        // the filters.
                        if(_ClassFilters.Contains(instVM.Model.RelatedResources[0].InstrumentClass))
                        {
                            FilteredInstruments.Add(instVM);
                            //Filtering out Instrument Groups based on TileModel's Supported Instruments parameter
                            using (var appProviderProxy = BenchVueServiceProxyClassFactory.CreateInstance<IApplicationServiceProxy>())
                            {
                                // Opens an application service proxy for each candidate. The
                                // candidate is removed again if its related application's
                                // SupportedInstruments lacks its model number.
                                if (!appProviderProxy.GetApplicationMetaData(instVM.Model.RelatedResources[0].RelatedApplication).SupportedInstruments.Contains(instVM.Model.RelatedResources[0].Instrument.ModelNumber))
                                {
                                    FilteredInstruments.Remove(instVM);
                                }
                            }
                        }
	                }                
                }
                // Recomputed after the rebuild, so the hint matches the list just built.
                NoInstrumentsHintVisible = FilteredInstruments.Count == 0;
            }));
        }

        public void ClearFilters()
        {
        }

        /// <summary>
        /// Refreshes each child, then raises PropertyChanged with an empty name, which WPF bindings
        /// read as all properties changed, so the localized getters are re-read.
        /// </summary>
        public void UpdateLanguage()
        {
            foreach (var inst in Instruments)
            {
                inst.UpdateLanguage();
            }
            OnPropertyChanged(string.Empty);
        }       

        /// <summary>
        /// Sets SelectedInstrument before raising ConnectClicked, so handlers can read it.
        /// </summary>
        public void HandleConnectCommand(InstrumentConnectionViewModel connectInst)
        {
            SelectedInstrument = connectInst;

            if (ConnectClicked != null)
            {
                ConnectClicked(this, null);
            }
        }
        #endregion private implementation
        #region dispose
        /// <summary>
        /// Releases the tile proxy on dispose and nulls it; a later Destroy would then fail on the
        /// null proxy.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            _TileProxy.TileListUpdated -= _TileProxy_TileListSplitUpdateEvent;
            _TileProxy.Dispose();
            _TileProxy = null;
        }
        #endregion

    }
    /// <summary>
    /// Wraps one TileModel and passes user connect actions back to its parent helper.
    /// </summary>
    public class InstrumentConnectionViewModel : ViewModelBase
    {
        #region Private Members
        private ICommand _ConnectCommand;

        private ICommand _InstrumentDoubleClickedCommand;

        private ICommand _ClickCommand;

        /// <summary>
        /// Starts at DateTime's default minimum, so the first click always measures as a long
        /// interval.
        /// </summary>
        DateTime LastClick;

        public InstrumentConnectionHelperViewModel ParentVM;

        private TileModel _Model;

        #endregion Private Members

        #region Properties

        public string ConnectString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("LBL_Connect"); } }

        public ICommand ConnectCommand
        {
            get
            {
                if (_ConnectCommand == null)
                {
                    _ConnectCommand = new RelayCommand(param => HandleConnectCommand());
                }
                return _ConnectCommand;
            }
        }

        public void HandleConnectCommand()
        {
            ParentVM.HandleConnectCommand(this);
        }

        public ICommand InstrumentDoubleClickedCommand
        {
            get
            {
                if (_InstrumentDoubleClickedCommand == null)
                {
                    _InstrumentDoubleClickedCommand = new RelayCommand(param => HandleInstrumentDoubleClickedCommand());
                }
                return _InstrumentDoubleClickedCommand;
            }
        }

        public void UpdateLanguage()
        {
            OnPropertyChanged(string.Empty);
        }

        public void HandleInstrumentDoubleClickedCommand()
        {
            ParentVM.HandleConnectCommand(this);
        }

        public ICommand ClickCommand
        {
            get
            {
                if (_ClickCommand == null)
                {
                    _ClickCommand = new RelayCommand(param => HandleClickCommand());
                }
                return _ClickCommand;
            }
        }

        /// <summary>
        /// Treats a click within 250 ms of the previous one as a double click, and records every
        /// click time. Example: clicks at 0, 200 and 400 ms give false, true, true, so a third
        /// quick click connects again.
        /// </summary>
        private bool IsDoubleClick()
        {
            DateTime now = new DateTime();
            now = DateTime.Now;
            var t = now - LastClick;
            if(t.TotalMilliseconds > 250)
            {
                LastClick = DateTime.Now;
                return false;
            }
            LastClick = DateTime.Now;
            return true;
        }
        /// <summary>
        /// Connects only when IsDoubleClick reports a second quick click.
        /// </summary>
        public void HandleClickCommand()
        {
            if(IsDoubleClick())
                ParentVM.HandleConnectCommand(this);

        }

        public TileModel Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                RaiseChanged(() => Model);
            }
        }

        #endregion Properties

        #region Constructor
        public InstrumentConnectionViewModel(TileModel model, InstrumentConnectionHelperViewModel parent)
        {
            Model = model;
            ParentVM = parent;
        }
        #endregion

        #region Public Methods

        #endregion Public Methods

        #region Private Implementation

        #endregion

        #region Dispose
        /// <summary>
        /// Drops the parent link; commands that call ParentVM afterwards would hit a null
        /// reference.
        /// </summary>
        protected override void OnDispose()
        {
            ParentVM = null;
        }
        #endregion
    }
}
