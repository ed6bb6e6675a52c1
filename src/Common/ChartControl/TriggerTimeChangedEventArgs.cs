/*
 * Event data carrying the trigger time value given to the constructor.
 */
using System;

namespace Keysight.BenchVue.Common.ChartControl
{
	public class TriggerTimeChangedEventArgs : EventArgs
	{
		public double TriggerTime { get; set; }

		public TriggerTimeChangedEventArgs(double Time)
		{
			this.TriggerTime = Time;
		}
	}
}
