/*
 * Event data for scaling the selected chart objects, with horizontal and vertical flags that are
 * both false by default.
 */
using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class ChartScaleEventArgs : EventArgs
    {
        public List<ChartObject> SelectedChartObjects;
        public bool IsHorizontalScale = false;
        public bool IsVerticalScale = false;

        public ChartScaleEventArgs()
        {
            SelectedChartObjects = new List<ChartObject>();
        }
    }
}
