/*
 * A compact WPF user control that shows an instrument's connection status and selection as visual
 * states, runs a command on a left double-click and opens a context popup on a right-click. Five
 * boolean dependency properties share one change handler path, UpdateConnectionStatus, which maps
 * their combined values to a single state name and applies it both to this control and to
 * popUpContent. A right-button release first measures and places the popup with CheckPopup, then
 * opens it. Mouse enter and leave events on the control and on the popup keep _IsMouseOver
 * current, and the field me is filled lazily from selection or mouse events.
 */
using Keysight.BenchVue.Common.Resources;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public partial class InstrumentDataTemplateSmall2 : UserControl
    {
        /// <summary>
        /// ShowAutoStart has no change callback, so it only stores a value for bindings or
        /// templates to read; it defaults to false.
        /// </summary>
        public static readonly DependencyProperty ShowAutoStartProperty =
            DependencyProperty.Register("ShowAutoStart", typeof(bool), typeof(InstrumentDataTemplateSmall2), new UIPropertyMetadata(false));

        public bool ShowAutoStart { get { return (bool)GetValue(ShowAutoStartProperty); } set { SetValue(ShowAutoStartProperty, value); } }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(InstrumentDataTemplateSmall2), new UIPropertyMetadata(false, HandleIsSelectedChanged));
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
        /// <summary>
        /// Passes the control itself as the state target, so a true value moves it to "Selected"
        /// and false to "Unselected".
        /// </summary>
        public static void HandleIsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentDataTemplateSmall2 me = obj as InstrumentDataTemplateSmall2;
            me.HandleSelectedChanged((bool)args.NewValue, me);
        }

        /// <summary>
        /// This flag and the four below it each re-run UpdateConnectionStatus on change, so the
        /// visual state always reflects the current combination no matter which binding updates
        /// first.
        /// </summary>
        public static readonly DependencyProperty IsAbleToConnectProperty =
            DependencyProperty.Register("IsAbleToConnect", typeof(bool), typeof(InstrumentDataTemplateSmall2), new UIPropertyMetadata(false, HandleIsAbleToConnectChanged));
        public bool IsAbleToConnect
        {
            get { return (bool)GetValue(IsAbleToConnectProperty); }
            set { SetValue(IsAbleToConnectProperty, value); }
        }
        public static void HandleIsAbleToConnectChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentDataTemplateSmall2 me = obj as InstrumentDataTemplateSmall2;
            me.UpdateConnectionStatus();
        }

        public static readonly DependencyProperty IsInstrumentInUseProperty =
            DependencyProperty.Register("IsInstrumentInUse", typeof(bool), typeof(InstrumentDataTemplateSmall2), new UIPropertyMetadata(false, HandleIsInstrumentInUseChanged));
        public bool IsInstrumentInUse
        {
            get { return (bool)GetValue(IsInstrumentInUseProperty); }
            set { SetValue(IsInstrumentInUseProperty, value); }
        }
        public static void HandleIsInstrumentInUseChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentDataTemplateSmall2 me = obj as InstrumentDataTemplateSmall2;
            me.UpdateConnectionStatus();
        }

        public static readonly DependencyProperty IsIdentifiedProperty =
            DependencyProperty.Register("IsIdentified", typeof(bool), typeof(InstrumentDataTemplateSmall2), new UIPropertyMetadata(false, HandleIsIdentifiedChanged));
        public bool IsIdentified
        {
            get { return (bool)GetValue(IsIdentifiedProperty); }
            set { SetValue(IsIdentifiedProperty, value); }
        }
        public static void HandleIsIdentifiedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentDataTemplateSmall2 me = obj as InstrumentDataTemplateSmall2;
            me.UpdateConnectionStatus();
        }

        public static readonly DependencyProperty WasConnectionAttemptedProperty =
            DependencyProperty.Register("WasConnectionAttempted", typeof(bool), typeof(InstrumentDataTemplateSmall2), new UIPropertyMetadata(false, HandleWasConnectionAttemptedChanged));
        public bool WasConnectionAttempted
        {
            get { return (bool)GetValue(WasConnectionAttemptedProperty); }
            set { SetValue(WasConnectionAttemptedProperty, value); }
        }
        public static void HandleWasConnectionAttemptedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentDataTemplateSmall2 me = obj as InstrumentDataTemplateSmall2;
            me.UpdateConnectionStatus();
        }

        public static readonly DependencyProperty IsConnectingProperty =
            DependencyProperty.Register("IsConnecting", typeof(bool), typeof(InstrumentDataTemplateSmall2), new UIPropertyMetadata(false, HandleIsConnectingChanged));
        public bool IsConnecting { get { return (bool)GetValue(IsConnectingProperty); } set { SetValue(IsConnectingProperty, value); } }
        public static void HandleIsConnectingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentDataTemplateSmall2 me = obj as InstrumentDataTemplateSmall2;
            me.UpdateConnectionStatus();
        }

        /// <summary>
        /// Defaults to true, and the callback runs only on a change, so the number column keeps its
        /// XAML width until this is set to false or toggled.
        /// </summary>
        public static readonly DependencyProperty IsInstrumentNumberVisibleProperty =
            DependencyProperty.Register("IsInstrumentNumberVisible", typeof(bool), typeof(InstrumentDataTemplateSmall2), new UIPropertyMetadata(true, HandleIsInstrumentNumberVisibleChanged));
        public bool IsInstrumentNumberVisible { get { return (bool)GetValue(IsInstrumentNumberVisibleProperty); } set { SetValue(IsInstrumentNumberVisibleProperty, value); } }
        public static void HandleIsInstrumentNumberVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentDataTemplateSmall2 me = obj as InstrumentDataTemplateSmall2;
            me.OnIsInstrumentNumberVisibleChanged((bool)args.NewValue);
        }

        #region DoubleClickCommandProperty
        /// <summary>
        /// Run on a left double-click with a null parameter; if no command is bound, the click is
        /// ignored.
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(InstrumentDataTemplateSmall2), new UIPropertyMetadata(null));
        public ICommand DoubleClickCommand { get { return (ICommand)GetValue(DoubleClickCommandProperty); } set { SetValue(DoubleClickCommandProperty, value); } }
        #endregion

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only the left button triggers the command; the right button is handled on release in
            // UserControl_MouseUp to open the popup.
            if (e.ChangedButton == MouseButton.Left)
            {
                if (DoubleClickCommand != null)
                {
                    DoubleClickCommand.Execute(null);
                }
            }
        }

        #region LocalizedStrings
        /// <summary>
        /// Each localized string property looks up its fixed resource key on every get, with no
        /// caching and no change notification.
        /// </summary>
        public string SendDeviceClearString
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
        #endregion


        public InstrumentDataTemplateSmall2()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Target for the "Normal" state transition; it is set once, from the first selection
        /// change or mouse event that sees it null, and never reset.
        /// </summary>
        private Control me;

        /// <summary>
        /// stateRef is both the state target and the value stored in me when me is still null.
        /// </summary>
        private void HandleSelectedChanged(bool newValue, Control stateRef)
        {
            if (me == null)
                me = stateRef;

            if (newValue)
                VisualStateManager.GoToState(stateRef, "Selected", true);
            else
                VisualStateManager.GoToState(stateRef, "Unselected", true);
        }

        /// <summary>
        /// True while the pointer is over the control or its popup; set by the enter and leave
        /// handlers below and read by the delayed closer.
        /// </summary>
        private bool _IsMouseOver = false;
        private void UpdateConnectionStatus()
        {
            string visualState = null;

            //logic to set visual state
            if (this.IsConnecting)
            {
                visualState = "Connecting";
            }
            else if (!this.WasConnectionAttempted)
            {
                visualState = "ConnectionNotAttemptedGrid";
            }
            else if (this.WasConnectionAttempted && !this.IsIdentified)
            {
                visualState = "NotConnected";
            }
            else if (this.WasConnectionAttempted && this.IsIdentified && this.IsAbleToConnect)
            {
                visualState = "Connected";
            }
            else if (this.WasConnectionAttempted && this.IsIdentified && !this.IsAbleToConnect)
            {
                visualState = "NotConnected";
            }
            else
            {
                visualState = "NotConnected";
            }

            // In-use only overrides "Connected"; an in-use instrument that is not connected stays
            // "NotConnected".
            if (visualState == "Connected" && IsInstrumentInUse) { visualState = "InstrumentInUse"; }

            VisualStateManager.GoToState(this, visualState, true);
            // The popup content gets the same state name so its display matches the control.
            this.popUpContent.SetConnectionStatusVisualState(visualState);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            _IsMouseOver = true;
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Centers the popup on the reference control, then switches to a "Right" or "Left" layout
        /// when the centered popup would cross the main window's left or right edge.
        /// </summary>
        private void CheckPopup(Control reference)
        {
            Point referenceInAppCoordinates;
            double appWidth = 0;
            try
            {
                // TransformToAncestor throws when the main window is not an ancestor of the
                // reference; the catch then places the reference at the origin.
                referenceInAppCoordinates = reference.TransformToAncestor(Application.Current.MainWindow).Transform(new Point(0, 0));
                appWidth = Application.Current.MainWindow.ActualWidth;
            }
            catch (Exception)
            {
                referenceInAppCoordinates = new Point(0, 0);
            }



            // Measuring with unbounded size gives DesiredSize the popup's natural size before it
            // opens, which the offsets below depend on.
            popup.Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // Example: reference X = 10 and width 100 give middle = 60; a popup 300 wide gives
            // popupLeft = -90, so the "Right" branch runs with HorizontalOffset = 150 - 85 = 65.
            double middle = referenceInAppCoordinates.X + reference.ActualWidth / 2;

            double popupLeft = middle - popup.Child.DesiredSize.Width / 2;
            double popupRight = middle + popup.Child.DesiredSize.Width / 2;
            // Shifts the popup up by half its measured height.
            popup.VerticalOffset = -1.0 * (popup.Child.DesiredSize.Height / 2);
            if (popupLeft < 0)
            {
                VisualStateManager.GoToState(popUpContent, "Right", true);
                popup.HorizontalOffset = popup.Child.DesiredSize.Width / 2 - 85;
            }
            else if (popupRight > appWidth)
            {
                VisualStateManager.GoToState(popUpContent, "Left", true);
                // Mirror of the "Right" offset: for a popup 300 wide this is -65.
                popup.HorizontalOffset = -(popup.Child.DesiredSize.Width / 2 - 85);
            }
            else
            {
                VisualStateManager.GoToState(popUpContent, "Center", true);
                popup.HorizontalOffset = 0;
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (me == null)
                me = sender as Control;

            _IsMouseOver = false;
        }

        private void popup_MouseEnter(object sender, MouseEventArgs e)
        {
            _IsMouseOver = true;
        }

        private void popup_MouseLeave(object sender, MouseEventArgs e)
        {
            _IsMouseOver = false;
        }

        private void StartPopupCloser()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (a, b) =>
            {
                // Waits 50 ms so a pointer moving from the control onto the popup can set
                // _IsMouseOver again before the check.
                Thread.Sleep(50);
                if (!_IsMouseOver)
                    this.Dispatcher.BeginInvoke(new Action(() => VisualStateManager.GoToState(me, "Normal", true)));
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Shows or hides the instrument number by setting the first RootGrid column to 19 px or to
        /// 0 px.
        /// </summary>
        public void OnIsInstrumentNumberVisibleChanged(bool isVisible)
        {
            if (isVisible)
            {
                RootGrid.ColumnDefinitions[0].Width = new GridLength(19, GridUnitType.Pixel);
            }
            else
            {
                RootGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
            }
        }

        private void UserControl_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Only a right-button release opens the popup; CheckPopup runs first so the offsets and
        /// layout state are set before it becomes visible.
        /// </summary>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                if (me == null)
                    me = sender as Control;

                CheckPopup(sender as Control);
                popup.IsOpen = true;
            }
        }
    }
}
