/*
 * Event data carrying a single time value given to the constructor.
 */
using System;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class TimeClickedEventArgs : EventArgs
    {
        public double Time;

        public TimeClickedEventArgs(double time)
        {
            Time = time;
        }
    }
}
