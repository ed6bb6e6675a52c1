/*
 * Names the requests an API service can be asked to carry out, the four stages a test flow run
 * passes through, and the callback shape that receives an export status notification.
 */
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public enum BenchVueApiServiceOperation
    {
        IsTestFlowRunning,
        StartTestFlow,
        LoadTestFlowSequence,
        ValidateTestFlowSequence,
        ExecuteTestFlowSequence,
        StopSequenceExecution,
        CloseTestFlow,
        ExportSequenceData,
        ConnectWithAPIService,
        DisconnectWithAPIService,
        CloseBenchVue,
    }

    /// <summary>
    /// Declared order gives None 0 through Completed 3, so a default or unset
    /// TestFlowExecutionStatus reads as None.
    /// </summary>
    public enum TestFlowExecutionStatus
    {
        None,
        Started,
        Running,
        Completed
    }


    public delegate void ExportStatusNotificationHandler(BVExportStatusNotification oExportStatus);
}
