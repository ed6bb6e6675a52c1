/*
 * Builds and configures a WPF chart control: it lays out a grid of canvases around a central plot
 * area, applies per-chart-type default settings, sizes the left label column from trace label
 * text, and wires mouse, keyboard and window-message handlers. Initialize must run once per
 * instance, and each InitializeDefault… preset sets properties before calling it, so that
 * UpdateOnSettingsChanged and ResizeChildControls see the chosen values. Once the control is
 * loaded, it hooks the main window's message loop and renders. Render-mode state is shared with
 * the Direct3D event handlers, which fall back to software rendering and call Update.
 */
using Keysight.BenchVue.Common.TypeSystem;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.ChartControl
{
    public abstract partial class BaseChartComponent : UserControl
    {
        /// <summary>
        /// Runs when the control is loaded. It hooks window messages, resizes the software render
        /// target if that mode is active, then renders.
        /// </summary>
        protected virtual void ChartComponent_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer there is no live window or render source, so all setup is skipped.
            if (Constant.IsInDesignMode)
            {
                return;
            }

            // The hook is attached to the application's main window, not to this control's own
            // window. It is only attached once that window has a native handle.
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                var windowInteropHelper = new WindowInteropHelper(Application.Current.MainWindow);
                // A zero handle means the main window has not been created natively yet, so there
                // is nothing to hook.
                if (windowInteropHelper.Handle != IntPtr.Zero )
                {
                    var hwndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
                    hwndSource.AddHook(new HwndSourceHook(WndProc));
                }
            }

            // Software rendering draws into a bitmap sized to the control, so that target has to
            // match the current size before the first Render.
            if (currentRenderMode == RenderMode.Software)
            {
                ResizeChartRenderSource();
            }

            Render();
        }

        /// <summary>
        /// Message hook for the main window. It reacts only to the Windows session-change message
        /// and ignores every other message.
        /// </summary>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WmWtsSessionChange = 0x02B1;

            // A session change calls Update and marks the message handled with a result of 1. Any
            // other message returns zero and leaves handled untouched, so other hooks still see
            // it.
            if (msg == WmWtsSessionChange)
            {
                var session = (SessionNotificationMsg)wParam.ToInt32();
                var sessionName = Enum.GetName(typeof(SessionNotificationMsg), session);

                Update(); // as separate session will have separate limit and marker option
                handled = true;
                return new IntPtr(1);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Sets the grid and label brushes. The two grid brushes prefer theme colors from resources
        /// and fall back to fixed hex colors.
        /// </summary>
        protected virtual void ConstructBrushes()
        {
            var converter = new BrushConverter();
            // If the resource exists and the current brush is a SolidColorBrush, its Color is
            // changed on the same brush object. Otherwise a new brush is parsed from the hex
            // string. The resource must hold a Color, or the cast throws.
            object resource = TryFindResource("Control.Color.MediumLight");
            if (resource != null && GridMinorBrush is SolidColorBrush)
            {
                ((SolidColorBrush)GridMinorBrush).Color = (Color)resource;
            }
            else
            {
                GridMinorBrush = (Brush)converter.ConvertFromString("#FF5D5D5D");
            }

            resource = TryFindResource("Control.Color.MediumDark");
            if (resource != null && GridMajorBrush is SolidColorBrush)
            {
                ((SolidColorBrush)GridMajorBrush).Color = (Color)resource;
            }
            else
            {
                GridMajorBrush = (Brush)converter.ConvertFromString("#FF333333");
            }

            // The reduction min/max brush and the label and title brushes are always set to fixed
            // values, with no theme lookup.
            reductionMinMaxBrush = (Brush)converter.ConvertFromString("#FF9B9B9B");

            XLabelBrush = Brushes.LightGray;
            XGridLabelsBrush = Brushes.White;
            YLabelBrush = Brushes.LightGray;
            YGridLabelsBrush = Brushes.White;
            YRightLabelBrush = Brushes.Gray;
            YRightGridLabelsBrush = Brushes.LightGray;
            TitleBrush = Brushes.LightGray;
        }

        /// <summary>
        /// Reapplies visibility and layout flags after settings change on a chart that is already
        /// built. It then resets the markers to their start positions, as Initialize does.
        /// </summary>
        public virtual void ReInitialize()
        {
            // Axis labels are only collapsed here, when IsLabelsVisible is false.
            if (!IsLabelsVisible)
            {
                this.gridBase.YLabel.Visibility = Visibility.Collapsed;
                this.gridBase.XLabel.Visibility = Visibility.Collapsed;
            }

            // The title row appears only when both IsChartTitleVisible and IsTopMarginVisible are
            // true. Row1 is then 25 high instead of the 20 set in InitializeCanvases, and it is 0
            // when hidden.
            if (!IsChartTitleVisible || !IsTopMarginVisible)
            {
                TitleLabel.Visibility = Visibility.Collapsed;
                Row1.Height = new GridLength(0.0);
            }
            else
            {
                TitleLabel.Visibility = Visibility.Visible;
                Row1.Height = new GridLength(25.0);
            }

            if (IsLocationBarEnabled)
            {
                LocationBar.Visibility = Visibility.Visible;
            }
            else
            {
                LocationBar.Visibility = Visibility.Collapsed;
            }

            // The main canvas clips its children, so markers and traces drawn past the plot edges
            // do not paint over the axis areas.
            this.mainCanvas.ClipToBounds = true;

            // Settings are pushed before child controls are resized, and both happen before the
            // marker positions are recalculated from the new layout.
            UpdateOnSettingsChanged();
            ResizeChildControls();

            // Each marker pair is placed just beyond magnitude 1 on opposite sides. Vertical
            // marker 1 is on the negative side, while horizontal and limit marker 1 are on the
            // positive side.
            VerticalMarkers["1"].GridValue = -1.01;
            VerticalMarkers["2"].GridValue = 1.01;
            HorizontalMarkers["1"].GridValue = 1.01;
            HorizontalMarkers["2"].GridValue = -1.01;
            LimitMarkers["1"].GridValue = 1.01;
            LimitMarkers["2"].GridValue = -1.01;
            RecalculateMarkerPosition();
        }

        /// <summary>
        /// Initialize a chart with desired properties
        /// </summary>
        public virtual void Initialize()
        {
            // Guard: a second call on the same instance throws, so a chart can be given only one
            // InitializeDefault… preset.
            if (isChartInitialized)
            {
                throw new Exception("Chart already initialized.");
            }

            // The canvases and grid must exist first, because the title, markers and overlay
            // controls added next are placed onto them.
            InitializeCanvases();

            AddTitle();
            AddTopTitle();

            // Mouse and keyboard handlers are attached once here. This is why Initialize is not
            // repeatable.
            AttachEvents();

            AddMarkers();

            AddLocationBar();
            AddTriggerLevelControl();
            AddTriggerTimeOffset();
            AddSelectTimeControls();
            AddHorizontalReferenceOffset();
            AddHorizontalReferenceButtons();
            AddOverloadMessageTextBlock();
            AddMouseCursorTraceValueTextBlock();
            InitializeDataPointEccipse();
            AddDebugControls();

            // Layout is computed after every child control exists, so that the sizes include them.
            UpdateOnSettingsChanged();
            ResizeChildControls();

            // Same start positions as in ReInitialize: each pair sits just past ±1, on opposite
            // sides.
            VerticalMarkers["1"].GridValue = -1.01;
            VerticalMarkers["2"].GridValue = 1.01;
            HorizontalMarkers["1"].GridValue = 1.01;
            HorizontalMarkers["2"].GridValue = -1.01;
            LimitMarkers["1"].GridValue = 1.01;
            LimitMarkers["2"].GridValue = -1.01;

            // Draggability depends on marker associations, so it is updated after the markers are
            // added and positioned.
            UpdateHorizontalMarkersIsDraggableProperty();

            RecalculateMarkerPosition();

            ResizeControlMainGrid();

            // The flag is set last, so a call that throws midway leaves the chart counted as not
            // initialized.
            isChartInitialized = true;
        }

        /// <summary>
        /// When each trace has its own Y axis, a horizontal marker can be dragged only if at least
        /// one chart object is associated with it. When the Y axis is shared, IsDraggable is left
        /// as it is.
        /// </summary>
        public virtual void UpdateHorizontalMarkersIsDraggableProperty()
        {
            if (!IsYAxisSameForAllTraces)
            {
                foreach (var marker in HorizontalMarkers.Values)
                {
                    if (marker.AssociatedChartObjects.Count > 0)
                    {
                        marker.IsDraggable = true;
                    }
                    else
                    {
                        marker.IsDraggable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds mainGrid with four columns and seven rows and places each canvas in a cell, then
        /// makes the grid the control's content. Rows are looked up with IndexOf rather than fixed
        /// indices, so adding a row elsewhere does not misplace the canvases.
        /// </summary>
        protected virtual void InitializeCanvases()
        {
            //---------------------
            // add parent grid
            //---------------------
            mainGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Resizing the main canvas triggers Canvas_SizeChanged, which keeps rendering in step
            // with the plot area.
            mainGrid.VerticalAlignment = VerticalAlignment.Stretch;

            // add size change handler
            mainCanvas.SizeChanged += Canvas_SizeChanged;

            //----------------------
            // main column definitions
            //----------------------
            var c0 = new ColumnDefinition();
            // Column 0 holds the left labels and starts at 36. SetTraceLabelWidth later resets it
            // to the larger of the axis label width and the trace label width.
            c0.Width = new GridLength(36);
            mainGrid.ColumnDefinitions.Add(c0);

            var c1 = new ColumnDefinition();
            // Column 1 takes all remaining width and holds the plot area and the top and bottom
            // canvases.
            c1.Width = new GridLength(1, GridUnitType.Star);
            mainGrid.ColumnDefinitions.Add(c1);

            var c2 = new ColumnDefinition();
            // Column 2, for rightCanvas, starts at zero width, and column 3, for rightCanvas2,
            // starts at 10.
            c2.Width = new GridLength(0);
            mainGrid.ColumnDefinitions.Add(c2);

            var c3 = new ColumnDefinition();
            c3.Width = new GridLength(10);
            mainGrid.ColumnDefinitions.Add(c3);

            //-------------------------
            // main row definitions
            //-------------------------
            RowNeg1 = new RowDefinition { Height = GridLength.Auto };  // row -1 - self-sizing
            // RowNeg1 sits above Row0, so Row0 is actually the second row. No canvas is placed in
            // RowNeg1 here.
            mainGrid.RowDefinitions.Add(RowNeg1);
            Row0 = new RowDefinition { Height = GridLength.Auto };   // row 0 - self-sizing
            mainGrid.RowDefinitions.Add(Row0);
            Row1 = new RowDefinition { Height = new GridLength(20) };  // row 1 - fixed at 20
            mainGrid.RowDefinitions.Add(Row1);
            // Row2 is the star row. The plot image and every plot overlay go in this row, in
            // column 1.
            Row2 = new RowDefinition { Height = new GridLength(1, GridUnitType.Star) };  // row 2 - *
            mainGrid.RowDefinitions.Add(Row2);
            Row3 = new RowDefinition();  // row 3 - fixed at 30
            Row3.Height = new GridLength(30);
            mainGrid.RowDefinitions.Add(Row3);
            Row4 = new RowDefinition();  // row 4 - initially 0
            Row4.Height = new GridLength(0);
            mainGrid.RowDefinitions.Add(Row4);
            Row5 = new RowDefinition();  // row 5 - initially 0
            Row5.Height = new GridLength(0);
            mainGrid.RowDefinitions.Add(Row5);

            //---------------------------
            // add the chart render canvas canvas (container for the main canvas)
            //---------------------------
            chartCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            chartCanvas.VerticalAlignment = VerticalAlignment.Stretch;

            // Every canvas in Row2 column 1 is stacked in the same cell. Their order of adding and
            // their ZIndex decide which one is on top.
            Grid.SetColumn(chartCanvas, 1);
            Grid.SetRow(chartCanvas, mainGrid.RowDefinitions.IndexOf(Row2));
            mainGrid.Children.Add(chartCanvas);

            // Leaving the scaling and edge modes unspecified keeps WPF's defaults for the rendered
            // chart image.
            RenderOptions.SetBitmapScalingMode(chartImage, BitmapScalingMode.Unspecified);
            RenderOptions.SetEdgeMode(chartImage, EdgeMode.Unspecified);

            // The rendered chart bitmap lives in chartCanvas. mainCanvas and the overlays are
            // stacked above it.
            chartCanvas.Children.Add(chartImage);

            //-------------------------------
            // add the overlay canvases sitting atop the render canvas
            //-------------------------------
            mainCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            mainCanvas.VerticalAlignment = VerticalAlignment.Stretch;
            mainCanvas.ClipToBounds = true;

            Grid.SetColumn(mainCanvas, 1);
            Grid.SetRow(mainCanvas, mainGrid.RowDefinitions.IndexOf(Row2));
            mainGrid.Children.Add(mainCanvas);

            mainCanvasOverlayRenderFrame.HorizontalAlignment = HorizontalAlignment.Stretch;
            mainCanvasOverlayRenderFrame.VerticalAlignment = VerticalAlignment.Stretch;
            mainCanvasOverlayRenderFrame.ClipToBounds = true;

            Grid.SetColumn(mainCanvasOverlayRenderFrame, 1);
            Grid.SetRow(mainCanvasOverlayRenderFrame, mainGrid.RowDefinitions.IndexOf(Row2));
            // The overlay canvases use rising ZIndex values of 8000, 9999 and 10000, so the
            // non-clipping overlay is topmost and the render-frame overlay is lowest of the three.
            Panel.SetZIndex(mainCanvasOverlayRenderFrame, 8000);
            mainGrid.Children.Add(mainCanvasOverlayRenderFrame);

            mainCanvasOverlay.HorizontalAlignment = HorizontalAlignment.Stretch;
            mainCanvasOverlay.VerticalAlignment = VerticalAlignment.Stretch;
            mainCanvasOverlay.ClipToBounds = true;

            Grid.SetColumn(mainCanvasOverlay, 1);
            Grid.SetRow(mainCanvasOverlay, mainGrid.RowDefinitions.IndexOf(Row2));
            Panel.SetZIndex(mainCanvasOverlay, 9999);
            mainGrid.Children.Add(mainCanvasOverlay);

            mainCanvasOverlayNonClip.HorizontalAlignment = HorizontalAlignment.Stretch;
            mainCanvasOverlayNonClip.VerticalAlignment = VerticalAlignment.Stretch;
            // Unlike the other overlays, this one does not clip, so content placed on it can
            // extend past the plot area.
            mainCanvasOverlayNonClip.ClipToBounds = false;

            Grid.SetColumn(mainCanvasOverlayNonClip, 1);
            Grid.SetRow(mainCanvasOverlayNonClip, mainGrid.RowDefinitions.IndexOf(Row2));
            Panel.SetZIndex(mainCanvasOverlayNonClip, 10000);
            mainGrid.Children.Add(mainCanvasOverlayNonClip);

            leftCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            leftCanvas.VerticalAlignment = VerticalAlignment.Stretch;

            // The left, right and second-right canvases share Row2 with the plot, in columns 0, 2
            // and 3, so they stay the same height as the plot.
            Grid.SetColumn(leftCanvas, 0);
            Grid.SetRow(leftCanvas, mainGrid.RowDefinitions.IndexOf(Row2));
            mainGrid.Children.Add(leftCanvas);

            rightCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            rightCanvas.VerticalAlignment = VerticalAlignment.Stretch;

            Grid.SetColumn(rightCanvas, 2);
            Grid.SetRow(rightCanvas, mainGrid.RowDefinitions.IndexOf(Row2));
            mainGrid.Children.Add(rightCanvas);

            rightCanvas2.HorizontalAlignment = HorizontalAlignment.Stretch;
            rightCanvas2.VerticalAlignment = VerticalAlignment.Stretch;

            Grid.SetColumn(rightCanvas2, 3);
            Grid.SetRow(rightCanvas2, mainGrid.RowDefinitions.IndexOf(Row2));
            mainGrid.Children.Add(rightCanvas2);

            topCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            topCanvas.VerticalAlignment = VerticalAlignment.Stretch;

            Grid.SetColumn(topCanvas, 1);
            // topCanvas goes in Row0, which sizes to its content, and topCanvas2 goes in Row1, the
            // title row.
            Grid.SetRow(topCanvas, mainGrid.RowDefinitions.IndexOf(Row0));
            mainGrid.Children.Add(topCanvas);


            topCanvas2.HorizontalAlignment = HorizontalAlignment.Stretch;
            topCanvas2.VerticalAlignment = VerticalAlignment.Stretch;

            Grid.SetColumn(topCanvas2, 1);
            Grid.SetRow(topCanvas2, mainGrid.RowDefinitions.IndexOf(Row1));
            mainGrid.Children.Add(topCanvas2);

            bottomCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            bottomCanvas.VerticalAlignment = VerticalAlignment.Stretch;

            Grid.SetColumn(bottomCanvas, 1);
            Grid.SetRow(bottomCanvas, mainGrid.RowDefinitions.IndexOf(Row3));
            // A transparent background, unlike a null one, makes the bottom canvas hit-testable
            // across its whole area. The right-click handler from AttachEvents depends on this.
            bottomCanvas.Background = Brushes.Transparent;
            mainGrid.Children.Add(bottomCanvas);

            bottomCanvas2.HorizontalAlignment = HorizontalAlignment.Stretch;
            bottomCanvas2.VerticalAlignment = VerticalAlignment.Stretch;

            Grid.SetColumn(bottomCanvas2, 1);
            // bottomCanvas2 and bottomCanvas3 go in rows that start at zero height, so they take
            // no space until those rows are given a height.
            Grid.SetRow(bottomCanvas2, mainGrid.RowDefinitions.IndexOf(Row4));
            mainGrid.Children.Add(bottomCanvas2);

            bottomCanvas3.HorizontalAlignment = HorizontalAlignment.Stretch;
            bottomCanvas3.VerticalAlignment = VerticalAlignment.Stretch;

            Grid.SetColumn(bottomCanvas3, 1);
            Grid.SetRow(bottomCanvas3, mainGrid.RowDefinitions.IndexOf(Row5));
            mainGrid.Children.Add(bottomCanvas3);

            // add to UserControl
            this.Content = mainGrid;
        }

        /// <summary>
        /// Datalog preset: a 0–10 X span with a real-time-clock X axis, a separate Y axis per
        /// trace, no Y grid labels and no grid cross. Most interaction features are enabled.
        /// </summary>
        public virtual void InitializeDefaultDatalogChart()
        {
            Title = "Title";
            StartX = 0.0;
            SpanX = 10.0;
            XAxisText = "Time (s)";
            YAxisText = "Value (V)";

            this.IsGridRightYLabelingEnabled = false;
            IsYAxisSameForAllTraces = false;
            IsVerticalOffsetVisible = true;
            IsGridYLabelingEnabled = false;
            IsGridCrossEnabled = false;
            IsLocationBarEnabled = true;
            IsTriggerTimeOffsetEnabled = true;
            IsTriggerTimeOffsetDragEnabled = true;
            this.IsHorizontalReferenceButtonsEnabled = true;
            AreHorizontalMarkersEnabled = true;
            IsTriggerLevelEnabled = true;
            this.IsZoomMouseWheelEnabled = true;
            IsXAxisRealTimeClockEnabled = true;
            IsXAxisLongSupported = false;

            this.XAxisLabelFormat = XAxisLabelFormat.Formatted;

            // Initialize runs after the properties are set so its layout pass uses them. Marker
            // enabling happens afterwards, once the markers exist.
            this.Initialize();
            this.AreHorizontalMarkersEnabled = true;
            this.AreVerticalMarkersEnabled = true;
            AreLimitMarkersEnabled = false;
        }

        /// <summary>
        /// Same as the datalog preset, but with a fixed 0–10 Y range and Y grid labels enabled, for
        /// a single trace.
        /// </summary>
        public virtual void InitializeDefaultDatalogSingleTraceChart()
        {
            Title = "Title";
            StartX = 0.0;
            SpanX = 10.0;
            XAxisText = "Time (x)";
            StartY = 0.0;
            SpanY = 10.0;
            YAxisText = "Value (x)";

            this.IsGridRightYLabelingEnabled = false;
            IsYAxisSameForAllTraces = false;
            IsVerticalOffsetVisible = true;
            IsGridYLabelingEnabled = true;
            IsGridCrossEnabled = false;
            IsLocationBarEnabled = true;
            IsTriggerTimeOffsetEnabled = true;
            IsTriggerTimeOffsetDragEnabled = true;
            this.IsHorizontalReferenceButtonsEnabled = true;
            AreHorizontalMarkersEnabled = true;
            IsTriggerLevelEnabled = true;
            this.IsZoomMouseWheelEnabled = true;
            IsXAxisRealTimeClockEnabled = true;
            IsXAxisLongSupported = false;

            this.XAxisLabelFormat = XAxisLabelFormat.Formatted;

            this.Initialize();
            this.AreHorizontalMarkersEnabled = true;
            this.AreVerticalMarkersEnabled = true;
            AreLimitMarkersEnabled = false;
        }

        /// <summary>
        /// Scope preset: X runs from -1 over a span of 2 (so -1 to 1) with the grid cross enabled.
        /// Y range, X label format and limit markers are not set here.
        /// </summary>
        public virtual void InitializeDefaultScopeChart()
        {
            this.Title = "Title";
            this.StartX = -1.0;
            this.SpanX = 2.0;
            this.XAxisText = "Time (x)";

            this.IsGridRightYLabelingEnabled = false;
            IsYAxisSameForAllTraces = false;
            IsVerticalOffsetVisible = true;
            IsGridYLabelingEnabled = false;
            IsGridCrossEnabled = true;
            IsLocationBarEnabled = true;
            IsTriggerTimeOffsetEnabled = true;
            IsTriggerTimeOffsetDragEnabled = true;
            this.IsHorizontalReferenceButtonsEnabled = true;
            AreHorizontalMarkersEnabled = true;
            IsTriggerLevelEnabled = true;
            this.IsZoomMouseWheelEnabled = true;

            this.Initialize();
            this.AreHorizontalMarkersEnabled = true;
            this.AreVerticalMarkersEnabled = true;
        }

        /// <summary>
        /// Fixed XY preset: fixed 0–10 ranges on both axes with a shared Y axis. Pan, zoom,
        /// markers, trigger and the location bar are all turned off.
        /// </summary>
        public virtual void InitializeDefaultFixedXYChart()
        {
            Title = "Title";
            StartX = 0.0;
            SpanX = 10.0;
            XAxisText = "Time (x)";
            StartY = 0.0;
            SpanY = 10.0;
            YAxisText = "Value (x)";

            this.IsGridRightYLabelingEnabled = false;
            IsYAxisSameForAllTraces = true;
            IsVerticalOffsetVisible = false;
            IsGridYLabelingEnabled = true;
            IsGridCrossEnabled = false;
            IsLocationBarEnabled = false;
            IsTriggerTimeOffsetEnabled = false;
            IsTriggerTimeOffsetDragEnabled = false;
            this.IsHorizontalReferenceButtonsEnabled = false;
            AreHorizontalMarkersEnabled = false;
            AreLimitMarkersEnabled = false;

            IsPanEnabled = false;
            IsZoomEnabled = false;
            IsZoomTraceEnabled = false;
            IsPanTraceEnabled = false;
            IsTriggerLevelEnabled = false;

            this.Initialize();
        }

        /// <summary>
        /// Like the fixed XY preset, but with a second right-hand Y axis from 0 to 20 whose grid
        /// labels are shown.
        /// </summary>
        public virtual void InitializeDefaultFixedXY1Y2Chart()
        {
            Title = "Title";
            StartX = 0.0;
            SpanX = 10.0;
            XAxisText = "Time (x)";
            StartY = 0.0;
            SpanY = 10.0;
            YAxisText = "Value (x)";
            StartRightY = 0.0;
            SpanRightY = 20.0;
            YRightAxisText = "Value 2 (y)";

            this.IsGridRightYLabelingEnabled = true;
            IsYAxisSameForAllTraces = true;
            IsVerticalOffsetVisible = false;
            IsGridYLabelingEnabled = true;
            IsGridCrossEnabled = false;
            IsLocationBarEnabled = false;
            IsTriggerTimeOffsetEnabled = false;
            IsTriggerTimeOffsetDragEnabled = false;
            this.IsHorizontalReferenceButtonsEnabled = false;
            AreHorizontalMarkersEnabled = false;

            IsPanEnabled = false;
            IsZoomEnabled = false;
            IsZoomTraceEnabled = false;
            IsPanTraceEnabled = false;
            IsTriggerLevelEnabled = false;

            this.Initialize();
        }

        /// <summary>
        /// Histogram preset: 0–100 ranges on both axes with a shared Y axis and no per-trace pan,
        /// zoom or selection.
        /// </summary>
        public virtual void InitializeDefaultHistogramChart()
        {
            this.ChartType = ChartType.Histogram;
            this.Title = "Title";
            this.StartX = 0;
            this.SpanX = 100;
            this.XAxisText = "Value (x)";
            this.StartY = 0;
            this.SpanY = 100;
            this.YAxisText = "Occurrence (x)";

            this.IsYAxisSameForAllTraces = true;
            this.IsGridRightYLabelingEnabled = false;

            this.IsPanTraceEnabled = false;
            this.IsZoomTraceEnabled = false;
            this.IsTraceSelectionEnabled = false;

            this.Initialize();
            // The grid line counts are set after Initialize, on GridBase, so they override
            // whatever Initialize applied.
            this.GridBase.NumberYGrid = 3;
            this.GridBase.NumberXGrid = 5;
        }

        // private handler when rendering canvas is no longer supported...fall-back gracefully
        protected void direct3Drender_UnableToCreateDirect3dSurface(object sender, EventArgs e)
        {
            // When a Direct3D surface cannot be created, the chart switches to software rendering
            // and redraws.
            currentRenderMode = RenderMode.Software;
            Update();
        }

        // private handler when rendering ability has changed
        protected void direct3Drender_RenderAvailabilityChanged(object sender, EventArgs e)
        {
            // Render mode follows the renderer's current IsAbleToRender. It can switch back to
            // Hardware once rendering is possible again.
            currentRenderMode = direct3Drender.IsAbleToRender ? RenderMode.Hardware : RenderMode.Software;
            Update();
        }

        // re-size the labels based on new larger labels
        protected virtual void SetTraceLabelWidth()
        {
            // Maps each visible trace with a shown vertical offset to its measured label width.
            // The widest entry becomes TraceLabelWidth.
            var traceLabelWidthLookUp = new Dictionary<ChartObject, double>();
            double yLabelWidth = 0;
            foreach (var chartObject in ChartObjects)
            {
                // A trace's label counts only if the trace is visible, its own offset control is
                // visible, and the chart's IsVerticalOffsetVisible is true. Otherwise it takes no
                // width.
                if (chartObject.IsVisible && chartObject.IsVerticalOffsetVisible && this.IsVerticalOffsetVisible)
                {
                    //--------- calculate left column width based on the largest label width -----

                    var verticalControl = chartObject.VerticalControl;
                    var formattedTextA = new FormattedText(chartObject.Label,
                                                           System.Globalization.CultureInfo.CurrentCulture,
                                                           FlowDirection.LeftToRight,
                                                           new Typeface(verticalControl.FontFamily, verticalControl.FontStyle, verticalControl.LabelFontWeight, verticalControl.FontStretch),
                                                           verticalControl.LabelFontSize,
                                                           verticalControl.Foreground);

                    // Width is the label text, plus, if there is a second label, a gap and that
                    // text, plus the gap to the graph. For example, with a label of 40,
                    // _marginBetweenLabels of 5, a second label of 30 and
                    // _marginBetweenLabelAndGraph of 10, CustomLabelMargin is 45 and the total is
                    // 85.
                    double formattedWidth = formattedTextA.Width;

                    if (!string.IsNullOrEmpty(verticalControl.Label2Text))
                    {
                        // CustomLabelMargin is the first label's width plus the gap, which is the
                        // offset where the second label begins.
                        formattedWidth += _marginBetweenLabels;
                        verticalControl.CustomLabelMargin = formattedWidth;
                        var formattedTextB = new FormattedText(verticalControl.Label2Text,
                                                               System.Globalization.CultureInfo.CurrentCulture,
                                                               FlowDirection.LeftToRight,
                                                               new Typeface(verticalControl.FontFamily, verticalControl.FontStyle, FontWeights.Normal, verticalControl.FontStretch),
                                                               verticalControl.LabelFontSize,
                                                               verticalControl.Foreground);
                        formattedWidth += formattedTextB.Width;
                    }

                    formattedWidth += _marginBetweenLabelAndGraph;

                    // If a chart object appears twice in ChartObjects, only its first measured
                    // width is kept.
                    if (!traceLabelWidthLookUp.ContainsKey(chartObject))
                    {
                        traceLabelWidthLookUp.Add(chartObject, formattedWidth);
                    }

                    if (formattedWidth > yLabelWidth)
                    {
                        yLabelWidth = formattedWidth;
                    }
                }
            }
            // With no qualifying traces this stays 0, so GetYaxisMargin then falls back to the
            // axis label width.
            TraceLabelWidth = yLabelWidth;
            if (this.mainGrid.ColumnDefinitions.Count > 0)
            {
                // if title label is too large to fit in the y-axis label space, it hides the links to chart settings
                var yLabelMargin = GetYaxisMargin();
                // Column 0 is widened to fit whichever is larger, the axis labels or the trace
                // labels.
                this.mainGrid.ColumnDefinitions[0].Width = new GridLength(yLabelMargin);
            }


            foreach (var chartObject in ChartObjects)
            {
                if (chartObject.IsVisible && traceLabelWidthLookUp.ContainsKey(chartObject))
                {
                    var verticalControl = chartObject.VerticalControl;
                    var margin = traceLabelWidthLookUp[chartObject];
                    // The left margin is the column width minus this trace's width, which
                    // right-aligns each label against the plot. For example, a 100-wide column and
                    // an 85-wide label give a margin of 15.
                    verticalControl.LeftMargin = new Thickness(GetYaxisMargin() - margin, 0, 0, 0);
                    //if their label2 is present, move their icon to the right
                    double iconLeftMargin = margin - _iconWidth;
                    if (!string.IsNullOrEmpty(verticalControl.Label2Text))
                    {
                        iconLeftMargin += _marginBetweenLabelAndGraph;
                    }
                    verticalControl.IconLeftMargin = new Thickness(iconLeftMargin, 0, 0, 0);
                }
            }

        }

        /// <summary>
        /// Returns the larger of the Y axis label width and the trace label width. When they are
        /// equal, the trace label width is returned.
        /// </summary>
        protected virtual double GetYaxisMargin()
        {
            if (YaxisLabelsWidth > TraceLabelWidth)
            {
                return YaxisLabelsWidth;
            }
            else
            {
                return TraceLabelWidth;
            }
        }

        // take all events and attach them to chart event handlers
        protected virtual void AttachEvents()
        {
            // These handlers are added with +=, so each call adds another subscription. Initialize
            // calls this once and blocks repeat calls.
            this.LostMouseCapture += this.Control_LostMouseCapture;
            this.MouseMove += Control_MouseMove;
            this.MouseLeftButtonDown += Control_MouseLeftButtonDown;
            this.MouseLeftButtonUp += this.Control_MouseLeftButtonUp;
            this.MouseRightButtonDown += Control_MouseRightButtonDown;
            this.MouseRightButtonUp += this.Control_MouseRightButtonUp;
            this.MouseWheel += this.Control_MouseWheel;
            this.MouseEnter += this.Control_MouseEnter;
            this.MouseLeave += this.Control_MouseLeave;
            this.PreviewKeyDown += Control_PreviewKeyDown;
            this.KeyDown += this.Control_KeyDown;

            // This handler is attached to the bottom canvas, the X axis area, in addition to the
            // control-wide right-button handler above.
            bottomCanvas.MouseRightButtonDown += this.bottomCanvas_MouseRightButtonDown;
        }

        /// <summary>
        /// Opens an X axis label-type menu on right-click in the bottom area, but only if
        /// IsXAxisTypeContextMenuEnabled is true. Otherwise the event continues to the
        /// control-level handler.
        /// </summary>
        protected virtual void bottomCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsXAxisTypeContextMenuEnabled)
            {
                // A new menu and new items are built on every right-click. Each item is checked
                // when it matches the current XAxisLabelType.
                ContextMenu contextMenu = new ContextMenu();

                var datalogModeSelection = new MenuItem();
                datalogModeSelection.Background = Brushes.Black;
                datalogModeSelection.Foreground = Brushes.White;
                datalogModeSelection.Header = "Time";
                datalogModeSelection.VerticalAlignment = VerticalAlignment.Center;
                datalogModeSelection.VerticalContentAlignment = VerticalAlignment.Center;
                datalogModeSelection.IsEnabled = true;
                datalogModeSelection.Click += this.DoubleMenuItem_Click;
                datalogModeSelection.IsChecked = XAxisLabelType == XAxisLabelType.Double;
                contextMenu.Items.Add(datalogModeSelection);

                datalogModeSelection = new MenuItem();
                datalogModeSelection.Background = Brushes.Black;
                datalogModeSelection.Foreground = Brushes.White;
                datalogModeSelection.Header = "Date & Time";
                datalogModeSelection.VerticalAlignment = VerticalAlignment.Center;
                datalogModeSelection.VerticalContentAlignment = VerticalAlignment.Center;
                datalogModeSelection.IsEnabled = true;
                datalogModeSelection.Click += this.TimestampMenuItem_Click;
                datalogModeSelection.IsChecked = XAxisLabelType == XAxisLabelType.DateTime;
                contextMenu.Items.Add(datalogModeSelection);

                datalogModeSelection = new MenuItem();
                datalogModeSelection.Background = Brushes.Black;
                datalogModeSelection.Foreground = Brushes.White;
                datalogModeSelection.Header = "Sample Number";
                datalogModeSelection.VerticalAlignment = VerticalAlignment.Center;
                datalogModeSelection.VerticalContentAlignment = VerticalAlignment.Center;
                datalogModeSelection.IsEnabled = true;
                datalogModeSelection.Click += this.LongMenuItem_Click;
                datalogModeSelection.IsChecked = XAxisLabelType == XAxisLabelType.Long;
                contextMenu.Items.Add(datalogModeSelection);

                contextMenu.IsOpen = true;
                // Marking the event handled stops it bubbling to the control's own right-button
                // handler, so only this menu responds.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each menu item maps to one XAxisLabelType, and SetXAxisLabelType applies the change:
        /// "Time" is Double, "Date &amp; Time" is DateTime, and "Sample Number" is Long.
        /// </summary>
        private void DoubleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetXAxisLabelType(XAxisLabelType.Double);
        }

        private void TimestampMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetXAxisLabelType(XAxisLabelType.DateTime);
        }

        private void LongMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetXAxisLabelType(XAxisLabelType.Long);
        }
    }
}
