/*
 * Sets up the chart control's shared state. The constructor creates every collection, the scale
 * tables, the resize timer and the Loaded hook, and the other parts of the class then read and
 * change these members. Settings are plain auto-properties with defaults, except marker 2's
 * enabled flag, which also shows or hides the matching marker and may raise a visibility event.
 * Many of the events have an On… method here that raises them, most through one generic helper
 * that skips the call when nothing is subscribed. The short transformation overloads forward to
 * fuller ones, mostly with a zero offset and a scale of one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Keysight.BenchVue.Common.TypeSystem;
using System.Windows.Shapes;
using Keysight.BenchVue.Common.ChartControl.ViewModel.Composite;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// The constructor and the fields, properties and events the other parts of the chart use.
    /// </summary>
    public abstract partial class BaseChartComponent : UserControl
    {
        /// <summary>
        /// Builds every list and dictionary before Loaded can fire, so later code can add to them
        /// straight away; Annotations has to exist before its category is added on the next lines.
        /// </summary>
        protected BaseChartComponent()
        {
            chartObjects = new List<ChartObject>();
            gridBase = new GridBase();
            selectedChartObjects = new List<ChartObject>();
            clickedChartObjects = new List<ChartObject>();
            previousClickedChartObjects = new List<ChartObject>();
            previousSelectedChartObjects = new List<ChartObject>();
            Annotations = new AnnotationCollection();
            // Inserted annotations take category 0 (AnnotationType.Callout), so it must exist.
            Annotations.AddNoneCategory();
            PointMarkers = new PointMarkerCollection();
            ennotationMarkers = new Dictionary<Annotation, AnnotationMarker>();
            mapPointMarker2PMFlag = new Dictionary<PointMarker, PointMarkerFlag>();
            AnnotationMinimalViews = new Dictionary<Annotation, AnnotationMinimalView>();
            DefaultMeasurementSpecialValues = new List<MeasurmentSpecialValueDouble>();
            AdditionalXAxes = new List<AxisScale>();
            AdditionalXAxesLong = new List<AxisScaleLong>();
            IsHitDetectionEnabled = true;
            // ScaleSteps(-9, 5) yields 45 values (5e5, 2e5, 1e5, 5e4 … 1e-9); the two vertical
            // tables go one decade higher, 48 values starting at 5e6.
            HorizontalScales = ScaleSteps(-9, 5);
            VerticalScales = ScaleSteps(-9, 6);
            DigitalVerticalScales = ScaleSteps(-9, 6);
            traceHitCursor = Cursors.Hand;
            rightClickWaitCursor = Cursors.Wait;

            // Created in the signaled state (true), so a wait on it before any resize has started
            // returns at once.
            resizeDoneEvent = new ManualResetEvent(true);
            // With AutoReset false, each Start gives a single Elapsed 100 ms later. With no
            // SynchronizingObject set, System.Timers.Timer raises Elapsed on a thread-pool thread,
            // not on the UI thread.
            resizeTimer = new System.Timers.Timer(100) { AutoReset = false };
            resizeTimer.Elapsed += resizeTimer_Elapsed;

            ConstructBrushes();
            // The handler is attached last, after all state above exists.
            Loaded += ChartComponent_Loaded;
        }

        #region Constants
        protected const double DOT_SIZE = 4;
        /// <summary>
        /// Half of DOT_SIZE, which is 2.
        /// </summary>
        protected const double HALF_DOT_SIZE = DOT_SIZE / 2;
        protected const int MAX_DISPLAY_POINTS = 100000;
        /// <summary>
        /// Its X is NaN, and NaN compares unequal with ==, so Point's == never matches this value,
        /// not even against itself; test the X with double.IsNaN instead.
        /// </summary>
        protected static readonly Point NOT_A_POINT = new Point(double.NaN, double.NegativeInfinity);
        #endregion

        #region Visual tree
        /// <summary>
        /// Field initializers run before the constructor body, so these visual elements already
        /// exist when the constructor and the Loaded handler run.
        /// </summary>
        protected Grid mainGrid = new Grid();
        protected Canvas chartCanvas = new Canvas();
        protected Image chartImage = new Image();
        protected Canvas mainCanvas = new Canvas();
        protected Canvas mainCanvasOverlayRenderFrame = new Canvas();
        protected Canvas mainCanvasOverlay = new Canvas();
        protected Canvas mainCanvasOverlayNonClip = new Canvas();
        protected Canvas leftCanvas = new Canvas();
        protected Canvas rightCanvas = new Canvas();
        protected Canvas rightCanvas2 = new Canvas();
        protected Canvas topCanvas = new Canvas();
        protected Canvas topCanvas2 = new Canvas();
        protected Canvas bottomCanvas = new Canvas();
        protected Canvas bottomCanvas2 = new Canvas();
        protected Canvas bottomCanvas3 = new Canvas();
        protected TextBlock XAxisHorizontalLabel = new TextBlock();
        protected Rectangle zoomBoxDrawRect = new Rectangle();
        protected HorizontalReferenceButton LeftHorRefButton = new HorizontalReferenceButton();
        protected HorizontalReferenceButton CenterHorRefButton = new HorizontalReferenceButton();
        protected HorizontalReferenceButton RightHorRefButton = new HorizontalReferenceButton();
        /// <summary>
        /// No initializer or constructor step creates these four, so they stay null until they are
        /// assigned.
        /// </summary>
        public TriggerLevel TriggerLevel;
        public TriggerLevel TriggerHighLevel;
        public TriggerLevel TriggerLowLevel;
        public TriggerLevel TriggerTime;
        #endregion

        #region State
        protected GridBase gridBase;
        protected List<ChartObject> chartObjects;
        public List<TrackingPoint> HistoryPoints = new List<TrackingPoint>();
        public List<TrackingPoint> TrackingPoints = new List<TrackingPoint>();
        protected double lastUpdateDataFromDataSourceStartX = 0.0;
        protected double updateDataFromDataSourcePercentExtraToRequest = 0.5;
        /// <summary>
        /// Readonly, so every lock taken on it uses the same instance.
        /// </summary>
        protected readonly object lock4_bVerticalScaleAuto = new object();
        protected bool _bVerticalScaleAuto;
        /// <summary>
        /// These IDs start at -1 rather than 0.
        /// </summary>
        protected int _nIDofAnnotation = -1;
        protected int _nIDofPointMarker = -1;
        protected string fName = string.Empty;
        protected double TraceLabelWidth;
        protected double YaxisLabelsWidth;
        protected double _iconWidth = 16;
        protected double _marginBetweenLabelAndGraph = 5;
        protected double _marginBetweenLabels = 5;
        private bool _isHorizontalMarkersFromConextMenuEnabled;
        private bool _isVerticalMarkersFromConextMenuEnabled;
        #endregion

        #region Settings
        public DatalogChartCommonViewModel ViewModel { get; set; }
        public bool IsYAxisSameForAllTraces { get; set; }
        public bool IsLocationBarEnabled { get; set; }
        public bool IsLocationBarAutoHide { get; set; }
        public bool IsGridXLabelingEnabled { get; set; }
        public bool IsGridYLabelingEnabled { get; set; }
        public bool IsGridRightYLabelingEnabled { get; set; }
        public bool IsGridCrossEnabled { get; set; }
        public bool IsTriggerLevelEnabled { get; set; }
        public bool IsChartTitleVisible { get; set; }
        public bool IsLabelsVisible { get; set; } = true;
        public bool IsDrawPointsEnabled { get; set; }
        public bool IsMultipleSelectEnabled { get; set; }
        public bool IsInAnnotationMode { get; set; }
        public bool IsInAnnotationViewMode { get; set; }
        public bool IsAnnotationControlOpen { get; set; }
        public bool AreLimitMarkersEnabled { get; set; }
        public bool AreLimitMarkersFixed { get; set; }
        public bool AreVerticalOffsetsDragEnabled { get; set; } = true;
        public bool AllowXaxisZoomOnly { get; set; }
        public bool AutoScaleXUsePredefinedScale { get; set; }
        public bool AutoScaleYUsePredefinedScale { get; set; }
        public bool ChangeLineChartThicknessOnSelection { get; set; }
        public int DecimalPlacesX { get; set; } = 2;
        public int DecimalPlacesY { get; set; } = 2;
        public DigitalValueFormat DigitalValueFormat { get; set; } = DigitalValueFormat.Hex;
        /// <summary>
        /// By default the limits span the whole double range.
        /// </summary>
        public double VerticalScaleMin { get; set; } = double.MinValue;
        public double VerticalScaleMax { get; set; } = double.MaxValue;
        /// <summary>
        /// These arrays are set by ScaleSteps in the constructor, with the largest step first.
        /// Assigning a new array replaces the whole table.
        /// </summary>
        public double[] HorizontalScales { get; set; }
        public double[] VerticalScales { get; set; }
        public double[] DigitalVerticalScales { get; set; }
        public string FileSaveInitialDirectory { get; set; } = string.Empty;
        public string FileSaveInitialName { get; set; } = string.Empty;
        public string XAxisHorizontalLabelText { get; set; } = string.Empty;
        public Visibility XAxisHorizontalLabelVisibility { get; set; } = Visibility.Collapsed;
        public Visibility TopLeftLabelVisibility { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// Setting the current value again does nothing and raises no event. A real change stores
        /// the flag, updates the marker's visibility, and then applies the event rule below.
        /// </summary>
        protected virtual bool IsHorizontalMarker2Enabled
        {
            get { return this.isHorizontalMarker2Enabled; }
            set
            {
                if (value != this.isHorizontalMarker2Enabled)
                {
                    this.isHorizontalMarker2Enabled = value;
                    // Only the first offset whose Key equals HorizontalMarker2Key is changed. If
                    // no offset matches, the flag and the event still update, but no visibility
                    // changes.
                    foreach (MarkerOffset markerOffset in this.HorizontalMarkers.Values)
                    {
                        if (markerOffset.Key == HorizontalMarker2Key)
                        {
                            markerOffset.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }

                    // The same event rule as for marker 1, reported as Horizontal2.
                    if (this.isHorizontalMarker1Enabled != this.isHorizontalMarker2Enabled)
                    {
                        // The two flags now differ, so false is reported. Example: marker 1 is on
                        // and marker 2 is turned off.
                        this.OnMarkerVisibilityChanged(new MarkerVisibilityChangedEventArgs(MarkerType.Horizontal2, false));
                    }
                    else if (this.isHorizontalMarker2Enabled != this.AreHorizontalMarkersEnabled)
                    {
                        // Both flags now match, and an event is raised only if they differ from
                        // AreHorizontalMarkersEnabled. Example: marker 1 is on, marker 2 is turned
                        // on, and the group flag is false, so true is reported.
                        this.OnMarkerVisibilityChanged(new MarkerVisibilityChangedEventArgs(MarkerType.Horizontal2, this.isHorizontalMarker2Enabled));
                    }
                }
            }
        }
        #endregion

        #region Events
        public event EventHandler<ChartScaleEventArgs> ScaleChangeRequest;
        public event EventHandler<ChartDataExportEventArgs> DragDropRequest;
        public event EventHandler<ChartDataExportEventArgs> ExportRequest;
        public event EventHandler<ChartObjectSelectionChangedEventArgs> ChartObjectSelectionChanged;
        public event EventHandler<AnnotationInsertEventArgs> AnnotationInsert;
        public event EventHandler AnnotationInsertCompleted;
        public event EventHandler HorizontalReferencePositionChanged;
        public event EventHandler AbortUpdateTraceDataFromDataSourceCustom;
        public event EventHandler<UpdateTraceDataFromDataSourceEventArgs> UpdateTraceDataFromDataSourceCustom;
        public event EventHandler<FormatValueRequestEventArgs> FormatXValueRequest;
        public event EventHandler<FormatValueRequestEventArgs> FormatXLabelValueRequest;
        public event EventHandler<FormatValueRequestEventArgs> FormatYLabelValueRequest;
        public event EventHandler<ClipboardSaveArgs> ClipboardSaveEvent;
        public event EventHandler UpdateCustom;
        public event EventHandler ViewChanged;
        public event EventHandler ZoomInRegionCompleted;
        public event EventHandler XGridLabelTypeChanged;
        public event EventHandler CursorModeChanged;
        public event EventHandler<AutoScrollChangedEventArgs> AutoScrollChanged;
        public event EventHandler<VerticalScaleChangedEventArgs> VerticalScaleChanged;
        public event EventHandler<VerticalOffsetChangedEventArgs> VerticalOffsetChanged;
        public event EventHandler<VerticalOffsetChangedEventArgs> VerticalOffsetChangeStarted;
        public event EventHandler<VerticalOffsetChangedEventArgs> VerticalOffsetChangeCompleted;
        public event EventHandler TriggerLevelChangeStarted;
        public event EventHandler<TriggerLevelChangedEventArgs> TriggerLevelChangeCompleted;
        public event EventHandler<TriggerLevelChangedEventArgs> TriggerLevelChanged;
        public event EventHandler<TriggerLevelChangedEventArgs> TriggerHighLevelChanged;
        public event EventHandler<TriggerLevelChangedEventArgs> TriggerLowLevelChanged;
        public event EventHandler<TriggerLevelChangedEventArgs> TriggerTimeChanged;
        public event EventHandler<TriggerTimeOffsetChangedEventArgs> TriggerTimeOffsetChangeStarted;
        public event EventHandler<TriggerTimeOffsetChangedEventArgs> TriggerTimeOffsetChanged;
        public event EventHandler<TriggerTimeOffsetChangedEventArgs> TriggerTimeOffsetChangeCompleted;
        public event EventHandler<MarkerOffsetChangedEventArgs> MarkerOffsetChanged;
        public event EventHandler<PMOffsetChangedEventArgs> PMMarkerOffsetChanged;
        public event EventHandler<MouseCursorTraceValueChangedEventArgs> MouseCursorTraceValueChanged;
        public event EventHandler<TimeClickedEventArgs> TimeClicked;

        /// <summary>
        /// The event's delegate is passed in as a parameter, so an unsubscribe after the call
        /// cannot turn it null between the check and the call. An exception thrown by a handler
        /// reaches the On… caller.
        /// </summary>
        protected virtual void RaiseGenericEventSafely<T>(EventHandler<T> eventHandler, T e) where T : EventArgs
        {
            if (eventHandler != null)
                eventHandler(this, e);
        }

        protected virtual void OnDragDropRequest(ChartDataExportEventArgs e) { RaiseGenericEventSafely(DragDropRequest, e); }
        protected virtual void OnFormatXValueRequest(FormatValueRequestEventArgs e) { RaiseGenericEventSafely(FormatXValueRequest, e); }
        protected virtual void OnFormatXLabelValueRequest(FormatValueRequestEventArgs e) { RaiseGenericEventSafely(FormatXLabelValueRequest, e); }
        protected virtual void OnFormatYLabelValueRequest(FormatValueRequestEventArgs e) { RaiseGenericEventSafely(FormatYLabelValueRequest, e); }
        /// <summary>
        /// A plain EventHandler does not fit the helper's EventHandler&lt;T&gt; signature, so this
        /// raiser and the trigger-level start raiser invoke the event directly with ?.Invoke.
        /// </summary>
        protected virtual void OnCursorModeChanged() { CursorModeChanged?.Invoke(this, EventArgs.Empty); }
        protected virtual void OnAutoScrollChanged(AutoScrollChangedEventArgs e) { RaiseGenericEventSafely(AutoScrollChanged, e); }
        /// <summary>
        /// These two raisers are public, unlike the others, so code outside the class can raise the
        /// scale and offset events.
        /// </summary>
        public virtual void OnVerticalScaleChanged(VerticalScaleChangedEventArgs e) { RaiseGenericEventSafely(VerticalScaleChanged, e); }
        public virtual void OnVerticalOffsetChanged(VerticalOffsetChangedEventArgs e) { RaiseGenericEventSafely(VerticalOffsetChanged, e); }
        protected virtual void OnVerticalOffsetChangeStarted(VerticalOffsetChangedEventArgs e) { RaiseGenericEventSafely(VerticalOffsetChangeStarted, e); }
        protected virtual void OnVerticalOffsetChangeCompleted(VerticalOffsetChangedEventArgs e) { RaiseGenericEventSafely(VerticalOffsetChangeCompleted, e); }
        protected virtual void OnTriggerLevelChangeStarted() { TriggerLevelChangeStarted?.Invoke(this, EventArgs.Empty); }
        protected virtual void OnTriggerLevelChangeCompleted(TriggerLevelChangedEventArgs e) { RaiseGenericEventSafely(TriggerLevelChangeCompleted, e); }
        protected virtual void OnTriggerLevelChanged(TriggerLevelChangedEventArgs e) { RaiseGenericEventSafely(TriggerLevelChanged, e); }
        protected virtual void OnTriggerHighLevelChanged(TriggerLevelChangedEventArgs e) { RaiseGenericEventSafely(TriggerHighLevelChanged, e); }
        protected virtual void OnTriggerLowLevelChanged(TriggerLevelChangedEventArgs e) { RaiseGenericEventSafely(TriggerLowLevelChanged, e); }
        protected virtual void OnTriggerTimeChanged(TriggerLevelChangedEventArgs e) { RaiseGenericEventSafely(TriggerTimeChanged, e); }
        protected virtual void OnTriggerTimeOffsetChangeStarted(TriggerTimeOffsetChangedEventArgs e) { RaiseGenericEventSafely(TriggerTimeOffsetChangeStarted, e); }
        protected virtual void OnTriggerTimeOffsetChanged(TriggerTimeOffsetChangedEventArgs e) { RaiseGenericEventSafely(TriggerTimeOffsetChanged, e); }
        protected virtual void OnTriggerTimeOffsetChangeCompleted(TriggerTimeOffsetChangedEventArgs e) { RaiseGenericEventSafely(TriggerTimeOffsetChangeCompleted, e); }
        protected virtual void OnMarkerOffsetChanged(MarkerOffsetChangedEventArgs e) { RaiseGenericEventSafely(MarkerOffsetChanged, e); }
        protected virtual void OnPMMarkerOffsetChanged(PMOffsetChangedEventArgs e) { RaiseGenericEventSafely(PMMarkerOffsetChanged, e); }
        protected virtual void OnMouseCursorTraceValueChanged(MouseCursorTraceValueChangedEventArgs e) { RaiseGenericEventSafely(MouseCursorTraceValueChanged, e); }
        protected virtual void OnTimeClicked(TimeClickedEventArgs e) { RaiseGenericEventSafely(TimeClicked, e); }
        #endregion

        #region Transformations in the forms the callers use
        /// <summary>
        /// These overloads fix the vertical offset at 0 and the vertical scale at 1, so each
        /// returns the plain, unshifted mapping of the fuller overload.
        /// </summary>
        protected Matrix Canvas2DataTransformation(bool isDPIScaled)
        {
            return Canvas2DataTransformation(isDPIScaled, 0, 1);
        }

        protected Matrix Data2CanvasTransformation(bool isDPIScaled)
        {
            return Data2CanvasTransformation(isDPIScaled, 0, 1);
        }

        /// <summary>
        /// Passes the caller's vertical values through unchanged, with null for the overload's last
        /// two arguments.
        /// </summary>
        protected Matrix DataRight2CanvasTransformation(bool isDPIScaled, double verticalControlYValue = 0, double verticalScale = 1)
        {
            return DataRight2CanvasTransformation(isDPIScaled, verticalControlYValue, verticalScale, null, null);
        }

        protected Matrix Data2GridTransformation()
        {
            return Data2GridTransformation(0, 1);
        }

        protected Matrix Grid2DataTransformation(double verticalOffset)
        {
            return Grid2DataTransformation(verticalOffset, 1);
        }

        protected Point Data2CanvasTransformPoint(Point p, bool isDPIScaled = false, double verticalControlYValue = 0, double verticalScale = 1)
        {
            return Data2CanvasTransformPoint(p, isDPIScaled, verticalControlYValue, verticalScale, null, null);
        }

        protected Point Canvas2DataTransformPoint(Point p, bool isDPIScaled = false)
        {
            return Canvas2DataTransformPoint(p, isDPIScaled, 0, 1);
        }

        protected Point Data2GridTransformPoint(Point p)
        {
            return Data2GridTransformPoint(p, 0, 1);
        }

        protected Point Grid2DataTransformPoint(Point p)
        {
            return Grid2DataTransformPoint(p, 0, 1);
        }

        /// <summary>
        /// Always requests the form without DPI scaling.
        /// </summary>
        protected Point Grid2CanvasTransformPoint(Point p)
        {
            return Grid2CanvasTransformPoint(p, false);
        }
        #endregion

        /// <summary>
        /// Scales per division in 1-2-5 steps from 10^fromExponent to 5 * 10^toExponent, largest
        /// first, the order the scale look-ups read them in.
        /// </summary>
        protected static double[] ScaleSteps(int fromExponent, int toExponent)
        {
            // The list is built from the largest exponent down, so the first entry is 5 *
            // 10^toExponent and the last is 10^fromExponent.
            List<double> steps = new List<double>();
            for (int exponent = toExponent; exponent >= fromExponent; exponent--)
            {
                // Within one decade the order is 5, 2, 1. Example: exponent 0 adds 5, 2 and then
                // 1, and the next decade continues with 0.5.
                foreach (string mantissa in new[] { "5", "2", "1" })
                {
                    // Parsing text such as "5e-9" gives the double nearest that decimal value, as
                    // a literal would. Multiplying 5 by a power of ten can land on a slightly
                    // different double.
                    steps.Add(double.Parse(mantissa + "e" + exponent, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            return steps.ToArray();
        }

        /// <summary>
        /// The Y of the data point at index in the chart object's data.
        /// </summary>
        protected virtual double GetValidPointYCordinate(ChartObject chartObject, int index)
        {
            // Returns the stored Y as it is, with no validity filtering. An index outside
            // DataPoints throws from the indexer.
            return chartObject.DataPoints[index].Y;
        }
    }
}
