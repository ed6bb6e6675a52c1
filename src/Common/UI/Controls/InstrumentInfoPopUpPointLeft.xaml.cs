/*
 * A popup control with two bool dependency properties: PopupOpen, whose changes go through a
 * static callback to an instance handler, and ShowAutoStart. Once loaded, it asks for keyboard
 * focus for its auto-start checkbox, falling back to focusing the control itself. Releasing any
 * key while it has focus sets PopupOpen back to false. The mouse handlers mark presses and
 * double-clicks as handled so they stop at this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for the InstrumentInfoPopUpPointLeft.xaml
    /// </summary>
    public partial class  InstrumentInfoPopUpPointLeft : UserControl
    {
        /// <summary>
        /// Defaults to false; it is a dependency property, so it can be set by binding or style as
        /// well as from code.
        /// </summary>
        public static readonly DependencyProperty ShowAutoStartProperty =
          DependencyProperty.Register("ShowAutoStart", typeof(Boolean), typeof(InstrumentInfoPopUpPointLeft), new UIPropertyMetadata(false));

        /// <summary>
        /// Registers PopupOpenChanged as the change callback, so it runs on every real change of
        /// the value, including the one made by UserControl_KeyUp.
        /// </summary>
        public static readonly DependencyProperty PopupOpenProperty =
            DependencyProperty.Register("PopupOpen", typeof(Boolean), typeof(InstrumentInfoPopUpPointLeft), new UIPropertyMetadata(false, PopupOpenChanged));

        public bool PopupOpen
        {
            get { return (bool)GetValue(PopupOpenProperty); }
            set { SetValue(PopupOpenProperty, value); }
        }

        /// <summary>
        /// Handles changes of the PopupOpen property.
        /// </summary>
        public static void PopupOpenChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
           
            // The callback is static and shared by all instances, so the sender is cast back to
            // this type to reach the instance that changed.
            var instrumentControls = obj as InstrumentInfoPopUpPointLeft;
            instrumentControls.HandlePopupOpenChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Receives the boxed old and new values from the callback and unboxes them to bool.
        /// </summary>
        private void HandlePopupOpenChanged(object oldValue, object newValue)
        {
            var oldVal = (bool)oldValue;
            var newVal = (bool)newValue;

            // Only a change to true is acted on; a change to false does nothing here.
            if (newVal)
            {
                Utility.BeginInvokeSafe(() =>
                {
                });
            }
        }

        public bool ShowAutoStart
        {
            get { return (Boolean)GetValue(ShowAutoStartProperty); }
            set { SetValue(ShowAutoStartProperty, value); }
        }

        /// <summary>
        /// Exposes the grid1 element to callers under this name.
        /// </summary>
        public System.Windows.Controls.Grid Arrrow
        {
            get { return grid1; }
        }

        #region Constructors
        public InstrumentInfoPopUpPointLeft()
            : base()
        {
            InitializeComponent();
            // Focus is requested on Loaded rather than here, because an element cannot take
            // keyboard focus before it is part of a displayed visual tree.
            Loaded += new RoutedEventHandler(InstrumentInfoPopUp_Loaded);
        }

        /// <summary>
        /// Steal focus when the popup is loaded.
        /// </summary>
        private void InstrumentInfoPopUp_Loaded(object sender, RoutedEventArgs e)
        {
            StealFocus();
        }
        #endregion Constructors

        #region Internal Methods
        /// <summary>
        /// For changing the visual state of the instrument connection status.
        /// </summary>
        /// <param name="stateName"></param>
        public void SetConnectionStatusVisualState(string stateName)
        {
            // stateName must name a visual state known to this control; otherwise GoToState
            // returns false and nothing changes. Passing true plays the transitions.
            VisualStateManager.GoToState(this, stateName, true);
        }

        /// <summary>
        /// Steal the focus.
        /// </summary>
        public void StealFocus()
        {
            // The focus attempt is handed to Utility.BeginInvokeSafe rather than run inline.
            Utility.BeginInvokeSafe(() =>
            {
                // Focus returns false when the checkbox cannot take focus, for example when it is
                // hidden or disabled. The control is then made focusable and focused itself, so it
                // still receives the key events that close the popup.
                if (!this.AutoStartCheckbox.Focus())
                {
                    this.Focusable = true;
                    this.Focus();
                }
            });
        }
        #endregion Internal Methods

        #region events

        /// <summary>
        /// Marking the event handled stops it bubbling, so clicks inside the popup do not reach the
        /// elements that contain it.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// A preview handler runs while the event tunnels down, before child controls see it. Only
        /// the second click of a double-click is swallowed, so single clicks still reach the
        /// checkbox.
        /// </summary>
        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Any key release closes the popup, including Tab or Space pressed on the checkbox.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            PopupOpen = false;
        }

        #endregion
    }
}
