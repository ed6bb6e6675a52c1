/*
 * Code-behind for a compact instrument tile whose visual states follow selection, hover,
 * right-click and a connection status worked out from four boolean dependency properties. Any
 * change to the connection flags goes to one method that picks a single status name and hands it
 * to the popup content. Selection changes switch the tile between Selected and Unselected.
 * Hovering or right-clicking puts the tile in a state and places a popup horizontally so it stays
 * inside the main window. Leaving the tile or the popup starts a short background delay, and if
 * the pointer has not come back, the remembered control returns to Normal on the UI thread; the
 * shared mouse-over flag ties these handlers together.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Keysight.BenchVue.Common.Resources;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public partial class InstrumentDataTemplateTiny : UserControl
    {
        /// <summary>
        /// ShowAutoStart has no change callback, so setting it triggers nothing in this
        /// code-behind.
        /// </summary>
        public static readonly DependencyProperty ShowAutoStartProperty =
            DependencyProperty.Register("ShowAutoStart", typeof(bool), typeof(InstrumentDataTemplateTiny),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Each change goes to HandleSelectedChanged, which moves between the Selected and
        /// Unselected visual states.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(InstrumentDataTemplateTiny),
                new UIPropertyMetadata(false, HandleIsSelectedChanged));

        /// <summary>
        /// IsAbleToConnect, IsIdentified, WasConnectionAttempted and IsConnecting all default to
        /// false and share one effect: any change recomputes the status from all four, so the order
        /// in which they are set does not matter, only their final values.
        /// </summary>
        public static readonly DependencyProperty IsAbleToConnectProperty =
            DependencyProperty.Register("IsAbleToConnect", typeof(bool), typeof(InstrumentDataTemplateTiny),
                new UIPropertyMetadata(false, HandleIsAbleToConnectChanged));

        public static readonly DependencyProperty IsIdentifiedProperty =
            DependencyProperty.Register("IsIdentified", typeof(bool), typeof(InstrumentDataTemplateTiny),
                new UIPropertyMetadata(false, HandleIsIdentifiedChanged));

        public static readonly DependencyProperty WasConnectionAttemptedProperty =
            DependencyProperty.Register("WasConnectionAttempted", typeof(bool), typeof(InstrumentDataTemplateTiny),
                new UIPropertyMetadata(false, HandleWasConnectionAttemptedChanged));

        public static readonly DependencyProperty IsConnectingProperty =
            DependencyProperty.Register("IsConnecting", typeof(bool), typeof(InstrumentDataTemplateTiny),
                new UIPropertyMetadata(false, HandleIsConnectingChanged));

        /// <summary>
        /// Control that StartPopupCloser returns to the Normal state; it is captured on the first
        /// selection change, enter, right-click or leave and not replaced afterwards.
        /// </summary>
        private Control me;
        /// <summary>
        /// True while the pointer is over the tile or its popup; the delayed closer reads it after
        /// its pause to decide whether to reset the state.
        /// </summary>
        private bool _IsMouseOver;

        public bool ShowAutoStart
        {
            get { return (bool)GetValue(ShowAutoStartProperty); }
            set { SetValue(ShowAutoStartProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public static void HandleIsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var item = obj as InstrumentDataTemplateTiny;
            // Passes the instance itself as the state target, so me becomes this control when a
            // selection change comes first.
            item.HandleSelectedChanged((bool)args.NewValue, item);
        }

        public bool IsAbleToConnect
        {
            get { return (bool)GetValue(IsAbleToConnectProperty); }
            set { SetValue(IsAbleToConnectProperty, value); }
        }

        public static void HandleIsAbleToConnectChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var item = obj as InstrumentDataTemplateTiny;
            item.UpdateConnectionStatus();
        }

        public bool IsIdentified
        {
            get { return (bool)GetValue(IsIdentifiedProperty); }
            set { SetValue(IsIdentifiedProperty, value); }
        }

        public static void HandleIsIdentifiedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var item = obj as InstrumentDataTemplateTiny;
            item.UpdateConnectionStatus();
        }

        public bool WasConnectionAttempted
        {
            get { return (bool)GetValue(WasConnectionAttemptedProperty); }
            set { SetValue(WasConnectionAttemptedProperty, value); }
        }

        public static void HandleWasConnectionAttemptedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var item = obj as InstrumentDataTemplateTiny;
            item.UpdateConnectionStatus();
        }

        public bool IsConnecting
        {
            get { return (bool)GetValue(IsConnectingProperty); }
            set { SetValue(IsConnectingProperty, value); }
        }

        public static void HandleIsConnectingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var item = obj as InstrumentDataTemplateTiny;
            item.UpdateConnectionStatus();
        }

        /// <summary>
        /// Each of these localized labels is looked up through CommonStringProvider on every read
        /// rather than cached.
        /// </summary>
        public string SendDeviceClearString
        {
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUISendDeviceClear"); }
        }

        public string WebInterfaceString
        {
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWebInterface"); }
        }

        public string ProductWebpageString
        {
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIProductWebpage"); }
        }

        public string RefreshInstrumentString
        {
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIRefreshInstrument"); }
        }

        public InstrumentDataTemplateTiny()
        {
            InitializeComponent();
        }

        private void HandleSelectedChanged(bool newValue, Control stateRef)
        {
            if (me == null)
            {
                me = stateRef;
            }
            if (newValue)
            {
                VisualStateManager.GoToState(stateRef, "Selected", true);
            }
            else
            {
                VisualStateManager.GoToState(stateRef, "Unselected", true);
            }
        }

        private void UpdateConnectionStatus()
        {
            // IsConnecting wins over everything, then a tile with no attempt gets
            // ConnectionNotAttemptedGrid, and Connected needs attempted, identified and able
            // together; every other combination gives NotConnected. For example, attempted and
            // identified but not able gives NotConnected, while IsConnecting true with all the
            // others true still gives Connecting.
            string state = null;
            if (IsConnecting)
            {
                state = "Connecting";
            }
            else if (!WasConnectionAttempted)
            {
                state = "ConnectionNotAttemptedGrid";
            }
            else if (WasConnectionAttempted && !IsIdentified)
            {
                state = "NotConnected";
            }
            else if (WasConnectionAttempted && IsIdentified && IsAbleToConnect)
            {
                state = "Connected";
            }
            else if (WasConnectionAttempted && IsIdentified && !IsAbleToConnect)
            {
                state = "NotConnected";
            }
            else
            {
                state = "NotConnected";
            }
            // The chosen state is applied through the popup content element rather than on this
            // control.
            this.popUpContent.SetConnectionStatusVisualState(state);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            this._IsMouseOver = true;
            if(this.me == null)
            {
                this.me = (Control)sender;
            }
            VisualStateManager.GoToState((Control)sender, "MouseOver", true);
            CheckPopup((Control)sender);
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the right button acts here; it mirrors the hover path with the RightClick state
            // and repositions the popup.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                this._IsMouseOver = true;
                if (this.me == null)
                {
                    this.me = (Control)sender;
                }
                VisualStateManager.GoToState((Control)sender, "RightClick", true);
                CheckPopup((Control)sender);
            }
        }

        private void CheckPopup(Control reference)
        {
            // Origin of the reference control in main-window coordinates; it falls back to (0,0)
            // when there is no main window or the transform throws, for example when the control
            // is not under the main window.
            Point transformed;
            try
            {
                GeneralTransform trans;
                if(Application.Current.MainWindow == null)
                {
                    transformed = new Point(0, 0);
                }
                else
                {
                    trans = reference.TransformToAncestor(Application.Current.MainWindow);
                    transformed = trans.Transform(new Point(0, 0));
                }

            }
            catch (Exception)
            {
                transformed = new Point(0, 0);
            }
            // Measuring with unbounded size gives the popup child's natural DesiredSize, which the
            // placement below needs even before the popup has been shown.
            this.popup.Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // xBind is the horizontal centre of the reference, and the popup is tested as if
            // centred there. Example: X 10, width 40 and popup width 200 give xBind 30 and a left
            // edge of -70, so the Right state with offset 100 is chosen.
            var xBind = transformed.X + (reference.ActualWidth / 2);
            var xBindLeft = xBind - (popup.Child.DesiredSize.Width / 2);
            var xBindRight = xBind + (popup.Child.DesiredSize.Width / 2);

            // Lifts the popup by half its own height, for example -40 for a height of 80.
            this.popup.VerticalOffset = -1 * (this.popup.Child.DesiredSize.Height / 2);
            if (xBindLeft < 0)
            {
                VisualStateManager.GoToState(popUpContent, "Right", true);
                this.popup.HorizontalOffset = 100;
            }
            else if (xBindRight > Application.Current.MainWindow.ActualWidth)
            {
                // The centred popup would pass the main window's right edge, so it switches to the
                // Left state and shifts 100 the other way.
                VisualStateManager.GoToState(popUpContent, "Left", true);
                this.popup.HorizontalOffset = -100;
            }
            else
            {
                VisualStateManager.GoToState(popUpContent, "Center", true);
                this.popup.HorizontalOffset = 0;
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.me == null)
            {
                this.me = (Control)sender;
            }
            this._IsMouseOver = false;
            // Closing is deferred so the pointer can move into the popup, whose enter handler sets
            // the flag back to true before the check runs.
            StartPopupCloser();
        }

        private void popup_MouseEnter(object sender, MouseEventArgs e)
        {
            // Keeps the popup open when the pointer crosses from the tile into it.
            this._IsMouseOver = true;
        }

        private void popup_MouseLeave(object sender, MouseEventArgs e)
        {
            this._IsMouseOver = false;
            StartPopupCloser();
        }

        private void StartPopupCloser()
        {
            // Pauses 50 ms on a worker thread, then checks the flag, and changes the visual state
            // through the Dispatcher because WPF elements must be changed on the UI thread. Each
            // leave starts its own worker, so several may be pending at once, and each checks the
            // flag on its own.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (( object a, DoWorkEventArgs b ) =>
            {
                Thread.Sleep(50);

                if (!this._IsMouseOver)
                {
                    this.Dispatcher.BeginInvoke(new System.Action(() => { VisualStateManager.GoToState(me, "Normal", true); }));
                }
            });
            worker.RunWorkerAsync();
        }
    }
}
