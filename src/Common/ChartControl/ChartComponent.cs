/*
 * Concrete chart control that adds nothing to BaseChartComponent; every behaviour comes from the
 * base class.
 */
namespace Keysight.BenchVue.Common.ChartControl
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Threading;

    public class ChartComponent : BaseChartComponent
    {
        public ChartComponent()
        {
        }
    }
}
