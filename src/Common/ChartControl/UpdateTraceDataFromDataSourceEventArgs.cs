/*
 * Event data giving a horizontal range, resolution and point minimum for updating trace data, with
 * IsHandled for handlers to set. Per-axis settings are keyed by AxisScale instance, which has no
 * equality override, so lookups match by reference.
 */
using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class UpdateTraceDataFromDataSourceEventArgs : EventArgs
    {
        public double StartX;
        public double SpanX;
        public double SpanXPerPixel;

        public int MinReducedPoints;

        public bool UseFastRoughData;
        public bool IsHandled { get; set; }
        public Dictionary<AxisScale, UpdateTraceDataFromDataSourceInfo> HorizontalAxisUpdateInfos;
    }
    public class UpdateTraceDataFromDataSourceInfo
    {
        public double StartX;
        public double SpanX;
        public double GraphTimePerPixel;
        public int MinReducedPoints;
        public bool UseFastRoughData;
    }
}
