/*
 * Event data pairing a chart object with a vertical scale value, both set by the constructor.
 */
using System;

namespace Keysight.BenchVue.Common.ChartControl
{
	public class VerticalScaleChangedEventArgs : EventArgs
	{
        public ChartObject ChartObject { get; set; }
		public double Scale { get; set; }
	
		public VerticalScaleChangedEventArgs(ChartObject chartObject, double scale)
		{
			this.ChartObject = chartObject;
			this.Scale = scale;
		}
	}
}
