/*
 * Lists drawing tool commands, save targets, image file formats with their Description names, and
 * the tool kinds a user can pick.
 */
using System.ComponentModel;

namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    /// <summary>
    /// Internal, so these context menu commands are visible only inside this assembly.
    /// </summary>
    internal enum ContextMenuCommand
    {
        CopyAll,
        SelectAll,
        UnselectAll,
        Delete,
        DeleteAll,
        Undo,
        Redo,
        SerProperties,
    }

    public enum EnumSaveTo
    {
        File,
        Clipboard,
    }

    public enum ImageFileFormat
    {
        [Description("JPEG")]
        JPEG,
        [Description("GIF")]
        GIF,
        [Description("PNG")]
        PNG,
        [Description("BMP")]
        BMP,
    }

    /// <summary>
    /// Max is value 8, which equals the number of members declared before it, None through Text.
    /// </summary>
    public enum ToolType
    {
        None,
        Pointer,
        Rectangle,
        Ellipse,
        Arrow,
        Line,
        PolyLine,
        Text,
        Max,
    }
}
