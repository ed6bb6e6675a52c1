namespace Keysight.BenchVue.Common.Automation
{
    using System;
    using Newtonsoft.Json;

    /// <summary>A class containing constant values that may be used by the automation client.</summary>
    public static class AutomationConstant
    {
        /// <summary>A replacement identifier for property values not currently available.</summary>
        public const string PreviewValueNotAvailable = "--";

        /// <summary>A save state reference name identifier for the state property.</summary>
        public const string StateFileAutomationProperty = "StateFileAutomationProperty";

        /// <summary>A save state reference name identifier for the datalog property.</summary>
        public const string DatalogAutomationProperty = "DatalogAutomationProperty";

        /// <summary>A save state reference name identifier for the export property.</summary>
        public const string ExportAutomationProperty = "ExportAutomationProperty";

        /// <summary>Top Level directory of BenchVue Test Flow for Registry entries </summary>
        public const string ApplicationDirectory = "Test Flow";

        /// <summary>The automation name, in non-process form ("some_random_process.exe" -> "some_random_process")</summary>
        public const string KeysightAutomationName = "Keysight BenchVue Test Flow";

        /// <summary>The automation viewer name, in non-process form ("some_random_process.exe" -> "some_random_process")</summary>
        public const string KeysightAutomationViewerName = "Keysight BenchVue Test Flow Viewer";

        /// <summary>Key for return code inflated automation result.</summary>
        public const string ReturnCode = "ReturnCode"; // Key for return code inflated automation result.

        /// <summary>Key for return message inflated automation result.</summary>
        public const string ReturnMessage = "ReturnMessage"; // Key for return message inflated automation result.

        /// <summary>Key for return exception inflated automation result.</summary>
        public const string ReturnExpception = "ReturnExpception"; // Key for return exception inflated automation result.

        /// <summary>Key for the SCPIErrorList property in BenchVue Test Flow</summary>
        public const string SCPIErrorList = "SCPIErrorList";

        /// <summary>Key for the SCPIReturnValue property in BenchVue Test Flow</summary>
        public const string SCPIReturnValue = "SCPIReturnValue";

        /// <summary>Key for Repeat Forever sequence action data stored in property settings data for save and open file.</summary>
        public const string AUTOMATION_REPEAT_FOREVER_DATA = "AutomationRepeatForeverData"; // Key for Repeat Forever sequence action data stored in property settings data for save and open file.

        /// <summary>Key for Instrument automation data stored in property settings data for save and open file.</summary>
        public const string AUTOMATION_INSTRUMENT_DATA = "AutomationInstrumentData"; // Key for Instrument automation data stored in property settings data for save and open file.

        /// <summary>Key for Sequence Definition automation data used when cloning apps or decoding old files</summary>
        public const string AUTOMATION_SEQUENCE_DEFINITION = "Sequence Definition";

        /// <summary>Key for Sequence application list automation data used when cloning apps</summary>
        public const string AUTOMATION_APPLICATION_LIST = "Sequence Application List";

        /// <summary>Key for Flow Variables automation data stored in property settings data for save and open file.</summary>
        public const string AUTOMATION_VAR_ORDER_LIST = "FlowVariableOrderList"; // Key for Flow Variables automation data stored in property settings data for save and open file.

        /// <summary>Key for state containing whether datalog is using C++ or SCPI format.</summary>
        public const string AUTOMATION_DATALOG_LANG = "TestFlowLanguage";

        /// <summary>Key for state containing whether trace export should have a time or data column.</summary>
        public const string AUTOMATION_EXPORT_ISTIME = "IsTime";

        /// <summary>Key for state containing what file type export is set to. Can be CSV, TXT, MAT or JSON.</summary>
        public const string AUTOMATION_EXPORT_TARGET_TYPE = "ExportTargetType";

        /// <summary>Success value of Automation Call</summary>
        public const int AUTOMATION_SUCCESS = 0;

        /// <summary>Warning value of an Automation Call. Operation is still considered a success.</summary>
        public const int AUTOMATION_WARNING = 10;

        /// <summary>Warn with prompt value of an Automation Call. Operation is still considered a success, but prompt the user first.</summary>
        public const int AUTOMATION_WARN_WITH_PROMPT = 11;

        /// <summary>Error value of an Automatoin Call. Operation is consider a failure.</summary>
        public const int AUTOMATION_ERROR = 100;

        /// <summary>AUTOMATION_ERROR added to 100 to indicate error is related to the Application.</summary>
        public const int AUTOMATION_APPLICATION_MISSING = AUTOMATION_ERROR + 100;

        /// <summary>AUTOMATION_ERROR added to 101 to indicate error is related to a property not supported by the Application.</summary>
        public const int AUTOMATION_FEATURE_NOT_SUPPORTED = AUTOMATION_ERROR + 101;

        /// <summary>AUTOMATION_ERROR added to 102 to indicate error is trace capture was cancelled by the user.</summary>
        public const int AUTOMATION_CANCELLED = AUTOMATION_ERROR + 102;

        /// <summary>AUTOMATION_ERROR added to 103 to indicate error is that trace capture hand was detected.</summary>
        public const int AUTOMATION_TRACE_CAPTURE_HANG_DETECTED = AUTOMATION_ERROR + 103;

        /// <summary>AUTOMATION_ERROR added to 104 to indicate error is the trace capture was cancelled.</summary>
        public const int AUTOMATION_TRACE_CAPTURE_CANCELLED = AUTOMATION_ERROR + 104;

        /// <summary>Returns the more severe value from two automation result code integers.</summary>
        /// <param name="firstcode">First code.</param>
        /// <param name="secondcode">Second code.</param>
        /// <returns>Most severe automation result code.</returns>
        public static int GetMoreSevereCode(int firstcode, int secondcode)
        {
            // Severity is ordered purely by number: 0 success, 10 warning, 11 warn with prompt,
            // 100 error, and 200 to 204 for specific errors. Taking the maximum therefore picks
            // the worse result; for example, GetMoreSevereCode(10, 200) returns 200. Within the
            // 200 range the larger number wins even though those codes are not ranked by meaning,
            // so combining 201 and 202 yields 202. Any new code must keep this ordering:
            // non-failure codes stay below 100 and failure codes at or above it. A negative code
            // always loses to success (0).
            return Math.Max(firstcode, secondcode);
        }
    }
}
