/*
 * Exposes a command and a checked flag for a zoom-to-region toolbar button. Neither property has a
 * change callback, so the control's look follows only what the markup binds to them.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{
    /// <summary>
    /// Interaction logic for ZoomInRegionTool.xaml
    /// </summary>
    public partial class ZoomInRegionTool : UserControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ZoomInRegionTool), new PropertyMetadata(null));
        /// <summary>
        /// Defaults to false; setting it triggers no code in this class.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ZoomInRegionTool), new PropertyMetadata(false));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }

        public ZoomInRegionTool()
        {
            this.InitializeComponent();
        }
    }
}
