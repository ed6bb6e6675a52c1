using System.Windows.Controls;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    ///     Interaction logic for Autoscale.xaml
    /// </summary>
    public partial class Autoscale : UserControl
    {
        /// <summary>
        /// Only loads its XAML, a single Autoscale button with no click handling here.
        /// </summary>
        public Autoscale()
        {
            InitializeComponent();
        }
    }
}
