/*
 * Event data carrying the trigger level value given to the constructor.
 */
using System;

namespace Keysight.BenchVue.Common.ChartControl
{
	public class TriggerLevelChangedEventArgs : EventArgs
	{
		public double Level { get; set; }

		public TriggerLevelChangedEventArgs(double level)
		{
			this.Level = level;
		}
	}
}
