namespace Keysight.BenchVue.Common.DefectReporter.Views
{
    using Core;

    using System.Windows;

    /// <summary>
    /// WPF implementation of IClipboard interface.
    /// </summary>
    class WpfClipboard : IClipboard
    {
        #region ICliboard Members
        /// <summary>
        /// Adds the specified text to the clipboard.
        /// </summary>
        /// <param name="text">The text to add to the clipboard..</param>
        public void CopyTo(string text)
        {
            // Places the text under the plain-text format, replacing the clipboard contents. WPF
            // clipboard access needs an STA thread.
            Clipboard.SetData(DataFormats.Text, (text));
        }
        #endregion
    }
}
