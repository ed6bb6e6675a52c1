/*
 * Fits the chart's view window to the data of its traces. The three-flag AutoScale takes a shared
 * lock, can turn auto-scroll on, and then calls the list-based AutoScale; the parameterless and
 * two-flag overloads call that same overload directly with the chart's full trace list. The
 * list-based overload skips read-only traces and resets the cursor, zoom-region and annotation
 * modes. For each visible trace it finds a Y minimum and maximum from whichever form of data the
 * trace carries: raw points, min/normal/max sub-traces, or reduced constant-sample-period arrays
 * read through GetReducedPointsMinMax. It sets that trace's vertical scale and offset and widens
 * either one shared X range or a range for each additional X axis. After the loop it resets
 * pan/zoom, applies the X scale and axis ranges, announces the view-window change and reloads
 * trace data, while DeselectAllTraces and ClearPointSelection reset selection state.
 */
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.ChartControl.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Keysight.BenchVue.Common.ChartControl
{
    public abstract partial class BaseChartComponent : UserControl
    {   
        #region Virtual and Abstract methods

        /// <summary>
        /// awaits all underlying asynch module rendering operations to perform new trace updating and auto scaling
        /// </summary>
        public virtual void AutoScale(bool autoscaleHorizontally, bool autoscaleVertically, bool bSetAutoScrollTrue)
        {
            // The catch logs the message and stack trace and then rethrows, so the caller still
            // sees the failure.
            try
            {
                // The shared lock is held across enabling auto-scroll and the whole autoscale
                // pass, so other code that takes the same lock cannot touch the chart buffer or
                // auto-scroll state between the two steps.
                lock (Constant.Lock4ChartBuffNAutoScroll)
                {
                    if (bSetAutoScrollTrue)
                    {
                        // Auto-scroll is only ever switched on here, never off; passing false
                        // leaves the current setting as it is.
                        SetAutoScrollEnabled(true);
                    }

                    // Scales the full chartObjects list. The list overload also locks on this
                    // instance, so this path takes the shared lock first and the instance lock
                    // second.
                    AutoScale(
                    autoscaleHorizontally: autoscaleHorizontally,
                    autoscaleVertically: autoscaleVertically);
                }

            }
            catch (Exception e)
            {
              // Only this overload logs the exception message as well as the stack trace before
              // rethrowing.
              BenchVueLogger.Instance.Log("[BaseChartComponent] BaseChartComponent.AutoScale(bool, bool, bool): " + e.Message + " " + e.StackTrace);
                throw e;
            }
        }

        /// <summary>
        /// Autoscales both directions over every trace. Unlike the three-flag overload, it neither
        /// takes the shared buffer/auto-scroll lock nor changes auto-scroll.
        /// </summary>
        public virtual void AutoScale()
        {
            AutoScale(true, true, chartObjects);
        }

        /// <summary>
        /// Same as the parameterless overload, but the caller picks which directions to scale.
        /// </summary>
        public virtual void AutoScale(bool autoscaleHorizontally, bool autoscaleVertically)
        {
            AutoScale(autoscaleHorizontally, autoscaleVertically, chartObjects);
        }

        /// <summary>
        /// Chooses the vertical layout used by AutoScale. When true, each visible trace is scaled
        /// to the whole grid height and centred on the midpoint of its own data. When false and the
        /// Y axis is not shared, traces are stacked in equal horizontal bands. The property is a
        /// plain backing field with no change notification.
        /// </summary>
        public bool IsLineTraceModeEnabled
        {
            get { return isLineTraceModeEnabled; }
            set { isLineTraceModeEnabled = value; }
        }

        /// <summary>
        /// update trace data using currently set ChartObjects and offset(s). This autoscale also synchronizes axes (e.g. time axes) for each trace ChartObject and its 'additionalX(Long)Axes'
        /// </summary>
        public virtual void AutoScale(bool autoscaleHorizontally, bool autoscaleVertically, List<ChartObject> autoScaleChartObjects)
        {
            // Both this try and the inner one around the final updates log and rethrow, so a
            // failure in the final updates is logged twice.
            try
            {
                // Serializes autoscale passes on this instance, because the pass reads and writes
                // many view properties in sequence.
                lock (this)
                {
                    System.Diagnostics.Debug.WriteLine("BaseChartComponent.Autoscale");

                    // Running Y bounds; every scan resets them to inverted extremes so that the
                    // first valid value replaces both.
                    double yMax;
                    double yMin;
                    double endY;
                    // Seeded inverted (end at MinValue, start at MaxValue). If no trace widens the
                    // range, end stays below start and the check end > start after the loop leaves
                    // the X scale untouched.
                    double horizontalEnd = double.MinValue;
                    double horizontalStart = double.MaxValue;
                    // Long counterparts of the shared X range, used when XAxisDataType is Long.
                    long horizontalEndLong = long.MinValue;
                    long horizontalStartLong = long.MaxValue;

                    //Contains X axes times for each additional X axis
                    Dictionary<AxisScale, MinMax> ienumerableChartObjectsByXAxisStartAndEnd = new Dictionary<AxisScale, MinMax>();
                    // One inverted MinMax per additional double X axis. A trace whose
                    // HorizontalAxisScale is set widens its own axis's entry instead of the shared
                    // range. Dictionary.Add throws if the same axis appears twice in
                    // AdditionalXAxes.
                    foreach (AxisScale axis in this.AdditionalXAxes)
                    {
                        MinMax element = new MinMax() { Max = double.MinValue, Min = double.MaxValue };
                        ienumerableChartObjectsByXAxisStartAndEnd.Add(axis, element);
                    }

                    // Same per-axis bookkeeping for long X axes, filled from XLongValues when
                    // XAxisDataType is Long.
                    Dictionary<AxisScaleLong, MinMaxLong> ienumerableChartObjectsByXAxisStartAndEndLong = new Dictionary<AxisScaleLong, MinMaxLong>();
                    foreach (AxisScaleLong axis in this.AdditionalXAxesLong)
                    {
                        MinMaxLong element = new MinMaxLong() { Max = long.MinValue, Min = long.MaxValue };
                        ienumerableChartObjectsByXAxisStartAndEndLong.Add(axis, element);
                    }

                    // Read-only traces are dropped here, so they keep their current scale and
                    // offset and add nothing to the X range.
                    List<ChartObject> filteredChartObjects = new List<ChartObject>();
                    foreach (ChartObject chartObject in autoScaleChartObjects)
                    {
                        {
                            if (!chartObject.IsReadOnly)
                                filteredChartObjects.Add(chartObject);
                        }
                    }



                    // The cursor, zoom-region and annotation modes are reset before any view
                    // property changes, and this happens even when both directions are false.
                    SetCursorMode(CursorMode.Pointer);
                    ChangeToZoomInRegionMode(false);
                    SetAnnotationMode(false);
                    // The list of allowed X scales is read once before the loop and used only when
                    // AutoScaleXUsePredefinedScale is set.
                    List<double> allHorizontalScales = GetHorizontalScales();

                    // The count of displayed traces, taken from the filtered list. It is the
                    // number of bands in the stacked layout and decides whether the X range is
                    // applied or the default window is used.
                    int numberOfDisplayedChartObjects = GetNumberOfDisplayedChartObjects(filteredChartObjects);
                    // Band index for the stacked layout. It advances only for visible traces, so
                    // bands are handed out to visible traces in list order.
                    int traceIndex = 0;

                    yMax = double.MinValue;
                    yMin = double.MaxValue;
                    horizontalEndLong = long.MinValue;
                    horizontalStartLong = long.MaxValue;

                    if (autoscaleVertically)
                    {
                        // Marks the vertical axis as auto-scaled only when a vertical autoscale is
                        // requested; a horizontal-only call leaves the flag alone.
                        this.IsVerticalScaleAuto = true;
                    }

                    // With a shared Y axis, one chart-wide StartY/SpanY is computed here. Inside
                    // the loop only line-trace mode then changes per-trace vertical settings,
                    // because the stacked branch runs only when the Y axis is not shared.
                    if (this.IsYAxisSameForAllTraces && autoscaleVertically)
                    {
                        // Inverted seeds for the chart-wide Y range across all visible traces.
                        double reducedSampPYmin = double.MaxValue;
                        double reducedSampPYmax = double.MinValue;
                        {
                            foreach (ChartObject chartObject in filteredChartObjects)
                            {
                                if (chartObject.IsVisible)
                                {
                                    // Only the trace's DataPoints feed the shared range. Traces
                                    // that carry only sub-traces or reduced arrays add nothing to
                                    // it.
                                    if (chartObject.DataPoints != null && chartObject.DataPoints.Count > 0)
                                    {
                                        for (int i = 0; i < chartObject.DataPoints.Count(); i++)
                                        {
                                            if (i >= chartObject.DataPoints.Count())
                                            {
                                                BenchVueLogger.Instance.LogError("[Chart.Autoscale] Error data points index is out of range.  index = {0} DataPoints count = {1}", i, chartObject.DataPoints.Count());
                                            }
                                            Point dataPoint = chartObject.DataPoints[i];
                                            // Values rejected by IsValidMeasurement are skipped,
                                            // so they can neither stretch nor collapse the range.
                                            if (IsValidMeasurement(dataPoint.Y))
                                            {
                                                if (reducedSampPYmin > dataPoint.Y)
                                                {reducedSampPYmin = dataPoint.Y;}
                                                if (reducedSampPYmax < dataPoint.Y)
                                                { reducedSampPYmax = dataPoint.Y;}
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // If no valid value was found, max is still below min and StartY/SpanY
                        // keep their previous values. A single distinct value gives a span of 0.
                        if (reducedSampPYmax >= reducedSampPYmin)
                        {
                            // Adds a 10% margin above and below the data. For example, min 2 and
                            // max 12 give span 10, StartY = 2 - 1 = 1 and SpanY = 12, so the axis
                            // shows 1 to 13. StartY must use the unscaled span, so the order of
                            // these three lines matters.
                            this.SpanY = reducedSampPYmax - reducedSampPYmin;
                            this.StartY = reducedSampPYmin - this.SpanY * 0.1;
                            this.SpanY = this.SpanY * 1.2;
                        }
                    }



                    // Per-trace pass: a vertical step and then a horizontal step for each visible
                    // trace in the filtered list.
                    foreach (ChartObject chartObject in filteredChartObjects)
                    {
                        // Invisible traces skip both steps and do not advance traceIndex, so they
                        // take no band in the stacked layout.
                        if (chartObject.IsVisible)
                        {
                            //vertical
                            if (autoscaleVertically)
                            {
                                // Line-trace mode: each trace gets its own scale for the whole
                                // grid height and an offset at its data midpoint.
                                if (IsLineTraceModeEnabled == true)
                                {

                                    // A single division means the trace may use the full grid
                                    // height instead of one band of it.
                                    int totalGraphDivs = 1;

                                    // Bounds are reset for each trace, so one trace's range never
                                    // leaks into the next.
                                    yMax = double.MinValue;
                                    yMin = double.MaxValue;

                                    // Source precedence for the Y range: raw points in Data first,
                                    // then the Datas sub-traces, then Data's reduced arrays, then
                                    // the reduced arrays of the Normal sub-trace. Only the first
                                    // branch that matches is used.
                                    if (chartObject.Data != null && chartObject.Data.DataPoints != null && chartObject.Data.DataPoints.Count > 0)
                                    {
                                        for (int i = 0; i < chartObject.DataPoints.Count(); i++)
                                        {
                                            if (i >= chartObject.DataPoints.Count())
                                            {
                                                BenchVueLogger.Instance.LogError("[Chart.Autoscale] Error data points index is out of range.(2)  index = {0} DataPoints count = {1}", i, chartObject.DataPoints.Count());
                                            }
                                            Point dataPoint = chartObject.DataPoints[i];
                                            if (IsValidMeasurement(dataPoint.Y))
                                            {
                                                if (yMin > dataPoint.Y)
                                                { yMin = dataPoint.Y; }
                                                if (yMax < dataPoint.Y)
                                                { yMax = dataPoint.Y;}
                                            }
                                        }
                                    }
                                    else
                                        if (chartObject.Datas != null &&
                                                    (
                                                     chartObject.Datas.ContainsKey(SubTrace.Normal) ||
                                                       (
                                                       chartObject.Datas.ContainsKey(SubTrace.Minimum) &&
                                                       chartObject.Datas.ContainsKey(SubTrace.Maximum)
                                                       )
                                                     )
                                                   )
                                        {
                                            // When both Maximum and Minimum sub-traces hold
                                            // points, the upper bound comes only from Maximum and
                                            // the lower bound only from Minimum, and Normal is
                                            // ignored.
                                            if (chartObject.Datas.ContainsKey(SubTrace.Maximum) &&
                                                   chartObject.Datas.ContainsKey(SubTrace.Minimum) &&
                                                   chartObject.Datas[SubTrace.Minimum].DataPoints.Count > 0
                                                   && chartObject.Datas[SubTrace.Maximum].DataPoints.Count > 0
                                                   )
                                            {

                                                foreach (Point graphPoint in chartObject.Datas[SubTrace.Maximum].DataPoints)
                                                {
                                                    // Only values that would raise yMax are tested for
                                                    // validity. An invalid value that is not larger is
                                                    // skipped by the comparison alone.
                                                    if (yMax < graphPoint.Y && IsValidMeasurement(graphPoint.Y))
                                                    {
                                                        yMax = graphPoint.Y;
                                                    }
                                                }
                                                foreach (Point graphPoint in chartObject.Datas[SubTrace.Minimum].DataPoints)
                                                {
                                                    if (yMin > graphPoint.Y && IsValidMeasurement(graphPoint.Y))
                                                    {
                                                        yMin = graphPoint.Y;
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                // Without a usable min/max pair, the Normal
                                                // sub-trace supplies both bounds, provided it has
                                                // points.
                                                if (chartObject.Datas.ContainsKey(SubTrace.Normal) &&
                                                    chartObject.Datas[SubTrace.Normal].DataPoints.Count > 0
                                                      )
                                                {
                                                    foreach (Point graphPoint in chartObject.Datas[SubTrace.Normal].DataPoints)
                                                    {
                                                        if (IsValidMeasurement(graphPoint.Y))
                                                        {
                                                            if (yMin > graphPoint.Y)
                                                            {
                                                                yMin = graphPoint.Y;
                                                            }
                                                            if (yMax < graphPoint.Y)
                                                            {
                                                                yMax = graphPoint.Y;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if (chartObject.Data.DoubleDataConstantSamplePeriodPoints != null && (chartObject.Data.DoubleDataConstantSamplePeriodPoints.Avg != null || (chartObject.Data.DoubleDataConstantSamplePeriodPoints.Max != null && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Min != null)))
                                        {
                                            // Null min/max sources make GetReducedPointsMinMax use
                                            // the avg object's own Max/Min arrays, or its Avg
                                            // array if those are missing.
                                            GetReducedPointsMinMax(null, chartObject.Data.DoubleDataConstantSamplePeriodPoints, null, out yMin, out yMax);
                                        }
                                        else if (chartObject.Datas != null &&
                                              chartObject.Datas.ContainsKey(SubTrace.Normal) &&
                                              chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints != null &&
                                              (chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints.Avg != null || (chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints.Max != null && chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints.Min != null)))
                                        {
                                            // When Maximum and Minimum sub-traces exist, their
                                            // reduced arrays supply the bounds. The Normal arrays
                                            // still set how many entries are read.
                                            if (chartObject.Datas.ContainsKey(SubTrace.Maximum) &&
                                                chartObject.Datas.ContainsKey(SubTrace.Minimum))
                                            {
                                                GetReducedPointsMinMax(chartObject.Datas[SubTrace.Minimum].DoubleDataConstantSamplePeriodPoints,
                                                chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints,
                                                chartObject.Datas[SubTrace.Maximum].DoubleDataConstantSamplePeriodPoints, out yMin, out yMax);

                                            }
                                            else
                                            {
                                                // With only the Normal sub-trace, its own arrays
                                                // give both bounds.
                                                GetReducedPointsMinMax(
                                                    null, chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints,
                                                    null, out yMin, out yMax
                                                    );
                                            }
                                        }

                                    // yMax < yMin means no valid value was found. In that case the
                                    // scale is forced to 1.0 in the else branch.
                                    if (yMax >= yMin)
                                    {
                                        double viewSizeFractionalAdj = 0.9;
                                        // Converts the data span into a per-unit scale that fills
                                        // 90% of the grid height. For example, data 0 to 10 with
                                        // gridBase.SpanY 8 and a grid verticalScale of 1 gives 10
                                        // / (0.9 * 8 / 1) ≈ 1.389.
                                        double verticalScale = Math.Abs(yMax - yMin) / ((viewSizeFractionalAdj * (this.gridBase.SpanY / totalGraphDivs)) / this.gridBase.verticalScale);
                                        // The allowed scales are fetched for each trace, so
                                        // different traces can snap to different scale lists.
                                        List<double> verticalScales = GetVerticalScales(chartObject);
                                        double goodVerticalScale;
                                        //if there is no predefined vertical scale on "graph display mode",
                                        // keep the original vertical scale.
                                        if (AutoScaleYUsePredefinedScale)
                                            goodVerticalScale = GetClosestScale(verticalScale, verticalScales, true, 0.05);
                                        else
                                            goodVerticalScale = verticalScale;
                                        // Goes through SetVerticalScale, whereas the no-data
                                        // branch below assigns VerticalScale directly.
                                        SetVerticalScale(chartObject, goodVerticalScale);
                                    }

                                    else
                                    {
                                        // Direct assignment of a neutral scale when the trace has
                                        // no valid Y data.
                                        chartObject.VerticalScale = 1.0;
                                    }

                                    // The offset is the midpoint of the data range, for example 5
                                    // for data from 0 to 10. With no valid data the seeds are
                                    // -double.MaxValue and double.MaxValue, so their sum and the
                                    // offset are exactly 0.
                                    double tempOffsetVertArt = (yMax + yMin) / 2.0;
                                    SetVerticalOffset(chartObject, tempOffsetVertArt);

                                    // Uses the trace's current vertical control value and
                                    // VerticalScale, so it must run after the scale and offset
                                    // calls above. The Y that canvas point (0,0) maps to is stored
                                    // as the trace's EndY.
                                    Matrix dataTransformMatrix = Canvas2DataTransformation(true, chartObject.VerticalControl.Value, chartObject.VerticalScale, null, null);
                                    Point canvasTopLeftInData = dataTransformMatrix.Transform(new Point(0, 0));
                                    chartObject.EndY = canvasTopLeftInData.Y;
                                }
                                else
                                    if (!this.IsYAxisSameForAllTraces)
                                    {
                                        // Stacked layout: each visible trace gets one of
                                        // numberOfDisplayedChartObjects equal bands of the grid
                                        // height.
                                        yMax = double.MinValue;
                                        yMin = double.MaxValue;

                                        // Same data-source precedence as in line-trace mode: raw
                                        // points, then sub-traces, then reduced arrays.
                                        if (chartObject.Data != null && chartObject.Data.DataPoints != null && chartObject.Data.DataPoints.Count > 0)
                                        {
                                            for (int i = 0; i < chartObject.DataPoints.Count(); i++)
                                            {
                                                if (i >= chartObject.DataPoints.Count())
                                                {
                                                    BenchVueLogger.Instance.LogError("[Chart.Autoscale] Error data points index is out of range.(2)  index = {0} DataPoints count = {1}", i, chartObject.DataPoints.Count());
                                                }
                                                Point dataPoint = chartObject.DataPoints[i];
                                                if (IsValidMeasurement(dataPoint.Y))
                                                {
                                                    if (yMin > dataPoint.Y)
                                                    { yMin = dataPoint.Y;}
                                                    if (yMax < dataPoint.Y)
                                                    {yMax = dataPoint.Y; }
                                                }
                                            }
                                        }
                                        else
                                            if (chartObject.Datas != null && (chartObject.Datas != null && (chartObject.Datas.ContainsKey(SubTrace.Normal) || (chartObject.Datas.ContainsKey(SubTrace.Minimum) && chartObject.Datas.ContainsKey(SubTrace.Maximum)))))
                                            {
                                                // A Maximum/Minimum pair with points wins over
                                                // Normal, exactly as in the line-trace branch.
                                                if (chartObject.Datas.ContainsKey(SubTrace.Maximum) &&
                                                    chartObject.Datas.ContainsKey(SubTrace.Minimum) &&
                                                    chartObject.Datas[SubTrace.Minimum].DataPoints.Count > 0
                                                   && chartObject.Datas[SubTrace.Maximum].DataPoints.Count > 0)
                                                {

                                                    foreach (Point graphPoint in chartObject.Datas[SubTrace.Maximum].DataPoints)
                                                    {
                                                        if (yMax < graphPoint.Y && IsValidMeasurement(graphPoint.Y))
                                                        {
                                                            yMax = graphPoint.Y;
                                                        }
                                                    }
                                                    foreach (Point graphPoint in chartObject.Datas[SubTrace.Minimum].DataPoints)
                                                    {
                                                        if (yMin > graphPoint.Y && IsValidMeasurement(graphPoint.Y))
                                                        {
                                                            yMin = graphPoint.Y;
                                                        }
                                                    }

                                                }
                                                else
                                                {
                                                    if (chartObject.Datas.ContainsKey(SubTrace.Normal) &&
                                                        chartObject.Datas[SubTrace.Normal].DataPoints.Count > 0)
                                                    {
                                                        foreach (Point graphPoint in chartObject.Datas[SubTrace.Normal].DataPoints)
                                                        {
                                                            if (IsValidMeasurement(graphPoint.Y))
                                                            {
                                                                if (yMin > graphPoint.Y)
                                                                {
                                                                    yMin = graphPoint.Y;
                                                                }
                                                                if (yMax < graphPoint.Y)
                                                                {
                                                                    yMax = graphPoint.Y;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (chartObject.Data.DoubleDataConstantSamplePeriodPoints != null && (chartObject.Data.DoubleDataConstantSamplePeriodPoints.Avg != null || (chartObject.Data.DoubleDataConstantSamplePeriodPoints.Max != null && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Min != null)))
                                            {
                                                // Reduced data held directly in Data; null min/max
                                                // sources mean the avg object's own arrays are used.
                                                GetReducedPointsMinMax(null, chartObject.Data.DoubleDataConstantSamplePeriodPoints, null, out yMin, out yMax);
                                            }
                                            else if (chartObject.Datas != null &&
                                                  chartObject.Datas.ContainsKey(SubTrace.Normal) &&
                                                  chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints != null &&
                                                  (chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints.Avg != null || (chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints.Max != null && chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints.Min != null)))
                                            {
                                                // Reduced sub-trace arrays: the Minimum and Maximum
                                                // pair gives the bounds when present, otherwise the
                                                // Normal arrays alone.
                                                if (chartObject.Datas.ContainsKey(SubTrace.Maximum) &&
                                                    chartObject.Datas.ContainsKey(SubTrace.Minimum))
                                                {
                                                    GetReducedPointsMinMax(chartObject.Datas[SubTrace.Minimum].DoubleDataConstantSamplePeriodPoints,
                                                    chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints,
                                                    chartObject.Datas[SubTrace.Maximum].DoubleDataConstantSamplePeriodPoints, out yMin, out yMax);
                                                }
                                                else
                                                {
                                                    GetReducedPointsMinMax(
                                                    null, chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints,
                                                    null, out yMin, out yMax
                                                    );

                                                }
                                            }

                                        // When no valid value was found, the else branch centres
                                        // the trace in its band with scale 1.0.
                                        if (yMax >= yMin)
                                        {
                                            // Like the line-trace formula, but the grid height is
                                            // split into one band per displayed trace. For
                                            // example, 4 traces, SpanY 8, a grid scale of 1 and
                                            // data from 0 to 10 give a band of 2 and a scale of 10
                                            // / 1.8 ≈ 5.556.
                                            double verticalScale = Math.Abs(yMax - yMin) / (0.9 * (gridBase.SpanY / numberOfDisplayedChartObjects) / gridBase.verticalScale);
                                            List<double> verticalScales = GetVerticalScales(chartObject);
                                            double goodVerticalScale;
                                            //if there is no predefined vertical scale on "graph display mode",
                                            // keep the original vertical scale.
                                            if (AutoScaleYUsePredefinedScale)
                                                goodVerticalScale = GetClosestScale(verticalScale, verticalScales, true, 0.05);
                                            else
                                                goodVerticalScale = verticalScale;
                                            SetVerticalScale(chartObject, goodVerticalScale);

                                            // Places the trace in its band with a margin of 5% of
                                            // a band. For example, gridBase.EndY 8, SpanY 8, 4
                                            // traces, traceIndex 0, yMin 0 and equal trace and
                                            // grid scales give endY = 8 - (6 + 0.1) = 1.9. For
                                            // traceIndex 3 the result is 8 - 0.1 = 7.9.
                                            endY = gridBase.EndY -
                                                ((gridBase.SpanY * (numberOfDisplayedChartObjects - traceIndex - 1) / numberOfDisplayedChartObjects) - yMin / (chartObject.VerticalScale / gridBase.verticalScale) + 0.05 * (gridBase.SpanY / numberOfDisplayedChartObjects));
                                        }
                                        else
                                        {
                                            chartObject.VerticalScale = 1.0;
                                            // Puts endY at the centre of the trace's band. For
                                            // example, StartY 0, SpanY 8, 4 traces and traceIndex
                                            // 0 give 8 * 7 / 8 = 7.
                                            endY = gridBase.StartY + gridBase.SpanY * (2.0 * (numberOfDisplayedChartObjects - traceIndex - 1) + 1.0) / (2.0 * numberOfDisplayedChartObjects);
                                        }

                                        // Converts endY from grid units into the trace's units by
                                        // multiplying by the ratio of trace scale to grid scale;
                                        // the result becomes the trace's vertical offset.
                                        double tempOffsetVert = endY * chartObject.VerticalScale / gridBase.verticalScale;
                                        SetVerticalOffset(chartObject, tempOffsetVert);

                                        // This runs after the offset has been set, so EndY
                                        // reflects the final scale and offset of this trace.
                                        Matrix dataTransformMatrix = Canvas2DataTransformation(true, chartObject.VerticalControl.Value, chartObject.VerticalScale, null, null);
                                        Point canvasTopLeftInData = dataTransformMatrix.Transform(new Point(0, 0));
                                        chartObject.EndY = canvasTopLeftInData.Y;
                                    }
                            }

                            //horizontal
                            if (autoscaleHorizontally)
                            {
                                // With this flag set, the X range is simply overwritten with the
                                // chart's DataStartX/DataEndX values instead of being widened by
                                // each trace. The per-axis ranges are not updated on this path.
                                if (UseDataStartSpanForXAutoScale)
                                {
                                    horizontalStart = DataStartX;
                                    horizontalEnd = DataEndX;
                                    horizontalStartLong = DataStartXLong;
                                    horizontalEndLong = DataEndXLong;
                                }
                                else
                                    if (chartObject.Data != null &&
                                    ((chartObject.DataPoints != null && chartObject.DataPoints.Count > 0)
                                    || (chartObject.Data.XLongValues != null && chartObject.Data.XLongValues.Count > 0))
                                    )
                                {
                                    // The outer test also lets through a trace whose only X data
                                    // is XLongValues, so an empty DataPoints list is logged here.
                                    if (chartObject.DataPoints.Count() == 0)
                                    {
                                        BenchVueLogger.Instance.LogError("[Chart.Autoscale] Error data points DataPoints count = {0}", chartObject.DataPoints.Count());
                                    }


                                    // Double X: the range is taken from the first and last point
                                    // rather than a scan, so it is correct only when the points
                                    // are in ascending X order.
                                    if (this.XAxisDataType == XAxisDataType.Double)
                                    {
                                        // A trace with no additional axis widens the shared range.
                                        // Otherwise its axis entry is widened; the indexer throws
                                        // KeyNotFoundException if that axis is not in
                                        // AdditionalXAxes.
                                        if (chartObject.HorizontalAxisScale == null)
                                        {
                                            if (horizontalStart > chartObject.DataPoints[0].X)
                                                horizontalStart = chartObject.DataPoints[0].X;
                                            if (horizontalEnd < chartObject.DataPoints.Last().X)
                                                horizontalEnd = chartObject.DataPoints.Last().X;
                                        }
                                        else
                                        {
                                            MinMax xAxisMinMax = ienumerableChartObjectsByXAxisStartAndEnd[chartObject.HorizontalAxisScale];
                                            if (xAxisMinMax.Min > chartObject.DataPoints[0].X)
                                            {
                                                xAxisMinMax.Min = chartObject.DataPoints[0].X;
                                            }
                                            if (xAxisMinMax.Max < chartObject.DataPoints.Last().X)
                                            {
                                                xAxisMinMax.Max = chartObject.DataPoints.Last().X;
                                            }
                                        }
                                    }
                                    else if (XAxisDataType == XAxisDataType.Long)
                                    {
                                        // Long X: uses the first and last XLongValues entries,
                                        // under the same ascending-order assumption and the same
                                        // rules for shared versus per-axis ranges.
                                        if (chartObject.HorizontalAxisScaleLong == null)
                                        {
                                            if (horizontalStartLong > chartObject.Data.XLongValues[0])
                                                horizontalStartLong = chartObject.Data.XLongValues[0];
                                            if (horizontalEndLong < chartObject.Data.XLongValues.Last())
                                                horizontalEndLong = chartObject.Data.XLongValues.Last();
                                        }
                                        else
                                        {
                                            MinMaxLong xAxisMinMax = ienumerableChartObjectsByXAxisStartAndEndLong[chartObject.HorizontalAxisScaleLong];
                                            if (xAxisMinMax.Min > chartObject.Data.XLongValues[0])
                                            {
                                                xAxisMinMax.Min = chartObject.Data.XLongValues[0];
                                            }
                                            if (xAxisMinMax.Max < chartObject.Data.XLongValues.Last())
                                            {
                                                xAxisMinMax.Max = chartObject.Data.XLongValues.Last();
                                            }
                                        }
                                    }
                                }
                                //reduced data
                                else
                                {
                                    // Fallback order when raw points are absent: Data's double
                                    // reduced arrays, the Normal sub-trace's points, the Normal
                                    // sub-trace's double reduced arrays, then Data's short and
                                    // then ushort reduced arrays. Every branch widens only the
                                    // double ranges.
                                    if (chartObject.Data != null &&
                                        chartObject.Data.DoubleDataConstantSamplePeriodPoints != null &&
                                        (chartObject.Data.DoubleDataConstantSamplePeriodPoints.Avg != null || (chartObject.Data.DoubleDataConstantSamplePeriodPoints.Max != null && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Min != null)))
                                    {
                                        // Reduced data contributes its OverallStartTime and
                                        // OverallEndTime rather than individual sample positions.
                                        DoubleDataConstantSamplePeriodPoints doubleReducedSampPoints = chartObject.Data.DoubleDataConstantSamplePeriodPoints;
                                        if (chartObject.HorizontalAxisScale == null)
                                        {
                                            if (horizontalStart > doubleReducedSampPoints.OverallStartTime)
                                            {
                                                horizontalStart = doubleReducedSampPoints.OverallStartTime;
                                            }
                                            if (horizontalEnd < doubleReducedSampPoints.OverallEndTime)
                                            {
                                                horizontalEnd = doubleReducedSampPoints.OverallEndTime;
                                            }
                                        }
                                        else
                                        {
                                            MinMax xAxisMinMax = ienumerableChartObjectsByXAxisStartAndEnd[chartObject.HorizontalAxisScale];
                                            if (xAxisMinMax.Min > doubleReducedSampPoints.OverallStartTime)
                                            {
                                                xAxisMinMax.Min = doubleReducedSampPoints.OverallStartTime;
                                            }
                                            if (xAxisMinMax.Max < doubleReducedSampPoints.OverallEndTime)
                                            {
                                                xAxisMinMax.Max = doubleReducedSampPoints.OverallEndTime;
                                            }
                                        }

                                    }
                                    else
                                     if (chartObject.Datas != null && chartObject.Datas.ContainsKey(SubTrace.Normal) && chartObject.Datas[SubTrace.Normal].DataPoints != null && chartObject.Datas[SubTrace.Normal].DataPoints.Count > 0)
                                    {
                                        // The Normal sub-trace's first and last X values are used,
                                        // again assuming the points are in ascending order.
                                        if (chartObject.HorizontalAxisScale == null)
                                        {
                                            if (horizontalStart > chartObject.Datas[SubTrace.Normal].DataPoints[0].X)
                                            {
                                                horizontalStart = chartObject.Datas[SubTrace.Normal].DataPoints[0].X;
                                            }
                                            if (horizontalEnd < chartObject.Datas[SubTrace.Normal].DataPoints.Last().X)
                                            {
                                                horizontalEnd = chartObject.Datas[SubTrace.Normal].DataPoints.Last().X;
                                            }
                                        }
                                        else
                                        {
                                            MinMax xAxisMinMax = ienumerableChartObjectsByXAxisStartAndEnd[chartObject.HorizontalAxisScale];
                                            if (xAxisMinMax.Min > chartObject.Datas[SubTrace.Normal].DataPoints[0].X)
                                            {
                                                xAxisMinMax.Min = chartObject.Datas[SubTrace.Normal].DataPoints[0].X;
                                            }
                                            if (xAxisMinMax.Max < chartObject.Datas[SubTrace.Normal].DataPoints.Last().X)
                                            {
                                                xAxisMinMax.Max = chartObject.Datas[SubTrace.Normal].DataPoints.Last().X;
                                            }
                                        }
                                    }
                                    else
                                    if (chartObject.Datas != null &&
                                        chartObject.Datas.ContainsKey(SubTrace.Normal) &&
                                        chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints != null &&
                                        (chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints.Avg != null || (chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints.Max != null && chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints.Min != null)))
                                    {
                                        DoubleDataConstantSamplePeriodPoints doubleReducedSampPoints = chartObject.Datas[SubTrace.Normal].DoubleDataConstantSamplePeriodPoints;
                                        if (chartObject.HorizontalAxisScale == null)
                                        {
                                            if (horizontalStart > doubleReducedSampPoints.OverallStartTime)
                                            {
                                                horizontalStart = doubleReducedSampPoints.OverallStartTime;
                                            }
                                            if (horizontalEnd < doubleReducedSampPoints.OverallEndTime)
                                            {
                                                horizontalEnd = doubleReducedSampPoints.OverallEndTime;
                                            }
                                        }
                                        else
                                        {
                                            MinMax xAxisMinMax = ienumerableChartObjectsByXAxisStartAndEnd[chartObject.HorizontalAxisScale];
                                            if (xAxisMinMax.Min > doubleReducedSampPoints.OverallStartTime)
                                            {
                                                xAxisMinMax.Min = doubleReducedSampPoints.OverallStartTime;
                                            }
                                            if (xAxisMinMax.Max < doubleReducedSampPoints.OverallEndTime)
                                            {
                                                xAxisMinMax.Max = doubleReducedSampPoints.OverallEndTime;
                                            }
                                        }

                                    }
                                    else
                                    if (chartObject.Data != null && chartObject.Data.ShortDataConstantSamplePeriodPoints != null && (chartObject.Data.ShortDataConstantSamplePeriodPoints.Avg != null || (chartObject.Data.ShortDataConstantSamplePeriodPoints.Max != null && chartObject.Data.ShortDataConstantSamplePeriodPoints.Min != null)))
                                    {
                                        // Short-valued reduced data contributes its overall start
                                        // and end times in the same way as double reduced data.
                                        ShortDataConstantSamplePeriodPoints shortReducedSampPoints = chartObject.Data.ShortDataConstantSamplePeriodPoints;
                                        if (chartObject.HorizontalAxisScale == null)
                                        {
                                            if (horizontalStart > shortReducedSampPoints.OverallStartTime)
                                            {
                                                horizontalStart = shortReducedSampPoints.OverallStartTime;
                                            }
                                            if (horizontalEnd < shortReducedSampPoints.OverallEndTime)
                                            {
                                                horizontalEnd = shortReducedSampPoints.OverallEndTime;
                                            }
                                        }
                                        else
                                        {
                                            MinMax xAxisMinMax = ienumerableChartObjectsByXAxisStartAndEnd[chartObject.HorizontalAxisScale];
                                            if (xAxisMinMax.Min > shortReducedSampPoints.OverallStartTime)
                                            {
                                                xAxisMinMax.Min = shortReducedSampPoints.OverallStartTime;
                                            }
                                            if (xAxisMinMax.Max < shortReducedSampPoints.OverallEndTime)
                                            {
                                                xAxisMinMax.Max = shortReducedSampPoints.OverallEndTime;
                                            }
                                        }

                                    }
                                    else
                                        if (chartObject.Data != null && chartObject.Data.UShortDataConstantSamplePeriodPoints != null && (chartObject.Data.UShortDataConstantSamplePeriodPoints.Avg != null || (chartObject.Data.UShortDataConstantSamplePeriodPoints.Max != null && chartObject.Data.UShortDataConstantSamplePeriodPoints.Min != null)))
                                    {
                                        // Unsigned short reduced data, handled the same way as the
                                        // short case.
                                        UShortDataConstantSamplePeriodPoints uShortReducedSampPoints = chartObject.Data.UShortDataConstantSamplePeriodPoints;
                                        if (chartObject.HorizontalAxisScale == null)
                                        {
                                            if (horizontalStart > uShortReducedSampPoints.OverallStartTime)
                                            {
                                                horizontalStart = uShortReducedSampPoints.OverallStartTime;
                                            }
                                            if (horizontalEnd < uShortReducedSampPoints.OverallEndTime)
                                            {
                                                horizontalEnd = uShortReducedSampPoints.OverallEndTime;
                                            }
                                        }
                                        else
                                        {
                                            MinMax xAxisMinMax = ienumerableChartObjectsByXAxisStartAndEnd[chartObject.HorizontalAxisScale];
                                            if (xAxisMinMax.Min > uShortReducedSampPoints.OverallStartTime)
                                            {
                                                xAxisMinMax.Min = uShortReducedSampPoints.OverallStartTime;
                                            }
                                            if (xAxisMinMax.Max < uShortReducedSampPoints.OverallEndTime)
                                            {
                                                xAxisMinMax.Max = uShortReducedSampPoints.OverallEndTime;
                                            }
                                        }
                                    }
                                }
                            }

                            // Advances the band index only after a visible trace has been handled.
                            ++traceIndex;
                        }
                    }

                    // Pan/zoom is reset only if at least one direction was scaled, so the new
                    // scales are not offset by an earlier pan or zoom.
                    if (autoscaleVertically || autoscaleHorizontally)
                    {
                        this.PanZoomReset();
                    }
                    if (autoscaleHorizontally)
                    {
                        // With no displayed traces, the X window falls back to the default 1-unit
                        // span centred on 0.
                        if (numberOfDisplayedChartObjects > 0)
                        {
                            // A range that is empty or a single point leaves the X scale and
                            // StartX as they were.
                            if (horizontalEnd > horizontalStart)
                            {
                                // Spreads the range over NumberXGrid + 1 divisions. For example, 0
                                // to 100 with NumberXGrid 9 gives 10 per division.
                                double horizontalScale = Math.Abs(horizontalEnd - horizontalStart) / (this.gridBase.NumberXGrid + 1);
                                double goodHorizontalScale;
                                //if there is no predefined time scale on "graph display mode",
                                // keep the original time scale.
                                if (AutoScaleXUsePredefinedScale)
                                    goodHorizontalScale = GetClosestScale(horizontalScale, allHorizontalScales, true, 0.05);
                                else
                                    goodHorizontalScale = horizontalScale;
                                // The scale is set before StartX is moved to the start of the
                                // data.
                                SetHorizontalScale(goodHorizontalScale);
                                this.StartX = horizontalStart;
                            }
                            // Only the dictionary matching the current XAxisDataType is applied.
                            // An entry that nothing widened, or that holds a single value, fails
                            // Max > Min and keeps its old Start and Span.
                            if (this.XAxisDataType == XAxisDataType.Double && ienumerableChartObjectsByXAxisStartAndEnd.Count > 0)
                            {
                                foreach (KeyValuePair<AxisScale, MinMax> entry in ienumerableChartObjectsByXAxisStartAndEnd)
                                {
                                    AxisScale axis = entry.Key;
                                    MinMax axisArgumentStartEnd = entry.Value;
                                    if (axisArgumentStartEnd.Max > axisArgumentStartEnd.Min)
                                    {
                                        axis.Start = axisArgumentStartEnd.Min;
                                        // For example, a Min of 2 and a Max of 7 give Start 2 and
                                        // Span 5.
                                        axis.Span = axisArgumentStartEnd.Max - axisArgumentStartEnd.Min;
                                    }
                                }
                            }
                            else
                                if (this.XAxisDataType == XAxisDataType.Long && ienumerableChartObjectsByXAxisStartAndEndLong.Count > 0)
                            {
                                foreach (KeyValuePair<AxisScaleLong, MinMaxLong> entry in ienumerableChartObjectsByXAxisStartAndEndLong)
                                {
                                    AxisScaleLong axis = entry.Key;
                                    MinMaxLong axisArgumentStartEnd = entry.Value;
                                    if (axisArgumentStartEnd.Max > axisArgumentStartEnd.Min)
                                    {
                                        // Same rule for long axes: an entry is applied only when
                                        // Max is strictly greater than Min.
                                        axis.Start = axisArgumentStartEnd.Min;
                                        axis.Span = axisArgumentStartEnd.Max - axisArgumentStartEnd.Min;
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Default window from -0.5 to 0.5.
                            this.StartX = -0.5;
                            this.SpanX = 1.0;
                        }
                    }

                    try
                    {
                        // Runs even when both directions are false, so the mode resets are still
                        // followed by a view notification and a data reload. The notification
                        // comes before the reload.
                        OnViewWindowChanged();

                        // update the amount of data points depending on window control data
                        this.UpdateTraceDataFromDataSourceAndUpdate();
                    }
                    catch (Exception e)
                    {
                        // Logs the stack trace and rethrows. The outer catch then logs the same
                        // exception again.
                        BenchVueLogger.Instance.Log("[BaseChartComponent] BaseChartComponent.AutoScaleAutoScale(bool, bool, ChartObjects).OnViewWindowChanged :: - " + e.StackTrace);
                        throw e;
                    }
                }

            }
            catch (Exception e)
            {
              BenchVueLogger.Instance.Log("[BaseChartComponent] BaseChartComponent.AutoScale(bool, bool, ChartObjects) :: - " + e.StackTrace);
                throw e;
            }
        }

        /// <summary>
        /// Gives the valid Y bounds of reduced data. avgReducedPoints must not be null, because its
        /// Length sets how many entries are read from every array used. If no valid value is found,
        /// yMin stays at MaxValue and yMax at MinValue, which callers treat as no data.
        /// </summary>
        protected virtual void GetReducedPointsMinMax(DoubleDataConstantSamplePeriodPoints minReducedPoints, DoubleDataConstantSamplePeriodPoints avgReducedPoints, DoubleDataConstantSamplePeriodPoints maxReducedPoints, out double yMin, out double yMax)
        {
            //this is reduced data
            yMin = double.MaxValue;
            yMax = double.MinValue;
            double[] firstDoubleArray;
            double gridBasePointValue;
            // The one iteration count for every array in this method, so any min or max arrays
            // used must be at least this long.
            double gridBasePointCount = avgReducedPoints.Length;

            // Separate min and max sources: the upper bound comes from the max source's Max array,
            // or its Avg array if Max is missing, and the lower bound comes from the min source's
            // Min array, or its Avg array.
            if (minReducedPoints != null && maxReducedPoints != null)
            {
                firstDoubleArray = maxReducedPoints.Max != null ? maxReducedPoints.Max : maxReducedPoints.Avg;
                for (int testWindowPointIterator = 0; testWindowPointIterator < gridBasePointCount; testWindowPointIterator++)
                {
                    gridBasePointValue = firstDoubleArray[testWindowPointIterator];
                    if (yMax < gridBasePointValue && IsValidMeasurement(gridBasePointValue)) { yMax = gridBasePointValue; }
                }

                firstDoubleArray = minReducedPoints.Min != null ? minReducedPoints.Min : minReducedPoints.Avg;
                for (int testWindowPointIterator = 0; testWindowPointIterator < gridBasePointCount; testWindowPointIterator++)
                {
                    gridBasePointValue = firstDoubleArray[testWindowPointIterator];
                    if (yMin > gridBasePointValue && IsValidMeasurement(gridBasePointValue)) { yMin = gridBasePointValue; }
                }
                return;
            }

            // Without separate sources, the avg object's own Max and Min arrays give the bounds
            // when both exist.
            if (avgReducedPoints.Max != null && avgReducedPoints.Min != null)
            {
                firstDoubleArray = avgReducedPoints.Max;
                for (int testWindowPointIterator = 0; testWindowPointIterator < gridBasePointCount; testWindowPointIterator++)
                {
                    gridBasePointValue = firstDoubleArray[testWindowPointIterator];
                    if (yMax < gridBasePointValue && IsValidMeasurement(gridBasePointValue)) { yMax = gridBasePointValue; }
                }

                firstDoubleArray = avgReducedPoints.Min;
                for (int testWindowPointIterator = 0; testWindowPointIterator < gridBasePointCount; testWindowPointIterator++)
                {
                    gridBasePointValue = firstDoubleArray[testWindowPointIterator];
                    if (yMin > gridBasePointValue && IsValidMeasurement(gridBasePointValue)) { yMin = gridBasePointValue; }
                }

                return;
            }
            // As a last resort, the Avg array alone gives both bounds. If Avg is also null, the
            // inverted seeds are returned unchanged.
            if (avgReducedPoints.Avg != null)
            {
                firstDoubleArray = avgReducedPoints.Avg;
                for (int testWindowPointIterator = 0; testWindowPointIterator < gridBasePointCount; testWindowPointIterator++)
                {
                    gridBasePointValue = firstDoubleArray[testWindowPointIterator];
                    if (IsValidMeasurement(gridBasePointValue))
                    {
                        if (yMin > gridBasePointValue)
                        { yMin = gridBasePointValue;}
                        if (yMax < gridBasePointValue)
                        { yMax = gridBasePointValue; }
                    }
                }
            }

        }

        /// <summary>
        /// Clears IsSelected on every trace in chartObjects, not only on those in the selection
        /// list, and then empties selectedChartObjects.
        /// </summary>
        public virtual void DeselectAllTraces()
        {
            foreach (ChartObject chartObject in chartObjects)
            {
                chartObject.IsSelected = false;
            }

            selectedChartObjects.Clear();
        }


        /// <summary>
        /// Resets the clicked point to the NOT_A_POINT sentinel.
        /// </summary>
        public virtual void ClearPointSelection()
        {
            pointClicked = NOT_A_POINT;
        }
        #endregion
     }
}
