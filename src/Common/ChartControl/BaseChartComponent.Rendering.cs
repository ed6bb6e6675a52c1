/*
 * Draws the chart control. Render takes a lock on the instance and proceeds only when the chart is
 * initialized and the canvas has a non-zero size. It then resets the pan/zoom window and
 * transform, clears the overlay frame, and picks software or Direct3D rendering. If asked, it
 * redraws the traces, then lays markers, labels, title, child controls, annotations and point
 * markers over them. The software path paints grid and traces into a palette bitmap held by
 * chartBitmapSourceCreator. While hit detection is in progress, that path also records hit traces
 * in clickedChartObjects. Histograms are drawn as tagged Border elements placed on mainCanvas.
 */
using Newtonsoft.Json;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI;
using System;
using System.Collections.Generic;
  using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Matrix = System.Windows.Media.Matrix;
using Point = System.Windows.Point;

namespace Keysight.BenchVue.Common.ChartControl
{
  public abstract partial class BaseChartComponent : UserControl
  {
    #region Rendering Methods

    /// <summary>
    /// Full redraw, including the trace image; same as calling Render(true).
    /// </summary>
    protected virtual void Render()
    {
      this.Render(true);
    }

    /// <summary>
    /// When redrawTraces is false, the trace bitmap or Direct3D surface from the previous pass
    /// stays as it is, and only overlays, markers, labels and annotations are rebuilt. If the chart
    /// is not initialized or the canvas is zero-sized, nothing is drawn and lastRender is left
    /// unchanged.
    /// </summary>
    protected virtual void Render(bool redrawTraces)
    {
      var windowsThread = System.Windows.Application.Current.Dispatcher.Thread;
      var thisThread = Thread.CurrentThread;
      // Locking the instance serializes overlapping Render calls, so two passes never clear and
      // refill the overlay or the bitmap at the same time.
      lock (this)
      {
        if (isChartInitialized && (mainCanvas.ActualHeight > 0 && mainCanvas.ActualWidth > 0))
        {
          SetRenderBeginVariables();
          mainCanvasOverlayRenderFrame.Children.Clear();
          // DetermineRenderMode must run before the trace step, because in software mode it
          // creates chartBitmapSourceCreator when it is null, and RenderToImage throws if that
          // creator is missing.
          DetermineRenderMode();
          if (redrawTraces)
          {
            // Render to RenderTarget                                        
            if (currentRenderMode == RenderMode.Software)
            {
              RenderToImage();
            }
            else
            {
              RenderToD3d();
            }
          }
          if (IsTraceSelectionEnabled)
          {
            ClearPointSelection();
          }
          // Render Markers          
          this.RenderTriggerLevelLine(this.mainCanvas);
          this.RenderMarkers(this.mainCanvas);
          RenderGridLabels();
          RenderTitle();
          RenderChildControls();          
          if(this.Annotations != null)
          {
            this.RenderAnnotations();
          }
          if (this.PointMarkers != null)
          {
            this.RenderPointMarkers();
          }

          // Stamped only when a pass actually drew something, since the early-exit case skips this
          // line.
          this.lastRender = DateTime.Now;
        }
      }
    }

    /// <summary>
    /// Called at the start of every render pass. It resizes panZoomWindow to the canvas's current
    /// size and derives XAxisDataType from the label type. It rebuilds the chart transform last,
    /// after both values are set.
    /// </summary>
    protected virtual void SetRenderBeginVariables()
    {
      panZoomWindow = new Rect(0, 0, mainCanvas.ActualWidth, mainCanvas.ActualHeight);
      // Double and DateTime labels both use Double X data, and Long labels use Long data. Any
      // other label type leaves XAxisDataType at its previous value.
      if (this.XAxisLabelType == XAxisLabelType.Double)
      {
        this.XAxisDataType = XAxisDataType.Double;
      }
      else if (this.XAxisLabelType == XAxisLabelType.DateTime)
      {
        this.XAxisDataType = XAxisDataType.Double;
      }
      else if (this.XAxisLabelType == XAxisLabelType.Long)
      {
        this.XAxisDataType = XAxisDataType.Long;
      }
      SetChartTransform();
    }

    public virtual void RenderMarkers()
    {
      this.RenderMarkers(this.mainCanvas);
    }

    /// <summary>
    /// Shows, hides and positions every marker on each pass. A marker is drawn only if it is
    /// visible and its kind is enabled. Vertical non-limit markers need any one of the three
    /// vertical flags, and horizontal non-limit markers need any one of the three horizontal flags.
    /// Limit markers need AreLimitMarkersEnabled and count only when horizontal, so a vertical
    /// limit marker is always collapsed.
    /// </summary>
    protected virtual void RenderMarkers(Canvas canvas)
    {      
      foreach (var item in Markers)
      {
        var path = item.ChartLinePath;
        var grabPath = item.ChartGrabPath;
        if (item.Visibility == Visibility.Visible 
          && 
          ((
            (this.AreVerticalMarkersEnabled || this.IsVerticalMarker1Enabled || this.IsVerticalMarker2Enabled)
            && item.Orientation == MarkerOrientation.Vertical 
            && item.IsThisLimitMarker == false)
          || (
            (this.AreHorizontalMarkersEnabled || this.IsHorizontalMarker1Enabled || this.IsHorizontalMarker2Enabled)
            && item.Orientation == MarkerOrientation.Horizontal 
            && item.IsThisLimitMarker == false)
          || (this.AreLimitMarkersEnabled 
              && item.Orientation == MarkerOrientation.Horizontal 
              && item.IsThisLimitMarker))
          )
        {          
          var canvasPosition = 0d;
          // Vertical markers use only the X result of the data-to-canvas transform. A vertical
          // offset of 0 and a scale of 1 are passed because Y is ignored. An X data type other
          // than Double or Long throws.
          if (item.Orientation == MarkerOrientation.Vertical)
          {
            if (this.XAxisDataType == XAxisDataType.Double)
            {
              var cp = this.Data2CanvasTransformPoint(new Point(item.Value, 0), false, 0, 1);
              canvasPosition = cp.X;
            }
            else if (this.XAxisDataType == XAxisDataType.Long)
            {
              var cp = this.Data2CanvasTransformPoint(new Point(item.ValueLong, 0), false, 0, 1);
              canvasPosition = cp.X;
            }
            else
            {
              throw new NotImplementedException();
            }
          }
          else
          {
            // Limit markers and horizontal markers not fixed to the grid follow a data Y value, so
            // they need one trace's vertical offset and scale. The choice is the first chart
            // object when the Y axis is shared. Otherwise it is the first associated object, then
            // the first selected object, then the first chart object. With no chart objects at
            // all, canvasPosition stays 0, the top edge.
            if (item.IsThisLimitMarker || item.HorizontalMarkerFixedToGrid == false)
            {
              canvasPosition = 0;
              if (this.IsYAxisSameForAllTraces)
              {
                foreach (ChartObject chartObject in this.chartObjects)
                {
                  var cp = Data2CanvasTransformPoint(new Point(0, item.Value), false, chartObject.VerticalControl.Value,
                    chartObject.VerticalScale);
                  canvasPosition = cp.Y;
                  break;
                }
              }
              else
              {
                if (item.AssociatedChartObjects.Count > 0)
                {
                  var chartObject = item.AssociatedChartObjects.First();
                  var cp = Data2CanvasTransformPoint(new Point(0, item.Value), false, chartObject.VerticalControl.Value,
                    chartObject.VerticalScale);
                  canvasPosition = cp.Y;
                }
                else if(selectedChartObjects.Count > 0 && selectedChartObjects.First() != null)
                {
                  var chartObject = selectedChartObjects.First();
                  var cp = Data2CanvasTransformPoint(new Point(0, item.Value), false, chartObject.VerticalControl.Value,
                    chartObject.VerticalScale);
                  canvasPosition = cp.Y;
                }
                else
                {
                  foreach (ChartObject chartObject in this.chartObjects)
                  {
                    var cp = Data2CanvasTransformPoint(new Point(0, item.Value), false,
                      chartObject.VerticalControl.Value, chartObject.VerticalScale);
                    canvasPosition = cp.Y;
                    break; // Only use the first one
                  }
                }
              }

            }
            else if (item.HorizontalMarkerFixedToGrid)
            {
              canvasPosition = this.Grid2CanvasTransformPoint(new Point(0, item.GridValue)).Y;
            }
            else
            {
              canvasPosition = this.Grid2CanvasTransformPoint(new Point(0, item.GridValue)).Y;
            }
          }


          // The geometry is frozen, so the same instance can be shared by the visible line and the
          // grab path below.
          var geometry = this.BuildMarkerLineGeometry(item, canvasPosition);

          path.Stroke = item.ChartLineBrush;
          path.Data = geometry;

          // Draggable markers get a resize cursor along their axis of movement, north-south for
          // horizontal lines and west-east for vertical ones. Non-draggable markers revert to the
          // arrow, so a marker that stops being draggable doesn't keep a stale cursor.
          if (item.IsDraggable)
          {
            if (item.Orientation == MarkerOrientation.Horizontal)
            {
              path.Cursor = Cursors.SizeNS;
              grabPath.Cursor = Cursors.SizeNS;
            }
            else
            {
              path.Cursor = Cursors.SizeWE;
              grabPath.Cursor = Cursors.SizeWE;
            }
          }
          else
          {
            path.Cursor = Cursors.Arrow;
            grabPath.Cursor = Cursors.Arrow;
          }

          path.Visibility = Visibility.Visible;
          grabPath.Data = geometry;
          grabPath.Visibility = Visibility.Visible;

          if (item.IsThisLimitMarker == true)
          {            
            item.Background = Brushes.Orange;
            item.Foreground = Brushes.Black;
          }

          // Check if text or arrow are off canvas
          double minCanvasPosition;
          double maxCanvasPosition;
          if (item.Orientation == MarkerOrientation.Vertical)
          {
            minCanvasPosition = 0;
            maxCanvasPosition = this.mainCanvas.ActualWidth;
          }
          else
          {
            if (item.IsThisLimitMarker == true)
            {
              minCanvasPosition = 0;
              maxCanvasPosition = this.mainCanvas.ActualHeight;
            }
            else
            {
              minCanvasPosition = 0;
              maxCanvasPosition = this.mainCanvas.ActualHeight;
            }
          }
          // A tolerance of 0.3% of the canvas span keeps a marker that lies just past an edge in
          // Normal mode. Example: on a 1000-pixel-wide canvas the tolerance is 3. A position of -2
          // stays Normal at -2, while -5 becomes OffChartLow and is clamped to 0.
          var textFudgeOffset = (maxCanvasPosition - minCanvasPosition) * 0.003;
          if (canvasPosition + textFudgeOffset < minCanvasPosition)
          {
            item.DisplayMode = MarginWidgetDisplayModeEnum.OffChartLow;
            item.Position = minCanvasPosition;
          }
          else if (canvasPosition - textFudgeOffset > maxCanvasPosition)
          {            
            item.DisplayMode = MarginWidgetDisplayModeEnum.OffChartHigh;
            item.Position = maxCanvasPosition;
          }
          else
          {
            item.DisplayMode = MarginWidgetDisplayModeEnum.Normal;
            item.Position = canvasPosition;
          }

            item.OverlayValueControlTextBlock.Foreground = item.ChartLineBrush;
          // Only vertical markers have their value control placed here. It is centered on the
          // marker line and set 20 pixels above the control's own height from the canvas bottom.
          // Horizontal markers' controls are not positioned in this method.
          if (item.Orientation == MarkerOrientation.Vertical)
          {
            Canvas.SetTop(item.OverlayValueControl, this.mainCanvas.ActualHeight - item.OverlayValueControl.DesiredSize.Height - 20);
            Canvas.SetLeft(item.OverlayValueControl, item.Position - item.OverlayValueControl.DesiredSize.Width / 2);
          }
        }
        else
        {
          path.Visibility = Visibility.Collapsed;
          grabPath.Visibility = Visibility.Collapsed;
        }
      }
    }

    /// <summary>
    /// Resolves the data value and the grid position of every vertical marker; horizontal markers
    /// are skipped. A marker with both values NaN starts at grid 0. A missing value is derived from
    /// the other. Value is then always recomputed from GridValue, so the grid position decides
    /// where the marker sits after the data range changes.
    /// </summary>
    protected virtual void RecalculateMarkerPosition()
    {
      if (Markers != null)
      {
        foreach (MarkerOffset item in Markers)
        {
          if (item.Orientation == MarkerOrientation.Vertical)
          {
            if (double.IsNaN(item.Value) && double.IsNaN(item.GridValue))
            {
              // Set to center screen by default
              item.GridValue = 0;
            }

            if (double.IsNaN(item.Value))
            {
              // Using grid
              var mat = Grid2DataTransformation(0);
              var marker1Point = mat.Transform(new Point(item.GridValue, 0));
              item.Value = marker1Point.X;
              // ValueLong is the truncated X, for charts whose X data type is Long.
              item.ValueLong = (long)marker1Point.X;
            }
            if (double.IsNaN(item.GridValue))
            {
              // fixed to data
              var mat = Data2GridTransformation();
              var marker1Point = mat.Transform(new Point(item.Value, 0));
              item.GridValue = marker1Point.X;
            }
            var posPoint = Grid2DataTransformPoint(new Point(item.GridValue, 0));
            item.Value = posPoint.X;

            // Snapping runs after Value has been refreshed from the grid, so it starts from the
            // marker's current screen position.
            if (this.IsSnapVerticalMarkersToDataPointEnabled)
            {
              this.SnapVerticalMarkersToDataPoint(item);
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds a single segment across the whole canvas at canvasPostion. It spans the full height
    /// for vertical markers and the full width for horizontal ones. The Line object only carries
    /// the two endpoints and is never added to the visual tree.
    /// </summary>
    protected virtual StreamGeometry BuildMarkerLineGeometry(MarkerOffset markerOffset, double canvasPostion)
    {
      var line = new Line();
      if (markerOffset.Orientation == MarkerOrientation.Vertical)
      {
        line.X1 = canvasPostion;
        line.Y1 = 0;
        line.X2 = canvasPostion;
        line.Y2 = this.mainCanvas.ActualHeight;
      }
      else
      {
        line.X1 = 0;
        line.Y1 = canvasPostion;
        line.X2 = this.mainCanvas.ActualWidth;
        line.Y2 = canvasPostion;
      }

      var geometry = new StreamGeometry();
      using (StreamGeometryContext ctx = geometry.Open())
      {
        // The figure is marked filled and open, and the segment is stroked with a smooth join. A
        // one-segment figure has no interior, so only the stroke shows.
        ctx.BeginFigure(new Point(line.X1, line.Y1), true, false);
        ctx.LineTo(new Point(line.X2, line.Y2), true, true);
      }
      geometry.Freeze();

      return geometry;
    }

    /// <summary>
    /// The sender must be a Path whose Tag holds its MarkerOffset, or the casts produce null and
    /// StartDrag fails. Marking the event handled stops it from bubbling to canvas-level mouse
    /// handlers.
    /// </summary>
    protected virtual void MarkerLinePath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      var path = sender as Path;
      var markerOffset = path.Tag as MarkerOffset;
      markerOffset.StartDrag(e);
      e.Handled = true;
    }

    /// <summary>
    /// Converts the canvas size from device-independent units to pixels using the DPI scale.
    /// Example: 400 × 300 at scale 1.5 gives 600 × 450 pixels, with a bitmap DPI of 144. In
    /// software mode every failing branch installs a parameterless BitmapSourceCreator, so the
    /// field is never left null. In hardware mode the Direct3D surface is resized instead.
    /// </summary>
    protected virtual void ResizeChartRenderSource()
    {
      int width = (int)(mainCanvas.ActualWidth * this.DpiXScale);
      int height = (int)(mainCanvas.ActualHeight * this.DpiYScale);

      if (currentRenderMode == RenderMode.Software)
      {
        if ((width >= int.MaxValue || height >= int.MaxValue || width <= int.MinValue || height <= int.MinValue))
        {
          var message = "Error in BaseChartComponent.ResizeChartRenderSource(): width=" + width 
            + ",height=" + height
            + ",mainCanvas.ActualWidth=" + mainCanvas.ActualWidth
            + ",mainCanvas.ActualHeight=" + mainCanvas.ActualHeight
            + ",DpiXScale=" + this.DpiXScale
            + ",DpiYScale=" + this.DpiYScale
            ;
          // The log line records every input to the pixel size, so a bad DPI scale or canvas size
          // can be traced from the log alone.
          BenchVueLogger.Instance.LogError(message);
          chartBitmapSourceCreator = new BitmapSourceCreator();
          return;
        }

        // A collapsed or zero-sized canvas gets an empty creator rather than a zero-sized bitmap.
        if (width <= 0 || height <= 0)
        {
          chartBitmapSourceCreator = new BitmapSourceCreator();
          return;
        }

        try
        {
          // This should throw the exception needed
          var bitmap = new byte[width * height];
          chartBitmapSourceCreator = new BitmapSourceCreator(width, height, this.DpiXScale * 96, this.DpiYScale * 96);
        }
        catch (Exception e)
        {
          // Allocation or construction failures, such as running out of memory for a very large
          // canvas, are logged with the pixel size, and the empty creator is installed.
          BenchVueLogger.Instance.LogError(e.Message + "\n width=" + width + ",height=" + height + "\n" + e.StackTrace);
          chartBitmapSourceCreator = new BitmapSourceCreator();
        }
      }
      else  // Direct3D
      {
        direct3Drender.Resize(width, height);
      }
    }

    /// <summary>
    /// Chooses the render mode for this pass, starting from the RenderMode property. Remote
    /// sessions, Histogram and CCDF charts, and a Direct3D library already found missing all force
    /// software rendering. In hardware mode the Direct3D renderer is created on first use and then
    /// reused. The method also swaps which surface the canvas shows.
    /// </summary>
    protected virtual void DetermineRenderMode()
    {
      currentRenderMode = this.RenderMode;

      if (GetSystemMetrics(SystemMetric.SM_REMOTESESSION) != 0 
        || SystemParameters.IsRemoteSession 
        || this.ChartType == ChartType.Histogram 
        || this.ChartType == ChartType.CCDF
        || !direct3DrenderDllAvailable)
      {
        currentRenderMode = RenderMode.Software;
      }

      if (currentRenderMode == RenderMode.Hardware)
      {
        if (direct3Drender == null)
        {
          try
          {
            // Both events are hooked once, when the renderer is created. Init gets the canvas size
            // in pixels, and on success ResizeChartRenderSource runs in hardware mode, so it sizes
            // the Direct3D surface.
            direct3Drender = new Direct3DRender();
            direct3Drender.UnableToCreateDirect3dSurface += direct3Drender_UnableToCreateDirect3dSurface;
            direct3Drender.RenderAvailabilityChanged += direct3Drender_RenderAvailabilityChanged;

            int width = (int)(mainCanvas.ActualWidth * this.DpiXScale);
            int height = (int)(mainCanvas.ActualHeight * this.DpiYScale);
            if (direct3Drender.Init(width, height))
            {
              this.ResizeChartRenderSource();
            }
            else
            {
              // Init failing clears the renderer, so the next pass tries to create it again.
              currentRenderMode = RenderMode.Software;
              direct3Drender = null;
            }
          }
          catch(DllNotFoundException)
          {
            // Recording the missing library makes later passes skip straight to software rendering
            // without retrying creation.
            direct3DrenderDllAvailable = false;
            currentRenderMode = RenderMode.Software;
          }
          catch (Exception e)
          {
            // Other failures fall back to software for this pass only. The renderer field is not
            // cleared here, so a renderer created before the failure is checked through
            // IsAbleToRender on later passes.
            currentRenderMode = RenderMode.Software;
            BenchVueLogger.Instance.LogError(e.Message);
          }
        }
        else if (direct3Drender.IsAbleToRender == false)
        {
          currentRenderMode = RenderMode.Software;
        }
      }

      if (currentRenderMode == RenderMode.Software)
      {
        if (chartBitmapSourceCreator == null)
        {
          this.ResizeChartRenderSource();
        }
        // In software mode mainCanvas is transparent and chartCanvas, which shows the bitmap, is
        // visible and receives hits. In hardware mode the Direct3D output becomes the background
        // of mainCanvas, and chartCanvas is hidden and excluded from hit testing, so it can't
        // cover or intercept the surface.
        mainCanvas.Background = Brushes.Transparent;
        chartCanvas.Visibility = Visibility.Visible;
        chartCanvas.IsHitTestVisible = true;
      }
      else
      {
        mainCanvas.Background = direct3Drender.RenderedBrush;
        chartCanvas.Visibility = Visibility.Hidden;
        chartCanvas.IsHitTestVisible = false;
      }
    }

    /// <summary>
    /// Paints one software frame. It clears the palette bitmap and draws the grid first, so traces
    /// lie on top. It then draws the traces by Z order, then history and tracking points. Last, it
    /// builds the palette and assigns the bitmap to chartImage. A creator that reports it cannot
    /// render, such as the empty one installed for a zero-sized canvas, makes the method return
    /// before anything is cleared.
    /// </summary>
    protected virtual void RenderToImage()
    {
      Color backGroundColor = Colors.White;

      BrushConverter bc = new BrushConverter();

      if (this.chartBitmapSourceCreator == null)
      {
        throw new Exception("SW Render is null");
      }
      if (chartBitmapSourceCreator.IsAbleToRender == false)
      {
        return;
      }

      //Clear the bitmap. 
      chartBitmapSourceCreator.Clear();
      if (this.IsDrawPointsEnabled)
      {
        // Colors are drawn as palette indices. GetColorIndex maps each color to an index, and
        // GeneratePalette at the end turns the collected colors into the bitmap's palette.
        this.pointColorIndex = chartBitmapSourceCreator.GetColorIndex(Colors.Red);
      }

      // Always draw vertical majors and minors
      byte colorIndex;

      // Build major lines inside the grid      
      List<List<Point>> lines, traceReductionLines, traceReductionMinMaxLines, drawPointLines, limitReductionMinMaxLines;

      // Grid lines are drawn in three layers: major lines inside the grid, an optional center
      // cross, then the lines outside the grid. CCDF charts draw no grid. Any other chart type
      // throws.
      if (this.ChartType == ChartType.XY || this.ChartType == ChartType.Histogram || this.ChartType == ChartType.Line)
      {
        lines = this.BuildLinesInsideGrid();
        colorIndex = this.chartBitmapSourceCreator.GetColorIndex(this.GetBrushColor(this.GridMajorBrush));
        // UInt32.MaxValue sets every bit of the dash mask. Grid lines are drawn one pixel thick.
        this.DrawLinesToBitmap(lines, colorIndex, 1, UInt32.MaxValue);

        if(this.IsGridCrossEnabled)
        {
          lines = this.BuildLinesGridCross();
          colorIndex = this.chartBitmapSourceCreator.GetColorIndex(this.GetBrushColor(this.GridMinorBrush));
          this.DrawLinesToBitmap(lines, colorIndex, 1, UInt32.MaxValue);
        }

        lines = this.BuildLinesOutsideGrid();
        colorIndex = this.chartBitmapSourceCreator.GetColorIndex(this.GetBrushColor(this.GridMinorBrush));
        this.DrawLinesToBitmap(lines, colorIndex, 1, UInt32.MaxValue);
      }
      else if (this.ChartType == ChartType.CCDF)
      {
        // don't draw grid
      }
      else
      {
        throw new NotImplementedException("Chart type not implemented: " + this.ChartType);
      }

      double startX = this.StartX;
      double spanX = this.SpanX;

      System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
      s.Start();

      // Only draw what's visible
      if (this.ChartType == ChartType.XY)
      {
        // Objects are drawn in Z-index order, so a trace drawn later paints over the earlier ones.
        // A trace is drawn when it is visible and any of its four data forms has points.
        var sortedChartObjects = SortChartObjectByZIndex();
        foreach (ChartObject chartObject in sortedChartObjects)
        {
          if (chartObject.IsVisible)
          {
            ChartObjectData data = chartObject.Data;
            if (data != null)
            {
              if ((data.DataPoints != null && data.DataPoints.Count > 0)
                || (data.DoubleDataConstantSamplePeriodPoints != null && data.DoubleDataConstantSamplePeriodPoints.Length > 0)
                || (data.ShortDataConstantSamplePeriodPoints != null && data.ShortDataConstantSamplePeriodPoints.Length > 0)
                || (data.UShortDataConstantSamplePeriodPoints != null && data.UShortDataConstantSamplePeriodPoints.Length > 0))
              {
                // Draw the trace
                this.BuildLinesTrace(chartObject, data, chartObject.Transform, out lines, out traceReductionMinMaxLines, 
                  out traceReductionLines, out drawPointLines, out limitReductionMinMaxLines);

                // Draw the reduction lines
                if (traceReductionMinMaxLines.Count > 0)
                {                  
                  // Min/max reduction envelopes are always drawn one pixel wide with a fixed dash
                  // pattern, whatever the trace's thickness or selection state.
                  colorIndex = chartBitmapSourceCreator.GetColorIndex(GetBrushColor(this.reductionMinMaxBrush));
                  // DrawLinesToBitmap's result is used only while hit detection is in progress. A
                  // true result then adds the trace to clickedChartObjects, so one trace can be
                  // added more than once by its different line sets.
                  if (this.DrawLinesToBitmap(traceReductionMinMaxLines, colorIndex, 1, 0x0F000F0F) && this.isHitDetectionInProgress)
                  {
                    this.clickedChartObjects.Add(chartObject);
                  }

                }

                // A selected trace is drawn one unit thinner than its SelectedThickness when that
                // stays above its normal Thickness. Example: Thickness 2 and SelectedThickness 4
                // gives 3, because 3 > 2. SelectedThickness 3 keeps 3, because 2 is not above 2.
                // Fractional thicknesses are truncated by the int cast.
                int thickness = 1;
                if (chartObject.IsSelected)
                {
                  // Make sure thickness doesn't go past 3 at 2x for default thickness(2) traces.
                  // Choose the thinner one
                  if (chartObject.SelectedThickness - 1 > chartObject.Thickness)
                  {
                    thickness = (int)(chartObject.SelectedThickness - 1);
                  }
                  else
                  {
                    thickness = (int)chartObject.SelectedThickness;
                  }
                }
                else
                {
                  thickness = (int)chartObject.Thickness;
                }

                Color traceColor = chartObject.IsSelected ? this.CreateSelectedColor(chartObject.Brush) : ((SolidColorBrush)chartObject.Brush).Color;
                if (lines.Count > 0)
                {
                  colorIndex = chartBitmapSourceCreator.GetColorIndex(traceColor);
                  if (this.DrawLinesToBitmap(lines, colorIndex, thickness, chartObject.Dash) && this.isHitDetectionInProgress)
                  {
                    this.clickedChartObjects.Add(chartObject);
                  }
                }

                // Reduction and limit lines are drawn in red at the trace's thickness. Hits on
                // them count only for traces that are not read-only, unlike hits on the envelope
                // and main line.
                if (traceReductionLines.Count > 0)
                {
                  colorIndex = chartBitmapSourceCreator.GetColorIndex(this.GetBrushColor(Brushes.Red));
                  if (this.DrawLinesToBitmap(traceReductionLines, colorIndex, thickness, UInt32.MaxValue) && this.isHitDetectionInProgress)
                  {
                    if (!chartObject.IsReadOnly)
                    {
                      this.clickedChartObjects.Add(chartObject);
                    }
                  }
                }

                if (chartObject.IsLimitCheck)
                {
                  if (limitReductionMinMaxLines.Count > 0)
                  {
                    colorIndex = chartBitmapSourceCreator.GetColorIndex(this.GetBrushColor(Brushes.Red));
                    if (this.DrawLinesToBitmap(limitReductionMinMaxLines, colorIndex, thickness, UInt32.MaxValue) && this.isHitDetectionInProgress)
                    {
                      if (!chartObject.IsReadOnly)
                      {
                        this.clickedChartObjects.Add(chartObject);
                      }
                    }
                  }
                }
              }
            }

          }
        }
      }
      else if (this.ChartType == ChartType.Line)
      {
        var sortedChartObjects = SortChartObjectByZIndex();
        foreach (ChartObject chartObject in sortedChartObjects)
        {
          if (chartObject.IsVisible)
          {
            ChartObjectData data = chartObject.Data;
            if (data != null)
            {
              if ((data.DataPoints != null && data.DataPoints.Count > 0)
                || (data.DoubleDataConstantSamplePeriodPoints != null && data.DoubleDataConstantSamplePeriodPoints.Length > 0)
                || (data.ShortDataConstantSamplePeriodPoints != null && data.ShortDataConstantSamplePeriodPoints.Length > 0)
                || (data.UShortDataConstantSamplePeriodPoints != null && data.UShortDataConstantSamplePeriodPoints.Length > 0))
              {
                // Draw the trace
                this.BuildLinesTrace(chartObject, data, chartObject.Transform, out lines, out traceReductionMinMaxLines, out traceReductionLines, out drawPointLines, out limitReductionMinMaxLines);

                // Draw the reduction lines
                if (traceReductionMinMaxLines.Count > 0)
                {
                  colorIndex = chartBitmapSourceCreator.GetColorIndex(GetBrushColor(this.reductionMinMaxBrush));
                  if (this.DrawLinesToBitmap(traceReductionMinMaxLines, colorIndex, 1, 0x0F000F0F) && this.isHitDetectionInProgress)
                  {
                    this.clickedChartObjects.Add(chartObject);
                  }

                }

                // Line charts keep a one-pixel width unless ChangeLineChartThicknessOnSelection is
                // set. With the flag set, the same selected-thickness rule as XY charts applies.
                int thickness = 1;
                if (this.ChangeLineChartThicknessOnSelection)
                {
                  if (chartObject.IsSelected)
                  {
                    // Make sure thickness doesn't go past 3 at 2x for default thickness(2) traces.
                    // Choose the thinner one
                    if (chartObject.SelectedThickness - 1 > chartObject.Thickness)
                    {
                      thickness = (int)(chartObject.SelectedThickness - 1);
                    }
                    else
                    {
                      thickness = (int) chartObject.SelectedThickness;
                    }
                  }
                  else
                  {
                    thickness = (int)chartObject.Thickness;
                  }
                }

                Color traceColor = chartObject.IsSelected ? this.CreateSelectedColor(chartObject.Brush) : ((SolidColorBrush)chartObject.Brush).Color;

                // A partially opaque trace takes its alpha from Opacity and its RGB from the
                // brush. This replaces the selected-color highlight as well, so selection no
                // longer changes such a trace's color.
                if(chartObject.IsPartiallyOpaque)
                {
                  Color c = ((SolidColorBrush)chartObject.Brush).Color;
                  traceColor = Color.FromArgb(
                    BitConverter.GetBytes(chartObject.IsPartiallyOpaque ? chartObject.Opacity : 255).First(),
                    c.R, c.G, c.B);
                }

                if (lines.Count > 0)
                {
                  colorIndex = chartBitmapSourceCreator.GetColorIndex(traceColor);
                  if (this.DrawLinesToBitmap(lines, colorIndex, thickness, chartObject.Dash) && this.isHitDetectionInProgress)
                  {
                    this.clickedChartObjects.Add(chartObject);
                  }
                }

                if (traceReductionLines.Count > 0)
                {
                  colorIndex = chartBitmapSourceCreator.GetColorIndex(this.GetBrushColor(Brushes.Red));
                  if (this.DrawLinesToBitmap(traceReductionLines, colorIndex, thickness, UInt32.MaxValue) && this.isHitDetectionInProgress)
                  {
                    if (!chartObject.IsReadOnly)
                    {
                      this.clickedChartObjects.Add(chartObject);
                    }
                  }
                }

                if (chartObject.IsLimitCheck)
                {
                  if (limitReductionMinMaxLines.Count > 0)
                  {
                    colorIndex = chartBitmapSourceCreator.GetColorIndex(this.GetBrushColor(Brushes.Red));
                    if (this.DrawLinesToBitmap(limitReductionMinMaxLines, colorIndex, thickness, UInt32.MaxValue) && this.isHitDetectionInProgress)
                    {
                      if (!chartObject.IsReadOnly)
                      {
                        this.clickedChartObjects.Add(chartObject);
                      }
                    }
                  }
                }
              }
            }

          }
        }
      }
      else if (this.ChartType == ChartType.Histogram)
      {
        // Histogram bars are WPF Border elements rather than bitmap pixels. Every Border tagged
        // "Histogram" from the previous pass is collected first and removed afterwards, because
        // the Children collection can't be changed while it is being enumerated.
        var removeThese = new List<UIElement>();
        int index = 0;
        foreach (UIElement uiElement in mainCanvas.Children)
        {
          if (uiElement is System.Windows.Controls.Border && (uiElement as System.Windows.Controls.Border).Tag as string == "Histogram")
          {
            removeThese.Add(uiElement);
          }
        }

        // Remove our previous Histogram renderings
        foreach (UIElement uiElement in removeThese)
        {
          mainCanvas.Children.Remove(uiElement);
        }


        ChartObject[] sortedChartObjects = SortChartObjectByZIndex();

        index = 0;
        foreach (ChartObject chartObject in sortedChartObjects)
        {
          if (chartObject.IsVisible)
          {
            ChartObjectData data = chartObject.Data;
            if ((chartObject.IsVisible && data != null && data.DataPoints != null && data.DataPoints.Count > 0))
            {
              Rect histRect;
              BuildHistogramLines(data, chartObject.Transform, out lines, out histRect);
              // The border uses the selected variant of the trace brush when the object is
              // selected. The fill, by contrast, is always a blend of the unselected trace brush
              // with black at a factor of 0.6.
              Brush traceBrush = chartObject.IsSelected ? this.CreateSelectedBrush(chartObject.Brush) : chartObject.Brush;

              if (lines.Count > 0)
              {

                // Create a border to hold the histogram lines
                Border newHistGridElement = new Border();
                newHistGridElement.BorderBrush = traceBrush;
                newHistGridElement.BorderThickness = new Thickness(2);
                newHistGridElement.Tag = "Histogram";

                var backgroundBrush = InterpolateBrushes((SolidColorBrush)chartObject.Brush, Brushes.Black, 0.6f);
                newHistGridElement.Background = backgroundBrush;
                newHistGridElement.Width = histRect.Width;
                newHistGridElement.Height = histRect.Height;

                Canvas.SetLeft(newHistGridElement, histRect.X);
                Canvas.SetTop(newHistGridElement, histRect.Y);

                // With left/right bins on, index counts only the bins actually drawn. The first
                // drawn bin's tooltip opens at -∞, and a bin whose index equals the chart-object
                // count minus one ends at ∞. Every other tooltip shows the range from
                // DataPoints[0].X to DataPoints[1].X.
                if (this.IsLeftRightBinsEnabled == true)
                {
                  if (index == 0)
                  {
                    newHistGridElement.ToolTip = string.Format("{0}\n{1} - {2}", chartObject.Label, "-∞", chartObject.DataPoints[1].X);
                  }
                  else if (index == this.chartObjects.Count - 1)
                  {
                    newHistGridElement.ToolTip = string.Format("{0}\n{1} - {2}", chartObject.Label, chartObject.DataPoints[0].X, "∞");
                  }
                  else
                  {
                    newHistGridElement.ToolTip = string.Format("{0}\n{1} - {2}", chartObject.Label, chartObject.DataPoints[0].X, chartObject.DataPoints[1].X);
                  }
                  index++;
                }
                else
                {
                  newHistGridElement.ToolTip = string.Format("{0}\n{1} - {2}", chartObject.Label, chartObject.DataPoints[0].X, chartObject.DataPoints[1].X);
                }
                mainCanvas.Children.Add(newHistGridElement);
              }
            }

          }
        }
      }
      else if (this.ChartType == ChartType.CCDF)
      {
      }
      else
      {
        throw new NotImplementedException("Chart type not implemented: " + this.ChartType);
      }
      s.Stop();
      
      // Draw History Points
      foreach(var item in HistoryPoints)
      {
        // History points, and tracking points below, are drawn after all traces so they appear on
        // top. Each point is mapped through the left or right Y-axis data-to-canvas
        // transformation, according to its YAxisType.
        if(item.IsVisible)
        {
          Matrix t;
          if (item.YAxisType == YAxisType.Left)
          {
            t = this.Data2CanvasTransformation(true);
          }
          else
          {
            t = this.DataRight2CanvasTransformation(true);
          }
          RenderHistoryPoint(t, item.Point, item.Brush);
        }
      }

      // Draw Tracking Points
      foreach (var item in TrackingPoints)
      {
        if (item.IsVisible)
        {
          Matrix t;
          if (item.YAxisType == YAxisType.Left)
          {
            t = this.Data2CanvasTransformation(true);
          }
          else
          {
            t = this.DataRight2CanvasTransformation(true);
          }
          RenderTrackingPoint(t, item.Point, item.Brush);
        }
      }

      // The palette is built only after every color index has been requested, then the finished
      // bitmap is assigned to the image, so the new frame appears in one step.
      this.chartBitmapSourceCreator.GeneratePalette();

      chartImage.Source = this.chartBitmapSourceCreator.GetBoundedBitmap();
    }    
    #endregion
  }
}
