/*
 * Handles mouse wheel, key, mouse-leave, capture-loss and left-button input for the chart, turning
 * each into a zoom, pan, selection, time-range selection, zoom-box, drag-drop or annotation action
 * depending on CursorMode and a set of state flags. Left-button-down records what is starting (for
 * example isPanning, isZoomInRegionStarted, isInSelectTimeSizeMode or
 * isInMouseLeftClickTraceActionMode) and usually captures the mouse; left-button-up releases
 * capture and finishes whichever action those flags say is still open. Wheel zooming goes to
 * ScaleChangeRequest subscribers when there are any; otherwise it rescales the selected traces,
 * the X axis or the location bar itself. Selection changes are reported through
 * RaiseChartObjectSelectionChanged, which compares selectedChartObjects against
 * previousSelectedChartObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.ChartControl
{
    public abstract partial class BaseChartComponent : UserControl
    {
        /// <summary>
        /// Wheel zoom: a forward turn (positive Delta) halves the visible span and a backward turn
        /// doubles it. Y zoom applies when traces are selected, the mouse is off the location bar
        /// and Y zoom is allowed; otherwise the X axis zooms, and over the location bar the zoom
        /// anchors on the horizontal reference instead of the mouse.
        /// </summary>
        protected virtual void Control_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Point mouseChartPoint = GetChartPosition(true, e); // In DPI-scaled pixels
            // The wheel does nothing while wheel zoom is disabled or while another zoom is still
            // in progress.
            if (this.IsZoomMouseWheelEnabled && !this.isZooming) {
                // When a ScaleChangeRequest handler exists, the chart changes no scales itself and
                // only tells the handler which axis the wheel meant.
                if (ScaleChangeRequest != null) {
                  // Vertical only when at least one trace is selected, the mouse is not over the
                  // location bar and Y zoom is allowed; the horizontal flag is always the
                  // opposite, so exactly one axis is requested.
                  bool isSourceVertical = this.selectedChartObjects.Count > 0 && !this.LocationBar.IsMouseOver && this.AllowYZoom;
                  ChartScaleEventArgs scaleArgs = new ChartScaleEventArgs { 
                    IsVerticalScale = isSourceVertical};
                  if (scaleArgs.IsVerticalScale) {
                    scaleArgs.SelectedChartObjects = this.selectedChartObjects;
                  }
                  scaleArgs.IsHorizontalScale = !isSourceVertical;
                  this.ScaleChangeRequest(this, scaleArgs);
                }
                else if (this.selectedChartObjects.Count > 0 && !this.LocationBar.IsMouseOver && this.AllowYZoom && !this.AllowXaxisZoomOnly) 
                {
                    //---------------- This is the main application-facing way of raising events to notice trace Y zooming -----
                    foreach (ChartObject co in this.chartObjects)
                    {
                        // Every selected trace steps one scale; a negative Delta (wheel backward)
                        // asks for the next greater scale.
                        if (co.IsSelected) {
                            IsVerticalScaleAuto = false;
                            this.SetNextVerticalScale(co, e.Delta < 0);
                        }
                    }
                    // Manual Y zoom switches off automatic Y scaling before the view-changed
                    // notification goes out.
                    SetIsAutoScrollAutoScaleYOnAndRaise(false);
                    OnViewWindowChanged();
                }
                else if (!this.LocationBar.IsMouseOver)
                {
                    //-------------- This is for zooming in the X axis -------------------------
                    if (!IsZoomingPanningAffectingTriggerOffset){
                      // Maps the DPI-scaled mouse point into data coordinates, so the zoom is
                      // anchored on the data value under the cursor.
                      Matrix m = Canvas2DataTransformation(true);
                      this.StartZoom("Mouse wheel", mouseChartPoint, m.Transform(mouseChartPoint));
                      // Positive Delta passes 0.5 and negative passes 2.0, the same halving and
                      // doubling used for SpanX in the trigger-offset branch.
                      this.PanZoomMouseWheelScroll(e.Delta > 0 ? 0.5 : 2.0);
                      this.StopZooming();
                    }
                    else {
                      // Example: SpanX 10 gives 5 for a forward turn and 20 for a backward turn,
                      // before BoundCoerceHorizontalSpan limits it.
                      double newSpanX = e.Delta > 0 ? (SpanX / 2) : (SpanX * 2);
                      newSpanX = BoundCoerceHorizontalSpan(newSpanX);

                      double startX;
                      // The reference time is the left edge, middle or right edge of the current
                      // view, matching HorizontalReferencePosition.
                      switch (HorizontalReferencePosition)
                      {
                        case HorizontalReferencePositionEnum.Left:
                            startX = StartX;
                            break;
                        case HorizontalReferencePositionEnum.Center:
                            startX = StartX+ SpanX / 2.0;
                            break;
                        case HorizontalReferencePositionEnum.Right:
                            startX = StartX + SpanX;
                            break;
                        default:
                            throw new NotImplementedException();
                      }

                      Matrix m = Canvas2DataTransformation(true);
                      Point chartPoint = m.Transform(mouseChartPoint);
                      double mouseRatioBasedOnStartSpan;
                      // A zero span would divide by zero, so the ratio falls back to 1, which
                      // places the mouse at the right edge.
                      if (SpanX != 0)
                      {
                        // Fraction of the old span at which the mouse sits; with StartX 0, SpanX
                        // 10 and the mouse at 4 it is 0.4.
                        mouseRatioBasedOnStartSpan = Math.Abs((chartPoint.X - this.StartX) / SpanX);
                      }
                      else {
                        mouseRatioBasedOnStartSpan = 1;
                      }
                      // Trigger offset chosen so the point under the mouse keeps its relative
                      // place. Example with Left reference, StartX 0, SpanX 10, mouse at 4 and new
                      // span 5: -4 + 5 * 0.4 + 0 = -2; with Center reference startX is 5, giving
                      // 3.
                      double newXTime = -chartPoint.X + (newSpanX) * mouseRatioBasedOnStartSpan + startX;
                      // The offset is written before the new span is applied; the span is then
                      // coerced against its end limits and the view is rebuilt from the horizontal
                      // reference.
                      TriggerTimeOffset.Value = newXTime;
                      SpanX = newSpanX;
                      BoundCoerceSpanXBasedOnEndXMinMax();
                      ResetViewBasedOnHorizontalReference();
                      SetIsAutoScrollAutoScaleXOnAndRaise(false);
                    }
                }
                else {
                  //------------------ This is for (re)positioning the  Trigger position , using the location bar.-----------
                  Point horzRef;
                  // Over the location bar the zoom anchors on the reference time instead of the
                  // mouse position.
                  switch (HorizontalReferencePosition) {
                    case HorizontalReferencePositionEnum.Left:
                      horzRef = new Point(StartX, 0);
                      break;
                    case HorizontalReferencePositionEnum.Center:
                      horzRef = new Point(StartX + (SpanX / 2.0), 0);
                      break;
                    case HorizontalReferencePositionEnum.Right:
                      horzRef = new Point(StartX + SpanX, 0);
                      break;
                    default:
                      throw new NotImplementedException();
                  }
                  StartZoom("Mouse wheel location bar", mouseChartPoint, horzRef);
                  this.PanZoomMouseWheelScroll(e.Delta > 0 ? 0.5 : 2.0);
                  this.StopZooming();
                }
                // Cursor readouts would point at stale positions after the rescale, so the value
                // grid, the tracking circle and every per-trace tooltip are hidden before trace
                // data is refreshed.
                this.MouseCursorTraceValueGrid.Visibility = Visibility.Hidden;
                this.MouseCursorTraceCircle.Visibility = Visibility.Hidden;
                foreach (PointToolTip ptt in this.PointToolTipsForChartObjects.Values) {
                  ptt.ContainerGrid.Visibility = Visibility.Hidden;
                  ptt.Circle.Visibility = Visibility.Hidden;
                }
                UpdateTraceDataFromDataSourceAndUpdate();
            }
        }
        /// <summary>
        /// Leaving the control hides the X-position line, its label and the per-trace tooltips, but
        /// only while the X-position line option is on.
        /// </summary>
        private void Control_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.IsMouseXPositionLineVisiible) {
              this.mouseXPositonPath.Visibility = Visibility.Hidden;
              this.mouseXPositionPathLabel.Visibility = Visibility.Hidden;
            }
            if (this.IsMouseXPositionLineVisiible){
              foreach (PointToolTip ptt in this.PointToolTipsForChartObjects.Values) {
                ptt.ContainerGrid.Visibility = Visibility.Hidden;
                ptt.Circle.Visibility = Visibility.Hidden;
              }
            }
        }
        private void Control_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Sets the chart object's vertical scale to the next larger or smaller scale
        /// depending on "greaterThan" variable.
        /// </summary>  
        protected void SetNextVerticalScale(ChartObject chartObject, bool greaterThan)
        {
            // Trace types other than Analog, Digital and Bus keep this default, so they are set to
            // scale 1.0.
            double newScale = 1.0;

            if (chartObject.Type == ChartObjectType.Analog) {
                // Analog traces step through their own scale list from GetVerticalScales; Digital
                // and Bus traces share DigitalVerticalScales.
                List<double> verticalScales = GetVerticalScales(chartObject);
                newScale = GetNextScale(chartObject.VerticalScale, verticalScales, greaterThan);
            }
            else if (chartObject.Type == ChartObjectType.Digital || chartObject.Type == ChartObjectType.Bus) {
                List<double> verticalScales = this.DigitalVerticalScales.ToList();
                newScale = GetNextScale(chartObject.VerticalScale, verticalScales, greaterThan);
            }

            SetVerticalScale(chartObject, newScale);
        }
        /// <summary>
        /// Escape first leaves zoom-in-region mode, otherwise closes an open annotation control;
        /// any other key, or Escape with neither state active, returns PinchZoom or Select mode to
        /// Pointer.
        /// </summary>
        protected virtual void Control_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.IsInZoomInRegionMode && e.Key == Key.Escape)
            {
                ChangeToZoomInRegionMode(false);
            } 
            else if (this.IsAnnotationControlOpen && e.Key == Key.Escape) {
                this.AnnotationView.DoClose();
            }
            else {
              if (this.CursorMode == CursorMode.PinchZoom || this.CursorMode == CursorMode.Select) {
                this.SetCursorMode(CursorMode.Pointer);
              }
            }
        }
        protected virtual void Control_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// If capture is lost in the middle of a drag, for example to another window, any pan or
        /// zoom still running is stopped so the state flags do not stay set; this only happens when
        /// some pan or zoom option is enabled.
        /// </summary>
        protected virtual void Control_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e){
          if (this.IsZoomEnabled || this.IsZoomTraceEnabled || this.IsPanEnabled || this.IsPanTraceEnabled) {
            if (this.isPanning) {
              this.StopPanning();
            }
            if (this.isZooming) {
              this.StopZooming();
            }
          }
        }
        protected virtual void Control_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Read by mouseDownCursorTimer_Elapsed to tell whether the button is still held when
            // the timer fires.
            isMouseLeftButtonDown = true;
            // Two positions are needed: DPI-scaled pixels for hit tests and data mapping, and
            // mathematical coordinates for the zoom box and panning.
            Point mouseChartPointDpiScaled = GetChartPosition(true, e);// In DPI-scaled pixels
            Point mouseChartPoint = GetChartPosition(false, e); // In MAthematical coordinates
            bool clickedWithinChartObjects = false;
            ChartObject clickedChartObject = null;
            this.didStartDragDropAction = false;

            Matrix m = Canvas2DataTransformation(true);
            Point pChartPoint = m.Transform(mouseChartPointDpiScaled);

            // The data X under the click; TimeClicked is raised with it on every left press,
            // whatever the cursor mode.
            double timeClickedContext = pChartPoint.X;
            this.OnTimeClicked(new TimeClickedEventArgs(timeClickedContext));

            if (this.CursorMode == CursorMode.Pointer)
            {
                if (this.IsHitDetectionEnabled && !this.IsInZoomInRegionMode)
                {
                    // Hit testing only runs for points inside mainCanvas bounds, so clicks on
                    // surrounding parts never select a trace.
                    if (this.IsPointWithinUIControlBounds(e.GetPosition(this.mainCanvas), this.mainCanvas)) {
                        clickedWithinChartObjects = this.DetectClickHit(mouseChartPointDpiScaled, out clickedChartObject, true); // Will be true if the mouse is clicked within charted data.
                    }
                    else {
                        clickedWithinChartObjects = false;
                    }
                    // Hit actions run even when nothing was hit; a selection-changed event goes
                    // out only if they report that they acted.
                    this.OnMouseLeftDownHitActions();
                    if (this.didTakeMouseDownHitAction)
                    {
                        this.RaiseChartObjectSelectionChanged();
                    }
                    this.Update();
                }

                // The branches are checked in order: a trace hit wins, then a click off the traces
                // while a time selection is shown only hides that selection, then zoom-box
                // drawing, then general panning.
                if (clickedWithinChartObjects && !this.IsInZoomInRegionMode)
                {
                    if (this.IsPanTraceEnabled)
                    { // The user has left clicked on a visible chart object on the chart.
                        this.isInMouseLeftClickTraceActionMode = true;
                        this.selectTraceStartChartPoint = mouseChartPointDpiScaled;

                        // One-shot 50 ms timer: if the button is still down when it fires, the
                        // cursor changes to show a drag is possible, so a quick click never
                        // flashes the drag cursor.
                        var timer = new System.Timers.Timer();
                        timer.AutoReset = false;
                        timer.Interval = 50;
                        timer.Elapsed += mouseDownCursorTimer_Elapsed;
                        timer.Start();
                    }
                    else if (this.isTraceDragDropEnabled) {
                        if (this.DragDropRequest != null) {
                            // isInDragTraceMode is true only while the drag-drop request is being
                            // raised; didStartDragDropAction stays set so button-up skips its hit
                            // actions.
                            this.isInDragTraceMode = true;
                            this.didStartDragDropAction = true;
                            ChartDataExportEventArgs args = this.PrepareDataRegionEventArgs();
                            this.OnDragDropRequest(args);
                        }
                        this.isInDragTraceMode = false;
                    }
                }
                else if (this.isSelectTimeVisible && !clickedWithinChartObjects)
                {
                    this.SetSelectTimeIsVisibile(false);
                }
                else if (this.IsInZoomInRegionMode)
                { // this is the user clicking within the zoomintime/voltage region mode, so let's capture the mouse
                    // Zoom-box drawing only starts if the mouse can be captured, so the release is
                    // still received if the pointer leaves the control.
                    if (this.CaptureMouse())
                    {
                        this.isZoomInRegionStarted = true;
                        // The box starts with zero size at the click point, in mathematical
                        // coordinates.
                        this.zoomInRegionOrgin = mouseChartPoint;
                        this.zoomInRegionRect.X = mouseChartPoint.X;
                        this.zoomInRegionRect.Y = mouseChartPoint.Y;
                        this.zoomInRegionRect.Width = 0;
                        this.zoomInRegionRect.Height = 0;

                        Rectangle rect = this.zoomBoxDrawRect;
                        rect.Stroke = Brushes.White;
                        rect.StrokeDashArray = new DoubleCollection(new double[] { 2, 2 });
                        rect.StrokeThickness = 1;
                        rect.IsHitTestVisible = false;

                        // The same rectangle is reused for every zoom box, so it is added to the
                        // canvas only the first time; adding a WPF element that already has a
                        // parent throws.
                        if (!this.mainCanvas.Children.Contains(rect))
                        {
                            this.mainCanvas.Children.Add(rect);
                        }
                    }
                }
                else if (this.IsPanEnabled && this.IsPointWithinControl(mouseChartPoint, mainCanvas)) {
                    // Panning needs mouse capture; the pan axes come from AllowXPan and AllowYPan
                    // and auto-scroll is turned off so it does not fight the drag.
                    if (this.CaptureMouse()) {
                        this.isPanXEnabled = this.AllowXPan;
                        this.isPanYEnabled = this.AllowYPan;
                        this.SetAutoScrollEnabled(false);
                        this.StartPan("General Pan", mouseChartPoint);
                        this.panZoomLastUpdateDataTime = DateTime.Now;
                    }
                }
            }
            else if (this.CursorMode == CursorMode.Select) {
                // Select mode begins a zero-width time range at the clicked time; the initial
                // click time is kept as the fixed end while the range is sized.
                if (this.CaptureMouse()) {
                    this.selectTimeStart = timeClickedContext;
                    this.selectTimeSpan = 0;
                    this.selectTimeInitialClick = timeClickedContext;
                    this.SetSelectTimeIsVisibile(true);
                    this.isInSelectTimeSizeMode = true;
                    this.UpdateTraceDataFromDataSourceAndUpdate();
                }
            }
            else if (this.CursorMode == CursorMode.PinchZoom) {
                this.pinchZoomToolStartChartPointDPIScaled = mouseChartPointDpiScaled;
            }
            else if (this.CursorMode == CursorMode.InsertAnnotation && this.IsInAnnotationMode) {
                if (this.IsPointWithinUIControlBounds(e.GetPosition(this.mainCanvas), this.mainCanvas)) {
                    clickedWithinChartObjects = this.DetectClickHit(mouseChartPointDpiScaled, out clickedChartObject, true); // Will be true if the mouse is clicked within charted data.
                }
                else {
                    clickedWithinChartObjects = false;
                }
                // Annotation mode is switched off before inserting, so each click in that mode
                // inserts a single annotation.
                this.SetAnnotationMode(false);
                this.OnInsertAnnotation(timeClickedContext, clickedChartObject);
            }
            // Focus is requested after every left press so the key handlers receive later
            // keystrokes.
            this.GetFocus();
        }

        /// <summary>
        /// Changes only markers present in mapPointMarker2PMFlag; an unknown marker is returned
        /// unchanged. The map entry is removed and added again under the same key so the stored
        /// flag carries the new value.
        /// </summary>
        public virtual PointMarker ChangePointMarkerLabelVisibility(PointMarker oldPM, Visibility newVisibility){
          if (this.mapPointMarker2PMFlag.ContainsKey(oldPM)) {
            PointMarkerFlag tempPMFlag = this.mapPointMarker2PMFlag[oldPM];
            this.mapPointMarker2PMFlag.Remove(oldPM);
            oldPM.LabelVisibility = newVisibility;
            tempPMFlag.LabelVisibility = newVisibility;
            this.mapPointMarker2PMFlag.Add(oldPM, tempPMFlag);
          }
          return oldPM;
        }

        public virtual PointMarker ChangePointMarkerVisibility(PointMarker oldPM, Visibility newVisibility)
        {
          if (this.mapPointMarker2PMFlag.ContainsKey(oldPM))
          {
            PointMarkerFlag tempPMFlag = this.mapPointMarker2PMFlag[oldPM];
            this.mapPointMarker2PMFlag.Remove(oldPM);
            oldPM.PMVisibility = newVisibility;
            tempPMFlag.PMVisibility = newVisibility;
            this.mapPointMarker2PMFlag.Add(oldPM, tempPMFlag);
          }
          return oldPM;
        }
        public virtual PointMarker ChangePointMarkerLabel(PointMarker oldPM, string strLabel)
        {
          if (this.mapPointMarker2PMFlag.ContainsKey(oldPM))
          {
            PointMarkerFlag tempPMFlag = this.mapPointMarker2PMFlag[oldPM];
            this.mapPointMarker2PMFlag.Remove(oldPM);
            oldPM.Label = strLabel;
            tempPMFlag.PMLabel = strLabel;
            this.mapPointMarker2PMFlag.Add(oldPM, tempPMFlag);
          }
          return oldPM;
        }
        /// <summary>
        /// Adds a callout annotation at the clicked time, attached to the clicked trace or to none,
        /// opens it for editing, raises AnnotationInsert and then clears the trace selection.
        /// </summary>
        protected virtual void OnInsertAnnotation(double time, ChartObject clickedChartObject) {
          Annotation annotation = null;
          // An annotation can be associated with ~>1~ ChartObject or stand alone 0 ChartOjects
          if (clickedChartObject != null) {
            annotation = this.AddAnnotation(AnnotationType.Callout, time, "", clickedChartObject);
          }
          else {
            annotation = this.AddAnnotation(AnnotationType.Callout, time, "", null);
          }
          this.OpenAnnotationControl(annotation, true);
          //Prepare and raise WSL message
          AnnotationInsertEventArgs annotInsertedArgs= new AnnotationInsertEventArgs(clickedChartObject, time);
          if (this.AnnotationInsert != null) {
            this.AnnotationInsert(this, annotInsertedArgs);
          }
          this.DeselectAllTraces();
    }
        /// <summary>
        /// Hiding uses Collapsed, so the selection border and edge paths take no layout space while
        /// hidden.
        /// </summary>
        protected virtual void SetSelectTimeIsVisibile(bool isVisible) {
          Visibility visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
          this.selectTimeBorder.Visibility = visibility;
          this.selectTimeLeftPath.Visibility = visibility;
          this.selectTimeRightPath.Visibility = visibility;
          this.isSelectTimeVisible = isVisible;
        }
        /// <summary>
        /// Runs on a timer thread, so the cursor change is posted to the UI thread through the
        /// Dispatcher. No cursor change happens if the button was released or a vertical,
        /// horizontal or drag trace action has already begun.
        /// </summary>
        protected virtual void mouseDownCursorTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // If mouse left button is still pressed, then choose sizeall cursor or custom drag and drop cursor
            if (this.isMouseLeftButtonDown && !this.isInTraceVerticalOffsetMode && !this.isInTraceHorizontalOffsetMode && !this.isInDragTraceMode) {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    // A custom trace cursor is used only when drag-drop is enabled and such a
                    // cursor exists; otherwise the size-all cursor shows.
                    if (this.isTraceDragDropEnabled && this.traceHitCursor != null) {
                        this.Cursor = this.traceHitCursor;
                    }
                    else {
                        this.Cursor = Cursors.SizeAll;
                    }
                }));
            }
        }
        /// <summary>
        /// Added traces are those selected now but not before; removed traces are those selected
        /// before but not now. Example: previous {A, B} and current {B, C} give added {C} and
        /// removed {A}. previousSelectedChartObjects is not updated here.
        /// </summary>
        public virtual void RaiseChartObjectSelectionChanged() {
          ChartObjectSelectionChangedEventArgs args = new ChartObjectSelectionChangedEventArgs();
          // A copy, so later changes to selectedChartObjects do not change what handlers received.
          args.SelectedChartObjects = new List<ChartObject>(this.selectedChartObjects);
          // Added items
          List<ChartObject> addedItems = new List<ChartObject>();
          foreach (ChartObject co in this.selectedChartObjects) {
            if (!this.previousSelectedChartObjects.Contains(co)) {
              addedItems.Add(co);
            }
          }
          args.AddedChartObjects = addedItems;
          // Removed items
          addedItems = new List<ChartObject>();
          foreach (ChartObject co in this.previousSelectedChartObjects) {
            if (!this.selectedChartObjects.Contains(co)) {
              addedItems.Add(co);
            }
          }
          args.RemovedChartObjects = addedItems;
          // Set markers to the currently selected chartobject
          if (this.IsSelectedTraceAsSourceForMarkers) {
            // When the selected trace drives markers, every marker is tied to the first selected
            // trace and made draggable; with no selection markers keep their association but
            // cannot be dragged. Each marker raises an offset-changed event either way.
            foreach (MarkerOffset marker in Markers) {
              if (this.selectedChartObjects.Count > 0) {
                marker.AssociatedChartObjects.Clear();
                marker.AssociatedChartObjects.Add(this.selectedChartObjects.First());
                marker.IsDraggable = true;
              }
              else {
                marker.IsDraggable = false;
              }
              this.OnMarkerOffsetChanged(new MarkerOffsetChangedEventArgs(marker, marker.Value));
            }
          }
          if (this.ChartObjectSelectionChanged != null) {
            this.ChartObjectSelectionChanged(this, args);
          }
          if (this.UseDiffDecimalPlacesYForDiffChartObjects) {
            // Decimal places follow the selected trace only when exactly one trace is selected;
            // otherwise the current value stays.
            if (this.selectedChartObjects.Count == 1) {
              this.DecimalPlacesY = this.selectedChartObjects[0].DecimalPlacesY;
            }
          }
        }
        protected virtual void Control_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // These variables indicates which semi-complex action is still being executed and
            // needs to be complete now the mouse button has been raised.
            isMouseLeftButtonDown = false;
            // Capture is released first, whatever action is finishing, so a drag never leaves the
            // mouse captured.
            this.ReleaseMouseCapture();

            if (this.CursorMode == CursorMode.Pointer)
            {
                // Skipped after a drag-drop started on button-down, so dropping a trace does not
                // also change the selection.
                if (this.IsHitDetectionEnabled && !this.IsInZoomInRegionMode && !this.didStartDragDropAction)
                {
                    this.OnMouseLeftUpHitActions();
                    if (this.didTakeMouseUpHitAction)
                    {
                        this.RaiseChartObjectSelectionChanged();
                    }
                    this.Update();
                }

                // Ends a press-and-drag on a trace: all trace drag flags are cleared and the
                // cursor goes back to the arrow.
                if (this.isInMouseLeftClickTraceActionMode)
                {
                    Mouse.Capture(null);
                    this.StopPanning();

                    this.isInMouseLeftClickTraceActionMode = false;
                    this.isInTraceVerticalOffsetMode = false;
                    this.isInTraceHorizontalOffsetMode = false;
                    this.isInDragTraceMode = false;
                    this.Cursor = Cursors.Arrow;
                    this.OnViewWindowChanged();

                    UpdateTraceDataFromDataSourceAndUpdate();
                }
                else if (this.IsInZoomInRegionMode)
                {
                    // If the box zoom succeeds, zoom-in-region mode is left; otherwise the mode
                    // stays on so the user can draw again.
                    if (this.ZoomInRegion(this.zoomInRegionRect))
                    {
                        this.ChangeToZoomInRegionMode(false);
                    }
                    else
                    {
                        this.ChangeToZoomInRegionMode(true);
                    }
                    this.OnViewWindowChanged();

                    UpdateTraceDataFromDataSourceAndUpdate();
                }
                else if ((this.IsPanEnabled || this.IsPanTraceEnabled) && this.isPanning)
                {
                    Mouse.Capture(null);
                    this.StopPanning();
                    this.OnViewWindowChanged();

                    UpdateTraceDataFromDataSourceAndUpdate();
                }
            }
            else if (this.CursorMode == CursorMode.Select) {
                // Releasing the button fixes the selected time range and returns to Pointer mode.
                Mouse.Capture(null);
                this.isInSelectTimeSizeMode = false;
                this.SetCursorMode(CursorMode.Pointer);
                this.Update();
            }
            else if (this.CursorMode == CursorMode.PinchZoom) {
                // Ends a pinch zoom, clears the trace scale flags and restores X and Y zoom from
                // AllowXZoom and AllowYZoom.
                this.StopZooming();
                this.Cursor = Cursors.SizeAll;
                this.isInTraceHorizontalScaleMode = false;
                this.isInTraceVerticalScaleMode = false;
                this.isZoomXEnabled = this.AllowXZoom;
                this.isZoomYEnabled = this.AllowYZoom;
                this.OnViewWindowChanged();
                UpdateTraceDataFromDataSourceAndUpdate();
            }
        }
    }
}
