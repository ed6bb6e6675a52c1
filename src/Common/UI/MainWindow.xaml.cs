/*
 * Opens the program's window around a datalog chart: the chart gets its default datalog setup,
 * then a new view model takes it as chart reference and large content and becomes the data
 * context.
 */
using System.Windows;
using Keysight.BenchVue.Common.ChartControl.ViewModel.Composite;

namespace Keysight.BenchVue.Common.UI
{
    /// <summary>
    /// The program's window: a datalog chart driven by its view model.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Chart.InitializeDefaultDatalogChart();
            ViewModel = new DatalogChartCommonViewModel();
            ViewModel.ChartReference = Chart;
            ViewModel.SetupChart();
            ViewModel.ChartLargeContent = Chart;
            // Set last, so bindings see a view model whose chart is already set up.
            DataContext = ViewModel;
        }

        public DatalogChartCommonViewModel ViewModel { get; private set; }
    }
}
