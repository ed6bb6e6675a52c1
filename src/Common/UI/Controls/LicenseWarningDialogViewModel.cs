/*
 * View model for the license warning dialog. It exposes localized message strings from
 * CommonStrings and two lazily created commands. One command opens the license manager page in a
 * browser and, if no browser starts, copies the address to the clipboard. The other starts a
 * troubleshooting wizard found relative to the process's current directory and logs any failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public class LicenseWarningDialogViewModel : ViewModelBase
    {
        public string LicenseWarningMessage
        {
            get
            {
                return Resources.Resources.CommonStrings.LicenseServiceErrorPart1;
            }
        }

        public string LicenseWarningMessagePart2
        {
            get
            {
                return Resources.Resources.CommonStrings.LicenseServiceErrorPart2;
            }
        }

        public string GetLicenseManagerString
        {
            get
            {
                return Resources.Resources.CommonStrings.LicenseServiceErrorPart3LaunchTroubleshooter;
            }
        }

        /// <summary>
        /// This address is a separate literal from the one in HandleGoToLicensingCommand, so
        /// changing one does not change the other.
        /// </summary>
        public string LicensingURL
        {
            get
            {
                return "http://www.vendor.example/find/licensemanager";
            }
        }

        public string ReportAnIssueString
        {
            get
            {
                return Resources.Resources.CommonStrings.Str_LaunchTroubleshootingUtility;
            }
        }

        private ICommand _GoToLicensingCommand;
        public ICommand GoToLicensingCommand
        {
            get
            {
                // The command is created on the first get and cached, so every binding receives
                // the same instance. The command parameter is ignored.
                if (_GoToLicensingCommand == null)
                {
                    _GoToLicensingCommand = new RelayCommand(param => this.HandleGoToLicensingCommand());
                }
                return _GoToLicensingCommand;
            }
        }

        public void HandleGoToLicensingCommand()
        {
            string msg = "http://www.vendor.example/find/licensemanager";
            // Used only when TryStartBrowser reports failure: the address is placed on the
            // clipboard so the user can paste it into a browser.
            if(!Utility.TryStartBrowser(msg))
            {
                try
                {
                    Utility.TryForceCloseClipboard();
                    Clipboard.SetText(msg);
                }
                catch (Exception e)
                {
                }
            }
        }

        private ICommand _LaunchDefectReportCommand;
        public ICommand LaunchDefectReportCommand
        {
            get
            {
                if (_LaunchDefectReportCommand == null)
                {
                    _LaunchDefectReportCommand = new RelayCommand(param => this.HandleLaunchDefectReportCommand());
                }
                return _LaunchDefectReportCommand;
            }
        }

        public void HandleLaunchDefectReportCommand()
        {
            try
            {
                // The path is resolved against Environment.CurrentDirectory and three folders up,
                // not against this assembly's location, so the result depends on the working
                // directory at the moment of the click.
                var executablePath = Path.Combine(
                    Environment.CurrentDirectory,
                    @"..\..\..\BenchVueTroubleshootingWizard\TroubleshootingWizard\Keysight BenchVue Troubleshooting Wizard.exe");
                // The working directory is set to the wizard's own folder, so it does not inherit
                // this process's current directory.
                var startInfo = new ProcessStartInfo(executablePath)
                {
                    WorkingDirectory = Path.GetDirectoryName(executablePath)
                };
                Process.Start(startInfo);

            }
            catch (Exception e)
            {
                 // Any failure, such as a missing file or a failed start, is only logged with its
                 // message; nothing is shown to the user.
                 BenchVueLogger.Instance.Log("LicenseWarningDialogContent.xamls.cs  - >HandleLaunchDefectReportCommand - > Error {0}", e.Message);
            }
        }
    }
}
