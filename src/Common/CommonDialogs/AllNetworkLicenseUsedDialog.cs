/*
 * Stores a title and a message and shows them in a modal BenchVueDialogWindow with a single OK
 * button. The properties can be changed after construction, and ShowDialog reads them at the
 * moment it is called.
 */
using System.Windows;
using System.Windows.Controls;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.UI.Controls;

namespace Keysight.BenchVue.Common.CommonDialogs
{
    public class AllNetworkLicenseUsedDialog
    {
        string _commonDialogTitle;
        string _commonDialogMessage;

        public AllNetworkLicenseUsedDialog(string Title, string Message, bool IsApplicationPopedIn = true)
        {
            // Stored through the properties, so ShowDialog uses whatever values they hold when it
            // runs.
            CommonDialogTitle = Title;
            CommonDialogMessage = Message;
        }

        /// <summary>
        /// Property for apps the need to set and test for a custom dialog title.
        /// </summary>
        public string CommonDialogTitle
        {
            get
            {
                return _commonDialogTitle;
            }
            set
            {
                this._commonDialogTitle = value;
            }
        }

        public string CommonDialogMessage
        {
            get
            {
                return _commonDialogMessage;
            }
            set
            {
                this._commonDialogMessage = value;
            }
        }

        /// <summary>
        /// Shows the dialog window.
        /// </summary>
        public void ShowDialog()
        {
            // A new window is built on each call: centered on screen, sized to its content and
            // kept out of the taskbar.
            BenchVueDialogWindow messageBox = new BenchVueDialogWindow
            {
                DialogTitle = CommonDialogTitle,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false
            };
            // The message goes into a TextBlock with wrapping enabled and a margin of 5 on every
            // side.
            TextBlock messageBoxTextBlock = new TextBlock();
            messageBoxTextBlock.Text = CommonDialogMessage;
            messageBoxTextBlock.TextWrapping = TextWrapping.Wrap;
            messageBoxTextBlock.Margin = new Thickness(5);
            messageBox.Content = messageBoxTextBlock;
            messageBox.BenchVueDialogButton = BenchVueDialogButtonOptions.ButtonOK;

            // Blocks until the user closes the dialog; its result is not used, since OK is the
            // only choice.
            messageBox.ShowDialogModal(true);
        }
    }
}
