/*
 * Hosts the ShowMarkers XAML; the constructor only loads its markup and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Interaction logic for ShowMarkers.xaml
    /// </summary>
    public partial class ShowMarkers : UserControl
    {
        public ShowMarkers()
        {
            InitializeComponent();
        }
    }
}
