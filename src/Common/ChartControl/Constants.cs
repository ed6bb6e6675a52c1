using Keysight.BenchVue.Common.ChartControl.ViewModel.Composite;
using System;
using System.Data.Common;
using System.Linq;

namespace Keysight.BenchVue.Common.ChartControl
{
    #region Interfaces
    /// <summary>
    /// Sampled data read at a fixed Period, either by index range or by an X window (StartX,
    /// SpanX), with optional min/max series.
    /// </summary>
    public interface ISimpleDoubleDataSource
    {
        /// <summary>
        /// Converts an X window into a start index and length through out parameters. length is a
        /// long while GetData takes an int, so a span over int.MaxValue samples has to be read in
        /// several calls.
        /// </summary>
        void GetDataIndex(double startX, double spanX, out long startIndex, out long length);
        double[] GetData(SubTrace subTrace, long startIndex, int length);
        int GetReductionBufferIndex(double graphTimePerPixel);
        Model.DoubleDataConstantSamplePeriodPoints GetReducedData(SubTrace subTrace, int reductionBufferIndex, double startX, double spanX, double graphTimePerPixel, int minReducedPoints);
        Model.DoubleDataConstantSamplePeriodPoints GetReductionBuffer(SubTrace subTrace, int reductionBufferIndex);
        /// <summary>
        /// Shared lock object. Hold it across GetDataIndex and the GetData that follows when the
        /// data can change between the two calls.
        /// </summary>
        object DataLock { get; }

        double StartX { get; }
        double SpanX { get; }
        double Period { get; }
        long Count { get; }

        long OffsetPoints { get; }
        int DataReadBlockLength { get; }
        /// <summary>
        /// Indicate that MIN/MAX information is available from the data.
        /// </summary>
        bool ContainsMinMaxData { get; }
    }

    public interface IMarginWidget
    {
        System.Windows.FrameworkElement Element { get; }
    }
    #endregion

    #region Enums
    public enum ChartType
    {
        /// <summary>
        /// XY is 0, so an unset ChartType field reads as XY.
        /// </summary>
        XY = 0,
        Histogram,  // To support histograms
        CCDF,       // Complementary Cumulative Distribution Function
        Line
    }
    public enum ChartVerticalScaleChangeBehavior
    {
        ExpandAboutCenter = 0,
        ExpandAboutGround
    }

    public enum AxisType
    {
        X = 0,
        Y,
    }

    public enum Category
    {
        None = 0,
        Voltage,
        Current,
        Power,
        Resistance,
        Capacitance,
        Period,
        Frequency,
        Temperature
    }

    public enum DigitalValueFormat
    {
        Hex ,
        Decimal,
        Symbol
    }

    /// <summary>
    /// Numerical Value represents color index used by Graph paint mechanism.
    /// Don't change value if not necessary.
    /// </summary>
    public enum ChartObjectType
    {
        /// <summary>
        /// Keep the explicit numbers, because the paint code uses them as colour indices. Inserting
        /// or renumbering a member shifts the colour of every object type after it.
        /// </summary>
        Analog = 0,
        Digital = 1,
        Bus = 2
    }

    /// <summary>
    /// Chooses which series a data source call returns. Normal is 0 and is the default.
    /// </summary>
    public enum SubTrace
    {
        Normal = 0,
        Minimum,
        Maximum,
        Composite
    }

    /// <summary>
    /// Only matters when several samples fall into one pixel and the reduced data is drawn instead
    /// of every point.
    /// </summary>
    public enum ReducedPointsDrawMode
    {
        /// <summary>
        /// Draw Min and Max, vertical connecting lines are drawn between min and max, non-adjacent mins and maxs not connected
        /// </summary>
        ConnectMinMax,
        /// <summary>
        /// draw 3 line segments - min, avg, and max lines
        /// </summary>
        DrawMinAvgMax,
        /// <summary>
        /// draw 2 point lines - min, and max.
        /// </summary>
        DrawMinMax,
    }

    public enum EnableMarkerType
    {
        Vertical = 0,
        Horizontal,
        Both
    }

    public enum LimitCheckType
    {
        MoreThanLimit = 0,
        LessThanLimit,
        WithInRange,
        OutOfRange,
    }

    public enum CursorMode
    {
        Pointer = 0,
        Select = 1,
        PinchZoom = 2,
        InsertAnnotation = 3
    }

    public enum enumPointMarkerType
    {
        Alarm = 0,
        Circle,
        Diamond,
        DownTriangle,
        UpTriangle,
        LeftTriangle,
        RightTriangle,
        Tilde,
        ReverseU,
        Rectangle,
        star,
        Circle1,
        Plus,
        Cross,
        Random,
        DataTrack,
        eMyMisses,
        MinX
    };

    public enum MarkerOrientation
    {
        Vertical,
        Horizontal
    }

    public enum MarkerShape
    {
        Arrow,
        Star,
        Circle,
        Diamond,
        Triangle,
        Custom
    }

    public enum MarkerType
    {
        Vertical1,
        Vertical2,
        BothVertical,
        Horizontal1,
        Horizontal2,
        BothHorizontal
    }

    public enum MarkerControlPosition
    {
        Top = 0,
        Right,
        Bottom,
        Left
    }

    public enum MarginWidgetDisplayMode
    {
        Normal = 0,
        OffChartLow,
        OffChartHigh
    }

    /// <summary>
    /// Same members and values as MarginWidgetDisplayMode. A cast between the two keeps its meaning
    /// only while both stay in step.
    /// </summary>
    public enum MarginWidgetDisplayModeEnum
    {
        Normal = 0,
        OffChartLow,
        OffChartHigh
    }

    public enum enumPointMarkerMode
    {
        Single = 0,
        Dual
    };

    public enum RenderMode
    {
        Software = 0,
        Hardware = 1
    }

    public enum ChannelID
    {
        None = 0,
        Channel1,
        Channel2,
        Channel3,
        Channel4
    }

    public enum YAxisType
    {
        Left = 0,
        Right
    }

    public enum HorizontalReferencePositionEnum
    {
        Left = 0,
        Center,
        Right
    }

    public enum XAxisDataType
    {
        Double = 0,
        Long
    };

    public enum XAxisLabelType
    {
        Double = 0,
        DateTime,
        DateTimeUTC,
        FirstDateTime,
        Long
    };

    public enum XAxisLabelDrawBehavior
    {
        DrawEveryOther = 0, // Draw every other label (used to widen graphs using same domain with different ranges in order to get more 
        //                      visible space for labels.
        DrawFirstMiddleLast // Draw Labels for the first, middle and Last points
    }
    public enum XAxisLabelFormat
    {
        Simple = 0, // simple "increment" mode similar to "%d" used by printf
        Formatted,  // Specialized standard format similar to "{0}" used by .net string format
        Custom
    }

    public enum XAxisUnitsBehavior
    {
        DataDriven = 0,    // Use engineering prefixes based upon data (e.g. Seconds, milliseconds, microseconds, etc).
        ForcePrefix			// Apply the passed-in prefix value to all x-axis label values.
    }


    public enum AnnotationPopupArrowPlacement
    {
        TopRight = 0,
        BottomRight,
        BottomLeft,
        TopLeft
    }

    public enum NotifyType
    {
        /// <summary>
        /// These are the dwFlags values Windows defines for WTSRegisterSessionNotification, so the
        /// numbers must not change.
        /// </summary>
        NOTIFY_FOR_THIS_SESSION = 0,
        NOTIFY_FOR_ALL_SESSIONS = 1
    }	// Type NOTIFY_FOR indicating which session you want to be notified of

    /// <summary>
    /// Each value must stay equal to its Win32 WTS_* code, because it is compared against the raw
    /// wParam of WM_WTSSESSION_CHANGE.
    /// </summary>
    public enum SessionNotificationMsg // The values for the wParam in the WM_WTSSESSION_CHANGE message
    {
        WTS_CONSOLE_CONNECT = 1,
        WTS_CONSOLE_DISCONNECT = 2,
        WTS_REMOTE_CONNECT = 3,
        WTS_REMOTE_DISCONNECT = 4,
        WTS_SESSION_LOGON = 5,
        WTS_SESSION_LOGOFF = 6,
        WTS_SESSION_LOCK = 7,
        WTS_SESSION_UNLOCK = 8,
        WTS_SESSION_REMOTE_CONTROL = 9
    }

    /// <summary>
    /// Pair every successful register call with an unregister for the same hWnd before the window
    /// goes away. Both return false on failure. SetLastError=true makes the cause available from
    /// Marshal.GetLastWin32Error.
    /// </summary>
    public static class W32HandleSessionChanges
    {
        public const int WM_WTSSESSION_CHANGE = 689; // 0x2B1

        [System.Runtime.InteropServices.DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSRegisterSessionNotification(IntPtr hWnd, NotifyType dwFlags);

        [System.Runtime.InteropServices.DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);
    }
    #endregion

    #region Classes and structs

    /// <summary>
    /// Two 32-bit ints laid out in declared order, 8 bytes in all.
    /// </summary>
    public struct SIZE
    {
        public int Width;
        public int Height;
    }

    /// <summary>
    /// Two floats in declared order, 8 bytes in all.
    /// </summary>
    public struct FPOINT
    {
        public float x;
        public float y;
    }

    #endregion
}

namespace Keysight.BenchVue.Common.ChartControl.Model
{
    public enum ZoomInOutType
    {
        NormalZoom = 0,
        XYZoom
    };
}
