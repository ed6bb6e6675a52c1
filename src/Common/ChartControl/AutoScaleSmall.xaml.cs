using System.Windows.Controls;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    ///     Interaction logic for AutoScaleSmall.xaml
    /// </summary>
    public partial class AutoScaleSmall : UserControl
    {
        /// <summary>
        /// Only loads its XAML, which holds an empty Grid and nothing else.
        /// </summary>
        public AutoScaleSmall()
        {
            InitializeComponent();
        }
    }
}
