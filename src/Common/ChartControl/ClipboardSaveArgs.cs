using System;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Tells whether the chart image was copied to the clipboard.
    /// </summary>
    public class ClipboardSaveArgs : EventArgs
    {
        public ClipboardSaveArgs(bool isSaved)
        {
            IsSaved = isSaved;
        }

        public bool IsSaved { get; private set; }
    }
}
