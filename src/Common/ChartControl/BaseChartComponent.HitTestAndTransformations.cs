/*
 * Maps mouse clicks on the chart to chart objects, updates trace selection from those hits and the
 * Shift, Ctrl and Alt keys, turns a left-button drag into a drag-drop request or a horizontal or
 * vertical pan, and builds the matrices that convert points between data, grid and canvas
 * coordinates. DetectClickHit fills clickedChartObjects, through either a software Update pass or
 * a hardware hit test, and the mouse-down and mouse-up handlers then read that list. The down
 * handlers and a started pan set didTakeMouseDownHitAction, and each up handler changes selection
 * only when that flag is false. Data (left or right axis) to grid is a translate and scale about
 * the centre of the visible range, and grid to canvas maps the grid rectangle onto the canvas with
 * Y flipped. Each reverse mapping is the inverse of a forward one, with identity used when no
 * inverse exists.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;

using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using System.Windows.Media;

using System.Windows.Threading;
using PathGeometry = System.Windows.Media.PathGeometry;

namespace Keysight.BenchVue.Common.ChartControl
{
    public abstract partial class BaseChartComponent : UserControl
    {

        /// <summary>
        /// Returns true and the first hit object when the point hits any chart object. With
        /// modifySelection it also rotates through overlapping hits and leaves the hit list in
        /// clickedChartObjects. Without it, it only probes and then restores the four selection
        /// lists.
        /// </summary>
        protected virtual bool DetectClickHit(Point mainCanvasPoint, out ChartObject clickedChartObject, bool modifySelection)
        {
            // Holds the instance lock for the whole method, because the list fields are swapped
            // and reassigned here. A second call on the same chart waits rather than seeing
            // half-swapped lists.
            lock (this)
            {
                clickedChartObject = null;
                bool retVal = false;
                List<ChartObject> currClickedChartObjectList = null;
                List<ChartObject> currSelectedChartObjectList = null;
                List<ChartObject> prevClickedAndSelectedChartObjectList = null;
                List<ChartObject> prevClickedChartObjectList = null;

                // The current selection and hits are saved as "previous" and the live lists are
                // emptied. The saved hit list is what the rotation check below compares the new
                // hits against.
                if (modifySelection)
                {
                    previousSelectedChartObjects = new List<ChartObject>(selectedChartObjects);
                    selectedChartObjects.Clear();

                    previousClickedChartObjects = new List<ChartObject>(clickedChartObjects);
                    clickedChartObjects.Clear();
                }
                else
                {
                    // This is a probe that leaves state as it was. All four lists are copied to
                    // locals, emptied so the hit test starts clean, and restored afterwards. The
                    // restored lists are the copies, so the original list instances end up empty.
                    // The clicked list is copied first, because after a rotation it is the same
                    // instance as the previous clicked list, which is cleared below.
                    currClickedChartObjectList = new List<ChartObject>(clickedChartObjects);
                    prevClickedAndSelectedChartObjectList = new List<ChartObject>(previousSelectedChartObjects);
                    previousSelectedChartObjects.Clear();

                    prevClickedChartObjectList = new List<ChartObject>(previousClickedChartObjects);
                    previousClickedChartObjects.Clear();

                    currSelectedChartObjectList = new List<ChartObject>(selectedChartObjects);
                    clickedChartObjects.Clear();
                    selectedChartObjects.Clear();
                }

                // On the software path nothing in this method adds to clickedChartObjects. The hit
                // list depends on Update() running while isHitDetectionInProgress is set and
                // pointClicked holds the click point. Both must be assigned before Update(), and
                // the flag is cleared only after the lists have been read.
                isHitDetectionInProgress = true;
                pointClicked = mainCanvasPoint;
                // The software path fills clickedChartObjects as a side effect of Update(). The
                // hardware path below fills it directly from the renderer's hit ids.
                if (currentRenderMode == RenderMode.Software)
                {
                    Update();
                }
                else
                {
                    List<System.Int32> ids;

                    // TestHit returns how many ids were hit. Each id is matched against
                    // GetHashCode() of every chart object, and read-only objects are skipped. Hits
                    // are added in id order, and an object is added once for each id that matches
                    // it.
                    if (direct3Drender.TestHit(pointClicked, out ids) > 0)
                    {
                        for (int i = 0; i < ids.Count; i++)
                        {

                            foreach (ChartObject cObject in chartObjects)
                            {
                                if (cObject.GetHashCode() == ids[i] && !cObject.IsReadOnly)
                                {
                                    clickedChartObjects.Add(cObject);
                                }
                            }
                        }
                    }
                }

                if (modifySelection)
                {
                    // The two hit lists count as the same when their counts match and every
                    // previous object is found by reference in the new list. Order is not
                    // compared, so a reordered list still matches.
                    bool isListsSame = true;
                    if (previousClickedChartObjects.Count != clickedChartObjects.Count)
                    {
                        isListsSame = false;
                    }
                    for (int i = 0; i < previousClickedChartObjects.Count; i++)
                    {
                        bool isFound = false;
                        for (int j = 0; j < clickedChartObjects.Count; j++)
                        {
                            if (ReferenceEquals(previousClickedChartObjects[i], clickedChartObjects[j]))
                            {
                                isFound = true;
                                break;
                            }
                        }
                        if (!isFound)
                        {
                            isListsSame = false;
                            break;
                        }
                    }
                    // Clicking the same stack of two or more overlapping objects again cycles the
                    // front one. The previous order is rotated right by one. For example, previous
                    // [A, B, C] with A, B and C hit again becomes [C, A, B], so C is returned. A
                    // single hit never rotates.
                    if (isListsSame && clickedChartObjects.Count > 1)
                    {
                        // From here clickedChartObjects and previousClickedChartObjects are the
                        // same list instance, so a later change to one shows in the other.
                        clickedChartObjects = previousClickedChartObjects;
                        clickedChartObjects.Insert(0, clickedChartObjects.Last());
                        clickedChartObjects.RemoveAt(clickedChartObjects.Count - 1);
                    }

                    if (clickedChartObjects.Count > 0)
                    {
                        clickedChartObject = clickedChartObjects.First();
                        retVal = true;
                    }
                }
                else
                {
                    // The result is read from the probe's hits before the saved lists are put
                    // back, so the probe reports a hit without altering selection.
                    if (clickedChartObjects.Count > 0)
                    {
                        clickedChartObject = clickedChartObjects.First();
                        retVal = true;
                    }

                    clickedChartObjects = currClickedChartObjectList;
                    selectedChartObjects = currSelectedChartObjectList;
                    previousSelectedChartObjects = prevClickedAndSelectedChartObjectList;
                    previousClickedChartObjects = prevClickedChartObjectList;
                }
                isHitDetectionInProgress = false;
                return retVal;
            }
        }

        /// <summary>
        /// Applies left-button press selection rules to the objects that DetectClickHit found. It
        /// marks whether it changed anything so the matching release handler can skip its own
        /// rules.
        /// </summary>
        protected virtual void OnMouseLeftDownHitActions()
        {
            // Reset first, so a press that changes nothing lets the release handler act.
            didTakeMouseDownHitAction = false;
            if (IsTraceSelectionEnabled)
            {
                // Modifier state is read live from the keyboard when this runs. Shift and Ctrl are
                // treated alike.
                bool shiftOrCtrlKeyDown = false;
                bool altKeyDown = false;
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)
                    || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    shiftOrCtrlKeyDown = true;
                }
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    altKeyDown = true;
                }

                // Clears all selection in two cases. The first is a press on empty space with no
                // modifier, on any chart type except Line. The second is a press whose front hit
                // is unselected, when single select is on or no modifier is held. A modified press
                // on an unselected trace therefore adds to the selection instead of replacing it.
                if ((clickedChartObjects.Count == 0 && !shiftOrCtrlKeyDown && !altKeyDown && ChartType != ChartType.Line) ||
                    (clickedChartObjects.Count > 0 && !clickedChartObjects.First().IsSelected
                    && (!IsMultipleSelectEnabled || (!shiftOrCtrlKeyDown && !altKeyDown))))
                {
                    DeselectAllTraces();
                    didTakeMouseDownHitAction = true;
                }

                // The count of objects already selected before this press decides below whether a
                // modified press may extend the selection.
                int prevSelectionCount = 0;
                foreach (ChartObject chartObject in chartObjects)
                {
                    if (chartObject.IsSelected)
                    {
                        prevSelectionCount++;
                    }
                }
                // At most one object is selected per press, because every branch that selects also
                // breaks. In single-select mode only the front hit is looked at.
                foreach (ChartObject chartObject in clickedChartObjects)
                {
                    if (!IsMultipleSelectEnabled)
                    {
                        if (chartObject.IsSelected)
                        {
                            break;
                        }
                        else
                        {
                            chartObject.IsSelected = true;
                            didTakeMouseDownHitAction = true;
                            break;
                        }
                    }
                    else
                    {
                        // In multi-select mode already selected hits are passed over, so the first
                        // unselected hit behind them gets selected. Holding Alt never selects
                        // anything here.
                        if (!chartObject.IsSelected && !altKeyDown)
                        {
                            if (prevSelectionCount == 0 || (!shiftOrCtrlKeyDown && !altKeyDown))
                            {
                                chartObject.IsSelected = true;
                                didTakeMouseDownHitAction = true;
                                break;
                            }
                            else if (shiftOrCtrlKeyDown)
                            {
                                chartObject.IsSelected = true;
                                didTakeMouseDownHitAction = true;
                                break;
                            }
                        }
                    }
                }
                // Appends every selected object without clearing the list first. DetectClickHit
                // with modifySelection empties selectedChartObjects, so after that call the list
                // holds each selected object once.
                foreach (ChartObject chartObject in chartObjects)
                {
                    if (chartObject.IsSelected)
                    {
                        selectedChartObjects.Add(chartObject);
                    }
                }
            }
        }

        /// <summary>
        /// Applies left-button release selection rules, but only when the press did not already
        /// change selection. It then raises the selection-changed event.
        /// </summary>
        protected virtual void OnMouseLeftUpHitActions()
        {
            didTakeMouseUpHitAction = false;
            if (IsTraceSelectionEnabled)
            {
                bool shiftOrCtrlKeyDown = false;
                bool altKeyDown = false;
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)
                    || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    shiftOrCtrlKeyDown = true;
                }
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    altKeyDown = true;
                }
                // If the press selected or deselected something, the release does nothing more, so
                // one click never applies both sets of rules.
                if (!didTakeMouseDownHitAction)
                {
                    // Records whether the front hit was already selected before any deselect
                    // below. This decides whether to reselect it.
                    bool firstSeletion = false;
                    if (clickedChartObjects.Count > 0)
                    {
                        firstSeletion = clickedChartObjects.First().IsSelected;
                    }

                    int prevSelectionCount = 0;
                    foreach (ChartObject chartObject in chartObjects)
                    {
                        if (chartObject.IsSelected)
                        {
                            prevSelectionCount++;
                        }
                    }
                    // Deselects all unless multi-select is on and either a modifier is held or
                    // nothing was hit. Line charts never deselect here.
                    if ((IsMultipleSelectEnabled && (shiftOrCtrlKeyDown || altKeyDown || clickedChartObjects.Count == 0)) == false)
                    {
                        if (ChartType != ChartType.Line)
                        {
                            DeselectAllTraces();
                            didTakeMouseUpHitAction = true;
                        }
                    }

                    // Clicking one of several selected traces with no modifier narrows the
                    // selection to that trace. For example, with A and B selected, a plain click
                    // on A clears both above and then reselects A.
                    if (clickedChartObjects.Count > 0 && firstSeletion && prevSelectionCount > 1)
                    {
                        clickedChartObjects.First().IsSelected = true;
                        didTakeMouseUpHitAction = true;
                    }
                    // In multi-select mode a modified click on a selected hit turns it off. For
                    // example, Ctrl-click on selected A (with B also selected) leaves only B
                    // selected, because the reselect above is undone here.
                    if (IsMultipleSelectEnabled)
                    {
                        foreach (ChartObject chartObject in clickedChartObjects)
                        {
                            if (chartObject.IsSelected && (shiftOrCtrlKeyDown || altKeyDown))
                            {
                                chartObject.IsSelected = false;
                                didTakeMouseUpHitAction = true;
                            }
                        }
                    }
                    // Raised whenever the press took no action, even if this release changed
                    // nothing.
                    RaiseChartObjectSelectionChanged();
                }
            }
        }

        /// <summary>
        /// Applies the same press rules as the left-button handler, including the deselect cases
        /// and the one-object-per-press limit, for the right button.
        /// </summary>
        protected virtual void OnMouseRightDownHitActions()
        {
            didTakeMouseDownHitAction = false;
            if (IsTraceSelectionEnabled)
            {
                bool shiftOrCtrlKeyDown = false;
                bool altKeyDown = false;
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)
                    || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    shiftOrCtrlKeyDown = true;
                }
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    altKeyDown = true;
                }

                // Same two deselect cases as a left press: a plain press on empty space on a
                // non-Line chart, or a press on an unselected front hit without multi-select or
                // modifiers.
                if ((clickedChartObjects.Count == 0 && !shiftOrCtrlKeyDown && !altKeyDown && ChartType != ChartType.Line) ||
                    (clickedChartObjects.Count > 0 && !clickedChartObjects.First().IsSelected
                    && (!IsMultipleSelectEnabled || (!shiftOrCtrlKeyDown && !altKeyDown))))
                {
                    DeselectAllTraces();
                    didTakeMouseDownHitAction = true;
                }

                int prevSelectionCount = 0;
                foreach (ChartObject chartObject in chartObjects)
                {
                    if (chartObject.IsSelected)
                    {
                        prevSelectionCount++;
                    }
                }
                // At most one hit is selected per press. Alt blocks selection in multi-select
                // mode.
                foreach (ChartObject chartObject in clickedChartObjects)
                {
                    if (!IsMultipleSelectEnabled)
                    {
                        if (chartObject.IsSelected)
                        {
                            break;
                        }
                        else
                        {
                            chartObject.IsSelected = true;
                            didTakeMouseDownHitAction = true;
                            break;
                        }
                    }
                    else
                    {
                        if (!chartObject.IsSelected && !altKeyDown)
                        {
                            if (prevSelectionCount == 0 || (!shiftOrCtrlKeyDown && !altKeyDown))
                            {
                                chartObject.IsSelected = true;
                                didTakeMouseDownHitAction = true;
                                break;
                            }
                            else if (shiftOrCtrlKeyDown)
                            {
                                chartObject.IsSelected = true;
                                didTakeMouseDownHitAction = true;
                                break;
                            }
                        }
                    }
                }
                // Appends without clearing. The list holds each selected object once only if
                // DetectClickHit emptied it first.
                foreach (ChartObject chartObject in chartObjects)
                {
                    if (chartObject.IsSelected)
                    {
                        selectedChartObjects.Add(chartObject);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same release rules as the left-button handler, but raises no
        /// selection-changed event.
        /// </summary>
        protected virtual void OnMouseRightUpHitActions()
        {
            didTakeMouseUpHitAction = false;
            if (IsTraceSelectionEnabled)
            {
                bool shiftOrCtrlKeyDown = false;
                bool altKeyDown = false;
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)
                    || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    shiftOrCtrlKeyDown = true;
                }
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    altKeyDown = true;
                }
                // Skipped when the right-button press already changed selection.
                if (!didTakeMouseDownHitAction)
                {
                    bool firstSeletion = false;
                    if (clickedChartObjects.Count > 0)
                    {
                        firstSeletion = clickedChartObjects.First().IsSelected;
                    }

                    int prevSelectionCount = 0;
                    foreach (ChartObject chartObject in chartObjects)
                    {
                        if (chartObject.IsSelected)
                        {
                            prevSelectionCount++;
                        }
                    }
                    // Deselects all unless multi-select is on and a modifier is held or nothing
                    // was hit. Line charts are left alone.
                    if ((IsMultipleSelectEnabled && (shiftOrCtrlKeyDown || altKeyDown || clickedChartObjects.Count == 0)) == false)
                    {
                        if (ChartType != ChartType.Line)
                        {
                            DeselectAllTraces();
                            didTakeMouseUpHitAction = true;
                        }
                    }

                    // Narrows a multi-trace selection to the clicked trace when it was already
                    // selected.
                    if (clickedChartObjects.Count > 0 && firstSeletion && prevSelectionCount > 1)
                    {
                        clickedChartObjects.First().IsSelected = true;
                        didTakeMouseUpHitAction = true;
                    }
                    // A modified right click on a selected hit turns it off in multi-select mode.
                    if (IsMultipleSelectEnabled)
                    {
                        foreach (ChartObject chartObject in clickedChartObjects)
                        {
                            if (chartObject.IsSelected && (shiftOrCtrlKeyDown || altKeyDown))
                            {
                                chartObject.IsSelected = false;
                                didTakeMouseUpHitAction = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the current chart position with the point where the trace press started. Once
        /// the movement is past the threshold, a diagonal move starts a drag-drop request and a
        /// mostly horizontal or vertical move starts a pan. Once either offset mode is set, later
        /// calls do nothing until those flags are cleared.
        /// </summary>
        protected virtual void DoTraceLeftClickAction(Point chartPos)
        {
            // Movement of 15 pixels or less on both axes counts as a click, and nothing happens.
            double clickDelta = 15; // in pixels
            if (!isInTraceVerticalOffsetMode && !isInTraceHorizontalOffsetMode)
            {
                double xDelta = Math.Abs(selectTraceStartChartPoint.X - chartPos.X);
                double yDelta = Math.Abs(selectTraceStartChartPoint.Y - chartPos.Y);
                // The slope of the movement decides the action. If xDelta is 0 and yDelta is above
                // 15, the ratio is positive infinity, which counts as vertical.
                double _delta = yDelta / xDelta;
                //factor for range for considering  user drag intention
                double _deltaFactor = 3;
                // Either axis alone passing the threshold is enough. For example, 16 px right and
                // 0 px down qualifies, with a ratio of 0.
                if (xDelta > clickDelta || yDelta > clickDelta)
                {
                    // A ratio strictly between 1/3 and 3 is a diagonal drag. For example, 20 px
                    // right and 20 px down gives 1. Without drag-drop enabled such a move falls
                    // through and matches neither pan branch below, so nothing happens.
                    if (isTraceDragDropEnabled && Math.Abs(_delta) < _deltaFactor && Math.Abs(_delta) > (1 / _deltaFactor))
                    {
                        this.Cursor = Cursors.Arrow;
                        // The drag-drop mode flags are set only when someone has subscribed to
                        // DragDropRequest. Either way the method resets the trace modes and
                        // returns, so no pan starts.
                        if (DragDropRequest != null)
                        {
                            isInDragTraceMode = true;
                            didStartDragDropAction = true;
                            // The event receives the selected objects, or every object when none
                            // is selected, plus the selected X range.
                            ChartDataExportEventArgs chartDataExportEventArgs = PrepareDataRegionEventArgs();
                            OnDragDropRequest(chartDataExportEventArgs);
                        }
                        this.Cursor = Cursors.Arrow;
                        // Drag mode is cleared right after the event is raised, so it is set only
                        // while the event runs.
                        isInMouseLeftClickTraceActionMode = false;
                        isInDragTraceMode = false;
                        return;
                    }

                    // Pan needs the mouse captured. If CaptureMouse fails, no mode flag is set and
                    // a later call can try again.
                    if (IsPanTraceEnabled)
                    {
                        // A ratio below 1/3 pans horizontally. For example, 30 px right and 5 px
                        // down gives about 0.17. Y pan is turned off, and X pan follows AllowXPan.
                        if (Math.Abs(_delta) < (1 / _deltaFactor))//preferring X direction mouse move
                        {
                            if (CaptureMouse())
                            {
                                isInTraceHorizontalOffsetMode = true;
                                isPanXEnabled = AllowXPan;
                                isPanYEnabled = false;
                                // Auto scroll is switched off so it does not move the X range back
                                // while the user drags it.
                                SetAutoScrollEnabled(false);
                                StartPan("Horizontal traceselectaction", chartPos);
                                Cursor = Cursors.SizeWE;
                                didTakeMouseDownHitAction = true;
                            }
                        }
                        else if (Math.Abs(_delta) > _deltaFactor) //preferring Y direction mouse move
                        {
                            // A ratio above 3 pans vertically. For example, 4 px right and 40 px
                            // down gives 10. X pan is turned off, and Y pan follows AllowYPan.
                            if (CaptureMouse())
                            {
                                isInTraceVerticalOffsetMode = true;
                                isPanXEnabled = false;
                                isPanYEnabled = AllowYPan;
                                // Auto scroll and auto scale of Y are switched off so the user's
                                // vertical offset is kept.
                                SetIsAutoScrollAutoScaleYOnAndRaise(false);
                                StartPan("Vertical traceselectaction", chartPos);
                                didTakeMouseDownHitAction = true;
                                Cursor = Cursors.SizeNS;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds drag-drop event data. The object list is a new list, so later changes to the
        /// chart's own lists do not change what the receiver holds.
        /// </summary>
        private ChartDataExportEventArgs PrepareDataRegionEventArgs()
        {
            ChartDataExportEventArgs args = new ChartDataExportEventArgs();
            List<ChartObject> objects;
            // An empty selection means the request covers every chart object.
            if (selectedChartObjects.Count > 0)
            {
                objects = new List<ChartObject>(selectedChartObjects);
            }
            else
            {
                objects = new List<ChartObject>(chartObjects);
            }
            args.SelectedChartObjects = objects;
            // Without a visible time selection, the start and span are NaN, which the receiver can
            // test for to mean no range.
            if (isSelectTimeVisible)
            {
                args.StartX = selectTimeStart;
                args.SpanX = selectTimeSpan;
            }
            else
            {
                args.StartX = double.NaN;
                args.SpanX = double.NaN;
            }
            return args;
        }

        /// <summary>
        /// Maps a single data point to grid coordinates using the left-axis data-to-grid matrix.
        /// </summary>
        protected virtual Point Data2GridTransformPoint(Point p, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix m = Data2GridTransformation(verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            return m.Transform(p);
        }

        /// <summary>
        /// Maps a data point to canvas pixels through data to grid and then grid to canvas, using
        /// the canvas size chosen by doDPIScale.
        /// </summary>
        protected virtual Point Data2CanvasTransformPoint(Point p, bool doDPIScale, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix m = Data2CanvasTransformation(doDPIScale, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            return m.Transform(p);
        }

        /// <summary>
        /// Maps a canvas point back to data. A point passes through unchanged when the forward
        /// matrix cannot be inverted.
        /// </summary>
        protected virtual Point Canvas2DataTransformPoint(Point p, bool doDPIScale, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix m = Canvas2DataTransformation(doDPIScale, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            return m.Transform(p);
        }

        /// <summary>
        /// Inverts the grid-to-canvas matrix for the given canvas size. A zero width or height
        /// makes that matrix singular, and the point is then returned unchanged.
        /// </summary>
        protected virtual Point Canvas2GridTransformPoint(Point p, double controlWidth, double controlHeight)
        {
            Matrix m = Matrix.Identity;
            m = Grid2CanvasTransformation(m, controlWidth, controlHeight);
            if (m.HasInverse == false)
            {
                m = Matrix.Identity;
            }
            else
            {
                m.Invert();
            }
            return m.Transform(p);
        }

        /// <summary>
        /// Maps a grid point back to data using the inverse of the data-to-grid matrix, or identity
        /// when there is no inverse.
        /// </summary>
        protected virtual Point Grid2DataTransformPoint(Point p, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix m = Grid2DataTransformation(verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            return m.Transform(p);
        }

        /// <summary>
        /// Maps a grid point to canvas pixels for the given canvas size.
        /// </summary>
        protected virtual Point Grid2CanvasTransformPoint(Point p, double controlWidth, double controlHeight)
        {
            Matrix m = Matrix.Identity;
            m = Grid2CanvasTransformation(m, controlWidth, controlHeight);
            return m.Transform(p);
        }

        /// <summary>
        /// Maps a point measured on the right Y axis to canvas pixels. When all traces share a Y
        /// axis, the right-axis range is used instead of the left one.
        /// </summary>
        protected virtual Point DataRight2CanvasTransformPoint(Point p, bool doDPIScale, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix m = DataRight2CanvasTransformation(doDPIScale, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            return m.Transform(p);
        }

        /// <summary>
        /// Uses the chart canvas size, with or without DPI scaling.
        /// </summary>
        protected Point Grid2CanvasTransformPoint(Point p, bool doDPIScale)
        {
            return Grid2CanvasTransformPoint(p, GetChartCanvasWidth(doDPIScale), GetChartCanvasHeight(doDPIScale));
        }

        protected virtual Point Canvas2GridTransformPoint(Point p, bool doDPIScale)
        {
            return Canvas2GridTransformPoint(p, GetChartCanvasWidth(doDPIScale), GetChartCanvasHeight(doDPIScale));
        }

        /// <summary>
        /// Shifts the grid so its left and top edges (StartX, EndY) land at the origin, then scales
        /// the grid's full width and height to the control size. Y is negated so grid values grow
        /// upward while canvas pixels grow downward. Example: with StartX -5, EndY 4, a 10 by 8
        /// grid and a 500 by 400 canvas, grid (-5, 4) maps to (0, 0) and (5, -4) maps to (500,
        /// 400).
        /// </summary>
        protected Matrix Grid2CanvasTransformation(Matrix inputMatrix, double controlWidth, double controlHeight)
        {
            Matrix retMatrix = inputMatrix;
            // Only the grid's width and height are used. The rectangle is built from a size alone,
            // so its origin is zero.
            Rect maxRect = new Rect(new Size(gridBase.MaxRectangle.Width, gridBase.MaxRectangle.Height));
            Point translation = new Point();
            translation.X = -gridBase.StartX;
            translation.Y = -gridBase.EndY;
            // The translate is appended to inputMatrix before the scale, so a point is shifted
            // first and then scaled, and any transform already in inputMatrix runs before both.
            retMatrix.Translate(translation.X, translation.Y);
            Point scale = new Point();
            scale.X = controlWidth / maxRect.Width;
            scale.Y = -(controlHeight / maxRect.Height);
            retMatrix.Scale(scale.X, scale.Y);
            return retMatrix;
        }
        /// <summary>
        /// Reverses grid to canvas, applied after whatever inputMatrix holds. It falls back to
        /// identity, which drops inputMatrix as well, when the combined matrix is singular.
        /// </summary>
        protected Matrix Canvas2GridTransformation(Matrix inputMatrix, double controlWidth, double controlHeight)
        {
            Matrix retMatrix = inputMatrix;
            retMatrix = Grid2CanvasTransformation(retMatrix, controlWidth, controlHeight);
            if (retMatrix.HasInverse == false)
            {
                retMatrix = Matrix.Identity;
            }
            else
            {
                retMatrix.Invert();
            }
            return retMatrix;
        }

        /// <summary>
        /// Moves the centre of the visible data range to the grid origin and scales data units to
        /// grid units. An explicit horizontal axis scale replaces the chart's own X range. Example:
        /// with an axis Start 100 and Span 50 on a grid 10 units wide, x = 125 maps to 0 and x =
        /// 150 maps to 5.
        /// </summary>
        protected Matrix Data2GridTransformation(Matrix inputMatrix, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix retMatrix = inputMatrix;
            Point translation = new Point();
            // Only Double and Long X types are handled. Any other type throws
            // NotImplementedException.
            if (XAxisDataType == XAxisDataType.Double)
            {
                if (horizontalAxisScale == null)
                {
                    translation.X = -(StartX + SpanX / 2);
                }
                else
                {
                    translation.X = -(horizontalAxisScale.Start + horizontalAxisScale.Span / 2);
                }
            }
            else if (XAxisDataType == XAxisDataType.Long)
            {
                if (horizontalAxisScaleLong == null)
                {
                    translation.X = -(StartXLong + SpanXLong / 2);
                }
                else
                {
                    translation.X = -(horizontalAxisScaleLong.Start + horizontalAxisScaleLong.Span / 2);
                }
            }
            else
            {
                throw new NotImplementedException();
            }
            // With separate Y axes per trace, the caller's offset and scale are used. With a
            // shared axis, those two arguments are ignored and the chart's StartY, SpanY and
            // VerticalScale are used.
            if (!IsYAxisSameForAllTraces)
            {
                translation.Y = -(verticalOffset);
            }
            else
            {
                translation.Y = -(StartY + (SpanY / 2));
            }
            retMatrix.Translate(translation.X, translation.Y);
            Point scale = new Point();
            // Without an explicit Double axis the X ratio comes from the horizontal scales. With
            // one, or for Long data, it is grid span over data span.
            if (XAxisDataType == XAxisDataType.Double)
            {
                if (horizontalAxisScale == null)
                {
                    scale.X = gridBase.HorizontalScale / HorizontalScale;
                }
                else
                {
                    scale.X = gridBase.SpanX / horizontalAxisScale.Span;
                }
            }
            else if (XAxisDataType == XAxisDataType.Long)
            {
                if (horizontalAxisScaleLong == null)
                {
                    scale.X = gridBase.SpanX / SpanXLong;
                }
                else
                {
                    scale.X = gridBase.SpanX / horizontalAxisScaleLong.Span;
                }
            }
            else
            {
                throw new NotImplementedException();
            }
            // The vertical ratio is the grid's vertical scale over the data's. For example, a grid
            // scale of 1 and a data scale of 0.5 doubles Y distances.
            if (!IsYAxisSameForAllTraces)
            {
                scale.Y = gridBase.verticalScale / verticalScale;
            }
            else
            {
                scale.Y = gridBase.verticalScale / VerticalScale;
            }
            retMatrix.Scale(scale.X, scale.Y);
            return retMatrix;
        }

        /// <summary>
        /// Same mapping as Data2GridTransformation, but with a shared Y axis it centres and scales
        /// on the right axis (StartRightY, SpanRightY, VerticalRightScale). This serves traces
        /// plotted against the right-hand scale.
        /// </summary>
        protected Matrix DataRight2GridTransformation(Matrix inputMatrix, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix retMatrix = inputMatrix;
            Point translation = new Point();
            Point scale = new Point();
            // X is scaled from the same range it is translated by.
            if (XAxisDataType == XAxisDataType.Double)
            {
                if (horizontalAxisScale == null)
                {
                    translation.X = -(StartX + SpanX / 2);
                    scale.X = gridBase.HorizontalScale / HorizontalScale;
                }
                else
                {
                    translation.X = -(horizontalAxisScale.Start + horizontalAxisScale.Span / 2);
                    scale.X = gridBase.SpanX / horizontalAxisScale.Span;
                }
            }
            else if (XAxisDataType == XAxisDataType.Long)
            {
                if (horizontalAxisScaleLong == null)
                {
                    translation.X = -(StartXLong + SpanXLong / 2);
                    scale.X = gridBase.SpanX / SpanXLong;
                }
                else
                {
                    translation.X = -(horizontalAxisScaleLong.Start + horizontalAxisScaleLong.Span / 2);
                    scale.X = gridBase.SpanX / horizontalAxisScaleLong.Span;
                }
            }
            else
            {
                throw new NotImplementedException();
            }
            // With separate Y axes per trace, the left and right variants give the same result,
            // because both use the caller's offset and scale.
            if (!IsYAxisSameForAllTraces)
            {
                translation.Y = -(verticalOffset);
            }
            else
            {
                translation.Y = -(StartRightY + (SpanRightY / 2));
            }

            retMatrix.Translate(translation.X, translation.Y);
            if (!IsYAxisSameForAllTraces)
            {
                scale.Y = gridBase.verticalScale / verticalScale;
            }
            else
            {
                scale.Y = gridBase.verticalScale / VerticalRightScale;
            }
            retMatrix.Scale(scale.X, scale.Y);
            return retMatrix;
        }

        /// <summary>
        /// Composes data to grid followed by grid to canvas into a single matrix, so one Transform
        /// call takes data straight to pixels.
        /// </summary>
        protected Matrix Data2CanvasTransformation(Matrix inputMatrix, double controlWidth, double controlHeight, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix retMatrix = Data2GridTransformation(inputMatrix, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            retMatrix = Grid2CanvasTransformation(retMatrix, controlWidth, controlHeight);
            return retMatrix;
        }
        /// <summary>
        /// Right-axis counterpart of Data2CanvasTransformation.
        /// </summary>
        protected Matrix DataRight2CanvasTransformation(Matrix inputMatrix, double controlWidth, double controlHeight, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix retMatrix = DataRight2GridTransformation(inputMatrix, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            retMatrix = Grid2CanvasTransformation(retMatrix, controlWidth, controlHeight);
            return retMatrix;
        }

        /// <summary>
        /// Inverse of the data-to-canvas matrix, turning a pixel position into data units. It
        /// returns identity when the matrix is singular, for example when the canvas size is zero.
        /// </summary>
        protected Matrix Canvas2DataTransformation(Matrix inputMatrix, double controlWidth, double controlHeight, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix retMatrix = Data2CanvasTransformation(inputMatrix, controlWidth, controlHeight, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            if (retMatrix.HasInverse == false)
            {
                retMatrix = Matrix.Identity;
            }
            else
            {
                retMatrix.Invert();
            }
            return retMatrix;
        }

        /// <summary>
        /// Moves the data-to-canvas result right by the trigger time offset converted to pixels.
        /// Example: an offset of 2 on a 500-pixel canvas with SpanX 10 adds 100 pixels. The pixel
        /// rate always uses the chart's own SpanX or SpanXLong, whatever horizontal axis scale was
        /// passed.
        /// </summary>
        protected Matrix DataWithoutTriggerTimeOffset2CanvasTransformation(Matrix inputMatrix, double controlWidth, double controlHeight, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix retMatrix = Data2CanvasTransformation(inputMatrix, controlWidth, controlHeight, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            if (XAxisDataType == XAxisDataType.Double)
            {
                // Changing OffsetX adds a constant pixel shift after all scaling, so it does not
                // depend on the point being mapped.
                retMatrix.OffsetX += (TriggerTimeOffset.Value * (controlWidth / SpanX));
            }
            else if (XAxisDataType == XAxisDataType.Long)
            {
                retMatrix.OffsetX += (TriggerTimeOffset.ValueLong * (controlWidth / SpanXLong));
            }
            else
            {
                throw new NotImplementedException();
            }
            return retMatrix;
        }

        /// <summary>
        /// Inverse of the trigger-offset canvas matrix. It returns identity when no inverse exists.
        /// </summary>
        protected Matrix Canvas2DataWithoutTriggerTimeOffsetTransformation(Matrix inputMatrix, double controlWidth, double controlHeight, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix retMatrix = DataWithoutTriggerTimeOffset2CanvasTransformation(inputMatrix, controlWidth, controlHeight, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            if (retMatrix.HasInverse == false)
            {
                retMatrix = Matrix.Identity;
            }
            else
            {
                retMatrix.Invert();
            }
            return retMatrix;
        }

        /// <summary>
        /// Grid to data on the left axis, as the inverse of Data2GridTransformation, with identity
        /// when that matrix is singular.
        /// </summary>
        protected Matrix Grid2DataTransformation(Matrix inputMatrix, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix retMatrix = Data2GridTransformation(inputMatrix, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            if (retMatrix.HasInverse == false)
            {
                retMatrix = Matrix.Identity;
            }
            else
            {
                retMatrix.Invert();
            }
            return retMatrix;
        }

        /// <summary>
        /// Grid to data on the right axis, as the inverse of DataRight2GridTransformation, with
        /// identity when that matrix is singular.
        /// </summary>
        protected Matrix Grid2DataRightTransformation(Matrix inputMatrix, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            Matrix retMatrix = DataRight2GridTransformation(inputMatrix, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
            if (retMatrix.HasInverse == false)
            {
                retMatrix = Matrix.Identity;
            }
            else
            {
                retMatrix.Invert();
            }
            return retMatrix;
        }

        /// <summary>
        /// This and the following overloads start from identity and take the canvas size from
        /// GetChartCanvasWidth and GetChartCanvasHeight. doDPIScale chooses which size is used.
        /// </summary>
        protected Matrix Grid2CanvasTransformation(bool doDPIScale)
        {
            return Grid2CanvasTransformation(Matrix.Identity, GetChartCanvasWidth(doDPIScale), GetChartCanvasHeight(doDPIScale));
        }

        protected Matrix Canvas2GridTransformation(bool doDPIScale)
        {
            return Canvas2GridTransformation(Matrix.Identity, GetChartCanvasWidth(doDPIScale), GetChartCanvasHeight(doDPIScale));
        }

        /// <summary>
        /// Starts from identity. No canvas size is needed, because grid units do not depend on the
        /// control.
        /// </summary>
        protected Matrix Data2GridTransformation(double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            return Data2GridTransformation(Matrix.Identity, verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
        }

        /// <summary>
        /// Data to canvas pixels for the current chart canvas.
        /// </summary>
        protected Matrix Data2CanvasTransformation(bool doDPIScale, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            return Data2CanvasTransformation(Matrix.Identity, GetChartCanvasWidth(doDPIScale), GetChartCanvasHeight(doDPIScale), verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
        }

        /// <summary>
        /// Right-axis data to canvas pixels for the current chart canvas.
        /// </summary>
        protected Matrix DataRight2CanvasTransformation(bool doDPIScale, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            return DataRight2CanvasTransformation(Matrix.Identity, GetChartCanvasWidth(doDPIScale), GetChartCanvasHeight(doDPIScale), verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
        }

        /// <summary>
        /// Canvas pixels back to left-axis data for the current chart canvas.
        /// </summary>
        protected Matrix Canvas2DataTransformation(bool doDPIScale, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            return Canvas2DataTransformation(Matrix.Identity, GetChartCanvasWidth(doDPIScale), GetChartCanvasHeight(doDPIScale), verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
        }

        /// <summary>
        /// Data to canvas with the trigger time offset added, for the current canvas size.
        /// </summary>
        protected Matrix DataWithoutTriggerTimeOffset2CanvasTransformation(bool doDPIScale, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            return DataWithoutTriggerTimeOffset2CanvasTransformation(Matrix.Identity, GetChartCanvasWidth(doDPIScale), GetChartCanvasHeight(doDPIScale), verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
        }

        /// <summary>
        /// Canvas back to data with the trigger time offset removed, for the current canvas size.
        /// </summary>
        protected Matrix Canvas2DataWithoutTriggerTimeOffsetTransformation(bool doDPIScale, double verticalOffset, double verticalScale, AxisScale horizontalAxisScale = null, AxisScaleLong horizontalAxisScaleLong = null)
        {
            return Canvas2DataWithoutTriggerTimeOffsetTransformation(Matrix.Identity, GetChartCanvasWidth(doDPIScale), GetChartCanvasHeight(doDPIScale), verticalOffset, verticalScale, horizontalAxisScale, horizontalAxisScaleLong);
        }
    }
}
