/*
 * Event data carrying the trigger high level value given to the constructor.
 */
using System;

namespace Keysight.BenchVue.Common.ChartControl
{
	public class TriggerHighLevelChangedEventArgs : EventArgs
	{
		public double HighLevel { get; set; }

		public TriggerHighLevelChangedEventArgs(double level)
		{
			this.HighLevel = level;
		}
	}
}
