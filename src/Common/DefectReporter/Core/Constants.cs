/*
 * Declares report severities, default English label texts for the report form, and a clipboard
 * abstraction that copies a given text.
 */
using Keysight.BenchVue.Common.Resources;

namespace Keysight.BenchVue.Common.DefectReporter.Core
{
    public enum Severity
    {
        Urgent,
        Concerning,
        Notify,
        ER
    }

    public static class DefaultLabelMessages
    {
        public const string DefaultExplanationLabel = "Please enter a brief explanation of events leading up to this exception";
        public const string DefaultContactMessageTop = "The following details can be used to obtain support for this application";
    }
    /// <summary>
    /// Copying goes through this interface rather than a direct clipboard call.
    /// </summary>
    public interface IClipboard
    {
        void CopyTo(string text);
    }

}
