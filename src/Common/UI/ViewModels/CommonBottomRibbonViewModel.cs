/*
 * Backs the bottom ribbon of an instrument view. It holds the enabled, open and visible flags, the
 * localized tooltips and the menu lists that the view binds to, and it turns the ribbon's commands
 * into calls to abstract handlers that a derived class implements. Each command is created lazily,
 * cached, and mostly forwards straight to one of those handlers, sometimes also closing a popup or
 * menu. Notifications are kept newest first and trimmed on insert, and each entry's visibility
 * follows the shared filter flags. Export requests arrive as one underscore-separated string that
 * is split into a type and a destination before being passed on.
 */
using Keysight.BenchVue.Common.Automation;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.UI.Controls;
using Keysight.BenchVue.Common.UI.ErrorManager;
using Keysight.BenchVue.Common.TypeSystem;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Keysight.BenchVue.Common.Resources.Resources;
using System.Collections.ObjectModel;
using System.Runtime.Remoting.Contexts;

namespace Keysight.BenchVue.Common.UI.ViewModels
{
    /// <summary>
    /// Every settable property stores its value and raises a change notification through
    /// RaiseChanged, so bound controls update. The computed string properties near the end have no
    /// backing field and read the string provider on every get. A derived class supplies the
    /// behavior of each ribbon action by overriding the abstract methods, while this class keeps
    /// the popup and menu state around those calls.
    /// </summary>
    public abstract class CommonBottomRibbonViewModel : ViewModelBase
    {

        private GenericBenchInstrumentViewModel _InstrumentDataContext;

        /// <summary>
        /// Holds the export options the view binds to; whenever the current instance reports a
        /// property change, this field is replaced by the object its Clone returns.
        /// </summary>
        private BottomRibbonExportOptions _ExportOptions;

        /// <summary>
        /// Holds the visibility options; the constructor subscribes to the first instance, and each
        /// reported property change swaps in the object returned by Clone.
        /// </summary>
        private BottomRibbonVisibilityOptions _VisibilityOptions;

        /// <summary>
        /// Starts false, so the full ribbon is shown until a caller sets ShowCompactView.
        /// </summary>
        private bool _ShowCompactView = false;

        /// <summary>
        /// The three automation payloads are only stored here and announced to bindings; nothing in
        /// this class reads them.
        /// </summary>
        private BenchVueAutomationProperty _StateAutomationPayload;

        private BenchVueAutomationProperty _DatalogAutomationPayload;

        private BenchVueAutomationProperty _ExportAutomationPayload;

        private bool _AutomationDesignMode;

        private bool _AutomationPlayDesignMode;

        private bool _PlayShowing;

        /// <summary>
        /// Public, like several other flags below; assigning the field directly bypasses the
        /// PlayPauseEnabled setter, so no change notification is raised and bindings keep the old
        /// value.
        /// </summary>
        public bool _PlayPauseEnabled;

        private bool _AutomationVisible;

        private bool _AppStateEnabled;

        /// <summary>
        /// Public backing field; write SettingEnabled instead of this field so bound controls are
        /// notified.
        /// </summary>
        public bool _SettingEnabled;

        private bool _ConnectedEnabled;

        private bool _IsConnected;

        private bool _SavePopupOpen;

        private bool _LoadPopupOpen;

        /// <summary>
        /// Public backing fields for SaveEnabled and LoadEnabled; setting them directly skips the
        /// change notification that the properties raise.
        /// </summary>
        public bool _SaveEnabled;

        public bool _LoadEnabled;

        private bool _MobileOn;

        private bool _MobileEnabled;

        private bool _ExportPopupOpen;

        /// <summary>
        /// Public backing field; the ExportEnabled property is the path that notifies bindings.
        /// </summary>
        public bool _ExportEnabled;

        private bool _NotificationsAvailable;

        /// <summary>
        /// Public backing field for NotificationsEnabled; assigning the field directly skips the
        /// notification.
        /// </summary>
        public bool _NotificationsEnabled;

        /// <summary>
        /// Defaults to true, so the pause item added by the constructor stays in the settings menu
        /// until IsShowPauseInstrument is set to false.
        /// </summary>
        public bool _IsShowPauseInstrument = true;

        private ObservableCollection<BottomRibbonMenuItemViewModel> _SaveMenuItems;

        private ObservableCollection<BottomRibbonMenuItemViewModel> _LoadMenuItems;

        private bool _NotificationPopupOpen;

        /// <summary>
        /// Kept as fields so their text and tooltip can be rewritten later, for instance when
        /// switching between pause and resume, and so the pause item can be found and removed from
        /// SettingsMenuItems.
        /// </summary>
        public BottomRibbonMenuItemViewModel PauseInstrumentCommunicationGearMenuItem;

        /// <summary>
        /// Added to the settings menu by the constructor after the pause item; its text is
        /// refreshed by UpdateDefaultTooltips.
        /// </summary>
        public BottomRibbonMenuItemViewModel customSettingsAboutMenuItem;

        /// <summary>
        /// The single default entries of the save and load menus; while either list holds only this
        /// one item, opening it runs the state action directly instead of showing a popup.
        /// </summary>
        public BottomRibbonMenuItemViewModel SaveStateMenuItem;

        public BottomRibbonMenuItemViewModel LoadStateMenuItem;

        /// <summary>
        /// Used only in HandleToggleFilterCommand, where it is held across the loop that re-applies
        /// visibility to every notification.
        /// </summary>
        private object NotificationsListLock = new object();

        /// <summary>
        /// Newest notification at index 0; the setter attaches the handler that applies the filter
        /// flags to incoming items and refreshes NotificationNumber.
        /// </summary>
        private ObservableCollection<NotificationMessageModel> _NotificationsList;

        /// <summary>
        /// Shared by both places that decide visibility: the handler for newly added notifications
        /// and HandleToggleFilterCommand.
        /// </summary>
        private NotificationsFilterFlags _FilterFlags;

        private ObservableCollection<BottomRibbonMenuItemViewModel> _SettingsMenuItems;

        private bool _SettingsMenuOpen;

        private string _ConnectedToolTip;

        private string _DisconnectedToolTip;

        private string _PausePlayToolTip;

        private string _SettingsToolTip;

        private string _ExportToolTip;

        private string _SaveStateToolTip;

        private string _LoadStateToolTip;

        private string _MobileToolTip;

        private string _NotificationToolTip;

        private string _ClipboardExportToolTip;

        private string _FileExportToolTip;

        private string _HDF5ExportToolTip;

        private string _MatlabExportToolTip;

        private string _ADSExportToolTip;

        private string _ExcelExportToolTip;

        private string _WordExportToolTip;

        private string _CSVExportToolTip;

        private string _ScreenShot_EmailToolTip;

        private string _Screenshot_WordExportToolTip;

        private string _AutomationIndicatorTooltip;

        private string _MidasExportToolTip;

        private ICommand _PausePlayCommand;

        private ICommand _PauseInstrumentCommunicationCommand;

        private ICommand _DoExportCommand;

        private ICommand _AboutBoxCommand;

        private ICommand _OpenExportCommand;

        private ICommand _MobileToggleCommand;

        private ICommand _OpenSaveCommand;

        private ICommand _SaveStateCommand;

        private ICommand _OpenLoadCommand;

        private ICommand _LoadStateCommand;

        private ICommand _NotificationCommand;

        private ICommand _ClearNotificationsCommand;

        private ICommand _ToggleFilterCommand;

        private ICommand _SettingsMenuCommand;

        /// <summary>
        /// Remembers the last value passed to SetPauseInstrumentCommunicationGearMenuItemState, so
        /// UpdateDefaultTooltips can choose between the pause and resume wording.
        /// </summary>
        private bool isPaused;

        /// <summary>
        /// Collections and options are created through their properties, not the fields, so that
        /// the notification list gets its CollectionChanged handler and the export options get
        /// their PropertyChanged subscription before anything can add to them.
        /// </summary>
        public CommonBottomRibbonViewModel()
        {
            // Must come before any notification is added, since the setter attaches the handler
            // that sets visibility and updates the count.
            this.NotificationsList = new ObservableCollection<NotificationMessageModel>();
            // Created before any notification can arrive, because the CollectionChanged handler
            // reads these flags for every new item.
            this.FilterFlags = new NotificationsFilterFlags();
            // Goes through HandleVisibilityOptions, which raises the property twice, first as null
            // and then as the new instance.
            this.VisibilityOptions = new BottomRibbonVisibilityOptions();
            // Goes through HandleExportOptions; since the field is still null here, there is
            // nothing to unsubscribe and only the new subscription is made.
            this.ExportOptions = new BottomRibbonExportOptions();
            this.SaveMenuItems = new ObservableCollection<BottomRibbonMenuItemViewModel>();
            this.LoadMenuItems = new ObservableCollection<BottomRibbonMenuItemViewModel>();
            this.SettingsMenuItems = new ObservableCollection<BottomRibbonMenuItemViewModel>();

            // Subscribes to the instance created just above; a change reported by it makes the
            // handler swap in a clone and notify bindings.
            this._VisibilityOptions.PropertyChanged += new PropertyChangedEventHandler(this.BottomRibbonVisibilityOptions_PropertyChanged);
            // Every ribbon area starts enabled and the connection indicator starts as connected,
            // so ConnectDisconnectToolTip initially yields the connected text.
            this.PlayPauseEnabled = true;
            this.IsConnected = true;
            this.ConnectedEnabled = true;
            this.ExportEnabled = true;
            this.SaveEnabled = true;
            this.LoadEnabled = true;
            this.MobileEnabled = true;
            this.NotificationsEnabled = true;
            this.SettingEnabled = true;
            //ToolTips
            this.ConnectedToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIBottomRibbonConnected");
            this.DisconnectedToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIBottomRibbonDisconnected");
            this.PausePlayToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIBottomRibbonPausePlay");
            this.SaveStateToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUISaveStateToolTip");
            this.LoadStateToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUILoadStateToolTip");
            this.ExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIExportToolTip");
            this.MobileToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIAppMobileToolTip");
            this.NotificationToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUINotificationToolTip");
            this.ClipboardExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIClipboardExportToolTip");
            this.FileExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIFileExportToolTip");
            this.HDF5ExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIHDF5ExportToolTip");
            this.MatlabExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIMatlabExportToolTip");
            this.ExcelExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIExcelExportToolTip");
            this.WordExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWordExportToolTip");
            this.CSVExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUICSVExportToolTip");
            this.MidasExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIMidasExportToolTip");
            this.ScreenShot_EmailToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIScreenShot_EmailToolTip");
            this.Screenshot_WordExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIScreenShot_WordToolTip");
            this.SettingsToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIApplicationSettingsToolTip");
            this.AutomationIndicatorTooltip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIAutomationIndicatorToolTip");
            this.ADSExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIADSExportToolTip");


            //Save Menu
            this.SaveStateMenuItem = new BottomRibbonMenuItemViewModel(CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconSaveInstrumentState"), this.SaveStateCommand, true);
            // Reading SaveStateCommand and LoadStateCommand here creates and caches those
            // commands, so each menu item holds the same instance that the properties return
            // later.
            this.LoadStateMenuItem = new BottomRibbonMenuItemViewModel(CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconLoadInstrumentState"), this.LoadStateCommand, true);

            // Each list now holds exactly one item, which is what SaveOpenClicked and
            // LoadOpenClicked test to skip the popup.
            this.SaveMenuItems.Add(this.SaveStateMenuItem);
            this.LoadMenuItems.Add(this.LoadStateMenuItem);

            // Starts with the pause wording because isPaused is false at construction;
            // SetPauseInstrumentCommunicationGearMenuItemState switches it to the resume wording.
            this.PauseInstrumentCommunicationGearMenuItem = new BottomRibbonMenuItemViewModel(CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconPauseInstrumentCommunication"), CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconPauseInstrumentCommunicationToolTip"), this.PauseInstrumentCommunicationCommand, true);
            this.SettingsMenuItems.Add(this.PauseInstrumentCommunicationGearMenuItem);

            // Added after the pause item, so the settings menu starts as pause then about;
            // InsertToSettingsMenuItems puts later items above both.
            this.customSettingsAboutMenuItem = new BottomRibbonMenuItemViewModel(CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconAbout"), this.AboutBoxCommand, true);
            this.SettingsMenuItems.Add(this.customSettingsAboutMenuItem);
        }

        /// <summary>
        /// Re-reads every tooltip and the gear menu texts from the string provider, for use after
        /// the language changes. Each assignment goes through its property setter, so bound
        /// controls pick up the new text one property at a time.
        /// </summary>
        public void UpdateDefaultTooltips()
        {
            //gear
            this.ConnectedToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIBottomRibbonConnected");
            this.DisconnectedToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIBottomRibbonDisconnected");
            this.PausePlayToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIBottomRibbonPausePlay");
            this.SaveStateToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUISaveStateToolTip");
            this.LoadStateToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUILoadStateToolTip");
            this.ExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIExportToolTip");
            this.MobileToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIAppMobileToolTip");
            this.NotificationToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUINotificationToolTip");
            this.ClipboardExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIClipboardExportToolTip");
            this.FileExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIFileExportToolTip");
            this.HDF5ExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIHDF5ExportToolTip");
            this.MatlabExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIMatlabExportToolTip");
            this.ExcelExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIExcelExportToolTip");
            this.WordExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWordExportToolTip");
            this.CSVExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUICSVExportToolTip");
            this.MidasExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIMidasExportToolTip");
            this.ScreenShot_EmailToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIScreenShot_EmailToolTip");
            this.Screenshot_WordExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIScreenShot_WordToolTip");
            this.SettingsToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIApplicationSettingsToolTip");
            this.AutomationIndicatorTooltip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIAutomationIndicatorToolTip");
            this.ADSExportToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIADSExportToolTip");

            // The menu items hold their own copies of the text, so they have to be set again
            // explicitly; refreshing the tooltip properties alone does not reach them.
            this.SaveStateMenuItem.MenuItemText = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconSaveInstrumentState");
            this.customSettingsAboutMenuItem.MenuItemText = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconAbout");
            // Uses the stored isPaused flag so a language refresh keeps the current pause or
            // resume wording. For example, after
            // SetPauseInstrumentCommunicationGearMenuItemState(true) the item shows the resume
            // text and keeps showing it after this call.
            if (!isPaused)
            {
                this.PauseInstrumentCommunicationGearMenuItem.MenuItemText = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconPauseInstrumentCommunication");
                this.PauseInstrumentCommunicationGearMenuItem.MenuItemToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconPauseInstrumentCommunicationToolTip");
            }
            else
            {
                this.PauseInstrumentCommunicationGearMenuItem.MenuItemText = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconResumeInstrumentCommunication");
                this.PauseInstrumentCommunicationGearMenuItem.MenuItemToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconResumeInstrumentCommunicationToolTip");
            }
        }

        /// <summary>
        /// Computed label getters read the string provider every time, so they need no new values,
        /// only a change notification that makes bindings call their getters again.
        /// </summary>
        public void UpdateLocalizationStrings()
        {

            // Announces the three labels by name before the blanket notification below.
            this.RaiseChanged<string>((() => this.StopString));
            this.RaiseChanged<string>((() => this.PlayString));
            this.RaiseChanged<string>((() => this.ExportString));

            // force re-evaluation of any bindings.
            //      Otherwise, localization strings in thise class will not refresh until They Are Modified.
            //          This behavior was noticed when changing Hardware Language from jp-JP to en-US under Windows Settings, Time & Language, Region.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Implemented by the derived ribbon. The command handlers below route each button here, in
        /// most cases with nothing else around the call; the pause, clear and export paths also
        /// close their menu or popup.
        /// </summary>
        public abstract void HandleAboutBoxCommand();
        public abstract void NotificationClicked();
        public abstract void PauseInstrumentCommunicationClicked();
        public abstract void LoadStateClicked();
        public abstract void SaveStateClicked();
        public abstract void ToggleMobileClicked();
        /// <summary>
        /// Receives the parsed result of an export command; for a cancel both arguments are None.
        /// </summary>
        public abstract void ExportExecuted(BenchInteropExportOptions exportType, BenchInteropExportTargets exportDestination);
        public abstract void ExportOpenClicked();
        /// <summary>
        /// Called by PausePlayCommand with no argument; any play or pause state lives in the
        /// derived class.
        /// </summary>
        public abstract void PlayPauseClicked();
        public abstract void ClearNotificationsClicked();

        /// <summary>
        /// Stores the flag before rewriting the item, so a later UpdateDefaultTooltips chooses the
        /// same wording. True selects the resume text and tooltip, false the pause text and
        /// tooltip.
        /// </summary>
        public void SetPauseInstrumentCommunicationGearMenuItemState(bool isPause)
        {
            isPaused = isPause;
            if (!isPause)
            {
                this.PauseInstrumentCommunicationGearMenuItem.MenuItemText = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconPauseInstrumentCommunication");
                this.PauseInstrumentCommunicationGearMenuItem.MenuItemToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconPauseInstrumentCommunicationToolTip");
            }
            else
            {
                this.PauseInstrumentCommunicationGearMenuItem.MenuItemText = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconResumeInstrumentCommunication");
                this.PauseInstrumentCommunicationGearMenuItem.MenuItemToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconResumeInstrumentCommunicationToolTip");
            }
        }
        public GenericBenchInstrumentViewModel InstrumentDataContext
        {
            get
            {
                return this._InstrumentDataContext;
            }
            set
            {
                this._InstrumentDataContext = value;
                this.RaiseChanged<GenericBenchInstrumentViewModel>((() => this.InstrumentDataContext));
            }
        }

        /// <summary>
        /// The setter does not assign the field itself; HandleExportOptions moves the
        /// PropertyChanged subscription to the new instance and then notifies bindings.
        /// </summary>
        public BottomRibbonExportOptions ExportOptions
        {
            get
            {
                return this._ExportOptions;
            }
            set
            {
                this.HandleExportOptions(value);
            }
        }

        /// <summary>
        /// The setter goes through HandleVisibilityOptions, which announces null before the new
        /// value.
        /// </summary>
        public BottomRibbonVisibilityOptions VisibilityOptions
        {
            get
            {
                return this._VisibilityOptions;
            }
            set
            {
                this.HandleVisibilityOptions(value);
            }
        }

        public bool ShowCompactView
        {
            get
            {
                return this._ShowCompactView;
            }
            set
            {
                this._ShowCompactView = value;
                this.RaiseChanged<bool>((() => this.ShowCompactView));
            }
        }

        public BenchVueAutomationProperty StateAutomationPayload
        {
            get
            {
                return this._StateAutomationPayload;
            }
            set
            {
                this._StateAutomationPayload = value;
                this.RaiseChanged<BenchVueAutomationProperty>((() => this.StateAutomationPayload));
            }
        }

        public BenchVueAutomationProperty DatalogAutomationPayload
        {
            get
            {
                return this._DatalogAutomationPayload;
            }
            set
            {
                this._DatalogAutomationPayload = value;
                this.RaiseChanged<BenchVueAutomationProperty>((() => this.DatalogAutomationPayload));
            }
        }

        public BenchVueAutomationProperty ExportAutomationPayload
        {
            get
            {
                return this._ExportAutomationPayload;
            }
            set
            {
                this._ExportAutomationPayload = value;
                this.RaiseChanged<BenchVueAutomationProperty>((() => this.ExportAutomationPayload));
            }
        }

        public bool AutomationDesignMode
        {
            get
            {
                return this._AutomationDesignMode;
            }
            set
            {
                this._AutomationDesignMode = value;
                this.RaiseChanged<bool>((() => this.AutomationDesignMode));
            }
        }

        public bool AutomationPlayDesignMode
        {
            get
            {
                return this._AutomationPlayDesignMode;
            }
            set
            {
                this._AutomationPlayDesignMode = value;
                this.RaiseChanged<bool>((() => this.AutomationPlayDesignMode));
            }
        }

        public bool PlayShowing
        {
            get
            {
                return this._PlayShowing;
            }
            set
            {
                this._PlayShowing = value;
                this.RaiseChanged<bool>((() => this.PlayShowing));
            }
        }

        public bool PlayPauseEnabled
        {
            get
            {
                return this._PlayPauseEnabled;
            }
            set
            {
                this._PlayPauseEnabled = value;
                this.RaiseChanged<bool>((() => this.PlayPauseEnabled));
            }
        }

        public bool AutomationVisible
        {
            get
            {
                return this._AutomationVisible;
            }
            set
            {
                this._AutomationVisible = value;
                this.RaiseChanged<bool>((() => this.AutomationVisible));
            }
        }
        public bool AppStateEnabled
        {
            get
            {
                return this._AppStateEnabled;
            }
            set
            {
                this._AppStateEnabled = value;
                this.RaiseChanged<bool>((() => this.AppStateEnabled));
            }
        }

        public bool SettingEnabled
        {
            get
            {
                return this._SettingEnabled;
            }
            set
            {
                this._SettingEnabled = value;
                this.RaiseChanged<bool>((() => this.SettingEnabled));
            }
        }

        public bool ConnectedEnabled
        {
            get
            {
                return this._ConnectedEnabled;
            }
            set
            {
                this._ConnectedEnabled = value;
                this.RaiseChanged<bool>((() => this.ConnectedEnabled));
            }
        }

        /// <summary>
        /// Drives the connection indicator and also selects which tooltip ConnectDisconnectToolTip
        /// returns.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this._IsConnected;
            }
            set
            {
                this._IsConnected = value;
                this.RaiseChanged<bool>((() => this.IsConnected));
                // ConnectDisconnectToolTip has no setter, so this is where its bindings learn that
                // the chosen text may have changed.
                this.RaiseChanged<string>((() => this.ConnectDisconnectToolTip));
            }
        }
        /// <summary>
        /// Hides the pause-communication entry by taking it out of SettingsMenuItems. Only a false
        /// value changes the menu; the flag itself is stored and announced for either value.
        /// </summary>
        public bool IsShowPauseInstrument
        {
            get
            {
                return this._IsShowPauseInstrument;
            }
            set
            {
                this._IsShowPauseInstrument = value;
                if (!value)
                {
                    // The membership check keeps the removal a no-op when the item has already
                    // been removed, for example when false is set twice in a row.
                    if (this.PauseInstrumentCommunicationGearMenuItem != null && this.SettingsMenuItems.IndexOf(this.PauseInstrumentCommunicationGearMenuItem) >= 0)
                        this.SettingsMenuItems.Remove(this.PauseInstrumentCommunicationGearMenuItem);
                }                
                this.RaiseChanged<bool>((() => this.IsShowPauseInstrument));
            }
        }

        public bool SavePopupOpen
        {
            get
            {
                return this._SavePopupOpen;
            }
            set
            {
                this._SavePopupOpen = value;
                this.RaiseChanged<bool>((() => this.SavePopupOpen));
            }
        }

        public bool LoadPopupOpen
        {
            get
            {
                return this._LoadPopupOpen;
            }
            set
            {
                this._LoadPopupOpen = value;
                this.RaiseChanged<bool>((() => this.LoadPopupOpen));
            }
        }

        public bool SaveEnabled
        {
            get
            {
                return this._SaveEnabled;
            }
            set
            {
                this._SaveEnabled = value;
                this.RaiseChanged<bool>((() => this.SaveEnabled));
            }
        }

        public bool LoadEnabled
        {
            get
            {
                return this._LoadEnabled;
            }
            set
            {
                this._LoadEnabled = value;
                this.RaiseChanged<bool>((() => this.LoadEnabled));
            }
        }

        /// <summary>
        /// Gets or sets Mobile State Gear indicator State
        /// </summary>
        public bool MobileOn
        {
            get
            {
                return this._MobileOn;
            }
            set
            {
                this._MobileOn = value;
                this.RaiseChanged<bool>((() => this.MobileOn));
            }
        }


        /// <summary>
        /// Gets or sets Mobile State Gear indicator Enabled
        /// </summary>
        public bool MobileEnabled
        {
            get
            {
                return this._MobileEnabled;
            }
            set
            {
                this._MobileEnabled = value;
                this.RaiseChanged<bool>((() => this.MobileEnabled));
            }
        }

        public bool ExportPopupOpen
        {
            get
            {
                return this._ExportPopupOpen;
            }
            set
            {
                this._ExportPopupOpen = value;
                this.RaiseChanged<bool>((() => this.ExportPopupOpen));
            }
        }

        public bool ExportEnabled
        {
            get
            {
                return this._ExportEnabled;
            }
            set
            {
                this._ExportEnabled = value;
                this.RaiseChanged<bool>((() => this.ExportEnabled));
            }
        }

        /// <summary>
        /// Gets or sets Notification indicator.
        /// </summary>
        public bool NotificationsAvailable
        {
            get
            {
                return this._NotificationsAvailable;
            }
            set
            {
                this._NotificationsAvailable = value;
                this.RaiseChanged<bool>((() => this.NotificationsAvailable));
            }
        }

        public bool NotificationsEnabled
        {
            get
            {
                return this._NotificationsEnabled;
            }
            set
            {
                this._NotificationsEnabled = value;
                this.RaiseChanged<bool>((() => this.NotificationsEnabled));
            }
        }

        /// <summary>
        /// Starts with SaveStateMenuItem; the item count decides whether opening save shows a popup
        /// or saves at once.
        /// </summary>
        public ObservableCollection<BottomRibbonMenuItemViewModel> SaveMenuItems
        {
            get
            {
                return this._SaveMenuItems;
            }
            set
            {
                this._SaveMenuItems = value;
                this.RaiseChanged<ObservableCollection<BottomRibbonMenuItemViewModel>>((() => this.SaveMenuItems));
            }
        }

        public ObservableCollection<BottomRibbonMenuItemViewModel> LoadMenuItems
        {
            get
            {
                return this._LoadMenuItems;
            }
            set
            {
                this._LoadMenuItems = value;
                this.RaiseChanged<ObservableCollection<BottomRibbonMenuItemViewModel>>((() => this.LoadMenuItems));
            }
        }

        /// <summary>
        /// New items go to index 0, above the default save entry, and a second item makes
        /// SaveOpenClicked open the popup instead of saving directly.
        /// </summary>
        public void InsertToSaveMenuItems(BottomRibbonMenuItemViewModel newViewModel)
        {
            this.SaveMenuItems.Insert(0, newViewModel);
        }

        /// <summary>
        /// Inserts above the default load entry; with two or more items LoadOpenClicked opens the
        /// popup.
        /// </summary>
        public void InsertToLoadMenuItems(BottomRibbonMenuItemViewModel newViewModel)
        {
            this.LoadMenuItems.Insert(0, newViewModel);
        }


        /// <summary>
        /// Count shown on the notification badge, capped for display: 1200 entries read as 999, 42
        /// read as 42, and a null list reads as 0.
        /// </summary>
        public int NotificationNumber
        {
            get
            {
                // Read-only, so it is refreshed by the CollectionChanged handler raising it after
                // each change to the list.
                return this.NotificationsList == null ? 0 : this.NotificationsList.Count > 999 ? 999 : this.NotificationsList.Count;
            }
        }

        public bool NotificationPopupOpen
        {
            get
            {
                return this._NotificationPopupOpen;
            }
            set
            {
                this._NotificationPopupOpen = value;
                this.RaiseChanged<bool>((() => this.NotificationPopupOpen));
            }
        }

        /// <summary>
        /// Replacing the list attaches the filter and count handler to the new collection before
        /// bindings are told about it.
        /// </summary>
        public ObservableCollection<NotificationMessageModel> NotificationsList
        {
            get
            {
                return this._NotificationsList;
            }
            set
            {
                this._NotificationsList = value;
                // Without this handler, new items would keep whatever IsVisible they arrived with
                // and the badge count would not update.
                this._NotificationsList.CollectionChanged += this._NotificationsList_CollectionChanged;
                this.RaiseChanged<ObservableCollection<NotificationMessageModel>>((() => this.NotificationsList));
            }
        }

        /// <summary>
        /// Puts the newest notification first, keeps the list bounded and lights the notification
        /// indicator.
        /// </summary>
        public void AddNotification(NotificationMessageModel model)
        {
            // Triggers CollectionChanged, which sets the new item's visibility from the filter
            // flags and refreshes NotificationNumber before the trim below runs.
            this.NotificationsList.Insert(0, model);

            // Trims the oldest entry once the insert reaches 100. With 99 entries the insert makes
            // 100, the last one is removed, and 99 remain, so this path never leaves more than 99.
            if (this.NotificationsList.Count >= 100)
            {
                this.NotificationsList.Remove(this.NotificationsList[this.NotificationsList.Count - 1]);
            }
            // Set on every add and never cleared in this class; clearing it is left to other code.
            this.NotificationsAvailable = true;
        }

        /// <summary>
        /// Runs for every change to the notification list, including removals and clears, which is
        /// why the count is raised outside the NewItems check.
        /// </summary>
        private void _NotificationsList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for removals, resets and clears, so only inserted or replacing
            // items get their visibility set.
            if (e.NewItems != null)
            {
                foreach (NotificationMessageModel newNotification in e.NewItems)
                {
                    // A severity other than message, warning or error matches no case, and that
                    // item's IsVisible is left as it arrived.
                    switch (newNotification.Severity)
                    {
                        case CommonErrorSeverity.Message:
                            newNotification.IsVisible = this.FilterFlags.ShowMessages;
                            break;

                        case CommonErrorSeverity.Warning:
                            newNotification.IsVisible = this.FilterFlags.ShowWarnings;
                            break;

                        case CommonErrorSeverity.Error:
                            newNotification.IsVisible = this.FilterFlags.ShowErrors;
                            break;
                    }
                }
            }

            // Raised even when nothing was added, so a removal or a clear also updates the badge.
            this.RaiseChanged<int>((() => this.NotificationNumber));
        }

        /// <summary>
        /// The setter announces a new flags object; toggles change the same object in place and are
        /// announced separately in HandleToggleFilterCommand.
        /// </summary>
        public NotificationsFilterFlags FilterFlags
        {
            get
            {
                return this._FilterFlags;
            }
            set
            {
                this._FilterFlags = value;
                this.RaiseChanged<NotificationsFilterFlags>(() => this.FilterFlags);
            }
        }

        /// <summary>
        /// Built by the constructor with the pause item and the about item; IsShowPauseInstrument
        /// can remove the pause item.
        /// </summary>
        public ObservableCollection<BottomRibbonMenuItemViewModel> SettingsMenuItems
        {
            get
            {
                return this._SettingsMenuItems;
            }
            set
            {
                this._SettingsMenuItems = value;
                this.RaiseChanged<ObservableCollection<BottomRibbonMenuItemViewModel>>((() => this.SettingsMenuItems));
            }
        }

        /// <summary>
        /// Index 0 places each new item above everything already there, so the last inserted item
        /// ends up on top.
        /// </summary>
        public void InsertToSettingsMenuItems(BottomRibbonMenuItemViewModel newViewModel)
        {
            this.SettingsMenuItems.Insert(0, newViewModel);
        }


        /// <summary>
        /// Toggled by SettingsMenuCommand and forced closed after the pause-communication action.
        /// </summary>
        public bool SettingsMenuOpen
        {
            get
            {
                return this._SettingsMenuOpen;
            }
            set
            {
                this._SettingsMenuOpen = value;
                this.RaiseChanged<bool>((() => this.SettingsMenuOpen));
            }
        }

        public string ConnectedToolTip
        {
            get
            {
                return this._ConnectedToolTip;
            }
            set
            {
                this._ConnectedToolTip = value;
                this.RaiseChanged<string>((() => this.ConnectedToolTip));
            }
        }

        public string DisconnectedToolTip
        {
            get
            {
                return this._DisconnectedToolTip;
            }
            set
            {
                this._DisconnectedToolTip = value;
                this.RaiseChanged<string>((() => this.DisconnectedToolTip));
            }
        }

        /// <summary>
        /// Derived from IsConnected: true yields ConnectedToolTip and false yields
        /// DisconnectedToolTip. It is announced only from the IsConnected setter.
        /// </summary>
        public string ConnectDisconnectToolTip
        {
            get
            {
                return this._IsConnected ? this._ConnectedToolTip : this._DisconnectedToolTip;
            }
        }

        public string PausePlayToolTip
        {
            get
            {
                return this._PausePlayToolTip;
            }
            set
            {
                this._PausePlayToolTip = value;
                this.RaiseChanged<string>((() => this.PausePlayToolTip));
            }
        }

        public string SettingsToolTip
        {
            get
            {
                return this._SettingsToolTip;
            }
            set
            {
                this._SettingsToolTip = value;
                this.RaiseChanged<string>((() => this.SettingsToolTip));
            }
        }

        public string ExportToolTip
        {
            get
            {
                return this._ExportToolTip;
            }
            set
            {
                this._ExportToolTip = value;
                this.RaiseChanged<string>((() => this.ExportToolTip));
            }
        }

        public string SaveStateToolTip
        {
            get
            {
                return this._SaveStateToolTip;
            }
            set
            {
                this._SaveStateToolTip = value;
                this.RaiseChanged<string>((() => this.SaveStateToolTip));
            }
        }

        public string LoadStateToolTip
        {
            get
            {
                return this._LoadStateToolTip;
            }
            set
            {
                this._LoadStateToolTip = value;
                this.RaiseChanged<string>((() => this.LoadStateToolTip));
            }
        }

        public string MobileToolTip
        {
            get
            {
                return this._MobileToolTip;
            }
            set
            {
                this._MobileToolTip = value;
                this.RaiseChanged<string>((() => this.MobileToolTip));
            }
        }

        public string NotificationToolTip
        {
            get
            {
                return this._NotificationToolTip;
            }
            set
            {
                this._NotificationToolTip = value;
                this.RaiseChanged<string>((() => this.NotificationToolTip));
            }
        }

        public string ClipboardExportToolTip
        {
            get
            {
                return this._ClipboardExportToolTip;
            }
            set
            {
                this._ClipboardExportToolTip = value;
                this.RaiseChanged<string>((() => this.ClipboardExportToolTip));
            }
        }

        public string FileExportToolTip
        {
            get
            {
                return this._FileExportToolTip;
            }
            set
            {
                this._FileExportToolTip = value;
                this.RaiseChanged<string>((() => this.FileExportToolTip));
            }
        }

        public string HDF5ExportToolTip
        {
            get
            {
                return this._HDF5ExportToolTip;
            }
            set
            {
                this._HDF5ExportToolTip = value;
                this.RaiseChanged<string>((() => this.HDF5ExportToolTip));
            }
        }

        public string MatlabExportToolTip
        {
            get
            {
                return this._MatlabExportToolTip;
            }
            set
            {
                this._MatlabExportToolTip = value;
                this.RaiseChanged<string>((() => this.MatlabExportToolTip));
            }
        }

        public string ADSExportToolTip
        {
            get
            {
                return this._ADSExportToolTip;
            }
            set
            {
                this._ADSExportToolTip = value;
                this.RaiseChanged<string>((() => this.ADSExportToolTip));
            }
        }

        public string ExcelExportToolTip
        {
            get
            {
                return this._ExcelExportToolTip;
            }
            set
            {
                this._ExcelExportToolTip = value;
                this.RaiseChanged<string>((() => this.ExcelExportToolTip));
            }
        }

        public string WordExportToolTip
        {
            get
            {
                return this._WordExportToolTip;
            }
            set
            {
                this._WordExportToolTip = value;
                this.RaiseChanged<string>((() => this.WordExportToolTip));
            }
        }

        public string CSVExportToolTip
        {
            get
            {
                return this._CSVExportToolTip;
            }
            set
            {
                this._CSVExportToolTip = value;
                this.RaiseChanged<string>((() => this.CSVExportToolTip));
            }
        }

        public string ScreenShot_EmailToolTip
        {
            get
            {
                return this._ScreenShot_EmailToolTip;
            }
            set
            {
                this._ScreenShot_EmailToolTip = value;
                this.RaiseChanged<string>((() => this.ScreenShot_EmailToolTip));
            }
        }

        public string Screenshot_WordExportToolTip
        {
            get
            {
                return this._Screenshot_WordExportToolTip;
            }
            set
            {
                this._Screenshot_WordExportToolTip = value;
                this.RaiseChanged<string>((() => this.Screenshot_WordExportToolTip));
            }
        }

        public string AutomationIndicatorTooltip
        {
            get
            {
                return this._AutomationIndicatorTooltip;
            }
            set
            {
                this._AutomationIndicatorTooltip = value;
                this.RaiseChanged<string>((() => this.AutomationIndicatorTooltip));
            }
        }

        public string MidasExportToolTip
        {
            get
            {
                return this._MidasExportToolTip;
            }
            set
            {
                this._MidasExportToolTip = value;
                this.RaiseChanged<string>((() => this.MidasExportToolTip));
            }
        }
        
        /// <summary>
        /// The label getters from here on look the text up on each read, so after a language change
        /// they only need a change notification, which UpdateLocalizationStrings provides.
        /// </summary>
        public string StopString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIBottomRibbonStop");
            }
        }

        /// <summary>
        /// Virtual so a derived ribbon can supply its own play label; UpdateLocalizationStrings
        /// still raises it by name.
        /// </summary>
        public virtual string PlayString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIBottomRibbonPlay");
            }
        }

        public string ExportString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIBottomRibbonExport");
            }
        }

        public string FilterString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("LBL_Filter");
            }
        }

        public string ErrorString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("LBL_Errors");
            }
        }

        public string WarningString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("LBL_Warnings");
            }
        }

        public string MessageString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("LBL_Messages");
            }
        }

        public string ClearString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("LBL_Clear");
            }
        }

        /// <summary>
        /// Comes from a static resource class instead of the string provider used by the other
        /// labels.
        /// </summary>
        public string AppStateFileString
        {
            get
            {
                return CommonStrings.AutomationAppStateFile;
            }
        }

        /// <summary>
        /// Each command is created on first read and cached, so every read returns the same
        /// instance, and bindings and menu items share it.
        /// </summary>
        public ICommand PausePlayCommand
        {
            get
            {
                if (this._PausePlayCommand == null)
                {
                    // The command parameter is ignored; only the export and filter commands pass
                    // their parameter on.
                    this._PausePlayCommand = new RelayCommand(param => this.HandlePlayPauseCommandCommand());
                }
                return this._PausePlayCommand;
            }
        }

        public ICommand PauseInstrumentCommunicationCommand
        {
            get
            {
                if (this._PauseInstrumentCommunicationCommand == null)
                {
                    this._PauseInstrumentCommunicationCommand = new RelayCommand(param => this.HandlePauseInstrumentCommunicationClickCommand());
                }
                return this._PauseInstrumentCommunicationCommand;
            }
        }

        /// <summary>
        /// Expects a string parameter of the form type_destination, parsed in
        /// HandleDoExportCommandCommand.
        /// </summary>
        public ICommand DoExportCommand
        {
            get
            {
                if (this._DoExportCommand == null)
                {
                    this._DoExportCommand = new RelayCommand(param => this.HandleDoExportCommandCommand(param));
                }
                return this._DoExportCommand;
            }
        }

        public ICommand AboutBoxCommand
        {
            get
            {
                if (this._AboutBoxCommand == null)
                {
                    this._AboutBoxCommand = new RelayCommand(param => this.HandleAboutBoxCommand());
                }
                return this._AboutBoxCommand;
            }
        }

        public ICommand OpenExportCommand
        {
            get
            {
                if (this._OpenExportCommand == null)
                {
                    this._OpenExportCommand = new RelayCommand(param => this.HandleOpenExportCommand());
                }
                return this._OpenExportCommand;
            }
        }

        public ICommand MobileToggleCommand
        {
            get
            {
                if (this._MobileToggleCommand == null)
                {
                    this._MobileToggleCommand = new RelayCommand(param => this.HandleToggleMobileCommand());
                }
                return this._MobileToggleCommand;
            }
        }


        public ICommand OpenSaveCommand
        {
            get
            {
                if (this._OpenSaveCommand == null)
                {
                    this._OpenSaveCommand = new RelayCommand(param => this.HandleOpenSaveCommand());
                }
                return this._OpenSaveCommand;
            }
        }

        public ICommand SaveStateCommand
        {
            get
            {
                if (this._SaveStateCommand == null)
                {
                    this._SaveStateCommand = new RelayCommand(param => this.HandleSaveStateCommand());
                }
                return this._SaveStateCommand;
            }
        }

        public ICommand OpenLoadCommand
        {
            get
            {
                if (this._OpenLoadCommand == null)
                {
                    this._OpenLoadCommand = new RelayCommand(param => this.HandleOpenLoadCommand());
                }
                return this._OpenLoadCommand;
            }
        }

        public ICommand LoadStateCommand
        {
            get
            {
                if (this._LoadStateCommand == null)
                {
                    this._LoadStateCommand = new RelayCommand(param => this.HandleLoadStateCommand());
                }
                return this._LoadStateCommand;
            }
        }

        public ICommand NotificationCommand
        {
            get
            {
                if (this._NotificationCommand == null)
                {
                    this._NotificationCommand = new RelayCommand(param => this.HandleNotificationClickCommand());
                }
                return this._NotificationCommand;
            }
        }

        public ICommand ClearNotificationsCommand
        {
            get
            {
                if (this._ClearNotificationsCommand == null)
                {
                    this._ClearNotificationsCommand = new RelayCommand(param => this.HandleClearNotificationsCommand());
                }
                return this._ClearNotificationsCommand;
            }
        }

        /// <summary>
        /// Expects the parameter "Messages", "Warnings" or "Errors", matched case-sensitively in
        /// HandleToggleFilterCommand.
        /// </summary>
        public ICommand ToggleFilterCommand
        {
            get
            {
                if (this._ToggleFilterCommand == null)
                {
                    this._ToggleFilterCommand = new RelayCommand(param => this.HandleToggleFilterCommand(param));
                }
                return this._ToggleFilterCommand;
            }
        }

        public ICommand SettingsMenuCommand
        {
            get
            {
                if (this._SettingsMenuCommand == null)
                {
                    this._SettingsMenuCommand = new RelayCommand(param => this.HandleSettingsMenuCommand());
                }
                return this._SettingsMenuCommand;
            }
        }

        /// <summary>
        /// Public, so code outside the command can also open or close the settings menu; each call
        /// flips the current state.
        /// </summary>
        public void HandleSettingsMenuCommand()
        {
            this.SettingsMenuOpen = !this.SettingsMenuOpen;
        }

        private void HandleNotificationClickCommand()
        {
            this.NotificationClicked();
        }

        /// <summary>
        /// Closes the settings menu after the derived class has handled the click, so the menu does
        /// not stay open over the result.
        /// </summary>
        private void HandlePauseInstrumentCommunicationClickCommand()
        {
            PauseInstrumentCommunicationClicked();
            this.SettingsMenuOpen = false;
        }

        private void HandleLoadStateCommand()
        {
            LoadStateClicked();
        }

        private void HandleSaveStateCommand()
        {
            SaveStateClicked();
        }

        private void HandleToggleMobileCommand()
        {
            ToggleMobileClicked();
        }

        /// <summary>
        /// Closes the popup first, so it is shut for a cancel as well as for a real export. The
        /// parameter is split on '_' and each part is compared in lower case:
        /// "Screenshot_Clipboard" gives Screenshot and ClipBoard, "Data_CSV" gives Data and CSV.
        /// </summary>
        public void HandleDoExportCommandCommand(object param)
        {
            this.ExportPopupOpen = false;

            string[] exportArgs = (param as string).Split('_');

            BenchInteropExportOptions exportType = BenchInteropExportOptions.None;

            BenchInteropExportTargets exportDestination = BenchInteropExportTargets.None;

            // A first part of "cancel" reports None for both values and returns before the second
            // part is read, so a parameter of just "Cancel" is enough.
            if (exportArgs[0].ToLowerInvariant().Equals("cancel"))
            {
                ExportExecuted(exportType, exportDestination);
                return;
            }
            // A first part that matches none of these keeps the type at None while the destination
            // is still parsed below.
            if (exportArgs[0].ToLowerInvariant().Equals("screenshot"))
            {
                exportType = BenchInteropExportOptions.Screenshot;
            }
            else if (exportArgs[0].ToLowerInvariant().Equals("data"))
            {
                exportType = BenchInteropExportOptions.Data;
            }
            else if (exportArgs[0].ToLowerInvariant().Equals("measurements"))
            {
                exportType = BenchInteropExportOptions.Measurements;
            }

            // Destinations are tested in order; an unmatched second part leaves the destination at
            // None and the call below still happens.
            if (exportArgs[1].ToLowerInvariant().Equals("clipboard"))
            {
                exportDestination = BenchInteropExportTargets.ClipBoard;
            }
            else if (exportArgs[1].ToLowerInvariant().Equals("file"))
            {
                exportDestination = BenchInteropExportTargets.File;
            }
            else if (exportArgs[1].ToLowerInvariant().Equals("email"))
            {
                exportDestination = BenchInteropExportTargets.Email;
            }
            else if (exportArgs[1].ToLowerInvariant().Equals("excel"))
            {
                exportDestination = BenchInteropExportTargets.Excel;
            }
            else if (exportArgs[1].ToLowerInvariant().Equals("word"))
            {
                exportDestination = BenchInteropExportTargets.Word;
            }
            else if (exportArgs[1].ToLowerInvariant().Equals("csv"))
            {
                exportDestination = BenchInteropExportTargets.CSV;
            }
            else if (exportArgs[1].ToLowerInvariant().Equals("hdf5"))
            {
                exportDestination = BenchInteropExportTargets.HDF5;
            }
            else if (exportArgs[1].ToLowerInvariant().Equals("matlab"))
            {
                exportDestination = BenchInteropExportTargets.Matlab;
            }
            else if (exportArgs[1].ToLowerInvariant().Equals("ads"))
            {
                exportDestination = BenchInteropExportTargets.ADS;
            }
            else if (exportArgs[1].ToLowerInvariant().Equals("midas"))
            {
                exportDestination = BenchInteropExportTargets.Midas;
            }

            // Reached for every non-cancel request, even when either value stayed None.
            ExportExecuted(exportType, exportDestination);
        }

        /// <summary>
        /// Flips one filter flag, then re-applies visibility to every stored notification. Matching
        /// is case-sensitive, so "messages" flips nothing; even then the flags are announced and
        /// visibility is re-applied with the unchanged values.
        /// </summary>
        public void HandleToggleFilterCommand(object parameter)
        {
            // We are expecting this parameter to be a string.
            string type = parameter as string;

            // Each branch flips the current value, so pressing the same filter twice returns to
            // where it started.
            if (type.Equals("Messages"))
            {
                this.FilterFlags.ShowMessages = !this.FilterFlags.ShowMessages;
            }
            else if (type.Equals("Warnings"))
            {
                this.FilterFlags.ShowWarnings = !this.FilterFlags.ShowWarnings;
            }
            else if (type.Equals("Errors"))
            {
                this.FilterFlags.ShowErrors = !this.FilterFlags.ShowErrors;
            }

            // Handle the change in the filters.
            this.RaiseChanged<NotificationsFilterFlags>(() => this.FilterFlags);

            // lock across the whole loop.
            lock (this.NotificationsListLock)
            {
                // Uses the same severity rules as the handler for new items, so stored and newly
                // added notifications follow the same flags.
                foreach (NotificationMessageModel mymsg in this.NotificationsList)
                {
                    // Items whose severity is not one of these three keep their current
                    // visibility.
                    switch (mymsg.Severity)
                    {
                        case CommonErrorSeverity.Message:
                            mymsg.IsVisible = this.FilterFlags.ShowMessages;
                            break;

                        case CommonErrorSeverity.Warning:
                            mymsg.IsVisible = this.FilterFlags.ShowWarnings;
                            break;

                        case CommonErrorSeverity.Error:
                            mymsg.IsVisible = this.FilterFlags.ShowErrors;
                            break;
                    }
                }
            }
        }

        private void HandleOpenSaveCommand()
        {
            SaveOpenClicked();
        }


        private void HandleOpenLoadCommand()
        {
            LoadOpenClicked();
        }

        private void HandleOpenExportCommand()
        {
            ExportOpenClicked();
        }

        private void HandlePlayPauseCommandCommand()
        {
            PlayPauseClicked();
        }


        /// <summary>
        /// Closes the notification popup after the derived class has cleared the list.
        /// </summary>
        private void HandleClearNotificationsCommand()
        {
            ClearNotificationsClicked();
            NotificationPopupOpen = false;
        }

        /// <summary>
        /// With only the default save entry present there is nothing to choose from, so state is
        /// saved at once; two or more entries, for example after InsertToSaveMenuItems, open the
        /// popup instead.
        /// </summary>
        public virtual void SaveOpenClicked()
        {
            if (this.SaveMenuItems.Count == 1)
            {
                SaveStateClicked();
                return;
            }
            this.SavePopupOpen = true;
        }

        /// <summary>
        /// Same rule as saving: one item loads at once, more items open the load popup.
        /// </summary>
        public virtual void LoadOpenClicked()
        {
            if (this.LoadMenuItems.Count == 1)
            {
                LoadStateClicked();
                return;
            }
            this.LoadPopupOpen = true;
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old options object to the new one, so
        /// only the current instance drives updates. The new instance is assigned and subscribed
        /// before bindings are notified.
        /// </summary>
        private void HandleExportOptions(BottomRibbonExportOptions newValue)
        {
            // The field is null only on the first call from the constructor, and then there is
            // nothing to detach.
            if (this._ExportOptions != null)
            {
                // Removing with a fresh delegate works because delegates compare equal when they
                // share target and method.
                this._ExportOptions.PropertyChanged -= new PropertyChangedEventHandler(this._ExportOptions_PropertyChanged);
            }
            this._ExportOptions = newValue;
            this._ExportOptions.PropertyChanged += new PropertyChangedEventHandler(this._ExportOptions_PropertyChanged);
            this.RaiseChanged<BottomRibbonExportOptions>((() => this.ExportOptions));
        }

        /// <summary>
        /// Replaces the field with the object returned by Clone and raises ExportOptions, so
        /// bindings on the options object re-read it after one of its values changes.
        /// </summary>
        private void _ExportOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BottomRibbonExportOptions temp = this._ExportOptions.Clone();
            this._ExportOptions = temp;
            this.RaiseChanged<BottomRibbonExportOptions>((() => this.ExportOptions));
        }

        /// <summary>
        /// Announces null first and the new value second, so bindings see two changes and re-read
        /// the options even when the same instance is assigned again.
        /// </summary>
        private void HandleVisibilityOptions(BottomRibbonVisibilityOptions newValue)
        {
            this._VisibilityOptions = null;
            this.RaiseChanged<BottomRibbonVisibilityOptions>((() => this.VisibilityOptions));

            this._VisibilityOptions = newValue;
            this.RaiseChanged<BottomRibbonVisibilityOptions>((() => this.VisibilityOptions));
        }

        /// <summary>
        /// Swaps the field for the object returned by Clone and raises VisibilityOptions, so
        /// bindings re-evaluate after any single visibility flag changes.
        /// </summary>
        private void BottomRibbonVisibilityOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BottomRibbonVisibilityOptions temp = this._VisibilityOptions.Clone();
            this._VisibilityOptions = temp;
            this.RaiseChanged<BottomRibbonVisibilityOptions>((() => this.VisibilityOptions));
        }
    }
}
