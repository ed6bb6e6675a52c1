namespace Keysight.BenchVue.Common.Automation
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// OS TextBoxHelper static class used for attaching properties to TextBoxes.
    /// The SelectedText and SelectionStart properties of the TextBox class are not
    /// DependencyProperties, hence two way binding on them fails; these attached properties solve that.
    /// </summary>
    public static class TextBoxHelper
    {
        /// <summary>
        /// DependencyProperty Definition for SelectText used to indicate if text is currently selected within the TextBox or not
        /// </summary>
        public static readonly DependencyProperty SelectedTextProperty = DependencyProperty.RegisterAttached(
            "SelectedText",
            typeof(string),
            typeof(TextBoxHelper),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                SelectedTextChanged));

        /// <summary>
        /// Static Method for getting just the selected text from a DependencyObject
        /// </summary>
        /// <param name="obj">DependencyObject to pull SelectText from</param>
        /// <returns>Selected Text string</returns>
        public static string GetSelectedText(DependencyObject obj)
        {
            return (string)obj.GetValue(SelectedTextProperty);
        }

        /// <summary>
        /// Static Method for setting the selected Text for a DependencyObject
        /// </summary>
        /// <param name="obj">DependencyObject to set SelectedText value to</param>
        /// <param name="value">New value for SelectText</param>
        public static void SetSelectedText(DependencyObject obj, string value)
        {
            obj.SetValue(SelectedTextProperty, value);
        }

        /// <summary>
        /// Used to indicate if the Selected Text property has changed in some form, and gets the right interesting text values
        /// </summary>
        /// <param name="obj">Parent object changing it's property</param>
        /// <param name="e">EventArgs containing the new value</param>
        private static void SelectedTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TextBox tBox = obj as TextBox;

            if (tBox != null)
            {
                // The handler is attached only on the null-to-text transition and detached only on
                // text-to-null, so changes between two non-null strings never add a second
                // handler. Because the default is null, selection changes are reported only after
                // a binding has pushed a non-null string.
                if (e.OldValue == null && e.NewValue != null)
                {
                    tBox.SelectionChanged += tb_SelectionChanged;
                }
                else if (e.OldValue != null && e.NewValue == null)
                {
                    tBox.SelectionChanged -= tb_SelectionChanged;
                }

                string newValue = e.NewValue as string;
                // Assigning TextBox.SelectedText replaces the currently selected characters with
                // newValue, so a source-side change edits the text. It also raises
                // SelectionChanged, which writes the value back. The inequality check ends that
                // round trip.
                if (newValue != null && newValue != tBox.SelectedText)
                {
                    tBox.SelectedText = newValue;
                }
            }
        }

        /// <summary>
        /// Handles the SelectedText property change when the Selected Text changes internal to the TextBox
        /// </summary>
        /// <param name="sender">Textbox that changed</param>
        /// <param name="e">EventArgs containing information about the change</param>
        private static void tb_SelectionChanged(object sender, RoutedEventArgs e)
        {
            TextBox tBox = sender as TextBox;

            if (tBox != null)
            {
                // SetValue re-enters SelectedTextChanged. The value now equals tBox.SelectedText,
                // so no further assignment happens. With the default two-way binding, this pushes
                // the new selection to the source.
                SetSelectedText(tBox, tBox.SelectedText);
            }
        }

        /// <summary>
        /// SelectionStart is also not DependencyProperty hence attached new Dependency property along the lines
        /// of SelectedText
        /// </summary>
        public static readonly DependencyProperty SelectionStartProperty = DependencyProperty.RegisterAttached(
            "SelectionStart",
            typeof(int),
            typeof(TextBoxHelper),
            new FrameworkPropertyMetadata(
                int.MinValue,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                SelectionStartChanged));

        /// <summary>
        /// Get SelectionStart attached property
        /// </summary>
        /// <param name="obj">dependency object to store the SelectionStart in</param>
        /// <returns>SelectionStart</returns>
        public static int GetSelectionStart(DependencyObject obj)
        {
            return (int)obj.GetValue(SelectionStartProperty);
        }

        /// <summary>
        /// Get Set attached property
        /// </summary>
        /// <param name="obj">dependency object to store the SelectionStart in</param>
        /// <param name="value">new SelectionStart value</param>
        public static void SetSelectionStart(DependencyObject obj, int value)
        {
            obj.SetValue(SelectionStartProperty, value);
        }

        /// <summary>
        /// Handles setting the new SelectionStart when the text box has changed 
        /// </summary>
        /// <param name="obj">Parent object containing the SelectionStart property</param>
        /// <param name="e">EventArgs containing the new value</param>
        private static void SelectionStartChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TextBox tBox = obj as TextBox;

            if (tBox != null)
            {
                // unsubscribe first to avoid multiple subscription
                tBox.SelectionChanged -= tb_SelectionStartChanged;
                // Because the handler is removed before it is added, exactly one subscription
                // remains however many times the value changes. Subscription starts only once the
                // value first differs from its int.MinValue default.
                tBox.SelectionChanged += tb_SelectionStartChanged;
                object newValue = e.NewValue;

                // If the text box changes and the SelectedStart is set to something, check it against the current value and set the Textbox accordingly
                if (newValue != null && (int)newValue != tBox.SelectionStart)
                {
                    // Assigning SelectionStart raises SelectionChanged, which writes the same
                    // value back through SetSelectionStart. The inequality check above then stops
                    // the loop.
                    tBox.SelectionStart = (int)newValue;
                }
            }
        }

        /// <summary>
        /// Changes the SelectionStart whenever the textbox is changed and that was an interesting property to look at
        /// </summary>
        /// <param name="sender">Textbox that changed</param>
        /// <param name="e">EventArgs containing the information about the change</param>
        private static void tb_SelectionStartChanged(object sender, RoutedEventArgs e)
        {
            TextBox tBox = sender as TextBox;

            if (tBox != null)
            {
                // Re-enters SelectionStartChanged, which re-subscribes (still one handler) and
                // finds the value already equal to tBox.SelectionStart.
                SetSelectionStart(tBox, tBox.SelectionStart);
            }
        }
    }
}
