/*
 * Adds no behavior to ToggleButton; the constructor only loads the companion XAML markup through
 * InitializeComponent.
 */
using System.Windows.Controls.Primitives;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Interaction logic for HorizontalReferenceButton.xaml
    /// </summary>
    public partial class HorizontalReferenceButton : ToggleButton
    {
        public HorizontalReferenceButton()
        {
            InitializeComponent();
        }
    }
}
