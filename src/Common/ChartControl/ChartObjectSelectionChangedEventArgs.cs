/*
 * Event data for a selection change, listing chart objects added to the selection, removed from
 * it, and currently selected, each list starting empty.
 */
using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class ChartObjectSelectionChangedEventArgs : EventArgs
    {
        public List<ChartObject> AddedChartObjects;
        public List<ChartObject> RemovedChartObjects;
        public List<ChartObject> SelectedChartObjects;

        public ChartObjectSelectionChangedEventArgs()
        {
            AddedChartObjects = new List<ChartObject>();
            RemovedChartObjects = new List<ChartObject>();
            SelectedChartObjects = new List<ChartObject>();
        }
    }
}
