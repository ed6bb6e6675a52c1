/*
 * Draws one chart frame and then lays out the WPF widgets around it. RenderToD3d clears the
 * hardware renderer held in direct3Drender and adds grid lines. For XY and Line charts it then
 * adds each visible chart object's trace, in Z-index order, plus history and tracking points, and
 * finally raises the renderer's dirty flag. RenderChildControls places labels, trigger and offset
 * widgets, reference buttons, location bar, selection border and tooltips against the current
 * mainCanvas size, pinning off-chart widgets to an edge. When every data point is to be shown, it
 * rebuilds the ellipses kept in DataPointForChartObjects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.ChartControl
{
    public abstract partial class BaseChartComponent : UserControl
    {
        protected virtual void RenderToD3d()
        {
            Color textColor = System.Windows.Media.Colors.White;
            BrushConverter brushConverter = new BrushConverter();

            // RenderToD3d requires the renderer to exist; with none, it stops here before anything
            // is cleared.
            if (direct3Drender == null)
            {
                throw new Exception("HW render is null");
            }

            // Everything from the previous frame is dropped, so each call must add the whole scene
            // again: grid, traces and points.
            direct3Drender.Clear();

            // The grid and reduction brushes are cast to SolidColorBrush, so any other brush type
            // throws an InvalidCastException here.
            gridMajorColor = ColorToUInt(((SolidColorBrush)GridMajorBrush).Color);
            gridMinorColor = ColorToUInt(((SolidColorBrush)GridMinorBrush).Color);
            pointsColor = ColorToUInt(Brushes.Red.Color);
            invalidColor = ColorToUInt(Brushes.Red.Color);
            reductionMinMaxColor = ColorToUInt(((SolidColorBrush)reductionMinMaxBrush).Color);

            // prepare grid

            uint tempColor;
            List<List<Point>> drawlines = BuildLinesInsideGrid();

            // Grid lines are tagged with -1 instead of a chart object's hash code. The inner grid
            // and the optional cross use the major colour at width 1.0, and the outer grid uses
            // the minor colour at width 2.0.
            direct3Drender.AddLines(-1, drawlines, gridMajorColor, 1.0, false);
            if (IsGridCrossEnabled)
            {
                drawlines = BuildLinesGridCross();
                direct3Drender.AddLines(-1, drawlines, gridMajorColor, 1.0, false);
            }

            drawlines = BuildLinesOutsideGrid();
            direct3Drender.AddLines(-1, drawlines, gridMinorColor, 2.0, false);

            // prepare chart

            List<List<Point>> linesGraph;
            List<List<Point>> linesInvalid;
            List<List<Point>> jpLinesReductionBar;
            List<List<Point>> jpLinesReductionHor;
            List<List<Point>> linesReductionMinMax;

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Only XY and Line charts have a hardware path. The two branches differ only in how
            // thickness and colour are chosen.
            if (this.ChartType == Common.ChartControl.ChartType.XY)
            {
                // Objects come back sorted by ascending ZIndex, so lower Z-index traces are added
                // to the renderer first.
                foreach (ChartObject chartObject in SortChartObjectByZIndex())
                {
                    if (chartObject.IsVisible)
                    {
                        ChartObjectData chartObjectData = chartObject.Data;
                        if (chartObjectData != null)
                        {
                            // A trace is built only when at least one of the four data sources
                            // (point list, or double, short or ushort constant-period arrays) is
                            // non-null and non-empty; other objects are skipped silently.
                            if ((chartObjectData.DataPoints != null && chartObjectData.DataPoints.Count > 0) || (chartObjectData.DoubleDataConstantSamplePeriodPoints != null && chartObjectData.DoubleDataConstantSamplePeriodPoints.Length > 0) || (chartObjectData.ShortDataConstantSamplePeriodPoints != null && chartObjectData.ShortDataConstantSamplePeriodPoints.Length > 0) || (chartObjectData.UShortDataConstantSamplePeriodPoints != null && chartObjectData.UShortDataConstantSamplePeriodPoints.Length > 0))
                            {
                                BuildLinesTrace(chartObject, chartObjectData, chartObject.Transform, out linesGraph, out linesReductionMinMax, out linesInvalid, out jpLinesReductionBar, out jpLinesReductionHor);

                                // The min/max reduction polylines are merged into a single point
                                // list and passed in one AddLines call, tagged with the object's
                                // hash code, in the fixed reduction colour at width 1.0.
                                if (linesReductionMinMax.Count > 0)
                                {
                                    List<Point> temporaryLines = new List<Point>();

                                    foreach (List<Point> val in linesReductionMinMax)
                                    {
                                        temporaryLines.AddRange(val);
                                    }

                                    direct3Drender.AddLines(chartObject.GetHashCode(), new List<List<Point>>() { temporaryLines }, reductionMinMaxColor, 1.0, true);
                                }

                                // A selected XY trace is drawn 2 px thicker than its
                                // SelectedThickness, so a SelectedThickness of 1.0 gives 3.0. Its
                                // colour is blended toward white by CreateSelectedColor.
                                double thickness = chartObject.IsSelected ? chartObject.SelectedThickness + 2.0 : chartObject.Thickness;
                                Color color = chartObject.IsSelected ? CreateSelectedColor(chartObject.Brush) : ((SolidColorBrush)chartObject.Brush).Color;

                                if (linesGraph.Count > 0)
                                {
                                    tempColor = ColorToUInt(color);
                                    direct3Drender.AddLines(chartObject.GetHashCode(), linesGraph, tempColor, thickness, chartObject.Dash, true);
                                }

                                // Invalid segments reuse the trace's thickness but always take the
                                // fixed invalid colour.
                                if (linesInvalid.Count > 0)
                                {
                                    direct3Drender.AddLines(chartObject.GetHashCode(), linesInvalid, invalidColor, thickness, true);
                                }
                            }
                        }
                    }
                }
            }
            else if (this.ChartType == Common.ChartControl.ChartType.Line)
            {
                foreach (ChartObject chartObject in SortChartObjectByZIndex())
                {
                    if (chartObject.IsVisible)
                    {
                        ChartObjectData chartObjectData = chartObject.Data;
                        if (chartObjectData != null)
                        {
                            if ((chartObjectData.DataPoints != null && chartObjectData.DataPoints.Count > 0) || (chartObjectData.DoubleDataConstantSamplePeriodPoints != null && chartObjectData.DoubleDataConstantSamplePeriodPoints.Length > 0) || (chartObjectData.ShortDataConstantSamplePeriodPoints != null && chartObjectData.ShortDataConstantSamplePeriodPoints.Length > 0) || (chartObjectData.UShortDataConstantSamplePeriodPoints != null && chartObjectData.UShortDataConstantSamplePeriodPoints.Length > 0))
                            {
                                BuildLinesTrace(chartObject, chartObjectData, chartObject.Transform, out linesGraph, out linesReductionMinMax, out linesInvalid, out jpLinesReductionBar, out jpLinesReductionHor);

                                if (linesReductionMinMax.Count > 0)
                                {
                                    List<Point> temporaryLines = new List<Point>();

                                    foreach (List<Point> val in linesReductionMinMax)
                                    {
                                        foreach (Point lin in val)
                                        {
                                            temporaryLines.Add(lin);
                                        }
                                    }


                                    direct3Drender.AddLines(chartObject.GetHashCode(), new List<List<Point>>() { temporaryLines }, reductionMinMaxColor, 1.0, true);
                                }

                                {
                                    // Line charts default to width 1.0. Thickness follows
                                    // Thickness or SelectedThickness + 2.0 only when
                                    // ChangeLineChartThicknessOnSelection is on, while the
                                    // selection colour applies regardless.
                                    double thickness = 1.0;
                                    if (ChangeLineChartThicknessOnSelection)
                                    {
                                        if (chartObject.IsSelected)
                                        {
                                            thickness = chartObject.SelectedThickness + 2.0;
                                        }
                                        else
                                        {
                                            thickness = chartObject.Thickness;
                                        }
                                    }

                                    Color color;
                                    if (chartObject.IsSelected)
                                    {
                                        color = CreateSelectedColor(chartObject.Brush);
                                    }
                                    else
                                    {
                                        color = ((SolidColorBrush)chartObject.Brush).Color;
                                    }

                                    // A partially opaque object keeps its brush RGB but takes
                                    // alpha from the first byte that BitConverter returns for its
                                    // Opacity. This replaces any selection colour chosen above.
                                    if (chartObject.IsPartiallyOpaque)
                                    {
                                        Color localColor = (chartObject.Brush as SolidColorBrush).Color;
                                        color = Color.FromArgb(BitConverter.GetBytes(chartObject.IsPartiallyOpaque ? chartObject.Opacity : 255).First(), localColor.R, localColor.G, localColor.B);
                                    }

                                    if (linesGraph.Count > 0)
                                    {
                                        tempColor = ColorToUInt(color);
                                        direct3Drender.AddLines(chartObject.GetHashCode(), linesGraph, tempColor, thickness, chartObject.Dash, true);
                                    }

                                    if (linesInvalid.Count > 0)
                                    {
                                        direct3Drender.AddLines(chartObject.GetHashCode(), linesInvalid, invalidColor, thickness, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (this.ChartType == Common.ChartControl.ChartType.Histogram)
            {
                // Histogram and CCDF charts throw after the grid has already been added. In that
                // case no points are drawn and the dirty flag is not raised.
                throw new NotImplementedException("Histogram not implemented in hardware acceleration");
            }
            else if (this.ChartType == Common.ChartControl.ChartType.CCDF)
            {
                throw new NotImplementedException("CCDF not implemented in hardware acceleration");
            }
            else
            {
                throw new NotImplementedException("Chart type not implemented: " + this.ChartType);
            }

            stopwatch.Stop();

            // History points are rendered before tracking points. Each point uses the left-axis or
            // the right-axis data-to-canvas matrix depending on its YAxisType.
            foreach (TrackingPoint trackingPoint in HistoryPoints)
            {
                if (trackingPoint.IsVisible)
                {
                    Matrix matrix;
                    if (trackingPoint.YAxisType == YAxisType.Left)
                    {
                        matrix = Data2CanvasTransformation(true, 0.0, 1.0);
                    }
                    else
                    {
                        matrix = DataRight2CanvasTransformation(true, 0.0, 1.0);
                    }
                    RenderHistoryPoint(matrix, trackingPoint.Point, trackingPoint.Brush);
                }
            }

            foreach (TrackingPoint trackingPoint in TrackingPoints)
            {
                if (trackingPoint.IsVisible)
                {
                    Matrix matrix;
                    if (trackingPoint.YAxisType == YAxisType.Left)
                    {
                        matrix = Data2CanvasTransformation(true, 0.0, 1.0);
                    }
                    else
                    {
                        matrix = DataRight2CanvasTransformation(true, 0.0, 1.0);
                    }
                    RenderTrackingPoint(matrix, trackingPoint.Point, trackingPoint.Brush);
                }
            }

            // The dirty flag is raised only after every line has been added, which marks the
            // renderer's content as changed for this frame.
            direct3Drender.DirtyFlag = true;
        }

        /// <summary>
        /// Create a new color based on a percentage of 0.7
        /// </summary>
        /// <param name="brush">Other non-selected color used to create selected from</param>
        /// <returns>Color based on combination of non-selected color</returns>
        protected Color CreateSelectedColor(Brush brush)
        {
            // The unselected brush must be a SolidColorBrush. Its colour is interpolated with
            // white using a factor of 0.7 in InterpolateColors.
            return InterpolateColors(Colors.White, ((SolidColorBrush)brush).Color, 0.7f);
        }

        /// <summary>
        /// Create a new brush based on a percentage of 0.7
        /// </summary>
        /// <param name="brush">Other non-selected color used to create selected from</param>
        /// <returns>Brush based on combination of non-selected color</returns>
        protected Brush CreateSelectedBrush(Brush brush)
        {
            // This is the brush counterpart of CreateSelectedColor, with the same 0.7 blend with
            // white; it is used for widget foregrounds.
            return InterpolateBrushes(Brushes.White, (SolidColorBrush)brush, 0.7f);
        }

        /// <summary>
        /// Sort chart object based on Z-index parameter
        /// </summary>
        protected ChartObject[] SortChartObjectByZIndex()
        {
            // OrderBy is a stable sort, so objects with equal ZIndex keep their order from
            // chartObjects. The result is a new array, so callers can enumerate it while
            // chartObjects changes.
            return chartObjects.OrderBy(x => x.ZIndex).ToArray();
        }

        /// <summary>
        /// Updates the trigger level label after specific user interaction and optionally redraws the chart.
        /// </summary>
        public virtual void UpdateTrigger(bool redraw)
        {
            // Nothing happens, not even a redraw, unless the trigger level is enabled and attached
            // to a parent chart object; the label then copies the parent's Label.
            if (IsTriggerLevelEnabled && TriggerLevel.ParentChartObject != null)
            {
                ChartObject parentChart = TriggerLevel.ParentChartObject;
                TriggerLevel.LabelText = $"{parentChart.Label}";
                if (redraw)
                {
                    Update();
                }
            }
        }

        protected virtual void RenderTrackingPoint(Matrix matrix, Point point, Brush brush)
        {
            // The data point is mapped to canvas pixels first. Its brush colour is then turned
            // into a palette index of the bitmap creator.
            Point p4c = matrix.Transform(point);
            byte colorIndex = chartBitmapSourceCreator.GetColorIndex(GetBrushColor(brush));
            // A cross with 5 px arms is drawn: a point at (100, 50) gives a horizontal segment
            // (95, 50)-(105, 50) and a vertical segment (100, 45)-(100, 55).
            int tickSize = 5;

            List<Point> plines = new List<Point>();
            plines.Add(new Point(p4c.X - tickSize, p4c.Y));
            plines.Add(new Point(p4c.X + tickSize, p4c.Y));
            chartBitmapSourceCreator.DrawLines(plines, 0xFFFFFFFF, colorIndex);

            plines = new List<Point>();
            plines.Add(new Point(p4c.X, p4c.Y - tickSize));
            plines.Add(new Point(p4c.X, p4c.Y + tickSize));
            chartBitmapSourceCreator.DrawLines(plines, 0xFFFFFFFF, colorIndex);
        }

        /// <summary>
        /// A history point is a single pixel at the transformed position, in the brush's palette
        /// colour.
        /// </summary>
        protected virtual void RenderHistoryPoint(Matrix matrix, Point point, Brush brush)
        {
            Point p4c = matrix.Transform(point);
            byte colorIndex = chartBitmapSourceCreator.GetColorIndex(GetBrushColor(brush));

            chartBitmapSourceCreator.SetPixel(p4c, colorIndex);
        }

        protected virtual Color GetBrushColor(Brush brush)
        {
            // Only solid brushes have a single colour. Gradient or image brushes reach the throw,
            // so tracking and history points need SolidColorBrush.
            SolidColorBrush scb = brush as SolidColorBrush;

            if (scb != null)
            {
                return scb.Color;
            }

            throw new Exception("Cannot get color value of brush");
        }

        protected virtual bool DrawLinesToBitmap(List<List<Point>> lines, byte colorIndex, int width, uint dash)
        {
            bool hit = false;

            // Every polyline is drawn even after a hit is found. The result is true if any
            // polyline's DrawLines call reports that it passes pointClicked.
            foreach (List<Point> polyline in lines)
            {
                // Hit testing runs only while pointClicked holds a real click position;
                // NOT_A_POINT selects the plain drawing overload.
                if (!pointClicked.Equals(NOT_A_POINT))
                {
                    if (chartBitmapSourceCreator.DrawLines(polyline, colorIndex, width, dash, pointClicked))
                    {
                        hit = true;
                    }
                }
                else
                {
                    chartBitmapSourceCreator.DrawLines(polyline, colorIndex, width, dash);
                }

                // With point drawing on, each vertex of the polyline is also set as a pixel in
                // pointColorIndex, on top of the line.
                if (IsDrawPointsEnabled)
                {
                    foreach (Point vertex in polyline)
                    {
                        chartBitmapSourceCreator.SetPixel(vertex, pointColorIndex);
                    }
                }
            }

            return hit;
        }

        /// <summary>
        /// Update all the child controls and their properties. Ex: vertical offsets positions
        /// </summary>
        protected virtual void RenderChildControls()
        {
            // XLabelCanvas
            XAxisHorizontalLabel.Visibility = this.XAxisHorizontalLabelVisibility;
            // The label text, size and brush are refreshed only while the label is visible. It is
            // placed half-way down bottomCanvas, 5 px left of its origin.
            if (this.XAxisHorizontalLabelVisibility == Visibility.Visible)
            {
                XAxisHorizontalLabel.Text = XAxisHorizontalLabelText;
                XAxisHorizontalLabel.FontSize = 12;
                XAxisHorizontalLabel.Foreground = XLabelBrush;
                GetTextSize(XAxisHorizontalLabel);

                Canvas.SetTop(XAxisHorizontalLabel, bottomCanvas.ActualHeight / 2d);
                Canvas.SetLeft(XAxisHorizontalLabel, -5);
            }

            // trigger level
            double tValue, tMin, tMax;

            // Trigger level position is a canvas Y value, and Y grows downward. Below 0 means
            // above the plot (OffChartHigh, pinned at 0), and past ActualHeight means below it
            // (OffChartLow, pinned at the bottom). For a 400 px canvas, -20 gives OffChartHigh at
            // 0.
            if (IsTriggerLevelEnabled && TriggerLevel.ParentChartObject != null)
            {
                tValue = GetTriggerLevelCanvasPosition(false);
                tMin = 0.0;
                tMax = mainCanvas.ActualHeight;

                if (tValue < tMin)
                {
                    TriggerLevel.DisplayMode = MarginWidgetDisplayModeEnum.OffChartHigh;
                    TriggerLevel.Position = tMin;
                }
                else if (tValue > tMax)
                {
                    TriggerLevel.DisplayMode = MarginWidgetDisplayModeEnum.OffChartLow;
                    TriggerLevel.Position = tMax;
                }
                else
                {
                    TriggerLevel.DisplayMode = MarginWidgetDisplayModeEnum.Normal;
                    TriggerLevel.Position = tValue;
                }
                TriggerLevel.Foreground = Brushes.White;
                TriggerLevel.Visibility = Visibility.Visible;
            }
            else
            {
                TriggerLevel.Visibility = Visibility.Hidden;
            }

            // vertical offsets
            Matrix data2CanvasTransformation;

            // Every chart object gets visibility, hit testing and foreground set. Position is
            // computed only for visible objects.
            foreach (ChartObject chartObject in chartObjects)
            {
                // The offset widget shows only when the object is visible, its own offset flag is
                // on, and the chart-wide IsVerticalOffsetVisible is on.
                chartObject.VerticalControl.Visibility = chartObject.IsVisible && chartObject.IsVerticalOffsetVisible && IsVerticalOffsetVisible ? Visibility.Visible : Visibility.Collapsed;
                chartObject.VerticalControl.IsHitTestVisible = AreVerticalOffsetsDragEnabled;

                Brush brush = chartObject.IsSelected ? CreateSelectedBrush(chartObject.Brush) : chartObject.Brush;
                chartObject.VerticalControl.Foreground = brush;

                if (chartObject.IsVisible)
                {
                    // The vertical scale feeds the data-to-canvas matrix, so a zero scale is
                    // rejected by throwing rather than allowed to collapse the widget's position.
                    if (chartObject.VerticalScale == 0)
                    {
                        throw new Exception("Chartobject's vertical scale cannot equal 0.");
                    }

                    data2CanvasTransformation = Data2CanvasTransformation(false, 0.0, chartObject.VerticalScale);
                    VerticalOffset widget = chartObject.VerticalControl;
                    widget.LabelText = chartObject.Label;
                    widget.Label2Text = chartObject.Description;

                    // The widget's centre is the canvas Y of the negated offset value under this
                    // object's own scale. It is clamped like the trigger level, but with the
                    // MarginWidgetDisplayMode values.
                    Point p4CanvasVerticalCenter = data2CanvasTransformation.Transform(new Point(0, -chartObject.VerticalControl.Value));

                    tValue = p4CanvasVerticalCenter.Y;
                    tMin = 0.0;
                    tMax = mainCanvas.ActualHeight;

                    if (tValue < tMin)
                    {
                        widget.DisplayMode = MarginWidgetDisplayMode.OffChartHigh;
                        widget.Position = tMin;
                    }
                    else if (tValue > tMax)
                    {
                        widget.DisplayMode = MarginWidgetDisplayMode.OffChartLow;
                        widget.Position = tMax;
                    }
                    else
                    {
                        widget.DisplayMode = MarginWidgetDisplayMode.Normal;
                        widget.Position = tValue;
                    }
                }
            }

            // horizontal offset
            HorizontalReferenceOffset.Visibility = IsHorizontalReferenceOffsetVisible ? Visibility.Visible : Visibility.Collapsed;

            if (IsHorizontalReferenceOffsetVisible)
            {
                data2CanvasTransformation = Data2CanvasTransformation(false, 0.0, 1.0);

                // The horizontal reference sits at its own value plus the trigger time offset,
                // mapped to canvas X.
                Point p4CanvasHorizontalCenter = data2CanvasTransformation.Transform(new Point(HorizontalReferenceOffset.Value + TriggerTimeOffset.Value, 0));

                double posx = p4CanvasHorizontalCenter.X;
                tValue = posx;
                tMin = 0.0;
                tMax = mainCanvas.ActualWidth;
                // For a 1000 px canvas tError is 1. An X of -0.5 stays Normal at -0.5, while -2
                // becomes OffChartLow at 2.
                var tError = mainCanvas.ActualWidth * .001; // we want to make sure we don't do anything weird until we're 0.1% off the screen

                if (tValue < (tMin - tError))
                {
                    HorizontalReferenceOffset.DisplayMode = MarginWidgetDisplayModeEnum.OffChartLow;
                    HorizontalReferenceOffset.Position = tMin + 2;
                }
                else if (tValue > (tMax + tError))
                {
                    // When off to the right, the widget's own width and 2 px are subtracted so it
                    // sits fully inside the right edge.
                    HorizontalReferenceOffset.DisplayMode = MarginWidgetDisplayModeEnum.OffChartHigh;
                    HorizontalReferenceOffset.Position = tMax - HorizontalReferenceOffset.ActualWidth - 2;
                }
                else
                {
                    HorizontalReferenceOffset.DisplayMode = MarginWidgetDisplayModeEnum.Normal;
                    HorizontalReferenceOffset.Position = posx;
                }
            }

            // trigger time offset
            TriggerTimeOffset.Visibility = IsTriggerTimeOffsetEnabled ? Visibility.Visible : Visibility.Collapsed;
            TriggerTimeOffset.IsHitTestVisible = IsTriggerTimeOffsetDragEnabled;

            if (IsTriggerTimeOffsetEnabled)
            {
                // This matrix leaves out the trigger time offset, and the negated offset value is
                // mapped through it. The clamp has no tolerance band, unlike the horizontal
                // reference.
                Matrix dataWihtoutTriggerTimeOffset2Canvas = DataWithoutTriggerTimeOffset2CanvasTransformation(false, 0.0, 1.0);

                Point p4CanvasTriggerCenter = dataWihtoutTriggerTimeOffset2Canvas.Transform(new Point(-TriggerTimeOffset.Value, 0));

                double posx = p4CanvasTriggerCenter.X;
                tValue = posx;
                tMin = 0;
                tMax = mainCanvas.ActualWidth;

                if (tValue < tMin)
                {
                    TriggerTimeOffset.DisplayMode = MarginWidgetDisplayModeEnum.OffChartLow;
                    TriggerTimeOffset.Position = tMin + 2;
                }
                else if (tValue > tMax)
                {
                    TriggerTimeOffset.DisplayMode = MarginWidgetDisplayModeEnum.OffChartHigh;
                    TriggerTimeOffset.Position = tMax - TriggerTimeOffset.ActualWidth - 2;
                }
                else
                {
                    TriggerTimeOffset.DisplayMode = MarginWidgetDisplayModeEnum.Normal;
                    TriggerTimeOffset.Position = posx;
                }
            }

            // The zoom rectangle just mirrors zoomInRegionRect while a region drag is in progress.
            // Otherwise it is left as it was.
            if (IsInZoomInRegionMode && isZoomInRegionStarted)
            {
                Rectangle r = zoomBoxDrawRect;
                Canvas.SetTop(r, this.zoomInRegionRect.Y);
                Canvas.SetLeft(r, this.zoomInRegionRect.X);
                r.Width = this.zoomInRegionRect.Width;
                r.Height = this.zoomInRegionRect.Height;
            }

            // horizontal reference buttons
            if (IsHorizontalReferenceButtonsEnabled)
            {
                this.LeftHorRefButton.Visibility = this.CenterHorRefButton.Visibility = this.RightHorRefButton.Visibility = Visibility.Visible;
                // Left and right buttons are centred on the canvas edges and moved inward by a
                // fraction of the width. For an 800 px canvas, 20 px buttons and zero offsets,
                // lefts are -10, 390 and 790.
                Canvas.SetLeft(LeftHorRefButton, -LeftHorRefButton.Width / 2 - mainCanvas.ActualWidth * LeftHorizontalReferenceOffset);
                Canvas.SetLeft(CenterHorRefButton, mainCanvas.ActualWidth / 2 - CenterHorRefButton.Width / 2);
                Canvas.SetLeft(RightHorRefButton, mainCanvas.ActualWidth - RightHorRefButton.Width / 2 - mainCanvas.ActualWidth * RightHorizontalReferenceOffset);
                // Each button's checked state is compared with the single
                // HorizontalReferencePosition value, so at most one of the three is checked.
                LeftHorRefButton.IsChecked = (HorizontalReferencePosition == HorizontalReferencePositionEnum.Left);
                CenterHorRefButton.IsChecked = (HorizontalReferencePosition == HorizontalReferencePositionEnum.Center);
                RightHorRefButton.IsChecked = (HorizontalReferencePosition == HorizontalReferencePositionEnum.Right);

                LeftHorRefButton.IsHitTestVisible = IsHorizontalReferenceHitVisible;
                CenterHorRefButton.IsHitTestVisible = IsHorizontalReferenceHitVisible;
                RightHorRefButton.IsHitTestVisible = IsHorizontalReferenceHitVisible;
            }
            else
            {
                this.LeftHorRefButton.Visibility = this.CenterHorRefButton.Visibility = this.RightHorRefButton.Visibility = Visibility.Collapsed;
            }

            // location bar
            this.LocationBar.Visibility = IsLocationBarEnabled ? Visibility.Visible : Visibility.Collapsed;

            // Auto-hide uses Hidden rather than Collapsed, so the bar keeps its layout space while
            // no chart object has data.
            if (IsLocationBarAutoHide && IsLocationBarEnabled)
            {
                if (HaveAnyChartData() == false)
                {
                    this.LocationBar.Visibility = Visibility.Hidden;
                }
            }

            if (IsLocationBarEnabled)
            {
                // Double axes pass the data and view ranges through unchanged. The bar needs
                // DataEndX > DataStartX and a positive DataSpanX, or it is told there is no data.
                if (this.XAxisDataType == XAxisDataType.Double)
                {
                    if (DataEndX > DataStartX)
                    {
                        if (DataSpanX > 0)
                        {
                            this.LocationBar.XAxisDataType = Common.ChartControl.XAxisDataType.Double;
                            this.LocationBar.SetIsThereData(true);
                            this.LocationBar.DataStart = DataStartX;
                            this.LocationBar.DataSpan = DataSpanX;
                            this.LocationBar.ViewStart = StartX;
                            this.LocationBar.ViewSpan = SpanX;
                            this.LocationBar.TriggerTime = 0;
                            this.LocationBar.TriggerBrush = TriggerTimeOffset.Foreground;
                            this.LocationBar.AreMarkersEnabled = AreVerticalMarkersEnabled;
                            // Markers are cleared and rebuilt from VerticalMarkers on every pass,
                            // keyed by each marker's Key. Only those whose Visibility is Visible
                            // are flagged visible.
                            this.LocationBar.VerticalMarkers.Clear();
                            if (AreVerticalMarkersEnabled)
                            {
                                foreach (MarkerOffset markerOffset in VerticalMarkers.Values)
                                {
                                    LocationBarMarker locationBarMarker = new LocationBarMarker();
                                    locationBarMarker.IsVisible = (markerOffset.Visibility == Visibility.Visible) ? true : false;
                                    locationBarMarker.Time = markerOffset.Value;
                                    locationBarMarker.Brush = markerOffset.ChartLineBrush;
                                    this.LocationBar.VerticalMarkers.Add(markerOffset.Key, locationBarMarker);
                                }
                            }
                        }
                        else
                        {
                            this.LocationBar.SetIsThereData(false);
                        }
                    }
                    else
                    {
                        this.LocationBar.SetIsThereData(false);
                    }
                }
                else if (this.XAxisDataType == XAxisDataType.Long)
                {
                    if (DataEndXLong > DataStartXLong)
                    {
                        // Long axes are normalised to 0..1 over the union of view and data ranges.
                        // With data 100..200 and view 150..300, the range is 100..300 and span is
                        // 200, so ViewStart is 0.25 and DataStart is 0.
                        long locationBarStart = (StartXLong < DataStartXLong) ? StartXLong : DataStartXLong;
                        long locationBarEnd = (EndXLong > DataEndXLong) ? EndXLong : DataEndXLong;
                        long locationBarSpan = locationBarEnd - locationBarStart;

                        if (locationBarSpan > 0)
                        {
                            this.LocationBar.SetIsThereData(true);
                            this.LocationBar.DataStart = (double)(DataStartXLong - locationBarStart) / (double)(locationBarSpan);
                            this.LocationBar.DataSpan = (double)(DataSpanXLong) / (double)(locationBarSpan);
                            this.LocationBar.ViewStart = (double)(StartXLong - locationBarStart) / (double)(locationBarSpan);
                            this.LocationBar.ViewSpan = (double)(SpanXLong) / (double)(locationBarSpan);
                            this.LocationBar.TriggerTime = (double)(DataStartXLong - locationBarStart - DataStartXLong) / (double)(locationBarSpan);
                            this.LocationBar.AreMarkersEnabled = AreVerticalMarkersEnabled;
                            this.LocationBar.VerticalMarkers.Clear();
                            if (AreVerticalMarkersEnabled)
                            {
                                foreach (MarkerOffset markerOffset in VerticalMarkers.Values)
                                {
                                    LocationBarMarker locationBarMarker = new LocationBarMarker();
                                    locationBarMarker.IsVisible = (markerOffset.Visibility == Visibility.Visible) ? true : false;
                                    // Each marker time is normalised over the same union range, so
                                    // for that range a marker at 250 maps to 0.75.
                                    locationBarMarker.Time = (double)(markerOffset.ValueLong - locationBarStart) / (double)(locationBarSpan);
                                    locationBarMarker.Brush = markerOffset.ChartLineBrush;
                                    this.LocationBar.VerticalMarkers.Add(markerOffset.Key, locationBarMarker);
                                }
                            }
                        }
                        else
                        {
                            this.LocationBar.SetIsThereData(false);
                        }
                    }
                    else
                    {
                        this.LocationBar.SetIsThereData(false);
                    }
                }

                // Render is called whenever the bar is enabled, even if neither axis-type branch
                // ran.
                this.LocationBar.Render();
            }

            // select date and time
            if (isSelectTimeVisible)
            {
                // The selection border spans from selectTimeStart to selectTimeStart +
                // selectTimeSpan in canvas X. It covers the full overlay height, and its width is
                // the difference of the two mapped X values.
                data2CanvasTransformation = Data2CanvasTransformation(false, 0d, 1d);
                Point tl = data2CanvasTransformation.Transform(new Point(selectTimeStart, 0));
                Canvas.SetLeft(selectTimeBorder, tl.X);
                Canvas.SetTop(selectTimeBorder, 0d);

                Point br = data2CanvasTransformation.Transform(new Point(selectTimeStart + selectTimeSpan, 0));
                selectTimeBorder.Width = br.X - tl.X;
                selectTimeBorder.Height = mainCanvasOverlay.ActualHeight;
            }

            // ETC
            OverloadMessageTextBlock.Visibility = IsOverloadMessageTextBlockVisible ? Visibility.Visible : Visibility.Collapsed;

            if (IsOverloadMessageTextBlockVisible)
            {
                Canvas.SetTop(OverloadMessageTextBlock, 4);
                Canvas.SetRight(OverloadMessageTextBlock, 5);
            }

            // Tooltip label, Y text and dot follow the chart object's brush. The X text uses the
            // brush only when the XY trace value display is on, otherwise XLabelBrush. Null
            // tooltip entries are skipped.
            foreach (ChartObject chartObject in PointToolTipsForChartObjects.Keys)
            {
                PointToolTip pointToolTip = PointToolTipsForChartObjects[chartObject];
                if (pointToolTip != null)
                {
                    pointToolTip.LabelTextBlock.Foreground = chartObject.Brush;
                    pointToolTip.YTextBlock.Foreground = chartObject.Brush;
                    if(IsMouseCursorTraceValueXYVisible)
                    {
                        pointToolTip.XTextBlock.Foreground = chartObject.Brush;
                    }
                    else
                    {
                        pointToolTip.XTextBlock.Foreground = XLabelBrush;
                    }
                    pointToolTip.Circle.Fill = chartObject.Brush;
                }
            }

            // The ellipses are rebuilt before display, so each pass reflects the current data
            // points and view.
            if (IsDisplayAllDataPoints)
            {
                AddAllEllipseDataPoints();
                DisplayAllEllipseDataPoints();
            }
        }

        /// <summary>
        /// Determines whether any of the chart objects have data. If it doesn't prepare to hide the graph controls.
        /// </summary>
        public bool HaveAnyChartData()
        {
            bool returnvalue = false;

            // The loop stops at the first object with data. Only DataPoints and the double
            // constant-period Avg, or both Max and Min, count here; short and ushort arrays are
            // not examined.
            foreach (ChartObject chartObject in ChartObjects)
            {
                if ((chartObject.DataPoints != null && chartObject.DataPoints.Count > 0)
                        || ((chartObject.Data.DoubleDataConstantSamplePeriodPoints != null && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Avg != null && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Avg.Count() > 0)
                            || (chartObject.Data.DoubleDataConstantSamplePeriodPoints != null && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Max != null
                                    && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Min != null && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Max.Count() > 0
                                    && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Min.Count() > 0)))
                {
                    returnvalue = true;
                    break;
                }
            }

            return returnvalue;
        }

        protected void AddAllEllipseDataPoints()
        {
            // Every existing ellipse is removed from mainCanvasOverlay and its list cleared. The
            // keys are collected first and removed afterwards, since removing from a dictionary
            // while enumerating its Keys throws.
            if (DataPointForChartObjects != null)
            {
                List<string> deletedChartObject = new List<string>();

                foreach (string identification in DataPointForChartObjects.Keys)
                {
                    if (DataPointForChartObjects.ContainsKey(identification))
                    {
                        List<Ellipse> ellipseList = DataPointForChartObjects[identification];
                        foreach (Ellipse ellipse in ellipseList)
                        {
                            mainCanvasOverlay.Children.Remove(ellipse);
                        }
                        ellipseList.Clear();
                        deletedChartObject.Add(identification);
                    }
                }

                foreach (string identification in deletedChartObject)
                {
                    DataPointForChartObjects.Remove(identification);
                }
            }

            // After the purge, a chart object gets one ellipse per data point if
            // CanShowAllDataPoints allows it. If two objects share an Identification, only the
            // first gets ellipses.
            foreach (ChartObject chartObject in ChartObjects)
            {
                if (chartObject.DataPoints != null && chartObject.DataPoints.Count >= 0 && (CanShowAllDataPoints(chartObject) == true) && DataPointForChartObjects.ContainsKey(chartObject.Identification) == false)
                {
                    List<Ellipse> ellipseList = new List<Ellipse>();

                    for (int i = 0; i < chartObject.DataPoints.Count; i++)
                    {
                        Ellipse ellipse = new Ellipse();

                        ellipse.Width = DOT_SIZE;
                        ellipse.Height = DOT_SIZE;
                        ellipse.Visibility = Visibility.Visible;
                        ellipse.Fill = chartObject.Brush;

                        // Ellipses of an invisible object are Hidden. They are only stored in the
                        // dictionary here, not added to mainCanvasOverlay.
                        if (chartObject.IsVisible)
                        {
                            ellipse.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ellipse.Visibility = Visibility.Hidden;
                        }

                        ellipseList.Add(ellipse);
                    }

                    DataPointForChartObjects.Add(chartObject.Identification, ellipseList);
                }
            }
        }

        private bool CanShowAllDataPoints(ChartObject chartObject)
        {
            bool ret = false;

            // An empty point list gives false. The scan below assumes DataPoints is sorted by
            // ascending X, since it breaks at the first point past the right limit.
            if (chartObject.DataPoints.Count > 0)
            {
                double viewStart;
                double viewSpan;
                // A per-object HorizontalAxisScale overrides the chart's StartX/SpanX for the
                // visible window.
                if (chartObject.HorizontalAxisScale == null)
                {
                    viewStart = StartX;
                    viewSpan = SpanX;
                }
                else
                {
                    viewStart = chartObject.HorizontalAxisScale.Start;
                    viewSpan = chartObject.HorizontalAxisScale.Span;
                }

                double viewEnd = viewStart + viewSpan;

                // The left limit is the later of viewStart and the first point's X. It becomes
                // viewEnd when the first point lies right of the view.
                double xLimitRangeLeft = (chartObject.DataPoints[0].X <= viewEnd)
                                        ? (viewStart < chartObject.DataPoints[0].X ? chartObject.DataPoints[0].X : viewStart)
                                        : viewEnd;

                // The right limit is the last point's X when that falls within the view. Otherwise
                // it is viewEnd if the data runs past the view, or viewStart if all data ends
                // before it.
                double xLimitRangeRight = (viewEnd >= chartObject.DataPoints[chartObject.DataPoints.Count - 1].X)
                                            && (viewStart <= chartObject.DataPoints[chartObject.DataPoints.Count - 1].X)
                                            ? chartObject.DataPoints[chartObject.DataPoints.Count - 1].X
                                            : viewEnd < chartObject.DataPoints[chartObject.DataPoints.Count - 1].X ? viewEnd : viewStart;

                double xLimitRange = xLimitRangeRight - xLimitRangeLeft;

                int countDataPoints = 0;
                for (int i = 0; i < chartObject.DataPoints.Count; i++)
                {
                    if (chartObject.DataPoints[i].X >= xLimitRangeLeft && chartObject.DataPoints[i].X <= xLimitRangeRight)
                    {
                        countDataPoints++;
                    }
                    else if (chartObject.DataPoints[i].X > xLimitRangeRight)
                    {
                        break;
                    }
                }

                if (xLimitRange != 0)
                {
                    // Point density is extrapolated to the chart's SpanX. With SpanX 100 and 60
                    // points in a 50-unit overlap, the estimate is (100 / 50) * 60 = 120, which
                    // must be below MAX_DISPLAY_POINTS.
                    if ((int)((SpanX / xLimitRange) * countDataPoints) < MAX_DISPLAY_POINTS)
                    {
                        ret = true;
                    }
                }
                else if (countDataPoints == 1)
                {
                    ret = true;
                }
            }

            return ret;
        }
    }
}
