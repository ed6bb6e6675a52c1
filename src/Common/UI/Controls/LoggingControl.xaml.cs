using System.Windows.Controls;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for LoggingControl.xaml
    /// </summary>
    public partial class LoggingControl : UserControl
    {
        /// <summary>
        /// A static graphic; the XAML defines shapes only, with no bindings.
        /// </summary>
        public LoggingControl()
        {
            InitializeComponent();
        }
    }
}
