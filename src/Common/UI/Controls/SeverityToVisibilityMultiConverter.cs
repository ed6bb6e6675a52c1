namespace Keysight.BenchVue.Common.UI.Controls
{
    #region Import Directives
  
    using System;
    using System.Windows;
    using System.Windows.Data;
    using KErrMgr = Keysight.BenchVue.Common.UI.ErrorManager;

    #endregion

    /// <summary>
    /// Combine information within a NotificiationMessageModel
    /// and a NotificationsFilterFlags to determine Visibility for NotificationMessage UI Control.
    /// </summary>
    public class SeverityToVisibilityMultiConverter : IMultiValueConverter
    {
        #region Convert Implementation

        /// <summary>Converts source values to a value for the binding target.</summary>
        /// <param name="values">An array of values that is provided by the source of the binding.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding must supply the severity first and the filter flags second. The order of
            // the inner bindings of the MultiBinding decides this.
            KErrMgr.CommonErrorSeverity severity = (KErrMgr.CommonErrorSeverity)values[0];
            NotificationsFilterFlags filter = values[1] as NotificationsFilterFlags;

            switch (severity)
            {
                case KErrMgr.CommonErrorSeverity.Message:
                    return retVal(filter.ShowMessages);
                case KErrMgr.CommonErrorSeverity.Warning:
                    return retVal(filter.ShowWarnings);
                case KErrMgr.CommonErrorSeverity.Error:
                    return retVal(filter.ShowErrors);
            }

            // A severity outside the three filtered levels is always shown, whatever the flags
            // say.
            return Visibility.Visible;
        }

        private Visibility retVal(bool val)
        {
            // A filtered-out notification is Collapsed rather than Hidden, so it takes no space in
            // the list.
            if (val == false)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        #endregion

        #region ConvertBack Implementation

        /// <summary>Converts the binding target value to the source binding values.</summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>An array of values that have been converted from the target value back to the source values.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion is one-way only. Two-way use would throw here.
            throw new NotSupportedException();
        }

        #endregion
    }
}
