/*
 * Event data pairing a chart object with a vertical offset value, both set by the constructor.
 */
using System;

namespace Keysight.BenchVue.Common.ChartControl
{
	public class VerticalOffsetChangedEventArgs : EventArgs
	{
        public ChartObject ChartObject { get; set; }
		public double Offset { get; set; }
	
		public VerticalOffsetChangedEventArgs(ChartObject chartObject, double offset)
		{
			this.ChartObject = chartObject;
			this.Offset = offset;
		}
	}
}
