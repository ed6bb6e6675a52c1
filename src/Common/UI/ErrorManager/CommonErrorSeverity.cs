/*
 * Three severities with values Message 0, Warning 1 and Error 2.
 */
namespace Keysight.BenchVue.Common.UI.ErrorManager
{
    public enum CommonErrorSeverity
    {
        Message,
        Warning,
        Error,
    }
}
