/*
 * Holds progress states for background tasks and the callback shapes used to log errors and SCPI
 * text, report task progress, and pass up exceptions raised on worker threads.
 */
using System;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// None is the last member (value 3), so a default ParallelTaskStatus is Started, not None.
    /// </summary>
    public enum ParallelTaskStatus
    {
        Started,
        InProgress,
        Completed,
        None,
    }

    public enum enumTaskProgressStatusID
    {
        eStarted,
        eInProgress,
        eCompleted,
        eErrorReported,
        eAborted,
    }

    public delegate void delegateLogErrors(string strCommand, int iErrorNo, string strErrorMessage);

    public delegate void delegateLogSCPI(string strSCPI);

    /// <summary>
    /// oStatus is passed by ref, so a handler can assign it and the caller sees the new value after
    /// the call returns.
    /// </summary>
    public delegate void delegateTaskProgressStatus(enumTaskProgressStatusID eID, ref TaskProgressStatus oStatus);

    public delegate void delegateThreadedExceptionReported(Exception oExp);
}
