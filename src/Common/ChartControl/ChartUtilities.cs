using System;
using System.Windows;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Helpers shared by the chart and its data reduction.
    /// </summary>
    public static class ChartUtilities
    {
        /// <summary>
        /// A measurement is valid when it is a finite number other than the instruments' overload
        /// and no-data values.
        /// </summary>
        public static bool IsValidMeasurement(double value)
        {
            return !(double.IsNaN(value) || double.IsInfinity(value)
                || value == 9.2233720368547e+13 || value == -9.2233720368547e+13 || value == 9.9e+37 || value == -9.9e+37);
        }

        /// <summary>
        /// Finds the samples of constant-period data (samples dataStartIndex .. dataStartIndex +
        /// dataLength - 1, the first at dataStartTime) that fall in [startTime, startTime + span].
        /// Unless onlyInside, one sample either side is added so lines reach the edges.
        /// firstSampleTime is the time of the sample at startIndex. False when none fall in.
        /// </summary>
        public static bool IsTimeSpanWithinDataBounds(bool onlyInside, double startTime, double span, int dataStartIndex, int dataLength, double period, double dataStartTime,
            out int startIndex, out int count, out double firstSampleTime)
        {
            startIndex = 0;
            count = 0;
            firstSampleTime = startTime;
            if (dataLength <= 0 || period <= 0 || double.IsNaN(startTime) || double.IsNaN(span))
            {
                return false;
            }
            double first = Math.Ceiling((startTime - dataStartTime) / period);
            double last = Math.Floor((startTime + span - dataStartTime) / period);
            if (!onlyInside)
            {
                first--;
                last++;
            }
            first = Math.Max(first, 0);
            last = Math.Min(last, dataLength - 1);
            if (last < first)
            {
                return false;
            }
            startIndex = dataStartIndex + (int)first;
            count = (int)(last - first) + 1;
            firstSampleTime = dataStartTime + first * period;
            return true;
        }

        /// <summary>
        /// A time in seconds with its engineering prefix and unit ("1.5 ms"). Decimal places are
        /// decimalPlaces, or precision when considerSpan and the span asks for fewer.
        /// </summary>
        public static string FormatTime(double time, string unit, int precision = 3, bool considerSpan = false, bool showDecimalTrailingZeros = false, string forcedPrefix = null, int decimalPlaces = 3)
        {
            int decimals = considerSpan ? Math.Min(precision, decimalPlaces) : decimalPlaces;
            if (forcedPrefix != null)
            {
                return FormatUtilities.FormatNumberForcedPrefix(time, forcedPrefix, 12, decimals + 1, showDecimalTrailingZeros, unit, true, true, null);
            }
            return FormatUtilities.FormatNumber(time, decimals, showDecimalTrailingZeros, unit, true, true, true);
        }

        public static Point AddPoints(Point a, Point b)
        {
            return new Point(a.X + b.X, a.Y + b.Y);
        }

        public static Point ScalePoint(Point p, double scaleX, double scaleY)
        {
            return new Point(p.X * scaleX, p.Y * scaleY);
        }
    }
}
