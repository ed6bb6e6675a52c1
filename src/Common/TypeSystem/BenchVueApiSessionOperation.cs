/*
 * Holds the single session-level operation name, used to push test flow sequence execution status.
 */
namespace Keysight.BenchVue.Common.TypeSystem
{
    public enum BenchVueApiSessionOperation
    {
        NotifyTestFlowSequenceExecutionStatus,
    }
}
