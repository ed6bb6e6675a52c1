/*
 * Lists where exported data can go, the progress stages of an export, how headers line up, and
 * which column separator to write, each separator carrying its literal character.
 */
using System.ComponentModel;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public enum BenchInteropExportTargets
    {
        Excel,
        Matlab,
        Word,
        Email,
        File,
        CSV,
        ClipBoard,
        /// <summary>
        /// Canceled and None are members of the target list, so a value of this type can report
        /// that no export destination applies.
        /// </summary>
        Canceled,
        HDF5,
        ADS,
        None,
        Midas,
    }

    public enum ExportActionEnum
    {
        exportStart,
        exporting,
        exportCompleted,
        errorOccurred,
        exportCancelled,
    }

    public enum HeaderAligned
    {
        LeftAligned,
        TopAligned,
    }

    /// <summary>
    /// column separator used when exporting
    /// </summary>
    public enum enumExportColumnSep
    {
        /// <summary>
        /// Each separator's Description holds the exact character to write, for example eComma
        /// gives "," and eTab gives a tab; the GUIText string is separate from that character.
        /// </summary>
        [Description(",")]
        [GUIText("STR_Comma")]
        eComma,
        [Description(";")]
        [GUIText("STR_Semicolon")]
        eSemiColon,
        [Description("\t")]
        [GUIText("STR_Tab")]
        eTab,
    }
}
