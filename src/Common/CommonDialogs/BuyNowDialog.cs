/*
 * Shows a modal OK/Cancel dialog whose OK button carries the localized "BuyNowString" text. If the
 * user confirms, it asks the bench shell service, through a short-lived proxy, to move to the tab
 * of the app named by AppID. Title, message and AppID are plain properties, and ShowDialog reads
 * them when it runs.
 */
using System.Windows;
using System.Windows.Controls;
using Keysight.BenchVue.Common.CommonDialogs;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI.Controls;

namespace Keysight.BenchVue.Common.CommonDialogs
{
    public class BuyNowDialog
    {
        string _commonDialogTitle;
        string _commonDialogMessage;
        /// <summary>
        /// Identifies the app whose tab is opened when the user confirms.
        /// </summary>
        string _appID;

        public BuyNowDialog(string Title, string Message, string appID, bool IsApplicationPopedIn = true)
        {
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
            // A new window is built on each call. OkString replaces the default OK label with the
            // localized buy-now text.
            BenchVueDialogWindow messageBox = new BenchVueDialogWindow
            {
                DialogTitle = CommonDialogTitle,
                OkString = CommonStringProvider.Instance.AppStringProvider.GetString("BuyNowString"),
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false
            };
            TextBlock messageBoxTextBlock = new TextBlock();
            messageBoxTextBlock.Text = CommonDialogMessage;
            messageBoxTextBlock.TextWrapping = TextWrapping.Wrap;
            messageBoxTextBlock.Margin = new Thickness(5);
            messageBox.Content = messageBoxTextBlock;
            // OK and Cancel buttons are offered so the user can decline without any navigation.
            messageBox.BenchVueDialogButton = BenchVueDialogButtonOptions.ButtonOKCancel;

            // Blocks until the dialog closes.
            var result = messageBox.ShowDialogModal(true);

            // Only an explicit true result, from the OK button, leads to navigation; any other
            // result leaves things as they are.
            if (result == true)
            {
                // The proxy is created for this one request, and the using block disposes it after
                // the call returns or throws.
                using (var benchShellServiceProxy = new BenchShellServiceProxy())
                {
                    benchShellServiceProxy.HostBenchMoveToAppTab(AppID, false);
                }
            }

        }
    }
}
