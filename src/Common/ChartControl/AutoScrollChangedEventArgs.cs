/*
 * Event data carrying whether auto-scroll is enabled and whether auto-scaling is on for the X and
 * Y axes, with the constructor copying each flag into its field.
 */
using System;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class AutoScrollChangedEventArgs : EventArgs
    {
        public bool IsAutoScrollEnbled;
        public bool IsAutoScrollAutoScaleXOn;
        public bool IsAutoScrollAutoScaleYOn;

        public AutoScrollChangedEventArgs(bool isAutoScrollEnabled, bool autoScrollXOn, bool autoScrollYOn)
        {
            IsAutoScrollEnbled = isAutoScrollEnabled;
            IsAutoScrollAutoScaleXOn = autoScrollXOn;
            IsAutoScrollAutoScaleYOn = autoScrollYOn;
        }
    }
}
