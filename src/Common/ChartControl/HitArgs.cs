/*
 * Event data pairing a hit chart object with a ChartObjectData.
 */
using System;

namespace Keysight.BenchVue.Common.ChartControl
{
	public class HitArgs : EventArgs
	{
		public ChartObject hitBase;
		public ChartObjectData hitData;
		
        public HitArgs(ChartObject key, ChartObjectData hit)
		{
			hitBase = key;
			hitData = hit;
		}
	}
}
