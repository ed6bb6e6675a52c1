/*
 * Zooming, panning and mode switching for the chart control. Commands (step zoom, centred XY zoom,
 * rubber-band region zoom, mouse-drag pan and zoom, mouse wheel and location-bar jumps) change the
 * horizontal window (StartX/SpanX, or StartXLong/SpanXLong for long X data) and the vertical
 * scales and offsets. Most commands then call OnViewWindowChanged and a trace-data update. A drag
 * must run in order: StartPan or StartZoom, then PanZoomMouseMoved for each move, then StopPanning
 * or StopZooming. Between those calls, isPanning, isZooming, panZoomPreviousChartPosition,
 * zoomCenter, zoomY and panY hold the drag state. Zoom-in-region mode, annotation mode and
 * point-marker insert mode are kept apart by switching the others off.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Ink;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Keysight.BenchVue.Common.Resources;
using CommonStrings = Keysight.BenchVue.Common.Resources.Resources.CommonStrings;

namespace Keysight.BenchVue.Common.ChartControl
{
    public abstract partial class BaseChartComponent : UserControl
    {
        /// <summary>
        /// Overload that starts from Matrix.Identity, so the matrix it returns holds only the
        /// grid-to-data mapping for the given vertical offset and scale and the optional horizontal
        /// axis scale.
        /// </summary>
        protected Matrix Grid2DataTransformation(double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            // Grid to Data = GridToData.transform
            return Grid2DataTransformation(Matrix.Identity, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
        }
        /// <summary>
        /// Overload that starts from Matrix.Identity and builds the grid-to-data mapping for the
        /// right-hand vertical axis.
        /// </summary>
        protected Matrix Grid2DataRightTransformation(double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            // Grid to Data = GridToData.transform
            return Grid2DataRightTransformation(Matrix.Identity, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
        }
        /// <summary>
        /// Overload that starts from Matrix.Identity and builds the mapping from right-axis data
        /// coordinates to grid coordinates, the reverse direction of Grid2DataRightTransformation.
        /// </summary>
        protected Matrix DataRight2GridTransformation(double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            return DataRight2GridTransformation(Matrix.Identity, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
        }
        /// <summary>
        /// Canvas size in device-independent units, multiplied by DpiXScale when doDPIScale is set.
        /// </summary>
        protected double GetChartCanvasWidth(bool doDPIScale) { return mainCanvas.ActualWidth * (doDPIScale ? DpiXScale : 1); }
        protected double GetChartCanvasHeight(bool doDPIScale) { return mainCanvas.ActualHeight * (doDPIScale ? DpiXScale : 1); }
        /// <summary>
        /// Gets the vertical canvas position of the trigger level. The parent chart object's
        /// vertical offset and scale are applied, because the level is expressed in that trace's
        /// data units. Only Y is read, so the X of 0 has no effect.
        /// </summary>
        protected virtual double GetTriggerLevelCanvasPosition(bool doDPIScale)
        {
            ChartObject chartObject = TriggerLevel.ParentChartObject;
            return Data2CanvasTransformation(doDPIScale, chartObject.VerticalControl.Value, chartObject.VerticalScale).Transform(new Point(0, TriggerLevel.Value)).Y;
        }
        /// <summary>
        /// Mouse position in chart coordinates. It is taken relative to mainCanvas and optionally
        /// scaled by DPI. It is then passed through the inverse of the canvas RenderTransform, so a
        /// transform applied to the canvas does not shift the result.
        /// </summary>
        protected virtual Point GetChartPosition(bool doDPIScale, MouseEventArgs e)
        {
            Point point = e.GetPosition(mainCanvas);
            if (doDPIScale) { point = ScalePointDPI(point); }
            return mainCanvas.RenderTransform.Inverse.Transform(point);
        }
        /// <summary>
        /// Screen position of the mouse. When doDPIScale is set, the screen point is divided by the
        /// DPI scales, which is the opposite direction to ScalePointDPI.
        /// </summary>
        protected virtual Point GetScreenPosition(bool doDPIScale, MouseEventArgs e)
        {
            Point point = this.mainCanvas.PointToScreen(e.GetPosition(this.mainCanvas));
            if (doDPIScale) { point = new Point(point.X / DpiXScale, point.Y / DpiYScale); }
            return point;
        }
        protected virtual Point ScalePointDPI(Point pt)
        {
            return ChartUtilities.ScalePoint(pt, DpiXScale, DpiYScale);
        }
        /// <summary>
        /// Turns rubber-band zoom mode on or off. Turning it on first leaves annotation mode.
        /// Either way, any half-drawn rectangle and its origin are reset, and mouse capture is
        /// released only if a drag had begun. Turning it off also raises ZoomInRegionCompleted,
        /// removes the drawn rectangle from the canvas and replaces it with a fresh Rectangle, so
        /// the next drag starts clean.
        /// </summary>
        protected virtual void ChangeToZoomInRegionMode(bool modeOn)
        {
            try
            {
                if (modeOn && IsInAnnotationMode)
                {
                    SetAnnotationMode(false);
                    SetInsertPointMarkerMode(false);
                }

                IsInZoomInRegionMode = modeOn;

                // The cross cursor is the visible sign that a drag will define a zoom rectangle.
                Cursor = (!modeOn) ? Cursors.Arrow : Cursors.Cross;
                zoomInRegionRect = new Rect();
                zoomInRegionOrgin = new Point();
                // ReleaseMouseCapture is called only when a drag had started, the only case in
                // which capture can have been taken for the rectangle.
                if (isZoomInRegionStarted)
                {
                    ReleaseMouseCapture();
                }
                isZoomInRegionStarted = false;

                if (modeOn == false)  // Did not complete drawing the rectangle
                {
                    if (ZoomInRegionCompleted != null)
                    {
                        ZoomInRegionCompleted(this, new EventArgs());
                    }
                    // Removing the rectangle before replacing the field keeps the old shape from
                    // being orphaned on the canvas.
                    mainCanvas.Children.Remove(zoomBoxDrawRect);
                    zoomInRegionRect = new Rect();
                    zoomBoxDrawRect = new Rectangle();
                }

            }
            catch (Exception EXC)
            {
                throw EXC;
            }
        }
        /// <summary>
        /// Auto-scroll is turned off before annotation mode is flipped.
        /// </summary>
        public virtual void AnnotationToggle()
        {
            SetAutoScrollEnabled(false);
            SetAnnotationMode(!IsInAnnotationMode);
        }

        /// <summary>
        /// Adds a marker at the middle data point of the trace. Count/2 gives, for example, index 2
        /// for 5 points and index 0 for 1 point. Insert mode is switched on first, which leaves
        /// zoom-region and annotation modes. With a null or empty chart object no marker is added
        /// and null is returned. Render runs in every case.
        /// </summary>
        public virtual PointMarker InsertPointMarker(ChartObject chartObject, enumPointMarkerType eType, enumPointMarkerMode Mode)
        {
            PointMarker pMarker = null;

            SetAutoScrollEnabled(false);
            SetInsertPointMarkerMode(true);

            if (chartObject != null && chartObject.DataPoints.Count() > 0)
            {
                SetInsertPointMarkerMode(false);
                // The conditional yields the same value as Count/2, since Count/2 is never
                // negative.
                int index = chartObject.DataPoints.Count() / 2 > 0 ? chartObject.DataPoints.Count() / 2 : 0;
                double time = chartObject.DataPoints[index].X;
                double YValue = chartObject.DataPoints[index].Y;
                pMarker = AddPointMarker(time, YValue, chartObject, eType, Mode);
            }

            Render();

            return pMarker;
        }

        /// <summary>
        /// Same as the overload above, but the label is passed on to AddPointMarker.
        /// </summary>
        public virtual PointMarker InsertPointMarker(ChartObject chartObject, enumPointMarkerType eType, string label, enumPointMarkerMode Mode)
        {
            PointMarker pMarker = null;

            SetAutoScrollEnabled(false);
            SetInsertPointMarkerMode(true);

            if (chartObject != null && chartObject.DataPoints.Count() > 0)
            {
                SetInsertPointMarkerMode(false);
                int index = chartObject.DataPoints.Count() / 2 > 0 ? chartObject.DataPoints.Count() / 2 : 0;
                double time = chartObject.DataPoints[index].X;
                double YValue = chartObject.DataPoints[index].Y;
                pMarker = AddPointMarker(time, YValue, label, chartObject, eType, Mode);
            }

            Render();

            return pMarker;
        }

        /// <summary>
        /// Places the marker at the given time and Y value instead of the middle point. The chart
        /// object must still be non-null and hold at least one data point, otherwise null is
        /// returned.
        /// </summary>
        public virtual PointMarker InsertPointMarker(ChartObject chartObject, enumPointMarkerType eType, string label, double time, double YValue, enumPointMarkerMode Mode)
        {
            PointMarker pMarker = null;

            SetAutoScrollEnabled(false);
            SetInsertPointMarkerMode(true);

            if (chartObject != null && chartObject.DataPoints.Count() > 0)
            {
                SetInsertPointMarkerMode(false);
                pMarker = AddPointMarker(time, YValue, label, chartObject, eType, Mode);
            }

            Render();

            return pMarker;
        }

        /// <summary>
        /// Only the true case does anything here: it makes sure zoom-region and annotation modes
        /// are off, so at most one of the three modes is active. Passing false changes nothing in
        /// this method.
        /// </summary>
        public virtual void SetInsertPointMarkerMode(bool inInsertPMarkerMode)
        {
            if (inInsertPMarkerMode)  //Both can't be true/active at the same time
            {
                ChangeToZoomInRegionMode(false);
                SetAnnotationMode(false);
            }
        }

        /// <summary>
        /// Before the zoom-region mode changes, the cursor mode goes back to pointer and both
        /// auto-scroll and automatic vertical scaling are turned off. Otherwise an automatic
        /// rescale could override the region the user draws.
        /// </summary>
        public virtual void SetIsZoomInRegionOn(bool modeOn)
        {
            SetCursorMode(CursorMode.Pointer);
            SetAutoScrollEnabled(false);
            IsVerticalScaleAuto = false;

            ChangeToZoomInRegionMode(modeOn);
        }

        /// <summary>
        /// Same preparation as SetIsZoomInRegionOn, then the current zoom-region mode is inverted.
        /// </summary>
        public virtual void ZoomInRegionToggle()
        {
            SetCursorMode(CursorMode.Pointer);
            SetAutoScrollEnabled(false);
            IsVerticalScaleAuto = false;

            ChangeToZoomInRegionMode(!IsInZoomInRegionMode);
        }
        /// <summary>
        /// Step zoom-in by about 10%. If any trace is selected and X-only zoom is not forced, the
        /// selected traces are zoomed vertically: each one through SetNextVerticalScale, or the
        /// shared SpanY when all traces use one Y axis. With no selection, SpanX shrinks instead.
        /// For example, SpanX 10 asks for 9, FindNextSelectableSpan snaps that to an allowed span,
        /// and bound coercion limits it.
        /// </summary>
        public virtual void ZoomIn()
        {
            bool atLeastOneChartObjectIsSelected = false;

            SetCursorMode(CursorMode.Pointer);
            ChangeToZoomInRegionMode(false);
            SetAnnotationMode(false);

            // With AllowXaxisZoomOnly the selection is ignored, so the flag stays false and the
            // horizontal branch below runs.
            if (!AllowXaxisZoomOnly)
            {
                foreach (ChartObject chartObject in chartObjects)
                {
                    if (chartObject.IsSelected == true)
                    {
                        atLeastOneChartObjectIsSelected = true;
                        IsVerticalScaleAuto = false;

                        if (!IsYAxisSameForAllTraces)
                        {
                            SetNextVerticalScale(chartObject, false);
                        }
                    }

                }
            }

            // With a shared Y axis, the single SpanY is zoomed once rather than each trace's
            // scale.
            if (this.IsYAxisSameForAllTraces & atLeastOneChartObjectIsSelected)
            {
                SpanY = FindNextSelectableSpan(AxisType.Y, this.SpanY, this.SpanY * 0.9);
            }

            if (atLeastOneChartObjectIsSelected == false)
            {
                double newSpanX = BoundCoerceHorizontalSpan(FindNextSelectableSpan(AxisType.X, this.SpanX, this.SpanX * 0.9));
                // The new span is applied only if it is strictly smaller. If snapping or bounds
                // leave it equal or larger, the view is unchanged instead of zooming the wrong
                // way.
                if (newSpanX < this.SpanX)
                {
                    SetHorizontalSpan(newSpanX);
                    BoundCoerceSpanXBasedOnEndXMinMax();
                }

                // The user changed the horizontal reference manually.  So don't treat it as AutoScale anymore.
                SetIsAutoScrollAutoScaleXOnAndRaise(false);
            }
            else
            {
                // A vertical zoom happened, so vertical auto-scaling during auto-scroll is
                // switched off.
                SetIsAutoScrollAutoScaleYOnAndRaise(false);
            }

            // The view-changed notification and an unconditional data refresh follow every step
            // zoom.
            OnViewWindowChanged();
            UpdateTraceDataFromDataSourceAndUpdate();
        }

        /// <summary>
        /// Step zoom-out, the mirror of ZoomIn with a factor of 1.1. For example, SpanX 10 asks for
        /// 11 before snapping and coercion. Selected traces get the next larger vertical scale, or
        /// the shared SpanY grows.
        /// </summary>
        public virtual void ZoomOut()
        {
            SetCursorMode(CursorMode.Pointer);
            ChangeToZoomInRegionMode(false);
            SetAnnotationMode(false);

            bool atLeastOneChartObjectIsSelected = false;

            if (!AllowXaxisZoomOnly)
            {
                foreach (ChartObject chartObject in chartObjects)
                {
                    if (chartObject.IsSelected == true)
                    {
                        atLeastOneChartObjectIsSelected = true;
                        IsVerticalScaleAuto = false;

                        if (!IsYAxisSameForAllTraces)
                        {
                            SetNextVerticalScale(chartObject, true);
                        }
                    }
                }
            }
            
            if (this.IsYAxisSameForAllTraces & atLeastOneChartObjectIsSelected)
            {
                SpanY = FindNextSelectableSpan(AxisType.Y, this.SpanY, this.SpanY * 1.1);
            }
                
            if (atLeastOneChartObjectIsSelected == false)
            {
                double newSpanX = BoundCoerceHorizontalSpan(FindNextSelectableSpan(AxisType.X, this.SpanX, this.SpanX * 1.1));
                // Applied only if the coerced span is strictly larger, so reaching the maximum
                // leaves the view alone.
                if (newSpanX > this.SpanX)
                {
                    SetHorizontalSpan(newSpanX);
                    BoundCoerceSpanXBasedOnEndXMinMax();
                }

                // The user changed the horizontal reference manually.  So don't treat it as AutoScale anymore.
                SetIsAutoScrollAutoScaleXOnAndRaise(false);
            }
            else
            {
                SetIsAutoScrollAutoScaleYOnAndRaise(false);
            }

            OnViewWindowChanged();
            UpdateTraceDataFromDataSourceAndUpdate();
        }
        /// <summary>
        /// If true, the vertical scale is automatically adjusted re the data points in view when the
        /// view is changed.
        /// </summary>
        public bool IsVerticalScaleAuto
        {
            // Both accessors take lock4_bVerticalScaleAuto around the field access.
            get { lock (lock4_bVerticalScaleAuto) { return _bVerticalScaleAuto; } }
            set { lock (lock4_bVerticalScaleAuto) { _bVerticalScaleAuto = value; } }
        }
        
        /// <summary>
        /// Sets a trace's vertical scale directly, after leaving zoom-region and annotation modes.
        /// Unlike the step zooms, it uses the conditional data update.
        /// </summary>
        public virtual void ChangeVerticalScale(ChartObject chartObject, double d)
        {
            ChangeToZoomInRegionMode(false);
            SetAnnotationMode(false);

            SetVerticalScale(chartObject, d);
            OnViewWindowChanged();
            UpdateTraceDataFromDataSourceConditionalAndUpdate();
        }


        /// <summary>
        /// Zooms both axes about the canvas centre by shrinking the visible canvas rectangle by
        /// zoomFactor. For example, an 800x400 canvas with 0.15 gives a 680x340 rectangle at
        /// (60,30), which ZoomInRegion turns into new data limits. The update runs even when
        /// ZoomInRegion rejects the rectangle.
        /// </summary>
        public virtual void ZoomInXY(double zoomFactor = 0.15)
        { 
            Point pt1 = new Point(0, 0);
            Point pt2 = new Point(mainCanvas.ActualWidth, mainCanvas.ActualHeight);
            double xZoomFactor = 1.0 - zoomFactor;

            double newWidth = mainCanvas.ActualWidth * xZoomFactor;
            double dX = mainCanvas.ActualWidth - newWidth;

            double newHeight = mainCanvas.ActualHeight * xZoomFactor;
            double dY = mainCanvas.ActualHeight - newHeight;

            Rect newCanvasRegion = new Rect(new Point(dX / 2.0, dY /2.0), new Size(newWidth, newHeight));
            ZoomInRegion(newCanvasRegion);

            OnViewWindowChanged();
            UpdateTraceDataFromDataSourceAndUpdate();
        }


        /// <summary>
        /// Zooms out about the centre by passing a rectangle larger than the canvas, with a
        /// negative origin. For example, 800x400 with 0.15 gives 920x460 at (-60,-30). Mapping that
        /// wider area onto the canvas widens the data view.
        /// </summary>
        public virtual void ZoomOutXY(double zoomFactor = 0.15)
        {
            Point pt1 = new Point(0, 0);
            Point pt2 = new Point(mainCanvas.ActualWidth, mainCanvas.ActualHeight);
            double xZoomFactor = 1.0 + zoomFactor;

            double newWidth = mainCanvas.ActualWidth * xZoomFactor;
            double dX = newWidth - mainCanvas.ActualWidth;

            double newHeight = mainCanvas.ActualHeight * xZoomFactor;
            double dY = newHeight - mainCanvas.ActualHeight;

            Rect newCanvasRegion = new Rect(new Point(-dX / 2.0, -dY / 2.0), new Size(newWidth, newHeight));
            ZoomInRegion(newCanvasRegion);

            OnViewWindowChanged();
            UpdateTraceDataFromDataSourceAndUpdate();
        }


        /// <summary>
        /// Makes the given canvas rectangle (device-independent units) the new view and returns
        /// true only if it was applied. It first scales the rectangle to device pixels and rejects
        /// it unless both sides exceed 5 px. It then maps the corners to data space and requires a
        /// positive data width and height. It sets the horizontal window, either directly or by
        /// moving the trigger time offset. Finally it sets the vertical scale, per trace or on the
        /// shared Y axis.
        /// </summary>
        protected virtual bool ZoomInRegion(Rect zoomCanvasRect)
        {
            bool zoomRequestSatisfied = false;

            Rect zoomCanvasRectInitial = new Rect(zoomCanvasRect.X * DpiXScale,
                                                  zoomCanvasRect.Y * DpiYScale,
                                                  zoomCanvasRect.Width * DpiXScale,
                                                  zoomCanvasRect.Height * DpiYScale);

            // if rectangle is too small -> deny request.
            if (zoomCanvasRectInitial.Width > 5 && zoomCanvasRectInitial.Height > 5)
            {
                Point zoomDataOrigin = Canvas2DataTransformPoint(zoomCanvasRectInitial.Location, true, 0, 1);
                Point zoomDataOfPt2 = Canvas2DataTransformPoint(zoomCanvasRectInitial.BottomRight, true, 0, 1);
                // The Rect constructor from two points normalises the corners, so Width and Height
                // are never negative. The check below therefore only rejects zero-size areas.
                Rect zoomDataRect = new Rect(zoomDataOrigin, zoomDataOfPt2);

                if ((zoomDataRect.Width > 0) &&
                    (zoomDataRect.Height > 0))
                {
                    // Plain horizontal zoom: StartX and SpanX come straight from the rectangle,
                    // after bounds coercion.
                    if (IsZoomingPanningAffectingTriggerOffset == false)
                    {
                        double traceStartXBoundCoercedOnce = BoundCoerceHorizontalSpan(zoomDataRect.Width);
                        double traceStartX;

                        // boundcoerced
                        traceStartX = BoundCoerceStartX(zoomDataRect.X);

                        // If coercion widened the span past the drawn width, the wider window is
                        // centred on the rectangle's middle. For example, with rectangle X=10,
                        // width 2 and a coerced span of 4: centre 11, StartX 9, SpanX 4.
                        if (traceStartXBoundCoercedOnce > zoomDataRect.Width)
                        {
                            double midX = zoomDataRect.Width / 2.0;
                            double startXCenter = zoomDataRect.X + midX;
                            StartX = IsStartXAlwaysInteger ? BoundCoerceStartX(StartXAlwaysInteger(startXCenter - (traceStartXBoundCoercedOnce / 2.0))) : BoundCoerceStartX(startXCenter - (traceStartXBoundCoercedOnce / 2.0));
                            SpanX = traceStartXBoundCoercedOnce;
                        }
                        else
                        {
                            // boundcoerced traceStartX
                            StartX = IsStartXAlwaysInteger ? StartXAlwaysInteger(traceStartX) : traceStartX;
                            SpanX = traceStartXBoundCoercedOnce;
                        }

                        BoundCoerceSpanXBasedOnEndXMinMax();
                    }
                    else  // time zoom position affects trigger position
                    {
                        double actualSpantX = BoundCoerceHorizontalSpan(zoomDataRect.Width);
                        double boundCoercedStartX;

                        switch (HorizontalReferencePosition)
                        {
                            case HorizontalReferencePositionEnum.Left:
                                boundCoercedStartX = StartX;
                                break;
                            case HorizontalReferencePositionEnum.Center:
                                boundCoercedStartX = StartX + (SpanX / 2.0) - (actualSpantX / 2.0);
                                break;
                            case HorizontalReferencePositionEnum.Right:
                                boundCoercedStartX = StartX + (SpanX) - actualSpantX;
                                break;
                            default:
                                throw new NotImplementedException();
                        }

                        double deltaX = zoomDataRect.X - boundCoercedStartX;

                        TriggerTimeOffset.Value = deltaX;
                        SpanX = actualSpantX;
                        BoundCoerceSpanXBasedOnEndXMinMax();

                        // The view is rebuilt from the new trigger offset and span around the
                        // horizontal reference.
                        ResetViewBasedOnHorizontalReference();
                    }

                    // Grid coordinates of the rectangle are needed for per-trace vertical zoom,
                    // because each trace's data units differ.
                    Point zoomGridOrigin = Canvas2GridTransformPoint(zoomCanvasRectInitial.Location, true);
                    Point zoomGridOfPt2 = Canvas2GridTransformPoint(zoomCanvasRectInitial.BottomRight, true);
                    Rect zoomGridRect = new Rect(zoomGridOrigin, zoomGridOfPt2);

                    // change vertical scaling
                    double vo;
                    double minVertScale = VerticalScaleMin;
                    // Per-trace Y axes: every writable analog trace is rescaled by the fraction of
                    // canvas height the rectangle covers. For example, scale 1.0 and a rectangle
                    // 100 px high on a 400 px canvas request 0.25, which is then coerced. The
                    // offset is then chosen so that the rectangle fills the plot.
                    if (!IsYAxisSameForAllTraces)
                    {
                        SetIsAutoScrollAutoScaleYOnAndRaise(false);

                        foreach (ChartObject chartObject in chartObjects)
                        {
                            if (chartObject.Type == ChartObjectType.Analog && !chartObject.IsReadOnly)
                            {
                                // vo is the trace's current vertical offset converted into grid
                                // units, so it can be combined with grid coordinates of the
                                // rectangle.
                                vo = chartObject.VerticalControl.Value / chartObject.VerticalScale * gridBase.verticalScale;
                                double coercedVertScale = BoundCoerceVerticalScale(chartObject, chartObject.VerticalScale * zoomCanvasRect.Height / mainCanvas.ActualHeight);
                                double centerY;
                                // If the coerced scale is at or below VerticalScaleMin, the
                                // requested zoom could not be fully reached. The grid height used
                                // for centring is stretched by coerced/requested; for example, 0.5
                                // against a requested 0.25 doubles it, so the centre matches the
                                // achievable view.
                                if (coercedVertScale <= minVertScale)
                                {
                                    double tg;  // target height

                                    tg = coercedVertScale / (chartObject.VerticalScale * zoomCanvasRect.Height / mainCanvas.ActualHeight) * zoomGridRect.Height;

                                    centerY = gridBase.StartY + (-(zoomGridOfPt2.Y + vo) / tg) * gridBase.SpanY;
                                }
                                else
                                {
                                    centerY = gridBase.StartY + (-(zoomGridOfPt2.Y + vo) / zoomGridRect.Height) * gridBase.SpanY;
                                }
                                
                                // The scale is set before the offset, since the offset below is
                                // computed from the new VerticalScale.
                                SetVerticalScale(chartObject, coercedVertScale, false);

                                // Converts the grid-space centre back to a data offset using the
                                // trace's new scale relative to the grid's vertical scale.
                                double verticalOffset = -centerY * chartObject.VerticalScale / gridBase.verticalScale;

                                SetVerticalOffset(chartObject, verticalOffset);
                            }
                        }
                    }
                    else
                    {
                        // find start and end points
                        zoomDataOrigin = Canvas2DataTransformPoint(zoomCanvasRectInitial.Location, true, 0, 1);
                        zoomDataOfPt2 = Canvas2DataTransformPoint(zoomCanvasRectInitial.BottomRight, true, 0, 1);

                        zoomDataRect = new Rect(zoomDataOrigin, zoomDataOfPt2);
                        StartY = zoomDataRect.Top;
                        SpanY = zoomDataRect.Height;
                    }
                    zoomRequestSatisfied = true;
                }
            }

            return zoomRequestSatisfied;
        }

        /// <summary>
        /// Start panning of zooming.  This method should be called before the zooming and panning,
        /// and StopPanning() should be called after zooming and panning is complete.
        /// </summary>
        /// <param name="debugStartSourceName0"></param>
        /// <param name="chartPos"></param>
        public virtual void StartPan(string debugStartSourceName0, Point chartPos)
        {
            // A second StartPan without StopPanning shows a message naming the source of the first
            // pan. The new call still takes over.
            if (isPanning)
            {
                string str = string.Format(CommonStrings.STR_AlreadyPanning, debugPanStartSourceName);
                MessageBox.Show($"{CommonStrings.MESSAGE_Chart}{str}");
            }

            debugPanStartSourceName = debugStartSourceName0;
            panZoomPreviousChartPosition = chartPos;
            isPanning = true;
        }

        public virtual void StartZoom(string debugStartSourceName0, Point chartPos, Point zoomCenter)
        {
            if (isZooming)
            {
                var err = string.Format(CommonStrings.STR_AlreadyZooming, debugZoomStartSourceName);
            }
            // The source name, zoom centre and start position are overwritten even if a zoom was
            // already active. zoomCenter is kept in the same coordinates as StartX and StartY,
            // because PanZoomMouseMoved and PanZoomMouseWheelScroll compare it with them.
            debugZoomStartSourceName = debugStartSourceName0;
            isZooming = true;
            panZoomLastUpdateDataTime = DateTime.Now;
            this.zoomCenter = zoomCenter;
            panZoomPreviousChartPosition = chartPos;
        }

        /// <summary>
        /// Ends the pan and calls OnPanZoomChanged with zero deltas. That reapplies the current
        /// vertical scales and refreshes the view.
        /// </summary>
        public virtual void StopPanning()
        {
            isPanning = false;
            OnPanZoomChanged();
        }

        /// <summary>
        /// Ends the zoom. As with StopPanning, the chart is refreshed with zero deltas.
        /// </summary>
        public virtual void StopZooming()
        {
            isZooming = false;
            OnPanZoomChanged();
        }

        /// <summary>
        /// Given the next mouse position, change the pan and zoom values.
        /// </summary>
        public virtual void PanZoomMouseMoved(Point chartPos)
        {
            if (panZoomWindow.Width > 0.0 && panZoomWindow.Height > 0.0)
            {

                double previousZoomY = zoomY;
                double previousPanY = panY;

                double zoomChangeX, zoomChangeY;
                double zoomLimit = 0;

                zoomChangeX = (chartPos.X - panZoomPreviousChartPosition.X) / panZoomWindow.Width;
                zoomChangeY = (chartPos.Y - panZoomPreviousChartPosition.Y) / panZoomWindow.Height;

                if (isPanning)
                {
                    if (this.isPanXEnabled)
                    {
                        if (XAxisDataType == XAxisDataType.Double)
                        {
                            if (IsStartXAlwaysInteger)
                            {
                                // With integer starts, a zero horizontal change leaves StartX
                                // alone. Both signs compute the same expression, which
                                // StartXAlwaysInteger rounds away from the current StartX.
                                if (zoomChangeX > 0)
                                {
                                    StartX = BoundCoerceStartX(StartXAlwaysInteger(StartX - SpanX * zoomChangeX));
                                }
                                else if (zoomChangeX < 0)
                                {
                                    StartX = BoundCoerceStartX(StartXAlwaysInteger(StartX - SpanX * zoomChangeX));
                                }
                            }
                            else
                            {
                                // Dragging right moves the window towards smaller X. For example,
                                // StartX 100, SpanX 20 and change 0.1 give 98.
                                StartX = BoundCoerceStartX(StartX - SpanX * zoomChangeX);
                            }

                            BoundCoerceStartXBasedOnEndXMinMax();
                        }
                        else if (XAxisDataType == XAxisDataType.Long)
                        {
                            // The long result is truncated by the cast before coercion.
                            StartXLong = BoundCoerceStartXLong((long)(StartXLong - SpanXLong * zoomChangeX));
                        }
                        else
                        { throw new NotImplementedException(); }
                    }

                    if (this.isPanYEnabled)
                    {
                        if (!IsYAxisSameForAllTraces)
                        {
                            // With per-trace axes the pan is only accumulated in panY. Its change
                            // is applied to each trace's offset by OnPanZoomChanged at the end of
                            // this method.
                            panY -= zoomChangeY;
                        }
                        else
                        {
                            // With a shared axis, the left and right Y windows move by the same
                            // fraction of their own spans. Only the left one passes through bound
                            // coercion.
                            StartY = BoundCoerceStartY(StartY + SpanY * zoomChangeY);
                            StartRightY = StartRightY + SpanRightY * zoomChangeY;
                        }
                    }

                }

                if (isZooming)
                {
                    double newSpanX;

                    if (isZoomXEnabled)
                    {
                        if (XAxisDataType == XAxisDataType.Double)
                        {
                            // Check if any part of the zoom center can be seen.
                            // Enforce that all the zoom center can be seen.
                            if (StartX <= zoomCenter.X && StartX + SpanX >= zoomCenter.X)
                            {
                                if (SpanX != 0)
                                {
                                    // zoomLimit is the fraction of the window left of the zoom
                                    // centre. For example, StartX 0, SpanX 10 and centre 4 give
                                    // 0.4. A change of 0.1 shrinks the span to 9, and StartX
                                    // becomes 4-9*0.4=0.4, so the centre stays at 40% of the
                                    // width.
                                    zoomLimit = Math.Abs((zoomCenter.X - StartX) / SpanX);
                                }
                                else
                                {
                                    zoomLimit = 1;
                                }

                                // A centre on the left edge gives 0, which is replaced by
                                // double.Epsilon.
                                if (zoomLimit == 0)
                                    zoomLimit = double.Epsilon;

                                newSpanX = BoundCoerceHorizontalSpan(SpanX - SpanX * zoomChangeX);

                                // When EnforceLowerZoomBound is set and MinXSpan is a number, the
                                // span is not allowed below MinXSpan.
                                if (EnforceLowerZoomBound && !double.IsNaN(MinXSpan) && newSpanX < MinXSpan)
                                {
                                    SpanX = MinXSpan;
                                }
                                else
                                {
                                    SpanX = newSpanX;
                                }

                                if (IsStartXAlwaysInteger)
                                {
                                    StartX = BoundCoerceStartX(StartXAlwaysInteger(zoomCenter.X - SpanX * zoomLimit));
                                }
                                else
                                {
                                    StartX = BoundCoerceStartX(zoomCenter.X - SpanX * zoomLimit);
                                }
                                BoundCoerceSpanXBasedOnEndXMinMax();
                            }
                        }
                        else if (XAxisDataType == XAxisDataType.Long)
                        {
                            // Check if any part of the zoom center can be seen.
                            // Enforce that all the zoom center can be seen.
                            if (StartXLong <= zoomCenter.X && StartXLong + SpanXLong >= zoomCenter.X)
                            {
                                if (SpanXLong != 0)
                                {
                                    // zoomCenter.X is a double, so this division is done in
                                    // floating point despite the long operands.
                                    zoomLimit = Math.Abs((zoomCenter.X - StartXLong) / SpanXLong);
                                }
                                else
                                {
                                    zoomLimit = 1;
                                }

                                if (zoomLimit == 0)
                                    zoomLimit = double.Epsilon;

                                // Dragging right shrinks the span (zooms in). The result is
                                // truncated to a long before coercion.
                                var newSpanXLong = (long)(SpanXLong - SpanXLong * zoomChangeX);
                                SpanXLong = BoundCoerceHorizontalSpanLong(newSpanXLong);

                                if (EnforceLowerZoomBound && !double.IsNaN(MinXSpan) && SpanXLong < MinXSpan)
                                {
                                    SpanXLong = (long)MinXSpan;
                                }

                                StartXLong = BoundCoerceStartXLong((long)(zoomCenter.X - SpanXLong * zoomLimit));
                            }
                        }
                        else
                        { throw new NotImplementedException(); }

                    }
                    if (isZoomYEnabled)
                    {
                        if (!IsYAxisSameForAllTraces)
                        {
                            // The zoomY factors cancel, so zoomY simply grows by zoomChangeY. Its
                            // difference from the previous value reaches OnPanZoomChanged, which
                            // multiplies each trace's scale by (1 + difference).
                            zoomY = zoomY + (zoomY * zoomChangeY / zoomY);
                            zoomY = Math.Max(double.MinValue, zoomY);
                        }
                        else
                        {
                            // Check if any part of the zoom center can be seen.
                            // Enforce that all the zoom center can be seen.
                            if (StartY <= zoomCenter.Y && StartY + SpanY >= zoomCenter.Y)
                            {
                                if (SpanY != 0)
                                {
                                    zoomLimit = Math.Abs((zoomCenter.Y - StartY) / SpanY);
                                }
                                else
                                {
                                    zoomLimit = 1;
                                }

                                // Unlike X, a positive (downward) change enlarges the Y span. The
                                // start is then placed so that zoomCenter keeps its relative
                                // height.
                                SpanY = BoundCoerceVerticalSpan(null, SpanY + (SpanY * zoomChangeY));
                                if (EnforceLowerZoomBound && !double.IsNaN(MinYSpan) && SpanY < MinYSpan)
                                {
                                    SpanY = MinYSpan;
                                }
                                StartY = BoundCoerceStartY(zoomCenter.Y - SpanY * zoomLimit);


                                // The right axis uses its own relative position of the zoom centre
                                // and its own span, and is not start-coerced.
                                if (SpanRightY != 0)
                                {
                                    zoomLimit = Math.Abs((zoomCenter.Y - StartRightY) / SpanRightY);
                                }
                                else
                                {
                                    zoomLimit = 1;
                                }

                                if (zoomLimit == 0)
                                    zoomLimit = double.Epsilon;

                                SpanRightY = BoundCoerceVerticalSpan(null, SpanRightY + (SpanRightY * zoomChangeY));
                                StartRightY = zoomCenter.Y - SpanRightY * zoomLimit;
                            }
                        }
                    }
                }

                // The reference position is updated on every call, so the next call sees only the
                // incremental movement.
                panZoomPreviousChartPosition = chartPos;

                if (isPanning || isZooming)
                {
                    // The vertical zoom and pan deltas are applied to the traces only while a pan
                    // or zoom is active.
                    OnPanZoomChanged(zoomY - previousZoomY, panY - previousPanY);
                }
            }
        }

        /// <summary>
        /// Wheel zoom: the horizontal span is multiplied by positionXPercentChange (above 1 zooms
        /// out, below 1 zooms in), anchored at zoomCenter. Auto-scale of X is switched off first.
        /// The window changes only while zoomCenter is inside it. No view-changed notification or
        /// data update is issued in this method.
        /// </summary>
        public virtual void PanZoomMouseWheelScroll(double positionXPercentChange)
        {
            //set autoscroll x to false
            SetIsAutoScrollAutoScaleXOnAndRaise(false);

            double oldSpanX, newSpanX, zoomLimit;

            if (XAxisDataType == XAxisDataType.Double)
            {
                // Check if any part of the zoom center can be seen.
                // Enforce that all the zoom center can be seen.
                if (StartX <= zoomCenter.X && StartX + SpanX >= zoomCenter.X)
                {
                    double gridCenterX;
                    // With EnforceLowerZoomBound, the zoom is anchored at zoomCenter only when it
                    // lies within the data range or when zooming out. Otherwise it is anchored at
                    // StartX, which gives zoomLimit 0 and keeps the left edge fixed.
                    if (EnforceLowerZoomBound)
                    {
                        if (DataStartX < DataEndX)
                        {
                            if ((zoomCenter.X >= DataStartX && zoomCenter.X <= DataEndX)
                                || positionXPercentChange > 1.0)
                            {
                                gridCenterX = zoomCenter.X;
                            }
                            else
                            {
                                gridCenterX = StartX;
                            }
                        }
                        else
                        {
                            gridCenterX = StartX;
                        }
                    }
                    else
                    {
                        gridCenterX = zoomCenter.X;
                    }

                    if (SpanX != 0)
                    {
                        // Fraction of the window left of the anchor. For example, StartX 0, SpanX
                        // 10 and anchor 5 give 0.5; a new span of 5 then gives StartX 2.5.
                        zoomLimit = Math.Abs((gridCenterX - StartX) / SpanX);
                    }
                    else
                    {
                        zoomLimit = 1;
                    }

                    oldSpanX = SpanX;
                    // The requested span is snapped to an allowed span and coerced before the
                    // MinXSpan floor is applied.
                    newSpanX = BoundCoerceHorizontalSpan(FindNextSelectableSpan(AxisType.X, SpanX, SpanX * positionXPercentChange));

                    if (EnforceLowerZoomBound && !double.IsNaN(MinXSpan) && MinXSpan > newSpanX)
                    {
                        newSpanX = MinXSpan;
                    }

                    var newStartX = BoundCoerceStartX(gridCenterX - newSpanX * zoomLimit);

                    // StartXAlwaysInteger returns its input unchanged unless IsStartXAlwaysInteger
                    // is set.
                    StartX = StartXAlwaysInteger(newStartX);

                    SpanX = newSpanX;

                    BoundCoerceSpanXBasedOnEndXMinMax();
                }
            }
            else if (XAxisDataType == XAxisDataType.Long)
            {
                // Check if any part of the zoom center can be seen.
                // Enforce that all the zoom center can be seen.
                if (StartXLong <= zoomCenter.X && StartXLong + SpanXLong >= zoomCenter.X)
                {
                    if (SpanXLong != 0)
                    {
                        zoomLimit = Math.Abs((zoomCenter.X - StartXLong) / SpanXLong);
                    }
                    else
                    {
                        zoomLimit = 1;
                    }

                    // Long X data skips span snapping; the scaled span is truncated by the cast
                    // and then coerced.
                    SpanXLong = BoundCoerceHorizontalSpanLong((long)(SpanXLong * positionXPercentChange));

                    if (EnforceLowerZoomBound && !double.IsNaN(MinXSpan) && MinXSpan > SpanXLong)
                    {
                        SpanXLong = (long)MinXSpan;
                    }

                    StartXLong = BoundCoerceStartXLong((long)(zoomCenter.X - SpanXLong * zoomLimit));
                }

            }
            else
            { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Rounds a proposed start when IsStartXAlwaysInteger is set. The rounding direction
        /// follows the move: floor when the value is below the current StartX, ceiling otherwise.
        /// Values beyond ±1 are rounded to whole numbers; with StartX 10, 8.3 becomes 8 and 11.2
        /// becomes 12. Smaller magnitudes are rounded on a decimal step picked by size, so tiny
        /// starts are not forced to zero.
        /// </summary>
        protected virtual double StartXAlwaysInteger(double newStartX)
        {
            if (IsStartXAlwaysInteger == false)
                return newStartX;

            // The base multiplier, 1e15, is divided by powers of 1000 to give the coarser steps
            // below.
            const double scalingFactor = 1000000000000000;

            double finalValue;

            if (newStartX > 1 || newStartX < -1)
            {
                if (newStartX < StartX)
                {
                    finalValue = Math.Floor(newStartX);
                }
                else
                {
                    finalValue = Math.Ceiling(newStartX);
                }
            }
            else
            {
                // The small-value branch rounds the absolute value. The steps are 1e-15 below
                // 1e-12, 1e-12 below 1e-9, 1e-9 below 1e-6, 1e-6 below 1e-3, and 1e-3 below 1. For
                // example, 0.4567 rounded upwards gives 0.457. A magnitude of exactly 1 passes
                // through unchanged.
                double temp = Math.Abs(newStartX);

                if (temp < 0.000000000001)
                {
                    temp = (newStartX < StartX) ? Math.Floor((temp * scalingFactor)) : Math.Ceiling((temp * scalingFactor));
                    temp /= scalingFactor;
                }
                else if (temp < 0.000000001)
                {
                    temp = (newStartX < StartX) ? Math.Floor((temp * (scalingFactor / 1000))) : Math.Ceiling((temp * (scalingFactor / 1000)));
                    temp /= (scalingFactor / 1000);
                }
                else if (temp < 0.000001)
                {
                    temp = (newStartX < StartX) ? Math.Floor((temp * (scalingFactor / 1000000))) : Math.Ceiling((temp * (scalingFactor / 1000000)));
                    temp /= (scalingFactor / 1000000);
                }
                else if (temp < 0.001)
                {
                    temp = (newStartX < StartX) ? Math.Floor((temp * (scalingFactor / 1000000000))) : Math.Ceiling((temp * (scalingFactor / 1000000000)));
                    temp /= (scalingFactor / 1000000000);
                }
                else if (temp < 1)
                {
                    temp = (newStartX < StartX) ? Math.Floor((temp * 1000)) : Math.Ceiling((temp * 1000));
                    temp /= 1000;
                }

                finalValue = temp;
            }

            // The input's sign is applied to the result, which restores it for the small-value
            // branch that worked on the absolute value.
            return finalValue * ((newStartX < 0) ? -1 : 1);
        }

        /// <summary>
        /// Ends any drag, enables panning and zooming on both axes, and resets the accumulated panY
        /// and zoomY. The traces are then refreshed with zero deltas.
        /// </summary>
        public virtual void PanZoomReset()
        {
            this.isPanning = this.isZooming = false;
            this.isPanXEnabled = this.isPanYEnabled = true;
            this.isZoomXEnabled = this.isZoomYEnabled = true;

            panY = 0;

            zoomY = 1; // Setting zoomY to zero will cause problems in the plots

            OnPanZoomChanged();
        }

        /// <summary>
        /// Checks if the mouse is pointed at the edge of the screen.  In which case it will move the mouse to 
        /// the opposite edge so that the user can continu dragging the mouse
        /// </summary>
        /// <param name="newScreenPosition">A new position of the moused, if it is opsitioned at the edge of the screen.</param>
        /// <param name="chartPositionOffset">This is the offeset between the old and new mouse position.</param>
        public virtual void WrapMouseAroundScreen(Point screenPosition, out Point newScreenPosition, out Point chartPositionOffset)
        {
            newScreenPosition = screenPosition;
            chartPositionOffset = new Point();

            double right = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - 1;
            if (screenPosition.X >= right)
            {
                newScreenPosition.X = SystemParameters.VirtualScreenLeft;
                chartPositionOffset.X -= SystemParameters.VirtualScreenWidth;
            }
            else if (screenPosition.X == SystemParameters.VirtualScreenLeft)
            {
                newScreenPosition.X = right;
                chartPositionOffset.X += SystemParameters.VirtualScreenWidth;
            }

            double bottom = SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - 1;
            if (screenPosition.Y >= bottom)
            {
                newScreenPosition.Y = SystemParameters.VirtualScreenTop;
                chartPositionOffset.Y -= SystemParameters.VirtualScreenHeight;
            }
            else if (screenPosition.Y == SystemParameters.VirtualScreenTop)
            {
                newScreenPosition.Y = bottom;
                chartPositionOffset.Y += SystemParameters.VirtualScreenHeight;
            }

            // The cursor is moved only when a wrap happened. The new coordinates are truncated to
            // integers for SetCursorPos.
            if (newScreenPosition.X != screenPosition.X || newScreenPosition.Y != screenPosition.Y)
            {
                SetCursorPos((int)newScreenPosition.X, (int)newScreenPosition.Y);
            }


        }

        protected void OnPanZoomChanged()
        {
            OnPanZoomChanged(0, 0);
        }

        /// <summary>
        /// Applies a drag step's vertical zoom and pan to the traces. If any trace is both selected
        /// and visible, only selected traces change and auto vertical scaling is switched off.
        /// Otherwise every visible analog trace changes. Each trace's scale is multiplied by (1 +
        /// zoomYChange).
        /// </summary>
        protected void OnPanZoomChanged(double zoomYChange, double panYChange)
        {
            bool atLeastOneChartObjectIsSelected = false;

            foreach (ChartObject chartObject in chartObjects)
            {
                if (chartObject.IsSelected == true && chartObject.IsVisible == true)
                {
                    atLeastOneChartObjectIsSelected = true;
                    IsVerticalScaleAuto = false;
                }
            }

            foreach (ChartObject chartObject in chartObjects)
            {
                if (!atLeastOneChartObjectIsSelected || chartObject.IsSelected == true)
                {
                    if (chartObject.Type == ChartObjectType.Analog && chartObject.IsVisible)
                    {
                        SetVerticalScale(chartObject, chartObject.VerticalScale + zoomYChange * chartObject.VerticalScale);

                        // panYChange is a fraction of the window. Multiplying it by the grid's
                        // SpanY gives grid units, and the trace's grid-to-data matrix with zero
                        // offset turns that into a data-unit shift of the trace's offset.
                        if (panYChange != 0)
                        {
                            // compute current change in yPos
                            Matrix m = this.Grid2DataTransformation(0, chartObject.VerticalScale);
                            Point yPoint = new Point(0, panYChange * gridBase.SpanY);
                            Point changeYPoint = m.Transform(yPoint);

                            //set new yPos
                            SetVerticalOffset(chartObject, chartObject.VerticalControl.Value - changeYPoint.Y);
                        }

                    }
                }
            }

            OnViewWindowChanged();
            Update();
        }

        /// <summary>
        /// Jump requested from the location bar. The pointer cursor is restored, auto-scroll and
        /// the zoom-region and annotation modes are turned off, and the mouse position line and
        /// tooltips are hidden. The window then moves only if there is data.
        /// </summary>
        protected virtual void LocationBar_MoveLocationRequest(object sender, LocationBarMoveEventArgs e)
        {
            SetCursorMode(CursorMode.Pointer);
            SetAutoScrollEnabled(false);
            ChangeToZoomInRegionMode(false);
            SetAnnotationMode(false);

            if (IsMouseXPositionLineVisiible)
            {
                mouseXPositonPath.Visibility = Visibility.Collapsed;
                mouseXPositionPathLabel.Visibility = Visibility.Collapsed;
                foreach (PointToolTip pointToolTip in PointToolTipsForChartObjects.Values)
                {
                    pointToolTip.ContainerGrid.Visibility = Visibility.Collapsed;
                    pointToolTip.Circle.Visibility = Visibility.Collapsed;
                }
            }

            if (XAxisDataType == XAxisDataType.Double)
            {
                if (DataSpanX > 0)  /* only if there is data */
                {
                    // For double X, e.Time is a data X value and the window is always centred on
                    // it. For example, e.Time 50 and SpanX 20 give StartX 40.
                    double traceCenterOffset = -SpanX / 2;


                    StartX = IsStartXAlwaysInteger
                        ? BoundCoerceStartX(StartXAlwaysInteger(e.Time + traceCenterOffset))
                        : BoundCoerceStartX(e.Time + traceCenterOffset);

                    BoundCoerceStartXBasedOnEndXMinMax();

                    OnViewWindowChanged();

                    UpdateTraceDataFromDataSourceConditionalAndUpdate();
                }
            }
            else if (XAxisDataType == XAxisDataType.Long)
            {
                if (DataSpanXLong > 0)  /* only if there is data */
                {
                    long traceCenterOffset;
                    
                    // For long X, e.Time is used as a fraction of the data span. The window is
                    // placed according to the horizontal reference. For example, DataStartX 0,
                    // DataSpanXLong 1000, e.Time 0.25 and Center with SpanXLong 100 give
                    // 250-50=200.
                    switch (HorizontalReferencePosition)
                    {
                        case HorizontalReferencePositionEnum.Left:
                            traceCenterOffset = 0;
                            break;
                        case HorizontalReferencePositionEnum.Center:
                            traceCenterOffset = -SpanXLong / 2;
                            break;
                        case HorizontalReferencePositionEnum.Right:
                            traceCenterOffset = -SpanXLong;
                            break;
                        default:
                            throw new Exception("Case unsupported.");
                    }

                    StartXLong = BoundCoerceStartXLong((long)(DataStartX + e.Time * DataSpanXLong + traceCenterOffset));

                    OnViewWindowChanged();

                    UpdateTraceDataFromDataSourceConditionalAndUpdate();
                }
            }
            else
            { throw new NotImplementedException(); }

        }

        /// <summary>
        /// Relative move from the location bar: e.Time is a fraction of the current span. For
        /// example, StartX 100, SpanX 20 and e.Time 0.5 give 110. Auto-scroll and the special modes
        /// are turned off first. The cursor mode and the mouse position line are left unchanged.
        /// </summary>
        protected virtual void LocationBar_MoveRequest(object sender, LocationBarMoveEventArgs e)
        {
            SetAutoScrollEnabled(false);
            ChangeToZoomInRegionMode(false);
            SetAnnotationMode(false);

            if (XAxisDataType == XAxisDataType.Double)
            {
                StartX = BoundCoerceStartX(StartX + e.Time * SpanX);
                BoundCoerceStartXBasedOnEndXMinMax();
            }
            else if (XAxisDataType == XAxisDataType.Long)
            {
                // The long start is truncated by the cast before coercion. Unlike the double case,
                // no end-of-data start coercion follows.
                StartXLong = BoundCoerceStartXLong((long)(StartXLong + e.Time * SpanXLong));
            }
            else
            { throw new NotImplementedException(); }

            OnViewWindowChanged();

            UpdateTraceDataFromDataSourceConditionalAndUpdate();
        }
    }
}
