/*
 * Simple holders for an axis range, given as a start plus a span with a computed end, and for a
 * min/max pair, each in double and long forms.
 */
namespace Keysight.BenchVue.Common.ChartControl
{
    public class AxisScale
    {
        private double start;
        public double Start
        {
            get
            {
                return start;
            }
            set
            {
                start = value;
            }
        }

        public double Span;
        /// <summary>
        /// End is derived on each read, so Start 2.5 with Span 10 gives 12.5.
        /// </summary>
        public double End
        {
            get
            {
                return Start + Span;
            }
        }
    }
    public class AxisScaleLong
    {
        public long Start;
        public long Span;
        public long End
        {
            get
            {
                return Start + Span;
            }
        }
    }
    public class MinMax
    {
        public double Min;
        public double Max;
    }
    public class MinMaxLong
    {
        public long Min;
        public long Max;
    }
}
