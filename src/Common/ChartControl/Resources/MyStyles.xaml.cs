/*
 * Code-behind for a resource dictionary whose constructor only loads the resources defined in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.ChartControl.Resources
{
    /// <summary>
    /// Interaction logic for MyStyles.xaml
    /// </summary>
    public partial class MyStyles : ResourceDictionary
    {
        public MyStyles()
        {
            InitializeComponent();
        }
    }
}
