/*
 * Declares the shared contract for layout elements and the enums used with it for image formats,
 * orientation and time formats, plus a serializable handle wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.BenchVue.DataManagerShared
{
    public interface ILayoutElement
    {
        string Name { get; set; }

        string Label { get; set; }

        LayoutElementFormator Formator { get; set; }

        void MaskTheExportTarget(FileExportTypeEnum oMaskedTarget);

        bool IsTargetMasked(FileExportTypeEnum oMaskedTarget);

        LayoutOrientationEnum Orientation {
            get;
            set;
        }
    }

    public enum ImageTypeEnum
    {
        GIF,
        JPEG,
        PNG,
        TIFF,
        BITMAP
    }
    public enum LayoutOrientationEnum : Int16
    {
        horizontal,
        vertical
    }
    /// <summary>
    /// Lists the same five names in the same order as ImageTypeEnum, so the numeric values match
    /// from GIF = 0 to BITMAP = 4.
    /// </summary>
    public enum ScreenDumpType : Int16
    {
        GIF,
        JPEG,
        PNG,
        TIFF,
        BITMAP
    }
    public enum TimeFormat
    {
        eOleDateTime,
        eOleBinaryTime,
        eWindowFileTime
    }

    /// <summary>
    /// Because the field is marked NonSerialized, serializing this struct drops it, and a
    /// deserialized copy holds the field's default value.
    /// </summary>
    [Serializable]
    public struct VarHandleStruct
    {
        [NonSerialized]
        internal VarHandle var;
    }
}
