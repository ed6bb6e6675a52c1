/*
 * Handles right-click gestures on the chart and the context menu they open. Button-down resets
 * gesture state, runs hit detection in Pointer mode and records the click point and hit trace. It
 * then opens the menu at once, opens it after a 700 ms hold when pinch zoom is on, or starts a
 * zoom. Button-up clears the hold, ends any zoom and returns Select or PinchZoom to Pointer. Menu
 * items save a rendered bitmap of the control, auto-scale, open graph settings or toggle markers;
 * the marker and annotation handlers read the point and trace recorded at button-down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Keysight.BenchVue.Common.TypeSystem;
using StringResources = Keysight.BenchVue.Common.Resources.Resources;


namespace Keysight.BenchVue.Common.ChartControl
{
    public abstract partial class BaseChartComponent : UserControl
    {

        /// <summary>
        /// Finds the index of the closest point in the data points list for the given X value and onto which the new vertical marker will be set
        /// </summary>
        /// <param name="chartObject"> The currently selected/right-clicked ChartObject </param>
        /// <param name="DataPoints">Data points of the currently selected or right-clicked ChartObject</param>
        /// <param name="XValueOfMouse">X value of the plotted position.</param>
        /// <returns>The index in the list which corresponds to best match to XValueOfMouse</returns>
        private int FindClosestDataPointIndex(ChartObject chartObject, List<Point> DataPoints, double XValueOfMouse)
        {
            // Returns -1 when the list is empty or XValueOfMouse lies outside the span from the
            // first point's X to the last point's X. The halving search assumes DataPoints is
            // sorted by ascending X. Example with X values 0, 10, 20, 30 and XValueOfMouse 27: the
            // first probe is middle 2, and 27 lies between 20 and 30. Since 30 is nearer, the
            // result is 3 for a line trace and 2 for a step trace.
            int indexOfPoint = 0;
            if (DataPoints.Count > 0)
            {
                int middle;
                if (DataPoints[0].X <= XValueOfMouse)
                {
                    if (DataPoints[DataPoints.Count - 1].X >= XValueOfMouse)
                    {
                        // upper starts at Count, not Count - 1, so the first probe for four points
                        // is index 2 and middle never reaches Count while lower is below upper.
                        int upper = DataPoints.Count, lower = 0;
                        bool keepLooping = true;
                        while (keepLooping)
                        {
                            // Midpoint of the current window, written as lower plus half the span;
                            // integer division rounds it down toward lower.
                            middle = ((upper - lower)/2) + lower;
                            // An exact X match ends the search at once with that index, whatever
                            // the trace style.
                            if (DataPoints[middle].X == XValueOfMouse)
                            {
                                indexOfPoint = middle;
                                keepLooping = false;
                            }
                            else if (middle > 0 && middle < DataPoints.Count - 1
                                     &&
                                     ((XValueOfMouse > DataPoints[middle].X &&
                                       XValueOfMouse < DataPoints[middle + 1].X) ||
                                      (XValueOfMouse < DataPoints[middle].X &&
                                       XValueOfMouse > DataPoints[middle - 1].X)))
                            {
                                //we are in a point where our result falls in between two points in array
                                if (XValueOfMouse > DataPoints[middle].X && XValueOfMouse < DataPoints[middle + 1].X)
                                {
                                    // Here XValueOfMouse lies between middle and middle + 1. The
                                    // right point is taken only when it is strictly nearer, so
                                    // equal distances keep the left point middle.
                                    if (XValueOfMouse - DataPoints[middle].X > DataPoints[middle + 1].X - XValueOfMouse)
                                    {
                                        // A step trace holds each value until the next point, so
                                        // the left point middle is kept even when the right one is
                                        // nearer in X. The exception is when middle is the last
                                        // index of the chart object's own DataPoints.
                                        if (!chartObject.RenderAsSteps ||
                                            middle == chartObject.DataPoints.Count - 1)
                                            indexOfPoint = middle + 1;
                                        else
                                            indexOfPoint = middle;
                                    }
                                    else
                                    {
                                        indexOfPoint = middle;
                                    }
                                }
                                else
                                {
                                    // Here XValueOfMouse lies between middle - 1 and middle.
                                    // middle wins only when strictly nearer, so a tie again picks
                                    // the left point middle - 1.
                                    if (DataPoints[middle].X - XValueOfMouse < XValueOfMouse - DataPoints[middle - 1].X)
                                    {
                                        // For a step trace the left point middle - 1 is chosen
                                        // even when middle is nearer, matching the value held from
                                        // that point.
                                        if (!chartObject.RenderAsSteps ||
                                            middle == chartObject.DataPoints.Count - 1)
                                            indexOfPoint = middle;
                                        else
                                            indexOfPoint = middle - 1;
                                    }
                                    else
                                    {
                                        indexOfPoint = middle - 1;
                                    }
                                }
                                // Once the bracketing pair is found the loop stops; the window
                                // updates below still run on this pass but no longer affect the
                                // result.
                                keepLooping = false;
                            }
                            else if (!(middle > 0 && middle < DataPoints.Count - 1) && (middle == upper || middle == lower))
                            {
                                //must be exact match or extreme case
                                indexOfPoint = middle;
                                // Reached at the list edges, where middle is 0 or the last index
                                // and a neighbour comparison can't be made. Example with exactly
                                // two points at X 0 and 10 and XValueOfMouse 9: the first probe,
                                // middle 1, moves upper to 1; the next probe gives middle 0, equal
                                // to lower, so the result is 0.
                                keepLooping = false;
                            }

                            // Moves one end of the window onto middle, not past it, so later
                            // probes can land on the same edge index that the check above then
                            // accepts.
                            if (DataPoints[middle].X < XValueOfMouse) lower = middle;
                            else if (DataPoints[middle].X > XValueOfMouse) upper = middle;
                        }
                        return indexOfPoint;
                    }
                }
            }
            // -1 tells the caller that no data point index applies to this X value.
            return -1;
        }

        /// <summary>
        /// Handle right mouse button functionality, by control type.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        protected virtual void Control_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Takes keyboard focus for the chart before any hit testing, menu or zoom work is done
            // for this press.
            GetFocus();
            // mousePos is used for hit detection and is stored as the right-click start point;
            // mouseEventPos is used for the canvas bounds check and as the zoom start point.
            Point mousePos = GetChartPosition(true, e);
            Point mouseEventPos = GetChartPosition(false, e);

            ChartObject selectedTrace = null;

            // Clears zoom-axis, drag-drop and menu flags left from the previous gesture. Button-up
            // restores the zoom axes from AllowXZoom and AllowYZoom, so zoom along an axis is off
            // only while the right button is held.
            isZoomXEnabled = false;
            isZoomYEnabled = false;
            didStartDragDropAction = false;
            wasRightClickContexMenuOpen = false;
            isRightClickContexMenuOpen = false;
            showRightClickContextMenu = false;
            rightClickStartChartObjectClicked = null;
            rightClickStartChartPointDPIScaled = new Point();

            /* We're handling right mouse button events. Several operations are performed depending on the mouse cursor mode*/
            if (CursorMode == CursorMode.Pointer)
            {
                /* If cursor mode is pointer ...*/
                if (IsHitDetectionEnabled && !IsInZoomInRegionMode)
                {
                    // Hit detection runs only for clicks inside mainCanvas, so selectedTrace stays
                    // null for any click outside it and for clicks that hit nothing.
                    if (IsPointWithinUIControlBounds(e.GetPosition(mainCanvas), mainCanvas))
                    {
                        DetectClickHit(mousePos, out selectedTrace, true);
                    }
                    // The down-hit actions run even when no hit test was made; the
                    // selection-changed event is raised only when one of them actually acted.
                    OnMouseRightDownHitActions();
                    if (didTakeMouseDownHitAction)
                    {
                        RaiseChartObjectSelectionChanged();
                    }
                    Update();
                }
                // Stored for handlers that run after the menu closes:
                // InsertAnnotationMenuItem_Click and EnableMarkersFromContextMenu convert this
                // point to a data X and use this trace, which may be null.
                rightClickStartChartPointDPIScaled = mousePos;
                rightClickStartChartObjectClicked = selectedTrace;
				// && binds tighter than ||, so the gesture is allowed when trace zoom is on and a
				// trace was hit, or when general zoom is on and nothing was hit.
				bool allowContextMenu = IsZoomTraceEnabled && selectedTrace != null || IsZoomEnabled && selectedTrace == null;
				

				// CaptureMouse is evaluated first, so capture is attempted on every Pointer-mode
				// right click, even when neither menu condition holds; button-up releases it.
				if (CaptureMouse() && (IsRightClickContextMenuEnabled || allowContextMenu))
                {
					// With pinch zoom the menu is delayed rather than shown, so a press that is
					// released within the delay never opens it.
					if (IsRightClickContextMenuEnabled && allowContextMenu && IsRightClickPinchZoom )
					{
						//Give user time to release . Reason for mouse right button down delay :
						//To give option to user to drag in x or y direction or XY depends upon vertical or horizontal drag . currently the default is to Zoom along X direction
						//Hence user need some time before selecting drag direction using mouse button

						if (rightClickTimer != null)
							rightClickTimer.Stop();
						// One-shot timer: AutoReset false makes it fire once after 700 ms. Any
						// earlier timer is stopped first, so only the latest press can open the
						// menu. If the button is released sooner, button-up clears
						// isMouseRightButtonDown and the elapsed handler does nothing.
						rightClickTimer = new System.Timers.Timer { Interval = 700, AutoReset = false };
						rightClickTimer.Elapsed += rightClickTimer_Elapsed;
						rightClickTimer.Start();
						// Marks the menu as pending. This also keeps the general zoom below from
						// starting for this press.
						showRightClickContextMenu = true;
						Cursor = rightClickWaitCursor;

					}
					else if (IsRightClickContextMenuEnabled && IsPointWithinUIControlBounds(e.GetPosition(mainCanvas), mainCanvas))
					{
						// Without pinch zoom the menu opens immediately. That sets
						// isRightClickContexMenuOpen, which also keeps the general zoom below from
						// starting.
						ShowRightClickContextMenu();
					}
					else if (allowContextMenu)
					{
						// The menu is disabled but the zoom gesture is allowed, so only the cursor
						// changes to show that a drag is possible.
						Cursor = Cursors.SizeAll;
                    }
                }

                /* Cursor mode is in mode zoom-in region-> this takes precedence over the general (left) mouse button zoom */
                if (IsInZoomInRegionMode)
                {
                    // A right click in zoom-in-region mode only cancels that mode. Otherwise,
                    // general zoom starts only when the click is inside mainCanvas, no menu is
                    // open or pending and capture succeeds; StartZoom then receives the canvas
                    // point and that point mapped into data space.
                    ChangeToZoomInRegionMode(false);
                    Update();
                }
                else /*if not into zoom in region mode but into zoom enabled mode*/
                if (IsZoomEnabled && IsPointWithinControl(mouseEventPos, mainCanvas) &&
                         !isRightClickContexMenuOpen && !showRightClickContextMenu && CaptureMouse())
                {

                    /* Compute the matrix */
                    Matrix matrix1 = Canvas2DataTransformation(false);
                    /* Start zoom */
                    StartZoom("General Zoom", mouseEventPos, matrix1.Transform(mouseEventPos));
                }
            }
            else if (CursorMode == CursorMode.InsertAnnotation)
            {
                // In annotation-insert mode a right click leaves annotation mode and redraws; no
                // hit detection or menu work is done.
                if (IsInAnnotationMode)
                {
                    SetAnnotationMode(false);
                    Update();
                }
            }

            // Set last, for every cursor mode; rightClickTimer_Elapsed opens the pending menu only
            // while this flag stays true.
            isMouseRightButtonDown = true;
        }

        /// <summary>
        /// Handle right mouse button up event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        protected virtual void Control_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing this before anything else means a pending hold timer that fires later finds
            // the button up and opens no menu.
            isMouseRightButtonDown = false;
            ReleaseMouseCapture();

            // Releasing the right button leaves both Select and PinchZoom mode for Pointer; the
            // cursor is then reset to the arrow whatever the mode was.
            if (CursorMode == CursorMode.Select)
            {
                SetCursorMode(CursorMode.Pointer);
            }
            else if (CursorMode == CursorMode.PinchZoom)
            {
                SetCursorMode(CursorMode.Pointer);
            }
            Cursor = Cursors.Arrow;

            // Ends any trace scaling and restores the zoom axes that button-down cleared.
            isInTraceHorizontalScaleMode = false;
            isInTraceVerticalScaleMode = false;
            isZoomXEnabled = AllowXZoom;
            isZoomYEnabled = AllowYZoom;

            // Up-hit actions are skipped once a drag-drop started during this press and while in
            // zoom-in-region mode. The selection-changed event is raised only when an action was
            // taken.
            if (IsHitDetectionEnabled && !IsInZoomInRegionMode && !didStartDragDropAction)
            {
                OnMouseRightUpHitActions();
                if (didTakeMouseUpHitAction)
                {
                    RaiseChartObjectSelectionChanged();
                }
                Update();
            }

            if (IsZoomEnabled || IsZoomTraceEnabled)
            {
                // Ends a zoom begun at button-down. Capture is dropped and the zoom is stopped,
                // then listeners hear of the new view window, and only then is trace data reloaded
                // for it.
                if (isZooming)
                {
                    Mouse.Capture(null);
                    StopZooming();

                    //drag drag
                    OnViewWindowChanged();
                    UpdateTraceDataFromDataSourceAndUpdate();
                }
            }
        }

        /// <summary>
        /// Focusable is set first because Focus has no effect on an element that is not focusable.
        /// </summary>
        protected virtual void GetFocus()
        {
            Focusable = true;
            Focus();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the work is marshalled to
        /// the UI thread with BeginInvoke. The menu opens only when the button is still held and
        /// the menu is still pending. Capture is released and the down flag cleared before the menu
        /// opens, and the cursor returns to the arrow.
        /// </summary>
        protected virtual void rightClickTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (isMouseRightButtonDown && showRightClickContextMenu)
                {
                    showRightClickContextMenu = false;
                    ReleaseMouseCapture();
                    isMouseRightButtonDown = false;
                    ShowRightClickContextMenu();
                    Cursor = Cursors.Arrow;
                }
            }));

        }

        /// <summary>
        /// Determines whether the graphsettings is enabled from conext menu.
        /// </summary>
        public bool IsGraphSettingsFromConextMenuEnabled { get; set; }

        /// <summary>
        /// Determines whether the graphSettings is visible from conext menu.
        /// </summary>
        public bool IsGraphSettingsFromConextMenuVisible { get; set; }

        /// <summary>
        /// Determines whether the vertical Markers is visible from conext menu.
        /// </summary>
        public bool IsVerticalMarkersFromConextMenuVisible { get; set; }

        /// <summary>
        /// Determines whether the horizontal Markers is visible from conext menu.
        /// </summary>
        public bool IshorizontalMarkersFromConextMenuVisible { get; set; }

        /// <summary>
        /// Determines whether the horizontal Markers enabled from conext menu.
        /// </summary>
        internal bool IsHorizontalMarkersFromConextMenuEnabled
        {
            get => _isHorizontalMarkersFromConextMenuEnabled;
            set => _isHorizontalMarkersFromConextMenuEnabled = value;
        }

        /// <summary>
        /// Determines whether the vertical Markers enabled from conext menu.
        /// </summary>
        internal bool IsVerticalMarkersFromConextMenuEnabled
        {
            get => _isVerticalMarkersFromConextMenuEnabled;
            set => _isVerticalMarkersFromConextMenuEnabled = value;
        }

        /// <summary>
        /// The show right click context menu.
        /// </summary>
        protected virtual void ShowRightClickContextMenu()
        {
            // isRightClickContexMenuOpen is cleared by RightClickmenu_Closed;
            // wasRightClickContexMenuOpen stays set until the next right-button-down resets it.
            isRightClickContexMenuOpen = true;
            wasRightClickContexMenuOpen = true;

            // A new menu is built on each call, so its items and check marks reflect the flags and
            // marker states at the moment it opens.
            var contextMenu = new ContextMenu();
            contextMenu.Closed += new RoutedEventHandler(RightClickmenu_Closed);
            // The smooth zoom item appears only when pinch zoom is configured, and always comes
            // first.
            if (IsRightClickPinchZoom)
            {
                var menuItem = new MenuItem
                {
                    Background = Brushes.Black,
                    Foreground = Brushes.White,
                    Header = StringResources.CommonStrings.CommonUIChartContextMenuSmoothZoom,
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                menuItem.Click += new RoutedEventHandler(PinchZoomMenuItem_Click);
                contextMenu.Items.Add(menuItem);
            }
            // A small view offers only auto-scale, after smooth zoom if present. The full view
            // gets the screenshot items and the optional marker and graph-settings items instead.
            if (_bIsSmallView == true)
            {
                var menuItem = new MenuItem
                {
                    Background = Brushes.Black,
                    Foreground = Brushes.White,
                    Header = StringResources.CommonStrings.CommonUIChartContextMenuAutoScale,
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                menuItem.Click += new RoutedEventHandler(AutoScale_Click);
                contextMenu.Items.Add(menuItem);
            }
            if (_bIsSmallView == false)
            {
                /* Save Chart Screen Shot to File*/
                var menuItem = new MenuItem
                {
                    Background = Brushes.Black,
                    Foreground = Brushes.White,
                    Header = StringResources.CommonStrings.CommonUIChartContextMenuSaveChartScreenshotToFile,
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                menuItem.Click += new RoutedEventHandler(SaveBitmap2FileMenuItem_Click);
                contextMenu.Items.Add(menuItem);

                /* Save Chart Screen Shot to Clipboard*/
                menuItem = new MenuItem
                {
                    Background = Brushes.Black,
                    Foreground = Brushes.White,
                    Header = StringResources.CommonStrings.CommonUIChartContextMenuSaveChartScreenshotToClipboard,
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                menuItem.Click += new RoutedEventHandler(SaveBitmap2ClipboardMenuItem_Click);
                contextMenu.Items.Add(menuItem);

                // Each marker item is checked when that marker is on. The pair stays visible but
                // greyed out when the matching internal enable flag is false.
                if (IsVerticalMarkersFromConextMenuVisible)
                {
                    /* Enable the Vertical Markers*/
                    menuItem = new MenuItem
                    {
                        Background = Brushes.Black,
                        Foreground = Brushes.White,
                        Header = StringResources.CommonStrings.CommonUIChartContextMenuEnableVerticalMarkers1,
                        VerticalAlignment = VerticalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center
                    };
                    menuItem.Click += new RoutedEventHandler(EnableVerticalMarkers1MenuItem_Click);
                    menuItem.IsChecked = IsVerticalMarker1Enabled;
                    menuItem.IsEnabled = IsVerticalMarkersFromConextMenuEnabled;
                    contextMenu.Items.Add(menuItem);

                    /* Enable the Vertical Markers*/
                    menuItem = new MenuItem
                    {
                        Background = Brushes.Black,
                        Foreground = Brushes.White,
                        Header = StringResources.CommonStrings.CommonUIChartContextMenuEnableVerticalMarkers2,
                        VerticalAlignment = VerticalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center
                    };
                    menuItem.Click += new RoutedEventHandler(EnableVerticalMarkers2MenuItem_Click);
                    menuItem.IsChecked = IsVerticalMarker2Enabled;
                    menuItem.IsEnabled = IsVerticalMarkersFromConextMenuEnabled;
                    contextMenu.Items.Add(menuItem);
				}

				// Horizontal marker items follow the same pattern, using the horizontal visibility
				// and enable flags.
				if (IshorizontalMarkersFromConextMenuVisible)
				{
					/* Enable the horizontal Markers*/
					menuItem = new MenuItem
                    {
                        Background = Brushes.Black,
                        Foreground = Brushes.White,
                        Header = StringResources.CommonStrings.CommonUIChartContextMenuEnableHorizontalMarkers1,
                        VerticalAlignment = VerticalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center
                    };
                    menuItem.Click += new RoutedEventHandler(EnableHorizontalMarkers1MenuItem_Click);
                    menuItem.IsChecked = IsHorizontalMarker1Enabled;
                    menuItem.IsEnabled = IsHorizontalMarkersFromConextMenuEnabled;
                    contextMenu.Items.Add(menuItem);

                    /* Enable the Horizontal Markers*/
                    menuItem = new MenuItem
                    {
                        Background = Brushes.Black,
                        Foreground = Brushes.White,
                        Header = StringResources.CommonStrings.CommonUIChartContextMenuEnableHorizontalMarkers2,
                        VerticalAlignment = VerticalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center
                    };
                    menuItem.Click += new RoutedEventHandler(EnableHorizontalMarkers2MenuItem_Click);
                    menuItem.IsChecked = IsHorizontalMarker2Enabled;
                    menuItem.IsEnabled = IsHorizontalMarkersFromConextMenuEnabled;
                    contextMenu.Items.Add(menuItem);
                }
                // Graph settings appears only when its visibility flag is set, and is greyed out
                // unless the enable flag is also set.
                if (IsGraphSettingsFromConextMenuVisible)
                {
                    menuItem = new MenuItem
                    {
                        Background = Brushes.Black,
                        Foreground = Brushes.White,
                        Header = StringResources.CommonStrings.GraphSettingTitle,
                        VerticalAlignment = VerticalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                    };
                    menuItem.Click += new RoutedEventHandler(HandleOpenGraphSettingsMenuItem_Click);
                    menuItem.IsEnabled = IsGraphSettingsFromConextMenuEnabled;
                    contextMenu.Items.Add(menuItem);
                }

            }

            // Setting IsOpen shows the menu; by default a ContextMenu is placed at the mouse
            // position.
            contextMenu.IsOpen = true;
        }

		/// <summary>
		/// Graph settings popup dialog
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void HandleOpenGraphSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no ViewModel is attached.
            if (ViewModel != null)
            {
                ViewModel.HandleOpenGraphSettingsCommand();
            }
        }


        #region Event_Handlers


        /// <summary>
        /// Called by Right click context menu and invokes AutoScale
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void AutoScale_Click(object sender, RoutedEventArgs e)
        {
            // Returns to Pointer mode first, then rescales and redraws.
            SetCursorMode(CursorMode.Pointer);
            AutoScale(false, true, true);
            Update();
        }

        protected virtual void RightClickmenu_Closed(object sender, RoutedEventArgs e)
        {
            // Only the open flag is cleared here; wasRightClickContexMenuOpen stays set.
            isRightClickContexMenuOpen = false;
        }

        /// <summary>
        /// Called by Hand menu item and invokes Pointer mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void PointerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetCursorMode(CursorMode.Pointer);
        }

        /// <summary>
        /// Called by arrow menu item and invokes Select mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void SelectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetCursorMode(CursorMode.Select);
        }

        /// <summary>
        /// Called by Vertical context menu item and toggles vertical marker bars
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void VerticalMarkersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Flips both marker bars on or off together and redraws.
            AreVerticalMarkersEnabled = !AreVerticalMarkersEnabled;
            Update();
        }

        /// <summary>
        /// Called by Horizontal context menu item and toggles horizontal marker bars
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void HorizontalMarkersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Flips both horizontal marker bars on or off together and redraws.
            AreHorizontalMarkersEnabled = !AreHorizontalMarkersEnabled;
            Update();
        }

        /// <summary>
        /// Called by Insert Annotation context menu item and invokes Insert Annotation mode
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void InsertAnnotationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Canvas2DataTransformation(true) maps the canvas point recorded at right-button-down
            // into data space. Only its X is used, with the trace hit at that time, which may be
            // null.
            Matrix transform = Canvas2DataTransformation(true);

            double mouseValueX = transform.Transform(rightClickStartChartPointDPIScaled).X;
            OnInsertAnnotation(mouseValueX, rightClickStartChartObjectClicked);
            Update();
        }

        /// <summary>
        /// Both tooltip helpers act only when the mouse X-position line is on. They hide and
        /// restore the line, its label and each trace's tooltip grid and circle around a
        /// screenshot, so these are not captured.
        /// </summary>
        private void ShowToolTip()
        {
            if (IsMouseXPositionLineVisiible == true)
            {

                mouseXPositonPath.Visibility = Visibility.Visible;
                mouseXPositionPathLabel.Visibility = Visibility.Visible;
                foreach (PointToolTip pointToolTip in PointToolTipsForChartObjects.Values)
                {
                    pointToolTip.ContainerGrid.Visibility = Visibility.Visible;
                    pointToolTip.Circle.Visibility = Visibility.Visible;
                }
            }
        }

        private void HideToolTip()
        {
            if (IsMouseXPositionLineVisiible == true)
            {
                mouseXPositonPath.Visibility = Visibility.Collapsed;
                mouseXPositionPathLabel.Visibility = Visibility.Collapsed;
                foreach (PointToolTip pointToolTip in PointToolTipsForChartObjects.Values)
                {
                    pointToolTip.ContainerGrid.Visibility = Visibility.Collapsed;
                    pointToolTip.Circle.Visibility = Visibility.Collapsed;
                }
            }
        }

        protected virtual void SaveBitmap2ClipboardMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var result = false;
            try
            {
                // Tooltips are hidden before rendering so they are absent from the copied image.
                HideToolTip();
                var source = this;
                var encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();

                // Screen DPI is read by reflection from the non-public static SystemParameters
                // properties DpiX and Dpi.
                var dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
                var dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);

                var dpiX = (int)dpiXProperty.GetValue(null, null);
                var dpiY = (int)dpiYProperty.GetValue(null, null);


                // Scale is relative to 96 DPI, the WPF unit, and a reading of 0 falls back to 1.
                // Example: at 144 DPI the scale is 1.5, so a 400 by 300 control renders to a 600
                // by 450 pixel bitmap.
                var dpiScaleX = dpiX == 0 ? 1 : dpiX / 96.0;
                var dpiScaleY = dpiY == 0 ? 1 : dpiY / 96.0;

                var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(
                    (int)(source.ActualWidth * dpiScaleX),
                    (int)(source.ActualHeight * dpiScaleY),
                    dpiX, dpiY, System.Windows.Media.PixelFormats.Pbgra32);

                bmp.Render(source);
                var frame = System.Windows.Media.Imaging.BitmapFrame.Create(bmp);
                encoder.Frames.Add(frame);
                Utility.TryForceCloseClipboard();
                // The rendered bitmap itself, not the encoder output, is what goes on the
                // clipboard.
                Clipboard.SetImage(bmp);
                result = true;
                ShowToolTip();
            }
            catch (Exception ex)
            {
                // A failure at any step is logged with its stack trace and reported as false
                // instead of being thrown.
                result = false;
                //* Write to the log file*//
                BenchVueLogger.Instance.LogError("BaseChartComponent: SaveBitmap2ClipboardMenuItem_Click" + ex.Message + ex.StackTrace);
            }
            finally
            {
                //* Raise the event*//
                if (ClipboardSaveEvent != null)
                {
                    // Raised from finally, so subscribers learn of both success and failure
                    // through ClipboardSaveArgs.
                    ClipboardSaveEvent(this, new ClipboardSaveArgs(result));
                }
            }
        }

		/// <summary>
		/// Finds the index of the data point in XValues at or next to the given time
		/// </summary>
		/// <param name="XValues"></param>
		/// <param name="time"></param>
		/// <returns></returns>
		private int BinarySearch(List<Point> XValues, double time)
        {
            // Same halving search as FindClosestDataPointIndex but with no nearest-point choice.
            // Between two points it returns the left one, the last point whose X is at or below
            // time. Example with X 0, 10, 20, 30 and time 27: middle is 2, 27 lies between 20 and
            // 30, and the result is 2. Returns -1 when the list is empty or time is outside the
            // first-to-last X range.
            int indexOfPoint = 0;
            if (XValues.Count > 0)
            {
                int middle;
                if (XValues[0].X <= time)
                {
                    if (XValues[XValues.Count - 1].X >= time)
                    {
                        int upper = XValues.Count, lower = 0;
                        bool keepLooping = true;
                        while (keepLooping)
                        {
                            middle = ((upper - lower) / 2) + lower;
                            if (XValues[middle].X == time)
                            {
                                indexOfPoint = middle;
                                keepLooping = false;
                            }
                            else if (middle > 0 && middle < XValues.Count - 1
                                && ((time > XValues[middle].X && time < XValues[middle + 1].X) || (time < XValues[middle].X && time > XValues[middle - 1].X)))
                            {
                                //we are in a point where our result falls in between two points in array
                                if (time > XValues[middle].X && time < XValues[middle + 1].X)
                                {
                                    // time lies between middle and middle + 1, so the left point
                                    // middle is returned even when middle + 1 is nearer.
                                    indexOfPoint = middle;
                                }
                                else
                                {
                                    // time lies between middle - 1 and middle, so the left point
                                    // middle - 1 is returned.
                                    indexOfPoint = middle - 1;
                                }
                                keepLooping = false;
                            }
                            else if (!(middle > 0 && middle < XValues.Count - 1) && (middle == upper || middle == lower))
                            {
                                //must be exact match or extreme case
                                indexOfPoint = middle;
                                // Edge case at index 0 or the last index, handled as in
                                // FindClosestDataPointIndex.
                                keepLooping = false;
                            }

                            if (XValues[middle].X < time) lower = middle;
                            else if (XValues[middle].X > time) upper = middle;
                        }
                        return indexOfPoint;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Event triggered by context menu for enabling markers
        /// </summary>
        /// <param name="markerOffset"></param>
        /// <param name="eMarkerType"></param>
        /// <param name="bMarkerEnable"></param>
        public virtual void EnableMarkersFromContextMenu(MarkerOffset markerOffset, MarkerType eMarkerType, bool bMarkerEnable)
        {
            // Only enabling places a marker. Disabling skips to the settings update and redraw,
            // and the marker keeps its last value.
            try
            {
                if (bMarkerEnable)
                {
                    ChartObject associatedChartObject = null;

                    // By default the marker stays on the first chart object already associated
                    // with it.
                    if (markerOffset != null && markerOffset.AssociatedChartObjects.Count > 0)
                    {
                        associatedChartObject = markerOffset.AssociatedChartObjects.First();
                    }

                    /* If the settings is such that the associated chart object should be the trace on which the context menu was activated, then... */
                    if (IsSelectedTraceAsSourceForMarkers == true)
                    {
                        /* whether context menu was activated on/near a trace*/
                        if (rightClickStartChartObjectClicked != null)
                        {
                            /* Associate the clicked trace with the marker*/
                            associatedChartObject = rightClickStartChartObjectClicked;
                        }
                        else if (selectedChartObjects.Count > 0 && selectedChartObjects.First() != null && selectedChartObjects.First().IsVisible == true)
                        {
                            /* else choose selected trace for associating with marker if visible*/
                            associatedChartObject = selectedChartObjects.First();
                        }
                        /* else, loop through, chooses first visible trace in try chart to associate with markers*/
                        else if (ChartObjects.Count > 0)
                        {
                            // Last resort when nothing was clicked or selected: the first visible
                            // trace is selected, added to selectedChartObjects and announced
                            // before it is used.
                            foreach (var chartObject in ChartObjects)
                            {
                                if (chartObject.IsVisible == true)
                                {
                                    chartObject.IsSelected = true;
                                    selectedChartObjects.Add(chartObject);
                                    associatedChartObject = chartObject;
                                    RaiseChartObjectSelectionChanged();
                                    break;
                                }

                            }
                        }


                        /* If there is some chart object to associate with the marker then clear previously associated chart objects*/
                        if (associatedChartObject != null)
                        {
                            // The marker's associations are replaced by the single chosen trace,
                            // so the marker follows only that trace afterwards.
                            markerOffset.AssociatedChartObjects.Clear();
                            markerOffset.AssociatedChartObjects.Add(associatedChartObject);
                        }
                    }

                    if (associatedChartObject != null)
                    {
                        // The recorded right-click point becomes a data X, and BinarySearch gives
                        // the last point of the trace at or before it.
                        Matrix transform = Canvas2DataTransformation(true);

                        double mouseValueX = transform.Transform(rightClickStartChartPointDPIScaled).X;

                        List<Point> XValues = associatedChartObject.DataPoints;
                        int x = BinarySearch(associatedChartObject.DataPoints, mouseValueX);

                        // A result of -1, meaning the click lies outside the trace's X range,
                        // leaves the marker value unchanged even though the marker is now enabled.
                        if (x >= 0 && x < XValues.Count)
                        {
                            var valueYForNearestTime = XValues[x].Y;
                            var nearestTime = XValues[x].X;
                            // Vertical markers take the point's X and horizontal markers its Y;
                            // the keys "1" and "2" select the marker. Example: points (0,5),
                            // (10,7), (20,9) and a click at X 14 give index 1, so a vertical
                            // marker moves to 10 and a horizontal marker to 7.
                            if (eMarkerType == MarkerType.Vertical1)
                            {

                                VerticalMarkers["1"].Value = nearestTime;
                                OnMarkerOffsetChanged(new MarkerOffsetChangedEventArgs(VerticalMarkers["1"], nearestTime));
                            }
                            else if (eMarkerType == MarkerType.Vertical2)
                            {

                                VerticalMarkers["2"].Value = nearestTime;
                                OnMarkerOffsetChanged(new MarkerOffsetChangedEventArgs(VerticalMarkers["2"], nearestTime));
                            }
                            else if (eMarkerType == MarkerType.Horizontal1)
                            {

                                HorizontalMarkers["1"].Value = valueYForNearestTime;
                                OnMarkerOffsetChanged(new MarkerOffsetChangedEventArgs(HorizontalMarkers["1"], valueYForNearestTime));
                            }
                            else if (eMarkerType == MarkerType.Horizontal2)
                            {

                                HorizontalMarkers["2"].Value = valueYForNearestTime;
                                OnMarkerOffsetChanged(new MarkerOffsetChangedEventArgs(HorizontalMarkers["2"], valueYForNearestTime));
                            }

                        }
                    }
                }
                // Runs for both enabling and disabling, so the chart redraws with the new marker
                // state either way.
                UpdateOnSettingsChanged();
                Update();
            }
            catch (Exception ex)
            {
                //* Write to the log file*//
                BenchVueLogger.Instance.LogError("BaseChartComponent: EnableVerticalMarkersMenuItem_Click" + ex.Message + ex.StackTrace);
            }
        }

		/// <summary>
		/// Toggles vertical marker 1 from context menu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void EnableVerticalMarkers1MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The flag is flipped first and its new value passed on, so turning the marker on also
            // places it at the right-click point.
            IsVerticalMarker1Enabled = !IsVerticalMarker1Enabled;
            EnableMarkersFromContextMenu(VerticalMarkers["1"], MarkerType.Vertical1, IsVerticalMarker1Enabled);
        }

		/// <summary>
		/// Toggles vertical marker 2 from context menu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void EnableVerticalMarkers2MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle-then-place order as marker 1, using vertical marker "2".
            IsVerticalMarker2Enabled = !IsVerticalMarker2Enabled;
            EnableMarkersFromContextMenu(VerticalMarkers["2"], MarkerType.Vertical2, IsVerticalMarker2Enabled);
        }

		/// <summary>
		/// Toggles horizontal marker 1 from context menu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void EnableHorizontalMarkers1MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle-then-place order for horizontal marker "1", which takes the Y of the
            // found point.
            IsHorizontalMarker1Enabled = !IsHorizontalMarker1Enabled;
            EnableMarkersFromContextMenu(HorizontalMarkers["1"], MarkerType.Horizontal1, IsHorizontalMarker1Enabled);
        }

		/// <summary>
		/// Toggles horizontal marker 2 from context menu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void EnableHorizontalMarkers2MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle-then-place order for horizontal marker "2".
            IsHorizontalMarker2Enabled = !IsHorizontalMarker2Enabled;
            EnableMarkersFromContextMenu(HorizontalMarkers["2"], MarkerType.Horizontal2, IsHorizontalMarker2Enabled);
        }

        /// <summary>
        /// Called by Save Image menu item and prompts user for where to save bitmap
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void SaveBitmap2FileMenuItem_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                // PNG is the default extension; the filter lists PNG, BMP and JPEG in that order.
                dlg.DefaultExt = "png";
                dlg.Filter = "PNG Files|*.png|BMP Files|*.bmp|JPEG Files|*.jpeg";
                dlg.InitialDirectory = FileSaveInitialDirectory;
                dlg.FileName = FileSaveInitialName;
                var result = dlg.ShowDialog();
                if (result == true)
                {
                    //Set the FileName
                    string FileName = dlg.FileName.Trim();
                    // fName keeps the chosen path for worker_RunWorkerCompleted, and the chosen
                    // folder becomes the initial folder for the next save.
                    fName = FileName;
                    FileSaveInitialDirectory = System.IO.Path.GetDirectoryName(FileName);
                    // The image is written only for a non-empty trimmed name; GetAppImage picks
                    // the encoder from the file extension.
                    if (FileName != string.Empty)
                    {
                        GetAppImage(FileName);
                    }
                }
            }
            catch (Exception exp)
            {
				// Any failure, including one from GetAppImage, is passed on to the caller.
				throw exp;
            }

        }

        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The worker only waits 10 ms; the save itself happens in worker_RunWorkerCompleted.
            System.Threading.Thread.Sleep(10);
        }

        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Save your file now!
            //
            if (fName != string.Empty)
            {
                // Saves to the last path chosen in the save dialog when one is set, then gives the
                // grid labels a fixed brush parsed by BrushConverter.
                GetAppImage(fName);
            }
            System.Windows.Media.BrushConverter op = new System.Windows.Media.BrushConverter();
            ChangeGridLabelColors((System.Windows.Media.Brush)(op.ConvertFromString("#DDFFFFFF")));
        }

        protected virtual void ChangeGridLabelColors(System.Windows.Media.Brush color)
        {
            // The brush is applied to every tick label on the X, left-Y and right-Y axes, then to
            // the three axis titles and the chart title.
            foreach (System.Windows.Controls.TextBlock label in this.GridBase.XLabels)
            {
                label.Foreground = color;
            }

            foreach (System.Windows.Controls.TextBlock label in this.GridBase.YLabels)
            {
                label.Foreground = color;
            }

            foreach (System.Windows.Controls.TextBlock label in this.GridBase.RightYLabels)
            {
                label.Foreground = color;
            }

            this.GridBase.XLabel.Foreground = color;
            this.GridBase.YLabel.Foreground = color;
            GridBase.YRightLabel.Foreground = color;
            TitleLabel.Foreground = color;
        }
        #endregion
        /// <summary>
        /// The get app image.
        /// </summary>
        /// <param name="FileName">The file name.</param>
        public virtual void GetAppImage(string FileName)
        {
            /* determine image file type from file name extension*/
            string ext = FileName.ToLower();
            var source = this;


            try
            {
                System.Windows.Media.Imaging.BitmapEncoder encoder;
                // The lowercased name is checked for .png, then .bmp. Every other name, including
                // .jpeg and names without a known extension, is saved as JPEG.
                if (ext.EndsWith(".png"))
                {
                    encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                }
                else if (ext.EndsWith(".bmp"))
                {
                    encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                }
                else
                {
                    encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                }
                var dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
                var dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);

                var dpiX = (int)dpiXProperty.GetValue(null, null);
                var dpiY = (int)dpiYProperty.GetValue(null, null);

                // Same DPI scaling as the clipboard copy, so a file and a clipboard image of the
                // same control have the same pixel size.
                var dpiScaleX = dpiX == 0 ? 1 : dpiX / 96.0;
                var dpiScaleY = dpiY == 0 ? 1 : dpiY / 96.0;

                var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(
                    (int)(source.ActualWidth * dpiScaleX),
                    (int)(source.ActualHeight * dpiScaleY),
                    dpiX, dpiY, System.Windows.Media.PixelFormats.Pbgra32);

                // The control is rendered as it is currently drawn, and that one frame is added to
                // the encoder.
                bmp.Render(source);
                var frame = System.Windows.Media.Imaging.BitmapFrame.Create(bmp);
                encoder.Frames.Add(frame);

                /* save file to local storage using file name parameter*/
                using (System.IO.FileStream fs = System.IO.File.Create(FileName))
                {
                    // File.Create creates or overwrites the file, and the using block closes the
                    // stream once the encoder has written to it.
                    encoder.Save(fs);
                }
            }
            catch (Exception exception)
            {
                // Failures in encoding or writing are passed on to the caller rather than logged
                // here.
                throw exception;
            }
        }
    }
}
