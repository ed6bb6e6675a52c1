/*
 * Defines the value sets and callback shapes used by the shared UI controls: blackout icons,
 * dialog buttons and results, visualization kinds, list and expander behaviour, feedback kinds,
 * input masks, and the control types with their display text keys.
 */
using System.ComponentModel;

using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// None is last, value 11, so default(AppBlackoutIconOptions) is Waiting, not None.
    /// </summary>
    public enum AppBlackoutIconOptions
    {
        Waiting,
        InstrumentDisconnected,
        InstrumentConnectionLost,
        InstrumentConnectionPaused,
        InstrumentKeyPressed,
        InstrumentFirmwareUnsupported,
        MobileClientLockout,
        ProgressBarIcon,
        Custom,
        LoggingLockOut,
        WaveformEditorImage,
        None,
    }

    public enum BenchVueDialogButtonOptions
    {
        ButtonOK,
        ButtonOKCancel,
        ButtonYesNo,
        ButtonYesNoCancel,
        ButtonCancel,
        ButtonCloseOnly,
        TitleCloseOnly,
        TitleOnly,
        None,
    }

    /// <summary>
    /// eOk is value 0, so a selection that was never assigned reads as eOk, not eCancel or eClose.
    /// </summary>
    public enum BenchVueDialogUserSelection
    {
        eOk,
        eYes,
        eNo,
        eClose,
        eCancel,
    }

    /// <summary>
    /// Matched by IControlHolder.RegisterForCallBackOnClose; handlers receive the closing object as
    /// sender.
    /// </summary>
    public delegate void CallbackOnDlgClose(object sender);

    public delegate void ControlClicked(object sender);

    /// <summary>
    /// Description equals each member name; None is last, value 7, so the default is Chart.
    /// </summary>
    public enum DataVisualizationOptions
    {
        [Description("Chart")]
        Chart,
        [Description("Histogram")]
        Histogram,
        [Description("Table")]
        Table,
        [Description("Meter")]
        Meter,
        [Description("Wrench")]
        Wrench,
        [Description("Sequence")]
        Sequence,
        [Description("Settings")]
        Settings,
        [Description("None")]
        None,
    }

    public enum DraggableListRemoveBehavior
    {
        Standard,
        AnimateLeft,
    }

    /// <summary>
    /// Same signature as IControlHolder.DrawingPatternChanged, so that method can be bound to this
    /// delegate.
    /// </summary>
    public delegate void DrawingPatternChanged(bool isAuto);

    /// <summary>
    /// None is value 4, after the four directions, so the default is Up.
    /// </summary>
    public enum EnhancedExpandDirection
    {
        Up,
        Right,
        Down,
        Left,
        None,
    }

    public enum FeedbackOptionType
    {
        eIdea,
        eIssue,
        eContactUs,
        eContactAtJive,
    }

    public enum FormattedTextInputControlMode
    {
        Edit,
        Display,
    }

    public delegate void GadgetClosedDelagate();

    public enum MaskType
    {
        Any,
        Integer,
        Decimal,
    }

    /// <summary>
    /// Matches ParamChangedHandler on IControl and IControlHolder, which take the same Loader
    /// argument.
    /// </summary>
    public delegate void ParamChangedDelegate(Loader loader);

    public enum SpecialButtons
    {
        UpButton,
        DownButton,
    }

    public delegate void delegateCancelProgressUpdate();

    /// <summary>
    /// None alone has no GUIText attribute, so code reading that attribute from every member must
    /// handle its absence on None, the default value.
    /// </summary>
    public enum enumControlType
    {
        None,
        [GUIText("LBL_Chart")]
        StripChart,
        [GUIText("LBL_HistogramChartCaption")]
        HistogramView,
        [GUIText("LBL_Reading")]
        ReadingView,
        [GUIText("LBL_AlarmControlText")]
        AlarmView,
        [GUIText("LBL_DataTableCaptionText")]
        TableView,
        [GUIText("LBL_TextView")]
        TextView,
        [GUIText("LBL_BarMeterCaption")]
        BarMeterView,
        [GUIText("LBL_SwicthView")]
        SwitchView,
        [GUIText("LBL_BackgroundView")]
        BackgroundView,
        [GUIText("LBL_ClearBackground")]
        ClearBackground,
        [GUIText("LBL_ClearAll")]
        ClearAll,
    }
}
