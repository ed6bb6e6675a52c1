using System.Windows.Media;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// The chart core visual hosted by ChartX.
    /// </summary>
    internal class ChartCore : DrawingVisual
    {
        public void render()
        {
            using (DrawingContext dc = RenderOpen())
            {
            }
        }
    }
}
