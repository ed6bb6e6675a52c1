/*
 * Draws a chart whose X and Y axes both start out on base-10 logarithmic scaling, rendered only in
 * software into a palette bitmap. RenderToImage drives each pass. It gets grid segments from
 * BuildLinesInsideGrid and BuildLinesOutsideGrid, then, for each visible trace with data, calls
 * BuildLinesTrace, which hands DataPoints to BuildPoints to split them into valid runs and invalid
 * runs. Each list is drawn with its own colour and thickness. Every point goes from data to grid
 * space through Data2GridTransformPoint, which applies the log mapping per axis using StartX/EndX
 * and StartY/EndY, and then to canvas space through the base Grid2CanvasTransformation;
 * Grid2DataTransformPoint inverts the first step. The same transforms place the decade grid lines
 * and their labels and the point marker flags, and they turn a horizontal marker position back
 * into a data value.
 */
namespace Keysight.BenchVue.Common.ChartControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Markup;
    using Keysight.BenchVue.Common.ChartControl.Model;
    using Keysight.BenchVue.Common.TypeSystem;
    using System.Windows.Shapes;
    using System.Diagnostics;

    /// <summary>
    /// Overrides BaseChartComponent hooks for rendering, grid building, line building and
    /// coordinate transforms. The label hooks near the end are overridden with empty bodies, so
    /// base label layout runs only where this class calls base explicitly.
    /// </summary>
    public class CCDFChart : BaseChartComponent
    {
        #region Constructors

        /// <summary>
        /// When true, X positions use a log10 mapping between StartX and EndX instead of the base
        /// linear matrix. The axis range must then be positive, since Math.Log10 of zero is
        /// negative infinity and of a negative number is NaN.
        /// </summary>
        public bool IsXLogarithmic { get; set; }
        /// <summary>
        /// Same as IsXLogarithmic for Y, using StartY and EndY. The Y grid code and
        /// Data2GridTransformPoint read it on every call.
        /// </summary>
        public bool IsYLogarithmic { get; set; }
        /// <summary>
        /// Sets the CCDF defaults: both axes logarithmic, one shared Y axis, left Y labels only,
        /// and pan, zoom and mouse-wheel zoom turned off.
        /// </summary>
        public CCDFChart()
        {
            ChartType = ChartType.CCDF;
            IsXLogarithmic = true;
            IsYLogarithmic = true;
            IsYAxisSameForAllTraces = true;

            IsGridYLabelingEnabled = true;
            IsGridRightYLabelingEnabled = false;

            IsPanEnabled = false;
            IsZoomEnabled = false;
            IsZoomMouseWheelEnabled = false;

            // Specific to CCDF
            ClipPointMarkersToChart = true;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initialize the Chart and reset the marker values.
        /// </summary>
        public override void Initialize()
        {
            // base.Initialize runs first so that the marker values set below overwrite whatever it
            // assigned.
            base.Initialize();

            // Every vertical and horizontal marker is reset to 1. Horizontal markers are also
            // fixed to the grid, while vertical ones are released from it by the last line.
            foreach (MarkerOffset markerOffset in VerticalMarkers.Values)
            {
                markerOffset.Value = 1;
            }

            foreach (MarkerOffset markerOffset in HorizontalMarkers.Values)
            {
                markerOffset.Value = 1;
                markerOffset.HorizontalMarkerFixedToGrid = true;
            }

            AreVerticalMarkersGridFixed = false;
        }

        /// <summary>
        /// Sets the currentRenderMode with the RenderMode based on implementation
        /// </summary>
        protected override void DetermineRenderMode()
        {
            // Always software: RenderToD3d below throws, so RenderToImage is the only path that
            // produces output.
            currentRenderMode = RenderMode.Software;
        }

        /// <summary>
        /// Render to Image
        /// </summary>
        protected override void RenderToImage()
        {
            Color defaultColor = System.Windows.Media.Colors.White;
            BrushConverter bc = new BrushConverter();

            // A missing bitmap creator is an error. A creator that exists but cannot render yet
            // just ends the pass early, leaving chartImage with its previous source.
            if (this.chartBitmapSourceCreator == null) throw new Exception("SW Render is null");
            if (!this.chartBitmapSourceCreator.IsAbleToRender) return;

            // Clearing first means each pass redraws the grid, traces and points from scratch into
            // the same bitmap.
            chartBitmapSourceCreator.Clear();

            byte colorIndex_w;

            // pointColorIndex is only refreshed when point drawing is enabled; otherwise it keeps
            // its earlier value.
            if ( IsDrawPointsEnabled ) {
                pointColorIndex = chartBitmapSourceCreator.GetColorIndex(System.Windows.Media.Colors.Red);
            }
            List<List<Point>> gridLines;

            // Only ChartType.CCDF is drawn; any other value throws before any grid line is drawn.
            if (ChartType != ChartType.CCDF)
            {
                throw new NotImplementedException("Chart type not implemented: " + ChartType);
            }

            // Logarithmic chart scaling needed
            gridLines = BuildLinesInsideGrid();
            colorIndex_w = chartBitmapSourceCreator.GetColorIndex(GetBrushColor(this.GridMinorBrush));
            DrawLinesToBitmap(gridLines, colorIndex_w, 1, 0xFFFFFFFF);

            // Segments outside the plotting grid come from BuildLinesOutsideGrid and use the same
            // minor grid colour.
            gridLines = BuildLinesOutsideGrid();
            colorIndex_w = chartBitmapSourceCreator.GetColorIndex(GetBrushColor(GridMinorBrush));
            DrawLinesToBitmap(gridLines, colorIndex_w, 1, 0xFFFFffff);

            double startX;
            double spanX;

            startX = this.StartX;
            spanX = this.SpanX;

            System.Diagnostics.Stopwatch reorderWatch = new System.Diagnostics.Stopwatch();
            reorderWatch.Start();


            List<List<Point>> lines_iIvalid;
            List<List<Point>> lines_toConnect_w;
            List<List<Point>> lines_iValid;
            List<List<Point>> lines_iHighlighted_w;
            List<List<Point>> lines_iLimitInValid_w;

            if (ChartType != ChartType.CCDF)
            {
                throw new NotImplementedException("Chart type not implemented: " + ChartType);
            }

            // Traces are drawn in SortChartObjectByZIndex order, so where two traces cross, the
            // one drawn later overlaps the earlier one.
            foreach (var lChartObject in SortChartObjectByZIndex())
            {
                if (!lChartObject.IsVisible) continue;
                var lchData = lChartObject.Data;
                if (lchData == null) continue;
                // A trace is skipped only when DataPoints and all three constant-sample-period
                // arrays are null or empty. A trace with only sample-period data passes this check
                // but still gets no lines, because BuildLinesTrace reads DataPoints alone.
                if (((lchData.DataPoints == null) || (lchData.DataPoints.Count <= 0)) &&
                        ((lchData.DoubleDataConstantSamplePeriodPoints == null) || (lchData.DoubleDataConstantSamplePeriodPoints.Length <= 0)) &&
                        ((lchData.ShortDataConstantSamplePeriodPoints == null) || (lchData.ShortDataConstantSamplePeriodPoints.Length <= 0)) &&
                        ((lchData.UShortDataConstantSamplePeriodPoints == null) || (lchData.UShortDataConstantSamplePeriodPoints.Length <= 0)))
                    continue;

                // The out lists map by position: validLines becomes lines_toConnect_w,
                // reductionValidLines becomes lines_iValid and invalidLines becomes lines_iIvalid.
                // The highlighted and limit lists are filled by the call but not drawn in this
                // method.
                BuildLinesTrace( lChartObject,
                        lchData,
                        lChartObject.Transform,
                        out lines_toConnect_w,
                        out lines_iValid,
                        out lines_iIvalid,
                        out lines_iHighlighted_w,
                        out lines_iLimitInValid_w);

                // With this class's BuildLinesTrace the reduction list stays empty, so this block
                // draws something only if a subclass fills it.
                if (lines_iValid.Count > 0)
                {
                    colorIndex_w = this.chartBitmapSourceCreator.GetColorIndex(GetBrushColor(this.reductionMinMaxBrush));
                    // While hit detection is running, a true return from DrawLinesToBitmap records
                    // this trace as clicked. The blocks below can add the same object again.
                    if (DrawLinesToBitmap(lines_iValid, colorIndex_w, 1, 0x0F00F00F) && isHitDetectionInProgress)
                    {
                        clickedChartObjects.Add(lChartObject);
                    }
                }

                int lineThickness;

                // Selected thickness is SelectedThickness minus one if that still exceeds
                // Thickness, otherwise SelectedThickness, truncated to int. Example: Thickness 1
                // and SelectedThickness 3 give 2; Thickness 2 and SelectedThickness 3 give 3,
                // because 2 is not greater than 2.
                if (lChartObject.IsSelected)
                {
                    if ((lChartObject.SelectedThickness - 1) > lChartObject.Thickness)
                    {
                        lineThickness = (int)(lChartObject.SelectedThickness - 1);
                    }
                    else
                    {
                        lineThickness = (int)(lChartObject.SelectedThickness);
                    }
                }
                else
                {
                    lineThickness = (int)lChartObject.Thickness;
                }

                Color drawColor;

                if (lChartObject.IsSelected)
                {
                    // Selected traces get a colour derived from their brush by
                    // CreateSelectedColor.
                    drawColor = this.CreateSelectedColor( lChartObject.Brush ); 
                }
                else
                {
                    // An unselected trace's Brush must be a SolidColorBrush; the explicit cast
                    // throws InvalidCastException for any other brush type.
                    var conv = (SolidColorBrush)lChartObject.Brush;
                    drawColor = conv.Color;
                }

                if (lines_toConnect_w.Count > 0)
                {
                    colorIndex_w = chartBitmapSourceCreator.GetColorIndex( drawColor );
                    // Valid runs use the trace colour, the thickness chosen above and the trace's
                    // own Dash pattern.
                    if (DrawLinesToBitmap(lines_toConnect_w, colorIndex_w, lineThickness, lChartObject.Dash) && isHitDetectionInProgress)
                    {
                        clickedChartObjects.Add(lChartObject);
                    }
                }

                // Invalid runs, which BuildPoints places at the last valid Y level, are always
                // drawn in red at the same thickness. They count as a hit only for traces that are
                // not read-only.
                if (lines_iIvalid.Count > 0) {
                    colorIndex_w = chartBitmapSourceCreator.GetColorIndex(GetBrushColor(Brushes.Red));
                    if (DrawLinesToBitmap(lines_iIvalid, colorIndex_w, lineThickness, 0xFFFFFFFF) && isHitDetectionInProgress && !lChartObject.IsReadOnly) {
                        clickedChartObjects.Add(lChartObject);
                    }
                }
            }

            reorderWatch.Stop();

            // History points are drawn after all traces, and each one picks the left or right axis
            // matrix according to its YAxisType.
            foreach (TrackingPoint lHistoryPoint in HistoryPoints)
            {
                if (lHistoryPoint.IsVisible)
                {
                    Matrix transformHistoryPoint;

                    if (lHistoryPoint.YAxisType == YAxisType.Left)
                    {
                        // This is the base matrix transform. A Matrix is affine, so it cannot
                        // apply the per-axis log10 mapping that Data2CanvasTransformPoint uses for
                        // trace points.
                        transformHistoryPoint = Data2CanvasTransformation(true, 0, 1, null, null);
                    }
                    else 
                    {
                        transformHistoryPoint = DataRight2CanvasTransformation(true, 0, 1, null, null);
                    }

                    RenderHistoryPoint(transformHistoryPoint, lHistoryPoint.Point, lHistoryPoint.Brush);
                }
            }
                
            // Tracking points use the same axis choice and are drawn last, after the history
            // points.
            foreach (TrackingPoint lTrackingPoint in TrackingPoints)
            {
                if (lTrackingPoint.IsVisible)
                {
                    Matrix transform;

                    if (lTrackingPoint.YAxisType == YAxisType.Left)
                    {
                        transform = Data2CanvasTransformation(true, 0, 1, null, null);
                    }
                    else
                    {
                        transform = DataRight2CanvasTransformation(true, 0, 1, null, null);
                    }

                    RenderTrackingPoint(transform, lTrackingPoint.Point, lTrackingPoint.Brush);
                }
            }
            // The palette is generated only after every GetColorIndex call of this pass; the
            // bitmap is then published to chartImage.
            chartBitmapSourceCreator.GeneratePalette();

            WriteableBitmap wrb = chartBitmapSourceCreator.GetBoundedBitmap();
            chartImage.Source = wrb;
        }

        protected override void RenderToD3d()
        {
            // Any attempt to render through Direct3D fails; DetermineRenderMode keeps this path
            // from being chosen.
            throw new NotImplementedException("Hardware rendering not supported by CCDF chart.");
        }

        /// <summary>
        /// Only data.DataPoints feeds the lines. When it is null, no lines are built.
        /// </summary>
        protected override void BuildLinesTrace(ChartObject chartObject, ChartObjectData data, MatrixTransform transformMatrix, out List<List<Point>> validLines,
            out List<List<Point>> reductionValidLines, out List<List<Point>> invalidLines, out List<List<Point>> highlightedLines, out List<List<Point>> limitInValidLines
            )
        {
            List<Point> points = data.DataPoints;
            List<long> xLongValues = data.XLongValues;

            // All five lists are created fresh on every call, so callers can read Count without
            // null checks. Only validLines and invalidLines receive points here.
            validLines = new List<List<Point>>();
            invalidLines = new List<List<Point>>();
            highlightedLines = new List<List<Point>>();

            reductionValidLines = new List<List<Point>>();
            limitInValidLines = new List<List<Point>>();

            double startX;
            double spanX;

            if (chartObject.HorizontalAxisScale == null)
            {
                startX = this.StartX;
                spanX = this.SpanX;
            }
            else
            {
                startX = chartObject.HorizontalAxisScale.Start;
                spanX = chartObject.HorizontalAxisScale.Span;
            }

            // Null DataPoints leaves all lists empty. BuildPoints maps each point itself through
            // Data2CanvasTransformPoint, so transformMatrix does not affect positions here.
            if (points != null)
            {
                BuildPoints(chartObject, data.DataPoints, data.XLongValues, 0, points.Count, transformMatrix, validLines, invalidLines, highlightedLines, limitInValidLines);
            }
        }

        /// <summary>
        /// Splits the points into runs by IsValidMeasurement on Y. Consecutive valid points form
        /// one valid polyline. An invalid run is drawn as a horizontal segment at the Y of the last
        /// valid point and is joined to the next valid point. Example with Y valid, valid, invalid,
        /// valid at points A, B, C, D: valid gets [A, B, (C.X, B.Y)], invalid gets [(C.X, B.Y), D],
        /// and a new valid run starts at [D].
        /// </summary>
        protected override void BuildPoints(ChartObject chartObject, List<Point> points, List<long> xLongValues, int startIndex, int count, MatrixTransform transformMatrix,
            List<List<Point>> validLines, List<List<Point>> invalidLines, List<List<Point>> highlightedLines, List<List<Point>> limitInValidLines)
        {
            // previousPoint holds the canvas position of the last valid point; invalid points
            // reuse its Y.
            Point previousPoint = new Point(0, 0);

            // connectPrevious is false while inside an invalid run, so the next valid point is
            // appended to that run to close the gap.
            bool connectPrevious = true;
            bool isPreviousInValid = false;
            bool isPreviousValid = false;
            // The loop stops at count itself, not at startIndex + count, so count acts as an end
            // index.
            for (int i = startIndex; i < count; ++i)
            {
                Point dataPoint;
                Point canvasPoint;

                // Only double X data is supported; any other XAxisDataType throws
                // NotImplementedException.
                if (XAxisDataType == XAxisDataType.Double)
                {
                    try
                    {
                        dataPoint = points[i];

                        // This transform has the effect of converting the data coordinates to the canvas coordinate
                        canvasPoint = Data2CanvasTransformPoint(dataPoint, true, 0, 0, null, null);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                else
                {
                    throw new NotImplementedException();
                }

                if (i == 0)
                {
                    previousPoint = new Point(canvasPoint.X, EndY);
                }

                // Only the data Y of each point is tested for validity, never X.
                if (IsValidMeasurement(dataPoint.Y))
                {
                    isPreviousInValid = false;

                    // On returning from an invalid run, the valid point ends that run so the red
                    // segment meets the trace.
                    if (!connectPrevious)
                    {
                        invalidLines.Last().Add(canvasPoint);
                    }


                    // The first valid point, or a valid point after an invalid one, starts a new
                    // valid polyline.
                    if (!isPreviousValid)
                    {
                        validLines.Add(new List<Point>());
                        validLines.Last().Add(canvasPoint);

                        isPreviousValid = true;
                        connectPrevious = true;

                        previousPoint = canvasPoint;
                    }
                    else
                    {
                        validLines.Last().Add(canvasPoint);

                        connectPrevious = true;
                        previousPoint = canvasPoint;
                    }
                }
                else
                {
                    // On leaving a valid run, the run is extended horizontally to this X at the
                    // last valid Y, so the trace steps flat up to the invalid region. The single &
                    // evaluates both bool flags, which gives the same result as &&.
                    if (connectPrevious & isPreviousValid)
                    {
                        validLines.Last().Add(new Point(canvasPoint.X, previousPoint.Y));
                    }

                    isPreviousValid = false;

                    // Consecutive invalid points extend one invalid run. Each new point is added
                    // at the same last valid Y, so the run stays horizontal.
                    if (!isPreviousInValid)
                    {
                        invalidLines.Add(new List<Point>());
                        invalidLines.Last().Add(new Point(canvasPoint.X, previousPoint.Y));

                        isPreviousInValid = true;
                        connectPrevious = false;
                    }
                    else
                    {
                        invalidLines.Last().Add(new Point(canvasPoint.X, previousPoint.Y));
                        connectPrevious = false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the grid segments in render coordinates and lays out the axis labels as a side
        /// effect. On a logarithmic axis it makes one line per integer multiple within each decade
        /// and labels the decade starts. On a linear axis it uses the base grid lines and the base
        /// label layout.
        /// </summary>
        protected override List<List<Point>> BuildLinesInsideGrid()
        {
            // Returned array of units (lines) to draw to the renderee
            List<List<Point>> lines_toDraw = new List<List<Point>>() { };

            Line gridLine;
            Point renderSegmentStart;
            Point renderSegmentEnd;

            // Now build the lines needed in the grid, but inside of the canvas
            foreach (TextBlock lXLabelControl in gridBase.XLabels)
            {
                lXLabelControl.Visibility = Visibility.Collapsed;
            }

            if (IsXLogarithmic)
            {
                // First draw the main grid lines, decade tick marks

                // Do not use HorizontalAxisScale as it is not intended for logarithmic scaling, if it is there.

                if (StartX > 0)
                {
                    // Decades start at the power of ten at or below StartX. Example: StartX 2 and
                    // EndX 500 give startExponent 0 and iterations ceil(2.699 - 0) = 3, so
                    // decade_index 0..3 covers 1, 10, 100 and 1000.
                    double startExponent = Math.Log10(StartX);
                    startExponent = Math.Floor(startExponent);

                    int iterations = (int)Math.Ceiling(Math.Log10(EndX) - startExponent);

                    Dictionary<int, GridLabelDrawInfo> labelDrawInfo = new Dictionary<int, GridLabelDrawInfo>();
                    int labelOn = 0;

                    // stepTotal is the canvas width available for labels; stepCurrent adds up the
                    // widths of the labels handled so far.
                    double stepTotal = mainCanvas.ActualWidth;
                    double stepCurrent = 0.0;

                    double labelPadding = 4;

                    for (int decade_index = 0; decade_index <= iterations; ++decade_index)
                    {
                        // Generate the decade start coordinate
                        double decadeStart;
                        decadeStart = Math.Pow(10, startExponent + decade_index);

                        // Generate all 10 decade points
                        for (int x_jiter = 0; x_jiter < 10; ++x_jiter)
                        {
                            // Coordinate in the graph data - no offset applied, or scaling to grid coordinates
                            double xPositionInDataSpace = decadeStart + decadeStart * (x_jiter);

                            // xPositionInDataSpace runs through decadeStart × 1 to × 10, for
                            // example 10, 20, … 100 when decadeStart is 10. Y is fixed at 1, which
                            // is positive, so the log Y mapping stays finite; only the X result is
                            // used.
                            Point p = new Point(xPositionInDataSpace, 1);

                            p = Data2GridTransformPoint(p, 0, 0, null, null);
                            // Multiples outside the grid are dropped, for example 1 when StartX is
                            // 2, or 2000 when EndX is 500. A dropped decade start also gets no
                            // label.
                            if (p.X < gridBase.StartX || p.X > gridBase.EndX) continue;

                            List<Point> lLine_w;

                            // Generate the line coordinates
                            lLine_w = new List<Point>();
                            // Each line spans the full grid height at p.X and is mapped by
                            // shapeTransform into the coordinates that RenderToImage passes to
                            // DrawLinesToBitmap.
                            renderSegmentStart = new Point(p.X, gridBase.StartY);
                            renderSegmentStart = shapeTransform.Transform(renderSegmentStart);
                            lLine_w.Add(renderSegmentStart);
                            renderSegmentEnd = new Point(p.X, gridBase.EndY);
                            renderSegmentEnd = shapeTransform.Transform(renderSegmentEnd);
                            lLine_w.Add(renderSegmentEnd);

                            // ...and add it to the array of lines to be drawn
                            lines_toDraw.Add(lLine_w);

                            // Handle Grid Labels
                            if (x_jiter == 0)
                            {
                                // Render the Grid Label -If needed
                                GridLabelDrawInfo lGridLabelDrawInfo = new GridLabelDrawInfo();
                                // labelOn advances before the XLabels index check, so decade
                                // labels take XLabels[1], [2] and so on. Decades beyond the
                                // available TextBlocks get no label.
                                labelDrawInfo.Add(labelOn, lGridLabelDrawInfo);
                                labelOn++;

                                // Only decade starts (x_jiter 0) are labelled; XLabelRound formats
                                // the value.
                                string label = XLabelRound(xPositionInDataSpace, null);

                                if (gridBase.XLabels.Count > labelOn)
                                {
                                    TextBlock textBlock = gridBase.XLabels[labelOn];
                                    textBlock.Text = label;

                                    FormattedText formattedText = new FormattedText(textBlock.Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                        new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch), textBlock.FontSize, textBlock.Foreground);

                                    // Width adds 4 units of padding on each side, while Left
                                    // centres the bare text on the line.
                                    lGridLabelDrawInfo.Width = formattedText.Width + (labelPadding * 2);
                                    lGridLabelDrawInfo.WidthText = formattedText.Width;
                                    lGridLabelDrawInfo.Left = renderSegmentStart.X - ((lGridLabelDrawInfo.WidthText) / 2);

                                    // A label that runs off the left edge is pulled back to start
                                    // at -min(10, Width/4). Example: Width 40 gives Left -10;
                                    // Width 20 gives -5.
                                    if (lGridLabelDrawInfo.Left < 0)
                                    {
                                        lGridLabelDrawInfo.Left = -(Math.Min(10, (lGridLabelDrawInfo.Width / 4)));
                                    }
                                    if (lGridLabelDrawInfo.Right > stepTotal)
                                    {
                                        lGridLabelDrawInfo.Left = stepTotal - lGridLabelDrawInfo.Width + (Math.Min(10, (lGridLabelDrawInfo.Width / 4)));
                                    }
                                    // Labels are shown only while the running total of their
                                    // padded widths fits the canvas width. Example: with width 300
                                    // and labels 40 wide, the first 7 are shown (280) and the 8th
                                    // is hidden (320). stepCurrent grows even for hidden labels,
                                    // so every later label stays hidden too.
                                    if ((lGridLabelDrawInfo.Width + stepCurrent) <= stepTotal)
                                    {
                                        lGridLabelDrawInfo.IsVisible = true;
                                    }
                                    stepCurrent = stepCurrent + lGridLabelDrawInfo.Width;

                                    if (lGridLabelDrawInfo.IsVisible)
                                    {
                                        Canvas.SetLeft(textBlock, lGridLabelDrawInfo.Left);
                                        textBlock.Visibility = Visibility.Visible;
                                        textBlock.Foreground = this.XGridLabelsBrush;
                                    }
                                    else
                                    {
                                        textBlock.Visibility = Visibility.Hidden;
                                    }

                                }
                            }
                        }
                    }
                }

                gridBase.XLabel.Text = XAxisText;
                gridBase.XLabel.FontSize = 12;
                gridBase.XLabel.Foreground = this.XLabelBrush;

                // Position the x-label of the diagram in the center of the canvas at the bottom
                Point lTextSize = GetTextSize(gridBase.XLabel);
                // The axis title is centred horizontally in bottomCanvas and placed 6 units below
                // its vertical middle.
                Canvas.SetTop(gridBase.XLabel, (((bottomCanvas.ActualHeight / 2) - (lTextSize.Y / 2)) + 6));
                
                Canvas.SetLeft(gridBase.XLabel, ((bottomCanvas.ActualWidth / 2) - (lTextSize.X / 2)));
                gridBase.XLabel.Visibility = IsGridXLabelingEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                // Linear X reuses the base grid's XDataLines, skipping the first and last, and
                // lets the base class lay out the X labels.
                List<Line> gridLinesX = gridBase.XDataLines;

                for (int n = 1; n < gridLinesX.Count - 1; ++n)
                {
                    lines_toDraw.Add(new List<Point>());

                    gridLine = gridLinesX[n];

                    // Grid lines x1 and y1 represent the line ends in grid coordinates as define by grid Max/Min XYValues
                    renderSegmentStart = new Point(gridLine.X1, gridLine.Y1);
                    renderSegmentEnd = new Point(gridLine.X2, gridLine.Y2);

                    renderSegmentStart = shapeTransform.Transform(renderSegmentStart);
                    renderSegmentEnd = shapeTransform.Transform(renderSegmentEnd);

                    // ...and add it to the array of lines to be drawn
                    lines_toDraw.Last().Add(renderSegmentStart);
                    lines_toDraw.Last().Add(renderSegmentEnd);
                }

                // The base. qualifier matters: this class overrides RenderXGridLabels with an
                // empty body, so an unqualified call would place no labels.
                base.RenderXGridLabels(gridBase);
            }

            // Y labels are collapsed first for the same reason as the X labels.
            foreach (TextBlock lYLabelControl in gridBase.YLabels)
            {
                lYLabelControl.Visibility = Visibility.Collapsed;
            }

            ///////////////
            /// Y Grid
            /// 
            if (IsYLogarithmic)
            {
                // First draw the main grid lines, decade tick marks

                if (StartY > 0)
                {
                    // Same decade scheme as X, applied to StartY..EndY and run only when StartY is
                    // positive. Example: StartY 0.001 and EndY 1 give startExponent -3 and
                    // iterations ceil(0 + 3) = 3, so the decades 1, 0.1, 0.01 and 0.001 are
                    // visited from the top down.
                    double startExponent = Math.Log10(StartY);
                    startExponent = Math.Floor(startExponent);

                    int iterations = (int)Math.Ceiling(Math.Log10(EndY) - startExponent);

                    Dictionary<int, GridLabelDrawInfo> labelDrawInfo = new Dictionary<int, GridLabelDrawInfo>();
                    // Labels are assigned from the last YLabels index downward while decades run
                    // from largest to smallest, so the highest decade takes the highest index.
                    int labelOn = gridBase.YLabels.Count - 1;

                    // stepTotal is the canvas height, and stepCurrent sums the label text heights.
                    double stepTotal = mainCanvas.ActualHeight;
                    double stepCurrent = 0.0;

                    double labelPaddingY = 4;
                    bool isFirstLabel = true;

                    // Render these labels, but in the revers order...
                    for (int decade_index = iterations; decade_index >= 0; --decade_index)
                    {

                        // Generate the decade start coordinate
                        double decadeStart;
                        decadeStart = Math.Pow(10, startExponent + decade_index);

                        // Generate all 10 decade points
                        for (int y_jiter = 0; y_jiter < 10; ++y_jiter)
                        {
                            // Coordinate in the graph data - no offset applied, or scaling to grid coordinates
                            double yPositionInDataSpace = decadeStart + decadeStart * (y_jiter);

                            Point p = new Point(1, yPositionInDataSpace);

                            p = Data2GridTransformPoint(p, 0, 0, null, null);
                            // Multiples outside gridBase.StartY..EndY are skipped. As on X, a
                            // skipped decade start gets no label and does not move labelOn.
                            if (p.Y < gridBase.StartY || p.Y > gridBase.EndY) continue;

                            List<Point> lLine_w;

                            // Generate the line coordinates
                            lLine_w = new List<Point>();
                            // Each horizontal line spans the full grid width at p.Y.
                            renderSegmentStart = new Point(gridBase.StartX, p.Y);
                            renderSegmentStart = shapeTransform.Transform(renderSegmentStart);
                            lLine_w.Add(renderSegmentStart);
                            renderSegmentEnd = new Point(gridBase.EndX, p.Y);
                            renderSegmentEnd = shapeTransform.Transform(renderSegmentEnd);
                            lLine_w.Add(renderSegmentEnd);

                            // ...and add it to the array of lines to be drawn
                            lines_toDraw.Add(lLine_w);

                            // Handle Grid Labels - Render the Grid Label -If needed
                            if (y_jiter == 0)
                            {
                                Point subGrid = new Point(gridBase.StartX, p.Y);

                                // The label's vertical position comes from a grid-to-canvas
                                // mapping without DPI scaling.
                                Point canvasY = Grid2CanvasTransformPoint(subGrid, false);

                                GridLabelDrawInfo lGridLabelDrawInfo = new GridLabelDrawInfo();
                                labelDrawInfo.Add(labelOn, lGridLabelDrawInfo);

                                string label = XLabelRound(yPositionInDataSpace, null);

                                // Once labelOn drops below zero, the remaining decades get lines
                                // but no label, though a dictionary entry is still added under
                                // that negative key.
                                if (labelOn >= 0)
                                {
                                    TextBlock textBlock = gridBase.YLabels[labelOn];
                                    textBlock.Text = (label);

                                    // The first label is measured with an extra "g" appended, and
                                    // its baseline is added once to stepTotal, which enlarges the
                                    // height budget for all the labels.
                                    FormattedText formattedText = new FormattedText(textBlock.Text + (isFirstLabel ? "g" : ""), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                        new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch), textBlock.FontSize, textBlock.Foreground);

                                    double baseline = formattedText.Baseline;
                                    if (isFirstLabel)
                                    {
                                        stepTotal += baseline;
                                        isFirstLabel = false;
                                    }

                                    // Heights are divided by DpiYScale. Height adds 4 units of
                                    // padding above and below, while HeightText is the baseline
                                    // alone.
                                    lGridLabelDrawInfo.Height = (baseline + (labelPaddingY * 2)) / DpiYScale;
                                    
                                    // The vertical display size of the label
                                    lGridLabelDrawInfo.HeightText = baseline / DpiYScale;

                                    // Centres the text on the line's canvas Y. A label that would
                                    // start above the top edge is moved to -min(10, Height/4).
                                    lGridLabelDrawInfo.Top = canvasY.Y - (lGridLabelDrawInfo.HeightText / 2);
                                    if (lGridLabelDrawInfo.Top < 0)
                                    {
                                        lGridLabelDrawInfo.Top = -(Math.Min(10, (lGridLabelDrawInfo.Height / 4)));
                                    }
                                    if (lGridLabelDrawInfo.Bottom > stepTotal)
                                    {
                                        lGridLabelDrawInfo.Left = stepTotal - lGridLabelDrawInfo.Width + (Math.Min(10, (lGridLabelDrawInfo.Height / 4)));
                                    }

                                    // Visibility uses a running sum of HeightText against
                                    // stepTotal, the same budget scheme as the X labels, so once
                                    // the sum passes the budget every later label is hidden.
                                    if ((lGridLabelDrawInfo.HeightText + stepCurrent) <= stepTotal)
                                    {
                                        lGridLabelDrawInfo.IsVisible = true;
                                    }

                                    stepCurrent = stepCurrent + lGridLabelDrawInfo.HeightText;

                                    if (lGridLabelDrawInfo.IsVisible)
                                    {
                                        Canvas.SetTop(textBlock, lGridLabelDrawInfo.Top);
                                        textBlock.Visibility = Visibility.Visible;
                                        textBlock.Foreground = this.YGridLabelsBrush;
                                    }
                                    else
                                    {
                                        textBlock.Visibility = Visibility.Hidden;
                                    }
                                }

                                // labelOn moves down one TextBlock for every decade start that
                                // reaches this point, whether or not a label was shown.
                                labelOn--;
                            }
                        }
                    }
                }

                gridBase.YLabel.FontSize = 12;
                gridBase.YLabel.Text = YAxisText;
                gridBase.YLabel.Foreground = YLabelBrush;

                // Determine the label size for positioning
                Point lTextSizeY = GetTextSize(gridBase.YLabel);
                // The Y axis title sits above the canvas top by its own height plus 7 units, at
                // the left edge.
                Canvas.SetTop(gridBase.YLabel, -(lTextSizeY.Y) - 7 /*1 x text height, plus a few pixels up*/);
                Canvas.SetLeft(gridBase.YLabel, 0);
                gridBase.YLabel.Visibility = IsGridYLabelingEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
            else // Non-logarithmic scaling, do the existing thing
            {

                // Linear Y reuses the base YDataLines minus the first and last, makes every Y
                // label visible and then calls the base label layout.
                List<Line> gridLinesY = gridBase.YDataLines;

                for (int pull = 1; pull < gridLinesY.Count - 1; ++pull)
                {
                    lines_toDraw.Add(new List<Point>());

                    gridLine = gridLinesY[pull];

                    // Grid lines x1 and y1 represent the line ends in grid coordinates as define by grid Max/Min XYValues
                    renderSegmentStart = new Point(gridLine.X1, gridLine.Y1);
                    renderSegmentEnd = new Point(gridLine.X2, gridLine.Y2);

                    renderSegmentStart = shapeTransform.Transform(renderSegmentStart);
                    renderSegmentEnd = shapeTransform.Transform(renderSegmentEnd);

                    // ...and add it to the array of lines to be drawn
                    lines_toDraw.Last().Add(renderSegmentStart);
                    lines_toDraw.Last().Add(renderSegmentEnd);
                }

                foreach (TextBlock lYLabelControl in gridBase.YLabels)
                {
                    lYLabelControl.Visibility = Visibility.Visible;
                }

                // The base. qualifier is needed because RenderYGridLabels is empty in this class.
                base.RenderYGridLabels(gridBase);
            }
            return lines_toDraw;
        }

        /// <summary>
        /// Empty, so a virtual call to this hook draws nothing; Y labels are laid out in
        /// BuildLinesInsideGrid instead.
        /// </summary>
        protected override void RenderYGridLabels( GridBase gridBase )
        {
            
        }

        /// <summary>
        /// Empty, so no right-axis labels are drawn, in line with IsGridRightYLabelingEnabled being
        /// set to false in the constructor.
        /// </summary>
        protected override void RenderYRightGridLabels( GridBase gridBase )
        {
            
        }

        /// <summary>
        /// Draw the X grid labels
        /// </summary>
        /// <param name="gridBase"></param>
        protected override void RenderXGridLabels( GridBase gridBase )
        {
            
        }

        #endregion

        #region Override Point Maker

        /// <summary>
        /// Places each point marker flag on its trace for the current X range. Flags of hidden or
        /// near-empty traces are hidden and flags outside StartX..EndX are collapsed. Otherwise the
        /// flag is centred on a data value found through the reduced data when present, or else
        /// through DataPoints, and the marker's YValue is updated to match.
        /// </summary>
        public override void RenderPointMarkers()
        {
            PointMarkerFlag lpointMarkerFlag;
            Point currentCanvasCoordinate = new Point();

            foreach (PointMarker lPointMarker in PointMarkers.PointMarkers)
            {
                lpointMarkerFlag = mapPointMarker2PMFlag[lPointMarker];

                // A flag is hidden when its trace is invisible or lacks data. With DataPoints
                // null, the test is whether the reduced array is null; otherwise DataPoints must
                // hold at least 2 points.
                if (lPointMarker.Trace != null && (!lPointMarker.Trace.IsVisible ||
                    (lPointMarker.Trace.Data.DataPoints == null ? lPointMarker.Trace.Data.DoubleDataConstantSamplePeriodPoints == null : lPointMarker.Trace.Data.DataPoints.Count <= 1)))
                {
                    lpointMarkerFlag.Visibility = Visibility.Hidden;
                    continue;
                }

                // Only markers whose XValue lies in StartX..EndX, inclusive, are placed.
                if ((lPointMarker.XValue >= StartX) && (lPointMarker.XValue <= EndX))
                {
                    lpointMarkerFlag.Visibility = lPointMarker.PMVisibility;
                    bool isPlaced = false;

                    if (lPointMarker.Trace != null)
                    {
                        ChartObject lChartObject = lPointMarker.Trace;                      
                        var lDataRP = lChartObject.Data.DoubleDataConstantSamplePeriodPoints;
                        int index;
                        if (lDataRP != null)
                        {
                            double[] lYValues;
                            // Reduced data supplies Y from the Avg array when present, otherwise
                            // from Max.
                            if (lChartObject.Data.DoubleDataConstantSamplePeriodPoints.Avg != null)
                            {
                                lYValues = lChartObject.Data.DoubleDataConstantSamplePeriodPoints.Avg;
                            }
                            else
                            {
                                lYValues = lChartObject.Data.DoubleDataConstantSamplePeriodPoints.Max;
                            }

                            // A negative index means no reduced sample was found for XValue, and
                            // the fallback placement below is then tried.
                            index = DataUtilities.Instance.GetReducedPointsIndex(lDataRP, lPointMarker.XValue);
                            if (index >= 0)
                            {
                                // The flag keeps the marker's own XValue; only Y comes from the
                                // data.
                                Point lDataPoint = new Point(lPointMarker.XValue, lYValues[index]);
                                if (lChartObject.YAxisType == YAxisType.Left)
                                {
                                    // Left-axis traces use the left transform and all others use
                                    // the right one, both with the trace's vertical offset and
                                    // scale.
                                    currentCanvasCoordinate = Data2CanvasTransformPoint(lDataPoint, false, lChartObject.VerticalControl.Value, lChartObject.VerticalScale, null, null);
                                }
                                else
                                {
                                    currentCanvasCoordinate = DataRight2CanvasTransformPoint(lDataPoint, false, lChartObject.VerticalControl.Value, lChartObject.VerticalScale, null, null);
                                }

                                Canvas.SetLeft(lpointMarkerFlag, currentCanvasCoordinate.X - (lpointMarkerFlag.Width / 2));
                                Canvas.SetTop(lpointMarkerFlag, currentCanvasCoordinate.Y - (lpointMarkerFlag.Height / 2));
                                isPlaced = true;

                                lPointMarker.YValue = lDataPoint.Y;
                            }
                        }
                        // Without reduced data, use the data points
                        else 
                        {
                            index = DataUtilities.Instance.GetDataPointsIndexforPM(lPointMarker.Trace.Data.DataPoints, lPointMarker.XValue);
                            if (index >= 0)
                            {
                                // In this branch the flag snaps to the found data point's X as
                                // well as its Y.
                                Point lDataPoint = new Point(lPointMarker.Trace.Data.DataPoints[index].X, lPointMarker.Trace.Data.DataPoints[index].Y);
                                if (lChartObject.YAxisType == YAxisType.Left)
                                {
                                    currentCanvasCoordinate = Data2CanvasTransformPoint(lDataPoint, false, lChartObject.VerticalControl.Value, lChartObject.VerticalScale, null, null);
                                }
                                else
                                {
                                    currentCanvasCoordinate = DataRight2CanvasTransformPoint(lDataPoint, false, lChartObject.VerticalControl.Value, lChartObject.VerticalScale, null, null);
                                }

                                // MinX flags are shifted 5 units to the right of centre.
                                if (lpointMarkerFlag.Type == enumPointMarkerType.MinX)
                                {
                                    Canvas.SetLeft(lpointMarkerFlag, currentCanvasCoordinate.X - (lpointMarkerFlag.Width / 2) + 5);
                                    Canvas.SetTop(lpointMarkerFlag, currentCanvasCoordinate.Y - (lpointMarkerFlag.Height / 2) + 0);
                                    isPlaced = true;
                                }
                                else
                                {
                                    Canvas.SetLeft(lpointMarkerFlag, currentCanvasCoordinate.X - (lpointMarkerFlag.Width / 2));
                                    Canvas.SetTop(lpointMarkerFlag, currentCanvasCoordinate.Y - (lpointMarkerFlag.Height / 2));
                                    isPlaced = true;
                                }

                                lPointMarker.YValue = lDataPoint.Y;
                            }
                        }

                        // When no index was found, a position at data Y = 0 is computed for the
                        // fallback placement.
                        if (index < 0)
                        {
                            currentCanvasCoordinate = Data2CanvasTransformPoint(new Point(lPointMarker.XValue, 0), false, 0, 1, null, null);
                        }
                    }
                    else
                    {
                        currentCanvasCoordinate = Data2CanvasTransformPoint(new Point(lPointMarker.XValue, 0), 
                            false, 0, 1, null, null);
                    }

                    // The fallback moves the flag only if both coordinates pass IsRealNumber. On a
                    // logarithmic Y axis, data Y = 0 goes through log10(0), which is negative
                    // infinity.
                    if (!isPlaced && IsRealNumber(currentCanvasCoordinate.Y) && IsRealNumber(currentCanvasCoordinate.X))
                    {
                        if (lpointMarkerFlag.Type == enumPointMarkerType.MinX)
                        {
                            Canvas.SetLeft(lpointMarkerFlag, currentCanvasCoordinate.X - (lpointMarkerFlag.Width / 2) + 5);
                            Canvas.SetTop(lpointMarkerFlag, currentCanvasCoordinate.Y - (lpointMarkerFlag.Height / 2) + 0);
                        }
                        else
                        {
                            Canvas.SetLeft(lpointMarkerFlag, currentCanvasCoordinate.X - (lpointMarkerFlag.Width / 2));
                            Canvas.SetTop(lpointMarkerFlag, currentCanvasCoordinate.Y - (lpointMarkerFlag.Height / 2));
                        }

                        currentCanvasCoordinate.Y = mainCanvas.ActualHeight - 2;
                    }
                }
                else
                {
                    lpointMarkerFlag.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region Transformation Helper Functions

        /// <summary>
        /// Convert data point to grid point
        /// </summary>
        /// <param name="p">data point</param>
        /// <param name="verticalOffset">to further transform the point in the vertical direction</param>
        /// <param name="verticalScale">to further transform the point in the vertical direction</param>
        /// <param name="horizontalAxisScale">horizontal axis scale</param>
        /// <param name="horizontalAxisScaleLong">horizontal axis long scale</param>
        /// <returns>transformed point in grided space</returns>
        protected override Point Data2GridTransformPoint(Point p, double verticalOffset, double verticalScale,
            AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Point returnPoint = new Point();
            Point unscaledTransformPoint = new Point();
            // The base linear matrix is computed only when at least one axis is linear. With both
            // axes logarithmic it is skipped, and verticalOffset, verticalScale and the axis
            // scales have no effect.
            if (!IsXLogarithmic || !IsYLogarithmic)
            {
                unscaledTransformPoint = Data2GridTransformation(verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong).Transform(p);
            }

            if (IsXLogarithmic)
            {
                // Log mapping: the fraction of the log10 distance from StartX to EndX, times the
                // grid span. Example: StartX 1, EndX 1000, gridBase.StartX 0, SpanX 300 and p.X 10
                // give (1 - 0) / (3 - 0) × 300 = 100. A p.X at or below zero gives a non-finite
                // result.
                returnPoint.X = (gridBase.StartX + ((Math.Log10(p.X) - Math.Log10(StartX)) / (Math.Log10(EndX) - Math.Log10(StartX)) * gridBase.SpanX));
            }
            else
            {
                returnPoint.X = unscaledTransformPoint.X;
            }

            if (IsYLogarithmic)
            {
                // Same formula for Y, using StartY, EndY and gridBase.SpanY.
                returnPoint.Y = (gridBase.StartY + ((Math.Log10(p.Y) - Math.Log10(StartY)) / (Math.Log10(EndY) - Math.Log10(StartY)) * gridBase.SpanY));
            }
            else
            {
                returnPoint.Y = unscaledTransformPoint.Y;
            }

            return returnPoint;
        }

        /// <summary>
        /// Convert grid point to data point
        /// </summary>
        /// <param name="p">grid point</param>
        /// <param name="verticalOffset">to further transform the point in the vertical direction</param>
        /// <param name="verticalScale">to further transform the point in the vertical direction</param>
        /// <param name="horizontalAxisScale">horizontal axis scale</param>
        /// <param name="horizontalAxisScaleLong">horizontal axis long scale</param>
        /// <returns>transformed point in data space</returns>
        protected override Point Grid2DataTransformPoint(Point p, double verticalOffset, double verticalScale,
            AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Point returnPoint = new Point();
            Point unscaledTransformPoint = new Point();
            // Inverse of Data2GridTransformPoint; the linear matrix is again used only for a
            // linear axis.
            if (!IsXLogarithmic || !IsYLogarithmic)
            {
                unscaledTransformPoint = Grid2DataTransformation(verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong).Transform(p);
            }

            if (IsXLogarithmic)
            {
                // Example with the numbers above: grid X 100 gives 10^(100 × 3 / 300 + 0) = 10.
                returnPoint.X = Math.Pow(10, ((p.X - gridBase.StartX) * (Math.Log10(EndX) - Math.Log10(StartX)) / gridBase.SpanX) + Math.Log10(StartX));
            }
            else
            {
                returnPoint.X = unscaledTransformPoint.X;
            }

            if (IsYLogarithmic)
            {
                // Same inverse for Y, which needs StartY and EndY positive for the logs to be
                // finite.
                returnPoint.Y = Math.Pow(10, ((p.Y - gridBase.StartY) * (Math.Log10(EndY) - Math.Log10(StartY)) / gridBase.SpanY) + Math.Log10(StartY));
            }
            else
            {
                returnPoint.Y = unscaledTransformPoint.Y;
            }

            return returnPoint;
        }

        /// <summary>
        /// Transform a data point into canvas space
        /// </summary>
        /// <param name="p">grid point</param>
        /// <param name="doDPIScale">if to scale according to DPI</param>
        /// <param name="verticalOffset">to further transform the point in the vertical direction</param>
        /// <param name="verticalScale">to further transform the point in the vertical direction</param>
        /// <param name="horizontalAxisScale">horizontal axis scale</param>
        /// <param name="horizontalAxisScaleLong">horizontal axis long scale</param>
        /// <returns>transformed point in canvas space</returns>
        protected override Point Data2CanvasTransformPoint(Point p, bool doDPIScale, double verticalOffset, double verticalScale,
            AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            // Two steps: the per-axis log or linear mapping to grid space, then the base
            // grid-to-canvas matrix, optionally DPI scaled.
            Point gridPoint = Data2GridTransformPoint(p, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            Matrix t = Grid2CanvasTransformation(doDPIScale);
            return t.Transform(gridPoint);
        }

        /// <summary>
        /// Transform a canvas point to the data point
        /// </summary>
        /// <param name="p">canvas point</param>
        /// <param name="doDPIScale">if to scale according to DPI</param>
        /// <param name="verticalOffset">to further transform the point in the vertical direction</param>
        /// <param name="verticalScale">to further transform the point in the vertical direction</param>
        /// <param name="horizontalAxisScale">horizontal axis scale</param>
        /// <param name="horizontalAxisScaleLong">horizontal axis long scale</param>
        /// <returns></returns>
        protected override Point Canvas2DataTransformPoint(Point p, bool doDPIScale, double verticalOffset, double verticalScale,
            AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            // Reverses Data2CanvasTransformPoint: canvas to grid by matrix first, then grid to
            // data by the log-aware inverse.
            Matrix t = Canvas2GridTransformation(doDPIScale);
            Point val = t.Transform(p);
            return Grid2DataTransformPoint(val, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
        }

        #endregion

        #region Verification Utility Functions

        /// <summary>
        /// Verify the X value for a CCDF, considering constraints based on the scales represented.
        /// </summary>
        /// <param name="x"></param>
        protected void VerifyCCDFXValue(double x)
        {
            // Rejects non-positive X only while the X axis is logarithmic; a linear axis accepts
            // any value.
            if (IsXLogarithmic && x <= 0)
            {
                throw new Exception("X value connect be less than or equal to 0 on a logarithmic axis.");
            }
        }

        /// <summary>
        /// Verify the Y value for a CCDF, considering constraints based on the scales represented.
        /// </summary>
        /// <param name="y"></param>
        protected void VerifyCCDFYValue(double y)
        {
            // Y counterpart of VerifyCCDFXValue, keyed on IsYLogarithmic.
            if (IsYLogarithmic && y <= 0)
            {
                throw new Exception("Y value connect be less than or equal to 0 on a logarithmic axis.");
            }
        }

        /// <summary>
        /// Verify the X and Y values for a CCDF, considering constraints based on the scales represented.
        /// </summary>
        /// <param name="p"></param>
        protected void VerifyCCDFPoint(Point p)
        {
            // X is checked before Y, so a point that fails on both axes reports the X message.
            VerifyCCDFXValue(p.X);
            VerifyCCDFYValue(p.Y);
        }

        #endregion

        /// <summary>
        /// Converts the horizontal marker's grid position to a data Y through
        /// Grid2DataTransformPoint. With a log Y axis, the offset and scale arguments are not used.
        /// Example: StartY 0.0001, EndY 1, gridBase.StartY 0, SpanY 400 and GridValue 100 give
        /// 10^(100 × 4 / 400 - 4) = 0.001.
        /// </summary>
        public override double GetTraceValueAtHorizontalMarker(ChartObject chartObject, string key)
        {
            MarkerOffset lControl = HorizontalMarkers[key];
            return Grid2DataTransformPoint(new Point(0, lControl.GridValue), this.StartY, VerticalScale).Y;
        }
    }
}
