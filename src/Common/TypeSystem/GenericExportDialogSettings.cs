/*
 * Holds visibility flags and file-name defaults for an export dialog. Most panels start shown,
 * while export-all, alarms and the scope screenshot start hidden, and the name defaults to "Trace"
 * with date, time and test number included.
 */
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class GenericExportDialogSettings
    {
        public bool IsTraceSummaryVisible = true;
        public bool IsExportOptionsVisible = true;
        public bool IsIncludeSetupChkBxVisible = true;
        public bool IsImageFormatVisible = true;

        public bool IsExportAllVisible=false;
        public bool IsIncludeAlarmsVisible=false;
        public bool IsScreenshotExportForScope = false;

        public bool bIncludeDate = true;
        public bool bIncludeTime = true;
        public bool bIncludeTestNumber = true;
        public string TestName = "Trace";

        public Dictionary<string, object> TraceSummeryKeyValuePair;

        public GenericExportDialogSettings()
        {
            // Created here so that a new instance starts with a non-null, empty summary map.
            TraceSummeryKeyValuePair = new Dictionary<string, object>();
        }


    }
}
