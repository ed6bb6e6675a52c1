/*
 * Maps a window state to a bool for two-way binding. Normal gives false, and Maximized or
 * Minimized gives true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Keysight.BenchVue.Common.UI.Converters
{
    public class WindowStateToNullableBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is WindowState)
            {
                WindowState windowState = (WindowState)value;

                return windowState != WindowState.Normal;
            }
            else
            {
                // Input that is not a WindowState, null included, throws.
                throw new InvalidOperationException("Value provided must be a WindowState");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // true gives Maximized and false gives Normal, so a minimized window converts back as
            // Maximized.
            if (value is bool)
                return (bool)value ? WindowState.Maximized : WindowState.Normal;
            else
                throw new InvalidOperationException("Value provided must be a bool");
        }
    }
}
