using System.Windows;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Dialog window for the graph settings.
    /// </summary>
    public class GraphSettingsDlg : Window
    {
    }
}
