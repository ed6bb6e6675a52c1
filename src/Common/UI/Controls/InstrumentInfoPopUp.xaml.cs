/*
 * Shows instrument details in a popup and keeps keyboard focus inside it. When PopupOpen becomes
 * true, and again when the control loads, it first tries to focus AutoStartCheckbox and otherwise
 * focuses the control itself. The visual state for the instrument's connection status is set from
 * outside through SetConnectionStatusVisualState. Mouse presses and double clicks are marked
 * handled here so they do not bubble out to the elements that host the popup. Releasing any key
 * sets PopupOpen back to false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for InstrumentInfoPopUp.xaml
    /// </summary>
    public partial class InstrumentInfoPopUp : UserControl
    {
        /// <summary>
        /// PopupOpen DependencyProperty
        /// </summary>
        public static readonly DependencyProperty PopupOpenProperty =
            DependencyProperty.Register(
                "PopupOpen",
                typeof(bool),
                typeof(InstrumentInfoPopUp),
                new UIPropertyMetadata(false, new PropertyChangedCallback(PopupOpenChanged)));
        
        public bool PopupOpen
        {
            get { return (bool)this.GetValue(PopupOpenProperty); }
            set { this.SetValue(PopupOpenProperty, value); }
        }

        /// <summary>
        /// Callback for PopupOpen DependencyProperty change.
        /// </summary>
        /// <param name="obj">InstrumentInfoPopUp</param>
        /// <param name="args"></param>
        public static void PopupOpenChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // This callback is registered only on PopupOpenProperty of this type, so obj is always
            // an InstrumentInfoPopUp here.
            InstrumentInfoPopUp view = obj as InstrumentInfoPopUp;
            view.HandlePopupOpenChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Method for handling PopupOpen changes.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        private void HandlePopupOpenChanged(object oldValue, object newValue)
        {
            bool oldBoolValue = (bool)oldValue;
            bool newBoolValue = (bool)newValue;


            // Only opening reacts here; setting PopupOpen to false, as the key handler does, runs
            // no focus logic.
            if (newBoolValue == true)
            {
                Utility.BeginInvokeSafe(() =>
                {
                    // Focus returns false when the checkbox cannot take focus, for example when it
                    // is hidden or not focusable. The control then makes itself focusable and
                    // focuses itself, so key presses still reach UserControl_KeyUp and can close
                    // the popup.
                    if (!this.AutoStartCheckbox.Focus())
                    {
                        this.Focusable = true;
                        this.Focus();
                    }
                });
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
        public static readonly DependencyProperty ShowAutoStartProperty = DependencyProperty.Register("ShowAutoStart", typeof(bool), typeof(InstrumentInfoPopUp),
            new UIPropertyMetadata(false));



        /// <summary>
        /// Exposes the grid1 element from the XAML as it is, with no copy or wrapper.
        /// </summary>
        public Grid Arrrow
        {
            get { return this.grid1; }
        }

        public InstrumentInfoPopUp()
        {
            this.InitializeComponent();
            this.Loaded += InstrumentInfoPopUp_Loaded;
        }

        void InstrumentInfoPopUp_Loaded(object sender, RoutedEventArgs e)
        {
            // Repeats the focus grab when the popup first loads, because the PopupOpen callback
            // runs only when the value changes.
            StealFocus();
        }

        /// <summary>
        /// shows the visual state matching the selected instrument's connection status
        /// </summary>
        /// <param name="stateName"></param>
        public void SetConnectionStatusVisualState(string stateName)
        {
            // stateName must match a visual state defined for this control; if it does not,
            // GoToState returns false and the current state stays.
            VisualStateManager.GoToState(this, stateName, true);
        }

        public void StealFocus()
        {
            Utility.BeginInvokeSafe(() =>
            {
                if (!this.AutoStartCheckbox.Focus())
                {
                    this.Focusable = true;
                    this.Focus();
                }
            });

        }

        #region Mouse Events

        void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; // don't let the mouse down bubble up to the parent
        }

        void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double clicks also stop here, so the host never sees them.
            e.Handled = true;
        }

        void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview of the second press handled stops the double click before
            // handlers further along the route can act on it.
            if (e.ClickCount == 2)
            {
                e.Handled = true;
            }
        }
        #endregion

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key release closes the popup, including keys such as Tab or Shift.
            this.PopupOpen = false;
        }
    }
}
