/*
 * Code-behind for a user control whose constructor only builds the content defined in its XAML
 * through InitializeComponent, and adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Keysight.BenchVue.Common.ChartControl.ViewModel;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Interaction logic for TraceInfoPanel2.xaml
    /// </summary>
    public partial class TraceInfoPanel2 : UserControl
    {
        public TraceInfoPanel2()
        {
            InitializeComponent();
        }
    }
}
