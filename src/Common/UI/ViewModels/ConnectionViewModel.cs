/*
 * Wraps one instrument tile as a bindable item: it exposes localized labels, connection state,
 * tooltip and flags taken from the first related resource of its TileModel, and commands for
 * connecting, device clear and opening the web interface. Assigning Model subscribes to the
 * model's PropertyChanged, so each change of RelatedResources reruns UpdateOnResourcesChanged to
 * recompute the web-GUI, alias and favorite flags. Connect, double-click and click all hand this
 * item to the IHandleConnectCommand parent given at construction. The service actions open a
 * short-lived InstrumentServiceProxy per call.
 */
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.Resources.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.UI.ViewModels
{
    /// <summary>
    /// UI ViewModel to describe a single Instrument
    /// </summary>
    public class ConnectionViewModel : ViewModelBase
    {
        #region --Data members--
        /// <summary>
        /// Receives every connect request from this item's commands; it is cleared in OnDispose.
        /// </summary>
        private IHandleConnectCommand ParentVM;
        private string _ToolTip;
        private TileModel _Model;
        private bool _IsShowOnlyFavoritesOn;
        private string _ToggleShowOnlyFavortiesToolTip;
        private bool _IsWebGUIEnabled;

        private ICommand _ConnectCommand;
        private ICommand _InstrumentDoubleClickedCommand;
        private ICommand _ClickCommand;
        private ICommand _InstrumentDeviceClearCommand;
        private ICommand _InstrumentWebGUICommand;
        #endregion

        #region --Query and Setter--

        /// <summary>
        /// Tooltip representing instrument information
        /// </summary>
        public string ToolTip
        {
            get { return _ToolTip; }
            // Raising the change lets bound tooltips refresh when the text is replaced.
            set
            {
                _ToolTip = value;
                RaiseChanged(() => ToolTip);
            }
        }


        /// <summary>
        /// Tiles model that describes instrument files
        /// </summary>
        public TileModel Model
        {
            get { return _Model; }
            // The setter moves the PropertyChanged subscription from the old model to the new one,
            // so only the current model can trigger UpdateOnResourcesChanged.
            set
            {
                if (_Model != null)
                {
                    _Model.PropertyChanged -= _Model_PropertyChanged;
                }

                _Model = value;

                if (_Model != null)
                {
                    _Model.PropertyChanged += _Model_PropertyChanged;
                    // Recomputes the derived flags at once, because the new model may already
                    // carry resources and would otherwise show stale flags until its next change.
                    UpdateOnResourcesChanged();
                }


                RaiseChanged(() => Model);
            }
        }

        public bool IsIgnored => true;
        
        /// <summary>
        /// Determines whether or not the Web GUI should be enabled when the instrument is connected
        /// </summary>
        public bool IsWebGUIEnabled
        {
            get { return _IsWebGUIEnabled; }
            set
            {
                _IsWebGUIEnabled = value;
                RaiseChanged(() => IsWebGUIEnabled);
            }
        }
        
        /// <summary>
        /// Text to connect action
        /// </summary>
        public String ConnectString
        {
            get
            {
                // Looked up on each read, so after a language change the new text appears once
                // bindings re-read this property.
                return CommonStringProvider.Instance.AppStringProvider.GetString("LBL_Connect");
            }
        }
        #endregion

        #region --Public members--

        /// <summary>
        /// c'tor to create ConnectionViewModel with its tile and parent view model to send connect event to.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="parent"></param>
        public ConnectionViewModel(TileModel model, IHandleConnectCommand parent)
        {

            // Setting Model first runs UpdateOnResourcesChanged before ParentVM is assigned; that
            // path does not use the parent.
            this.Model = model;
            ParentVM = parent;

            // Reads the model parameter directly, so the model must not be null; the tooltip is
            // only set when a first resource exists and has a model number.
            if (model.RelatedResources.Count > 0 && model.RelatedResources[0].Instrument.ModelNumber != null)
            {
                this.ToolTip = String.Format(CommonStrings.PCShellInstrumentToolTip, this.RelatedResource.Instrument.ModelNumber);
            }
        }

        #endregion

        
        /// <summary>
        /// Shortcut to TileModel's first tile
        /// </summary>
        private InstrumentResource RelatedResource
        {
            get
            {
                // Each guard returns null instead of throwing, so callers only need a null check;
                // for example, a model with an empty RelatedResources list yields null.
                if (Model != null && Model.RelatedResources != null && Model.RelatedResources.Count > 0)
                {
                    return Model.RelatedResources[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Determines whether show or only shows favorites
        /// </summary>
        public Boolean IsShowOnlyFavoritesOn
        {
            get
            {
                return _IsShowOnlyFavoritesOn;
            }
            // Changing the value picks the tooltip for the next toggle action, stores the choice
            // through the instrument service, and then notifies bindings.
            set
            {
                _IsShowOnlyFavoritesOn = value;
                if (_IsShowOnlyFavoritesOn == false)
                {
                    ToggleShowOnlyFavortiesToolTip = CommonStrings.PCShellInstrumentRibbonToggleShowOnlyFavortiesToolTip;
                }
                else
                {
                    ToggleShowOnlyFavortiesToolTip = CommonStrings.PCShellInstrumentRibbonToggleShowAllToolTip;
                }
                // A new proxy is opened and disposed for each change, so every toggle is written
                // to the service right away.
                using (InstrumentServiceProxy InstService = new InstrumentServiceProxy())
                {
                    InstService.SetShowOnlyFavorites(_IsShowOnlyFavoritesOn);
                }

                RaiseChanged(() => IsShowOnlyFavoritesOn);
            }
        }

        /// <summary>
        /// Additional toogle show favorites inforamtion's tooltip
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

        #region --Resource Text--
        public String SendDeviceClearString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUISendDeviceClear");
            }
        }

        public string WebInterfaceString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWebInterface");
            }
        }

        public string ProductWebpageString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIProductWebpage");
            }
        }

        public string RefreshInstrumentString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIRefreshInstrument");
            }
        }
        public string AutolaunchBenchApplicationString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIAutolaunchBenchApplication");
            }
        }
        public string SerialString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUISerial");
            }
        }
        public string FirmwareString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIFirmware");
            }
        }
        public string MsgToggleFavoritesOnly
        {
            get
            {
                // Taken from the static resource class, not from the runtime string provider the
                // other labels here use.
                return CommonStrings.MsgToggleFavoritesOnly;
            }
        }

        #endregion
        #region --Command Interface--
        public ICommand ConnectCommand
        {
            get
            {
                // Commands are built on first access and cached, so bindings always get the same
                // instance.
                if (_ConnectCommand == null)
                {
                    _ConnectCommand = new RelayCommand((param) => this.HandleConnectCommand());
                }
                return _ConnectCommand;
            }
        }

        /// <summary>
        /// Method that executes connect command (virtual to be overridden)
        /// </summary>
        protected virtual void HandleConnectCommand()
        {
            // Overridable; derived classes can replace the default of forwarding this item to the
            // parent.
            ParentVM.HandleConnectCommand(this);
        }

        public ICommand InstrumentDoubleClickedCommand
        {
            get
            {
                if (_InstrumentDoubleClickedCommand == null)
                {
                    _InstrumentDoubleClickedCommand = new RelayCommand((param) => this.HandleInstrumentDoubleClickedCommand());
                }
                return _InstrumentDoubleClickedCommand;
            }
        }

        protected virtual void HandleInstrumentDoubleClickedCommand()
        {
            // A double-click connects just as the connect command does.
            ParentVM.HandleConnectCommand(this);
        }

        /// <summary>
        /// Click command to recognize click-double-click
        /// </summary>
        public void HandleClickCommand()
        {
            // A plain click also selects and connects through the parent.
            ParentVM.HandleConnectCommand(this);
        }

        /// <summary>
        /// Click command for instrument detail area (to recognize double click)
        /// </summary>
        public ICommand ClickCommand
        {
            get
            {
                if (_ClickCommand == null)
                {
                    _ClickCommand = new RelayCommand((param) => this.HandleClickCommand());
                }
                return _ClickCommand;
            }
        }

        public ICommand InstrumentDeviceClearCommand
        {
            get
            {
                if (_InstrumentDeviceClearCommand == null)
                {
                    _InstrumentDeviceClearCommand = new RelayCommand((param) => this.HandleInstrumentDeviceClearCommand());
                }
                return _InstrumentDeviceClearCommand;
            }
        }
        /// <summary>
        /// Command handler for instrument device clear
        /// </summary>
        public void HandleInstrumentDeviceClearCommand()
        {
            // Without a first resource there is nothing to clear, so the command quietly does
            // nothing.
            if (RelatedResource != null)
            {
                using (InstrumentServiceProxy proxy = new InstrumentServiceProxy())
                {
                    // The service takes a list, so the single resource is wrapped in a one-item
                    // list.
                    proxy.DeviceClear(new List<InstrumentResource> { RelatedResource });
                }
            }
        }

        public ICommand InstrumentWebGUICommand
        {
            get
            {
                if (_InstrumentWebGUICommand == null)
                {
                    _InstrumentWebGUICommand = new RelayCommand((param) => this.HandleInstrumentWebGUICommand());
                }
                return _InstrumentWebGUICommand;
            }
        }
        #endregion
        
        /// <summary>
        /// Setter for the Instruments Favorite Flag
        /// </summary>
        public bool IsFavorite { get; private set; }

        /// <summary>
        /// Setter for the Alias Visibility flag
        /// </summary>
        public bool AliasVisibility { get; private set; }

        /// <summary>
        /// Returns the ConnectionState as a string to be displayed in the GUI
        /// </summary>
        public string ConnectionState
        {
            get
            {
                // An in-use instrument shows the in-use text ahead of its raw state; a missing
                // resource shows the name of the Disconnected value.
                if (RelatedResource != null)
                {
                    if (RelatedResource.IsInstrumentInUse)
                    {
                        return CommonStrings.CommonUIInstrumentInUse;
                    }

                    // Yields the enum member name, not localized text.
                    return RelatedResource.ConnectionState.ToString();
                }
                else
                {
                    return Keysight.BenchVue.Common.TypeSystem.ConnectionStates.Disconnected.ToString();
                }
            }
        }


        public void HandleInstrumentWebGUICommand()
        {
            if (RelatedResource != null)
            {
                // Builds the address by prefixing the resource's IP or hostname with the http
                // scheme and passes it to the helper that starts the browser.
                TypeSystem.Utility.TryStartBrowser("http://" + RelatedResource.IPHostname);
            }
        }

        public void UpdateLanguage()
        {
            // An empty property name tells WPF bindings that every property changed, so all
            // localized string properties are read again.
            OnPropertyChanged(String.Empty);
        }

        #region --Methods for --
        /// <summary>
        /// Counts a click as the second of a double click when it comes within 250 ms of the
        /// previous one; for example, clicks at t=0 ms and t=200 ms give false then true, and a
        /// third at t=500 ms gives false. LastClick is updated in both cases.
        /// </summary>
        private bool IsDoubleClick()
        {
            if ((DateTime.Now - this.LastClick).TotalMilliseconds > 250)
            {
                LastClick = DateTime.Now;
                return false;
            }
            LastClick = DateTime.Now;
            return true;
        }
        /// <summary>
        /// Starts at DateTime.MinValue, so the first click is never a double click.
        /// </summary>
        private DateTime LastClick;
        #endregion

        /// <summary>
        /// Find changes of related resources in model and update self
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to RelatedResources changes; the name is taken from an expression so it
            // follows a rename of that property.
            if (e.PropertyName.Equals(_Model.PropertyName(() => _Model.RelatedResources)))
            {
                UpdateOnResourcesChanged();
            }
        }
        
        /// <summary>
        /// Update the connection view model properties according to tile related resource
        /// </summary>
        public void UpdateOnResourcesChanged()
        {
            // With no model, the flags keep their last values.
            if (_Model != null)
            {
                if (_Model.RelatedResources != null && _Model.RelatedResources.Count > 0)
                {
                    String hostname = RelatedResource.IPHostname;
                    // The web interface is offered only for a LAN instrument that is currently
                    // Connected.
                    this.IsWebGUIEnabled = RelatedResource.IsLANInstrument && RelatedResource.ConnectionState == ConnectionStates.Connected;

                    // The alias is shown only when the resource has a non-empty alias.
                    this.AliasVisibility = !string.IsNullOrEmpty(RelatedResource.Alias) ? true : false;

                    // A resource without an Instrument object counts as not favorite.
                    IsFavorite = RelatedResource.Instrument != null ? RelatedResource.Instrument.IsFavorite : false;
                }
                else
                {
                    // With no resources only the web-GUI flag is reset; AliasVisibility and
                    // IsFavorite keep their earlier values.
                    this.IsWebGUIEnabled = false;
                }
            }
        }

        protected override void OnDispose()
        {
            ParentVM = null;
        }
    }
}
