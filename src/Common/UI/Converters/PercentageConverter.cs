/*
 * Multiplies the bound value by the converter parameter, parsing both with invariant culture, so a
 * value of 200 with parameter 0.5 yields 100.0.
 */
using Keysight.BenchVue.Common.TypeSystem;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Keysight.BenchVue.Common.UI.Converters
{
	/// <summary>
	/// Converter that converts a value to a percentage value of the parameter
	/// </summary>
	public class PercentageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// Both inputs are logged first. A null value or parameter throws here, and the
				// catch logs it and rethrows it.
				BenchVueLogger.Instance.Log("PercentageConverter -> {0}", value.ToString()); 
				BenchVueLogger.Instance.Log("PercentageConverter -> {0}", parameter.ToString()); 

				return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
			}
			catch(Exception ex)
			{
				BenchVueLogger.Instance.Log("PercentageConverter -> Exception {0}", ex.Message);
				// A bare throw keeps the original stack trace after the message is logged.
				throw; 
			} 
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way only.
			throw new NotSupportedException();
		}
	}
}
