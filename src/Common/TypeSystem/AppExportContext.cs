/*
 * Carries the settings for one export. AppExportContext bundles the handlers, header rows,
 * instrument, acquisition date and data source with an ExportDataPreference1 that it creates
 * itself, so ExportPreferences is set on a new context until a caller replaces it.
 * ExportDataPreference1 holds per-export defaults: CSV target, data option, UTF-8 and PNG images.
 * On construction it picks a column separator from the current culture that will not clash with
 * the decimal separator. ExportTraceGroup builds a tree of titled groups, each holding trace IDs,
 * child groups and a flag for a column separator after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Imaging;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class AppExportContext
    {
        public delegateThreadedExceptionReported ExceptionReportHandler { get; set; }
        public ExportStatusNotificationHandler ExportProgressHandler { get; set; }
        public List<HeaderRow> HeaderMetaData { get; set; }
        public InstrumentResource InstrumentResource { get; set; }
        public DateTime AcquisitionDate { get; set; }
        public object AppDataSource { get; set; }         
        public ExportDataPreference1 ExportPreferences { get; set; }

        public AppExportContext()
        {
            // Created here so that code reading ExportPreferences on a fresh context gets the
            // defaults, including the culture-based separator, without a null check.
            this.ExportPreferences = new ExportDataPreference1();
        }
        public bool IsBenchExport;

        public bool IsBenchAPIExport;

    }

    public class ExportDataPreference1
    {
        public BenchInteropExportTargets ExportTarget = BenchInteropExportTargets.CSV;
        public BenchInteropExportOptions ExportOption = BenchInteropExportOptions.Data;
        /// <summary>
        /// The "," initializer is overwritten at once, because the constructor body runs after the
        /// field initializers and replaces it with the culture-based value.
        /// </summary>
        public string ColumnSeparator = ",";
        public Encoding EncodingFormat = Encoding.UTF8;
        public string FileNameWithPath = "";
        public ImageFormat ImageFileType = ImageFormat.Png;
        public int ExportAllFromIndex = 1;
        public int ExportAllToIndex = 1;
        public bool IsIncludeSetupInfo = true;
        /// <summary>
        /// Has no initializer, so it holds the enum's zero value until it is set.
        /// </summary>
        public HeaderAligned HeaderMetadataAlignment;
        public bool IsExportAllEnabled=false;
        public bool IsIncludeAlarms=false;

        public bool AppendToDoc = false;
        public string AppendToDocPath = null;

        public string ExportDirectoryPath = null;
        public bool IsOverwriteFile = false;

        public ExportDataPreference1()
        {
            // When the app is launched initialize the export data preference
            // with the first column delimiter to initialize
            this.ColumnSeparator = GetInitialColumnSelectedValue();
        }

        /// <summary>
        /// Matches the exact culture name, so only de-DE, ru-RU and fr-FR get ";" from the switch,
        /// and a culture such as de-AT or fr-CA falls to ",". The choice is then compared with the
        /// culture's decimal separator and swapped if the two are equal.
        /// </summary>
        private string GetInitialColumnSelectedValue()
        {
            string strCulture = System.Globalization.CultureInfo.CurrentCulture.Name;
            string strNewColumn = string.Empty;

            switch (strCulture)
            {
                case "de-DE":
                    strNewColumn = ";";
                    break;

                case "ru-RU":
                    strNewColumn = ";";
                    break;

                case "fr-FR":
                    strNewColumn = ";";
                    break;

                default:
                    strNewColumn = ",";
                    break;
            }

            // just a basic check to make sure that the localized decimal separator becomes different
            if (strNewColumn == System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
            {
                // Example: an unlisted culture whose decimal separator is "," gets "," from the
                // default case, matches here, and ends with ";". For de-DE the switch gives ";",
                // which differs from its "," decimal mark, so it is kept.
                if (strNewColumn == "," || strNewColumn == "\t")
                {
                    strNewColumn = ";";
                }
                else
                {
                    strNewColumn = ",";
                }
            }

            return strNewColumn;
        }
    };

    /// <summary>
    /// Every constructor chains to the (string, bool) constructor, so GroupTitle, TraceIDList and
    /// ExportTraceGroupList are all set before any trace IDs are added.
    /// </summary>
    public class ExportTraceGroup
    {
        public string GroupTitle { get; set; }
        public IList<String> TraceIDList { get; set; }
        public IList<ExportTraceGroup> ExportTraceGroupList { get; set; }

        public bool IsColumnSeparaterAfter { get; set; }

        public ExportTraceGroup()
            : this("", false)
        {

        }
        /// <summary>
        /// Both lists start empty rather than null, and callers add to them directly.
        /// </summary>
        public ExportTraceGroup(string strGroupTitle, bool bColSepraterAfter = false)
        {
            this.GroupTitle = strGroupTitle;
            this.ExportTraceGroupList = new List<ExportTraceGroup>();
            this.TraceIDList = new List<String>();
            this.IsColumnSeparaterAfter = bColSepraterAfter;
        }

        /// <summary>
        /// The trace IDs are copied into the group's own list in the order given. A call with no
        /// IDs leaves that list empty.
        /// </summary>
        public ExportTraceGroup(string strGroupTitle, params string[] traceidList)
            : this(strGroupTitle, false)
        {

            foreach (string traceID in traceidList)
            {
                TraceIDList.Add(traceID);
            }
        }

        public ExportTraceGroup(string strGroupTitle, bool bColSepraterAfter, params string[] traceidList)
            : this(strGroupTitle, bColSepraterAfter)
        {
            foreach (string traceID in traceidList)
            {
                TraceIDList.Add(traceID);
            }
        }

        /// <summary>
        /// The list is enumerated, so a null list throws NullReferenceException. Its items are
        /// copied, and the caller's list is not kept.
        /// </summary>
        public ExportTraceGroup(string strGroupTitle, IList<string> traceidList, bool bColSepraterAfter = false)
            : this(strGroupTitle, bColSepraterAfter)
        {
            foreach (string traceID in traceidList)
            {
                TraceIDList.Add(traceID);
            }
        }

        public ExportTraceGroup(string strGroupTitle, IList<ExportTraceGroup> exportTraceGroups, bool bColSepraterAfter = false)
            : this(strGroupTitle, bColSepraterAfter)
        {
            // A non-null list is kept as it is, not copied, so later changes the caller makes to
            // it show in this group. A null list leaves the empty list from the chained
            // constructor.
            if (exportTraceGroups != null)
                this.ExportTraceGroupList = exportTraceGroups;
        }
    }
}
