/*
 * WPF application class whose startup override does nothing and skips base.OnStartup, so the
 * Startup event is not raised.
 */
using System.Windows;
using System.Windows.Threading;

namespace Keysight.BenchVue.Common.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region event handling methods
        protected override void OnStartup(StartupEventArgs e)
        {
        }
        #endregion
    }
}
