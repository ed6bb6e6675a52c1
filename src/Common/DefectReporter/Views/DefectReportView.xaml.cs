/*
 * Shows a modal window for one defect report and fills its tabs from a `DefectReportInfo` and the
 * presenter built around it. The constructor builds the message control, collapses tabs the report
 * turns off, writes the report to a crash log and fills the General labels. Showing the dialog
 * sets a flag, and the next activation asks the presenter to populate the report. The `Populate*`
 * methods fill private lists that the `LST_` properties expose. Closing the window closes the
 * presenter and drops every reference the view holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Threading;
using DefectReportingPresentation;
using DefectReportingPresentation.DataStructures;
using Keysight.BenchVue.Common.DefectReporter.Core;
using Keysight.BenchVue.Common.DefectReporter.LogInfo;
using Keysight.BenchVue.Common.DefectReporter.Resources;
using Keysight.BenchVue.Common.DefectReporter.SystemInfo;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI;
using Keysight.BenchVue.Common.UI.Controls;
using Microsoft.Win32;

namespace Keysight.BenchVue.Common.DefectReporter.Views
{
    /// <summary>
    /// Interaction logic for DefectReportView.xaml
    /// </summary>
    public partial class DefectReportView : BenchVueDialogWindow, IDefectReportView
    {
        #region Private Vars

        /// <summary>
        /// Set by both `ShowDefectReport` overloads and cleared in `OnActivated`, so the presenter
        /// repopulates once per showing rather than on every activation.
        /// </summary>
        private bool _isDataRefreshRequired;
        /// <summary>
        /// Built in the constructor with this view and the report; `PopulateTabs` reads its
        /// `ReportInfo`, so it must be assigned before `PopulateTabs` runs.
        /// </summary>
        private readonly DefectReportPresenter _presenter;
        /// <summary>
        /// The same object handed to the presenter; it is set to null in `OnClosing`, after which
        /// `TXT_UserExplanation` reads as an empty string.
        /// </summary>
        private DefectReportInfo _reportInfo;
        /// <summary>
        /// Filled by `PopulateAssembliesTab` and exposed as `LST_AssemblyItems`; set to null on
        /// closing like the other lists.
        /// </summary>
        private List<AssemblyInfoModel> lstAssemblyInfo = new List<AssemblyInfoModel>();
        /// <summary>
        /// Holds the single root node built by `PopulateSysInfoTab`.
        /// </summary>
        private List<TreeViewItem> lstSystTreeView = new List<TreeViewItem>();
        /// <summary>
        /// Rebuilt by `PopulateAttachedFilesTab` from the same file list that was zipped.
        /// </summary>
        private List<LogFilePath> lstAttachedLogFiles = new List<LogFilePath>();
        /// <summary>
        /// Writes the log archive in `PopulateAttachedFilesTab`; `btnEmail_Click` later reads its
        /// `ZippedFilePath`.
        /// </summary>
        private Zipper zip;
        private FormattedMsgText formattedMsgTextControl;

        #endregion

        #region Constructors

        public DefectReportView(DefectReportInfo reportInfo)
        {
            // Defaults to true, so `ToggleShowFullDetail` shows every tab until the flag is
            // changed.
            ShowFullDetail = true;

            InitializeComponent();
            // Uses the preview event so F1 reaches the help command before the focused child
            // control can handle it.
            PreviewKeyDown += DefectReportView_PreviewKeyDown;
            // The view model becomes the `DataContext`; the `ViewModel` getter casts it back and
            // yields null if anything else replaces it.
            ViewModel = new DefectReportViewModel();
            // The clipboard wrapper given here is what `CopyReportToClipboard` writes to when Copy
            // is clicked.
            _presenter = new DefectReportPresenter(this, reportInfo)
                {
                    Clipboard = new WpfClipboard()
                };



            // The text starts empty and is set in `PopulateReportInfo`.
            formattedMsgTextControl = new FormattedMsgText();
            formattedMsgTextControl.DisplayString = "";
            // Its bounds are taken from the canvas size, so the message text is laid out within
            // that area.
            formattedMsgTextControl.MaxTextWidth = msgTextCanvas.Width;
            formattedMsgTextControl.MaxTextHeight = msgTextCanvas.Height;
            msgTextCanvas.Children.Add(formattedMsgTextControl);
            
            zip = new Zipper();
            
            // `PopulateTabs` reads the presenter's copy of the report, while the later members
            // read this field.
            _reportInfo = reportInfo;
            PopulateTabs();
            PopulateReportInfo(reportInfo);
        }

        private void DefectReportView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.F1)
            {
                ViewModel.HandleHelpClickedCommand();
            }
        }

        public DefectReportViewModel ViewModel
        {
            get { return DataContext as DefectReportViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Collects extra process data, writes the report log, then fills the window title, the
        /// message text and the General and System labels.
        /// </summary>
        private void PopulateReportInfo(DefectReportInfo reportInfo)
        {
            try
            {
                ProcessInfo.BuildProcessInfoLog();
            }
            catch
            {
                // Disallow problem here if there is any trouble
                // since this methos collects extra data for reporting
            }

            // Runs every time a view is constructed: the report is written to a crash log under
            // the local application data folder before the labels are filled and before any
            // screenshot is taken.
            _presenter.SaveReportToFile(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Keysight\BenchVue\Logs\CrashReport.log");

            DialogTitle = DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_BenchVueDefectReport") + reportInfo.TitleText;

            // A non-empty custom message wins; when it is null or empty, the first exception's
            // message is shown instead, and that path reads `Exceptions[0]`.
            formattedMsgTextControl.DisplayString = !string.IsNullOrEmpty(reportInfo.CustomMessage) ?
                                                    reportInfo.CustomMessage : reportInfo.Exceptions[0].Message;
            // Both the short date and the short time follow the current culture's format.
            lblGeneralDateDetail.Text = reportInfo.ExceptionDate.ToShortDateString();
            lblGeneralTimeDetail.Text = reportInfo.ExceptionDate.ToShortTimeString();
            lblSystemMachineDetail.Text = reportInfo.MachineName;
            lblGeneralRegionDetail.Text = reportInfo.RegionInfo;
            lblGeneralAppDetail.Text = reportInfo.AppName;
            lblGeneralAppVersionDetail.Text = reportInfo.AppVersion;

            // The captured image is stored on the report itself, so later steps that use the
            // report can reach it.
            if (reportInfo.TakeScreenshot)
            {
                reportInfo.ScreenshotImage = BenchVueScreenShotSaver.TakeScreenShotAndSave();
            }
        }


        private void DefectReportView_KeyDown(object sender, KeyEventArgs e)
        {
        }

        #endregion

        #region public members

        // Defines a show-your-details flag, whether hide or show
        public bool ShowFullDetail { get; set; }

        public string ProgressMessage
        {
            set { }
        }

        /// <summary>
        /// Writes straight to the Email button, so the presenter can enable or disable sending.
        /// </summary>
        public bool EnableEmailButton
        {
            set { btnEmail.IsEnabled = value; }
        }

        public bool ShowProgressBar
        {
            set {  }
        }

        private bool ShowProgressLabel
        {
            set {  }
        }

        /// <summary>
        /// Toggle System/Assemblies tab according to show-flag
        /// </summary>
        [Obfuscation(Exclude = true)]
        public void ToggleShowFullDetail()
        {
            // Visibility here depends only on `ShowFullDetail` and the exception list, so when the
            // flag is true, tabs that `PopulateTabs` collapsed are made visible again.
            foreach (TabItem tabItem in tabControl.Items)
            {
                // Select the general tab
                if (tabItem.Name == tabGeneral.Name)
                {
                    tabItem.IsSelected = true;
                }

                if (tabItem.Name == tabExceptions.Name)
                {
                    // The Exceptions tab also needs a non-null, non-empty list; with a count of 0
                    // it stays collapsed even when full detail is on.
                    tabItem.Visibility = (ShowFullDetail && _reportInfo.Exceptions != null && _reportInfo.Exceptions.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    // When `ShowFullDetail` is false this also collapses the General tab, even
                    // though the loop has just selected it.
                    tabItem.Visibility = ShowFullDetail ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        public string UserExplanation
        {
            get { return TXT_UserExplanation; }
        }

        /// <summary>
        /// The Email button is re-enabled whatever the outcome, so the user can retry after a
        /// failure.
        /// </summary>
        public void SetEmailCompletedState(bool success)
        {
            ProgressMessage = (success) ? "Email sent" : "Failed to send Email";
            ShowProgressBar = false;
            btnEmail.IsEnabled = true;
        }

        public void SetEmailCompletedState_WithMessageIfSuccess(bool success, string successMessage)
        {
            // Runs the normal completion first, then replaces the message only on success; on
            // failure the generic text stays.
            SetEmailCompletedState(success);
            if (success)
            {
                ProgressMessage = successMessage;
            }
        }

        [Obfuscation(Exclude = true)]
        private void PopulateTabs()
        {
            //Optionally toggle on/off content of each tab
            foreach (TabItem tabItem in tabControl.Items)
            {
                // Tabs are matched by `Name`, and this loop only ever collapses tabs, never shows
                // them.
                if (!_presenter.ReportInfo.ShowGeneralTab && tabItem.Name == tabGeneral.Name)
                {
                    tabItem.Visibility = Visibility.Collapsed;
                }

                if (!_presenter.ReportInfo.ShowExceptionsTab && tabItem.Name == tabExceptions.Name)
                {
                    tabItem.Visibility = Visibility.Collapsed;
                }

                if (!_presenter.ReportInfo.ShowAssembliesTab && tabItem.Name == tabAssemblies.Name)
                {
                    tabItem.Visibility = Visibility.Collapsed;
                }

                // This view has no config tab, so a hidden config tab collapses no other tab.
                if (!_presenter.ReportInfo.ShowConfigTab && tabItem.Name == "tabConfig")
                    tabItem.Visibility = Visibility.Collapsed;

                if (!_presenter.ReportInfo.ShowSysInfoTab && tabItem.Name == tabSystem.Name)
                    tabItem.Visibility = Visibility.Collapsed;

                if (!_presenter.ReportInfo.ShowAttachmentsTab && tabItem.Name == tabAttachmenets.Name)
                {
                    tabItem.Visibility = Visibility.Collapsed;
                }
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // The flag is cleared before `PopulateReport` runs, so any activation that happens
            // during population finds it false and does not repopulate.
            if (_isDataRefreshRequired)
            {
                _isDataRefreshRequired = false;
                _presenter.PopulateReport();
            }
        }

        #endregion

        #region IView methods

        public void SetProgressCompleteState()
        {
        }

        /// <summary>
        /// Shows the dialog with a zero handle, meaning no owner window; the overload taking a
        /// `Window` also catches and logs failures.
        /// </summary>
        public void ShowDefectReport()
        {
            _isDataRefreshRequired = true;
            ShowDialogModal(IntPtr.Zero);
        }

        public void SetInProgressState()
        {
            ShowProgressLabel = true;
            ShowProgressBar = true;
        }

        /// <summary>
        /// Populate attached files into the list tab in this window. 
        /// The log files are zipped into a temporary archive that is attached when the report is sent through an email.
        /// If cannot find any file, this method will return with empty report.
        /// </summary>
        public void PopulateAttachedFilesTab()
        {
            // Generate zipped archive to attach
            const string dateFormat = "yyyyMMdd_HHmmssfff";
            // The archive name is the timestamp, an underscore and a GUID in "N" format, which is
            // 32 hex digits without hyphens, so two archives built in the same millisecond still
            // get different names.
            string sDateTime = DateTime.Now.ToString(dateFormat);
            string destFile = Path.GetTempPath() + sDateTime + "_" + Guid.NewGuid().ToString("N") + ".zip";
            // A copy of the shared list is taken because the shared list is cleared below, and the
            // copy is both zipped and listed.
            List<string> lstFileList = new List<string>(LogFiles.GetAllFiles);
            zip.ZipFiles(lstFileList, destFile);
            // Replaces any earlier attachments with this one archive.
            _presenter.ReportInfo.FilesToAttach = new string[]{destFile};

            // Get file list again from LogFiles (to list under Attached Files tab) 
            lstAttachedLogFiles.Clear();
            // The list is cleared first, so calling this method again does not duplicate entries.
            foreach (string filePath in lstFileList)
            {
                LogFilePath aEmailFilePath = new LogFilePath(filePath);
                lstAttachedLogFiles.Add(aEmailFilePath);
            }
            // Clearing the shared list means a later call picks up only the files added after this
            // one.
            LogFiles.GetAllFiles.Clear();
            lstFileList.Clear();
        }

        /// <summary>
        /// A single exception fills the Exceptions tab directly. Otherwise a nested tab control
        /// gets one tab per exception, with headers numbered from 1. An empty list also takes the
        /// nested path and produces a control with no tabs.
        /// </summary>
        public void PopulateExceptionTab(IList<Exception> exceptions)
        {
            if (exceptions.Count == 1)
            {
                var exception = exceptions[0];
                AddExceptionControl(tabExceptions, exception);
            }
            else
            {
                // This local variable hides the window's own `tabControl` field inside this
                // method.
                var tabControl = new System.Windows.Controls.TabControl();

                for (int e = 0; e < exceptions.Count; e++)
                {
                    var exception = exceptions[e];
                    var name = string.Format("Excepton {0}", e + 1);
                    var control = new TabItem();
                    control.Header = name;
                    tabControl.Items.Add(control);

                    AddExceptionControl(control, exception);
                }

                tabExceptions.Content = tabControl;
            }
        }

        // Add control into the exception tab
        private void AddExceptionControl(TabItem control, Exception exception)
        {
            ExceptionDetailControl exceptionControl = new ExceptionDetailControl();
            exceptionControl.PopulateExceptionTab(exception);
            control.Content = exceptionControl;
        }

        public void PopulateAssembliesTab()
        {
            // The collection initializer adds the application assembly after the referenced ones
            // are copied in, so it is listed and sorted with them.
            List<AssemblyName> names = new List<AssemblyName>(_presenter.AppAssembly.GetReferencedAssemblies())
                {
                    _presenter.AppAssembly.GetName()
                };

            // The ordinal comparison is case-sensitive by code point, so "System" (S = 83) sorts
            // before "mscorlib" (m = 109).
            names.Sort((x, y) => String.CompareOrdinal(x.Name, y.Name));

            foreach (var name in names)
            {
                AddAssembly(name);
            }
        }

        private void AddAssembly(AssemblyName assemblyName)
        {
            var item = new AssemblyInfoModel(assemblyName.Name, assemblyName.Version.ToString());
            lstAssemblyInfo.Add(item);
        }

        public void PopulateConfigTab(string configFileAsXml)
        {
        }

        #endregion

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The presenter is closed first, and the base handler runs last. After this, every
            // field cleared here is null, so no member that uses them may run after closing.
            _presenter.Close();

            _reportInfo = null;
            zip = null;
            formattedMsgTextControl = null; 
            lstAssemblyInfo = null;
            lstSystTreeView = null;
            lstAttachedLogFiles = null;
            base.OnClosing(e);
        }

        /// <summary>
        /// Builds one root node labelled "System" and lets the mapper attach one node per
        /// system-info result beneath it.
        /// </summary>
        private TreeViewItem CreateSysInfoTree()
        {
            TreeViewItem item = null;

            item = new TreeViewItem();
            item.Header = "System";

            foreach (SysInfoResult result in _presenter.GetSysInfoResults())
            {
                SysInfoResultMapper.AddTreeViewNode(item, result);
            }
            return item;
        }

        public void PopulateSysInfoTab()
        {
            TreeViewItem item = CreateSysInfoTree();

            // Expands the whole tree before storing it, so every node starts open.
            item.ExpandSubtree();
            lstSystTreeView.Add(item);
        }

        private void Copy_Click(object sender, EventArgs e)
        {
            _presenter.CopyReportToClipboard();
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Compares the caption with the localized "hide" text; any other caption, including
            // the initial one, switches to "hide".
            if (btnMoreLess.Content.ToString() == BTN_HideDetails)
            {
                btnMoreLess.Content = BTN_ShowDetails;
            }
            else
            {
                btnMoreLess.Content = BTN_HideDetails;
            }

            // The caption is swapped before the presenter is told to toggle detail.
            _presenter.ToggleDetail();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Text Files (*.txt)|*.txt|All files (*.*)|*.*";
            // `FilterIndex` is 1-based, so text files is the default filter.
            saveFileDialog.FilterIndex = 1;
            // Restores the process's current directory after the dialog closes.
            saveFileDialog.RestoreDirectory = true;

            // `ShowDialog` returns a nullable bool; comparing with `true` treats both cancel
            // (false) and null as "do not save".
            if (saveFileDialog.ShowDialog() == true)
            {
                _presenter.SaveReportToFile(saveFileDialog.FileName);
            }
        }

        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            // Overwrites the attachment set in `PopulateAttachedFilesTab` with the zipper's path
            // just before sending.
            _reportInfo.FilesToAttach = new[]{zip.ZippedFilePath};
            
            _presenter.SendReportByEmail();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region Strings

        /// <summary>
        /// The getter tolerates a missing report by returning an empty string; the setter writes
        /// straight to the report.
        /// </summary>
        public string TXT_UserExplanation
        {
            get
            {
                return _reportInfo != null ? _reportInfo.UserExplanation : "";
            }
            set
            {
                _reportInfo.UserExplanation = value;
            }
        }

        public string WatermarkString
        {
            get { return Strings.LBL_UserCommentsWatermark; }
        }

        public List<AssemblyInfoModel> LST_AssemblyItems
        {
            get { return lstAssemblyInfo; }
        }

        public List<TreeViewItem> LST_SystemTreeViewItems
        {
            get { return lstSystTreeView; }
        }

        public List<LogFilePath> LST_AttachedLogFiles
        {
            get { return lstAttachedLogFiles; }
        }

        public string LBL_General
        {
            // Each label is looked up again on every read, so the text always comes from the
            // string provider's current state.
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_General"); }
        }

        public string LBL_GENERALAPP
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_Application"); }
        }

        public string LBL_GENERALAPPVERSION
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_Version"); }
        }

        public string LBL_GENERALAPPREGION
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_Region"); }
        }

        public string LBL_GENERALAPPDATE
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_Date"); }
        }

        public string LBL_GENERALAPPTIME
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_Time"); }
        }

        public string LBL_GENERALAPPUSERCOMMENTS
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_UserComments"); }
        }

        public string LBL_GENERALAPPWATERMARKCOMMENTS
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_UserCommentsWatermark"); }
        }

        public string LBL_SYSTEM_PCNAME
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_MachineName"); }
        }

        public string LBL_Error
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_Error"); }
        }

        public string LBL_Exceptions
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_Exceptions"); }
        }

        public string LBL_Assemblies
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_Assemblies"); }
        }

        public string LBL_Name
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_Name"); }
        }

        public string LBL_Version
        {
            // This label uses the `STR_Version` key, while `LBL_GENERALAPPVERSION` uses
            // `LBL_Version`.
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("STR_Version"); }
        }

        public string LBL_System
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_System"); }
        }

        public string LBL_EmailAttachment
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_EmailAttachment"); }
        }

        public string LBL_Path
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_Path"); }
        }

        public string BTN_Close
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("BTN_Close"); }
        }

        public string BTN_Email
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("BTN_Email"); }
        }

        public string BTN_Save
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("BTN_Save"); }
        }

        public string BTN_ShowDetails
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("BTN_ShowDetails"); }
        }

        public string BTN_HideDetails
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("BTN_HideDetails"); }
        }

        public string LBL_PRIVACYSTATEMENT
        {
            get { return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_PrivacyStatement"); }
        }

        #endregion

        /// <summary>
        /// On .NET Framework this attribute lets the catch block below also receive corrupted-state
        /// exceptions such as access violations. Those failures are then logged instead of escaping
        /// `ShowDialogModal`.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void ShowDefectReport(Window win)
        {
            try
            {
                _isDataRefreshRequired = true;
                ShowDialogModal(win);
            }
            catch (Exception ex)
            {
                // The message is prefixed so these entries can be found in the log, and the
                // exception itself is passed along with it.
                BenchVueLogger.Instance.Log("Defect Reporter] " + ex.Message, ex);
            }
        }


        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Uses the absolute URI, and marks the event handled so the hyperlink does not try its
            // own navigation.
            Utility.TryStartBrowser(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
        private ICommand _HelpClicked;
        public ICommand HelpClicked
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards.
                if (_HelpClicked == null)
                {
                    _HelpClicked = new RelayCommand((param) =>
                    {
                        HandleHelpClickedCommand();
                    });
                }
                return _HelpClicked;
            }
        }
        public void HandleHelpClickedCommand()
        {
            // The help page name is URL-encoded, with `%20` standing for the space.
            HelpFileExtractor.ShowHelpFile("/Send%20Defect%20Report.htm", false, "Shell");
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Moves focus to the message canvas whenever the first tab, at index 0, becomes the
            // selected one.
            if((sender as TabControl).SelectedIndex == 0)
            {
                msgTextCanvas.Focus();
            }
        }
    }
}
