/*
 * Backs a WPF control that shows one instrument entry and a context popup with its details. Six
 * boolean dependency properties describing the connection each route their change callback into
 * UpdateConnectionStatus, which reduces them to one state name and applies it to both this control
 * and the popUpContent element, while IsSelected switches between the Selected and Unselected
 * states. A right-button release opens the popup, and CheckPopup places it beside the entry
 * relative to the main window; a popup close or any key release clears PopupIsOpen. Mouse enter
 * and leave on the control and on the popup keep a hover flag that StartPopupCloser reads after a
 * short delay before returning the control held in me to the Normal state.
 */
using Keysight.BenchVue.Common.Resources;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for InstrumentDataTemplate2.xaml
    /// </summary>
    public partial class InstrumentDataTemplate2 : UserControl
    {
        /// <summary>
        /// Control whose visual state StartPopupCloser resets; it is filled by whichever comes
        /// first of a selection change, a mouse leave or a right-click, and later calls never
        /// replace it.
        /// </summary>
        private Control me;
        /// <summary>
        /// Hover flag, set true on entering the control or the popup and on a right-click, and
        /// false on leaving either; StartPopupCloser reads it from a worker thread.
        /// </summary>
        private bool _IsMouseOver;

        /// <summary>
        /// Defaults to false. Its change callback does no work in this code-behind.
        /// </summary>
        public static readonly DependencyProperty ShowAutoStartProperty = DependencyProperty.Register(
          "ShowAutoStart", typeof(bool), typeof(InstrumentDataTemplate2),
              new UIPropertyMetadata(false, new PropertyChangedCallback(HandleShowAutoStartChanged)));

        public bool ShowAutoStart
        {
            get { return (bool)GetValue(ShowAutoStartProperty); }
            set { SetValue(ShowAutoStartProperty, value); }
        }

        public static void HandleShowAutoStartChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Has no change callback, so setting it does not itself open or close anything here;
        /// popup_Closed and UserControl_KeyUp clear it, and a right-click sets it.
        /// </summary>
        public static readonly DependencyProperty PopupIsOpenProperty = DependencyProperty.Register(
           "PopupIsOpen", typeof(bool), typeof(InstrumentDataTemplate2),
           new PropertyMetadata(false));

        public bool PopupIsOpen
        {
            get { return (bool)GetValue(PopupIsOpenProperty); }
            set { SetValue(PopupIsOpenProperty, value); }
        }

        /// <summary>
        /// Each change drives HandleSelectedChanged, which moves the control to Selected or
        /// Unselected.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(InstrumentDataTemplate2),
            new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsSelectedChanged)));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public static void HandleIsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var c = obj as InstrumentDataTemplate2;
            // The control passes itself as the state target, so me becomes this control when
            // selection is the first event to set it.
            c.HandleSelectedChanged((bool)args.NewValue, c);
        }

        /// <summary>
        /// This flag and the five below share one reaction: any change recomputes the state from
        /// all six current values, so the order in which bound values arrive does not affect the
        /// final state.
        /// </summary>
        public static readonly DependencyProperty IsAbleToConnectProperty = DependencyProperty.Register(
            "IsAbleToConnect", typeof(bool), typeof(InstrumentDataTemplate2),
            new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsAbleToConnectChanged)));

        public bool IsAbleToConnect
        {
            get { return (bool)GetValue(IsAbleToConnectProperty); }
            set { SetValue(IsAbleToConnectProperty, value); }
        }

        public static void HandleIsAbleToConnectChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var c = obj as InstrumentDataTemplate2;
            c.UpdateConnectionStatus();
        }

        public static readonly DependencyProperty IsInstrumentInUseProperty = DependencyProperty.Register(
            "IsInstrumentInUse", typeof(bool), typeof(InstrumentDataTemplate2),
            new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsInstrumentInUseChanged)));

        public bool IsInstrumentInUse
        {
            get { return (bool)GetValue(IsInstrumentInUseProperty); }
            set { SetValue(IsInstrumentInUseProperty, value); }
        }

        public static void HandleIsInstrumentInUseChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var c = obj as InstrumentDataTemplate2;
            c.UpdateConnectionStatus();
        }

        public static readonly DependencyProperty IsIdentifiedProperty = DependencyProperty.Register(
          "IsIdentified", typeof(bool), typeof(InstrumentDataTemplate2),
          new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsIdentifiedChanged)));

        public bool IsIdentified
        {
            get { return (bool)GetValue(IsIdentifiedProperty); }
            set { SetValue(IsIdentifiedProperty, value); }
        }

        public static void HandleIsIdentifiedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var c = obj as InstrumentDataTemplate2;
            c.UpdateConnectionStatus();
        }

        public static readonly DependencyProperty IsUnLicensedProperty = DependencyProperty.Register(
         "IsUnLicensed", typeof(bool), typeof(InstrumentDataTemplate2),
         new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsUnLicensedChanged)));

        public bool IsUnLicensed
        {
            get { return (bool)GetValue(IsUnLicensedProperty); }
            set { SetValue(IsUnLicensedProperty, value); }
        }

        public static void HandleIsUnLicensedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var c = obj as InstrumentDataTemplate2;
            c.UpdateConnectionStatus();
        }

        public static readonly DependencyProperty WasConnectionAttemptedProperty = DependencyProperty.Register(
          "WasConnectionAttempted", typeof(bool), typeof(InstrumentDataTemplate2),
          new UIPropertyMetadata(false, new PropertyChangedCallback(HandleWasConnectionAttemptedChanged)));

        public bool WasConnectionAttempted
        {
            get { return (bool)GetValue(WasConnectionAttemptedProperty); }
            set { SetValue(WasConnectionAttemptedProperty, value); }
        }

        public static void HandleWasConnectionAttemptedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var c = obj as InstrumentDataTemplate2;
            c.UpdateConnectionStatus();
        }
       
        public static readonly DependencyProperty IsConnectingProperty = DependencyProperty.Register(
            "IsConnecting", typeof(bool), typeof(InstrumentDataTemplate2),
            new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsConnectingChanged)));

        public bool IsConnecting
        {
            get { return (bool)GetValue(IsConnectingProperty); }
            set { SetValue(IsConnectingProperty, value); }
        }
        public static void HandleIsConnectingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var c = obj as InstrumentDataTemplate2;
            c.UpdateConnectionStatus();
        }

        /// <summary>
        /// Defaults to null, in which case a double-click does nothing.
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register(
            "DoubleClickCommand", typeof(ICommand), typeof(InstrumentDataTemplate2),
            new UIPropertyMetadata(null));

        public ICommand DoubleClickCommand
        {
            get { return (ICommand)GetValue(DoubleClickCommandProperty); }
            set { SetValue(DoubleClickCommandProperty, value); }
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //make sure this event wasn't already handled
            if (e.Handled)
            {
                return;
            } 
            if (e.ChangedButton == MouseButton.Left)
            {
                // The only gate is that a command is bound; it then runs with a null parameter.
                bool canExecute = DoubleClickCommand != null;
                if (canExecute)
                {
                    DoubleClickCommand.Execute(null);
                }
            }
          
        }


        /// <summary>
        /// Each of these four labels is looked up again through the shared string provider every
        /// time the getter is read.
        /// </summary>
        public string SendDeviceClearString { get => CommonStringProvider.Instance.AppStringProvider.GetString("CommonUISendDeviceClear"); }
        public string WebInterfaceString { get => CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWebInterface"); }
        public string ProductWebpageString { get => CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIProductWebpage"); }
        public string RefreshInstrumentString { get => CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIRefreshInstrument"); }


        public InstrumentDataTemplate2()
        {
            this.InitializeComponent();
            
            // Subscribed after InitializeComponent because the named popup element only exists
            // once the XAML has been loaded.
            this.popup.Closed += popup_Closed;
        }

        void popup_Closed(object sender, EventArgs e)
        {
            // Runs whenever the popup closes, for any reason, so the bound flag stays in step with
            // the real popup.
            this.PopupIsOpen = false;
        }

        private void HandleSelectedChanged(bool newValue, Control stateRef)
        {
            // Keeps the first target only; a later call leaves me unchanged.
            if (this.me == null)
            {
                this.me = stateRef;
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

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this._IsMouseOver = true;
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void UpdateConnectionStatus()
        {
            // The checks run in priority order, and the first match wins. IsConnecting overrides
            // every other flag, and with no connection attempted the remaining flags are ignored.
            // Every other path gives NotConnected except attempted, identified and able to
            // connect, which gives Connected.
            string newState = null;
            // Use if/else-if statements to avoid showing wrong status due to stale connected/disconnected info
            if(IsConnecting)
            {
                newState = "Connecting";
            }
            else if (!WasConnectionAttempted)
            {
                newState = "ConnectionNotAttemptedGrid";
            }
            else if (WasConnectionAttempted && !IsIdentified)
            {
                newState = "NotConnected";
            }
            else if (WasConnectionAttempted && IsIdentified && IsAbleToConnect)
            {
                newState = "Connected";
            }
            else if (WasConnectionAttempted && IsIdentified && !IsAbleToConnect)
            {
                newState = "NotConnected";
            }
            else 
            {
                newState = "NotConnected";
            }

            // Licensing and in-use only refine a Connected result; for any other state those two
            // flags are ignored. In-use is checked last and so wins: Connected with both flags
            // true ends as InstrumentInUse, not Unlicensed.
            if (newState == "Connected")
            {
                if (IsUnLicensed)
                {
                    newState = "Unlicensed";
                }

                if (IsInstrumentInUse)
                {
                    newState = "InstrumentInUse";
                }
            }

            
            VisualStateManager.GoToState(this, newState, true);
            // The popup content shows the same state name as the entry, so both are updated from
            // one result.
            popUpContent.SetConnectionStatusVisualState(newState);
        }

        private void CheckPopup(Control reference, InstrumentInfoPopUp popUpContent)
        {
            Point relativePoint;
            try
            {
                // Position of the entry's top-left corner in main-window coordinates.
                // TransformToAncestor throws when the main window is not a visual ancestor of the
                // entry, and the fallback then measures from the window origin.
                relativePoint = reference.TransformToAncestor(Application.Current.MainWindow).Transform(new Point(0, 0));
            }
            catch (Exception)
            {
                relativePoint = new Point(0, 0);
            }

            // Measuring with unlimited space makes DesiredSize the popup content's natural size,
            // which the offsets below are built from.
            popup.Child.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            // Example: the entry at Y 20 with height 40 gives a center of 40; a popup 300 high
            // then gives top -110 and bottom 190.
            double center = relativePoint.Y + (reference.ActualHeight / 2);
            double top = (center) - (popup.Child.DesiredSize.Height / 2);
            double bottom = (center) + (popup.Child.DesiredSize.Height / 2);

            // Shifts the popup left by half its width plus 50; a width of 200 gives -150.
            popup.HorizontalOffset = -1 * ((popup.Child.DesiredSize.Width / 2) + 50);

            // If centering would push the popup above the window, it uses the Down state and drops
            // by half its height less 85; a height of 300 gives 65.
            if (top < 0)
            {
                VisualStateManager.GoToState(popUpContent, "Down", true);
                popup.VerticalOffset = (popup.Child.DesiredSize.Height / 2) - 85;
            }
            else if( bottom > Application.Current.MainWindow.ActualHeight)
            {
                VisualStateManager.GoToState(popUpContent, "Up", true);
                popup.VerticalOffset = (-1 * (popup.Child.DesiredSize.Height / 2)) + 85;
            }
            else
            {
                VisualStateManager.GoToState(popUpContent, "Center", true);
                popup.VerticalOffset = 0;
            }
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.me == null)
            {
                // The first leave can set me to the sender, so the closer has a target even before
                // any selection or right-click.
                this.me = (Control)sender;
            }
          
            this._IsMouseOver = false;
        }

        #region popup visual state details

        private void popup_MouseEnter(object sender, MouseEventArgs e)
        {
            this._IsMouseOver = true;
        }

        private void popup_MouseLeave(object sender, MouseEventArgs e)
        {
            this._IsMouseOver = false;
        }

        private void StartPopupCloser()
        {
            BackgroundWorker bw = new BackgroundWorker();
            // The 50 ms wait runs off the UI thread; a pointer that moves from the control onto
            // the popup within that time sets the hover flag back to true, and the state is then
            // left alone.
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler((a, b) =>
            {
                Thread.Sleep(50);
                if (!this._IsMouseOver)
                {
                    // Visual state changes must run on the control's UI thread, so the reset is
                    // queued through the Dispatcher rather than run on the worker.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                       {
                           VisualStateManager.GoToState(this.me, "Normal", true);
                       }));
                }
            });
            bw.RunWorkerAsync();
        }
        #endregion

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                // Marks the pointer as hovering so that a closer already running does not reset
                // the state while the popup opens.
                this._IsMouseOver = true;
                if (this.me == null)
                {
                    this.me = (Control)sender;
                }
                // Opens the popup and sets the bound flag in one assignment before CheckPopup
                // positions it, because positioning depends on popup.Child being measurable.
                this.PopupIsOpen = this.popup.IsOpen = true;
                this.CheckPopup((Control)sender, this.popUpContent);
                // Moves keyboard focus onto the popup after it has been placed.
                popup.Focus();
            }
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key release clears only the dependency property; popup.IsOpen is not touched
            // here.
            this.PopupIsOpen = false;
        }
    }
}
