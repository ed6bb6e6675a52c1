/*
 * Attached properties that act when their value changes. Setting DataGridScrollToSelected on a
 * DataGrid scrolls its selected item into view. Setting TextBoxSelectAllHack on a TextBox focuses
 * it and selects all its text. Both hand the work to Utility.BeginInvokeSafe rather than running
 * it inside the property-change callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public class CommonBehaviors
    {
        #region DataGridScrollToSelected

        /// <summary>
        /// Typed as object and used only as a trigger: any change of value scrolls, whatever the
        /// new value is.
        /// </summary>
        public static readonly DependencyProperty DataGridScrollToSelectedProperty = DependencyProperty.RegisterAttached(
            "DataGridScrollToSelected",
            typeof(object),
            typeof(CommonBehaviors),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(DataGridScrollToSelectedChanged)));

        public static void SetDataGridScrollToSelected(UIElement element, object value)
        {
            element.SetValue(DataGridScrollToSelectedProperty, value);
        }

        public static bool GetDataGridScrollToSelected(UIElement element)
        {
            return (bool)element.GetValue(DataGridScrollToSelectedProperty);
        }

        public static void DataGridScrollToSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var grid = obj as DataGrid;
            // Nothing happens on non-DataGrid targets or when nothing is selected.
            if (grid == null || grid.SelectedItem == null)
            {
                return;
            }

            Utility.BeginInvokeSafe(new Action(() =>
            {
                // Layout is refreshed first so ScrollIntoView works from current row positions.
                grid.UpdateLayout();
                grid.ScrollIntoView(grid.SelectedItem, null);
            }));
        }

        #endregion

        #region TextBoxSelectAllHack

        public static readonly DependencyProperty TextBoxSelectAllHackProperty = DependencyProperty.RegisterAttached(
            "TextBoxSelectAllHack",
            typeof(bool),
            typeof(CommonBehaviors),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(TextBoxSelectAllHackChanged)));

        public static void SetTextBoxSelectAllHack(UIElement element, object value)
        {
            element.SetValue(TextBoxSelectAllHackProperty, value);
        }

        public static bool GetTextBoxSelectAllHack(UIElement element)
        {
            return (bool)element.GetValue(TextBoxSelectAllHackProperty);
        }

        /// <summary>
        /// Runs on every change, including a change back to false, because the new value is never
        /// checked.
        /// </summary>
        public static void TextBoxSelectAllHackChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is TextBox)
            {
                var text = obj as TextBox;
                Utility.BeginInvokeSafe(new Action(() =>
                {
                    text.Focus();
                    text.SelectAll();
                }));
            }
        }

        #endregion
    }
}
