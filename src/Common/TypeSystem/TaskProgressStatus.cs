namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// State of a running task sent with enumTaskProgressStatusID: the percent done or the error
    /// code in ResultedData, and an optional message.
    /// </summary>
    public class TaskProgressStatus
    {
        public object ResultedData;
        public string Message;
    }
}
