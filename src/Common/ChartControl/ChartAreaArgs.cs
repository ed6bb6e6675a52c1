/*
 * Holds a horizontal range as start and span, with time per pixel and a minimum reduced point
 * count; the parameterless constructor leaves all four at zero.
 */
namespace Keysight.BenchVue.Common.ChartControl
{
    public class ChartAreaArgs
    {
        public double StartX;
        public double SpanX;
        public double GraphTimePerPixel;
        public int MinReducedPoints;
        public ChartAreaArgs()
        {
        }
        public ChartAreaArgs(double startX, double spanX, double graphTimePerPixel, int minReducedPoints)
        {
            StartX = startX;
            SpanX = spanX;
            GraphTimePerPixel = graphTimePerPixel;
            MinReducedPoints = minReducedPoints;
        }
    }
}
