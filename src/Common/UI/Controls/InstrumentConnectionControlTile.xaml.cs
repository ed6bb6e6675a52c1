using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for InstrumentConnectionControlTile.xaml
    /// </summary>
    public partial class InstrumentConnectionControlTile : UserControl
    {
        /// <summary>
        /// Changes to IsSelected drive the "Selected" and "Unselected" visual states through
        /// HandleIsSelectedChanged.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(InstrumentConnectionControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsSelectedChanged)));

        /// <summary>
        /// Holds the first control passed in by a right-click or a selection change. It is set only
        /// while null, so later calls never replace it.
        /// </summary>
        Control me;


        public InstrumentConnectionControlTile()
        {
            this.InitializeComponent();
            // However the popup closes, PopupIsOpen is reset here so the property follows the
            // popup's real state.
            popup.Closed += popup_Closed;
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a right button release opens the info popup. Left double-clicks are handled in
            // UserControl_MouseDoubleClick.
            if (e.ChangedButton == MouseButton.Right)
            {
                if (me == null)
                {
                    me = (Control)sender;
                }
                VisualStateManager.GoToState((Control)sender, "RightClick", true);
                // PopupIsOpen and popup.IsOpen are set together so the bound property matches the
                // popup. Positioning follows, because CheckPopup measures the child itself.
                PopupIsOpen = popup.IsOpen = true;
                CheckPopup((Control)sender, popUpContent);
                popup.Focus();
            }
        }

        /// <summary>
        /// Mirrors the popup: set true on right-click and false in popup_Closed. The metadata has
        /// no change callback, so setting it from outside neither opens nor closes the popup.
        /// </summary>
        public bool PopupIsOpen
        {
            get { return (bool)GetValue(PopupIsOpenProperty); }
            set { SetValue(PopupIsOpenProperty, value); }
        }

        public static readonly DependencyProperty PopupIsOpenProperty = DependencyProperty.Register("PopupIsOpen", typeof(bool), typeof(InstrumentConnectionControlTile), new PropertyMetadata(false));

        private void popup_Closed(object sender, EventArgs e)
        {
            PopupIsOpen = false;
        }

        /// <summary>
        /// Shows that the control is currently selected
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Callback for the IsSelected property.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        public static void HandleIsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The callback is registered on this type, so obj is a tile or a subclass of it.
            InstrumentConnectionControlTile control = obj as InstrumentConnectionControlTile;
            control.HandleSelectedChanged((bool)args.NewValue, control);
        }

        /// <summary>
        /// Shows that the instrument is available to connect.
        /// Whips the control into two states based on whether or not an instrument is available off of the communications list.
        /// This can be updated after the instrument is identified.  
        /// </summary>
        public bool IsAbleToConnect
        {
            get { return (bool)GetValue(IsAbleToConnectProperty); }
            set { SetValue(IsAbleToConnectProperty, value); }
        }

        /// <summary>
        /// The IsAbleToConnect property
        /// </summary>
        public static readonly DependencyProperty IsAbleToConnectProperty = DependencyProperty.Register("IsAbleToConnect", typeof(bool), typeof(InstrumentConnectionControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsAbleToConnectChanged)));

        /// <summary>
        /// Callback for the IsAbleToConnect property.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        public static void HandleIsAbleToConnectChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as InstrumentConnectionControlTile).UpdateConnectionStatus();
        }


        /// <summary>
        /// Shows that the instrument is in use
        /// </summary>
        public bool IsInstrumentInUse
        {
            get { return (bool)GetValue(IsInstrumentInUseProperty); }
            set { SetValue(IsInstrumentInUseProperty, value); }
        }

        /// <summary>
        /// the IsInstrumentInUse property
        /// </summary>
        public static readonly DependencyProperty IsInstrumentInUseProperty =
            DependencyProperty.Register("IsInstrumentInUse", typeof(bool), typeof(InstrumentConnectionControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsInstrumentInUseChanged)));

        /// <summary>
        /// Callback for the IsInstrumentInUse property.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        public static void HandleIsInstrumentInUseChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as InstrumentConnectionControlTile).UpdateConnectionStatus();
        }


        /// <summary>
        /// True when the instrument has been identified
        /// </summary>
        public bool IsIdentified
        {
            get { return (bool)GetValue(IsIdentifiedProperty); }
            set { SetValue(IsIdentifiedProperty, value); }
        }

        /// <summary>
        /// The IsIdentified property
        /// </summary>
        public static readonly DependencyProperty IsIdentifiedProperty = DependencyProperty.Register("IsIdentified", typeof(bool), typeof(InstrumentConnectionControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsIdentifiedChanged)));

        /// <summary>
        /// Callback for the IsIdentified property.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        public static void HandleIsIdentifiedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as InstrumentConnectionControlTile).UpdateConnectionStatus();
        }

        /// <summary>
        /// this is true when an attemptConnection is actually made.  
        /// </summary>
        public bool WasConnectionAttempted
        {
            get { return (bool)GetValue(WasConnectionAttemptedProperty); }
            set { SetValue(WasConnectionAttemptedProperty, value); }
        }

        /// <summary>
        /// the WasConnectionAttempted property
        /// </summary>
        public static readonly DependencyProperty WasConnectionAttemptedProperty = DependencyProperty.Register("WasConnectionAttempted", typeof(bool), typeof(InstrumentConnectionControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(HandleWasConnectionAttemptedChanged)));

        /// <summary>
        /// Callback for the WasConnectionAttempted property.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        public static void HandleWasConnectionAttemptedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as InstrumentConnectionControlTile).UpdateConnectionStatus();
        }

        /// <summary>
        /// The attemptConnection task is in progress (may take several seconds)
        /// </summary>
        public bool IsConnecting
        {
            get { return (bool)GetValue(IsConnectingProperty); }
            set { SetValue(IsConnectingProperty, value); }
        }

        /// <summary>
        /// The IsConnecting property
        /// </summary>
        public static readonly DependencyProperty IsConnectingProperty = DependencyProperty.Register("IsConnecting", typeof(bool), typeof(InstrumentConnectionControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsConnectingChanged)));

        /// <summary>
        /// Callback for the IsConnecting property.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        public static void HandleIsConnectingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as InstrumentConnectionControlTile).UpdateConnectionStatus();
        }


        /// <summary>
        /// Command when the control is double clicked.
        /// </summary>
        public ICommand DoubleClickCommand
        {
            get { return (ICommand)GetValue(DoubleClickCommandProperty); }
            set { SetValue(DoubleClickCommandProperty, value); }
        }

        /// <summary>
        /// The DoubleClickCommand property
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(InstrumentConnectionControlTile),
                                        new UIPropertyMetadata(null));
#pragma warning disable CA1822 // Mark members as static
#pragma warning disable CA1801 // Remove unused parameter
        /// <summary>
        /// Notification of mouse double click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
#pragma warning restore CA1801 // Remove unused parameter
#pragma warning restore CA1822 // Mark members as static
        {
            // Double-clicks already marked handled by an inner element are ignored.
            if (e.Handled)
            {
                return;
            }

            // The command runs only for a left double-click on an instrument that is not in use.
            // It is executed with a null parameter, and CanExecute is not consulted.
            if (!IsInstrumentInUse)
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    if (DoubleClickCommand != null)
                    {
                        DoubleClickCommand.Execute(null);
                    }
                }
            }
        }


        /// <summary>
        /// Whether the auto start option is shown.
        /// </summary>
        public bool ShowAutoStart
        {
            get { return (bool)GetValue(ShowAutoStartProperty); }
            set { SetValue(ShowAutoStartProperty, value); }
        }

        /// <summary>
        /// the ShowAutoStart property
        /// </summary>
        public static readonly DependencyProperty ShowAutoStartProperty = DependencyProperty.Register("ShowAutoStart", typeof(bool), typeof(InstrumentConnectionControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(HandleShowAutoStartChanged)));

        /// <summary>
        /// Callback for the ShowAutoStart property
        /// </summary>
        /// <param name="obj">InstrumentConnectionControlTile</param>
        /// <param name="args"></param>
        public static void HandleShowAutoStartChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Show the connect button
        /// </summary>
        public bool ShowConnectButton
        {
            get { return (bool)GetValue(ShowConnectButtonProperty); }
            set { SetValue(ShowConnectButtonProperty, value); }
        }

        /// <summary>
        /// The ShowConnectButton property
        /// </summary>
        public static readonly DependencyProperty ShowConnectButtonProperty =
            DependencyProperty.Register("ShowConnectButton", typeof(bool), typeof(InstrumentConnectionControlTile), new UIPropertyMetadata(true, null));


        /// <summary>
        /// Switches the selection visual state of the control.
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="stateRef"></param>
        private void HandleSelectedChanged(bool newValue, Control stateRef)
        {
            // The first caller wins. A control stored earlier by a right-click is kept.
            if (me == null)
            {
                me = stateRef;
            }
            if (newValue)
            {
                VisualStateManager.GoToState(stateRef, "Selected", true);
                return;
            }
            else
            {
                VisualStateManager.GoToState(stateRef, "Unselected", true);
            }
        }

        /// <summary>
        /// Switches the visual state of the control based on the availability of the instrument
        /// </summary>
        private void UpdateConnectionStatus()
        {
            // Priority order: IsConnecting overrides everything, then a connection that was never
            // attempted. Connected needs attempted, identified and able to connect all true. For
            // example, attempted=true, identified=true, able=false gives NotConnected, and
            // IsConnecting=true with all others true gives Connecting.
            string newConnectionState = null;
            if (this.IsConnecting)
            {
                newConnectionState = "Connecting";
            }
            else if (!this.WasConnectionAttempted)
            {
                newConnectionState = "ConnectionNotAttempted";
            }
            else if (this.WasConnectionAttempted && !this.IsIdentified)
            {
                newConnectionState = "NotConnected";
            }
            else if (this.WasConnectionAttempted && this.IsIdentified && this.IsAbleToConnect)
            {
                newConnectionState = "Connected";
            }
            else if (this.WasConnectionAttempted && this.IsIdentified && !this.IsAbleToConnect)
            {
                newConnectionState = "NotConnected";
            }
            else
            {
                newConnectionState = "NotConnected";
            }

            // this property is checked last because it may 
            // be true even when the instrument is "not pingable
            if (newConnectionState == "Connected" && this.IsInstrumentInUse)
            {
                // InstrumentInUse replaces only Connected. An in-use instrument that is not
                // connected still shows NotConnected or Connecting.
                newConnectionState = "InstrumentInUse";
            }

            // Only show connect when connected
            if (newConnectionState == "Connected")
            {
                // Because the in-use override runs first, the connect button is hidden for
                // InstrumentInUse and appears only in the plain Connected state.
                this.connectButton.Visibility = Visibility.Visible;
            }
            else
            {
                this.connectButton.Visibility = Visibility.Collapsed;
            }

            // The same state name goes to the tile and to the popup content so both show one
            // status. Each name used above has to exist as a visual state in both templates.
            VisualStateManager.GoToState(this, newConnectionState, true);
            this.popUpContent.SetConnectionStatusVisualState(newConnectionState);
        }

        /// <summary>
        /// Centres the popup horizontally on the reference control. When the popup would cross the
        /// main window's left or right edge, it shifts the popup and picks the matching "Right" or
        /// "Left" state.
        /// </summary>
        private void CheckPopup(Control reference, InstrumentInfoPopUpPointLeft popUpContent)
        {
            Point controlLocation = new Point();
            try
            {
                // TransformToAncestor throws when the reference is not a descendant of the main
                // window. Falling back to the origin treats the tile as sitting at the window's
                // left edge.
                controlLocation = reference.TransformToAncestor(Application.Current.MainWindow).Transform(new Point(0, 0));
            }
            catch (Exception)
            {
                controlLocation = new Point(0, 0);
            }

            // Measuring with unbounded space gives the child's natural size before the popup has
            // done its own layout.
            popup.Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // Example: tile at X=40, width 120 gives a middle of 100. A popup 300 wide then spans
            // start=-50 to end=250, so start<0 selects "Right" with HorizontalOffset 150-85=65.
            var _middleStart = controlLocation.X + (reference.ActualWidth / 2.0);

            var start = _middleStart - popup.Child.DesiredSize.Width / 2;
            var end = _middleStart + popup.Child.DesiredSize.Width / 2;

            // move the popup so that it lines up vertically with the instrument
            popup.VerticalOffset = -1.0 * (popup.Child.DesiredSize.Height / 2.0);

            if (start < 0)
            {
                VisualStateManager.GoToState(popUpContent, "Right", true);
                popup.HorizontalOffset = (popup.Child.DesiredSize.Width / 2.0) - 85.0;
                return;
            }

            // The right edge is checked only when the left edge fits. A popup wider than the
            // window on both sides gets "Right".
            if (end > Application.Current.MainWindow.ActualWidth)
            {
                VisualStateManager.GoToState(popUpContent, "Left", true);
                // Mirror of the left-edge case: the same half-width-minus-85 amount, negated.
                popup.HorizontalOffset = -((popup.Child.DesiredSize.Width / 2.0) - 85.0);
                return;
            }

            VisualStateManager.GoToState(popUpContent, "Center", true);
            popup.HorizontalOffset = 0;
        }
    }
}
