/*
 * Keeps the chart's view settings inside their limits and manages the point markers and
 * annotations drawn on the overlay canvases. The clamp helpers limit scales, start values and
 * spans. A span covers NumberXGrid+1 or NumberYGrid+1 divisions, so it is divided into a
 * per-division scale, clamped and multiplied back. Point markers and annotations are created in
 * their model collections first, then given a visual element that is stored in a map keyed by the
 * model object and added to an overlay. The render, drag and remove methods all find a marker's
 * visual through that map, so the map must stay in step with the model. Only one AnnotationView
 * editor is open at a time; closing it saves its position and size, and the next
 * OpenAnnotationControl reuses them.
 */
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.ChartControl.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Base class for the chart.  Use this base class to build different types of charts.
    /// </summary>
    public abstract partial class BaseChartComponent : UserControl
    {
        /// <summary>
        /// Handles the location bar's request for a time label by formatting the requested time
        /// with the chart's X formatter and writing it into the bar's overlay text.
        /// </summary>
        private void LocationBar_TimeLabelRequest(object sender, LocationBarTimeLabelRequest e)
        {
            // Only a Double X axis supplies this label. Otherwise the overlay text is left
            // unchanged.
            if (XAxisDataType == XAxisDataType.Double)
            {
                double time = e.Time;
                string timeText = FormatXValue(time);
                this.LocationBar.TimeOverlayText = timeText;
            }
        }

        /// <summary>
        /// Clamps a proposed Y start into [StartYMin, StartYMax], skipping any bound for which
        /// IsRealNumber returns false. The max is applied before the min, so if the min is above
        /// the max the min wins. With StartYMax 10 and StartYMin 0, an input of 12 gives 10 and -3
        /// gives 0.
        /// </summary>
        public virtual double BoundCoerceStartY(double value)
        {
            if (IsRealNumber(StartYMax))
            {
                if (value > StartYMax)
                    value = StartYMax;
            };

            if (IsRealNumber(StartYMin))
            {
                if (value < StartYMin)
                    value = StartYMin;
            }

            return value;
        }

        /// <summary>
        /// Treats the span as the full height of NumberYGrid+1 divisions: it converts the span to a
        /// per-division scale, clamps that scale and converts back. With NumberYGrid 9 there are 10
        /// divisions, so a span of 100 becomes a scale of 10; if the maximum scale is 5, the result
        /// is 50.
        /// </summary>
        protected virtual double BoundCoerceVerticalSpan(ChartObject chartObject, double span)
        {
            return BoundCoerceVerticalScale(chartObject, span / (gridBase.NumberYGrid + 1)) * (gridBase.NumberYGrid + 1);
        }

        /// <summary>
        /// Finds the scale limits for one chart object and clamps the scale into them. A null
        /// object falls back to the chart-wide VerticalScaleMin and VerticalScaleMax.
        /// </summary>
        protected virtual double BoundCoerceVerticalScale(ChartObject chartObject, double scale)
        {
            double minValue;
            double maxValue;

            if (chartObject != null)
            {
                // The object's own limits are used unless both are still at the extreme double
                // values and the object has a TraceKey. In that case the ceiling comes from the
                // measurement category instead.
                if (chartObject.TraceKey != null && chartObject.VerticalScaleMax == double.MaxValue && chartObject.VerticalScaleMin == double.MinValue)
                {
                    // Resistance, period and frequency traces are capped at 1e12, and voltage,
                    // current, capacitance and temperature traces at 5000. Any other category uses
                    // the chart-wide maximum. In every branch the floor is the chart-wide
                    // VerticalScaleMin.
                    switch (chartObject.TraceKey.Category)
                    {
                        case Category.Resistance:
                        case Category.Period:
                        case Category.Frequency:
                            maxValue = 1e12;
                            minValue = VerticalScaleMin;
                            break;
                        case Category.Voltage:
                        case Category.Current:
                        case Category.Capacitance:
                        case Category.Temperature:
                            maxValue = 5000;
                            minValue = VerticalScaleMin;
                            break;
                        default:
                            maxValue = VerticalScaleMax;
                            minValue = VerticalScaleMin;
                            break;
                    }
                }
                else
                {
                    maxValue = chartObject.VerticalScaleMax;
                    minValue = chartObject.VerticalScaleMin;
                }
            }
            else
            {
                minValue = VerticalScaleMin;
                maxValue = VerticalScaleMax;
            }

            // The max is checked before the min, so inverted limits resolve to the min. For
            // example, with limits 1e-3 to 5000, a scale of 7000 becomes 5000.
            if (scale > maxValue)
            {
                scale = maxValue;
            }
            if (scale < minValue)
            {
                scale = minValue;
            }
            return scale;
        }

        /// <summary>
        /// Horizontal counterpart of the span clamp, using NumberXGrid+1 divisions. With
        /// NumberXGrid 9, a span of 20 is clamped as a scale of 2 per division and then multiplied
        /// back by 10.
        /// </summary>
        protected virtual double BoundCoerceHorizontalSpan(double span)
        {
            return BoundCoerceHorizontalScale(span / (gridBase.NumberXGrid + 1)) * (gridBase.NumberXGrid + 1);
        }

        /// <summary>
        /// Clamps a per-division horizontal scale into [horizontalScaleMin, horizontalScaleMax],
        /// applying the max before the min.
        /// </summary>
        protected virtual double BoundCoerceHorizontalScale(double scale)
        {
            if (scale > horizontalScaleMax)
            {
                scale = horizontalScaleMax;
            }
            if (scale < horizontalScaleMin)
            {
                scale = horizontalScaleMin;
            }
            return scale;
        }

        // startx
        public virtual double BoundCoerceStartX(double value)
        {
            // Unlike BoundCoerceStartY, both X bounds are applied without any real-number check.
            // The max is applied first and then the min.
            if (value > StartXMax)
            {
                value = StartXMax;
            }
            if (value < StartXMin)
            {
                value = StartXMin;
            }
            return value;
        }

        /// <summary>
        /// The integer division truncates, so a span that is already within limits can still come
        /// back smaller. With 10 divisions, a span of 105 becomes a scale of 10 and then a span of
        /// 100.
        /// </summary>
        protected virtual long BoundCoerceHorizontalSpanLong(long span)
        {
            return BoundCoerceHorizontalScaleLong(span / (gridBase.NumberXGrid + 1)) * (gridBase.NumberXGrid + 1);
        }

        /// <summary>
        /// Long-valued counterpart of BoundCoerceHorizontalScale, clamping into
        /// [horizontalScaleLongMin, horizontalScaleLongMax] with the max applied first.
        /// </summary>
        protected virtual long BoundCoerceHorizontalScaleLong(long scale)
        {
            if (scale > horizontalScaleLongMax)
            {
                scale = horizontalScaleLongMax;
            }
            if (scale < horizontalScaleLongMin)
            {
                scale = horizontalScaleLongMin;
            }
            return scale;
        }

        /// <summary>
        /// Long-valued counterpart of BoundCoerceStartX, clamping into [StartXLongMin,
        /// StartXLongMax] with the max applied first.
        /// </summary>
        protected virtual long BoundCoerceStartXLong(long value)
        {
            if (value > StartXLongMax)
            {
                value = StartXLongMax;
            }
            if (value < StartXLongMin)
            {
                value = StartXLongMin;
            }
            return value;
        }

        /// <summary>
        /// Keeps StartX fixed and changes SpanX so that the end, StartX+SpanX, falls back inside
        /// [EndXMin, EndXMax]. The new span still passes through the horizontal span clamp, so the
        /// end may not land exactly on the limit. For example, StartX 0, SpanX 120 and EndXMax 100
        /// ask for a span of 100. Only the first bound that is crossed is handled.
        /// </summary>
        protected virtual void BoundCoerceSpanXBasedOnEndXMinMax()
        {
            if ((StartX + SpanX) > EndXMax)
            {
                double newSpanX = BoundCoerceHorizontalSpan(EndXMax - StartX);
                this.SpanX = newSpanX;
                return;
            }
            if ((StartX + SpanX) < EndXMin)
            {
                double newSpanX = BoundCoerceHorizontalSpan(EndXMin - StartX);
                this.SpanX = newSpanX;
                return;
            }
        }

        /// <summary>
        /// Keeps SpanX fixed and moves StartX so that the end falls back inside [EndXMin, EndXMax].
        /// For example, StartX 50, SpanX 100 and EndXMax 120 give StartX 20. The new start is
        /// clamped by BoundCoerceStartX, so the end can stay outside the range if the start limits
        /// stop the move.
        /// </summary>
        protected virtual void BoundCoerceStartXBasedOnEndXMinMax()
        {
            if ((StartX + SpanX) > EndXMax)
            {
                double newStartX = BoundCoerceStartX(EndXMax - SpanX);
                this.StartX = newStartX;
                return;
            }
            if ((StartX + SpanX) < EndXMin)
            {
                double newStartX = BoundCoerceStartX(EndXMin - SpanX);
                this.StartX = newStartX;
                return;
            }
        }

        /// <summary>
        /// Convenience overload that also rescales the vertical offset.
        /// </summary>
        public virtual void SetVerticalScale(ChartObject chartObject, double scale)
        {
            SetVerticalScale(chartObject, scale, true);
        }

        public virtual void SetVerticalScale(ChartObject chartObject, double scale, bool affectVerticalOffset)
        {
            // Keeps the requested, unclamped scale. Coupled objects receive this value, so each
            // one clamps it against its own limits rather than inheriting this object's clamped
            // result.
            var oldScale = scale;
            scale = BoundCoerceVerticalScale(chartObject, scale);

            // Expanding about the centre, an analog trace changes only its scale and the vertical
            // offset is left as it is. Every other case rescales the offset as well, unless the
            // caller opts out.
            bool scaleAffected = VerticalScaleBehavior == ChartVerticalScaleChangeBehavior.ExpandAboutCenter && chartObject.Type == ChartObjectType.Analog;
            // Compared against the clamped value before it is assigned. The change event fires
            // only when the stored scale really differs.
            bool scaleChanged = chartObject.VerticalScale != scale;

            if (scaleAffected)
            {
                chartObject.VerticalScale = scale;
            }
            else
            {
                // The old scale is captured before it is overwritten, because the offset is
                // rescaled by the ratio of new scale to old scale.
                var previousScale = chartObject.VerticalScale;
                chartObject.VerticalScale = scale;

                if (affectVerticalOffset)
                {
                    // The gridBase.verticalScale factors cancel, leaving offset / oldScale *
                    // newScale, so the trace keeps the same offset measured in divisions. An
                    // offset of 4 at scale 2 becomes 10 at scale 5.
                    var verticalOffset = (chartObject.VerticalControl.Value / previousScale) * gridBase.verticalScale * chartObject.VerticalScale / gridBase.verticalScale;
                    SetVerticalOffset(chartObject, verticalOffset);
                }
            }
            // Each coupled object gets the same requested scale and the same offset flag, and
            // raises its own change event through this same method.
            foreach (var linkedChartObject in chartObject.CoupledChartObjects)
            {
                SetVerticalScale(linkedChartObject, oldScale, affectVerticalOffset);
            }

            // Raised after all coupled objects have been updated, carrying the clamped scale.
            if (scaleChanged)
            {
                OnVerticalScaleChanged(new VerticalScaleChangedEventArgs(chartObject, scale));
            }
        }

        /// <summary>
        /// ToList returns a new list, so callers can change it without touching HorizontalScales.
        /// </summary>
        protected virtual List<double> GetHorizontalScales()
        {
            return HorizontalScales.ToList();
        }
        /// <summary>
        /// Uses the object's own scale list when it has one, otherwise the chart-wide list. Either
        /// way the caller gets a new list, not the stored collection.
        /// </summary>
        public virtual List<double> GetVerticalScales(ChartObject chartObject)
        {
            List<double> scales;
            if (chartObject.VerticalScales != null)
                scales = new List<double>(chartObject.VerticalScales);
            else
                scales = new List<double>(VerticalScales);
            return scales;
        }

        public virtual void SetAnnotationMode(bool changeToAnnotationMode)
        {
            // Before entering annotation mode, the cursor, zoom-region mode and point-marker
            // insert mode are reset, so only one insert mode is active at a time.
            if (changeToAnnotationMode)
            {
                SetCursorMode(CursorMode.Pointer);
                ChangeToZoomInRegionMode(false);
                SetInsertPointMarkerMode(false);
            }

            IsInAnnotationMode = changeToAnnotationMode;

            if (changeToAnnotationMode)
            {
                SetCursorMode(CursorMode.InsertAnnotation);
            }
            else
            {
                SetCursorMode(CursorMode.Pointer);
            }

            // Any call that turns the mode off raises AnnotationInsertCompleted, whether or not an
            // insert was in progress.
            if (!changeToAnnotationMode)
            {
                // the annotation insert was completed, raise an event to let the other components know
                if (AnnotationInsertCompleted != null)
                {
                    AnnotationInsertCompleted(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Creates the model marker, bound to the trace when one is given. If the collection
        /// returns null, no flag is created and null is returned. Otherwise a PointMarkerFlag is
        /// wired to the right-click, drag and grid-value handlers and given the time, Y value and
        /// label.
        /// </summary>
        protected virtual PointMarker AddPointMarker(double time, double YValue
            , string label, ChartObject chartObject
            , enumPointMarkerType eType, enumPointMarkerMode Mode)
        {
            PointMarker newMarker = null;
            if (chartObject != null)
                newMarker = PointMarkers.AddPointMarker(time, YValue, label, chartObject, Mode);
            else
                newMarker = PointMarkers.AddPointMarker(time, YValue, label, Mode);
            if (newMarker != null)
            {
                PointMarkerFlag flag = new PointMarkerFlag(newMarker, eType, Mode);
                flag.MarkerRightClicked += pointMarker_MarkerRightClicked;
                flag.OffsetChanged += PMOffset_ValueChanged;
                flag.UpdateGridValueRequest += PMOffset_UpdateGridValueRequest;
                flag.MainCanvas = mainCanvas;
                flag.XValue = time;
                flag.YValue = YValue;
                flag.PMLabel = label;
                // Z-index 1000 keeps the flags above chart content. The annotation editor uses
                // 1001 so that it stays above them.
                Canvas.SetZIndex(flag, 1000);
                // RenderPointMarkers and RemovePointMarker find the flag through this map, so
                // every flag added to an overlay must be registered here.
                mapPointMarker2PMFlag.Add(newMarker, flag);
                // ClipPointMarkersToChart picks the clipped or the unclipped overlay.
                // RemovePointMarker removes the flag from both overlays, so either choice can be
                // undone.
                if (ClipPointMarkersToChart)
                    mainCanvasOverlay.Children.Add(flag);
                else
                    mainCanvasOverlayNonClip.Children.Add(flag);
            }
            return newMarker;
        }
        /// <summary>
        /// Overload without a label. The collection returns a value that is passed to
        /// GetPointMarker to fetch the new marker. Unlike the labelled overload, only XValue is
        /// copied onto the flag.
        /// </summary>
        protected virtual PointMarker AddPointMarker(double time, double YValue, ChartObject chartObject
                    , enumPointMarkerType eType, enumPointMarkerMode Mode)
        {
            int velueAdded = 0;
            if (chartObject != null)
                velueAdded = PointMarkers.AddPointMarker(time, YValue, chartObject, Mode);
            else
                velueAdded = PointMarkers.AddPointMarker(time, YValue, Mode);
            PointMarker newMarker = PointMarkers.GetPointMarker(velueAdded);
            PointMarkerFlag flag = new PointMarkerFlag(newMarker, eType, Mode);
            flag.MarkerRightClicked += pointMarker_MarkerRightClicked;
            flag.OffsetChanged += PMOffset_ValueChanged;
            flag.UpdateGridValueRequest += PMOffset_UpdateGridValueRequest;
            flag.MainCanvas = mainCanvas;
            flag.XValue = time;
            Canvas.SetZIndex(flag, 1000);
            mapPointMarker2PMFlag.Add(newMarker, flag);
            if (ClipPointMarkersToChart)
                mainCanvasOverlay.Children.Add(flag);
            else
                mainCanvasOverlayNonClip.Children.Add(flag);
            return newMarker;
        }

        /// <summary>
        /// Drag handler for a point-marker flag. The offset is a horizontal distance in canvas
        /// units, measured from where the drag started.
        /// </summary>
        protected virtual void PMOffset_ValueChanged(object sender, PMOffsetChangedEventArgs e)
        {
            PointMarkerFlag movingPMFlag = (PointMarkerFlag)sender;
            double _mouseXDelta = e.Offset;

            // Only a Double X axis moves the flag here. For other axis types the drag only
            // triggers a redraw.
            if (XAxisDataType == XAxisDataType.Double)
            {
                // traces hosted on a Double X axis, point markers are restricted to Y0 primary (left)
                Point ValueAtMouseDownTransformedToChart = Data2CanvasTransformPoint(new Point(movingPMFlag.ValueAtMouseDown, 0), false, 0, 1);
                // The start value is converted to canvas X, the drag offset is added, and the
                // result is converted back. Y offset 0 and scale 1 on the left axis are used
                // because only X matters here.
                Point valueAfterOffset = Canvas2DataTransformPoint(new Point(ValueAtMouseDownTransformedToChart.X + _mouseXDelta, 0), false, 0, 1);

                // NaN coordinates are replaced by a fixed number so that the range comparisons
                // below always compare real values.
                if (Double.IsNaN(valueAfterOffset.X))
                {
                    valueAfterOffset.X = 10;
                }
                if (Double.IsNaN(valueAfterOffset.Y))
                {
                    valueAfterOffset.Y = 10;
                }
                // If the drag started outside the view and is heading back into it, the drag
                // origin and the flag snap to the nearer view edge. Otherwise the new X is clamped
                // to [StartX, StartX+SpanX]. With StartX 0 and SpanX 10, a new X of 12 becomes 10.
                if (movingPMFlag.ValueAtMouseDown < this.StartX && valueAfterOffset.X - movingPMFlag.ValueAtMouseDown > 0)
                {
                    //if value at mouse down is out of the start-end range but after the offset it comes inside the range, move it
                    movingPMFlag.ValueAtMouseDown = movingPMFlag.XValue = StartX;
                }
                else if (movingPMFlag.ValueAtMouseDown > this.StartX + this.SpanX && valueAfterOffset.X - movingPMFlag.ValueAtMouseDown < 0)
                {
                    //if value at mouse down is out of the start-end range but after the offset it comes inside the range, move it
                    movingPMFlag.ValueAtMouseDown = movingPMFlag.XValue = StartX + SpanX;
                }
                else if (valueAfterOffset.X <= this.StartX)
                {
                    movingPMFlag.XValue = StartX;
                    movingPMFlag.RelatedPointMarker.XValue = StartX;
                }
                else if (valueAfterOffset.X >= this.StartX + this.SpanX)
                {
                    movingPMFlag.XValue = StartX + SpanX;
                    movingPMFlag.RelatedPointMarker.XValue = StartX + SpanX;
                }
                else
                {
                    movingPMFlag.XValue = valueAfterOffset.X;
                    movingPMFlag.RelatedPointMarker.XValue = valueAfterOffset.X;
                }

                // When the marker belongs to a trace, its Y snaps to the data point found for the
                // new X. Without a trace, the index is -1 and Y is left unchanged.
                int idx = movingPMFlag.RelatedPointMarker.Trace != null ? DataUtilities.Instance.GetDataPointsIndexforPM(movingPMFlag.RelatedPointMarker.Trace.Data.DataPoints, movingPMFlag.XValue) : -1;
                if (idx >= 0)
                {
                    double yValue = movingPMFlag.RelatedPointMarker.Trace.Data.DataPoints[idx].Y;
                    movingPMFlag.YValue = yValue;
                    movingPMFlag.RelatedPointMarker.YValue = yValue;
                }
                // Listeners are told about the move only for a Double X axis, and they receive the
                // original offset.
                OnPMMarkerOffsetChanged(new PMOffsetChangedEventArgs(movingPMFlag, e.Offset));
            }
            // The chart is redrawn for every axis type, even when the flag was not moved.
            Update(false);
        }

        protected virtual void PMOffset_UpdateGridValueRequest(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Removes the marker from the model, then its flag from both overlays (only one of them
        /// holds it), then its map entry. The flag is read from the map before that entry is
        /// removed.
        /// </summary>
        public virtual void RemovePointMarker(PointMarker pointMarker)
        {
            PointMarkers.PointMarkers.Remove(pointMarker);

            PointMarkerFlag flag = mapPointMarker2PMFlag[pointMarker];
            this.mainCanvasOverlay.Children.Remove(flag);
            this.mainCanvasOverlayNonClip.Children.Remove(flag);
            this.mapPointMarker2PMFlag.Remove(pointMarker);
        }

        /// <summary>
        /// Creates the annotation in the model, using the trace-bound overload when a trace is
        /// given, then fetches it by the returned value. The marker shows the label as its tooltip
        /// and goes on the clipped overlay only.
        /// </summary>
        public virtual Annotation AddAnnotation(int categoryID, double time, string label, ChartObject chartObject)
        {
            int vs;
            if (chartObject != null)
                vs = Annotations.AddAnnotation(categoryID, time, label, chartObject);
            else
                vs = Annotations.AddAnnotation(categoryID, time, label);
            Annotation annotation = Annotations.GetAnnotation(vs);
            AnnotationCategory category = Annotations.GetCategory(annotation.CategoryID);

            AnnotationMarker marker = new AnnotationMarker(annotation);
            marker.ToolTip = label;
            marker.MarkerClicked += marker_MarkerClicked;
            marker.MarkerRightClicked += marker_MarkerRightClicked;
            Canvas.SetZIndex(marker, 1000);
            ennotationMarkers.Add(annotation, marker);
            this.mainCanvasOverlay.Children.Add(marker);

            // The minimal view shares the marker's brush and is stored by annotation. It is not
            // put on the canvas here; AddAnnotationMinimalView does that.
            AnnotationMinimalView am = new AnnotationMinimalView(annotation);
            am.Brush = marker.Brush;
            AnnotationMinimalViews.Add(annotation, am);

            return annotation;
        }

        public virtual void RemoveAnnotation(Annotation annotation)
        {
            // If the editor is showing this annotation, it is closed before the model and visuals
            // are removed.
            if (IsAnnotationControlOpen)
            {
                if (AnnotationView.Annotation == annotation)
                {
                    AnnotationView.DoClose();
                }
            }

            // Removes the model entry by ID, then the marker from the overlay and the marker map,
            // and finally the minimal view's visuals from the canvas.
            Annotations.RemoveAnnotation(annotation.ID);
            AnnotationMarker marker = ennotationMarkers[annotation];
            this.mainCanvasOverlay.Children.Remove(marker);
            ennotationMarkers.Remove(annotation);

            AnnotationMinimalView mview = AnnotationMinimalViews[annotation];
            RemoveAnnotationMinimalView(mview);
        }

        /// <summary>
        /// Removes the view and its connection line from the overlay, in the reverse order of
        /// AddAnnotationMinimalView.
        /// </summary>
        protected virtual void RemoveAnnotationMinimalView(AnnotationMinimalView mview)
        {
            mainCanvasOverlay.Children.Remove(mview.Connection);
            mainCanvasOverlay.Children.Remove(mview);
        }

        protected virtual void AddAnnotationMinimalView(AnnotationMinimalView mview)
        {
            // The connection line is added before the view, so at equal z-index the view draws
            // over its own line.
            mainCanvasOverlay.Children.Add(mview.Connection);
            mainCanvasOverlay.Children.Add(mview);
        }

        /// <summary>
        /// Opens the annotation editor. Only one editor exists at a time, so any open one is closed
        /// first.
        /// </summary>
        public virtual void OpenAnnotationControl(Annotation annotation, bool isInsert)
        {
            if (IsAnnotationControlOpen)
            {
                AnnotationView.DoClose();
            }

            this.AnnotationView = new AnnotationView(annotation, this.Annotations, this.chartObjects);
            this.AnnotationView.Closed += AnnotationControl_Closed;
            this.AnnotationView.Deleted += AnnotationControl_Deleted;
            this.AnnotationView.MovedWindow += AnnotationControl_MovedWindow;
            this.AnnotationView.AnnotationValueChanged += AnnotationView_TagValueChanged;
            // Tag records whether this is a new insert. AnnotationControl_Closed reads it to
            // delete a new annotation whose edit was cancelled.
            this.AnnotationView.Tag = isInsert;
            this.AnnotationView.IsTraceSelectionEnabled = IsTraceSelectionEnabled;
            this.AnnotationView.Init();
            // Z-index 1001 puts the editor above the markers and flags, which use 1000.
            Canvas.SetZIndex(this.AnnotationView, 1001);

            // A fresh connection line is added before the editor so that the editor draws on top
            // of it.
            this.AnnotationView.Connection = new Line();
            mainCanvasOverlay.Children.Add(this.AnnotationView.Connection);
            mainCanvasOverlay.Children.Add(this.AnnotationView);

            this.IsAnnotationControlOpen = true;
            bool isReposition = false;
            // A width of 0 means no size has been saved yet, since the field starts at the default
            // Size. After the first close, the saved size is reused, and so is the saved position
            // if the editor's right and bottom edges still fall inside the canvas. Otherwise the
            // editor is placed next to its marker.
            if (this.previousAnnotationViewSize.Width != 0)
            {
                this.AnnotationView.Width = this.previousAnnotationViewSize.Width;
                this.AnnotationView.Height = this.previousAnnotationViewSize.Height;
                if (((this.previousAnnotationViewPosition.X + this.AnnotationView.Width) < this.mainCanvas.ActualWidth)
                    && (previousAnnotationViewPosition.Y + this.AnnotationView.Height) < this.mainCanvas.ActualHeight)
                {
                    isReposition = true;
                    Canvas.SetLeft(this.AnnotationView, this.previousAnnotationViewPosition.X);
                    Canvas.SetTop(this.AnnotationView, this.previousAnnotationViewPosition.Y);
                }
            }

            if (!isReposition)
            {
                this.PositionAnnotationControl(this.AnnotationView);
            }

            // Renders the annotations again so their comments are displayed (Correlation Chart).
            this.RenderAnnotations();
        }

        protected virtual void AnnotationView_TagValueChanged(object sender, EventArgs e)
        {
            Update();
        }

        protected virtual void AnnotationView_ViewAllTagsRequest(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When the editor window is moved, the connection line is redrawn and the new offset from
        /// the marker is saved.
        /// </summary>
        protected virtual void AnnotationControl_MovedWindow(object sender, EventArgs e)
        {
            this.PositionAnnotationsViewControlConnection((AnnotationView)sender, false);
        }

        /// <summary>
        /// Takes the editor and its line off the overlay and clears the open flag. AnnotationView
        /// itself still refers to the closed editor.
        /// </summary>
        protected virtual void RemoveAnnotationView()
        {
            this.mainCanvasOverlay.Children.Remove(this.AnnotationView);
            this.mainCanvasOverlay.Children.Remove(this.AnnotationView.Connection);
            this.IsAnnotationControlOpen = false;
        }

        /// <summary>
        /// Finds the canvas point of an annotation. For a trace, it uses the trace's left- or
        /// right-axis transform with that trace's offset and scale, and the Y of the sample found
        /// at the annotation time.
        /// </summary>
        protected virtual Point GetAnnotationMarkerPosition(Annotation anotation)
        {
            Point markerPosition = new Point(double.NaN, double.NaN);

            Matrix transVertical;

            if (anotation.Trace != null)
            {
                ChartObject tr = anotation.Trace;
                if (tr.YAxisType == YAxisType.Left)
                {
                    transVertical = Data2CanvasTransformation(false, tr.VerticalControl.Value, tr.VerticalScale);
                }
                else
                {
                    transVertical = DataRight2CanvasTransformation(false, tr.VerticalControl.Value, tr.VerticalScale);
                }

                int index = -1;

                DoubleDataConstantSamplePeriodPoints dataDoubleConstSamplePoints = tr.Data.DoubleDataConstantSamplePeriodPoints;
                if (dataDoubleConstSamplePoints != null)
                {
                    // Reduced constant-period data stores envelopes. The average is preferred, and
                    // the max is used when there is no average.
                    double[] yData;
                    if (tr.Data.DoubleDataConstantSamplePeriodPoints.Avg != null)
                        yData = tr.Data.DoubleDataConstantSamplePeriodPoints.Avg;
                    else
                        yData = tr.Data.DoubleDataConstantSamplePeriodPoints.Max;
                    index = DataUtilities.Instance.GetReducedPointsIndex(dataDoubleConstSamplePoints, anotation.Time);

                    if (index >= 0)
                    {
                        // If no sample index is found, the point stays NaN so that the fallback
                        // below applies.
                        markerPosition = transVertical.Transform(new Point(anotation.Time, yData[index]));
                    }
                }
                else
                {
                    index = DataUtilities.Instance.GetDataPointsIndex(anotation.Trace.Data.DataPoints, anotation.Time);

                    if (index >= 0)
                    {
                        markerPosition = transVertical.Transform(new Point(anotation.Time, anotation.Trace.Data.DataPoints[index].Y));
                    }
                }
            }

            // Fallback: the annotation's time on the left-axis transform at Y 0, used when there
            // is no trace or no matching sample.
            if (double.IsNaN(markerPosition.X) && double.IsNaN(markerPosition.Y))
            {
                transVertical = Data2CanvasTransformation(true, 0, 1);
                markerPosition = transVertical.Transform(new Point(anotation.Time, 0));
            }

            // X is clamped to the canvas width, so an annotation outside the view is pinned to the
            // nearer edge.
            if (markerPosition.X < 0)
                markerPosition.X = 0;
            if (markerPosition.X > MainCanvasActualWidth)
                markerPosition.X = MainCanvasActualWidth;

            if (anotation.Trace == null)
                markerPosition.Y = this.mainCanvas.ActualHeight - 2; // a bit out of the xaxis so it does not interfere with user maarker usage

            return markerPosition;
        }

        public virtual void PositionAnnotationControl(AnnotationView markerView)
        {
            // The target point comes from the open AnnotationView's annotation, while the
            // placement is applied to markerView.
            Annotation anotation = this.AnnotationView.Annotation;
            Point initialTargetPoint = new Point(double.NaN, double.NaN);
            initialTargetPoint = GetAnnotationMarkerPosition(anotation);
            Point viewPosition = new Point();
            // Measuring with infinite space yields the editor's natural size before layout.
            // MarginSpace is then added to get the room it needs.
            markerView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size controlSize = markerView.RenderSize;
            Size desire = markerView.DesiredSize;
            Size size = new Size(desire.Width + markerView.MarginSpace.Width, desire.Height + markerView.MarginSpace.Height);

            // The editor goes to the left of and above the marker by default. It flips right if it
            // would cross the left edge, and down if it would cross the top. For a marker at
            // (50,200) and a size of 120x80, it goes right to 50+MarginSpace.Width and up to Y
            // 120.
            if ((initialTargetPoint.X - size.Width) < 0)
            {
                if ((initialTargetPoint.Y - size.Height) < 0)
                {
                    // goes right, goes down
                    viewPosition.X = initialTargetPoint.X + markerView.MarginSpace.Width;
                    viewPosition.Y = initialTargetPoint.Y;
                }
                else
                {
                    // goes right, goes up
                    viewPosition.X = initialTargetPoint.X + markerView.MarginSpace.Width;

                    viewPosition.Y = initialTargetPoint.Y - size.Height;
                }
            }
            else
            {
                if ((initialTargetPoint.Y - size.Height) < 0)
                {
                    // goes left goes down
                    viewPosition.X = initialTargetPoint.X - size.Width;
                    viewPosition.Y = initialTargetPoint.Y;
                }
                else
                {
                    //goes left goes up
                    viewPosition.X = initialTargetPoint.X - size.Width;
                    viewPosition.Y = initialTargetPoint.Y - size.Height;
                }
            }
            Canvas.SetLeft(markerView, viewPosition.X);
            Canvas.SetTop(markerView, viewPosition.Y);
            // Draws the connection and records the editor's offset from the marker.
            PositionAnnotationsViewControlConnection(markerView, false);
        }

        public virtual void PositionAnnotationsViewControlConnection(AnnotationView markerView, bool doNotSaveOffset)
        {
            // Styles the connection as a one-pixel light gray dotted line running from the
            // editor's centre to the annotation marker.
            Line connection = markerView.Connection;
            BrushConverter brushConverter = new BrushConverter();
            connection.Stroke = Brushes.LightGray;
            connection.StrokeThickness = 1;
            connection.StrokeDashArray = new DoubleCollection(new double[] { 1, 1 });

            Point initialTargetPoint = GetAnnotationMarkerPosition(markerView.Annotation);
            Point existingPosition = new Point();
            connection.X2 = initialTargetPoint.X;
            connection.Y2 = initialTargetPoint.Y;
            existingPosition.X = Canvas.GetLeft(markerView);
            existingPosition.Y = Canvas.GetTop(markerView);
            // Uses the laid-out size when there is one. Before the first layout, ActualWidth is 0,
            // so the editor is measured instead.
            Size markerViewSize;
            if (markerView.ActualWidth != 0)
                markerViewSize = new Size(markerView.ActualWidth, markerView.ActualHeight);
            else
            {
                markerView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                markerViewSize = markerView.DesiredSize;
            }
            connection.X1 = existingPosition.X + (markerViewSize.Width / 2);
            connection.Y1 = existingPosition.Y + (markerViewSize.Height / 2);

            // Stores the editor's top-left corner relative to the marker. With the editor at
            // (200,50) and the marker at (260,140), the stored offset is (-60,-90). Passing true
            // for doNotSaveOffset keeps the earlier offset.
            if (!doNotSaveOffset)
                markerView.AnnotationMarkerOffset = new Point(existingPosition.X - connection.X2, existingPosition.Y - connection.Y2);
        }

        /// <summary>
        /// Places the compact annotation view next to a canvas point and draws a solid white line
        /// to that point. CalculateHeight runs first because Height is used in all of the placement
        /// checks below.
        /// </summary>
        public virtual void PositionAnnotationMinimalViewControl(AnnotationMinimalView markerView, Point timeCanvasPosition)
        {
            Point viewPosition = new Point();

            double htGap = 20;
            double htOffset = 30;
            Line connection = markerView.Connection;
            connection.Stroke = Brushes.White;
            connection.StrokeThickness = 1;
            connection.X2 = timeCanvasPosition.X;
            connection.Y2 = timeCanvasPosition.Y;

            markerView.TextPlacement = VerticalAlignment.Top;
            //place vertically UP by default
            markerView.CalculateHeight();//recalcu heightUy

            // By default the view sits 20 to the left of the point and above it. It flips 30 to
            // the right if it would cross the left edge, and below the point if it would cross the
            // top. The line starts at the view's near side, VerticalGap+1 from its top when placed
            // below, or from its bottom when placed above.
            if ((timeCanvasPosition.X - markerView.Width) < 0)//if box is not fitting on screen horizontally
            {
                if ((timeCanvasPosition.Y - markerView.Height) < 0)
                {
                    //place vertically bottom
                    markerView.TextPlacement = VerticalAlignment.Bottom;
                    viewPosition.X = timeCanvasPosition.X + htOffset;
                    viewPosition.Y = timeCanvasPosition.Y;
                    connection.X1 = viewPosition.X;
                    connection.Y1 = viewPosition.Y + markerView.VerticalGap + 1;
                }
                else
                {
                    //place vertically up
                    markerView.TextPlacement = VerticalAlignment.Top;
                    viewPosition.X = timeCanvasPosition.X + htOffset;
                    viewPosition.Y = timeCanvasPosition.Y - markerView.Height;
                    connection.X1 = viewPosition.X;
                    connection.Y1 = viewPosition.Y - markerView.VerticalGap - 1 + markerView.Height;
                }
            }
            else
            {
                if ((timeCanvasPosition.Y - markerView.Height) < 0)
                {
                    //place vertically bottom
                    markerView.TextPlacement = VerticalAlignment.Bottom;
                    viewPosition.X = timeCanvasPosition.X - htGap - markerView.Width;
                    viewPosition.Y = timeCanvasPosition.Y;
                    connection.X1 = viewPosition.X + markerView.Width;
                    connection.Y1 = viewPosition.Y + markerView.VerticalGap + 1;
                }
                else
                {
                    //place vertically up
                    markerView.TextPlacement = VerticalAlignment.Top;
                    // Example: a point at (400,100) with a 150x60 view gives X 230 and Y 40, and
                    // the line starts at X 380 and Y 99-VerticalGap.
                    viewPosition.X = timeCanvasPosition.X - htGap - markerView.Width;
                    viewPosition.Y = timeCanvasPosition.Y - markerView.Height;
                    connection.X1 = viewPosition.X + markerView.Width;
                    connection.Y1 = viewPosition.Y - markerView.VerticalGap - 1 + markerView.Height;
                }
            }
            Canvas.SetLeft(markerView, viewPosition.X);
            Canvas.SetTop(markerView, viewPosition.Y);
        }

        /// <summary>
        /// Runs when the editor closes. It refreshes the marker tooltip with the possibly edited
        /// label, and saves the editor's position and size for the next OpenAnnotationControl.
        /// </summary>
        protected virtual void AnnotationControl_Closed(object sender, EventArgs e)
        {
            AnnotationView av = (AnnotationView)sender;

            if (ennotationMarkers.ContainsKey(av.Annotation))
            {
                ennotationMarkers[av.Annotation].ToolTip = av.Annotation.Label;
            }

            // the oclsest version of a "MVVM" "model" is the av.Annotation that the controlview holds
            this.previousAnnotationViewPosition = new Point(Canvas.GetLeft(av), Canvas.GetTop(av));
            this.previousAnnotationViewSize = new Size(av.ActualWidth, av.ActualHeight);

            // The editor is removed before RemoveAnnotation runs. That clears
            // IsAnnotationControlOpen, so RemoveAnnotation does not try to close this editor
            // again.
            this.RemoveAnnotationView();

            // is annotation insert complete? if so, OK = keep, cancel = delete the annotation.
            bool isNew = ((bool)av.Tag);
            // Tag is always a bool set by OpenAnnotationControl. A new annotation is deleted only
            // when the edit was not confirmed; an edited existing one is kept either way.
            if (!av.Result & isNew)
            {
                Annotation a = av.Annotation;
                this.RemoveAnnotation(a);
            }

            this.Update();
        }

        /// <summary>
        /// Runs when the user deletes from the editor. It removes the annotation's model entry,
        /// marker and minimal view, then the editor and its line, and then redraws the chart.
        /// </summary>
        protected virtual void AnnotationControl_Deleted(object sender, EventArgs e)
        {
            Annotation anotation = ((AnnotationView)sender).Annotation;
            RemoveAnnotation(anotation);
            this.RemoveAnnotationView();
            this.Update();
        }

        /// <summary>
        /// Positions every point-marker flag. Each marker in the model must have a flag in the map.
        /// Markers whose X lies in [StartX, EndX] get their own visibility setting, and all others
        /// are hidden.
        /// </summary>
        public virtual void RenderPointMarkers()
        {
            foreach (PointMarker pm in this.PointMarkers.PointMarkers)
            {
                PointMarkerFlag flag = mapPointMarker2PMFlag[pm];
                Point flagPosition = new Point();

                // if in chart limits, render
                // HACK - perhaps to fix full fixed? Might be not so good.
                if (pm.XValue >= this.StartX && pm.XValue <= this.EndX) // HACK changed properties to overriden virutals
                {
                    flag.Visibility = pm.PMVisibility;

                    bool ok = false;

                    if (pm.Trace != null)
                    {
                        ChartObject tr = pm.Trace;
                        int index;

                        // For reduced data the flag keeps the marker's X and uses the average, or
                        // else the max, envelope for Y. For raw data it snaps to the X and Y of
                        // the matching sample.
                        DoubleDataConstantSamplePeriodPoints dataDoubleConstSamplePoints = tr.Data.DoubleDataConstantSamplePeriodPoints;
                        if (dataDoubleConstSamplePoints != null)
                        {
                            double[] yData;
                            if (tr.Data.DoubleDataConstantSamplePeriodPoints.Avg != null)
                                yData = tr.Data.DoubleDataConstantSamplePeriodPoints.Avg;
                            else
                                yData = tr.Data.DoubleDataConstantSamplePeriodPoints.Max;
                            index = DataUtilities.Instance.GetReducedPointsIndex(dataDoubleConstSamplePoints, pm.XValue);

                            if (index >= 0)
                            {
                                Point intermediate = new Point(pm.XValue, yData[index]);
                                if (tr.YAxisType == YAxisType.Left)
                                    flagPosition = Data2CanvasTransformPoint(intermediate, false, tr.VerticalControl.Value, tr.VerticalScale);
                                else
                                    flagPosition = DataRight2CanvasTransformPoint(intermediate, false, tr.VerticalControl.Value, tr.VerticalScale);

                                // The flag is centred on the point, with its bottom 0.5 above it.
                                // For a flag 10 wide and 20 high at (100,50), it sits at left 95
                                // and top 29.5.
                                Canvas.SetLeft(flag, flagPosition.X - flag.Width / 2);
                                Canvas.SetTop(flag, flagPosition.Y - flag.Height - 0.5);
                                ok = true;
                            }
                        }
                        else
                        {
                            index = DataUtilities.Instance.GetDataPointsIndexforPM(pm.Trace.Data.DataPoints, pm.XValue);

                            if (index >= 0)
                            {
                                Point intermediate = new Point(pm.Trace.Data.DataPoints[index].X, pm.Trace.Data.DataPoints[index].Y);
                                if (tr.YAxisType == YAxisType.Left)
                                    flagPosition = Data2CanvasTransformPoint(intermediate, false, tr.VerticalControl.Value, tr.VerticalScale);
                                else
                                    flagPosition = DataRight2CanvasTransformPoint(intermediate, false, tr.VerticalControl.Value, tr.VerticalScale);

                                // eMyMisses flags are centred on the point in both directions and
                                // moved 5 to the right, instead of standing above it.
                                if (flag.Type == enumPointMarkerType.eMyMisses)
                                {
                                    Canvas.SetLeft(flag, flagPosition.X - flag.Width / 2 + 5);
                                    Canvas.SetTop(flag, flagPosition.Y - flag.Height / 2 + 0);
                                    ok = true;
                                }
                                else
                                {
                                    Canvas.SetLeft(flag, flagPosition.X - flag.Width / 2);
                                    Canvas.SetTop(flag, flagPosition.Y - flag.Height - 0.5);
                                    ok = true;
                                }
                            }
                        }

                        //The point marker moves with the vertical offset.
                        //if sample index fails because of y value sometimes due to the limited resoluton of the chart
                        //use default x axis sampling
                        if (index < 0)
                        {
                            // With no matching sample, the position falls back to the marker's
                            // time at Y 0 on the left axis.
                            flagPosition = Data2CanvasTransformPoint(new Point(pm.XValue, 0), false, 0, 1);
                        }
                    }
                    else
                    {
                        flagPosition = Data2CanvasTransformPoint(new Point(pm.XValue, 0), false, 0, 1);
                    }

                    // place it on the time axis, but below the y axis
                    if (!ok && this.IsRealNumber(flagPosition.Y) && this.IsRealNumber(flagPosition.X))
                    {
                        if (flag.Type == enumPointMarkerType.eMyMisses)
                        {
                            Canvas.SetLeft(flag, flagPosition.X - flag.Width / 2 + 5);
                            Canvas.SetTop(flag, flagPosition.Y - flag.Height / 2 + 0);
                        }
                        else
                        {
                            Canvas.SetLeft(flag, flagPosition.X - flag.Width / 2);
                            Canvas.SetTop(flag, flagPosition.Y - flag.Height - 0.5);
                        }
                        flagPosition.Y = this.mainCanvas.ActualHeight - 2; // a bit out of the xaxis so it does not interfere with user maarker usage
                    }
                }
                else
                {
                    flag.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
