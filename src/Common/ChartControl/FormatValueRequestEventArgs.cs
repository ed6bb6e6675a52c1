/*
 * Event data pairing a double value with a string field.
 */
using System;
using System.Windows;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class FormatValueRequestEventArgs : EventArgs
    {
        public double Value;
        public string String;
    }
}
