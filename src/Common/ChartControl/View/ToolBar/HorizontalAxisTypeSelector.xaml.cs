using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{
    public partial class HorizontalAxisTypeSelector : UserControl
    {
        /// <summary>
        /// Text for the dropdown header; null by default.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(HorizontalAxisTypeSelector), new PropertyMetadata(null));
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Starts as Double until a binding or setter supplies another label type.
        /// </summary>
        public static readonly DependencyProperty HorizontalAxisLabelTypeProperty = DependencyProperty.Register("HorizontalAxisLabelType", typeof(XAxisLabelType), typeof(HorizontalAxisTypeSelector), new PropertyMetadata(XAxisLabelType.Double));
        public XAxisLabelType HorizontalAxisLabelType
        {
            get { return (XAxisLabelType)GetValue(HorizontalAxisLabelTypeProperty); }
            set { SetValue(HorizontalAxisLabelTypeProperty, value); }
        }

        /// <summary>
        /// The three string properties below default to null and are not read by this class's code.
        /// </summary>
        public static readonly DependencyProperty HorizontalAxisTypeRelativeTimeProperty = DependencyProperty.Register("HorizontalAxisTypeRelativeTime", typeof(string), typeof(HorizontalAxisTypeSelector), new PropertyMetadata(null));
        public string HorizontalAxisTypeRelativeTime
        {
            get { return (string)this.GetValue(HorizontalAxisTypeRelativeTimeProperty); }
            set { this.SetValue(HorizontalAxisTypeRelativeTimeProperty, value); }
        }
        
        public static readonly DependencyProperty HorizontalAxisTypeDateTimeProperty = DependencyProperty.Register("HorizontalAxisTypeDateTime", typeof(string), typeof(HorizontalAxisTypeSelector), new PropertyMetadata(null));
        public string HorizontalAxisTypeDateTime
        {
            get { return (string)this.GetValue(HorizontalAxisTypeDateTimeProperty); }
            set { this.SetValue(HorizontalAxisTypeDateTimeProperty, value); }
        }
        
        public static readonly DependencyProperty HorizontalAxisTypeDateTimeUTCProperty = DependencyProperty.Register("HorizontalAxisTypeDateTimeUTC", typeof(string), typeof(HorizontalAxisTypeSelector), new PropertyMetadata(null));
        public string HorizontalAxisTypeDateTimeUTC
        {
            get { return (string)this.GetValue(HorizontalAxisTypeDateTimeUTCProperty); }
            set { this.SetValue(HorizontalAxisTypeDateTimeUTCProperty, value); }
        }

        public HorizontalAxisTypeSelector()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the KeyDown Event of the HorizontalAxisTypeSelector control to close the dropdown on an escape press.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Unchecking TriangleButton closes the dropdown. The same check is repeated in the
                // down, up, preview and popup handlers so that Escape closes it wherever focus
                // sits. Repeated unchecking does no harm.
                this.TriangleButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Handles the KeyUp Event of the TrianglePopup to close the dropdown on an escape press.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void TrianglePopup_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.TriangleButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Handles the PreviewKeyUp Event of the TrianglePopup to close the dropdown on an escape press.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void TrianglePopup_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.TriangleButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Handles the PreviewKeyDown event of the UserControl - HorizontalAxisTypeSelector control to close the dropdown on an escape press.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.TriangleButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Handles the IsVisibleChanged event of the Border control. 
        /// Focus is set on the border to properly detect a Escape press if the RadioButtons do not have Focus.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Border_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast assumes this handler is attached only to a Border; any other sender gives
            // null and the next line throws.
            Border s = sender as Border;
            // IsVisibleChanged also fires when the border hides, and focus is only taken when it
            // becomes visible.
            if (s.IsVisible)
            {
                // Focus sets logical focus and Keyboard.Focus sets keyboard focus. Both succeed
                // only if the border is focusable and enabled.
                s.Focus();
                Keyboard.Focus(s);
            }
        }
        
        /// <summary>
        /// Handles the GotFocus event of the RadioButton controls.
        /// Focus is set on the border to properly detect a Escape press. 
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void RadioButton_GotFocus(object sender, RoutedEventArgs e)
        {
            // A radio button that gets focus hands it straight back to the border, so Escape key
            // events always start from the border.
            this.FocusBorder.Focus();
            Keyboard.Focus(this.FocusBorder);
        }
    }
}
