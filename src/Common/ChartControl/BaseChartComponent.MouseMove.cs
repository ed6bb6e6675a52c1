/*
 * Handles mouse movement over the chart and, based on CursorMode, drives pan and zoom drags,
 * right-drag trace scaling, rubber-band zoom regions, time-span selection and hover value
 * readouts. A reentrancy flag is set for the whole handler and cleared in a finally block, so a
 * nested move event returns at once. Each call reads the pointer in screen coordinates and in
 * chart coordinates, both with and without DPI scaling; during drags these are shifted by offsets
 * from WrapMouseAroundScreen so pan and zoom deltas stay continuous. Hover readouts either keep
 * one tooltip grid and circle per visible analog object on an overlay canvas, or place one shared
 * readout for the object under the pointer and raise OnMouseCursorTraceValueChanged. The handler
 * reads flags and start points such as isPanning, isZooming, isMouseRightButtonDown and
 * rightClickStartChartPointDPIScaled, which it never sets itself.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.ChartControl
{
   public abstract partial class BaseChartComponent : System.Windows.Controls.UserControl
   {
      #region Methods

      /// <summary>
      /// Virtual so derived charts can extend or replace move handling. It does all its work inside
      /// one guarded try block, and the Select branch may return early.
      /// </summary>
      protected virtual void Control_MouseMove(object sender, MouseEventArgs e)
      {
         // Reentrancy guard: work done below, such as CaptureMouse or Update, can raise another
         // move event, and that nested call must do nothing.
         if (isInMouseMoveHandler == false)
         {
            try
            {
               // The flag is set inside the try so the finally block always clears it, including
               // on the early return in Select mode and on exceptions.
               isInMouseMoveHandler = true;
               // Take into account the Screen DPI by scaling the measurement.

               Point mp = GetScreenPosition(true, e);
               // Two chart positions are kept. mc is DPI scaled and is compared with the
               // DPI-scaled start points and used for hit tests. mcNotDPIScaled feeds zoom, pan
               // and label placement.
               Point mc = GetChartPosition(true, e);
               Point mcNotDPIScaled = GetChartPosition(false, e);

               // The shared readout and its circle start hidden on every move. They reappear only
               // when the hover branch below finds a point, so moving off a trace clears them.
               MouseCursorTraceValueGrid.Visibility = Visibility.Collapsed;
               MouseCursorTraceCircle.Visibility = Visibility.Collapsed;

               // Pointer mode covers trace dragging, right-drag scaling, region zoom and hover
               // readouts. The pan and zoom update at the end of this branch runs after whichever
               // sub-branch ran.
               if (CursorMode == CursorMode.Pointer)
               {
                  // Offsets are applied only while a drag is in progress. Plain hovering uses the
                  // raw positions.
                  if (isInMouseLeftClickTraceActionMode ||
                       (IsPanEnabled && isPanning) ||
                       (IsZoomEnabled && isZooming)
                    )
                  {
                     Point screenOffsetPoint;
                     Point chartOffsetPoint;
                     // The returned chart offset is added both to the stored previous position and
                     // to the current positions. The delta between them is therefore kept, and a
                     // pan or zoom drag does not jump.
                     WrapMouseAroundScreen(mp, out screenOffsetPoint, out chartOffsetPoint);
                     // Shifting the previous position by the same offset as the current one keeps
                     // the difference that PanZoomMouseMoved works from unchanged.
                     panZoomPreviousChartPosition = ChartUtilities.AddPoints(panZoomPreviousChartPosition, chartOffsetPoint);
                     mcNotDPIScaled = ChartUtilities.AddPoints(mcNotDPIScaled, chartOffsetPoint);

                     // The offset is in unscaled chart units, so it is DPI scaled before it is
                     // added to mc. This keeps mc and mcNotDPIScaled describing the same point.
                     Point chartOffsetPointDPIScaled = ScalePointDPI(chartOffsetPoint);
                     mc = ChartUtilities.AddPoints(mc, chartOffsetPointDPIScaled);
                  }

                  // A left-click trace action takes priority over every other Pointer behaviour
                  // and gets the DPI-scaled position.
                  if (isInMouseLeftClickTraceActionMode)
                  {
                     DoTraceLeftClickAction(mc);
                  }
                  else if (
                     isMouseRightButtonDown
                     && !isRightClickContexMenuOpen
                     && !wasRightClickContexMenuOpen
                     )
                  {
                     // While the context menu is still pending, a large enough drag cancels it, so
                     // releasing the button after a drag does not open the menu.
                     if (showRightClickContextMenu)
                     {
                        // Example: right click at X 100 and mouse now at X 106 gives |100 − 106| =
                        // 6, which is over 5, so the menu is dropped and the cursor becomes
                        // SizeAll.
                        double rightClickThresholdInChartPixels = 5;
                        if (Math.Abs(rightClickStartChartPointDPIScaled.X - mc.X) > rightClickThresholdInChartPixels ||
                             Math.Abs(rightClickStartChartPointDPIScaled.Y - mc.Y) > rightClickThresholdInChartPixels
                           )
                        {
                           showRightClickContextMenu = false;
                           Cursor = Cursors.SizeAll;
                        }
                     }

                     // Only one trace scale mode is chosen per right drag. After either flag is
                     // set, later moves skip this block, and the zoom continues through
                     // PanZoomMouseMoved.
                     if (!isInTraceHorizontalScaleMode && !isInTraceVerticalScaleMode)
                     {
                        // Any move over one pixel starts a trace zoom. This threshold is far
                        // smaller than the 5-pixel menu threshold, so scaling can begin while the
                        // menu is still pending.
                        double traceThresholdInChartPixels = 1.0;
                        // Horizontal is tested first. For example, with dX 2 and dY 10 the drag
                        // becomes a horizontal scale, because the X test already passes.
                        if (Math.Abs(rightClickStartChartPointDPIScaled.X - mc.X) > traceThresholdInChartPixels)
                        {
                           // The mode is entered only if capture succeeds. If it fails, nothing is
                           // set and the next move tries again.
                           if (this.CaptureMouse())
                           {
                              isInTraceHorizontalScaleMode = true;
                              // Horizontal scaling enables only X zoom, and only if AllowXZoom
                              // permits it. Y zoom is switched off for the whole drag.
                              isZoomXEnabled = AllowXZoom;
                              isZoomYEnabled = false;
                              Cursor = Cursors.SizeWE;
                              // The unscaled canvas-to-data matrix turns the start pixel into a
                              // data coordinate, so StartZoom gets both the pixel anchor and the
                              // matching data anchor.
                              Matrix chartPositionConvert = this.Canvas2DataTransformation(isDPIScaled: false);
                              StartZoom("Horizontal Trace zoom", mcNotDPIScaled, chartPositionConvert.Transform(mcNotDPIScaled));
                           }
                        }
                        else if (Math.Abs(rightClickStartChartPointDPIScaled.Y - mc.Y) > traceThresholdInChartPixels)
                        {
                           // Same as the horizontal case, but for Y: only Y zoom is enabled, it
                           // follows AllowYZoom, and the cursor is SizeNS.
                           if (this.CaptureMouse())
                           {
                              isInTraceVerticalScaleMode = true;
                              isZoomXEnabled = false;
                              isZoomYEnabled = AllowYZoom;
                              Cursor = Cursors.SizeNS;
                              Matrix chartPositionConvert = this.Canvas2DataTransformation(isDPIScaled: false);
                              StartZoom("Vertical Trace zoom", mcNotDPIScaled, chartPositionConvert.Transform(mcNotDPIScaled));
                           }
                        }
                     }
                  }
                  else if (IsInZoomInRegionMode && isZoomInRegionStarted)
                  {
                     // The rubber-band rectangle is normalised so its width and height are never
                     // negative. For example, origin X 50 and mouse X 30 give distance −20, so X
                     // is 30 and Width is 20.
                     double distance = mcNotDPIScaled.X - zoomInRegionOrgin.X;
                     if (distance > 0)
                     {
                        // A rightward or zero drag keeps the origin as the left edge.
                        zoomInRegionRect.X = zoomInRegionOrgin.X;
                     }
                     else
                     {
                        // A leftward drag moves the left edge to the mouse, since distance is
                        // negative.
                        zoomInRegionRect.X = zoomInRegionOrgin.X + distance;
                     }
                     zoomInRegionRect.Width = Math.Abs(distance);

                     // The Y axis follows the same rule. For example, origin Y 40 and mouse Y 90
                     // give distance 50, so Y stays 40 and Height is 50.
                     distance = mcNotDPIScaled.Y - zoomInRegionOrgin.Y;
                     if (distance > 0)
                     {
                        zoomInRegionRect.Y = zoomInRegionOrgin.Y;
                     }
                     else
                     {
                        zoomInRegionRect.Y = zoomInRegionOrgin.Y + distance;
                     }
                     zoomInRegionRect.Height = Math.Abs(distance);

                     // Redraws the chart so the updated zoomInRegionRect is shown.
                     Update();
                  }
                  else
                  {
                     // Hover mode. isSelected is reused for each chart object in the loop and is
                     // reset at the start of each one.
                     bool isSelected = false;
                     // The multi-trace readout shows a vertical cursor line plus one tooltip per
                     // analog object. The else-if branch shows a single readout for the trace
                     // under the pointer.
                     if (IsMouseXPositionLineVisiible)
                     {
                        // The mouse position is converted to data units so it can be checked
                        // against the visible X range StartX..EndX, both ends included.
                        Point xVal = Canvas2DataTransformPoint(mc, isDPIScaled: true);

                        if (StartX <= xVal.X && xVal.X <= EndX)
                        {
                           // The Line is used only to hold the two endpoints: a full-height
                           // vertical line at the mouse X. Only the geometry built from it is
                           // shown.
                           Line verticalLine = new Line();
                           verticalLine.X1 = mc.X;
                           verticalLine.Y1 = 0;
                           verticalLine.X2 = mc.X;
                           verticalLine.Y2 = mainCanvas.ActualHeight;

                           // The geometry is an open figure of one stroked segment from the top of
                           // the canvas to the bottom.
                           StreamGeometry verticalLineGeo = new StreamGeometry();
                           using (var ctx = verticalLineGeo.Open())
                           {
                              ctx.BeginFigure(new Point(verticalLine.X1, verticalLine.Y1), isFilled: true, isClosed: false);
                              ctx.LineTo(new Point(verticalLine.X2, verticalLine.Y2), isStroked: true, isSmoothJoin: true);
                           }
                           // Freezing makes the geometry read-only and lets WPF use it without
                           // change tracking. It is rebuilt on every move.
                           verticalLineGeo.Freeze();
                           mouseXPositonPath.Height = chartCanvas.ActualHeight;
                           mouseXPositonPath.Data = verticalLineGeo;

                           // The label shows the mouse X value formatted as an X-axis value.
                           mouseXPositionPathLabel.Text = FormatXValue(xVal.X);
                           // Despite its name, this holds the label's left position: 5 pixels
                           // right of the mouse.
                           double mouseXPositionPathLabelWidth = mcNotDPIScaled.X + 5;
                           Point mouseXPositionPathSize = GetTextSize(mouseXPositionPathLabel);
                           // A width of 0 or less from GetTextSize falls back to 40. The 10 adds
                           // padding to a measured width.
                           double width = mouseXPositionPathSize.X > 0 ? mouseXPositionPathSize.X + 10 : 40;// Max width that values will be
                           // Flips the label to the left of the line if it would pass the right
                           // edge. For example, mouse X 500, width 60 and canvas 540 give 565 >
                           // 540, so left becomes 500 − 60 − 5 = 435.
                           if ((mouseXPositionPathLabelWidth + width) > MainCanvasActualWidth)
                           {
                              mouseXPositionPathLabelWidth = mcNotDPIScaled.X - width - 5;
                           }

                           Canvas.SetTop(mouseXPositionPathLabel, 0);
                           Canvas.SetLeft(mouseXPositionPathLabel, mouseXPositionPathLabelWidth);

                           mouseXPositonPath.Visibility = Visibility.Visible;
                           mouseXPositionPathLabel.Visibility = Visibility.Visible;

                           // Each chart object gets its own tooltip, so several traces show values
                           // at the same X at once.
                           foreach (ChartObject chartObject in ChartObjects)
                           {
                              // Only visible, not partially opaque, analog objects get a readout.
                              // Others keep whatever tooltip state they already had.
                              if (chartObject.IsVisible && !chartObject.IsPartiallyOpaque && chartObject.Type == ChartObjectType.Analog)
                              {
                                 isSelected = false;

                                 // Only the X of the mouse matters for the lookup. Y is fixed at 0
                                 // and ignored.
                                 Point mouseMovedPosition = Canvas2DataTransformPoint(new Point(mc.X, 0), isDPIScaled: true);
                                 Point valDataPoint = new Point();
                                 Point valDataMaxPoint = new Point();
                                 string valMaxString = null;

                                 // −1 means no point was found. The backward search below starts
                                 // from this index minus one.
                                 int valDataIndex = -1;
                                 // Explicit data points take precedence over the
                                 // constant-sample-period reduced data.
                                 if (chartObject.DataPoints != null
                                    && chartObject.DataPoints.Count >= 1
                                    )
                                 {
                                    // A negative result means no close point, so isSelected stays
                                    // false unless the single-point case below applies.
                                    int dataIndex = FindClosestDataPointIndex(chartObject, chartObject.DataPoints, mouseMovedPosition.X);
                                    if (dataIndex >= 0)
                                    {
                                       valDataPoint = chartObject.DataPoints[dataIndex];
                                       valDataIndex = dataIndex;
                                       isSelected = true;
                                    }

                                    // With exactly one point, that point is always selected,
                                    // whatever the result of the closest-point search.
                                    if (chartObject.DataPoints.Count == 1)
                                    {
                                       isSelected = true;
                                       valDataPoint = chartObject.DataPoints[0];
                                       valDataIndex = 1;
                                    }
                                 }
                                 else if (chartObject.Data != null && chartObject.Data.DoubleDataConstantSamplePeriodPoints != null)
                                 {
                                    // For evenly spaced samples the index is computed directly.
                                    // For example, ReductionStartTime 2.0, Period 0.5 and mouse X
                                    // 3.3 give (3.3 − 2.0) / 0.5 = 2.6, which rounds to 3.
                                    int startIndex = (int)Math.Round((mouseMovedPosition.X - chartObject.Data.DoubleDataConstantSamplePeriodPoints.ReductionStartTime) / chartObject.Data.DoubleDataConstantSamplePeriodPoints.Period);

                                    // When averages exist they are used. Otherwise min/max pairs
                                    // are used. Out-of-range indices select nothing.
                                    if (chartObject.Data.DoubleDataConstantSamplePeriodPoints.Avg != null && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Avg.Count() > 0)
                                    {
                                       if (startIndex >= 0
                                          && startIndex < chartObject.Data.DoubleDataConstantSamplePeriodPoints.Avg.Count()
                                          )
                                       {
                                          // The point's X is snapped back to the sample time. In
                                          // the earlier example, 2.0 + 0.5 × 3 = 3.5.
                                          double sampleTime = chartObject.Data.DoubleDataConstantSamplePeriodPoints.ReductionStartTime + chartObject.Data.DoubleDataConstantSamplePeriodPoints.Period * startIndex;
                                          valDataPoint = new Point(sampleTime, chartObject.Data.DoubleDataConstantSamplePeriodPoints.Avg[startIndex]);
                                          valDataIndex = startIndex;
                                          isSelected = true;
                                       }
                                    }
                                    else if (chartObject.Data.DoubleDataConstantSamplePeriodPoints.Max != null
                                       && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Min != null
                                       && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Max.Count() > 0
                                       && chartObject.Data.DoubleDataConstantSamplePeriodPoints.Min.Count() > 0
                                       && startIndex >= 0
                                       && startIndex < chartObject.Data.DoubleDataConstantSamplePeriodPoints.Min.Count()
                                       && startIndex < chartObject.Data.DoubleDataConstantSamplePeriodPoints.Max.Count()
                                       )
                                    {
                                       // For min/max data the index must be valid in both arrays.
                                       // The readout point carries the minimum, and the maximum is
                                       // formatted separately.
                                       double sampleTime = chartObject.Data.DoubleDataConstantSamplePeriodPoints.ReductionStartTime + chartObject.Data.DoubleDataConstantSamplePeriodPoints.Period * startIndex;
                                       valDataPoint = new Point(sampleTime, chartObject.Data.DoubleDataConstantSamplePeriodPoints.Min[startIndex]);
                                       valDataMaxPoint = new Point(sampleTime, chartObject.Data.DoubleDataConstantSamplePeriodPoints.Max[startIndex]);
                                       // The maximum is formatted with the same precision and unit
                                       // as the minimum. It is appended after a comma in the Y
                                       // text below.
                                       valMaxString = TypeSystem.FormatUtilities.FormatNumber(valDataMaxPoint.Y, chartObject.Precision, false, chartObject.UnitSymbol, true, true, false, MeasurementSpecialValues);
                                       valDataIndex = startIndex;
                                       isSelected = true;
                                    }
                                 }

                                 // Tooltip UI is created once per chart object and cached in
                                 // PointToolTipsForChartObjects. Later moves only update its text,
                                 // colour and position.
                                 if (isSelected)
                                 {
                                    PointToolTip pointToolTip;
                                    if (PointToolTipsForChartObjects.ContainsKey(chartObject))
                                    {
                                       pointToolTip = PointToolTipsForChartObjects[chartObject];
                                    }
                                    else
                                    {
                                       // Building a new tooltip adds a grid and a circle to
                                       // mainCanvasOverlay. Both start collapsed until they are
                                       // placed below.
                                       pointToolTip = new PointToolTip();

                                       BrushConverter buttonStyleBrushConverter = new BrushConverter();

                                       Grid containerGrid = new Grid();
                                       // With a label, the grid uses three rows, with the label on
                                       // row 0 and the values on row 1. Without one it uses two
                                       // rows.
                                       if (chartObject.Label.Length > 0)
                                       {
                                          containerGrid.RowDefinitions.Add(new RowDefinition());
                                          containerGrid.RowDefinitions.Add(new RowDefinition());
                                          containerGrid.RowDefinitions.Add(new RowDefinition());
                                       }
                                       else
                                       {
                                          containerGrid.RowDefinitions.Add(new RowDefinition());
                                          containerGrid.RowDefinitions.Add(new RowDefinition());
                                       }

                                       containerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                                       containerGrid.ColumnDefinitions.Add(new ColumnDefinition());

                                       // The background is a semi-transparent black, given as an
                                       // ARGB hex string.
                                       containerGrid.Background = (Brush)(buttonStyleBrushConverter.ConvertFromString("#aa000000"));
                                       containerGrid.Visibility = Visibility.Collapsed;

                                       pointToolTip.ContainerGrid = containerGrid;

                                       TextBlock textBlock;

                                       // In both layouts the Y text sits in column 0 and the X
                                       // text in column 1 of the values row.
                                       if (chartObject.Label.Length > 0)
                                       {
                                          textBlock = new TextBlock();
                                          textBlock.Padding = new Thickness(5, 2, 5, 0);
                                          Grid.SetRow(textBlock, 0);
                                          Grid.SetColumnSpan(textBlock, 2);
                                          containerGrid.Children.Add(textBlock);
                                          pointToolTip.LabelTextBlock = textBlock;

                                          textBlock = new TextBlock();
                                          textBlock.Padding = new Thickness(5, 3, 5, 1);
                                          Grid.SetRow(textBlock, 1);
                                          Grid.SetColumn(textBlock, 0);
                                          containerGrid.Children.Add(textBlock);
                                          pointToolTip.YTextBlock = textBlock;

                                          textBlock = new TextBlock();
                                          textBlock.Padding = new Thickness(5, 3, 5, 1);
                                          Grid.SetRow(textBlock, 1);
                                          Grid.SetColumn(textBlock, 1);
                                          containerGrid.Children.Add(textBlock);
                                          pointToolTip.XTextBlock = textBlock;
                                       }
                                       else
                                       {
                                          textBlock = new TextBlock();
                                          textBlock.Padding = new Thickness(5, 2, 5, 0);
                                          Grid.SetRow(textBlock, 0);
                                          Grid.SetColumnSpan(textBlock, 2);
                                          containerGrid.Children.Add(textBlock);
                                          pointToolTip.LabelTextBlock = textBlock;

                                          // When there is no label, the values share row 0 with
                                          // the empty label block, which spans both columns.
                                          textBlock = new TextBlock();
                                          textBlock.Padding = new Thickness(5, 3, 5, 1);
                                          Grid.SetRow(textBlock, 0);
                                          Grid.SetColumn(textBlock, 0);
                                          containerGrid.Children.Add(textBlock);
                                          pointToolTip.YTextBlock = textBlock;

                                          textBlock = new TextBlock();
                                          textBlock.Padding = new Thickness(5, 3, 5, 1);
                                          Grid.SetRow(textBlock, 0);
                                          Grid.SetColumn(textBlock, 1);
                                          containerGrid.Children.Add(textBlock);
                                          pointToolTip.XTextBlock = textBlock;
                                       }

                                       // The grid is added to the overlay canvas so it draws above
                                       // the chart content and can be placed with Canvas.SetTop
                                       // and Canvas.SetLeft.
                                       mainCanvasOverlay.Children.Add(containerGrid);

                                       // The circle marks the chosen data point on the trace. It
                                       // is 9 by 9 pixels and is filled with the object's brush
                                       // later.
                                       Ellipse circle = new Ellipse();
                                       circle.Width = 9;
                                       circle.Height = 9;
                                       circle.Visibility = Visibility.Collapsed;
                                       mainCanvasOverlay.Children.Add(circle);

                                       pointToolTip.Circle = circle;

                                       // Caching by chart object means each object has at most one
                                       // grid and one circle on the overlay.
                                       PointToolTipsForChartObjects.Add(chartObject, pointToolTip);
                                    }

                                    // Label colour and visibility are updated only when the object
                                    // has a label. Label-less objects never touch LabelTextBlock
                                    // here.
                                    if (chartObject.Label.Length > 0)
                                    {
                                       pointToolTip.LabelTextBlock.Foreground = chartObject.Brush;
                                       pointToolTip.LabelTextBlock.Visibility = IsMouseCursorTraceLabelVisible ? Visibility.Visible : Visibility.Collapsed;
                                    }

                                    // Invalid measurement values are shown in red. Valid ones use
                                    // the trace colour.
                                    pointToolTip.YTextBlock.Foreground = IsValidMeasurement(valDataPoint.Y) ? chartObject.Brush : Brushes.Red;
                                    pointToolTip.YTextBlock.Visibility = IsMouseCursorTraceValueYVisible ? Visibility.Visible : Visibility.Collapsed;

                                    // The X text uses the trace colour in XY mode and the axis
                                    // label brush otherwise.
                                    if (IsMouseCursorTraceValueXYVisible)
                                    {
                                       pointToolTip.XTextBlock.Foreground = IsValidMeasurement(valDataPoint.X) ? chartObject.Brush : Brushes.Red;
                                    }
                                    else
                                    {
                                       pointToolTip.XTextBlock.Foreground = XLabelBrush;
                                    }
                                    // Visibility of each text part is refreshed on every move, so
                                    // changes to the visibility flags take effect at the next
                                    // move.
                                    pointToolTip.XTextBlock.Visibility = IsMouseCursorTraceValueXVisible ? Visibility.Visible : Visibility.Collapsed;

                                    if (chartObject.Label.Length > 0)
                                    {
                                       pointToolTip.LabelTextBlock.Text = chartObject.Label;
                                    }
                                    // When min/max data was used, the text shows "min, max". For
                                    // example, a minimum of 1.2 V and a maximum of 1.8 V give both
                                    // values joined by a comma.
                                    pointToolTip.YTextBlock.Text = TypeSystem.FormatUtilities.FormatNumber(valDataPoint.Y, chartObject.Precision, false, chartObject.UnitSymbol, true, true, false, MeasurementSpecialValues) +
                                                                   (valMaxString != null ? ", " + valMaxString : "");

                                    if (IsMouseCursorTraceValueXYVisible)
                                    {
                                       // A "#" unit is moved in front of the number, with an empty
                                       // unit passed to the formatter. Other units are passed
                                       // through to it.
                                       if (chartObject.XUnitSymbol.Equals("#"))
                                       {
                                          var xValString = TypeSystem.FormatUtilities.FormatNumber(valDataPoint.X, chartObject.Precision, false, "", true, true, false, MeasurementSpecialValues);
                                          pointToolTip.XTextBlock.Text = "# " + xValString;
                                       }
                                       else
                                       {
                                          pointToolTip.XTextBlock.Text = TypeSystem.FormatUtilities.FormatNumber(valDataPoint.X, chartObject.Precision, false, chartObject.XUnitSymbol, true, true, false, MeasurementSpecialValues);
                                       }
                                    }
                                    else
                                    {
                                       // Outside XY mode, X is formatted like the axis labels.
                                       pointToolTip.XTextBlock.Text = FormatXValue(valDataPoint.X);
                                    }

                                    // Shows the grid. Its position is set further below, and only
                                    // when that position is finite.
                                    pointToolTip.ContainerGrid.Visibility = Visibility.Visible;

                                    // The marker is placed on a valid Y value. The text keeps the
                                    // original point.
                                    Point adjustedValueDataPoint = valDataPoint;
                                    if (!IsValidMeasurement(valDataPoint.Y)
                                       || (chartObject.DataPoints != null && chartObject.DataPoints.Count == 1) // a step response does not show all values, so may have a valid measurement indicator at a location we need to back up until we find a valid measurement point
                                       )
                                    {
                                       // Go backwards through the points until we find a valid point
                                       bool validFound = false;
                                       // Walks back from one before the chosen index and takes the
                                       // first valid Y. The X of the chosen point is kept.
                                       for (int i = valDataIndex - 1; i >= 0; i--)
                                       {
                                          // GetValidPointYCordinate reads index i from whichever
                                          // data form the object uses.
                                          double yCoordinate = GetValidPointYCordinate(chartObject, i);
                                          if (IsValidMeasurement(yCoordinate))
                                          {
                                             adjustedValueDataPoint = new Point(valDataPoint.X, yCoordinate);
                                             validFound = true;
                                             break;
                                          }
                                       }

                                       // If no earlier point is valid, the marker is drawn at Y 0.
                                       if (!validFound)
                                       {
                                          adjustedValueDataPoint = new Point(valDataPoint.X, 0);
                                       }
                                    }

                                    Point chartValueDataPoint = new Point();
                                    // Left-axis objects use Data2CanvasTransformPoint. Right-axis
                                    // objects use the right-axis matrix. Both take the object's
                                    // own vertical offset and scale.
                                    if (chartObject.YAxisType == YAxisType.Left)
                                    {
                                       chartValueDataPoint = Data2CanvasTransformPoint(adjustedValueDataPoint, isDPIScaled: false, verticalControlYValue: chartObject.VerticalControl.Value, verticalScale: chartObject.VerticalScale);
                                    }
                                    else
                                    {
                                       Matrix canvas2DataTransform = DataRight2CanvasTransformation(isDPIScaled: false, verticalControlYValue: chartObject.VerticalControl.Value, verticalScale: chartObject.VerticalScale);
                                       chartValueDataPoint = canvas2DataTransform.Transform(adjustedValueDataPoint);
                                    }

                                    // invertPosition records whether the tooltip was pushed left
                                    // from the right edge. It then shifts the tooltip down a
                                    // little.
                                    bool invertPosition = false;
                                    // By default the tooltip starts 10 pixels right of the marker.
                                    double left = chartValueDataPoint.X + 10;
                                    Point labelSize;
                                    // The base width is taken from the label when labels are
                                    // shown, otherwise from the Y text.
                                    if (IsMouseCursorTraceLabelVisible)
                                    {
                                       labelSize = GetTextSize(pointToolTip.LabelTextBlock);
                                    }
                                    else
                                    {
                                       labelSize = GetTextSize(pointToolTip.YTextBlock);
                                    }

                                    // When the X text is shown, the width must fit X and Y side by
                                    // side.
                                    if (IsMouseCursorTraceValueXVisible)
                                    {
                                       Point labelXSize = GetTextSize(pointToolTip.XTextBlock);
                                       Point labelYSize = GetTextSize(pointToolTip.YTextBlock);

                                       // The default is twice the wider of X and Y plus 6. For
                                       // example, X 40 and Y 60 give 60 × 2 + 6 = 126.
                                       double dualValSize = labelXSize.X > labelYSize.X ? labelXSize.X * 2 + 6 : labelYSize.X * 2 + 6;
                                       // With min/max text the two widths are summed plus 18
                                       // instead, for example 40 + 60 + 18 = 118.
                                       if (valMaxString != null)
                                       {
                                          dualValSize = labelXSize.X + labelYSize.X + 18;
                                       }

                                       // The measured label width is kept only if it exceeds X
                                       // plus Y. Otherwise the dual value width is used.
                                       labelSize.X = labelSize.X > labelXSize.X + labelYSize.X ? labelSize.X : dualValSize;
                                    }
                                    // A measured width gets 10 pixels of padding. A width of 0 or
                                    // less falls back to 140.
                                    double valTextWidth = labelSize.X > 0 ? labelSize.X + 10 : 140; // Max width that values will be

                                    // Clamps to the right edge. For example, left 500, width 120
                                    // and canvas 560 give left 440, and the tooltip is marked
                                    // inverted.
                                    if ((left + valTextWidth) > mainCanvas.ActualWidth)
                                    {
                                       left = mainCanvas.ActualWidth - valTextWidth;
                                       invertPosition = true;
                                    }

                                    // An inverted tooltip moves down 7 pixels.
                                    double top = chartValueDataPoint.Y + (invertPosition ? 7 : 0);
                                    double heightExtra = 0;
                                    // Each visible row adds 20 pixels: one for the label and one
                                    // for the values. This makes 40 when both are shown.
                                    if (IsMouseCursorTraceLabelVisible && chartObject.Label.Length > 0)
                                    {
                                       heightExtra = heightExtra + 20;
                                    }
                                    if (IsMouseCursorTraceValueXVisible || IsMouseCursorTraceValueYVisible)
                                    {
                                       heightExtra = heightExtra + 20;
                                    }
                                    // Clamps to the bottom edge. For example, top 280, extra 40
                                    // and canvas 300 give top 260.
                                    if (top + heightExtra > mainCanvas.ActualHeight)
                                    {
                                       top = mainCanvas.ActualHeight - heightExtra;
                                    }
                                    // Positions are set only when finite. A NaN or infinite
                                    // coordinate from the transform leaves the grid where it was.
                                    if (!double.IsNaN(top) && !double.IsNegativeInfinity(top) && !double.IsPositiveInfinity(top) &&
                                        !double.IsNaN(left) && !double.IsNegativeInfinity(left) && !double.IsPositiveInfinity(left))
                                    {
                                       Canvas.SetTop(pointToolTip.ContainerGrid, top);
                                       Canvas.SetLeft(pointToolTip.ContainerGrid, left);
                                       pointToolTip.Circle.Fill = chartObject.Brush;
                                    }

                                    // The circle is checked separately, using the marker position
                                    // itself.
                                    if (!double.IsNaN(chartValueDataPoint.X) && !double.IsNegativeInfinity(chartValueDataPoint.X) && !double.IsPositiveInfinity(chartValueDataPoint.X) &&
                                        !double.IsNaN(chartValueDataPoint.Y) && !double.IsNegativeInfinity(chartValueDataPoint.Y) && !double.IsPositiveInfinity(chartValueDataPoint.Y))
                                    {
                                       // The circle is centred using the shared
                                       // MouseCursorTraceCircle's size as the offset.
                                       Canvas.SetTop(pointToolTip.Circle, chartValueDataPoint.Y - MouseCursorTraceCircle.Height / 2);
                                       Canvas.SetLeft(pointToolTip.Circle, chartValueDataPoint.X - MouseCursorTraceCircle.Width / 2);
                                       pointToolTip.Circle.Visibility = Visibility.Visible;
                                    }
                                 }
                              }
                           }
                        }
                        else
                        {
                           // When the mouse X is outside StartX..EndX, the cursor line and its
                           // label are hidden and HideToolTip is called.
                           mouseXPositonPath.Visibility = Visibility.Collapsed;
                           mouseXPositionPathLabel.Visibility = Visibility.Collapsed;
                           HideToolTip();
                        }
                     }
                     else if (IsMouseCursorTraceValueVisible)
                     {
                        // Single-readout mode: only the object hit under the pointer is reported.
                        isSelected = false;

                        // The raw position relative to mainCanvas decides whether the pointer is
                        // inside the canvas. Outside it, nothing is reported at all.
                        if (IsPointWithinUIControlBounds(e.GetPosition(mainCanvas), mainCanvas))
                        {
                           // A hit gives the object under the pointer. A miss reports that the
                           // pointer is not over a trace.
                           if (DetectClickHit(mc, out ChartObject chartObject, false))
                           {

                              // This branch needs at least two explicit data points on an analog
                              // object. Reduced-period data and single points show no readout
                              // here.
                              if (chartObject.DataPoints != null && chartObject.DataPoints.Count > 1 && chartObject.Type == ChartObjectType.Analog)
                              {
                                 Point mouseMovedPosition = this.Canvas2DataTransformPoint(new Point(mc.X, 0), isDPIScaled: true);
                                 Point valDataPoint = new Point();
                                 int valDataIndex = -1;

                                 int dataIndex = this.FindClosestDataPointIndex(chartObject, chartObject.DataPoints, mouseMovedPosition.X);
                                 if (dataIndex >= 0)
                                 {
                                    valDataPoint = chartObject.DataPoints[dataIndex];
                                    valDataIndex = dataIndex;
                                    isSelected = true;
                                 }

                                 if (isSelected)
                                 {
                                    bool invertPosition = false;
                                    double left = mcNotDPIScaled.X + 10;
                                    // A fixed width is assumed here instead of a measured one: 100
                                    // for double X labels and 145 otherwise.
                                    float valTextWidth = (XAxisLabelType == XAxisLabelType.Double ? 100 : 145);
                                    if ((left + valTextWidth) > mainCanvas.ActualWidth)
                                    {
                                       left = mainCanvas.ActualWidth - valTextWidth;
                                       invertPosition = true;
                                    }

                                    // The readout starts 5 pixels below the pointer, or 12 when
                                    // flipped to the left.
                                    double top = mcNotDPIScaled.Y + (invertPosition ? 12 : 5);
                                    // The fixed height is 70 when the label is shown and 50
                                    // otherwise. It is used only for clamping to the bottom edge.
                                    double heightExtra = (IsMouseCursorTraceLabelVisible ? 70 : 50);
                                    if (top + heightExtra > mainCanvas.ActualHeight)
                                    {
                                       top = mainCanvas.ActualHeight - heightExtra;
                                    }
                                    if (!double.IsNaN(top) && !double.IsNegativeInfinity(top) && !double.IsPositiveInfinity(top) &&
                                        !double.IsNaN(left) && !double.IsNegativeInfinity(left) && !double.IsPositiveInfinity(left))
                                    {
                                       Canvas.SetTop(MouseCursorTraceValueGrid, top);
                                       Canvas.SetLeft(MouseCursorTraceValueGrid, left);
                                    }

                                    MouseCursorTraceLabelTextBlock.Foreground = chartObject.Brush;
                                    MouseCursorTraceLabelTextBlock.Visibility = IsMouseCursorTraceLabelVisible ? Visibility.Visible : Visibility.Collapsed;

                                    // As in the multi-trace case, invalid Y values are shown in
                                    // red.
                                    MouseCursorTraceValueYTextBlock.Foreground = IsValidMeasurement(valDataPoint.Y) ? chartObject.Brush : Brushes.Red;
                                    MouseCursorTraceValueYTextBlock.Visibility = IsMouseCursorTraceValueYVisible ? Visibility.Visible : Visibility.Collapsed;

                                    // In this mode the X text always uses the axis label brush.
                                    MouseCursorTraceValueXTextBlock.Foreground = XLabelBrush;
                                    MouseCursorTraceValueXTextBlock.Visibility = IsMouseCursorTraceValueXVisible ? Visibility.Visible : Visibility.Collapsed;

                                    MouseCursorTraceLabelTextBlock.Text = chartObject.Label;
                                    MouseCursorTraceValueYTextBlock.Text = TypeSystem.FormatUtilities.FormatNumber(valDataPoint.Y, chartObject.Precision, false, chartObject.UnitSymbol, true, true, false, MeasurementSpecialValues);
                                    MouseCursorTraceValueXTextBlock.Text = FormatXValue(valDataPoint.X);

                                    MouseCursorTraceValueGrid.Visibility = Visibility.Visible;

                                    // The marker falls back to the nearest earlier valid Y, or to
                                    // 0, as in the multi-trace case. This version reads only
                                    // DataPoints.
                                    Point adjustedValueDataPoint = valDataPoint;
                                    if (!IsValidMeasurement(valDataPoint.Y))
                                    {
                                       // Go backwards through the points until we find a valid point
                                       bool validFound = false;
                                       for (int i = valDataIndex - 1; i >= 0; i--)
                                       {
                                          double yCoordinate = chartObject.DataPoints[i].Y;
                                          if (IsValidMeasurement(yCoordinate))
                                          {
                                             adjustedValueDataPoint = new Point(valDataPoint.X, yCoordinate);
                                             validFound = true;
                                             break;
                                          }
                                       }

                                       if (!validFound)
                                       {
                                          adjustedValueDataPoint = new Point(valDataPoint.X, 0);
                                       }
                                    }

                                    // The conversion to canvas is the same as above: the axis side
                                    // chooses the transform, with the object's vertical control
                                    // value and scale.
                                    Point chartValueDataPoint = new Point();
                                    if (chartObject.YAxisType == YAxisType.Left)
                                    {
                                       chartValueDataPoint = Data2CanvasTransformPoint(adjustedValueDataPoint, isDPIScaled: false, verticalControlYValue: chartObject.VerticalControl.Value, verticalScale: chartObject.VerticalScale);
                                    }
                                    else
                                    {
                                       Matrix canvas2DataTransform = DataRight2CanvasTransformation(isDPIScaled: false, verticalControlYValue: chartObject.VerticalControl.Value, verticalScale: chartObject.VerticalScale);
                                       chartValueDataPoint = canvas2DataTransform.Transform(adjustedValueDataPoint);
                                    }

                                    if (!double.IsNaN(top) && !double.IsNegativeInfinity(top) && !double.IsPositiveInfinity(top) &&
                                        !double.IsNaN(left) && !double.IsNegativeInfinity(left) && !double.IsPositiveInfinity(left))
                                    {
                                       // The circle is filled with the trace colour and centred on
                                       // the marker point.
                                       MouseCursorTraceCircle.Fill = chartObject.Brush;
                                       Canvas.SetTop(MouseCursorTraceCircle, chartValueDataPoint.Y - MouseCursorTraceCircle.Height / 2);
                                       Canvas.SetLeft(MouseCursorTraceCircle, chartValueDataPoint.X - MouseCursorTraceCircle.Width / 2);
                                       MouseCursorTraceCircle.Visibility = Visibility.Visible;


                                       // Make a report
                                       MouseCursorTraceValueChangedEventArgs mouseCursorTraceValueChangedEventArgs = new MouseCursorTraceValueChangedEventArgs();
                                       // Listeners get the object, the original point and the
                                       // exact strings shown in the readout.
                                       mouseCursorTraceValueChangedEventArgs.IsMouseOverTrace = true;
                                       mouseCursorTraceValueChangedEventArgs.ChartObject = chartObject;
                                       mouseCursorTraceValueChangedEventArgs.DataPoint = valDataPoint;
                                       mouseCursorTraceValueChangedEventArgs.Label = MouseCursorTraceLabelTextBlock.Text;
                                       mouseCursorTraceValueChangedEventArgs.YValueString = MouseCursorTraceValueYTextBlock.Text;
                                       mouseCursorTraceValueChangedEventArgs.XValueString = MouseCursorTraceValueXTextBlock.Text;
                                       OnMouseCursorTraceValueChanged(mouseCursorTraceValueChangedEventArgs);
                                    }
                                 }
                              }
                           }
                           else
                           {
                              // Make a report
                              MouseCursorTraceValueChangedEventArgs mouseCursorTraceValueChangedEventArgs = new MouseCursorTraceValueChangedEventArgs();
                              // A miss inside the canvas raises a report with IsMouseOverTrace
                              // false and no other data.
                              mouseCursorTraceValueChangedEventArgs.IsMouseOverTrace = false;
                              OnMouseCursorTraceValueChanged(mouseCursorTraceValueChangedEventArgs);
                           }
                        }
                     }
                  }
                  // Runs for any Pointer sub-branch while a pan or zoom is active, including a
                  // trace zoom started earlier in this call.
                  if ((IsPanEnabled || IsZoomEnabled || IsZoomTraceEnabled || IsPanTraceEnabled) &&
                      (isZooming || isPanning)
                      )
                  {
                     // The unscaled position is used here, matching the anchor passed to
                     // StartZoom.
                     PanZoomMouseMoved(mcNotDPIScaled);

                     // The following code treats each mouse move event as if it were a "Auto Scroll Toggle Publish Data" event.
                     // Use "panZoomLastUpdateDataTime" for store the time that we were called.
                     panZoomLastUpdateDataTime = DateTime.Now;
                     // Refreshes data for the new view, then redraws and raises callbacks. In
                     // Pointer mode this runs on every move, with no time throttle.
                     UpdateTraceDataFromDataSourceConditional();
                     UpdateAndCallback();
                  }
               }
               else if (CursorMode == CursorMode.Select)
               {
                  // The span grows from selectTimeInitialClick. Dragging right keeps the start and
                  // sets the span; dragging left moves the start back. Example: click at 10, mouse
                  // at 7 gives start 7, span 3. For a positive delta the start is reset to the click.
                  if (isInSelectTimeSizeMode)
                  {
                     // The transform is DPI scaled because mc is DPI scaled. Only the resulting X,
                     // a time, is used.
                     Matrix chartPositionConvert = Canvas2DataTransformation(isDPIScaled: true);
                     double deltaTime = chartPositionConvert.Transform(mc).X - selectTimeInitialClick;
                     if (deltaTime > 0)
                     {
                        selectTimeStart = selectTimeInitialClick;
                        selectTimeSpan = deltaTime;
                     }
                     else
                     {
                        selectTimeStart = selectTimeInitialClick + deltaTime;
                        selectTimeSpan = Math.Abs(deltaTime);
                     }
                     Update();
                     // Returns early, so the pan and zoom handling is skipped. The finally block
                     // still clears the reentrancy flag.
                     return;
                  }
               }
               else if (CursorMode == CursorMode.PinchZoom)
               {
                  // Pinch-zoom reacts only while the left button is held.
                  if (isMouseLeftButtonDown)
                  {
                     // The same wrap offset handling as in Pointer mode keeps drag deltas
                     // continuous.
                     if (isInMouseLeftClickTraceActionMode ||
                       (IsPanEnabled && isPanning) ||
                       (IsZoomEnabled && isZooming)
                     )
                     {
                        Point screenOffsetPoint;
                        Point chartOffsetPoint;
                        WrapMouseAroundScreen(mp, out screenOffsetPoint, out chartOffsetPoint);
                        panZoomPreviousChartPosition = ChartUtilities.AddPoints(panZoomPreviousChartPosition, chartOffsetPoint);
                        mcNotDPIScaled = ChartUtilities.AddPoints(mcNotDPIScaled, chartOffsetPoint);

                        Point chartOffsetPointDPIScaled = ScalePointDPI(chartOffsetPoint);
                        mc = ChartUtilities.AddPoints(mc, chartOffsetPointDPIScaled);
                     }

                     // The left button stands in for the right-drag here: the first move of over
                     // one pixel from pinchZoomToolStartChartPointDPIScaled picks a horizontal or
                     // vertical zoom, with X tested first.
                     if (!isInTraceHorizontalScaleMode && !isInTraceVerticalScaleMode)
                     {
                        double traceThresholdInChartPixels = 1.0;
                        if (Math.Abs(pinchZoomToolStartChartPointDPIScaled.X - mc.X) > traceThresholdInChartPixels)
                        {
                           if (this.CaptureMouse())
                           {
                              isInTraceHorizontalScaleMode = true;
                              isZoomXEnabled = AllowXZoom;
                              isZoomYEnabled = false;
                              Cursor = Cursors.SizeWE;
                              Matrix chartPositionConvert = this.Canvas2DataTransformation(isDPIScaled: false);
                              StartZoom("Horizontal Trace zoom", mcNotDPIScaled, chartPositionConvert.Transform(mcNotDPIScaled));
                           }
                        }
                        else if (Math.Abs(pinchZoomToolStartChartPointDPIScaled.Y - mc.Y) > traceThresholdInChartPixels)
                        {
                           if (this.CaptureMouse())
                           {
                              isInTraceVerticalScaleMode = true;
                              isZoomXEnabled = false;
                              isZoomYEnabled = AllowYZoom;
                              Cursor = Cursors.SizeNS;
                              Matrix chartPositionConvert = this.Canvas2DataTransformation(isDPIScaled: false);
                              StartZoom("Vertical Trace zoom", mcNotDPIScaled, chartPositionConvert.Transform(mcNotDPIScaled));
                           }
                        }
                     }
                     // Unlike Pointer mode, these updates run only after more than 1 ms since the
                     // last one, and they also turn auto-scroll off.
                     if (IsPanEnabled || IsZoomEnabled || IsZoomTraceEnabled || IsPanTraceEnabled)
                     {
                        if (isZooming || isPanning)
                        {
                           PanZoomMouseMoved(mcNotDPIScaled);

                           // The following code treats each mouse move event as if it were a "Auto Scroll Toggle Publish Data" event.
                           // Use "panZoomLastUpdateDataTime" for store the time that we were called.
                           if (DateTime.Now - panZoomLastUpdateDataTime > TimeSpan.FromMilliseconds(1))
                           {
                              // The stamp is taken before updating, so the next move is compared
                              // with this update's start time.
                              panZoomLastUpdateDataTime = DateTime.Now;
                              // Auto-scroll is disabled so a live data feed does not scroll away
                              // the view the user is zooming.
                              SetAutoScrollEnabled(false);
                              UpdateTraceDataFromDataSourceConditional();
                              UpdateAndCallback();
                           }
                        }
                     }
                  }
               }
            }
            finally
            {
               // Always cleared, even when an exception or the early return leaves the handler, so
               // later move events are handled again.
               isInMouseMoveHandler = false;
            }
         }
      }

      #endregion Methods
   }
}
