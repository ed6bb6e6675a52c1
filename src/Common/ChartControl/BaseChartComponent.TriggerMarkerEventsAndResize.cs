/*
 * Builds the trigger-level controls and overload text, and turns mouse drags of markers and
 * trigger levels into data values. Drag handlers map the marker's value at mouse down to canvas
 * pixels, add the drag offset, and map back to data units. They clamp or snap the result,
 * re-render through Update or Render, and raise the chart's change events. Layout methods set grid
 * column and row sizes and size child controls from the canvases' actual sizes. Canvas size
 * changes start resizeTimer, whose handler queues one Resize at a time on the Dispatcher, guarded
 * by resizeDoneEvent. Separate refresh entry points handle language, settings and chart-object
 * changes.
 */
using Keysight.BenchVue.Common.Resources.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Provides core functionality of WPF chart control
    /// </summary>
    public abstract partial class BaseChartComponent : UserControl
    {
        #region Protected Methods
        /// <summary>
        /// Adds a TriggerLevel control to the chart by instantiating the control and adding to the canvas
        /// </summary>
        protected virtual void AddTriggerLevelControl()
        {
            // The main trigger level is the only one of the four controls in this method that is
            // added to a canvas (rightCanvas2) and subscribed to. The high, low and time controls
            // are created and configured here but get no handlers in this method.
            TriggerLevel = new TriggerLevel();
            TriggerLevel.HorizontalContentAlignment = HorizontalAlignment.Right;
            TriggerLevel.LabelText = "T";
            TriggerLevel.MainCanvas = mainCanvas;
            TriggerLevel.Visibility = Visibility.Visible;
            rightCanvas2.Children.Add(TriggerLevel.Element);

            // These subscriptions send the drag start, each drag step and the drag end to the
            // TriggerLevel_* handlers below. Those handlers raise the chart's trigger events and
            // re-render.
            TriggerLevel.ValueChangeStarted += TriggerLevel_ValueChangeStarted;
            TriggerLevel.ValueChanged += TriggerLevel_ValueChanged;
            TriggerLevel.ValueChangeCompleted += TriggerLevel_ValueChangeCompleted;

            TriggerHighLevel = new TriggerLevel();
            TriggerHighLevel.HorizontalContentAlignment = HorizontalAlignment.Right;
            TriggerHighLevel.LabelText = "HT";
            TriggerHighLevel.MainCanvas = mainCanvas;
            TriggerHighLevel.Visibility = Visibility.Visible;

            TriggerLowLevel = new TriggerLevel();
            TriggerLowLevel.HorizontalContentAlignment = HorizontalAlignment.Right;
            TriggerLowLevel.LabelText = "LT";
            TriggerLowLevel.MainCanvas = mainCanvas;
            TriggerLowLevel.Visibility = Visibility.Visible;

            TriggerTime = new TriggerLevel();
            TriggerTime.HorizontalContentAlignment = HorizontalAlignment.Right;
            TriggerTime.LabelText = "Ti";
            TriggerTime.MainCanvas = mainCanvas;
            TriggerTime.Visibility = Visibility.Visible;

            // The visible one-pixel white trigger line on the overlay canvas. This method only
            // sets its brush and thickness; its geometry is not set here.
            triggerLinePath = new Path();
            triggerLinePath.Stroke = Brushes.White;
            triggerLinePath.StrokeThickness = 1;
            mainCanvasOverlay.Children.Add(triggerLinePath);

            // A second, 10-pixel-wide path is added after the visible line, so it sits above it in
            // the overlay's z-order and gets mouse hits first. It uses a Transparent brush rather
            // than none because WPF hit-tests transparent strokes, which makes the thin line easy
            // to grab.
            double triggerLinePathGrabThickness = 10;
            triggerLineGrabPath = new Path();
            triggerLineGrabPath.Stroke = Brushes.Transparent;
            triggerLineGrabPath.StrokeThickness = triggerLinePathGrabThickness;
            // The north-south resize cursor matches the vertical-only drag the trigger level
            // performs.
            triggerLineGrabPath.Cursor = Cursors.SizeNS;
            // A click on the wide path is passed to TriggerLevel.StartDrag, so dragging the line
            // behaves like dragging the "T" control itself.
            triggerLineGrabPath.MouseLeftButtonDown += TriggerLinePath_MouseLeftButtonDown;
            mainCanvasOverlay.Children.Add(triggerLineGrabPath);
        }

        /// <summary>
        /// Adds the red overload message to the center of the chart
        /// </summary>
        protected virtual void AddOverloadMessageTextBlock()
        {
            // The message starts collapsed. Its text comes from CommonStrings, and
            // UpdateOnLanguageChange reads it again when the language changes.
            OverloadMessageTextBlock = new TextBlock();
            OverloadMessageTextBlock.Foreground = Brushes.Red;
            OverloadMessageTextBlock.Text = CommonStrings.MeasurementSpecialValueOverload;
            OverloadMessageTextBlock.Visibility = Visibility.Collapsed;
            mainCanvasOverlay.Children.Add(OverloadMessageTextBlock);
        }

        /// <summary>
        /// Handles the UpdateGridValueRequest event of the MarkerOffset control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void MarkerOffset_UpdateGridValueRequest(object sender, EventArgs e)
        {
            // The direct cast throws InvalidCastException if the event is raised by anything other
            // than a MarkerOffset.
            MarkerOffset marker = (MarkerOffset)sender;
            // For a horizontal marker, each chart object's vertical offset and scale map the data
            // Y to grid Y. Each pass overwrites GridValue, so the last object in chartObjects
            // decides the result. With no chart objects, GridValue is left unchanged.
            if (marker.Orientation == MarkerOrientation.Horizontal)
            {
                foreach (ChartObject chartObject in chartObjects)
                {
                    Matrix transform = Data2GridTransformation(chartObject.VerticalControl.Value, chartObject.VerticalScale);
                    Point inverseTransformImageDataPoint = transform.Transform(new Point(0, marker.Value));
                    marker.GridValue = inverseTransformImageDataPoint.Y;
                }
            }
            else if (marker.Orientation == MarkerOrientation.Vertical)
            {
                // A vertical marker needs no per-object parameters because the X mapping is
                // shared, so a single Data2GridTransformPoint call gives its grid X.
                Point inverseTransformImageDataPoint = Data2GridTransformPoint(new Point(marker.Value, 0));
                marker.GridValue = inverseTransformImageDataPoint.X;
            }
        }

        /// <summary>
        /// Handles the ValueChanged event of the MarkerOffset control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MarkerOffsetChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void MarkerOffset_ValueChanged(object sender, MarkerOffsetChangedEventArgs e)
        {
            // The offset is a canvas-pixel distance applied to the marker's position at mouse
            // down, not to its current value. Each event therefore recomputes the value from that
            // anchor instead of adding small steps together.
            MarkerOffset marker = (MarkerOffset)sender;
            double offset = e.Offset;
            Point transformImageDataPoint;
            Point inverseTransformImageDataPoint;
            // Vertical markers move along X. The long branch keeps whole-number positions for long
            // X axes; the double branch stores floating values and may snap them.
            if (marker.Orientation == MarkerOrientation.Vertical)
            {
                if (XAxisDataType == XAxisDataType.Double)
                {
                    // Data X becomes canvas X, the pixel offset is added, and the sum goes back to
                    // data X. This keeps the drag correct whatever the current zoom or span.
                    transformImageDataPoint = Data2CanvasTransformPoint(new Point(marker.ValueAtMouseDown, 0));
                    //Add screen offset and map back to image offset
                    inverseTransformImageDataPoint = Canvas2DataTransformPoint(new Point(transformImageDataPoint.X + offset, 0));
                    // Clamping applies only when the anchor already lies outside
                    // StartX..StartX+SpanX and the drag moves back toward the range. The marker
                    // and its anchor then jump to the nearest edge. For example, with StartX 0,
                    // SpanX 100 and an anchor of -20, dragging right to -15 sets both to 0. A drag
                    // that starts inside the range is not clamped here.
                    if (marker.ValueAtMouseDown < StartX && inverseTransformImageDataPoint.X - marker.ValueAtMouseDown > 0)
                    {
                        marker.Value = marker.ValueAtMouseDown = StartX;
                    }
                    else if (marker.ValueAtMouseDown > StartX + SpanX && inverseTransformImageDataPoint.X - marker.ValueAtMouseDown < 0)
                    {
                        marker.Value = marker.ValueAtMouseDown = StartX + SpanX;
                    }
                    else
                    {
                        marker.Value = inverseTransformImageDataPoint.X;
                    }

                    // Snapping runs after the clamp, so the final value can be any X of the chosen
                    // chart object's data points.
                    if (IsSnapVerticalMarkersToDataPointEnabled)
                    {
                        SnapVerticalMarkersToDataPoint(marker);
                    }
                    // Only the double branch refreshes the overlay text. The long branch leaves
                    // OverlayValueControlTextBlock as it was.
                    marker.OverlayValueControlTextBlock.Text = marker.Value.ToString();
                }
                else if (XAxisDataType == XAxisDataType.Long)
                {
                    // The long path follows the same pixel round trip, anchored on
                    // ValueLongAtMouseDown and bounded by StartXLong and StartXLong+SpanXLong. It
                    // does not snap.
                    transformImageDataPoint = Data2CanvasTransformPoint(new Point(marker.ValueLongAtMouseDown, 0));
                    //Add screen offset and map back to image offset
                    inverseTransformImageDataPoint = Canvas2DataTransformPoint(new Point(transformImageDataPoint.X + offset, 0));
                    if (marker.ValueLongAtMouseDown < StartXLong && inverseTransformImageDataPoint.X - marker.ValueLongAtMouseDown > 0)
                    {
                        marker.ValueLongAtMouseDown = marker.ValueLong = StartXLong;
                    }
                    else if (marker.ValueLongAtMouseDown > StartXLong + SpanXLong && inverseTransformImageDataPoint.X - marker.ValueLongAtMouseDown < 0)
                    {
                        marker.ValueLongAtMouseDown = marker.ValueLong = StartXLong + SpanXLong;
                    }
                    else
                    {
                        // The cast truncates toward zero, so a mapped 12.9 becomes 12 and -3.7
                        // becomes -3.
                        marker.ValueLong = (long)inverseTransformImageDataPoint.X;
                    }
                }
                else
                {
                    // Any other XAxisDataType value makes a vertical-marker drag throw
                    // NotImplementedException.
                    throw new NotImplementedException();
                }
            }
            else if (marker.Orientation == MarkerOrientation.Horizontal && !marker.IsThisLimitMarker)
            {
                // Grid-fixed horizontal markers work in grid units through the Grid2Canvas and
                // Canvas2Grid transforms, so their position does not depend on any trace's scale.
                if (marker.HorizontalMarkerFixedToGrid)
                {
                    Matrix transform = Grid2CanvasTransformation(false);
                    Point transformMarkerDataPoint = transform.Transform(new Point(0, marker.ValueAtMouseDown));
                    //Add screen offset and map back to image offset
                    Matrix inverseTransform = Canvas2GridTransformation(true);
                    inverseTransformImageDataPoint = inverseTransform.Transform(new Point(0, transformMarkerDataPoint.Y + offset));
                    // GridValue is set before the bounds test so that the test sees the dragged
                    // position.
                    marker.GridValue = inverseTransformImageDataPoint.Y;

                    // In these two edge cases, only ValueAtMouseDown moves to gridBase.EndY or
                    // gridBase.StartY. GridValue keeps the value assigned just above.
                    if (marker.GridValue > gridBase.EndY && marker.ValueAtMouseDown > inverseTransformImageDataPoint.Y)
                    {
                        marker.ValueAtMouseDown = gridBase.EndY;
                    }
                    else if (marker.GridValue < gridBase.StartY && marker.ValueAtMouseDown < inverseTransformImageDataPoint.Y)
                    {
                        marker.ValueAtMouseDown = gridBase.StartY;
                    }
                    else
                    {
                        marker.GridValue = inverseTransformImageDataPoint.Y;
                    }
                }
                else
                {
                    // When all traces share one Y axis, the first chart object's scale is used and
                    // the loop breaks at once. Bounds are the chart-wide StartY and EndY.
                    if (IsYAxisSameForAllTraces)
                    {
                        foreach (ChartObject chartObject in chartObjects)
                        {
                            Matrix transform = Data2CanvasTransformation(false, chartObject.VerticalControl.Value, chartObject.VerticalScale);
                            Point transformMarkerDataPoint = transform.Transform(new Point(0, marker.ValueAtMouseDown));
                            //Add screen offset and map back to image offset
                            Matrix inverseTransform = Canvas2DataTransformation(false, chartObject.VerticalControl.Value, chartObject.VerticalScale);
                            inverseTransformImageDataPoint = inverseTransform.Transform(new Point(0, transformMarkerDataPoint.Y + offset));
                            // As in the vertical case, clamping happens only when the anchor lies
                            // outside StartY..EndY and the drag moves back toward that range. Both
                            // Value and the anchor then become the edge.
                            if (marker.ValueAtMouseDown < StartY && inverseTransformImageDataPoint.Y - marker.ValueAtMouseDown > 0)
                            {
                                marker.Value = marker.ValueAtMouseDown = StartY;
                            }
                            else if (marker.ValueAtMouseDown > EndY && inverseTransformImageDataPoint.Y - marker.ValueAtMouseDown < 0)
                            {
                                marker.Value = marker.ValueAtMouseDown = EndY;
                            }
                            else
                            {
                                marker.Value = inverseTransformImageDataPoint.Y;
                            }
                            break;// Since Y axis is same for all traces, doesn't make sense to compute for all trace
                        }
                    }
                    else if (marker.AssociatedChartObjects.Count > 0)
                    {
                        // A marker tied to specific traces uses the first associated object's
                        // offset and scale. It takes its own bounds from that trace instead of the
                        // chart-wide StartY and EndY.
                        ChartObject chartObject = marker.AssociatedChartObjects.First();
                        Matrix transform = Data2CanvasTransformation(false, chartObject.VerticalControl.Value, chartObject.VerticalScale);
                        Point transformMarkerDataPoint = transform.Transform(new Point(0, marker.ValueAtMouseDown));
                        //Add screen offset and map back to image offset
                        Matrix inverseTransform = Canvas2DataTransformation(false, chartObject.VerticalControl.Value, chartObject.VerticalScale);
                        inverseTransformImageDataPoint = inverseTransform.Transform(new Point(0, transformMarkerDataPoint.Y + offset));
                        double max = chartObject.EndY;
                        // The lower bound lies NumberYGrid+1 divisions below EndY. For example,
                        // EndY 10, VerticalScale 2 and NumberYGrid 9 give min = 10 - 2*10 = -10.
                        double min = chartObject.EndY - chartObject.VerticalScale * (gridBase.NumberYGrid + 1);
                        if (marker.ValueAtMouseDown < min && inverseTransformImageDataPoint.Y - marker.ValueAtMouseDown > 0)
                        {
                            marker.Value = marker.ValueAtMouseDown = min;
                        }
                        else if (marker.ValueAtMouseDown > max && inverseTransformImageDataPoint.Y - marker.ValueAtMouseDown < 0)
                        {
                            marker.Value = marker.ValueAtMouseDown = max;
                        }
                        else
                        {
                            marker.Value = inverseTransformImageDataPoint.Y;
                        }
                    }
                    else
                    {
                        // In this fallback, every chart object is processed in turn. Each pass
                        // overwrites Value, and a clamp also moves ValueAtMouseDown, which changes
                        // the input for the next pass, so the last object decides the result. With
                        // no chart objects, the value is unchanged.
                        foreach (ChartObject chartObject in chartObjects)
                        {
                            Matrix transform = Data2CanvasTransformation(false, chartObject.VerticalControl.Value, chartObject.VerticalScale);
                            Point transformMarkerDataPoint = transform.Transform(new Point(0, marker.ValueAtMouseDown));
                            //Add screen offset and map back to image offset
                            Matrix inverseTransform = Canvas2DataTransformation(false, chartObject.VerticalControl.Value, chartObject.VerticalScale);
                            inverseTransformImageDataPoint = inverseTransform.Transform(new Point(0, transformMarkerDataPoint.Y + offset));
                            if (marker.ValueAtMouseDown < StartY && inverseTransformImageDataPoint.Y - marker.ValueAtMouseDown > 0)
                            {
                                marker.Value = marker.ValueAtMouseDown = StartY;
                            }
                            else if (marker.ValueAtMouseDown > EndY && inverseTransformImageDataPoint.Y - marker.ValueAtMouseDown < 0)
                            {
                                marker.Value = marker.ValueAtMouseDown = EndY;
                            }
                            else
                            {
                                marker.Value = inverseTransformImageDataPoint.Y;
                            }
                        }
                    }
                }
            }
            
            else if (marker.Orientation == MarkerOrientation.Horizontal && marker.IsThisLimitMarker && !AreLimitMarkersFixed)
            {
                // Limit markers move only while AreLimitMarkersFixed is false. The marker stored
                // under key "1" is the first limit, and any other limit marker is treated as the
                // second.
                bool IsFirstLimitMarker = false;
                bool IsSecondLimitMarker = false;
                if (marker == LimitMarkers["1"])
                {
                    IsFirstLimitMarker = true;
                }
                else
                {
                    IsSecondLimitMarker = true;
                }

                foreach (ChartObject chartObject in chartObjects)
                {
                    Matrix transform = Data2CanvasTransformation(false, chartObject.VerticalControl.Value, chartObject.VerticalScale);
                    Point transformMarkerDataPoint = transform.Transform(new Point(0, marker.ValueAtMouseDown));
                    //Add screen offset and map back to image offset
                    Matrix inverseTransform = Canvas2DataTransformation(false, chartObject.VerticalControl.Value, chartObject.VerticalScale);
                    inverseTransformImageDataPoint = inverseTransform.Transform(new Point(0, transformMarkerDataPoint.Y + offset));
                    // The range is read from the Y label texts: the first label is the maximum and
                    // the last is the minimum. double.Parse uses the current culture and throws
                    // FormatException if a label is not a plain number.
                    double max = double.Parse(gridBase.YLabels[0].Text.ToString());
                    double min = double.Parse(gridBase.YLabels[gridBase.YLabels.Count - 1].Text.ToString());
                    if (marker.ValueAtMouseDown < min && inverseTransformImageDataPoint.Y - marker.ValueAtMouseDown > 0)
                    {
                        marker.Value = marker.ValueAtMouseDown = min;
                    }
                    else if (marker.ValueAtMouseDown > max && inverseTransformImageDataPoint.Y - marker.ValueAtMouseDown < 0)
                    {
                        marker.Value = marker.ValueAtMouseDown = max;
                    }
                    else
                    {
                        marker.Value = inverseTransformImageDataPoint.Y;

                        // Marker "1" is kept at or above marker "2" and at most max. Marker "2" is
                        // kept at or below marker "1" and at least min. For example, if marker "2"
                        // is at 3 and marker "1" is dragged to 2, marker "1" is set to 3. These
                        // ordering rules run only when no edge clamp applied.
                        if (IsFirstLimitMarker)
                        {
                            if (marker.Value < LimitMarkers["2"].Value)
                            {
                                marker.Value = LimitMarkers["2"].Value;
                            }

                            if (marker.Value > max)
                            {
                                marker.Value = max;
                            }
                        }

                        if (IsSecondLimitMarker)
                        {
                            if (marker.Value > LimitMarkers["1"].Value)
                            {
                                marker.Value = LimitMarkers["1"].Value;
                            }

                            if (marker.Value < min)
                            {
                                marker.Value = min;
                            }
                        }
                    }
                }
            }

            // Dragging any non-limit marker turns off auto scroll. Limit markers leave it as it
            // is.
            if (!marker.IsThisLimitMarker)
                SetAutoScrollEnabled(false);

            // The chart re-renders with redrawTraces set to false before the event is raised. A
            // limit marker dragged while AreLimitMarkersFixed is true matches no branch above, but
            // it still reaches this render and the event.
            Update(false);
            // Both branches raise the same event with the marker and its final, clamped or snapped
            // value.
            if (!marker.IsThisLimitMarker)
                OnMarkerOffsetChanged(new MarkerOffsetChangedEventArgs(marker, marker.Value));
            else
                OnMarkerOffsetChanged(new MarkerOffsetChangedEventArgs(marker, marker.Value));
        }

        /// <summary>
        /// Snaps the vertical markers to the chart object's data points so that it can be used to select a single data point
        /// </summary>
        protected virtual void SnapVerticalMarkersToDataPoint(MarkerOffset markerOffset)
        {
            // The first selected chart object supplies the data points; if nothing is selected,
            // the first of ChartObjects does. The flag is set for any non-empty selection, so a
            // selected object with null DataPoints means no snap happens and no fallback is tried.
            bool entered = false;
            if (selectedChartObjects != null && selectedChartObjects.Count > 0)
            {
                entered = true;
                // Since we will always have the same number of data points for all chart objects, it doesn't matter which one we pick.
                ChartObject chartObject = selectedChartObjects.First<ChartObject>();
                if (chartObject.DataPoints != null)
                {
                    // The loop looks for the first pair of neighbouring points whose X values
                    // bracket the marker, so it assumes DataPoints is sorted by ascending X. A
                    // marker outside the first-to-last X range, or fewer than two points, matches
                    // no pair and leaves the value unchanged.
                    for (int i = 0; i < chartObject.DataPoints.Count - 1; i++)
                    {
                        Point dataPoint1 = chartObject.DataPoints[i];
                        Point dataPoint2 = chartObject.DataPoints[i + 1];
                        if (dataPoint1.X <= markerOffset.Value && dataPoint2.X >= markerOffset.Value)
                        {
                            // The nearer point wins, and an exact tie goes to the later point
                            // because the test uses a strict less-than. With points at 1.0 and
                            // 2.0, a marker at 1.4 snaps to 1.0 and one at 1.5 snaps to 2.0.
                            if (Math.Abs(dataPoint1.X - markerOffset.Value) < Math.Abs(dataPoint2.X - markerOffset.Value))
                            {
                                markerOffset.Value = dataPoint1.X;
                            }
                            else
                            {
                                markerOffset.Value = dataPoint2.X;
                            }
                            break;
                        }
                    }
                }
            }
            // The fallback source uses the same pair search as the selected-object path.
            if (!entered && ChartObjects.Count > 0)
            {
                // Since we will always have the same number of data points for all chart objects, it doesn't matter which one we pick.
                ChartObject chartObject = ChartObjects.First<ChartObject>();
                if (chartObject.DataPoints != null)
                {
                    for (int i = 0; i < chartObject.DataPoints.Count - 1; i++)
                    {
                        Point dataPoint1 = chartObject.DataPoints[i];
                        Point dataPoint2 = chartObject.DataPoints[i + 1];
                        if (dataPoint1.X <= markerOffset.Value && dataPoint2.X >= markerOffset.Value)
                        {
                            if (Math.Abs(dataPoint1.X - markerOffset.Value) < Math.Abs(dataPoint2.X - markerOffset.Value))
                            {
                                markerOffset.Value = dataPoint1.X;
                            }
                            else
                            {
                                markerOffset.Value = dataPoint2.X;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event to notify chart has caught value change request started for trigger level control
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        protected virtual void TriggerLevel_ValueChangeStarted(object sender, EventArgs e)
        {
            // All four start handlers raise the same OnTriggerLevelChangeStarted, so listeners
            // cannot tell from this event which trigger control began moving.
            OnTriggerLevelChangeStarted();
        }

        /// <summary>
        /// Event to notify chart has caught value change request started for trigger high level control
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        protected virtual void TriggerHighLevel_ValueChangeStarted(object sender, EventArgs e)
        {
            OnTriggerLevelChangeStarted();
        }

        /// <summary>
        /// Event to notify chart has caught value change request started for trigger low level control
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        protected virtual void TriggerLowLevel_ValueChangeStarted(object sender, EventArgs e)
        {
            OnTriggerLevelChangeStarted();
        }

        /// <summary>
        /// Event to notify chart has caught value change request started for trigger time control
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        protected virtual void TriggerTime_ValueChangeStarted(object sender, EventArgs e)
        {
            OnTriggerLevelChangeStarted();
        }

        /// <summary>
        /// Event to notify chart has caught value change request for trigger level control
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        protected virtual void TriggerLevel_ValueChanged(object sender, TriggerLevelChangedCanvasValueEventArgs e)
        {
            // The pixel offset is turned into a data change: data 0 is mapped to canvas, the
            // offset is added, and the sum is mapped back, which leaves only the offset's size in
            // data units. For example, if 10 pixels equal 1 data unit, a 20-pixel offset gives a
            // newPosition.Y of 2 in magnitude, with the sign set by the transform. This needs
            // ParentChartObject to be set before a drag.
            double offset = e.CanvasOffset;

            Matrix transform = Data2CanvasTransformation(false, TriggerLevel.ParentChartObject.VerticalControl.Value, TriggerLevel.ParentChartObject.VerticalScale);
            Point transformda = transform.Transform(new Point(0.0, 0.0));

            Matrix Oppositetransform = Canvas2DataTransformation(false, TriggerLevel.ParentChartObject.VerticalControl.Value, TriggerLevel.ParentChartObject.VerticalScale);
            Point newPosition = Oppositetransform.Transform(new Point(0, transformda.Y + offset));

            // The change is added to the value at mouse down, not the current value, so each event
            // uses the total drag distance.
            TriggerLevel.Value = TriggerLevel.ValueAtMouseDown + newPosition.Y;
            // Listeners get the new value first, and then the chart re-renders with the trigger at
            // its new level.
            OnTriggerLevelChanged(new TriggerLevelChangedEventArgs(TriggerLevel.Value));
            Update();
        }

        /// <summary>
        /// Event to notify chart has caught value change request for trigger high level control
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        protected virtual void TriggerHighLevel_ValueChanged(object sender, TriggerLevelChangedCanvasValueEventArgs e)
        {
            // This uses the same pixel-to-data conversion as TriggerLevel_ValueChanged, with the
            // high-level control's parent trace scale, and raises OnTriggerHighLevelChanged.
            double offset = e.CanvasOffset;

            Matrix transform = Data2CanvasTransformation(false, TriggerHighLevel.ParentChartObject.VerticalControl.Value, TriggerHighLevel.ParentChartObject.VerticalScale);
            Point transformda = transform.Transform(new Point(0.0, 0.0));

            Matrix Oppositetransform = Canvas2DataTransformation(false, TriggerHighLevel.ParentChartObject.VerticalControl.Value, TriggerHighLevel.ParentChartObject.VerticalScale);
            Point newPosition = Oppositetransform.Transform(new Point(0, transformda.Y + offset));

            TriggerHighLevel.Value = TriggerHighLevel.ValueAtMouseDown + newPosition.Y;
            OnTriggerHighLevelChanged(new TriggerLevelChangedEventArgs(TriggerHighLevel.Value));
            Update();
        }

        /// <summary>
        /// Event to notify chart has caught value change request for trigger low level control
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        protected virtual void TriggerLowLevel_ValueChanged(object sender, TriggerLevelChangedCanvasValueEventArgs e)
        {
            // This uses the same pixel-to-data conversion, with the low-level control's parent
            // trace scale, and raises OnTriggerLowLevelChanged.
            double offset = e.CanvasOffset;

            Matrix transform = Data2CanvasTransformation(false, TriggerLowLevel.ParentChartObject.VerticalControl.Value, TriggerLowLevel.ParentChartObject.VerticalScale);
            Point transformda = transform.Transform(new Point(0.0, 0.0));

            Matrix Oppositetransform = Canvas2DataTransformation(false, TriggerLowLevel.ParentChartObject.VerticalControl.Value, TriggerLowLevel.ParentChartObject.VerticalScale);
            Point newPosition = Oppositetransform.Transform(new Point(0, transformda.Y + offset));

            TriggerLowLevel.Value = TriggerLowLevel.ValueAtMouseDown + newPosition.Y;
            OnTriggerLowLevelChanged(new TriggerLevelChangedEventArgs(TriggerLowLevel.Value));
            Update();
        }

        /// <summary>
        /// Event to notify chart has caught value change request for trigger time control
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        protected virtual void TriggerTime_ValueChanged(object sender, TriggerLevelChangedCanvasValueEventArgs e)
        {
            // The time control also goes through its parent trace's vertical offset and scale and
            // changes the Y component, like the level controls. It then raises
            // OnTriggerTimeChanged.
            double offset = e.CanvasOffset;

            Matrix transform = Data2CanvasTransformation(false, TriggerTime.ParentChartObject.VerticalControl.Value, TriggerTime.ParentChartObject.VerticalScale);
            Point transformda = transform.Transform(new Point(0.0, 0.0));

            Matrix Oppositetransform = Canvas2DataTransformation(false, TriggerTime.ParentChartObject.VerticalControl.Value, TriggerTime.ParentChartObject.VerticalScale);
            Point newPosition = Oppositetransform.Transform(new Point(0, transformda.Y + offset));

            TriggerTime.Value = TriggerTime.ValueAtMouseDown + newPosition.Y;
            OnTriggerTimeChanged(new TriggerLevelChangedEventArgs(TriggerTime.Value));
            Update();
        }

        /// <summary>
        /// Event to notify chart has caught value change completed for trigger level control
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        protected virtual void TriggerLevel_ValueChangeCompleted(object sender, TriggerLevelChangedEventArgs e)
        {
            // All four completion handlers pass their arguments unchanged to
            // OnTriggerLevelChangeCompleted and then re-render.
            OnTriggerLevelChangeCompleted(e);
            Update();
        }

        /// <summary>
        /// Event to notify chart has caught value change completed for trigger high level control
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        protected virtual void TriggerHighLevel_ValueChangeCompleted(object sender, TriggerLevelChangedEventArgs e)
        {
            OnTriggerLevelChangeCompleted(e);
            Update();
        }

        /// <summary>
        /// Event to notify chart has caught value change completed for trigger low level control
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        protected virtual void TriggerLowLevel_ValueChangeCompleted(object sender, TriggerLevelChangedEventArgs e)
        {
            OnTriggerLevelChangeCompleted(e);
            Update();
        }

        /// <summary>
        /// Event to notify chart has caught value change completed for trigger time control
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The event args</param>
        protected virtual void TriggerTime_ValueChangeCompleted(object sender, TriggerLevelChangedEventArgs e)
        {
            OnTriggerLevelChangeCompleted(e);
            Update();
        }

        /// <summary>
        /// Occurs when the user clicks on the TriggerLine (this element is the wide transparent one, making it easier to grab and drag the line).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        protected virtual void TriggerLinePath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The drag starts on the main TriggerLevel control, whose drag events lead to the
            // handlers above. Marking the routed event as handled stops it from bubbling to parent
            // elements, so they do not also react to the click.
            TriggerLevel.StartDrag(e);
            e.Handled = true;
            return;
        }

        /// <summary>
        /// Resize chart elements.
        /// </summary>
        protected virtual void Resize()
        {
            // The order matters: the render mode is chosen first, then the render source is
            // resized. Trace data is then refreshed from the source, and child controls are sized
            // last from the new actual sizes.
            DetermineRenderMode();
            ResizeChartRenderSource();
            UpdateTraceDataFromDataSourceAndUpdate();
            ResizeChildControls();
        }

        /// <summary>
        /// Sets grid column widths and row heights from the margin and labeling flags. Column 0 is
        /// 50 px for left Y labels, or 0 when the left margin is hidden; a visible left margin
        /// without labels leaves column 0 unchanged. Every path through the right-margin block sets
        /// the flag, so the method always returns true.
        /// </summary>
        protected virtual bool ResizeControlMainGrid()
        {
            bool isUpdateRequired = false;

            //Y-axis and location bar
            if (IsLeftMarginVisible)
            {
                if (IsGridYLabelingEnabled)
                {
                    mainGrid.ColumnDefinitions[0].Width = new GridLength(50, GridUnitType.Pixel);
                    isUpdateRequired = true;
                }
            }
            else
            {
                mainGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
                isUpdateRequired = true;
            }

            if (IsRightMarginVisible)
            {
                if (IsGridRightYLabelingEnabled)
                {
                    mainGrid.ColumnDefinitions[2].Width = new GridLength(40, GridUnitType.Pixel);
                    isUpdateRequired = true;
                }
                // Column 3 widens to 35 px when horizontal markers or the trigger level need room
                // for their handles, and otherwise shrinks to 10 px.
                if (AreAnyHorizontalMarkersVisible() || IsTriggerLevelEnabled)
                {
                    mainGrid.ColumnDefinitions[3].Width = new GridLength(35, GridUnitType.Pixel);
                    isUpdateRequired = true;
                }
                else
                {
                    mainGrid.ColumnDefinitions[3].Width = new GridLength(10, GridUnitType.Pixel);
                    isUpdateRequired = true;
                }
            }
            else
            {
                mainGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
                mainGrid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Pixel);
                isUpdateRequired = true;
            }

            if (IsBottomMarginVisible)
            {
                // Row5 is 16 px when the horizontal reference buttons or custom X grid labels are
                // in use. Hiding the bottom margin collapses Row3, Row4 and Row5.
                if (IsHorizontalReferenceButtonsEnabled || AllowCustomXGridLabel)
                {
                    Row5.Height = new GridLength(16.0, GridUnitType.Pixel);
                    isUpdateRequired = true;
                }
                else
                {
                    Row5.Height = new GridLength(0, GridUnitType.Pixel);
                    isUpdateRequired = true;
                }
            }
            else
            {
                Row3.Height = new GridLength(0, GridUnitType.Pixel);
                Row4.Height = new GridLength(0, GridUnitType.Pixel);
                Row5.Height = new GridLength(0, GridUnitType.Pixel);
                isUpdateRequired = true;
            }

            //Top margin
            if (!IsTopMarginVisible)
            {
                // A hidden top margin collapses Row0 and Row1. When the top margin is visible,
                // this method leaves those rows as they are.
                Row0.Height = new GridLength(0, GridUnitType.Pixel);
                Row1.Height = new GridLength(0, GridUnitType.Pixel);
                isUpdateRequired = true;
            }

            return isUpdateRequired;
        }

        /// <summary>
        /// Resize size of chart elements if parent container changes.
        /// </summary>
        public virtual void ResizeChildControls()
        {
            try
            {
                if (TriggerTimeOffset != null)
                {
                    // The negative top margin equal to the control's height draws it fully above
                    // its layout slot.
                    TriggerTimeOffset.Height = 17;
                    TriggerTimeOffset.Margin = new Thickness(0, -TriggerTimeOffset.Height, 0, 0);
                }
                if (TriggerLevel != null)
                {
                    // The trigger level control is sized to the current width of rightCanvas2, the
                    // canvas it was added to.
                    TriggerLevel.Width = rightCanvas2.ActualWidth;
                }

                if (HorizontalReferenceOffset != null)
                {
                    HorizontalReferenceOffset.Height = 15;
                    HorizontalReferenceOffset.Margin = new Thickness(0, -HorizontalReferenceOffset.Height, 0, 0);
                }
                double height;
                // The chained assignments set all three reference buttons to 15 by 15.
                LeftHorRefButton.Height = (CenterHorRefButton.Height =
                    (RightHorRefButton.Height = 15));
                LeftHorRefButton.Width = (CenterHorRefButton.Width =
                    (RightHorRefButton.Width = 15));

                // The three buttons are pinned to the top edge of their canvas.
                height = 0;
                Canvas.SetTop(LeftHorRefButton, height);
                Canvas.SetTop(CenterHorRefButton, height);
                Canvas.SetTop(RightHorRefButton, height);

                // Everything below, including marker sizing, annotation placement and the title
                // and location-bar sizing, runs only when Markers is not null.
                if (Markers != null)
                {
                    foreach (MarkerOffset markerOffset in Markers)
                    {
                        // Vertical markers span the height of topCanvas2 and horizontal markers
                        // span the width of rightCanvas2.
                        if (markerOffset.Orientation == MarkerOrientation.Vertical)
                        {
                            markerOffset.Height = topCanvas2.ActualHeight;
                        }
                        else
                        {
                            markerOffset.Width = rightCanvas2.ActualWidth;
                        }
                    }

                    // The open annotation view is placed at its marker's canvas position plus the
                    // stored AnnotationMarkerOffset, so it follows the marker after the resize.
                    if (IsAnnotationControlOpen && ennotationMarkers.ContainsKey(this.AnnotationView.Annotation))
                    {
                        AnnotationMarker am = ennotationMarkers[this.AnnotationView.Annotation];
                        Point markerLocation = new Point(Canvas.GetLeft(am), Canvas.GetTop(am));
                        Point newAnnotationLocation = new Point(markerLocation.X + this.AnnotationView.AnnotationMarkerOffset.X, markerLocation.Y + this.AnnotationView.AnnotationMarkerOffset.Y);
                        Canvas.SetLeft(this.AnnotationView, newAnnotationLocation.X);
                        Canvas.SetTop(this.AnnotationView, newAnnotationLocation.Y);

                        this.AnnotationView.PositionOnParentResize();
                        PositionAnnotationsViewControlConnection(this.AnnotationView, true);
                    }

                    // Below 300 px of height, a compact layout is used: location bar 10, title
                    // font 11, Row1 17. Visible vertical markers raise Row1 to 25, overriding the
                    // title height. At 300 px or more, the matching values are 17, 12, 20 and 30.
                    if (this.ActualHeight < 300)
                    {
                        if (IsLocationBarEnabled)
                        {
                            this.LocationBar.Height = 10;
                        }
                        if (IsTopMarginVisible)
                        {
                            if (IsChartTitleVisible)
                            {
                                if (TitleLabel != null) TitleLabel.FontSize = 11;
                                Row1.Height = new GridLength(17, GridUnitType.Pixel);
                            }
                            if (IsTopChartTitleVisible)
                            {
                                TopTitleLabel.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                TopTitleLabel.Visibility = Visibility.Collapsed;
                            }

                            if (AreAnyVerticalMarkersVisible())
                            {
                                Row1.Height = new GridLength(25, GridUnitType.Pixel);
                            }
                        }
                        else
                        {
                            TopTitleLabel.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        if (IsLocationBarEnabled)
                        {
                            this.LocationBar.Height = 17;
                        }
                        if (IsTopMarginVisible)
                        {
                            if (IsChartTitleVisible)
                            {
                                TitleLabel.FontSize = 12;
                                Row1.Height = new GridLength(20, GridUnitType.Pixel);
                            }
                            if (IsTopChartTitleVisible)
                            {
                                TopTitleLabel.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                TopTitleLabel.Visibility = Visibility.Collapsed;
                            }
                            if (AreAnyVerticalMarkersVisible())
                            {
                                Row1.Height = new GridLength(30, GridUnitType.Pixel);
                            }
                        }
                        else
                        {
                            TopTitleLabel.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Handles the SizeChanged event of the Canvas control to manage c hart elements on resize.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each size change only starts resizeTimer, so the heavy Resize work happens later in
            // the Elapsed handler instead of on every size event.
            lock (resizeTimer)
            {
                resizeTimer.Start();
            }
        }

        /// <summary>
        /// Handles the Elapsed event of the resizeTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        protected virtual void resizeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (resizeTimer)
            {
                // The timer is stopped first so it does not fire again while the queued resize is
                // still waiting.
                resizeTimer.Stop();
            }
            // This blocks the timer thread until resizeDoneEvent is signaled. The queued action
            // signals it only after Resize finishes, so at most one resize waits on the Dispatcher
            // at a time.
            resizeDoneEvent.WaitOne();
            // Resize touches WPF elements, so it is queued to the control's Dispatcher rather than
            // run on the timer thread.
            Dispatcher.BeginInvoke((Action)(() =>
                {
                    Resize();
                    resizeDoneEvent.Set();
                }));
        }

        /// <summary>
        /// Updates the component when the language/culture is changed.
        /// </summary>
        public virtual void UpdateOnLanguageChange()
        {
            // Nothing is refreshed until isChartInitialized is set. After that, the tooltips, the
            // overload text and the location bar text are read again from CommonStrings.
            if (isChartInitialized)
            {
                LeftHorRefButton.ToolTip = CommonStrings.CommonUIChartHorizontalReferenceLeftTooltip;
                CenterHorRefButton.ToolTip = CommonStrings.CommonUIChartHorizontalReferenceCenterTooltip;
                RightHorRefButton.ToolTip = CommonStrings.CommonUIChartHorizontalReferenceRightTooltip;

                OverloadMessageTextBlock.Text = CommonStrings.MeasurementSpecialValueOverload;

                if (LocationBar != null)
                {
                    LocationBar.UpdateOnLanguageChange();
                }
            }
        }

        /// <summary>
        /// Updates on marker position changed.
        /// </summary>
        public virtual void UpdateMarkerPositionChanged()
        {
            // This simply forwards to RecalculateMarkerPosition.
            RecalculateMarkerPosition();
        }

        /// <summary>
        /// Updates the component when settings are changed.
        /// </summary>
        public virtual void UpdateOnSettingsChanged()
        {
            // Grid lines and their labels are rebuilt before any cleanup.
            gridBase.GenerateGridLines();
            AddLabelOjects(gridBase);

            List<ChartObject> toRemove = new List<ChartObject>();
            // Tooltip entries for chart objects no longer in ChartObjects are collected first and
            // removed afterwards, because a Dictionary throws InvalidOperationException if it
            // changes during enumeration.
            foreach (ChartObject chartObject in PointToolTipsForChartObjects.Keys)
            {
                if(!ChartObjects.Contains(chartObject))
                {
                    toRemove.Add(chartObject);
                }
            }

            foreach(ChartObject chartObject in toRemove)
            {
                PointToolTipsForChartObjects.Remove(chartObject);
            }

            // Grid sizing and Resize are queued to the Dispatcher, so they run after this method
            // returns when it is called on the UI thread. The ellipse cleanup below therefore
            // happens before them.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                ResizeControlMainGrid();
                Resize();
            }));

            // Under lock(this), every data-point ellipse is removed from the overlay and every key
            // is dropped. The next render starts with no point markers.
            lock (this)
            {
                if (DataPointForChartObjects != null)
                {
                    List<string> toRemoveKey = new List<string>();
                    foreach (string key in DataPointForChartObjects.Keys)
                    {
                        if (DataPointForChartObjects.ContainsKey(key))
                        {
                            List<Ellipse> currentEllipses = DataPointForChartObjects[key];
                            foreach (Ellipse ellipse in currentEllipses)
                            {
                                mainCanvasOverlay.Children.Remove(ellipse);
                            }
                            // Clearing the list also empties it for any other code that still
                            // holds a reference to it.
                            currentEllipses.Clear();
                            toRemoveKey.Add(key);
                        }
                    }
                    foreach (string key in toRemoveKey)
                    {
                        DataPointForChartObjects.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the component when the chart object instances are changed.
        /// </summary>
        public virtual void UpdateOnChartObjectsChanged()
        {
            // Makes leftCanvas hold exactly one VerticalOffset per chart object. Controls whose
            // related object is gone are removed, and missing ones are added.
            lock (this)
            {
                // update the vertical control on the left..
                List<ChartObject> toRemove = new List<ChartObject>();
                foreach(UIElement ui in leftCanvas.Children)
                {
                    if(ui is VerticalOffset)
                    {
                        ChartObject chartObject = ((VerticalOffset)ui).RelatedChartObject;
                        if (!chartObjects.Contains(chartObject))
                        {
                            toRemove.Add(chartObject);
                        }
                    }
                }

                // Removal waits until the loop over leftCanvas.Children ends, so the collection is
                // not changed while it is being enumerated.
                foreach (ChartObject chartObject in toRemove)
                {
                    RemoveVerticalOffset(chartObject.VerticalControl);
                }
                
                foreach (ChartObject chartObject in chartObjects)
                {
                    if (!leftCanvas.Children.Contains(chartObject.VerticalControl))
                    {
                        AddVerticalOffset(chartObject);
                    }
                }

                // Child controls are resized after the offsets change so the new controls get
                // current sizes.
                ResizeChildControls();
            }
        }

        /// <summary>
        /// Performs an update and invokes any callback (if set)
        /// </summary>
        public virtual void UpdateAndCallback()
        {
            // An assigned UpdateCustom handler replaces the default update, and Update is not
            // called in that case.
            if (UpdateCustom != null)
            {
                UpdateCustom(this, new EventArgs());
            }
            else
            {
                Update();
            }
        }

        /// <summary>
        /// Called when [view window changed].
        /// </summary>
        protected virtual void OnViewWindowChanged()
        {
            // Markers are recalculated on a view change only when AreVerticalMarkersGridFixed is
            // true. ViewChanged is raised either way.
            if (AreVerticalMarkersGridFixed)
            {
                RecalculateMarkerPosition();
            }
            RaiseViewChangedEvent(); 
        }

        /// <summary>
        /// Raises ViewChanged with empty EventArgs if any handler is attached.
        /// </summary>
        protected virtual void RaiseViewChangedEvent()
        {
            // Raise the EventChanged
            if (ViewChanged != null)
            {
                ViewChanged(this, new EventArgs()); 
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Performs an update.
        /// </summary>
        public virtual void Update()
        { 
            // This form calls Render with no arguments, while the overload below passes its
            // redrawTraces flag to Render.
            Render();
        }


        /// <summary>
        /// Performs an update.
        /// </summary>
        public virtual void Update(bool redrawTraces)
        {
            Render(redrawTraces);
        }
        #endregion
    }

}
