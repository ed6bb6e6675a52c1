/*
 * Shows a title and a message in a modal BenchVueDialogWindow with only an OK button, at most 800
 * units wide. AppID is stored beside the title and message, and ShowDialog reads the title and
 * message when it is called.
 */
using System.Windows;
using System.Windows.Controls;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI.Controls;

namespace Keysight.BenchVue.Common.CommonDialogs
{
    public class LicenseNotApplicableDialog
    {
        string _commonDialogTitle;
        string _commonDialogMessage;
        string _appID;

        public LicenseNotApplicableDialog(string Title, string Message, string appID, bool IsApplicationPopedIn = true)
        {
            // Stored through the properties, so they can be changed before ShowDialog is called.
            CommonDialogTitle = Title;
            CommonDialogMessage = Message;
            AppID = appID;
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

        public string AppID
        {
            get
            {
                return _appID;
            }
            set
            {
                this._appID = value;
            }
        }

        /// <summary>
        /// Shows the dialog window.
        /// </summary>
        public void ShowDialog()
        {
            // A new window is built on each call: centered, sized to content and kept out of the
            // taskbar. MaxWidth 800 caps how far SizeToContent can widen it, so long messages in
            // the wrapping TextBlock break into lines at that width.
            BenchVueDialogWindow messageBox = new BenchVueDialogWindow
            {
                DialogTitle = CommonDialogTitle,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                MaxWidth = 800
            };
            // Wrapping together with the window's width cap keeps a long message readable, with a
            // margin of 5 on every side.
            TextBlock messageBoxTextBlock = new TextBlock();
            messageBoxTextBlock.Text = CommonDialogMessage;
            messageBoxTextBlock.TextWrapping = TextWrapping.Wrap;
            messageBoxTextBlock.Margin = new Thickness(5);
            messageBox.Content = messageBoxTextBlock;
            messageBox.BenchVueDialogButton = BenchVueDialogButtonOptions.ButtonOK;

            // Blocks until the user closes the dialog; its result is ignored because OK is the
            // only button.
            messageBox.ShowDialogModal(true);

        }
    }
}
