using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.ChartControl.ViewModel;
using System.Timers;
using System.Runtime.InteropServices.ComTypes;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Base class for chart components.  Contains most of the functionality 
    /// needed.
    /// </summary>
    public abstract partial class BaseChartComponent : UserControl
    {
        #region "Windows Dll Imports"
        /// <summary>
        /// Windows DLL call to set cursor position.  Uses X,Y.
        /// </summary>
        /// <param name="X">x cursor position.</param>
        /// <param name="Y">y cursor position.</param>
        /// <returns>bool</returns>
        /// <see>https://www.pinvoke.net/default.aspx/user32/SetCursorPos.html</see>
        [DllImport("user32.dll")]
        private static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// https://www.pinvoke.net/default.aspx/user32.getsystemmetrics.
        /// </summary>
        /// <param name="smIndex">index to get from system metrics.</param>
        /// <returns>int value reguardless of indes.</returns>
        /// <see>https://www.pinvoke.net/default.aspx/user32.getsystemmetrics</see>
        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(SystemMetric smIndex);
        #endregion

        #region "Graph OBJECTS" 
        /// <summary>
        /// Primary chart transform.
        /// </summary>
        protected MatrixTransform shapeTransform;

        protected RowDefinition RowNeg1;

        protected RowDefinition Row0;

        protected RowDefinition Row1;

        protected RowDefinition Row2;

        protected RowDefinition Row3;

        protected RowDefinition Row4;

        protected RowDefinition Row5;

        /// <summary>
        /// Chart data type.  Mostly TIME or FREQUENCY.  No such thing in
        /// software world.  Used to adjust the x-axis values when the data
        /// changes.
        /// </summary>
        public ChartType ChartType;

        /// <summary>
        /// Number of vertical markers.
        /// </summary>
        protected int VerticalMarkerCount;

        /// <summary>
        /// Number of horizontal markers.
        /// </summary>
        protected int HorizontalMarkerCount;

        public bool _bIsSmallView;
        /// <summary>
        /// Number of limit markers.
        /// </summary>
        protected int LimitMarkerCount;


        public bool IsSnapVerticalMarkersToDataPointEnabled;
        #endregion

        public bool IsTopMarginVisible { get; set; }

        public bool IsLeftMarginVisible { get; set; }

        public bool IsBottomMarginVisible { get; set; }

        public bool IsRightMarginVisible { get; set; }

        /// <summary>
        /// Only SetStartX applies this flag. Writing StartX directly does not round.
        /// </summary>
        public bool IsStartXAlwaysInteger { get; set; }

        /// <summary>
        /// Gets the chart object list (traces and points).
        /// </summary>
        public List<ChartObject> ChartObjects
        {
            // Returns the backing list itself, so changes made through it change the chart's own
            // list.
            get { return this.chartObjects; }
        }

        #region "MARKER RELATED PROPERTIES"
        /// <summary>
        /// Vertical marker 1 key.
        /// </summary>
        public const string VerticalMarker1Key = "1";

        /// <summary>
        /// Vertical maker 2 key.
        /// </summary>
        public const string VerticalMarker2Key = "2";

        /// <summary>
        /// Horizontal marker 1 key.
        /// </summary>
        public const string HorizontalMarker1Key = "1";

        /// <summary>
        /// Horizontal marker 2 key.
        /// </summary>
        public const string HorizontalMarker2Key = "2";

        /// <summary>
        /// Limit marker 1 key.
        /// </summary>
        public const string LimitMarker1Key = "1";

        /// <summary>
        /// Limit marker 2 key.
        /// </summary>
        public const string LimitMarker2Key = "2";

        /// <summary>
        /// Dictionary containing vertical marker offsets for each marker.
        /// </summary>
        public Dictionary<string, MarkerOffset> VerticalMarkers;

        /// <summary>
        /// Dictionary containing horizontal markers for each marker.
        /// </summary>
        public Dictionary<string, MarkerOffset> HorizontalMarkers;

        /// <summary>
        /// Dictionary containing limit markers for each marker.
        /// </summary>
        public Dictionary<string, MarkerOffset> LimitMarkers;

        /// <summary>
        /// List containing all normal markers.
        /// </summary>
        public List<MarkerOffset> Markers;
        #endregion

        #region "HORIZONTAL REFERENCE"

        /// <summary>
        /// Control to contain the location. Presumably same as xaml
        /// LocationBar element.
        /// </summary>
        public LocationBar LocationBar;

        /// <summary>
        /// Whether the HorizontalReference is visible.
        /// </summary>
        public bool IsHorizontalReferenceHitVisible;

        /// <summary>
        /// Is the location bar visible.
        /// </summary>
        public bool IsHorizontalReferenceOffsetVisible { get; set; }

        /// <summary>
        /// Location bar horizontal offset from left.
        /// </summary>
        public double LeftHorizontalReferenceOffset;

        /// <summary>
        /// Location bar horizontal offset from right.
        /// </summary>
        public double RightHorizontalReferenceOffset;

        /// <summary>
        /// Gets or sets horizontal reference offset.
        /// </summary>
        public TimeOffset HorizontalReferenceOffset { get; protected set; }

        /// <summary>
        /// Gets the trigger time offset.
        /// </summary>
        public TimeOffset TriggerTimeOffset { get; protected set; }

        /// <summary>
        /// Gets or sets where the horizomntal reference is located.
        /// </summary>
        public HorizontalReferencePositionEnum HorizontalReferencePosition { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the vertical offset is visible.
        /// </summary>
        public bool IsVerticalOffsetVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the trigger time offset can be dragged.
        /// </summary>
        public bool IsTriggerTimeOffsetDragEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the trigger time offset is used.
        /// </summary>
        public bool IsTriggerTimeOffsetEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the horizontal reference buttons are enabled.
        /// </summary>
        public bool IsHorizontalReferenceButtonsEnabled { get; set; }
        #endregion

        #region "TRACE INFO PANEL RELATED MEMBERS"
        /// <summary>
        /// Trace information panel object.  Used to show trace values.
        /// </summary>
        protected TraceInfoPanel2 TraceInfoPanel;

        /// <summary>
        /// View model for trace information panel.  Has the data.
        /// </summary>
        protected TraceInfoPanel2ViewModel TraceInfoPanelViewModel;
        #endregion

        #region "TIME AXIS RELATED MEMBERS"
        /// <summary>
        /// Start double value of chart data (underivated).
        /// </summary>
        public double DataStartX;

        /// <summary>
        /// The end double value of chart data (underivated).
        /// </summary>
        public double DataEndX;

        /// <summary>
        /// Gets the chart data span (underivated).
        /// </summary>
        public double DataSpanX
        {
            // Computed on each read. The result is negative when DataEndX is below DataStartX,
            // because no ordering is enforced here.
            get { return DataEndX - DataStartX; }
        }

        /// <summary>
        ///  Start long value of chart data (underivated).
        /// </summary>
        public long DataStartXLong;

        /// <summary>
        /// Long value of chart data end (underivated).
        /// </summary>
        public long DataEndXLong;

        /// <summary>
        /// Gets chart data span (underivated).
        /// </summary>
        public long DataSpanXLong
        {
            get { return DataEndXLong - DataStartXLong; }
        }

        /// <summary>
        /// Flag to indicate whether selected trace is being used as source for
        /// maker reads.
        /// </summary>
        public bool IsSelectedTraceAsSourceForMarkers
        {
            get { return this.isSelectedTraceAsSourceForMarkers; }
            set { this.isSelectedTraceAsSourceForMarkers = value; }
        }
        private bool isSelectedTraceAsSourceForMarkers = false;
        #endregion

        #region "AUTO SCALE RELATED MEMBERS"

        /// <summary>
        /// Whether to use DataStartX... for fit to span width.
        /// </summary>
        public bool UseDataStartSpanForXAutoScale;

        /// <summary>
        /// Selected chart object.
        /// </summary>
        protected ChartObject selectedChartObject;
        #endregion

        #region "DOUBLE DATA OBJECT CREATION MEMBERS"
        /// <summary>
        /// Adjust the point values downward to better show anmount of data.
        /// </summary>
        public ReducedPointsDrawMode ReducedPointsDrawMode;

        /// <summary>
        /// Previous chart position (for min max?).
        /// </summary>
        protected Point panZoomPreviousChartPosition;

        /// <summary>
        /// The pan zoom window.
        /// </summary>
        protected Rect panZoomWindow;

        /// <summary>
        /// The zoom center.
        /// </summary>
        protected Point zoomCenter;

        /// <summary>
        /// Enable/disable pan feature on chart.
        /// </summary>
        protected bool isPanning = false;

        /// <summary>
        /// Enable/disable pan X.
        /// </summary>
        protected bool isPanXEnabled = false;

        /// <summary>
        /// Enable/disable pan Y.
        /// </summary>
        protected bool isPanYEnabled = false;

        /// <summary>
        /// Enable/disable zoom.
        /// </summary>
        protected bool isZooming = false;

        /// <summary>
        /// Enable/disable zoom X.
        /// </summary>
        protected bool isZoomXEnabled = false;

        /// <summary>
        /// Enable/disable zoom Y.
        /// </summary>
        protected bool isZoomYEnabled = false;

        /// <summary>
        /// Pan y.
        /// </summary>
        protected double panY = 0;

        /// <summary>
        /// Zoom y.
        /// </summary>
        protected double zoomY = 0;

        /// <summary>
        /// Last update date time.  Used for min/max and pan zoom.
        /// </summary>
        protected DateTime panZoomLastUpdateDataTime = DateTime.Now;

        /// <summary>
        /// Last update span x.  Used for min/max and pan zoom.
        /// </summary>
        protected double lastUpdateDataFromDataSourceSpanX = 0.0;
        #endregion

        #region"AXIS VALUE PROPERYT MEMBERS"
        /// <summary>
        /// Start x value.
        /// </summary>
        protected double startX;

        /// <summary>
        /// Gets start x value.  Used to get as observable property.
        /// </summary>
        public virtual double StartX
        {
            // The plain setter stores the value as given, with no rounding, coercion or change
            // notification. SetStartX is the path that applies all three.
            get => this.startX;
            set => this.startX = value;
        }
        /// <summary>
        /// Snaps, bounds and publishes a new left edge. Callers that want the coerced value and a
        /// view-window change should use this instead of the StartX setter.
        /// </summary>
        public void SetStartX(double value)
        {
            // When integer starts are required, rounding goes away from the current StartX, so
            // every move lands on a whole number in its own direction. From StartX 3, a value of
            // 3.2 becomes 4 and 2.8 becomes 2. A value equal to a non-integer StartX is rounded
            // up.
            if (this.IsStartXAlwaysInteger)
            {
                if (value < this.StartX)
                {
                    value = Math.Floor(value);
                }
                else
                {
                    value = Math.Ceiling(value);
                }
            }
            // The rounded value is coerced before it is stored. The end-based pass runs after
            // that, so it sees the stored start.
            this.StartX = this.BoundCoerceStartX(value);
            this.BoundCoerceStartXBasedOnEndXMinMax();
            // Raised only after both coercion passes, so listeners never see an intermediate
            // start.
            this.OnViewWindowChanged();
        }

        /// <summary>
        /// Span Y value.
        /// </summary>
        protected double spanY;

        /// <summary>
        /// Gets or sets Span Y value.  Used to get and pass trace value.
        /// </summary>
        public virtual double SpanY
        {
            get
            {
                return this.spanY;
            }
            set
            {
                this.spanY = value;
            }
        }

        /// <summary>
        /// Span X value updtes the x span value.  Mostly used to get and pass
        /// current observable x span value.
        /// </summary>
        protected double spanX;

        /// <summary>
        /// Gets or sets the spanx value.  Used to pass x span value and get
        /// current observeable x span value.
        /// </summary>
        public virtual double SpanX
        {
            get
            {
                return this.spanX;
            }
            set
            {
                this.spanX = value;
            }
        }

        /// <summary>
        /// Find next allowed x or y span.
        /// </summary>
        /// <param name="eAxis">Axis of caller (horizontal or vertical).</param>
        /// <param name="existingSpan">Current span.</param>
        /// <param name="newSpan">Newly proposed span.</param>
        /// <returns>Span that is found.</returns>
        public virtual double FindNextSelectableSpan(AxisType eAxis, double existingSpan, double newSpan)
        {
            // Initialize
            int numberOfGridLines = ((eAxis == AxisType.X) ? this.gridBase.NumberXGrid + 1 : this.gridBase.NumberYGrid + 1);
            // Both scale tables are read as if sorted from largest to smallest: First() is treated
            // as the upper limit and Last() as the lower one. They must also be non-empty, because
            // First() throws on an empty array and these calls sit outside the try below.
            double[] scales = (eAxis == AxisType.X) ? this.HorizontalScales : this.VerticalScales;

            // MaxSpan, MinSpan
            double span_new = newSpan / numberOfGridLines;
            // The span is compared per division. NumberXGrid grid lines give NumberXGrid + 1
            // divisions. With 9 grid lines, a proposed span of 3 becomes 0.3 per division.
            // Contains compares exact double values, so a per-division value that differs only in
            // its last bits is not treated as a match and goes on to the search below.
            if (scales.Contains(span_new))
            {
                return span_new * numberOfGridLines;
            }

            // New smaller or larger span beyond limit
            if (span_new >= scales.First())
            {
                return scales.First() * numberOfGridLines;
            }

            // Anything at or below the smallest scale is clamped to it. With the same table, a
            // span of 0.5 (0.05 per division) returns 1.
            if (span_new <= scales.Last())
            {
                return scales.Last() * numberOfGridLines;
            }

            // New value is between an existing value.
            try
            {
                // Set new span.
                if (newSpan < existingSpan)
                {
                    // then previous was a zoom -
                    span_new = this.FindNextSelectableScale(scales, span_new, true);
                }
                else
                {
                    // pan pan or zoom
                    span_new = this.FindNextSelectableScale(scales, span_new, false);
                }

                // Converts the chosen per-division scale back to a full span.
                return span_new * numberOfGridLines;
            }
            catch (Exception ex)
            {
                // On any exception the error is logged and the proposed span is returned
                // unsnapped.
                string error = "BaseChartComponent.cs: FindNextSelectableSpan - Error Occured: ";
                BenchVueLogger.Instance.LogError(error + ex.Message + ex.StackTrace);
            }

            return newSpan;
        }

        /// <summary>
        /// Find next smaller scale.
        /// </summary>
        /// <param name="scales">Scale list.</param>
        /// <param name="newScale">Proposed scale.</param>
        /// <param name="bSmaller">Whether smaller than the proposed scale.</param>
        /// <returns>The selected scale.</returns>
        public virtual double FindNextSelectableScale(double[] scales, double newScale, bool bSmaller)
        {
            // uIndex stays 0 unless the search assigns it.
            int uIndex = 0;
            int uMiddle;
            int uEnd;
            int uStart;
            double selectedValue = newScale;

            double minValue = 0;
            double maxValue = 0;
            if (scales.Count() > 0)
            {
                // For a table sorted largest first, scales[0] is the largest entry, so minValue
                // holds the upper bound and maxValue holds the lower bound. The test below passes
                // only when newScale lies within the table. Outside it, or for an empty array,
                // newScale is returned unchanged.
                minValue = scales[0];
                maxValue = scales[scales.Count() - 1];
            }

            // Is the value between any of possible values
            if (scales.Count() > 0 && minValue >= newScale && maxValue <= newScale)
            {
                // Value is within scales.  Find the closest.  Use binary
                // search.
                uEnd = scales.Count();
                // The search window is [uStart, uEnd) and starts as the whole table.
                uStart = 0;
                bool notFound = true;
                // Example with scales {1, 0.5, 0.2, 0.1} and newScale 0.3. The first midpoint is
                // index 2, which holds 0.2. The value lies between index 1 (0.5) and index 2, so
                // bSmaller picks 0.2 and otherwise 0.5.
                while (notFound)
                {
                    // The midpoint always falls inside the window. Once the window has narrowed to
                    // one entry, it equals uStart.
                    uMiddle = ((uEnd - uStart) / 2) + uStart;
                    // This is exact double equality. Near-equal values fall through to the
                    // neighbour tests.
                    if (scales[uMiddle] == newScale)
                    {
                        uIndex = uMiddle;
                        notFound = false;
                    }
                    else
                    {
                        // Between two values
                        if (uMiddle > 0 && uMiddle < scales.Count() - 1)
                        {
                            // newScale lies strictly between this entry and the next, smaller one.
                            if (newScale < scales[uMiddle] && newScale > scales[uMiddle + 1])
                            {
                                if (bSmaller)
                                {
                                    // In a largest-first table the higher index holds the smaller
                                    // value, so bSmaller takes uMiddle + 1.
                                    uIndex = uMiddle + 1;
                                }
                                else
                                {
                                    uIndex = uMiddle;
                                }

                                notFound = false;
                                // Clearing notFound ends the loop. The continue skips the window
                                // narrowing below.
                                continue;
                            }
                            else
                            {
                                // newScale lies strictly between the previous, larger entry and
                                // this one.
                                if (newScale > scales[uMiddle] && newScale < scales[uMiddle - 1])
                                {
                                    if (bSmaller)
                                    {
                                        uIndex = uMiddle;
                                    }
                                    else
                                    {
                                        // Without bSmaller, the larger neighbour at uMiddle - 1 is
                                        // chosen.
                                        uIndex = uMiddle - 1;
                                    }

                                    notFound = false;
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // First or last value
                            if (uMiddle == uEnd || uMiddle == uStart)
                            {
                                uIndex = uMiddle;
                                notFound = false;
                            }
                        }

                        // Set the interval
                        if (scales[uMiddle] < newScale)
                        {
                            uEnd = uMiddle;
                        }
                        else if (scales[uMiddle] > newScale)
                        {
                            uStart = uMiddle;
                        }
                    }
                }

                // When no exact or neighbour match set uIndex, this returns the entry at uIndex as
                // left by the search.
                selectedValue = scales[uIndex];
            }

            return selectedValue;
        }

        /// <summary>
        /// Gets EndX value.  Used in several derived calss for calcs.
        /// </summary>
        public double EndX
        {
            // EndX is derived, not stored. Changing SpanX moves the end and leaves the start in
            // place.
            get { return this.StartX + this.SpanX; }
        }

        /// <summary>
        /// Gets or sets StartY value.  Used to get and set in derived classes.
        /// </summary>
        public double StartY { get; set; }

        /// <summary>
        /// Start right y value.
        /// </summary>
        public double StartRightY { get; set; }

        /// <summary>
        /// Span right y value.
        /// </summary>
        public double SpanRightY { get; set; }

        /// <summary>
        /// Gets start long value.
        /// </summary>
        public long EndXLong
        {
            // Derived from the long start and span fields. The sum is computed in long arithmetic.
            get { return this.StartXLong + this.SpanXLong; }
        }

        /// <summary>
        /// Gets grid base object.
        /// </summary>
        public GridBase GridBase
        {
            get { return this.gridBase; }
        }

        /// <summary>
        /// Gets end y value.  Used in derived or base class to set the
        /// observable y values wholesale for both start and end.
        /// </summary>
        public double EndY
        {
            // Derived from StartY and SpanY. Changing SpanY keeps StartY.
            get { return this.StartY + this.SpanY; }
        }

        /// <summary>
        /// Gets end right y value.
        /// </summary>
        public double EndRightY
        {
            get
            {
                return this.StartRightY + this.SpanRightY;
            }
        }

        /// <summary>
        /// Gets or sets horizontal scale.  Used in defived and base calss to
        /// set the observable horiztonal scale.
        /// </summary>
        public double HorizontalScale
        {
            get 
            { 
                // Scale is the span of one division, and there are NumberXGrid + 1 divisions. A
                // SpanX of 10 with 9 grid lines gives a scale of 1.
                return this.SpanX / (this.gridBase.NumberXGrid + 1); 
            }

            set 
            {
                // Coercion applies to the full span, not the per-division value. The stored SpanX
                // can therefore differ from value × divisions.
                double coercedScale = this.BoundCoerceHorizontalSpan(value * (this.gridBase.NumberXGrid + 1));
                this.SpanX = coercedScale;
            }
        }

        /// <summary>
        /// Gets or sets vertical scale.  Used in defived or base class to set
        /// the left vertical scale.
        /// </summary>
        public double VerticalScale
        {
            get 
            { 
                return this.SpanY / (this.gridBase.NumberYGrid + 1);
            }

            set 
            { 
                // Unlike HorizontalScale, this setter stores value × divisions without any
                // coercion.
                this.SpanY = value * (this.gridBase.NumberYGrid + 1);
            }
        }

        /// <summary>
        /// Gets or sets right vertical scale.  Used in defived or base class to
        /// set the right vertical scale.
        /// </summary>
        public double VerticalRightScale
        {
            get 
            { 
                return this.SpanRightY / (this.gridBase.NumberYGrid + 1); 
            }

            set 
            { 
                // Right-axis span uses the same division count as the left axis. No coercion is
                // applied.
                this.SpanRightY = value * (this.gridBase.NumberYGrid + 1); 
            }
        }

        /// <summary>
        /// Set horizontal scale method.  Used when there is an update
        /// from the chart object.
        /// </summary>
        /// <param name="scale">New scale value.</param>
        public void SetHorizontalScale(double scale)
        {
            // The old scale must be read before the new one is assigned, because the start shift
            // below is computed from the difference.
            double old_scale = this.HorizontalScale;
            this.HorizontalScale = scale;

            // Adjust the start x value
            double new_scale = (scale - old_scale) * (this.gridBase.NumberXGrid + 1);
            // new_scale is a change in span, not a scale. With 10 divisions, going from scale 1 to
            // scale 2 gives 10. StartX then moves by a fraction of that change, which keeps one
            // point of the view fixed. Center moves StartX left by 5, so a view of -5..5 becomes
            // -10..10 around the same center. For Left and Right, the point held in place lies at
            // the given offset fraction of the span, measured from StartX.
            switch (this.HorizontalReferencePosition)
            {
                case HorizontalReferencePositionEnum.Left:
                    this.StartX = this.BoundCoerceStartX(this.StartX - new_scale * this.LeftHorizontalReferenceOffset);
                    break;
                case HorizontalReferencePositionEnum.Center:
                    this.StartX = this.BoundCoerceStartX(this.StartX - new_scale / 2);
                    break;
                case HorizontalReferencePositionEnum.Right:
                    this.StartX = this.BoundCoerceStartX(this.StartX - new_scale * this.RightHorizontalReferenceOffset);
                    break;
                default:
                    // Any value outside the three handled positions throws, and StartX is left
                    // unchanged. The SpanX change made above has already been applied.
                    throw new Exception("Case unsupported.");
            }

            // The end-based bound runs after the reference shift, so it acts on the shifted start.
            this.BoundCoerceStartXBasedOnEndXMinMax();
            this.OnViewWindowChanged();
        }

        /// <summary>
        /// Set horizontal span.  Used when there is an update from the
        /// chart control.
        /// </summary>
        /// <param name="span">New span value.</param>
        public void SetHorizontalSpan(double span)
        {
            // Convert span to scale
            double scale = span / (this.gridBase.NumberXGrid + 1);

            this.SetHorizontalScale(scale);
        }

        /// <summary>
        /// Reset any view settings based upon the horizontal reference.
        /// </summary>
        protected void ResetViewBasedOnHorizontalReference()
        {
            // TriggerTimeOffset must be set before this runs, because its Value is read
            // unconditionally.
            double triggerTimeOffsetValue = this.TriggerTimeOffset.Value;
            switch (this.HorizontalReferencePosition)
            {
                case HorizontalReferencePositionEnum.Left:
                    // Places StartX at the trigger value plus SpanX ×
                    // LeftHorizontalReferenceOffset.
                    this.StartX = this.BoundCoerceStartX(triggerTimeOffsetValue + (this.SpanX * this.LeftHorizontalReferenceOffset));
                    break;
                case HorizontalReferencePositionEnum.Center:
                    // Centers the view on the trigger. With a trigger at 2 and a span of 10,
                    // StartX is -3 and the view is -3..7.
                    this.StartX = this.BoundCoerceStartX((-this.SpanX / 2) + triggerTimeOffsetValue);
                    break;
                case HorizontalReferencePositionEnum.Right:
                    // Puts the trigger RightHorizontalReferenceOffset of the span in from the
                    // right edge. With a trigger at 0, a span of 10 and an offset of 0.1, StartX
                    // is -9 and EndX is 1.
                    this.StartX = this.BoundCoerceStartX((-this.SpanX) + triggerTimeOffsetValue + (this.SpanX * this.RightHorizontalReferenceOffset));
                    break;
                default:
                    // Unhandled positions throw, and StartX is not changed.
                    throw new Exception("Case unsupported.");
            }

            // Unlike SetStartX and SetHorizontalScale, this does not raise OnViewWindowChanged.
            // Callers must raise it themselves if the view needs refreshing.
            this.BoundCoerceStartXBasedOnEndXMinMax();
        }

        /// <summary>
        /// Gets horizontal position.
        /// </summary>
        public double HorizontalPosition
        {
            // This is the negated trigger offset. A trigger offset of 5 reports a position of -5.
            get { return -this.TriggerTimeOffset.Value; }
        }
        #endregion

        #region "GRID LABEL RELATED"
        /// <summary>
        /// Whether to allow custom x axis content.
        /// </summary>
        public bool AllowCustomXGridLabel;

        /// <summary>
        /// Whether to allow custom y axis content.
        /// </summary>
        public bool AllowCustomYGridLabel;

        /// <summary>
        /// A content area for x axis label.
        /// </summary>
        protected ContentPresenter XGridLabelCustomContentPresenter;

        /// <summary>
        /// A content presenter for the x axis custom UIElement.
        /// </summary>
        protected ContentPresenter YGridLabelCustomContentPresenter;
        /// <summary>
        /// Gets or sets x axis label custom content.
        /// </summary>
        public UIElement XGridLabelCustomContent
        {
            get => (UIElement)GetValue(XGridLabelCustomContentProperty);
            set => SetValue(XGridLabelCustomContentProperty, value);
        }

        /// <summary>
        /// Gets or sets y axis label custom content.
        /// </summary>
        public UIElement YGridLabelCustomContent
        {
            get => (UIElement)GetValue(YGridLabelCustomContentProperty);
            set => SetValue(YGridLabelCustomContentProperty, value);
        }

        /// <summary>
        /// Gets DPI scale for x dimension.
        /// </summary>
        protected double DpiXScale
        {
            get
            {
                // Any failure, including the reflected property not being found, falls back to a
                // scale of 1.
                try
                {
                    // Taking into account DPI
                    PresentationSource source = PresentationSource.FromVisual(this);

                    if (source != null && source.CompositionTarget != null)
                    {
                        // Reads the non-public static DpiX property of SystemParameters by
                        // reflection. If the property is absent, GetProperty returns null, and the
                        // resulting exception is caught below.
                        int dpiX = (int)typeof(SystemParameters).GetProperty("DpiX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null, null);
                        // A zero DPI divides by 1 instead of 0. Otherwise 144 DPI gives a logical
                        // factor of 1.5.
                        double logicalDpiX = dpiX == 0 ? 1 : dpiX / 96.0;
                        Matrix matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;

                        // This is the device scale relative to the system DPI factor. A device
                        // transform of 1.5 under a 144 DPI system gives 1.0, and a transform of
                        // 2.0 under that system gives about 1.33.
                        return matrix.M11 / logicalDpiX;
                    }

                    // Before the control is attached to a presentation source there is no device
                    // transform, so the scale is reported as 1.
                    return 1.0;
                }
                catch (Exception)
                {
                    return 1.0;
                }
            }
        }

        /// <summary>
        /// Gets DPI scale for y dimension.
        /// </summary>
        protected double DpiYScale
        {
            get
            {
                try
                {
                    // Taking into account DPI
                    PresentationSource source = PresentationSource.FromVisual(this);

                    if (source != null && source.CompositionTarget != null)
                    {
                        // The vertical factor comes from the non-public static Dpi property of
                        // SystemParameters, read by reflection in the same way.
                        int dpiY = (int)typeof(SystemParameters).GetProperty("Dpi", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null, null);
                        double logicalDpiY = dpiY == 0 ? 1 : dpiY / 96.0;
                        Matrix matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;

                        // M22 is the vertical device scale. It is divided by the same kind of
                        // logical factor as in DpiXScale.
                        return matrix.M22 / logicalDpiY;
                    }

                    // This is also 1 when the control is not attached to a presentation source.
                    return 1.0;
                }
                catch (Exception)
                {
                    return 1.0;
                }
            }
        }

        /// <summary>
        /// Gets or sets x axis label format.
        /// </summary>
        public XAxisLabelFormat XAxisLabelFormat { get; set; }

        /// <summary>
        /// Gets or sets x axis type.  Used when processing label values to
        /// understand whats being done.
        /// </summary>
        protected XAxisDataType XAxisDataType { get; set; }

        /// <summary>
        /// Gets or sets x axis unit's behavior type.
        /// </summary>
        public XAxisUnitsBehavior XAxisUnitsBehavior { get; set; }

        /// <summary>
        /// Gets or sets x axis drawing behavior type.
        /// </summary>
        public XAxisLabelDrawBehavior XAxisLabelDrawBehavior { get; set; }
        #endregion

        /// <summary>
        /// Gets width of the main canvas.
        /// </summary>
        public double MainCanvasActualWidth
        {
            // WPF reports ActualWidth as 0 until the canvas has been measured and arranged.
            get { return this.mainCanvas.ActualWidth; }
        }

        /// <summary>
        /// Gets the number of x grid lines.
        /// </summary>
        public int NumberOfXGridLines
        {
            // This is the grid line count. The scale calculations above divide by this value plus
            // one.
            get { return this.gridBase.NumberXGrid; }
        }

        #region "ZOOM IN REGION RELATED"
        /// <summary>
        /// Gets or sets a value indicating whether we are in zoom in region mode.
        /// </summary>
        public bool IsInZoomInRegionMode { get; protected set; } = false;

        /// <summary>
        /// Was the zoom in region started.
        /// </summary>
        protected bool isZoomInRegionStarted = false;

        /// <summary>
        /// Gets or sets the cursor mode.
        /// </summary>
        public CursorMode CursorMode { get; protected set; } = CursorMode.Pointer;

        /// <summary>
        /// Zoom in region start and end.
        /// </summary>
        protected Rect zoomInRegionRect = new Rect();

        /// <summary>
        /// Original click for zoom.
        /// </summary>
        protected Point zoomInRegionOrgin;
        #endregion

        #region "HOVER EVENT RELATED"
        /// <summary>
        /// Is trace selection on.
        /// </summary>
        public bool IsTraceSelectionEnabled;
        #endregion

        #region "HIT TEST RELATED"
        /// <summary>
        /// Trace hit cursor.  For windows desktop API.
        /// </summary>
        protected Cursor traceHitCursor;

        /// <summary>
        /// Right click wait cursor.  For windows desktop API.
        /// </summary>
        protected Cursor rightClickWaitCursor;

        /// <summary>
        /// Gets or sets a value indicating whether hit detection is enabled.
        /// </summary>
        protected bool IsHitDetectionEnabled { get; set; }
        #endregion

        #region "RIGHT - CLICK CONTEXT MENU RELATED"
        /// <summary>
        /// Whether x axis context menu is on.
        /// </summary>
        public bool IsXAxisTypeContextMenuEnabled;
        #endregion

        #region "AXIS VALIDATION RELATED"

        /// <summary>
        /// Vertical scaling behavior.  Panned, fixed and zoomed, responsive.
        /// </summary>
        public ChartVerticalScaleChangeBehavior VerticalScaleBehavior;

        /// <summary>
        /// Bitmap source creator object.  Used diring jpg printout.
        /// </summary>
        protected BitmapSourceCreator chartBitmapSourceCreator;

        /// <summary>
        /// Was the chart initialized.
        /// </summary>
        public bool isChartInitialized = false;
        #endregion

        #region "TRACE DRAG DROP RELATED"
        /// <summary>
        /// Enable chart trace draggin on chart surface.
        /// </summary>
        public bool isTraceDragDropEnabled;
        #endregion

        #region "MARKER RELATED"
        /// <summary>
        /// The per-marker flags below are written both by their own setters and directly by the
        /// group setters and EnableMarkers.
        /// </summary>
        private bool areVerticalMarkersEnabled = false;

        private bool isVerticalMarker1Enabled = false;

        private bool isVerticalMarker2Enabled = false;

        private bool areHorizontalMarkersEnabled = false;

        private bool isHorizontalMarker1Enabled = false;

        private bool isHorizontalMarker2Enabled = false;

        /// <summary>
        /// Should zooming and panning affect the trigger time offset.
        /// </summary>
        public bool IsZoomingPanningAffectingTriggerOffset;

        /// <summary>
        /// Invoked when marker visibility should change.
        /// </summary>
        public event EventHandler<MarkerVisibilityChangedEventArgs> MarkerVisibilityChanged;

        /// <summary>
        /// Called when marker visibility changed.
        /// </summary>
        /// <param name="e">Marker visibility changed event argument.</param>
        protected virtual void OnMarkerVisibilityChanged(MarkerVisibilityChangedEventArgs e)
        {
            // Derived classes that override this must call the base method for
            // MarkerVisibilityChanged to be raised.
            this.RaiseGenericEventSafely(this.MarkerVisibilityChanged, e);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the vertical markers are visible.
        /// </summary>
        public virtual bool AreVerticalMarkersEnabled
        {
            get
            {
                return this.areVerticalMarkersEnabled;
            }

            set
            {
                // Setting the same value again does nothing.
                if (value != this.areVerticalMarkersEnabled)
                {
                    // The per-marker backing fields are written directly, bypassing their setters.
                    // As a result, no MarkerOffset visibility changes and no
                    // MarkerVisibilityChanged event is raised here.
                    this.areVerticalMarkersEnabled = value;
                    this.isVerticalMarker1Enabled = value;
                    this.isVerticalMarker2Enabled = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the vertical marker 1 is visible.
        /// </summary>
        protected virtual bool IsVerticalMarker1Enabled
        {
            get
            {
                return this.isVerticalMarker1Enabled;
            }

            set
            {
                // Only a real change updates the marker and may raise an event.
                if (value != this.isVerticalMarker1Enabled)
                {
                    this.isVerticalMarker1Enabled = value;
                    // VerticalMarkers must be non-null whenever this value changes. Only the first
                    // entry with key "1" is updated.
                    foreach (MarkerOffset markerOffset in this.VerticalMarkers.Values)
                    {
                        if (markerOffset.Key == VerticalMarker1Key)
                        {
                            markerOffset.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }

                    // An event is raised only when both markers now agree and their state differs
                    // from the group flag. When the two markers differ, an "off" event is raised
                    // regardless of the group flag. This setter never writes
                    // areVerticalMarkersEnabled. With the group flag off and marker 2 already on,
                    // turning marker 1 on raises Vertical1 with true.
                    if (this.isVerticalMarker1Enabled == this.isVerticalMarker2Enabled)
                    {
                        if (this.isVerticalMarker1Enabled)
                        {
                            if (this.isVerticalMarker1Enabled != this.AreVerticalMarkersEnabled)
                            {
                                // This denotes that markers is turned on.
                                this.OnMarkerVisibilityChanged(new MarkerVisibilityChangedEventArgs(MarkerType.Vertical1, true));
                            }
                        }
                        else
                        {
                            if (this.isVerticalMarker1Enabled != this.AreVerticalMarkersEnabled)
                            {
                                // This denotes that markers is turned off.
                                this.OnMarkerVisibilityChanged(new MarkerVisibilityChangedEventArgs(MarkerType.Vertical1, false));
                            }
                        }
                    }
                    else
                    {
                        // This denotes that markers is turned off.
                        this.OnMarkerVisibilityChanged(new MarkerVisibilityChangedEventArgs(MarkerType.Vertical1, false));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the vertical marker 2 is visible.
        /// </summary>
        protected virtual bool IsVerticalMarker2Enabled
        {
            get
            {
                return this.isVerticalMarker2Enabled;
            }

            set
            {
                if (value != this.isVerticalMarker2Enabled)
                {
                    this.isVerticalMarker2Enabled = value;
                    // VerticalMarkers must be non-null here. Only the first entry with key "2" is
                    // updated.
                    foreach (MarkerOffset markerOffset in this.VerticalMarkers.Values)
                    {
                        if (markerOffset.Key == VerticalMarker2Key)
                        {
                            markerOffset.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }

                    // This is the same event rule as for marker 1, reported as Vertical2.
                    if (this.isVerticalMarker1Enabled == this.isVerticalMarker2Enabled)
                    {
                        if (this.isVerticalMarker2Enabled)
                        {
                            if (this.isVerticalMarker2Enabled != this.AreVerticalMarkersEnabled)
                            {
                                // This denotes that markers is turned on.
                                this.OnMarkerVisibilityChanged(new MarkerVisibilityChangedEventArgs(MarkerType.Vertical2, true));
                            }
                        }
                        else
                        {
                            if (this.isVerticalMarker2Enabled != this.AreVerticalMarkersEnabled)
                            {
                                // This denotes that markers is turned off.
                                this.OnMarkerVisibilityChanged(new MarkerVisibilityChangedEventArgs(MarkerType.Vertical2, false));
                            }
                        }
                    }
                    else
                    {
                        // This denotes that markers is turned off.
                        this.OnMarkerVisibilityChanged(new MarkerVisibilityChangedEventArgs(MarkerType.Vertical2, false));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether vertical marker grid is fixed.
        /// </summary>
        public bool AreVerticalMarkersGridFixed { get; set; } = true;

        /// <summary>
        /// Enables marker type.  Only verticals and horizontal.
        /// </summary>
        /// <param name="eMarkerType">Marker to enable or disable.</param>
        /// <param name="bEnable">Enable value.</param>
        public virtual void EnableMarkers(MarkerType eMarkerType, bool bEnable)
        {
            // A single-marker type also sets the group flag for both markers. Only the group
            // backing field changes: no per-marker flag, no visibility and no event. Marker types
            // outside these six are ignored.
            if (eMarkerType == MarkerType.BothVertical || eMarkerType == MarkerType.Vertical1 || eMarkerType == MarkerType.Vertical2)
            {
                this.areVerticalMarkersEnabled = bEnable;
            }
            else if (eMarkerType == MarkerType.BothHorizontal || eMarkerType == MarkerType.Horizontal1 || eMarkerType == MarkerType.Horizontal2)
            {
                this.areHorizontalMarkersEnabled = bEnable;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the horizontal markers are visible.
        /// </summary>
        public virtual bool AreHorizontalMarkersEnabled
        {
            get
            {
                return this.areHorizontalMarkersEnabled;
            }

            set
            {
                // Repeating the current value does nothing.
                if (value != this.areHorizontalMarkersEnabled)
                {
                    // As with the vertical group, the per-marker fields are written directly. No
                    // visibility update and no event follow.
                    this.areHorizontalMarkersEnabled = value;
                    this.isHorizontalMarker1Enabled = value;
                    this.isHorizontalMarker2Enabled = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the horizontal marker 1 is visible.
        /// </summary>
        protected virtual bool IsHorizontalMarker1Enabled
        {
            get
            {
                return this.isHorizontalMarker1Enabled;
            }

            set
            {
                if (value != this.isHorizontalMarker1Enabled)
                {
                    this.isHorizontalMarker1Enabled = value;
                    // HorizontalMarkers must be non-null whenever this value changes. Only the
                    // first entry with key "1" is updated.
                    foreach (MarkerOffset markerOffset in this.HorizontalMarkers.Values)
                    {
                        if (markerOffset.Key == HorizontalMarker1Key)
                        {
                            markerOffset.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }

                    // This follows the same event rule as the vertical markers. Agreeing markers
                    // raise only when they differ from the group flag, and disagreeing markers
                    // raise "off".
                    if (this.isHorizontalMarker1Enabled == this.isHorizontalMarker2Enabled)
                    {
                        if (this.isHorizontalMarker1Enabled)
                        {
                            if (this.isHorizontalMarker1Enabled != this.AreHorizontalMarkersEnabled)
                            {
                                // This denotes that markers is turned on.
                                this.OnMarkerVisibilityChanged(new MarkerVisibilityChangedEventArgs(MarkerType.Horizontal1, true));
                            }
                        }
                        else
                        {
                            if (this.isHorizontalMarker1Enabled != this.AreHorizontalMarkersEnabled)
                            {
                                // This denotes that markers is turned off.
                                this.OnMarkerVisibilityChanged(new MarkerVisibilityChangedEventArgs(MarkerType.Horizontal1, false));
                            }
                        }
                    }
                    else
                    {
                        // This denotes that markers is turned off.
                        this.OnMarkerVisibilityChanged(new MarkerVisibilityChangedEventArgs(MarkerType.Horizontal1, false));
                    }
                }
            }
        }
        #endregion

        #region "TRACE BASED CHART SELECT OBJECT RELATED"

        /// <summary>
        /// Gets or sets a value indicating whether trace based chart select object
        /// processing is on.
        /// </summary>
        public bool IsTraceBasedChartSelectObjectProcessingEnabled { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether trace based chart select object
        /// mouse move processing is on.
        /// </summary>
        public bool IsTraceBasedChartSelectObjectMouseMoveProcessingEnabled { get; set; } = false;

        /// <summary>
        /// Gets or sets cached mouse point while trace based fast responsive is on.
        /// </summary>
        public Point CachedMousePoint { get; set; }
        #endregion

        #region "RIGHT-CLICK CONTEXT MENU RELATED"
        /// <summary>
        /// Whether right-click is enabled.
        /// </summary>
        public bool IsRightClickContextMenuEnabled;

        /// <summary>
        /// In right mouse trace right click trace action mode.
        /// </summary>
        protected bool isInMouseRightClickTraceActionMode;

        /// <summary>
        /// In trace vertical scale mode.
        /// </summary>
        protected bool isInTraceVerticalScaleMode;

        /// <summary>
        /// In trace horizontal scale mode.
        /// </summary>
        protected bool isInTraceHorizontalScaleMode;

        /// <summary>
        /// Was a right click scaling action taken.
        /// </summary>
        protected Point rightClickStartChartPointDPIScaled;

        /// <summary>
        /// Pinch zoom tool start point.
        /// </summary>
        protected Point pinchZoomToolStartChartPointDPIScaled;

        /// <summary>
        /// Chart object for which right click was performed.
        /// </summary>
        protected ChartObject rightClickStartChartObjectClicked;

        /// <summary>
        /// Show right click context menu.
        /// </summary>
        protected bool showRightClickContextMenu;

        /// <summary>
        /// Shows if right-click contect menu is open.
        /// </summary>
        protected bool isRightClickContexMenuOpen = false;

        /// <summary>
        /// Was open.
        /// </summary>
        protected bool wasRightClickContexMenuOpen = false;

        /// <summary>
        /// Right click timer.
        /// </summary>
        protected System.Timers.Timer rightClickTimer;

        /// <summary>
        /// Whether pinch zoom (mouse right click drag) should work.
        /// </summary>
        public bool IsRightClickPinchZoom;
        #endregion

        #region "COPY-PASTE RELATED"
        /// <summary>
        /// Whether to enable copy and past.
        /// </summary>
        public bool IsCopyPasteEnabled;
        #endregion

        #region "METAFILE VIEW RELATED MEMBERS"

        /// <summary>
        /// Store the last render time.
        /// </summary>
        protected DateTime lastRender = DateTime.Now;

        /// <summary>
        /// Render request flag.
        /// </summary>
        protected bool renderRequestFlag = false;
        #endregion

        #region "MEASUREMENTS RELATED"
        /// <summary>
        /// List of measurement special values to represent NAN, -Infinity and
        /// Infinity values.
        /// </summary>
        public List<MeasurmentSpecialValueDouble> MeasurementSpecialValues;

        /// <summary>
        /// Default list of measurement special values to represent NAN,
        /// -Infinity and Infinity values.
        /// </summary>
        protected List<MeasurmentSpecialValueDouble> DefaultMeasurementSpecialValues;
        #endregion

        #region "MOUSE CURSOR TRACE VALUES RELATED"
        /// <summary>
        /// Whether to display mouse cursor trace values.
        /// </summary>
        public bool IsMouseCursorTraceValueVisible;

        /// <summary>
        /// Whether to display mouse cursor trace x values.
        /// </summary>
        public bool IsMouseCursorTraceValueXVisible;

        /// <summary>
        /// Whether to display mouse cursor trace y values.
        /// </summary>
        public bool IsMouseCursorTraceValueYVisible;

        /// <summary>
        /// Whether to display mouse cursor trace label.
        /// </summary>
        public bool IsMouseCursorTraceLabelVisible;

        /// <summary>
        /// Whether to display mouse cursor trace xy values.
        /// </summary>
        public bool IsMouseCursorTraceValueXYVisible;

        /// <summary>
        /// Whether to show a point for each value on data.
        /// No longger needed since the point is drawn always and is arbitratily
        /// located.
        /// </summary>
        public bool IsDisplayAllDataPoints;

        /// <summary>
        /// Store last value (Value) measeured on a trace.
        /// </summary>
        protected Dictionary<string, List<Ellipse>> DataPointForChartObjects;

        /// <summary>
        /// Container to hold all trace values coming from probe.
        /// </summary>
        protected Grid MouseCursorTraceValueGrid;

        /// <summary>
        /// Mouse trace cursor label text.
        /// </summary>
        protected TextBlock MouseCursorTraceLabelTextBlock;

        /// <summary>
        /// Mouse trace cursor y text.
        /// </summary>
        protected TextBlock MouseCursorTraceValueYTextBlock;

        /// <summary>
        /// mouse x position path.
        /// </summary>
        protected TextBlock MouseCursorTraceValueXTextBlock;

        /// <summary>
        /// Mouse trace cursor ellipse.
        /// </summary>
        protected Ellipse MouseCursorTraceCircle;

        /// <summary>
        /// mouse x position.
        /// </summary>
        protected Path mouseXPositonPath;

        /// <summary>
        /// Whether to show mouse x position.
        /// </summary>
        public bool IsMouseXPositionLineVisiible;

        /// <summary>
        /// mouse x position path label x value
        /// </summary>

        protected TextBlock mouseXPositionPathLabel;

        #endregion

        #region "OVERLOAD MESSAGE RELATED"
        /// <summary>
        /// Whether the overload message is visible.
        /// </summary>
        public bool IsOverloadMessageTextBlockVisible;

        /// <summary>
        /// Overload message text block.
        /// </summary>
        public TextBlock OverloadMessageTextBlock;
        #endregion

        #region "POINT TOOLTIP RELATED"
        /// <summary>
        /// Points that have tooltips for them that keeps track of trace group
        /// and is associated with a graphical element.
        /// </summary>
        protected Dictionary<ChartObject, PointToolTip> PointToolTipsForChartObjects;
        #endregion

        #region "ANNOTATION RELATED"
        /// <summary>
        /// Whether point markers are clipped to the chart area.
        /// </summary>
        public bool ClipPointMarkersToChart;

        /// <summary>
        /// Annotation view.
        /// </summary>
        public AnnotationView AnnotationView;

        /// <summary>
        /// Annotation markers for each annotation.
        /// </summary>
        protected Dictionary<Annotation, AnnotationMarker> ennotationMarkers;

        /// <summary>
        /// Associate point marker and point marker flag.
        /// </summary>
        protected Dictionary<PointMarker, PointMarkerFlag> mapPointMarker2PMFlag;

        /// <summary>
        /// Store annotation view sizes to be able to adjust position when dragging.
        /// </summary>
        protected Dictionary<Annotation, AnnotationMinimalView> AnnotationMinimalViews;

        /// <summary>
        /// Keep track of annotation view sizes to grab the right mini view.
        /// </summary>
        protected Size previousAnnotationViewSize;

        /// <summary>
        /// Keep track of annotation view position in the graph to be able to
        /// adjust chart position accordingly.
        /// </summary>
        protected Point previousAnnotationViewPosition;

        /// <summary>
        /// Gets or sets the annotations.
        /// </summary>
        public AnnotationCollection Annotations { get; set; }

        /// <summary>
        /// Gets or sets the point markers.
        /// </summary>
        public PointMarkerCollection PointMarkers { get; set; }
        #endregion

        #region "SELECT TIME CONTROL RELATED - APPLIES TO TIME DOMAIN ONLY"
        /// <summary>
        /// Time select border.  For visual overlay for time selected.
        /// </summary>
        protected Border selectTimeBorder;

        /// <summary>
        /// Left side path for select time.
        /// </summary>
        protected Path selectTimeLeftPath;

        /// <summary>
        /// Right side path for select time.
        /// </summary>
        protected Path selectTimeRightPath;

        /// <summary>
        /// Original location in "pan" space the chart was last.
        /// </summary>
        protected double selectTimeInitialClick;

        /// <summary>
        /// Select time start time (seconds).
        /// </summary>
        protected double selectTimeStart;

        /// <summary>
        /// Select time span (sec).
        /// </summary>
        protected double selectTimeSpan;

        /// <summary>
        /// Is select time enabel/visible.
        /// </summary>
        protected bool isSelectTimeVisible;

        /// <summary>
        /// Are we in itme select sizing mode.
        /// </summary>
        protected bool isInSelectTimeSizeMode;
        #endregion

        #region "TRIGGER LINE RELATED"
        /// <summary>
        /// Trigger line path.
        /// </summary>
        protected Path triggerLinePath;

        /// <summary>
        /// Trigger line grab path.
        /// </summary>
        protected Path triggerLineGrabPath;
        #endregion

        #region "XAXIS AND YAXIS RELATED"
        /// <summary>
        /// x axis grid labels brush.
        /// </summary>
        public Brush XGridLabelsBrush;

        /// <summary>
        /// y axis labels brush.
        /// </summary>
        public Brush YGridLabelsBrush;

        /// <summary>
        /// x axis label brush.
        /// </summary>
        public Brush XLabelBrush;

        /// <summary>
        /// y axis label brush.
        /// </summary>
        public Brush YLabelBrush;

        /// <summary>
        /// yright axis grid labels brush.
        /// </summary>
        public Brush YRightGridLabelsBrush;

        /// <summary>
        /// yright axis label brush.
        /// </summary>
        public Brush YRightLabelBrush;

        /// <summary>
        /// x axix text.
        /// </summary>
        public string XAxisText;

        /// <summary>
        /// x axis unit text.
        /// </summary>
        public string XAxisUnitSymbol;

        /// <summary>
        /// Left y axis text.
        /// </summary>
        public string YAxisText;

        /// <summary>
        /// Right y axis text.
        /// </summary>
        public string YRightAxisText;

        /// <summary>
        /// x axis drawing type.
        /// </summary>
        public XAxisLabelType XAxisLabelType;

        /// <summary>
        /// Is the x axis in long format?
        /// </summary>
        public bool IsXAxisLongSupported;

        /// <summary>
        /// Is the x axis in double format?
        /// </summary>
        public bool IsXAxisDoubleEnabled;

        /// <summary>
        /// Is real time clock displaye (yyyy-MM-dd HH:mm:ss)?
        /// </summary>
        public bool IsXAxisRealTimeClockEnabled;

        /// <summary>
        /// x axis date time?
        /// </summary>
        public DateTime RealTimeClockStartTime;

        /// <summary>
        /// Whether y axis decimal places can be configured.
        /// </summary>
        public bool IsYAxisDecimalPlacesConfigurable;

        /// <summary>
        /// Whether x axis decimal places can be configured.
        /// </summary>
        public bool IsXAxisDecimalPlacesConfigurable;

        /// <summary>
        /// Whether different chart objects use different y decimal places.
        /// </summary>
        public bool UseDiffDecimalPlacesYForDiffChartObjects;
        #endregion

        #region "TITLE RELATED"
        /// <summary>
        /// Whether the chart title is visible.
        /// </summary>
        public bool IsTopChartTitleVisible;

        /// <summary>
        /// Top title label;
        /// </summary>
        protected TextBlock TopTitleLabel;

        /// <summary>
        /// Title label.
        /// </summary>
        protected TextBlock TitleLabel;

        /// <summary>
        /// Top left label.
        /// </summary>
        protected TextBlock TopLeftLabel;

        /// <summary>
        /// Top left label text.
        /// </summary>
        public string TopLeftLabelText = string.Empty;

        /// <summary>
        /// Chart title.
        /// </summary>
        public string Title = string.Empty;

        /// <summary>
        /// Top title.
        /// </summary>
        public string TopTitle = string.Empty;

        /// <summary>
        /// Title brush.
        /// </summary>
        public Brush TitleBrush;
        #endregion

        #region "DEPRECATED CODE CHECK"
        /// <summary>
        /// Shown deprecated error.
        /// </summary>
        private bool shownDeprecatedError = false;
        #endregion

        #region "COLORS"
        /// <summary>
        /// Major grid brush.
        /// </summary>
        public Brush GridMajorBrush;

        /// <summary>
        /// Minor grid brush.
        /// </summary>
        public Brush GridMinorBrush;

        /// <summary>
        /// Reduction min-max brush.
        /// </summary>
        protected Brush reductionMinMaxBrush;

        /// <summary>
        /// Grid major color.
        /// </summary>
        protected uint gridMajorColor;

        /// <summary>
        /// Grid minor color.
        /// </summary>
        protected uint gridMinorColor;

        /// <summary>
        /// Points color.
        /// </summary>
        protected uint pointsColor;

        /// <summary>
        /// Invalid color.
        /// </summary>
        protected uint invalidColor;

        /// <summary>
        /// Reductrion min-max color.
        /// </summary>
        protected uint reductionMinMaxColor;

        /// <summary>
        /// Point color index.
        /// </summary>
        protected byte pointColorIndex = 0;
        #endregion

        #region "ADD A POINT RELATED"
        /// <summary>
        /// Add a point mouse clicked on.
        /// </summary>
        protected Point pointClicked;
        #endregion

        #region "RESIZE RELATED"
        /// <summary>
        /// Timer that is used during resizing.
        /// </summary>
        protected System.Timers.Timer resizeTimer;

        /// <summary>
        /// An event for when the resize is done.
        /// </summary>
        protected ManualResetEvent resizeDoneEvent;
        #endregion

        #region "ChartObject Mouse Objects"
        /// <summary>
        /// The previous clicked chart objects.
        /// </summary>
        protected List<ChartObject> previousClickedChartObjects;

        /// <summary>
        /// List of clicked chart objects.
        /// </summary>
        protected List<ChartObject> clickedChartObjects;

        /// <summary>
        /// The list of previously selected chart objects.
        /// </summary>
        protected List<ChartObject> previousSelectedChartObjects;

        /// <summary>
        /// The list of selected chart objects.
        /// </summary>
        public List<ChartObject> selectedChartObjects;
        #endregion

        #region "MOUSE HIT TEST FLAGS"
        /// <summary>
        /// Did a mouse down hit action occur.
        /// </summary>
        protected bool didTakeMouseDownHitAction;

        /// <summary>
        /// Did a mouse up hit action occur.
        /// </summary>
        protected bool didTakeMouseUpHitAction;

        /// <summary>
        /// Is hit detection in progress.
        /// </summary>
        protected bool isHitDetectionInProgress = false;
        #endregion

        #region "LEFT - RIGHT BINS RELATEDL"
        /// <summary>
        /// Whether to use left, right bins.
        /// </summary>
        public bool IsLeftRightBinsEnabled;
        #endregion

        #region "MOUSE RELATED MEMBERS"
        /// <summary>
        /// Is mouse left button down.  For Ctrl-C copy.
        /// </summary>
        protected bool isMouseLeftButtonDown = false;

        /// <summary>
        /// Is mouse right button down.
        /// </summary>
        protected bool isMouseRightButtonDown = false;

        /// <summary>
        /// Is either left or right mouse button down.
        /// </summary>
        protected volatile bool isInMouseMoveHandler = false;
        #endregion

        #region "PAN - ZOOM EVENT RELATED MEMBERS"
        /// <summary>
        /// Auto scroll enabled flag.
        /// </summary>
        protected bool isAutoScrollEnabled = false;

        /// <summary>
        /// Auto scroll auto sacale x flag.
        /// </summary>
        protected bool isAutoScrollAutoScaleXOn = false;

        /// <summary>
        /// auto scroll auto scale y flag.
        /// </summary>
        protected bool isAutoScrollAutoScaleYOn = false;

        /// <summary>
        /// Sets whether auto scroll is enabled.
        /// </summary>
        /// <param name="isAutoScrollEnabled">Auto scroll enabled value.</param>
        protected virtual void SetAutoScrollEnabled(bool isAutoScrollEnabled)
        {
            // Goes through the virtual property, so overrides apply and the change notification is
            // raised.
            this.IsAutoScrollEnabled = isAutoScrollEnabled;
        }

        /// <summary>
        /// Gets or sets a value indicating whether auto scroll is enabled.
        /// Raises the auto scroll changed notification when set.
        /// </summary>
        public virtual bool IsAutoScrollEnabled
        {
            get
            {
                return this.isAutoScrollEnabled;
            }

            set
            {
                // The notification is raised on every assignment, even when the value does not
                // change. It carries all three auto-scroll flags as they stand after the
                // assignment.
                this.isAutoScrollEnabled = value;
                this.OnAutoScrollChanged(new AutoScrollChangedEventArgs(this.isAutoScrollEnabled, this.isAutoScrollAutoScaleXOn, this.isAutoScrollAutoScaleYOn));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether auto scroll auto scales x.
        /// </summary>
        public virtual bool IsAutoScrollAutoScaleXOn
        {
            get
            {
                return this.isAutoScrollAutoScaleXOn;
            }

            set
            {
                // This setter raises no notification. Use SetIsAutoScrollAutoScaleXOnAndRaise when
                // listeners must be told.
                this.isAutoScrollAutoScaleXOn = value;
            }
        }

        /// <summary>
        /// Sets auto scroll auto scale x and raises the auto scroll changed notification.
        /// </summary>
        /// <param name="value">New value.</param>
        public void SetIsAutoScrollAutoScaleXOnAndRaise(bool value)
        {
            // Writes the backing field directly, so overrides of IsAutoScrollAutoScaleXOn are
            // bypassed. The notification then reports all three current flags.
            this.isAutoScrollAutoScaleXOn = value;
            this.OnAutoScrollChanged(new AutoScrollChangedEventArgs(this.isAutoScrollEnabled, this.isAutoScrollAutoScaleXOn, this.isAutoScrollAutoScaleYOn));
        }

        /// <summary>
        /// Gets or sets a value indicating whether auto scroll auto scales y.
        /// </summary>
        public virtual bool IsAutoScrollAutoScaleYOn
        {
            get
            {
                return this.isAutoScrollAutoScaleYOn;
            }

            set
            {
                // No notification is raised here. SetIsAutoScrollAutoScaleYOnAndRaise is the
                // notifying path.
                this.isAutoScrollAutoScaleYOn = value;
            }
        }

        /// <summary>
        /// Sets auto scroll auto scale y and raises the auto scroll changed notification.
        /// </summary>
        /// <param name="value">New value.</param>
        public void SetIsAutoScrollAutoScaleYOnAndRaise(bool value)
        {
            // Bypasses any override of IsAutoScrollAutoScaleYOn, then reports all three flags.
            this.isAutoScrollAutoScaleYOn = value;
            this.OnAutoScrollChanged(new AutoScrollChangedEventArgs(this.isAutoScrollEnabled, this.isAutoScrollAutoScaleXOn, this.isAutoScrollAutoScaleYOn));
        }

        /// <summary>
        /// Gets or sets a value indicating whether panning is enabled.
        /// </summary>
        public bool IsPanEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether x panning is allowed.
        /// </summary>
        public bool AllowXPan { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether y panning is allowed.
        /// </summary>
        public bool AllowYPan { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether x zooming is allowed.
        /// </summary>
        public bool AllowXZoom { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether y zooming is allowed.
        /// </summary>
        public bool AllowYZoom { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether zooming is enabled.
        /// </summary>
        public bool IsZoomEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the lower zoom bound is enforced.
        /// </summary>
        public bool EnforceLowerZoomBound { get; set; }

        /// <summary>
        /// Gets or sets the minimum x span.
        /// </summary>
        public double MinXSpan { get; set; }

        /// <summary>
        /// Gets or sets the minimum y span.
        /// </summary>
        public double MinYSpan { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether trace panning is enabled.
        /// </summary>
        public bool IsPanTraceEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether trace zooming is enabled.
        /// </summary>
        public bool IsZoomTraceEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether mouse wheel zooming is enabled.
        /// </summary>
        public bool IsZoomMouseWheelEnabled { get; set; }
        #endregion

        #region "MOUSE CLICK - MOVE 2D REGION"
        /// <summary>
        /// in mouse left clic mouse move 2d region.
        /// </summary>
        protected bool isInMouseLeftClickTraceActionMode = false;

        /// <summary>
        /// In trace vertical offsetting.
        /// </summary>
        protected bool isInTraceVerticalOffsetMode = false;

        /// <summary>
        /// In trace horizontal offsetting.
        /// </summary>
        protected bool isInTraceHorizontalOffsetMode = false;

        /// <summary>
        /// Are we in drag drop mode (don't respond with any selection in chart).
        /// </summary>
        protected bool isInDragTraceMode = false;

        /// <summary>
        /// Select Trace start point for drag move.
        /// </summary>
        protected Point selectTraceStartChartPoint;

        /// <summary>
        /// Trace previous screen point.
        /// </summary>
        protected Point selectTracePreviousScreenPoint;

        /// <summary>
        /// Was a drag drop action started.
        /// </summary>
        protected bool didStartDragDropAction;
        #endregion

        #region "DEBUG RELATED"
        /// <summary>
        /// Zoom start source name.
        /// </summary>
        private string debugPanStartSourceName = string.Empty;

        /// <summary>
        /// Zoom
        /// </summary>
        private string debugZoomStartSourceName = string.Empty;

        /// <summary>
        /// Debug time.
        /// </summary>
        public TimeSpan DebugTime;

        /// <summary>
        /// Debug text.
        /// </summary>
        public TextBlock DebugText;

        /// <summary>
        /// Debug text 2.
        /// </summary>
        public TextBlock DebugText2;
        #endregion

        #region "DRAWING RELATED"
        /// <summary>
        /// Direct 3D object.
        /// </summary>
        protected Direct3DRender direct3Drender;

        /// <summary>
        /// It dll available?
        /// </summary>
        protected bool direct3DrenderDllAvailable = false;

        /// <summary>
        /// Render mode.
        /// </summary>
        protected RenderMode currentRenderMode = RenderMode.Hardware;

        /// <summary>
        /// The render mode.
        /// </summary>
        public RenderMode RenderMode = RenderMode.Hardware;

        /// <summary>
        /// Whether line trace mode is enabled.
        /// </summary>
        private bool isLineTraceModeEnabled;
        #endregion

        #region "AXIS VALIDATION RELATED"

        /// <summary>
        /// Additional x axes.
        /// </summary>
        public List<AxisScale> AdditionalXAxes;

        /// <summary>
        /// Additional x axes with ulong long data (only xaxis).
        /// </summary>
        public List<AxisScaleLong> AdditionalXAxesLong;

        /// <summary>
        /// Start x maximum.
        /// </summary>
        public double StartXMax = double.MaxValue;

        /// <summary>
        /// Start x minimum.
        /// </summary>
        public double StartXMin = double.MinValue;

        /// <summary>
        /// Start y maximum.
        /// </summary>
        public double StartYMax = double.MaxValue;

        /// <summary>
        /// Start y minimum.
        /// </summary>
        public double StartYMin = double.MinValue;

        /// <summary>
        /// End y maximum.
        /// </summary>
        public double EndYMax = double.MaxValue;

        /// <summary>
        /// End y minimum.
        /// </summary>
        public double EndYMin = double.MinValue;

        /// <summary>
        /// End x maximum.
        /// </summary>
        public double EndXMax = double.MaxValue;

        /// <summary>
        /// End x minimum.
        /// </summary>
        public double EndXMin = double.MinValue;

        /// <summary>
        /// xaxis
        /// </summary>
        public long StartXLong = 100000;

        /// <summary>
        /// Span x long.
        /// </summary>
        public long SpanXLong = 1000000000;

        /// <summary>
        /// startx max.
        /// </summary>
        public long StartXLongMax = long.MaxValue;

        /// <summary>
        /// startx minimum.
        /// </summary>
        public long StartXLongMin = long.MinValue;

        /// <summary>
        /// max
        /// </summary>
        protected long horizontalScaleLongMax = long.MaxValue;

        /// <summary>
        /// Horizontal scale long minimum.
        /// </summary>
        protected long horizontalScaleLongMin = long.MinValue;

        /// <summary>
        /// hordiz scale max.
        /// </summary>
        public double horizontalScaleMax = double.MaxValue;

        /// <summary>
        /// horizontal scalemax.
        /// </summary>
        public double horizontalScaleMin = double.MinValue;
        #endregion
    }
}
