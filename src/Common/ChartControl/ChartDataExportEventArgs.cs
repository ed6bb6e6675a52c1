/*
 * Event data for a data export: the selected chart objects, starting as an empty list, plus a
 * horizontal start and span.
 */
using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class ChartDataExportEventArgs : EventArgs
    {
        public List<ChartObject> SelectedChartObjects;
        public double StartX;
        public double SpanX;

        public ChartDataExportEventArgs()
        {
            SelectedChartObjects = new List<ChartObject>();
        }
    }
}
