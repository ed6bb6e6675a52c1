/*
 * A WPF user control that turns a set of boolean dependency properties and mouse events into named
 * visual states, plus a multi-value converter for three boolean bindings. Changes to the six
 * connection flags, or to the DataContext, call UpdateConnectionStatus, which reduces the flags to
 * one state name and applies it through VisualStateManager. IsSelected switches between Selected
 * and Unselected. Mouse enter, right-button press and leave move between MouseOver, RightClick and
 * Normal, with a short background delay before Normal so the pointer can cross onto the popup. The
 * field me holds the control that the delayed Normal transition targets.
 */
using Keysight.BenchVue.Common.Resources;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Data;
using System.Globalization;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for InstrumentDataTemplateIgnored2.xaml
    /// </summary>
    public partial class InstrumentDataTemplateIgnored2 : UserControl
    {
        public InstrumentDataTemplateIgnored2()
        {
            this.InitializeComponent();
            // Recomputes the connection state whenever the DataContext changes, in addition to the
            // per-flag callbacks, so the state follows a newly assigned data item.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(InstrumentDataTemplate_DataContextChanged);
        }

        void InstrumentDataTemplate_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.UpdateConnectionStatus();
        }



        #region Service Strings

        /// <summary>
        /// Each getter looks up localized text by key on every read and caches nothing, so the text
        /// reflects whatever the provider returns at binding time.
        /// </summary>
        public String SerialString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUISerial"); } }
        public String FirmwareString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIFirmware"); } }
        public String AutolaunchBenchApplicationString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIAutolaunchBenchApplication"); } }
        public String IgnoreString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIIgnore"); } }

        public String AliasString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIAlias"); } }
        public String ResourceDescriptorString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIResourceDescriptor"); } }

        public String SendDeviceClearString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUISendDeviceClear"); } }
        public String WebInterfaceString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWebInterface"); } }
        public String ProductWebpageString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIProductWebpage"); } }
        public String RefreshInstrumentString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIRefreshInstrument"); } }

        #endregion

        public bool ShowAutoStart
        {
            get { return (bool)GetValue(ShowAutoStartProperty); }
            set { SetValue(ShowAutoStartProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShowAutoStart.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowAutoStartProperty =
            DependencyProperty.Register("ShowAutoStart", typeof(bool), typeof(InstrumentDataTemplateIgnored2), new UIPropertyMetadata(false, new PropertyChangedCallback(HandleShowAutoStartChanged)));
        
        public static void HandleShowAutoStartChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

        }



        /// <summary>
        /// Defaults to false; the change callback applies Selected or Unselected immediately,
        /// independent of the connection state.
        /// </summary>
        public Boolean IsSelected
        {
            get { return (Boolean)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsSelected.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(Boolean), typeof(InstrumentDataTemplateIgnored2), new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsSelectedChanged)));

        public static void HandleIsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var instance = obj as InstrumentDataTemplateIgnored2 as InstrumentDataTemplateIgnored2;
            // Passes the control itself as the state target, which also seeds me if no mouse
            // handler has set it yet.
            instance.HandleSelectedChanged((Boolean)args.NewValue, instance);
        }

        /// <summary>
        /// Target of the delayed Normal transition in StartPopupCloser; assigned once by whichever
        /// of HandleSelectedChanged, mouse enter, right-click or mouse leave runs first, and never
        /// reset afterward.
        /// </summary>
        Control me = null;
        /// <summary>
        /// True while the pointer is over the control or its popup; written by UI-thread handlers
        /// and read by the background worker after its delay, which decides whether Normal is
        /// applied.
        /// </summary>
        Boolean _IsMouseOver = false;

        public Boolean IsAbleToConnect
        {
            get { return (Boolean)GetValue(IsAbleToConnectProperty); }
            set { SetValue(IsAbleToConnectProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsAbleToConnect.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsAbleToConnectProperty =
            DependencyProperty.Register("IsAbleToConnect", typeof(Boolean), typeof(InstrumentDataTemplateIgnored2), new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsAbleToConnectChanged)));

        /// <summary>
        /// This and the other connection-flag callbacks (IsIdentified, IsSupported,
        /// WasConnectionAttempted, IsConnecting, IsUnLicensed) only recompute the whole state, so
        /// the final state depends on all flags together rather than on which one changed.
        /// </summary>
        public static void HandleIsAbleToConnectChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var dt = obj as InstrumentDataTemplateIgnored2;
            dt.UpdateConnectionStatus();
        }

        public Boolean IsIdentified
        {
            get { return (Boolean)GetValue(IsIdentifiedProperty); }
            set { SetValue(IsIdentifiedProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsIdentified.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsIdentifiedProperty =
            DependencyProperty.Register("IsIdentified", typeof(Boolean), typeof(InstrumentDataTemplateIgnored2), new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsIdentifiedChanged)));

        public static void HandleIsIdentifiedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var dt = obj as InstrumentDataTemplateIgnored2;
            dt.UpdateConnectionStatus();
        }


        public Boolean IsSupported
        {
            get { return (Boolean)GetValue(IsSupportedProperty); }
            set { SetValue(IsSupportedProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsSupported.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsSupportedProperty =
            DependencyProperty.Register("IsSupported", typeof(Boolean), typeof(InstrumentDataTemplateIgnored2), new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsSupportedChanged)));

        public static void HandleIsSupportedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var dt = obj as InstrumentDataTemplateIgnored2;
            dt.UpdateConnectionStatus();
        }

        public Boolean WasConnectionAttempted
        {
            get { return (Boolean)GetValue(WasConnectionAttemptedProperty); }
            set { SetValue(WasConnectionAttemptedProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WasConnectionAttempted.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WasConnectionAttemptedProperty =
            DependencyProperty.Register("WasConnectionAttempted", typeof(Boolean), typeof(InstrumentDataTemplateIgnored2), new UIPropertyMetadata(false, new PropertyChangedCallback(HandleWasConnectionAttemptedChanged)));

        public static void HandleWasConnectionAttemptedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var dt = obj as InstrumentDataTemplateIgnored2;
            dt.UpdateConnectionStatus();
        }



        public Boolean IsConnecting
        {
            get { return (Boolean)GetValue(IsConnectingProperty); }
            set { SetValue(IsConnectingProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsConnecting.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsConnectingProperty =
            DependencyProperty.Register("IsConnecting", typeof(Boolean), typeof(InstrumentDataTemplateIgnored2), new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsConnectingChanged)));

        public static void HandleIsConnectingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var dt = obj as InstrumentDataTemplateIgnored2;
            dt.UpdateConnectionStatus();
        }

        public Boolean IsUnLicensed
        {
            get { return (Boolean)GetValue(IsUnLicensedProperty); }
            set { SetValue(IsUnLicensedProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsUnLicensed.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsUnLicensedProperty =
            DependencyProperty.Register("IsUnLicensed", typeof(Boolean), typeof(InstrumentDataTemplateIgnored2), new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsUnLicensedChanged)));


        public static void HandleIsUnLicensedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var dt = obj as InstrumentDataTemplateIgnored2;
            dt.UpdateConnectionStatus();
        }

        /// <summary>
        /// Defaults to true, unlike the other flags, and has no change callback, so it never
        /// affects the visual state computed here.
        /// </summary>
        public Boolean IsHideEnabled
        {
            get { return (Boolean)GetValue(IsHideEnabledProperty); }
            set { SetValue(IsHideEnabledProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsHideEnabled.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsHideEnabledProperty =
            DependencyProperty.Register("IsHideEnabled", typeof(Boolean), typeof(InstrumentDataTemplateIgnored2), new UIPropertyMetadata(true));


        /// <summary>
        /// Applies Selected or Unselected to stateRef with transitions enabled; a later mouse state
        /// can replace it, since these states are applied by name to the same VisualStateManager.
        /// </summary>
        private void HandleSelectedChanged(Boolean newValue, Control stateRef)
        {
            if (me == null)
            {
                me = stateRef;
            }
            if (newValue)
            {
                VisualStateManager.GoToState((FrameworkElement)stateRef, "Selected", true);
            }
            else
            {
                VisualStateManager.GoToState((FrameworkElement)stateRef, "Unselected", true);
            }

        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Set before changing state so that any closer already sleeping sees the pointer is
            // back and skips the Normal transition.
            _IsMouseOver = true;
            if (me == null)
            {
                me = (Control)sender;
            }

            VisualStateManager.GoToState((Control)sender, "MouseOver", true);
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a right-button press changes state here; other buttons leave the current visual
            // state alone.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // Marks the pointer as over the control so a pending closer from an earlier leave
                // does not replace RightClick with Normal.
                _IsMouseOver = true;
                if (me == null)
                {
                    me = (Control)sender;
                }

                VisualStateManager.GoToState((Control)sender , "RightClick", true);
            }
        }


        /// <summary>
        /// Chooses one state by priority: Connecting wins over everything, then
        /// ConnectionNotAttempted, then NotConnected when not identified. For example, attempted,
        /// identified and able to connect with IsSupported false gives NotSupported; with
        /// IsSupported true and IsUnLicensed true it gives Unlicensed; with IsAbleToConnect false
        /// it gives NotConnected.
        /// </summary>
        private void UpdateConnectionStatus()
        {
            string newState = null;
            if (this.IsConnecting)
            {
                newState = "Connecting";
            }
            else if (!this.WasConnectionAttempted)
            {
                newState = "ConnectionNotAttempted";
            }
            else if (this.WasConnectionAttempted && !this.IsIdentified)
            {
                newState = "NotConnected";
            }
            else if (this.WasConnectionAttempted && this.IsIdentified && this.IsAbleToConnect)
            {
                newState = "Connected";
                if (!this.IsSupported)
                {
                    newState = "NotSupported";
                }
            }
            else if (this.WasConnectionAttempted && this.IsIdentified && !this.IsAbleToConnect)
            {
                newState = "NotConnected";
            }
            else
            {
                newState = "NotConnected";
            }

            // Only the Connected result is upgraded to Unlicensed, so an unlicensed instrument
            // that is also unsupported still shows NotSupported.
            if (newState == "Connected" && this.IsUnLicensed)
            {
                newState = "Unlicensed";
            }
            // The state name must exist in the control's XAML visual state groups for the
            // transition to take effect.
            VisualStateManager.GoToState(this, newState, true);
        }

        /// <summary>
        /// Clearing the flag and starting the closer gives the pointer 50 ms to reach the popup;
        /// popup_MouseEnter setting the flag back to true in that window keeps the current state.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (me == null)
            {
                me = (Control)sender;
            }
            _IsMouseOver = false;
            StartPopupCloser();
        }

        private void popup_MouseEnter(object sender, MouseEventArgs e)
        {
            _IsMouseOver = true;
        }

        /// <summary>
        /// Leaving the popup uses the same delayed close, so moving from the popup back onto the
        /// control within the delay keeps the hover state.
        /// </summary>
        private void popup_MouseLeave(object sender, MouseEventArgs e)
        {
            _IsMouseOver = false;
            StartPopupCloser();
        }

        /// <summary>
        /// Each call starts a new BackgroundWorker that sleeps 50 ms off the UI thread, then reads
        /// _IsMouseOver once. Several closers can be pending at the same time; each checks the flag
        /// independently.
        /// </summary>
        private void StartPopupCloser()
        {
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += (a, b) =>
            {
                System.Threading.Thread.Sleep(50);
                if (!_IsMouseOver)
                {

                    // GoToState touches UI elements, so it is marshalled back to the control's
                    // dispatcher instead of being called from the worker thread.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Targets me rather than this, so Normal is applied to the control that
                        // first reached a handler.
                        VisualStateManager.GoToState(me, "Normal", true);
                    }));
                }
            };
            bw.RunWorkerAsync();
        }
    }

    /// <summary>
    /// Multi-binding converter that combines a hide-enabled flag, an ignored flag and an auto-start
    /// flag into one boolean.
    /// </summary>
    public class IgnoreEnabledConverter : IMultiValueConverter
    {
        /// <summary>
        /// Each value is turned into text and parsed with bool.TryParse, so both bool values and
        /// strings such as "True" or "false" are accepted.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool hideEnabled = false;
            bool ignored = false;
            bool isautstart = false;
            bool reterr = false;
            // Any number of values other than three returns true without inspecting them.
            if (values.Length == 3)
            {
                if (!bool.TryParse(values[0].ToString(), out hideEnabled))
                {
                    reterr = true;
                }
                if (!bool.TryParse(values[1].ToString(), out ignored))
                {
                    reterr = true;
                }
                if (!bool.TryParse(values[2].ToString(), out isautstart))
                {
                    reterr = true;
                }
                if (!reterr)
                {
                    // Example: hide-enabled true, ignored false, auto-start true gives false; the
                    // same with auto-start false gives true; hide-enabled false always gives
                    // false.
                    return hideEnabled && (ignored || !isautstart);
                }
                // Reached when any of the three values does not parse as a boolean, so unparseable
                // input yields false rather than an error.
                return false;
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The conversion is one-way; any binding that writes back through this converter gets
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
