/*
 * Decides whether one dialog button is shown. It takes the dialog's button option as the bound
 * value and the button's identifier string as ConverterParameter. Each option names the
 * identifiers it shows, and any other identifier, like the None option, yields Collapsed. For
 * example, ButtonOKCancel with BUTTON_CANCEL gives Visible, but the same option with BUTTON_YES
 * gives Collapsed.
 */
using Keysight.BenchVue.Common.UI.Controls;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Keysight.BenchVue.Common.UI.Converters
{
    public class BenchVueDialogButtonStyleToVisibityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not the button option enum, null included, throws instead of
            // returning a visibility.
            if(value is BenchVueDialogButtonOptions)
            {
                BenchVueDialogButtonOptions dialogButton = (BenchVueDialogButtonOptions)value;

                switch (dialogButton)
                {
                    case BenchVueDialogButtonOptions.ButtonOK:

                        // string.Equals is ordinal and case-sensitive, so the parameter must match
                        // exactly, and a null parameter throws here.
                        if (parameter.ToString().Equals("BUTTON_OK"))
                            return Visibility.Visible;

                        break;

                    case BenchVueDialogButtonOptions.ButtonOKCancel:

                        if (parameter.ToString().Equals("BUTTON_OK") || parameter.ToString().Equals("BUTTON_CANCEL"))
                            return Visibility.Visible;

                        break;

                    case BenchVueDialogButtonOptions.ButtonYesNo:

                        if (parameter.ToString().Equals("BUTTON_YES") || parameter.ToString().Equals("BUTTON_NO"))
                            return Visibility.Visible;

                        break;

                    case BenchVueDialogButtonOptions.ButtonYesNoCancel:

                        if (parameter.ToString().Equals("BUTTON_YES") || parameter.ToString().Equals("BUTTON_NO") || parameter.ToString().Equals("BUTTON_CANCEL"))
                            return Visibility.Visible;

                        break;

                    case BenchVueDialogButtonOptions.ButtonCloseOnly:

                        if (parameter.ToString().Equals("BUTTON_CLOSE"))
                            return Visibility.Visible;

                        break;

                    case BenchVueDialogButtonOptions.ButtonCancel:

                        if (parameter.ToString().Equals("BUTTON_CANCEL"))
                            return Visibility.Visible;

                        break;

                    case BenchVueDialogButtonOptions.None:
                    default:
                        return Visibility.Collapsed;
                }

                // Reached when the option is known but the parameter names a button it does not
                // include.
                return Visibility.Collapsed;
            }
            else
            {
                throw new InvalidOperationException("Value provided must be a valid BenchVueDialogButton");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns Visible for any input, so no button option is recovered from a visibility.
            return Visibility.Visible;
        }
    }
}
