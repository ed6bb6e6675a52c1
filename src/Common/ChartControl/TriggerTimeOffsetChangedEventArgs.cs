/*
 * Event data for a trigger time offset; the double constructor fills Offset and the long one
 * stores its argument as a double in OffsetLong, leaving the other at zero.
 */
using System;

namespace Keysight.BenchVue.Common.ChartControl
{
	public class TriggerTimeOffsetChangedEventArgs : EventArgs
	{
		public double Offset { get; set; }
		public double OffsetLong { get; set; }
	
		public TriggerTimeOffsetChangedEventArgs()
		{
		}

		public TriggerTimeOffsetChangedEventArgs(double offset)
		{
			this.Offset = offset;
		}
		public TriggerTimeOffsetChangedEventArgs(long offset)
		{
			this.OffsetLong = offset;
		}
	}
}
