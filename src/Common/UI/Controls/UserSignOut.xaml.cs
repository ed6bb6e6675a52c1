using Keysight.BenchVue.Common.Services.MidasServices;
using System.Windows;
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for UserSignOut.xaml
    /// </summary>
    public partial class UserSignOut : BenchVueDialogWindow
    {
        public UserSignOut()
        {
            InitializeComponent();
            EmailAddress.Text = MIDASServices.UserName;
        }

        /// <summary>
        /// Logs out through MIDASServices, then closes with DialogResult true so the caller can
        /// tell that sign-out happened.
        /// </summary>
        private void SignOut_Click(object sender, RoutedEventArgs e)
        {
            MIDASServices.LogOut();
            this.DialogResult = true;
            this.Close();
        }
    }
}
