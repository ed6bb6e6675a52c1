/*
 * Shows one instrument as a selectable WPF tile whose visual state follows the instrument's
 * connection status, with a popup of details that opens on a right-click. Setting any of the
 * connection-related dependency properties runs its static change callback, which calls
 * UpdateConnectionStatus. That method reduces all five flags to one state name, shows or hides the
 * connect button, and applies the same state to the tile and to the popup content. Selection is
 * handled separately and switches between the Selected and Unselected states. A right-click opens
 * the popup and CheckPopup places it inside the main window's width; a left double-click runs
 * DoubleClickCommand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for InstrumentConnectionSelectControlTile.xaml
    /// </summary>
    public partial class InstrumentConnectionSelectControlTile : UserControl
    {
        // Used to hold onto the underlying control for state changes out side of the "XAML"
        private Control me;

        /// <summary>
        /// The default is false, and WPF runs the change callback only when the value changes, so
        /// no Unselected state is applied until IsSelected is first set to true and back.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(InstrumentConnectionSelectControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(InstrumentConnectionSelectControlTile.HandleIsSelectedChanged)));

        public static readonly DependencyProperty IsAbleToConnectProperty = DependencyProperty.Register("IsAbleToConnect", typeof(bool), typeof(InstrumentConnectionSelectControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(InstrumentConnectionSelectControlTile.HandleIsAbleToConnectChanged)));

        public static readonly DependencyProperty IsInstrumentInUseProperty = DependencyProperty.Register("IsInstrumentInUse", typeof(bool), typeof(InstrumentConnectionSelectControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(InstrumentConnectionSelectControlTile.HandleIsInstrumentInUseChanged)));

        /// <summary>
        /// There is no callback, so setting this property does not open or close the popup. The
        /// code keeps it equal to popup.IsOpen: it is set to true in UserControl_MouseUp and back
        /// to false in popup_Closed.
        /// </summary>
        public static readonly DependencyProperty PopupIsOpenProperty = DependencyProperty.Register("PopupIsOpen", typeof(bool), typeof(InstrumentConnectionSelectControlTile), new PropertyMetadata(false));

        public static readonly DependencyProperty IsIdentifiedProperty = DependencyProperty.Register("IsIdentified", typeof(bool), typeof(InstrumentConnectionSelectControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(InstrumentConnectionSelectControlTile.HandleIsIdentifiedChanged)));

        public static readonly DependencyProperty WasConnectionAttemptedProperty = DependencyProperty.Register("WasConnectionAttempted", typeof(bool), typeof(InstrumentConnectionSelectControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(InstrumentConnectionSelectControlTile.HandleWasConnectionAttemptedChanged)));

        public static readonly DependencyProperty IsConnectingProperty = DependencyProperty.Register("IsConnecting", typeof(bool), typeof(InstrumentConnectionSelectControlTile),
            new UIPropertyMetadata(false, new PropertyChangedCallback(InstrumentConnectionSelectControlTile.HandleIsConnectingChanged)));

        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(InstrumentConnectionSelectControlTile),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty ShowAutoStartProperty = DependencyProperty.Register("ShowAutoStart", typeof(bool), typeof(InstrumentConnectionSelectControlTile), new UIPropertyMetadata(false, new PropertyChangedCallback(InstrumentConnectionSelectControlTile.HandleShowAutoStartChanged)));

        /// <summary>
        /// The code-behind never reads this value. UpdateConnectionStatus sets the connect button's
        /// Visibility from the computed state instead.
        /// </summary>
        public static readonly DependencyProperty ShowConnectButtonProperty = DependencyProperty.Register("ShowConnectButton", typeof(bool), typeof(InstrumentConnectionSelectControlTile), new UIPropertyMetadata(true));

        public InstrumentConnectionSelectControlTile()
        {
            this.InitializeComponent();
            // However the popup closes, this handler resets PopupIsOpen, so the property never
            // stays true after the popup is gone.
            this.popup.Closed += new EventHandler(popup_Closed);
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only the right button's release opens the popup. Left-button actions go through
            // UserControl_MouseDoubleClick instead.
            if (e.ChangedButton == MouseButton.Right)
            {
                if (me == null)
                {
                    me = (Control)sender;
                }
                VisualStateManager.GoToState((Control)sender, "RightClick", true);
                // The chained assignment opens the popup and updates its mirror property with the
                // same value.
                PopupIsOpen = popup.IsOpen = true;
                // Positioning runs after the popup is opened, so the measure in CheckPopup works
                // on the popup's real content.
                this.CheckPopup((Control)sender, popUpContent);                
                this.popup.Focus();
                
            }
        }

        public bool PopupIsOpen
        {
            get { return (bool)GetValue(InstrumentConnectionSelectControlTile.PopupIsOpenProperty); }
            set { SetValue(InstrumentConnectionSelectControlTile.PopupIsOpenProperty, value); }
        }

        private void popup_Closed(object sender, EventArgs e)
        {
            PopupIsOpen = false;
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(InstrumentConnectionSelectControlTile.IsSelectedProperty); }
            set { SetValue(InstrumentConnectionSelectControlTile.IsSelectedProperty, value); }
        }

        public static void HandleIsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentConnectionSelectControlTile c = obj as InstrumentConnectionSelectControlTile;
            // The tile is passed both as the target and as the control whose visual state changes.
            c.HandleSelectedChanged((bool)args.NewValue,c );
        }

        public bool IsAbleToConnect
        {
            get { return (bool)GetValue(InstrumentConnectionSelectControlTile.IsAbleToConnectProperty); }
            set { SetValue(InstrumentConnectionSelectControlTile.IsAbleToConnectProperty, value); }
        }

        public static void HandleIsAbleToConnectChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentConnectionSelectControlTile c = obj as InstrumentConnectionSelectControlTile;

            // Each of the five connection flags recomputes the whole state from every flag, so the
            // order in which callers set them does not change the final result. Only the last
            // change decides what is shown.
            c.UpdateConnectionStatus();
        }

        public bool IsInstrumentInUse
        {
            get { return (bool)GetValue(InstrumentConnectionSelectControlTile.IsInstrumentInUseProperty); }
            set { SetValue(InstrumentConnectionSelectControlTile.IsInstrumentInUseProperty, value); }
        }

        public static void HandleIsInstrumentInUseChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentConnectionSelectControlTile c = obj as InstrumentConnectionSelectControlTile;

            c.UpdateConnectionStatus();
        }

        public bool IsIdentified
        {
            get { return (bool)GetValue(InstrumentConnectionSelectControlTile.IsIdentifiedProperty); }
            set { SetValue(InstrumentConnectionSelectControlTile.IsIdentifiedProperty, value); }
        }

        public static void HandleIsIdentifiedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentConnectionSelectControlTile c = obj as InstrumentConnectionSelectControlTile;

            c.UpdateConnectionStatus();
        }

        public bool WasConnectionAttempted
        {
            get { return (bool)GetValue(InstrumentConnectionSelectControlTile.WasConnectionAttemptedProperty); }
            set { SetValue(InstrumentConnectionSelectControlTile.WasConnectionAttemptedProperty, value); }
        }

        public static void HandleWasConnectionAttemptedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentConnectionSelectControlTile c = obj as InstrumentConnectionSelectControlTile;

            c.UpdateConnectionStatus();
        }

        public bool IsConnecting
        {
            get { return (bool)GetValue(InstrumentConnectionSelectControlTile.IsConnectingProperty); }
            set { SetValue(InstrumentConnectionSelectControlTile.IsConnectingProperty, value); }
        }

        public static void HandleIsConnectingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InstrumentConnectionSelectControlTile c = obj as InstrumentConnectionSelectControlTile;

            c.UpdateConnectionStatus();
        }

        public ICommand DoubleClickCommand
        {
            get { return (ICommand)GetValue(InstrumentConnectionSelectControlTile.DoubleClickCommandProperty); }
            set { SetValue(InstrumentConnectionSelectControlTile.DoubleClickCommandProperty, value); }
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click that a child element has already handled is ignored, so it does not
            // also fire the tile command.
            if (e.Handled) return;

            // A tile whose instrument is in use ignores double-clicks entirely.
            if (this.IsInstrumentInUse) return;

            if (e.ChangedButton == MouseButton.Left)
            {
                if (DoubleClickCommand != null)
                {
                    // The command always gets a null parameter, so it must work out its target
                    // from its own context.
                    DoubleClickCommand.Execute(null);
                }
            }
        }

        public bool ShowAutoStart
        {
            get { return (bool)GetValue(ShowAutoStartProperty); }
            set { SetValue(ShowAutoStartProperty, value); }
        }

        public static void HandleShowAutoStartChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
 
        public bool ShowConnectButton
        {
            get { return (bool)GetValue(InstrumentConnectionSelectControlTile.ShowConnectButtonProperty); }
            set { SetValue(InstrumentConnectionSelectControlTile.ShowConnectButtonProperty, value); }
        }                          

        /// <summary>
        /// The Control parameter is the element that gets the Selected or Unselected visual state.
        /// The callback always passes the tile itself.
        /// </summary>
        private void HandleSelectedChanged(bool newValue, Control stateRef)
        {
            if (me == null)
            {
                me = stateRef;
            }

            if (newValue == true)
            {
                VisualStateManager.GoToState(stateRef, "Selected", true);
            }
            else
            {
                VisualStateManager.GoToState(stateRef, "Unselected", true);
            }
        }

        /// <summary>
        /// IsConnecting takes priority over every other flag. If no connection has been attempted,
        /// the state is ConnectionNotAttemptedGrid. After an attempt, only IsIdentified and
        /// IsAbleToConnect both being true give Connected, and every other mix gives NotConnected.
        /// For example, attempted=true, identified=true and able=false give NotConnected.
        /// </summary>
        private void UpdateConnectionStatus()
        {
            string state = null;

            if (this.IsConnecting)
            {
                state = "Connecting";
            }
            else if (this.WasConnectionAttempted == false)
            {
                state = "ConnectionNotAttemptedGrid";
            }
            else if ((this.WasConnectionAttempted == true) && (this.IsIdentified == false))
            {
                state = "NotConnected";
            }
            else if ((this.WasConnectionAttempted == true) && (this.IsIdentified == true) && this.IsAbleToConnect)
            {
                state = "Connected";
            }
            else if ((this.WasConnectionAttempted == true) && (this.IsIdentified == true) && (this.IsAbleToConnect == false))
            {
                state = "NotConnected";

            }
            else
            {
                state = "NotConnected";
            }

            // The in-use flag only replaces Connected, so it has no visible effect while the tile
            // is connecting, not connected or not yet attempted. For example, with attempted,
            // identified, able and in-use all true, the state becomes InstrumentInUse.
            if ((state == "Connected") && IsInstrumentInUse)
            {
                state = "InstrumentInUse";
            }

            // The button is visible only in Connected, so an in-use instrument hides it. Hidden
            // keeps the button's layout space, so the tile does not resize.
            if (state == "Connected")
            {
                this.connectButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.connectButton.Visibility = System.Windows.Visibility.Hidden;
            }
            
            VisualStateManager.GoToState(this, state, true);
            // The popup content gets the same state name, so its status always matches the tile's.
            this.popUpContent.SetConnectionStatusVisualState(state);
        }

        /// <summary>
        /// The popup is placed by the tile's horizontal centre in main-window coordinates. The
        /// popup content's Right, Left or Center visual state is chosen to match the horizontal
        /// offset.
        /// </summary>
        private void CheckPopup(Control reference, InstrumentInfoPopUpPointLeft popUpContent)
        {
            Point writtingLocation;

            try
            {
                writtingLocation = reference.TransformToAncestor(Application.Current.MainWindow).Transform(new Point(0, 0));
            }
            catch (Exception)
            {
                // TransformToAncestor throws when the tile is not a descendant of the main window.
                // In that case the code falls back to the origin, and the popup is then treated as
                // lying near the left edge.
                writtingLocation = new Point(0, 0);
            }

            // Measuring with unbounded space gives the child's natural size. Without this step,
            // DesiredSize could be zero or out of date before the popup's first layout.
            this.popup.Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var mid = writtingLocation.X + (reference.ActualWidth / 2);
            var left = mid - (popup.Child.DesiredSize.Width / 2);
            var right = mid + (popup.Child.DesiredSize.Width / 2);

           
            // The popup is moved up by half its measured height, for example by -100 for a child
            // 200 high.
            popup.VerticalOffset = -1 * ((this.popup.Child.DesiredSize.Height) / 2);

            // Example: a tile at X=20 that is 100 wide, with a popup 300 wide, gives mid=70 and
            // left=-80. That picks Right with HorizontalOffset 150-85=65.
            if (left < 0)
            {
                VisualStateManager.GoToState(popUpContent, "Right", true);
                popup.HorizontalOffset = ((this.popup.Child.DesiredSize.Width) / 2) - 85;
            }
            else if (right > Application.Current.MainWindow.ActualWidth)
            {
                VisualStateManager.GoToState(popUpContent, "Left", true);
                popup.HorizontalOffset = (((this.popup.Child.DesiredSize.Width) / 2) - 85) * -1;
            }
            else
            {
                VisualStateManager.GoToState(popUpContent, "Center", true);
                // If the popup fits on both sides, it stays centred with no horizontal shift.
                this.popup.HorizontalOffset = 0;
            }
        }
    }
}
