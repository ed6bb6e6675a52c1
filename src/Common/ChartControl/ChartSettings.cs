/*
 * Holds the brushes for major and minor grid lines.
 */
using System.Windows.Media;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class ChartSettings
    {
        public Brush gridMajor;
        public Brush gridMinor;
    }
}
