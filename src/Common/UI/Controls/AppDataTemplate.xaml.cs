/*
 * A WPF user control for an application tile. Selection moves the control between "Selected" and
 * "Unselected" visual states, and a left double-click runs a bound command. A right-click opens a
 * popup that shows one of two contents and places it against the main window's edges. Mouse enter
 * and leave on both the control and the popup share the _IsMouseOver flag. StartPopupCloser reads
 * that flag after a short delay on a background thread before sending the stored control `me` to
 * "Normal". The constructor binds PopupOpen two-way to InfoPopupOpen on the DataContext.
 */
namespace Keysight.BenchVue.Common.UI.Controls
{
    using Keysight.BenchVue.Common.Resources;
    using Keysight.BenchVue.Common.TypeSystem;
    using Keysight.BenchVue.Common.TypeSystem.Interop;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for AppDataTemplate.xaml
    /// </summary>
    public partial class AppDataTemplate : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to false; the constructor binds it two-way to InfoPopupOpen, so changes go back
        /// to the data context.
        /// </summary>
        public static readonly DependencyProperty PopupOpenProperty = DependencyProperty.Register("PopupOpen", typeof(bool), typeof(AppDataTemplate), new PropertyMetadata(false));
        public bool PopupOpen
        {
            get
            {
                return (bool)GetValue(PopupOpenProperty);
            }
            set
            {
                SetValue(PopupOpenProperty, value);
            }
        }

        /// <summary>
        /// Chooses which popup content a right-click shows: instPopUpContent when true,
        /// popUpContent when false.
        /// </summary>
        public static readonly DependencyProperty ShowInstInfoProperty = DependencyProperty.Register("ShowInstInfo", typeof(bool), typeof(AppDataTemplate), new UIPropertyMetadata(false, HandleShowInstInfoChanged));

        /// <summary>
        /// Acts only when the value becomes true, moving instPopUpContent to "InstrumentInUse"
        /// without animation; a change back to false leaves that state as it is.
        /// </summary>
        public static void HandleShowInstInfoChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            AppDataTemplate control = obj as AppDataTemplate;
            if((bool)args.NewValue)
            {
                VisualStateManager.GoToState(control.instPopUpContent, "InstrumentInUse", false);
            }
        }
        public bool ShowInstInfo
        {
            get
            {
                return (bool)GetValue(ShowInstInfoProperty);
            }
            set
            {
                SetValue(ShowInstInfoProperty, value);
            }
        }

        /// <summary>
        /// The change callback is empty, so the value is only stored for bindings to read.
        /// </summary>
        public static readonly DependencyProperty ShowAutoStartProperty = DependencyProperty.Register("ShowAutoStart", typeof(bool), typeof(AppDataTemplate), new UIPropertyMetadata(false, HandleShowAutoStartChanged));
        public static void HandleShowAutoStartChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            
        }
        public bool ShowAutoStart
        {
            get
            {
                return (bool)GetValue(ShowAutoStartProperty);
            }
            set
            {
                SetValue(ShowAutoStartProperty, value);
            }
        }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", 
            typeof(bool), 
            typeof(AppDataTemplate),
            new UIPropertyMetadata(false, HandleIsSelectedChanged));
        /// <summary>
        /// Forwards the new value to HandleSelectedChanged and passes the control itself as the
        /// visual-state target.
        /// </summary>
        public static void HandleIsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            AppDataTemplate control = obj as AppDataTemplate;
            control.HandleSelectedChanged((bool)args.NewValue, control);
        }

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

                
        /// <summary>
        /// Runs on a left-button double-click with a null parameter; with no command bound, the
        /// double-click does nothing.
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(AppDataTemplate), new UIPropertyMetadata(null));

        public ICommand DoubleClickCommand
        {
            get { return (ICommand)GetValue(DoubleClickCommandProperty); }
            set { SetValue(DoubleClickCommandProperty, value); }
        }

        
        #endregion Dependency Properties

        #region Private Members
        /// <summary>
        /// Target of the delayed "Normal" transition in StartPopupCloser. It is set only while
        /// still null, by the first of selection change, mouse leave or right-click, and is never
        /// replaced afterwards.
        /// </summary>
        Control me;
        
        /// <summary>
        /// True while the pointer is over the control or its popup. It is written by UI-thread
        /// handlers and read by the background worker in StartPopupCloser.
        /// </summary>
        private bool _IsMouseOver;
        #endregion Private Members

        #region Events

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (DoubleClickCommand != null)
                {
                    DoubleClickCommand.Execute(null);
                }
            }
            
        }

        #endregion Events

        #region Properties
        /// <summary>
        /// Each getter looks up the localized text from the shared string provider on every read,
        /// so bindings that re-read the property get the current language.
        /// </summary>
        public string SendDeviceClearString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUISendDeviceClear"); } }
        public string WebInterfaceString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWebInterface"); } }
        public string ProductWebpageString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIProductWebpage"); } }
        public string RefreshInstrumentString { get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIRefreshInstrument"); } }
        #endregion Properties

        #region Constructor
        public AppDataTemplate()
        {
            InitializeComponent();
          
            // The binding has no explicit source, so the path resolves against this control's
            // DataContext.
            Binding binding = new Binding("InfoPopupOpen");
            binding.Mode = BindingMode.TwoWay;
            SetBinding(PopupOpenProperty, binding);
        }

        /// <summary>
        /// Stores stateRef in `me` only if nothing is stored yet, then plays the animated
        /// "Selected" or "Unselected" transition on stateRef.
        /// </summary>
        private void HandleSelectedChanged(bool newValue, Control stateRef)
        {
            if (me == null)
            {
                me = stateRef;
            }
            if (newValue)
            {
                VisualStateManager.GoToState(stateRef,"Selected", true);
            }
            else
            {
                VisualStateManager.GoToState(stateRef, "Unselected", true);
            }
        }

        #endregion Constructor
        #region Public Methods
        #endregion Public Methods
        
        #region Private Implementation

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            _IsMouseOver = true;
        }

        /// <summary>
        /// Chooses "Down", "Up" or "Center" for popUpContent, and the popup's offsets, from where
        /// the reference control's vertical centre lies in the main window. Example: ypos 100 and
        /// height 40 give a centre of 120. A popup 300 high gives upCheck -30, so it picks "Down"
        /// with VerticalOffset 150 - 85 = 65.
        /// </summary>
        private void CheckPopup(Control reference, Control popUpContent)
        {
            double ypos = 0.0;
            try
            {
                // Takes the reference's top edge in main-window coordinates; if the transform
                // throws, it falls back to 0 and treats the control as sitting at the top.
                ypos = reference.TransformToAncestor(Application.Current.MainWindow).Transform(new Point(0, 0)).Y;
            }
            catch (Exception)
            {
                ypos = 0.0;
            }
            // Measures with unlimited space so DesiredSize holds the content's full size before
            // the popup lays it out.
            popup.Child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var centerVal = ypos + reference.ActualHeight/2;
            var upCheck = centerVal - popup.Child.DesiredSize.Height / 2;
            var downcheck = centerVal + popup.Child.DesiredSize.Height / 2;
            // Moves the popup left of the anchor by half its width plus 50; a width of 200 gives
            // -150.
            popup.HorizontalOffset = (-1) * (popup.Child.DesiredSize.Width/2 + 50);
            if(upCheck < 0)
            {
                VisualStateManager.GoToState(popUpContent, "Down", true);
                popup.VerticalOffset = popup.Child.DesiredSize.Height / 2 - 85;
            }
            else if(downcheck > Application.Current.MainWindow.ActualHeight)
            {
                // The popup would run past the bottom of the main window, so it opens upward,
                // mirroring the "Down" offset.
                VisualStateManager.GoToState(popUpContent, "Up", true);
                popup.VerticalOffset = -(popup.Child.DesiredSize.Height / 2 - 85);
            }
            else
            {
                // It fits in both directions, so it stays vertically centred on the anchor.
                VisualStateManager.GoToState(popUpContent, "Center", true);
                popup.VerticalOffset = 0;
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (me == null)
            {
                // Records the sender as the delayed-close target if nothing has set one yet.
                me = (Control)sender;
            }
            _IsMouseOver = false;
        }

        /// <summary>
        /// Hover over the popup counts as still over the tile, so moving from the control into the
        /// popup does not close it.
        /// </summary>
        private void popup_MouseEnter(object sender, MouseEventArgs e)
        {
            _IsMouseOver = true;
        }

        private void popup_MouseLeave(object sender, MouseEventArgs e)
        {
            _IsMouseOver = false;
        }

        //Required for duplicate close calls due to InfoPopupOpen binding updating
        private void StartPopupCloser()
        {
            // Waits off the UI thread, so a MouseEnter on the control or popup that follows a
            // leave can set the flag again before it is checked.
            var bw = new BackgroundWorker();
            bw.DoWork += (s, ev) =>
                {
                    System.Threading.Thread.Sleep(50);
                    if (!_IsMouseOver)
                    {
                        // The state change is sent to the dispatcher because visual states must be
                        // changed on the UI thread.
                        Dispatcher.BeginInvoke(new Action(() => { VisualStateManager.GoToState(me, "Normal", true); }), null);
                    }
                };
            bw.RunWorkerAsync();
        }

        #region Right Click Event Handler

        /// <summary>
        /// On a right button release, it marks the pointer as over the tile and records the sender
        /// as the close target. It then opens the popup, shows the content chosen by ShowInstInfo,
        /// hides the other, and places the visible one with CheckPopup.
        /// </summary>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            
            if (e.ChangedButton == MouseButton.Right)
            {
                _IsMouseOver = true;
                if (me == null)
                {
                    me = (Control)sender;
                }
                // Opens the popup before CheckPopup measures and places its child.
                popup.IsOpen = true;
                if (ShowInstInfo)
                {
                    instPopUpContent.Visibility = Visibility.Visible;
                    popUpContent.Visibility = Visibility.Collapsed;
                    CheckPopup((Control)sender, instPopUpContent);
                }
                else
                {
                    instPopUpContent.Visibility = Visibility.Collapsed;
                    popUpContent.Visibility = Visibility.Visible;
                    CheckPopup((Control)sender, popUpContent);
                }
                
            }
        }

        #endregion Right Click Event Handler

        #endregion Private Implementation

    }
}
