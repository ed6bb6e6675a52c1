// Stands in for the outside defect-report presentation library: the report's data (DefectReportInfo)
// and the presenter that fills the report window (IDefectReportView), writes the report text to a
// file or the clipboard, and hands it to mail. There is no mail service here: sending reports failure.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using DefectReportingPresentation.DataStructures;

namespace DefectReportingPresentation.DataStructures
{
    public class DefectReportInfo : IDisposable
    {
        public Assembly AppAssembly { get; set; }
        public string SupportID { get; set; }
        public string TitleText { get; set; } = "";
        public string CustomMessage { get; set; }
        public string UserExplanation { get; set; } = "";
        public IList<Exception> Exceptions { get; private set; } = new List<Exception>();
        public DateTime ExceptionDate { get; set; } = DateTime.Now;
        public string MachineName { get; set; } = Environment.MachineName;
        public string RegionInfo { get; set; } = System.Globalization.RegionInfo.CurrentRegion.DisplayName;
        public string AppName { get { return AppAssembly == null ? "" : AppAssembly.GetName().Name; } }
        public string AppVersion { get { return AppAssembly == null ? "" : AppAssembly.GetName().Version.ToString(); } }
        public bool TakeScreenshot { get; set; }
        public object ScreenshotImage { get; set; }
        public string[] FilesToAttach { get; set; } = new string[0];
        /// <summary>The report's configuration file as read, shown on the configuration tab.</summary>
        public string ConfigFileAsXml { get; set; } = "";
        public bool ShowGeneralTab { get; set; } = true;
        public bool ShowExceptionsTab { get; set; } = true;
        public bool ShowAssembliesTab { get; set; } = true;
        public bool ShowConfigTab { get; set; } = true;
        public bool ShowSysInfoTab { get; set; } = true;
        public bool ShowAttachmentsTab { get; set; } = true;

        /// <summary>A null list keeps none; the report date becomes now.</summary>
        public void SetExceptions(params Exception[] exceptions)
        {
            Exceptions = new List<Exception>(exceptions ?? new Exception[0]);
            ExceptionDate = DateTime.Now;
        }

        public void Dispose()
        {
            Exceptions.Clear();
            ScreenshotImage = null;
        }
    }
}

namespace DefectReportingPresentation
{
    public interface IDefectReportView
    {
        void PopulateExceptionTab(IList<Exception> exceptions);
        void PopulateAssembliesTab();
        void PopulateConfigTab(string configFileAsXml);
        void PopulateSysInfoTab();
        void PopulateAttachedFilesTab();
        void ToggleShowFullDetail();
        void SetInProgressState();
        void SetEmailCompletedState(bool success);
    }

    public class DefectReportPresenter
    {
        private readonly IDefectReportView _view;

        public DefectReportPresenter(IDefectReportView view, DefectReportInfo reportInfo)
        {
            _view = view;
            ReportInfo = reportInfo;
        }

        public DefectReportInfo ReportInfo { get; private set; }

        public Assembly AppAssembly { get { return ReportInfo.AppAssembly; } }

        /// <summary>Anything with a CopyTo(string) method.</summary>
        public object Clipboard { get; set; }

        /// <summary>Fills each tab the report shows.</summary>
        public void PopulateReport()
        {
            if (ReportInfo.ShowExceptionsTab && ReportInfo.Exceptions.Count > 0)
                _view.PopulateExceptionTab(ReportInfo.Exceptions);
            if (ReportInfo.ShowAssembliesTab && AppAssembly != null)
                _view.PopulateAssembliesTab();
            if (ReportInfo.ShowConfigTab)
                _view.PopulateConfigTab(ReportInfo.ConfigFileAsXml);
            if (ReportInfo.ShowSysInfoTab)
                _view.PopulateSysInfoTab();
            if (ReportInfo.ShowAttachmentsTab)
                _view.PopulateAttachedFilesTab();
        }

        /// <summary>System information gathered by this library: none here (the program gathers its own).</summary>
        public IEnumerable GetSysInfoResults()
        {
            return new object[0];
        }

        public void ToggleDetail()
        {
            _view.ToggleShowFullDetail();
        }

        public string CreateReportText()
        {
            var text = new StringBuilder();
            text.AppendLine("Defect report " + ReportInfo.TitleText);
            text.AppendLine("Date: " + ReportInfo.ExceptionDate.ToString(CultureInfo.InvariantCulture));
            text.AppendLine("Application: " + ReportInfo.AppName + " " + ReportInfo.AppVersion);
            text.AppendLine("Machine: " + ReportInfo.MachineName + ", region: " + ReportInfo.RegionInfo);
            text.AppendLine("Support ID: " + ReportInfo.SupportID);
            if (!string.IsNullOrEmpty(ReportInfo.CustomMessage))
                text.AppendLine("Message: " + ReportInfo.CustomMessage);
            text.AppendLine("User explanation: " + ReportInfo.UserExplanation);
            foreach (Exception e in ReportInfo.Exceptions)
                text.AppendLine(e.ToString());
            foreach (string file in ReportInfo.FilesToAttach)
                text.AppendLine("Attached: " + file);
            return text.ToString();
        }

        public void SaveReportToFile(string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, CreateReportText());
        }

        public void CopyReportToClipboard()
        {
            if (Clipboard != null)
                Clipboard.GetType().GetMethod("CopyTo").Invoke(Clipboard, new object[] { CreateReportText() });
        }

        /// <summary>No mail service answers here, so sending fails.</summary>
        public void SendReportByEmail()
        {
            _view.SetInProgressState();
            _view.SetEmailCompletedState(false);
        }

        public void Close()
        {
        }
    }
}
