/*
 * Places per-point ellipse markers on an overlay canvas, shows or hides the trigger-level line,
 * lays out the title and corner labels, and builds lists of line segments for the grid, its outer
 * border, a centre cross with tick marks, and the data traces. SetChartTransform stores the
 * grid-to-canvas matrix in shapeTransform, and BuildLinesInsideGrid and BuildLinesGridCross read
 * it, so it has to run before them. BuildLinesTrace picks one data source per chart object:
 * reduced double, short or ushort data are checked in that order, with raw DataPoints as the
 * fallback. It sends that source to BuildPoints, BuildLines, the digital builders or
 * BuildBusPoints, and they fill the output lists the caller receives. Each grid segment is a
 * List<Point> of two canvas points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.ChartControl
{
    public abstract partial class BaseChartComponent : UserControl
    {
        /// <summary>
        /// Positions the n-th ellipse registered for a chart object on the n-th data point and
        /// makes sure it is on mainCanvasOverlay. Objects are skipped when they have no points,
        /// when CanShowAllDataPoints rejects them, or when no ellipse list is stored under their
        /// Identification.
        /// </summary>
        protected void DisplayAllEllipseDataPoints()
        {
            foreach (ChartObject chartObject in ChartObjects)
            {
                if (chartObject.DataPoints != null && chartObject.DataPoints.Count >= 1 && this.CanShowAllDataPoints(chartObject) && DataPointForChartObjects.ContainsKey(chartObject.Identification))
                {
                    // The ellipse list is matched to DataPoints by index. Data points past the end
                    // of this list get no marker, because of the n < ellipseToAdd.Count test
                    // below.
                    List<Ellipse> ellipseToAdd = DataPointForChartObjects[chartObject.Identification];
                    for (int n = 0; n < chartObject.DataPoints.Count; n++)
                    {
                        Point dataPoint = chartObject.DataPoints[n];
                        // An invalid Y measurement is moved to data value 0 rather than dropped,
                        // so the marker still appears at that X on the zero level.
                        if (!this.IsValidMeasurement(dataPoint.Y))
                        {
                            dataPoint = new Point(dataPoint.X, 0);
                        } 
                        

                        Point canvasPoint = new Point();

                        // Left-axis objects are mapped with the point helper, and right-axis
                        // objects through the right-axis matrix. Both use the object's own
                        // vertical offset (VerticalControl.Value) and VerticalScale, so markers
                        // line up with that object's trace.
                        if (chartObject.YAxisType == YAxisType.Left)
                        {
                            canvasPoint = this.Data2CanvasTransformPoint(
                                dataPoint,
                                false,
                                chartObject.VerticalControl.Value,
                                chartObject.VerticalScale);
                        }
                        else
                        {
                            canvasPoint = this.DataRight2CanvasTransformation(
                               false,
                               chartObject.VerticalControl.Value,
                               chartObject.VerticalScale).Transform(dataPoint);
                        }                     

                        // The ellipse is moved only when both canvas coordinates are finite. A NaN
                        // or infinite result, for example from a zero scale, leaves that ellipse
                        // where it was last placed.
                        if (n < ellipseToAdd.Count && !double.IsNaN(canvasPoint.Y) && !double.IsNegativeInfinity(canvasPoint.Y) && !double.IsPositiveInfinity(canvasPoint.Y) && !double.IsNaN(canvasPoint.X) && !double.IsNegativeInfinity(canvasPoint.X) && !double.IsPositiveInfinity(canvasPoint.X))
                        {
                            // HALF_DOT_SIZE is subtracted from both coordinates so the centre of
                            // the ellipse, not its top-left corner, sits on the point.
                            Canvas.SetTop(ellipseToAdd[n], canvasPoint.Y - HALF_DOT_SIZE);
                            Canvas.SetLeft(ellipseToAdd[n], canvasPoint.X - HALF_DOT_SIZE);
                            // Adding an element that is already in a Panel's Children throws in
                            // WPF, so the ellipse is added only when IndexOf reports it missing.
                            // Repeated calls therefore only move markers.
                            if (this.mainCanvasOverlay.Children.IndexOf(ellipseToAdd[n])==-1)
                            {
                                this.mainCanvasOverlay.Children.Add(ellipseToAdd[n]);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Takes every ellipse registered under identification off the overlay but leaves the
        /// dictionary entry in place, so DisplayAllEllipseDataPoints can put the same ellipses back
        /// later. An unknown identification does nothing.
        /// </summary>
        protected void RemoveEllipseDataPoints(string identification)
        {
            if (DataPointForChartObjects.ContainsKey(identification))
            {
                foreach (Ellipse e in DataPointForChartObjects[identification])
                {
                    if (this.mainCanvasOverlay.Children.Contains(e))
                    {
                        this.mainCanvasOverlay.Children.Remove(e);
                    }
                }
            }

        }



        /// <summary>
        /// Shows the trigger line only while the trigger level is enabled and attached to a chart
        /// object; otherwise both paths are collapsed.
        /// </summary>
        protected virtual void RenderTriggerLevelLine(Canvas canvas)
        {
            if (this.IsTriggerLevelEnabled && this.TriggerLevel.ParentChartObject != null)
            {
                // One geometry drives both the visible line and the grab path, so the two always
                // share the same outline.
                StreamGeometry lineData = this.BuildTriggerLevel();
                // Freezing makes the geometry read-only, which lets both Path elements use the
                // same instance without copying it.
                lineData.Freeze();
                this.triggerLinePath.Data = lineData;
                this.triggerLinePath.Visibility = Visibility.Visible;
                this.triggerLineGrabPath.Data = lineData;
                this.triggerLineGrabPath.Visibility = Visibility.Visible;
            }
            else
            {
                this.triggerLinePath.Visibility = Visibility.Collapsed;
                this.triggerLineGrabPath.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The three label sets are independent. Each is drawn into gridBase only when its own flag
        /// is set, so any combination of bottom, left and right labels can appear.
        /// </summary>
        protected virtual void RenderGridLabels()
        {
            if (this.IsGridXLabelingEnabled)
            {
                this.RenderXGridLabels(gridBase);
            }
            if (this.IsGridYLabelingEnabled)
            {
                this.RenderYGridLabels(gridBase);
            }
            if (this.IsGridRightYLabelingEnabled)
            {
                this.RenderYRightGridLabels(gridBase);
            }
        }

        /// <summary>
        /// Sets title text and brush on every call, even for an empty title. Positioning is skipped
        /// when the title is empty, because there is nothing to measure.
        /// </summary>
        protected virtual void RenderTitle()
        {
            this.TitleLabel.Text = this.Title;
            this.TitleLabel.Foreground = this.TitleBrush;

            if (!string.IsNullOrEmpty(this.Title))
            {
                // Measured from the text and font rather than ActualWidth, so the result is right
                // even before the TextBlock has been laid out.
                Point titleSize = this.GetTextSize(this.TitleLabel);

                // Centres the title in topCanvas2. Example: canvas width 400 and title width 100
                // give a left edge of 400/2 - 100/2 = 150.
                double cornerX = this.topCanvas2.ActualWidth / 2 - titleSize.X / 2;
                double cornerY = this.topCanvas2.ActualHeight / 2 - titleSize.Y / 2;
                Canvas.SetLeft(this.TitleLabel, cornerX);
                Canvas.SetTop(this.TitleLabel, cornerY);
            }
            // TopTitleLabel receives only text and brush here; nothing in this method positions
            // it.
            this.TopTitleLabel.Text = this.TopTitle;
            this.TopTitleLabel.Foreground = this.TitleBrush;

            // TopLeftLabel
            if (this.TopLeftLabelVisibility == Visibility.Visible && !string.IsNullOrEmpty(this.TopLeftLabelText))
            {
                this.TopLeftLabel.Text = this.TopLeftLabelText;
                Point topLabelSize = new Point();
                // Measured after Text is assigned, because GetTextSize reads textBlock.Text.
                topLabelSize = this.GetTextSize(this.TopLeftLabel);

                // don't draw the label if width collides with locationbar, bad hack
                if (this.LocationBar != null && this.LocationBar.Visibility == Visibility.Visible && (topLabelSize.X + this.LocationBar.ActualWidth/2) > (this.topCanvas2.ActualWidth/2  ))
                {
                    // Clearing the text stops an earlier value from staying on screen. The return
                    // skips only the brush and position steps, which are the last ones in the
                    // method.
                    this.TopLeftLabel.Text = string.Empty;
                    return;
                }

                this.TopLeftLabel.Foreground = this.TitleBrush;

                // The top-left label is pinned to the canvas origin.
                Canvas.SetLeft(this.TopLeftLabel, 0);
                Canvas.SetTop(this.TopLeftLabel, 0);
            }

        }

        /// <summary>
        /// Builds a FormattedText from the block's text, current culture, font family, style,
        /// weight, stretch, size and brush. It returns the width as X and the height as Y, in
        /// device-independent units. Callers pass non-empty text.
        /// </summary>
        protected virtual Point GetTextSize(TextBlock textBlock)
        {
            FormattedText ft = new FormattedText(textBlock.Text, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(
                    textBlock.FontFamily,
                    textBlock.FontStyle,
                    textBlock.FontWeight,
                    textBlock.FontStretch), textBlock.FontSize, textBlock.Foreground);
            return new Point(ft.Width, ft.Height);

        }

        protected virtual void SetChartTransform()
        {
            // A fresh MatrixTransform replaces the previous one. The grid-line builders read
            // shapeTransform, so they pick up the new matrix only after this call.
            this.shapeTransform = new MatrixTransform();
            this.shapeTransform.Matrix = this.Grid2CanvasTransformation(true);
            // Each chart object gets its own matrix, because the vertical offset, vertical scale
            // and optional horizontal scale differ per object.
            foreach (ChartObject chartObject in this.chartObjects)
            {
                try
                {
                    // The new transform is assigned before the matrix is computed. If the
                    // computation throws, the object keeps an identity transform and the loop
                    // moves on to the next object.
                    chartObject.Transform = new MatrixTransform();
                    if (chartObject.YAxisType == YAxisType.Left)
                    {
                        // The left-axis and right-axis helpers take the same arguments. Only the
                        // vertical mapping side differs, chosen by YAxisType.
                        chartObject.Transform.Matrix = this.Data2CanvasTransformation(
                            true, chartObject.VerticalControl.Value, chartObject.VerticalScale,
                            chartObject.HorizontalAxisScale, chartObject.HorizontalAxisScaleLong);
                    }
                    else
                    {
                        chartObject.Transform.Matrix = this.DataRight2CanvasTransformation(
                            true, chartObject.VerticalControl.Value, chartObject.VerticalScale,
                            chartObject.HorizontalAxisScale, chartObject.HorizontalAxisScaleLong);
                    }
                }
                // if something horrible happens (probably divide by 0), just display nothing
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Builds the set of lines to draw the grid
        /// </summary>
        /// <returns></returns>
        protected virtual List<List<Point>> BuildLinesInsideGrid()
        {
            // The first and last line of each list are skipped, so a list of N lines yields N - 2
            // segments. Example: 11 lines give 9 segments, and a list with fewer than three lines
            // gives none. YDataLines are processed before XDataLines.
            List<List<Point>> lines = new List<List<Point>>();
            for (int i = 0; i < 2; i++)
            {
                List<Line> lineList;
                if (i == 0)
                {
                    lineList = this.gridBase.YDataLines;
                }
                else
                {
                    lineList = this.gridBase.XDataLines;
                }
                for (int j = 1; j < lineList.Count - 1; ++j)
                {
                    lines.Add(new List<Point>());
                    Line l = lineList[j];
                    Point p1 = new Point(l.X1, l.Y1);
                    Point p2 = new Point(l.X2, l.Y2);
                    // The grid lines are stored in grid units and converted to canvas space
                    // through shapeTransform, so SetChartTransform must have run first.
                    p1 = this.shapeTransform.Transform(p1);
                    p2 = this.shapeTransform.Transform(p2);
                    lines.Last().Add(p1);
                    lines.Last().Add(p2);
                }
            }          
            return lines;
        }

        /// <summary>
        /// Builds the set of lines that are outside of the grid.  These are placed
        /// to prevent chart objects from drawing outside of the grid
        /// </summary>
        /// <returns></returns>
        protected virtual List<List<Point>> BuildLinesOutsideGrid()
        {
            // Produces four segments on the chart canvas edges, directly in canvas units scaled by
            // DpiXScale and DpiYScale, with no grid transform applied. The 1 subtracted from each
            // size keeps the far edges inside the canvas. Example: ActualWidth 500 and scale 1.25
            // give width 623.75.
            List<List<Point>> lines = new List<List<Point>>();
            double width = (this.chartCanvas.ActualWidth - 1) * this.DpiXScale;
            double height = (this.chartCanvas.ActualHeight - 1) * this.DpiYScale;
            for (int i = 0; i < 2; ++i)
            {
                for (int j = 0; j < 2; ++j)
                {
                    lines.Add(new List<Point>());
                    // The nested conditionals give, for (i, j): (0,0) the left edge from (0,0) to
                    // (0,height), and (0,1) the right edge from (width,0) to (width,height).
                    Point p1 = new Point(
                        i % 2 == 0 ? j % 2 == 0 ? 0 : width : 0,
                        i % 2 == 0 ? 0 : j % 2 == 0 ? 0 : height);
                    // They also give (1,0) the top edge from (0,0) to (width,0), and (1,1) the
                    // bottom edge from (0,height) to (width,height).
                    Point p2 = new Point(
                        i % 2 == 0 ? j % 2 == 0 ? 0 : width : width,
                        i % 2 == 0 ? height : j % 2 == 0 ? 0 : height);
                    lines.Last().Add(p1);
                    lines.Last().Add(p2);
                }
            }
            return lines;
        }

        protected virtual List<List<Point>> BuildLinesGridCross()
        {
            // Produces the middle line of each grid list plus short tick segments across it, all
            // converted through shapeTransform. Each list must be non-empty, because its middle
            // element is read by index.
            List<List<Point>> lines = new List<List<Point>>();
            // Three marks per grid division split each division into 3 + 1 = 4 intervals, which is
            // used in the spacing and count formulas below.
            int numDataPointPerGrid = 3;

            for (int i = 0; i < 2; i++)
            {
                List<Line> lineList;
                if (i == 0)
                {
                    lineList = this.gridBase.YDataLines;
                }
                else
                {
                    lineList = this.gridBase.XDataLines;
                }

                lines.Add(new List<Point>());
                // Count / 2 picks the middle line. Example: 11 lines select index 5, and 10 lines
                // select index 5, the upper of the two middle ones.
                Line gridLine = lineList[lineList.Count / 2];
                Point p1 = new Point(gridLine.X1, gridLine.Y1);
                Point p2 = new Point(gridLine.X2, gridLine.Y2);
                p1 = this.shapeTransform.Transform(p1);
                p2 = this.shapeTransform.Transform(p2);
                lines.Last().Add(p1);
                lines.Last().Add(p2);

                if (i == 0)
                {
                    // The tick half-length is one fortieth of a vertical division, and ticks are
                    // spaced across SpanX. Example: NumberXGrid 10 and SpanX 1000 give spacing
                    // 1000 / 11 / 4 ≈ 22.73 and (10 + 1) * 4 = 44 ticks, starting at StartX.
                    double gridPointHeight = this.gridBase.SpanY / gridBase.NumberYGrid / 40;
                    double spacingInterval = this.gridBase.SpanX / (gridBase.NumberXGrid + 1) / (numDataPointPerGrid + 1);
                    for (int j = 0; j < (gridBase.NumberXGrid + 1) * (numDataPointPerGrid + 1); ++j)
                    {
                        double centerX = this.gridBase.StartX + j * spacingInterval;
                        lines.Add(new List<Point>());
                        // Each tick is centred on the cross line's Y1 and extends gridPointHeight
                        // above and below it.
                        p1 = new Point(centerX, gridLine.Y1 - gridPointHeight);
                        p2 = new Point(centerX, gridLine.Y1 + gridPointHeight);
                        p1 = this.shapeTransform.Transform(p1);
                        p2 = this.shapeTransform.Transform(p2);
                        lines.Last().Add(p1);
                        lines.Last().Add(p2);
                    }
                }
                else
                {
                    // This mirrors the branch above for the other list: the tick half-width is one
                    // fortieth of a horizontal division, and ticks run along Y from StartY,
                    // centred on the line's X1.
                    double gridPointWidth = this.gridBase.SpanX / gridBase.NumberXGrid / 40;
                    double spacingInterval = this.gridBase.SpanY / (gridBase.NumberYGrid + 1) / (numDataPointPerGrid + 1);
                    for (int j = 0; j < (gridBase.NumberYGrid + 1) * (numDataPointPerGrid + 1); ++j)
                    {
                        double centerY = this.gridBase.StartY + j * spacingInterval;
                        lines.Add(new List<Point>());
                        p1 = new Point(gridLine.X1 - gridPointWidth, centerY);
                        p2 = new Point(gridLine.X1 + gridPointWidth, centerY);
                        p1 = this.shapeTransform.Transform(p1);
                        p2 = this.shapeTransform.Transform(p2);
                        lines.Last().Add(p1);
                        lines.Last().Add(p2);
                    }
                }
            }

            return lines;
        }

        /// <summary>
        /// Fills five segment lists for one chart object using transformMatrix. All five are
        /// created up front, so callers always get non-null, possibly empty, lists. When a reduced
        /// source's visible window is empty, nothing is added at all.
        /// </summary>
        protected virtual void BuildLinesTrace(
            ChartObject chartObject,
            ChartObjectData data,
            MatrixTransform transformMatrix,
            out List<List<Point>> validLines,
            out List<List<Point>> reductionValidLines,
            out List<List<Point>> invalidLines,
            out List<List<Point>> highlightedLines,
            out List<List<Point>> limitInValidLines)
        {
            // dataPoints is read only in the fallback branch, for the point count.
            List<Point> dataPoints = data.DataPoints; // we need this if there isn't a data source or a bad data source
            List<long> xLongs = data.XLongValues;
            validLines = new List<List<Point>>();
            invalidLines = new List<List<Point>>();
            highlightedLines = new List<List<Point>>();
            reductionValidLines = new List<List<Point>>();
            limitInValidLines = new List<List<Point>>();
            int numSamplesToRender;
            int startIndex;
            // calculate the start time and the time span, which are needed in several places below
            double startTime;
            double timeSpan;
            double chartTimeSpan;
            
            // An object with its own HorizontalAxisScale is windowed by that scale's Start and
            // Span. Otherwise the chart-wide StartX and SpanX apply.
            if (chartObject.HorizontalAxisScale == null)
            {
                startTime = this.StartX;
                chartTimeSpan = this.SpanX;
            }
            else
            {
                startTime = chartObject.HorizontalAxisScale.Start;
                chartTimeSpan = chartObject.HorizontalAxisScale.Span;
            }

            //if we have a data source then lets use it
            if (data.DoubleDataConstantSamplePeriodPoints != null)
            {
                // IsTimeSpanWithinDataBounds decides whether the window overlaps the stored
                // samples and outputs the first index, the sample count and the time span. A false
                // result leaves every list empty.
                if (ChartUtilities.IsTimeSpanWithinDataBounds(false, startTime,
                    chartTimeSpan, data.DoubleDataConstantSamplePeriodPoints.StartIndex,
                    data.DoubleDataConstantSamplePeriodPoints.Length, data.DoubleDataConstantSamplePeriodPoints.Period,
                    data.DoubleDataConstantSamplePeriodPoints.ReductionStartTime, out startIndex, out numSamplesToRender,
                    out timeSpan))
                {
                    // Double data is accepted only for Analog objects. The check runs only when
                    // the window overlaps the data, so an out-of-view Bus or Digital object does
                    // not throw.
                    if (chartObject.Type == ChartObjectType.Bus || chartObject.Type == ChartObjectType.Digital)
                    {
                        throw new Exception("Only chartObject type Analog is valid for double data.");
                    }
                    // if we are rendering real points, then render them
                    // if they don't exist, fake them based off the first max/min
                    if (this.ReducedPointsDrawMode == ReducedPointsDrawMode.ConnectMinMax)
                    {
                        // Min and max are interleaved at the same time for each sample, so
                        // consecutive points go min, max, min, max. Example: startIndex 10 and 3
                        // samples give six points, at t10 (min, max), t11 (min, max) and t12 (min,
                        // max).
                        if (data.DoubleDataConstantSamplePeriodPoints.Min != null && data.DoubleDataConstantSamplePeriodPoints.Max != null)   // if there's a min/max
                        {
                            List<Point> dataPointList = new List<Point>();
                            List<long> xLongValueList = new List<long>();
                            for (int i = startIndex; i < startIndex + numSamplesToRender; ++i)
                            {
                                dataPointList.Add(new Point(
                                    data.DoubleDataConstantSamplePeriodPoints.GetTimeAtIndex(i),
                                    data.DoubleDataConstantSamplePeriodPoints.Min[i]));
                                dataPointList.Add(new Point(
                                    data.DoubleDataConstantSamplePeriodPoints.GetTimeAtIndex(i),
                                    data.DoubleDataConstantSamplePeriodPoints.Max[i]));
                                // Each X long value is added twice to stay aligned with the two
                                // points per sample. With no XLongValues the list stays empty.
                                if (data.DoubleDataConstantSamplePeriodPoints.XLongValues != null)
                                {
                                    xLongValueList.Add(data.DoubleDataConstantSamplePeriodPoints.XLongValues[i]);
                                    xLongValueList.Add(data.DoubleDataConstantSamplePeriodPoints.XLongValues[i]);
                                }
                            }
                            // Null is passed for the limit list, so this path never fills
                            // limitInValidLines.
                            this.BuildPoints(chartObject, dataPointList, xLongValueList, 0, dataPointList.Count,
                                transformMatrix, validLines, invalidLines, highlightedLines, null);
                        }
                        else
                        {
                            // Without both Min and Max the average series is drawn as one line.
                            // With Avg also missing, nothing is drawn.
                            if (data.DoubleDataConstantSamplePeriodPoints.Avg != null)
                            {
                                BuildLines(chartObject, data.DoubleDataConstantSamplePeriodPoints.Avg,
                                    data.DoubleDataConstantSamplePeriodPoints.XLongValues,
                                    startIndex, numSamplesToRender,
                                    data.DoubleDataConstantSamplePeriodPoints.Period, timeSpan, data, transformMatrix,
                                    validLines, invalidLines, highlightedLines);
                            }
                        }
                    }
                    else if (this.ReducedPointsDrawMode == ReducedPointsDrawMode.DrawMinAvgMax)
                    {
                        // Each series that exists is drawn as its own trace, in the order min,
                        // avg, max, and all three add to the same valid, invalid and highlighted
                        // lists.
                        if (data.DoubleDataConstantSamplePeriodPoints.Min != null)
                        {
                            BuildLines(chartObject, data.DoubleDataConstantSamplePeriodPoints.Min,
                                data.DoubleDataConstantSamplePeriodPoints.XLongValues, startIndex, numSamplesToRender,
                                data.DoubleDataConstantSamplePeriodPoints.Period, timeSpan, data, transformMatrix,
                                validLines, invalidLines,
                                highlightedLines);
                        }

                        if (data.DoubleDataConstantSamplePeriodPoints.Avg != null)
                        {
                            BuildLines(chartObject, data.DoubleDataConstantSamplePeriodPoints.Avg,
                                data.DoubleDataConstantSamplePeriodPoints.XLongValues, startIndex, numSamplesToRender,
                                data.DoubleDataConstantSamplePeriodPoints.Period, timeSpan, data, transformMatrix,
                                validLines, invalidLines,
                                highlightedLines);
                        }

                        if (data.DoubleDataConstantSamplePeriodPoints.Max != null)
                        {
                            BuildLines(chartObject, data.DoubleDataConstantSamplePeriodPoints.Max,
                                data.DoubleDataConstantSamplePeriodPoints.XLongValues, startIndex, numSamplesToRender,
                                data.DoubleDataConstantSamplePeriodPoints.Period, timeSpan, data, transformMatrix,
                                validLines, invalidLines,
                                highlightedLines);
                        }

                        // Only when both Min and Max exist does this add vertical min-to-max bars
                        // to reductionValidLines.
                        if (data.DoubleDataConstantSamplePeriodPoints.Min != null &&
                            data.DoubleDataConstantSamplePeriodPoints.Max != null)
                        {
                            Point reducedPoint;
                            // This loop covers the whole stored range from StartIndex for Length
                            // samples, not only the visible window, and takes every 12th sample.
                            // Example: StartIndex 100 and Length 50 visit 100, 112, 124, 136 and
                            // 148, giving at most five bars.
                            for (int i = data.DoubleDataConstantSamplePeriodPoints.StartIndex;
                                i <
                                data.DoubleDataConstantSamplePeriodPoints.StartIndex +
                                data.DoubleDataConstantSamplePeriodPoints.Length;
                                i += 12)
                            {
                                // A bar is added only when both its min and max are valid
                                // measurements, so a sample with one bad value is skipped rather
                                // than drawn to zero.
                                if (IsValidMeasurement(data.DoubleDataConstantSamplePeriodPoints.Min[i]) && IsValidMeasurement(data.DoubleDataConstantSamplePeriodPoints.Max[i]))
                                {
                                    reductionValidLines.Add(new List<Point>());
                                    // The time is ReductionStartTime plus the offset from
                                    // StartIndex times Period. Example: at i = 124 with StartIndex
                                    // 100 it is ReductionStartTime + 24 * Period.
                                    reducedPoint = transformMatrix.Transform(new Point(
                                        data.DoubleDataConstantSamplePeriodPoints.ReductionStartTime + ((i - data.DoubleDataConstantSamplePeriodPoints.StartIndex) * data.DoubleDataConstantSamplePeriodPoints.Period),
                                        data.DoubleDataConstantSamplePeriodPoints.Min[i]));
                                    reductionValidLines.Last().Add(reducedPoint);
                                    reducedPoint = transformMatrix.Transform(new Point(
                                             data.DoubleDataConstantSamplePeriodPoints.ReductionStartTime + ((i - data.DoubleDataConstantSamplePeriodPoints.StartIndex) * data.DoubleDataConstantSamplePeriodPoints.Period),
                                        data.DoubleDataConstantSamplePeriodPoints.Max[i]));
                                    reductionValidLines.Last().Add(reducedPoint);
                                }
                            }
                        }
                    }
                }
            }
            else if (data.ShortDataConstantSamplePeriodPoints != null)
            {
                if (ChartUtilities.IsTimeSpanWithinDataBounds(false, startTime,
                    chartTimeSpan, data.ShortDataConstantSamplePeriodPoints.StartIndex,
                    data.ShortDataConstantSamplePeriodPoints.Length, data.ShortDataConstantSamplePeriodPoints.Period,
                    data.ShortDataConstantSamplePeriodPoints.ReductionStartTime, out startIndex, out numSamplesToRender,
                    out timeSpan))
                {
                    // Short data accepts Digital and Bus objects only. As in the double branch,
                    // the type check runs only when the window overlaps the data.
                    if (chartObject.Type == ChartObjectType.Analog)
                    {
                        throw new Exception("Analog is not a valid chartobject type for short data.");

                    }
                    else if (chartObject.Type == ChartObjectType.Digital)
                    {
                        // Digital objects get their min, avg and max series handed unchanged to
                        // the short-specific digital builder.
                        BuildDigitalShortLines(chartObject, data.ShortDataConstantSamplePeriodPoints.Min, data.ShortDataConstantSamplePeriodPoints.Avg, data.ShortDataConstantSamplePeriodPoints.Max, data.ShortDataConstantSamplePeriodPoints.XLongValues, startIndex, numSamplesToRender,
                            data.ShortDataConstantSamplePeriodPoints.Period, timeSpan, data, transformMatrix, validLines, invalidLines, highlightedLines);
                    }
                    else if (chartObject.Type == ChartObjectType.Bus)
                    {
                        // if we are rendering real points, then render them
                        // if they don't exist, fake them based off the first max/min
                        if (data.ShortDataConstantSamplePeriodPoints.Min != null &&
                            data.ShortDataConstantSamplePeriodPoints.Max != null) // if there's a min/max
                        {
                            // Each sample becomes two points at the same time with Y 0, and
                            // yLongValueList holds min then max at the matching indices. The point
                            // count, twice the sample count, is what is passed to BuildBusPoints.
                            List<Point> dataPointList = new List<Point>();
                            List<long> xLongValueList = new List<long>();
                            List<long> yLongValueList = new List<long>();
                            for (int i = startIndex; i < startIndex + numSamplesToRender; ++i)
                            {
                                dataPointList.Add(new Point(
                                    data.ShortDataConstantSamplePeriodPoints.GetTimeAtIndex(i),
                                    0));
                                dataPointList.Add(new Point(
                                    data.ShortDataConstantSamplePeriodPoints.GetTimeAtIndex(i),
                                    0));
                                // Bus values travel as longs together with ValueRangeMin and
                                // ValueRangeMax, so BuildBusPoints gets the full value range
                                // rather than plotted Y coordinates.
                                yLongValueList.Add(data.ShortDataConstantSamplePeriodPoints.Min[i]);
                                yLongValueList.Add(data.ShortDataConstantSamplePeriodPoints.Max[i]);
                                if (data.ShortDataConstantSamplePeriodPoints.XLongValues != null)
                                {
                                    xLongValueList.Add(data.ShortDataConstantSamplePeriodPoints.XLongValues[i]);
                                    xLongValueList.Add(data.ShortDataConstantSamplePeriodPoints.XLongValues[i]);
                                }
                            }

                            this.BuildBusPoints(dataPointList, xLongValueList, yLongValueList,
                                data.ShortDataConstantSamplePeriodPoints.ValueRangeMin,
                                data.ShortDataConstantSamplePeriodPoints.ValueRangeMax, chartObject.Brush, 0,
                                dataPointList.Count, transformMatrix, validLines, invalidLines, highlightedLines);
                        }
                        else
                        {
                            // With only Avg available there is one point and one value per sample.
                            // The lists are pre-sized to numSamplesToRender, which is also the
                            // count passed on.
                            List<Point> dataPointList = new List<Point>(numSamplesToRender);
                            List<long> yLongValueList = new List<long>(numSamplesToRender);
                            List<long> xLongValueList = new List<long>(numSamplesToRender);
                            for (int i = startIndex; i < startIndex + numSamplesToRender; ++i)
                            {
                                dataPointList.Add(new Point(
                                    data.ShortDataConstantSamplePeriodPoints.GetTimeAtIndex(i),
                                    0));
                                yLongValueList.Add(data.ShortDataConstantSamplePeriodPoints.Avg[i]);
                                if (data.ShortDataConstantSamplePeriodPoints.XLongValues != null)
                                {
                                    xLongValueList.Add(data.ShortDataConstantSamplePeriodPoints.XLongValues[i]);
                                }
                            }

                            this.BuildBusPoints(dataPointList, xLongValueList, yLongValueList,
                                data.ShortDataConstantSamplePeriodPoints.ValueRangeMin,
                                data.ShortDataConstantSamplePeriodPoints.ValueRangeMax, chartObject.Brush, 0,
                                numSamplesToRender, transformMatrix, validLines, invalidLines, highlightedLines);
                        }
                    }
                }
            }
            else if (data.UShortDataConstantSamplePeriodPoints != null)
            {
                // This branch follows the short-data branch step for step on the ushort source.
                // The only difference is that Digital objects use BuildDigitalLines.
                if (ChartUtilities.IsTimeSpanWithinDataBounds(false, startTime,
                    chartTimeSpan, data.UShortDataConstantSamplePeriodPoints.StartIndex,
                    data.UShortDataConstantSamplePeriodPoints.Length, data.UShortDataConstantSamplePeriodPoints.Period,
                    data.UShortDataConstantSamplePeriodPoints.ReductionStartTime, out startIndex,
                    out numSamplesToRender, out timeSpan))
                {
                    if (chartObject.Type == ChartObjectType.Analog)
                    {
                        throw new Exception("Analog is not a valid chartobject type for ushort data.");

                    }
                    else if (chartObject.Type == ChartObjectType.Digital)
                    {
                        BuildDigitalLines(chartObject, data.UShortDataConstantSamplePeriodPoints.Min, data.UShortDataConstantSamplePeriodPoints.Avg, data.UShortDataConstantSamplePeriodPoints.Max, data.UShortDataConstantSamplePeriodPoints.XLongValues, startIndex, numSamplesToRender,
                           data.UShortDataConstantSamplePeriodPoints.Period, timeSpan, data, transformMatrix, validLines, invalidLines, highlightedLines);
                    }
                    else if (chartObject.Type == ChartObjectType.Bus)
                    {
                        // if we are rendering real points, then render them
                        // if they don't exist, fake them based off the first max/min
                        if (data.UShortDataConstantSamplePeriodPoints.Min != null &&
                            data.UShortDataConstantSamplePeriodPoints.Max != null) // if there's a min/max
                        {
                            // Two points per sample at the same time, with the min and max values
                            // kept index-aligned in yLongValueList, as in the short branch.
                            List<Point> dataPointList = new List<Point>();
                            List<long> xLongValueList = new List<long>();
                            List<long> yLongValueList = new List<long>();
                            for (int i = startIndex; i < startIndex + numSamplesToRender; ++i)
                            {
                                dataPointList.Add(new Point(
                                    data.UShortDataConstantSamplePeriodPoints.GetTimeAtIndex(i),
                                    0));
                                dataPointList.Add(new Point(
                                    data.UShortDataConstantSamplePeriodPoints.GetTimeAtIndex(i),
                                    0));
                                yLongValueList.Add(data.UShortDataConstantSamplePeriodPoints.Min[i]);
                                yLongValueList.Add(data.UShortDataConstantSamplePeriodPoints.Max[i]);
                                if (data.UShortDataConstantSamplePeriodPoints.XLongValues != null)
                                {
                                    xLongValueList.Add(data.UShortDataConstantSamplePeriodPoints.XLongValues[i]);
                                    xLongValueList.Add(data.UShortDataConstantSamplePeriodPoints.XLongValues[i]);
                                }
                            }

                            this.BuildBusPoints(dataPointList, xLongValueList, yLongValueList,
                                data.UShortDataConstantSamplePeriodPoints.ValueRangeMin,
                                data.UShortDataConstantSamplePeriodPoints.ValueRangeMax, chartObject.Brush, 0,
                                dataPointList.Count, transformMatrix, validLines, invalidLines, highlightedLines);
                        }
                        else
                        {
                            // Avg-only path: one point, one value and at most one X long per
                            // sample.
                            List<Point> dataPointList = new List<Point>(numSamplesToRender);
                            List<long> yLongValueList = new List<long>(numSamplesToRender);
                            List<long> xLongValueList = new List<long>(numSamplesToRender);
                            for (int i = startIndex; i < startIndex + numSamplesToRender; ++i)
                            {
                                dataPointList.Add(new Point(
                                    data.UShortDataConstantSamplePeriodPoints.GetTimeAtIndex(i),
                                    0));
                                yLongValueList.Add(data.UShortDataConstantSamplePeriodPoints.Avg[i]);
                                if (data.UShortDataConstantSamplePeriodPoints.XLongValues != null)
                                {
                                    xLongValueList.Add(data.UShortDataConstantSamplePeriodPoints.XLongValues[i]);
                                }
                            }

                            this.BuildBusPoints(dataPointList, xLongValueList, yLongValueList,
                                data.UShortDataConstantSamplePeriodPoints.ValueRangeMin,
                                data.UShortDataConstantSamplePeriodPoints.ValueRangeMax, chartObject.Brush, 0,
                                numSamplesToRender, transformMatrix, validLines, invalidLines, highlightedLines);
                        }
                    }
                }
            }
            else
            {
                // With no reduced source, Analog and Digital objects draw their raw points over
                // the full list. This is the only call that passes limitInValidLines, so it stays
                // empty on every other path.
                if (chartObject.Type == ChartObjectType.Analog || chartObject.Type == ChartObjectType.Digital)
                {
                    BuildPoints(chartObject, data.DataPoints, data.XLongValues, 0, dataPoints.Count, transformMatrix,
                        validLines, invalidLines,
                        highlightedLines, limitInValidLines);
                }
                else if (chartObject.Type == ChartObjectType.Bus)
                {
                    // Bus objects here read their point, X and Y long lists from chartObject.Data,
                    // with a value range of 0 to 255 and a count taken from data.DataPoints.
                    BuildBusPoints(chartObject.Data.DataPoints,
                        chartObject.Data.XLongValues,
                        chartObject.Data.YLongValues,
                        0,
                        255,
                        chartObject.Brush,
                        0, dataPoints.Count, transformMatrix, validLines, invalidLines,
                        highlightedLines);
                }
            }
        }       
    }
}
