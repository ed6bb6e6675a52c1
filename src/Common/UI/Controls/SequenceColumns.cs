/*
 * Holds one step's identifier, header text, directory-export flag and enabled flag, all set by the
 * constructor and changeable afterwards through public setters.
 */
namespace Keysight.BenchVue.Common.UI.Controls
{
    public class SequenceColumns
    {
        public string StepUniqueId { get; set; }
        public string StepHeader { get; set; }
        public bool IsDirectoryExport { get; set; }
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Leaving out isEnabled makes the column enabled.
        /// </summary>
        public SequenceColumns(string stepUniqueId, string stepHeader, bool isDirectoryExport, bool isEnabled = true)
        {
            StepUniqueId = stepUniqueId;
            StepHeader = stepHeader;
            IsDirectoryExport = isDirectoryExport;
            IsEnabled = isEnabled;
        }
    }
}
