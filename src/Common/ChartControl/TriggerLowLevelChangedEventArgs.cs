/*
 * Event data carrying the trigger low level value given to the constructor.
 */
using System;

namespace Keysight.BenchVue.Common.ChartControl
{
	public class TriggerLowLevelChangedEventArgs : EventArgs
	{
		public double LowLevel { get; set; }

		public TriggerLowLevelChangedEventArgs(double level)
		{
			this.LowLevel = level;
		}
	}
}
