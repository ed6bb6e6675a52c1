/*
 * Hosts the license-warning content and gives each instance its own new
 * LicenseWarningDialogViewModel as data context.
 */
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for LicenseWarningDialogContent.xaml
    /// </summary>
    public partial class LicenseWarningDialogContent : UserControl
    {
        public LicenseWarningDialogContent()
        {
            this.InitializeComponent();

            this.DataContext = new LicenseWarningDialogViewModel();
        }
    }
}
