using System.Windows;
using Keysight.BenchVue.Common.ChartControl.ViewModel.Composite;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Dialog showing a chart's graph settings (axis ranges and decimal places).
    /// </summary>
    public partial class GraphSettingsDlg : Window
    {
        public GraphSettingsDlg(GraphSettings settings)
        {
            InitializeComponent();
            DataContext = settings;
        }
    }
}
