using System;
using System.Collections.Generic;
using System.Windows;
using Keysight.BenchVue.Common.ChartControl.Model;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// The chart half of DataUtilities: the sample a time or X value falls on. -1 when none.
    /// </summary>
    public partial class DataUtilities
    {
        /// <summary>Index into Min/Avg/Max of the reduction bucket holding the time.</summary>
        public int GetReducedPointsIndex(DoubleDataConstantSamplePeriodPoints points, double time)
        {
            if (points == null || points.Period <= 0)
                return -1;
            int index = (int)Math.Floor((time - points.StartTime) / points.Period);
            return index >= points.StartIndex && index < points.StartIndex + points.Length ? index : -1;
        }

        /// <summary>Index of the last point at or before x (points sorted by X).</summary>
        public int GetDataPointsIndex(List<Point> points, double x)
        {
            if (points == null || points.Count == 0 || x < points[0].X)
                return -1;
            int lo = 0, hi = points.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (points[mid].X <= x) lo = mid; else hi = mid - 1;
            }
            return lo;
        }

        /// <summary>Index of the point nearest to x, where a point marker snaps.</summary>
        public int GetDataPointsIndexforPM(List<Point> points, double x)
        {
            if (points == null || points.Count == 0)
                return -1;
            int i = GetDataPointsIndex(points, x);
            if (i < 0)
                return 0;
            if (i + 1 < points.Count && points[i + 1].X - x < x - points[i].X)
                return i + 1;
            return i;
        }
    }
}
