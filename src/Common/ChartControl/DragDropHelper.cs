/*
 * Runs a WPF drag-and-drop while a borderless, click-through, top-most window showing a copy of
 * the dragged element follows the cursor, and builds a tab-separated text payload from chart data.
 * StartDragWindow hooks the source's GiveFeedback and QueryContinueDrag events, shows the window,
 * blocks inside DragDrop.DoDragDrop, then closes the window and unhooks the handlers. Each
 * QueryContinueDrag moves the window to the cursor. CreateDataObjectFromChartObjects filters each
 * chart object's points to a time window and lays them out as Time/Value column pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class DragDropHelper
    {
        /// <summary>
        /// True only while StartDragWindow is inside DoDragDrop.
        /// </summary>
        public bool IsDragging = false;
        private Window dragdropWindow = null;
        public UIElement DefaultVisual;
        private Label defaultVisualLabel;

        /// <summary>
        /// Builds a 90 by 50 rounded black border holding a white label; its text is set later
        /// through SetDefaultVisualLabel.
        /// </summary>
        public DragDropHelper()
        {
            var brushConverter = new BrushConverter();
            Border defaultVisual = new Border();
            defaultVisual.Width = 90;
            defaultVisual.Height = 50;
            defaultVisual.Background = Brushes.Black;
            defaultVisual.CornerRadius = new CornerRadius(4);
            defaultVisual.BorderBrush = (System.Windows.Media.Brush)brushConverter.ConvertFromString("#FF7BC0F4");
            defaultVisual.BorderThickness = new Thickness(2);
            Label defaultVisualLabel = new Label();
            defaultVisualLabel.Foreground = Brushes.White;
            defaultVisual.Child = defaultVisualLabel;

            defaultVisual.VerticalAlignment = VerticalAlignment.Center;
            defaultVisual.HorizontalAlignment = HorizontalAlignment.Center;
            this.defaultVisualLabel = defaultVisualLabel;
            this.DefaultVisual = defaultVisual;
        }

        public void SetDefaultVisualLabel(string msg)
        {
            this.defaultVisualLabel.Content = msg;
        }

        public void StartDragWindow(System.Windows.DataObject data)
        {
            // The default visual serves both as the element that raises drag events and as the
            // picture shown.
            StartDragWindow(this.DefaultVisual, this.DefaultVisual, data);
        }

        /// <summary>
        /// The handler delegates are kept in locals so the same instances can be removed
        /// afterwards.
        /// </summary>
        public void StartDragWindow(UIElement dragSource, Visual dragElement, System.Windows.DataObject data)
        {
            //Store for later removal
            GiveFeedbackEventHandler feedbackhandler = new GiveFeedbackEventHandler(this.DragSource_GiveFeedback);
            dragSource.GiveFeedback += feedbackhandler;
            QueryContinueDragEventHandler querycontinuehandler = new QueryContinueDragEventHandler(this.DragSource_QueryContinueDrag);
            dragSource.QueryContinueDrag += querycontinuehandler;


            IsDragging = true;


            // The window is shown before DoDragDrop, which blocks until drop or cancel, so the
            // copy is visible for the whole drag and is closed only after it ends.
            CreateDragDropWindow(dragElement);
            dragdropWindow.Show();

            DragDrop.DoDragDrop(dragSource, data, DragDropEffects.Move);


            DestroyDragDropWindow();
            IsDragging = false;


            //Remove event handlers
            dragSource.GiveFeedback -= feedbackhandler;
            dragSource.QueryContinueDrag -= querycontinuehandler;
        }

        /// <summary>
        /// dragElement has to be a FrameworkElement with explicit Width and Height, because the
        /// picture is sized from them. AllowDrop and IsHitTestVisible are false so the window never
        /// takes part in the drop, and the VisualBrush paints a live image of the element.
        /// </summary>
        private void CreateDragDropWindow(Visual dragElement)
        {
            dragdropWindow = new Window();
            dragdropWindow.WindowStyle = WindowStyle.None;
            dragdropWindow.AllowsTransparency = true;
            dragdropWindow.AllowDrop = false;
            dragdropWindow.Background = null;
            dragdropWindow.IsHitTestVisible = false;
            dragdropWindow.SizeToContent = SizeToContent.WidthAndHeight;
            dragdropWindow.Topmost = true;
            dragdropWindow.ShowInTaskbar = false;
            dragdropWindow.SourceInitialized += (object sender, EventArgs args) =>
            {
                // The window handle exists only from SourceInitialized on, so the extended style
                // can't be changed earlier; adding WS_EX_LAYERED and WS_EX_TRANSPARENT to the
                // existing bits lets mouse input pass through to the windows below.
                var hwnd = ((System.Windows.Interop.HwndSource)PresentationSource.FromVisual(dragdropWindow)).Handle;
                Int32 extendedStyle = Win32.GetWindowLong(hwnd, Win32.GWL_EXSTYLE);
                Win32.SetWindowLong(hwnd, Win32.GWL_EXSTYLE, extendedStyle | Win32.WS_EX_LAYERED | Win32.WS_EX_TRANSPARENT);
            };

            System.Windows.Shapes.Rectangle r = new System.Windows.Shapes.Rectangle();
            r.Width = ((FrameworkElement)dragElement).Width;
            r.Height = ((FrameworkElement)dragElement).Height;
            r.Fill = new VisualBrush(dragElement);
            dragdropWindow.Content = r;
            UpdateWindowLocation();
        }

        private void DestroyDragDropWindow()
        {
            if (dragdropWindow != null)
            {
                dragdropWindow.Close();
                dragdropWindow = null;
            }
        }

        /// <summary>
        /// GetCursorPos gives physical screen pixels, and TransformFromDevice turns them into WPF
        /// units: at 150% scaling a cursor at (300, 150) places the window at (200, 100). Without a
        /// presentation source the raw pixel values are used.
        /// </summary>
        private void UpdateWindowLocation()
        {
            if (dragdropWindow != null)
            {
                Win32.POINT w32Mouse;
                if (!Win32.GetCursorPos(out w32Mouse))
                {
                    return;
                }
                System.Windows.Point position = new System.Windows.Point(w32Mouse.X, w32Mouse.Y);
                PresentationSource source = PresentationSource.FromVisual(dragdropWindow);
                if (source != null && source.CompositionTarget != null)
                {
                    position = source.CompositionTarget.TransformFromDevice.Transform(position);
                }
                dragdropWindow.Left = position.X;
                dragdropWindow.Top = position.Y;
            }
        }


        private void DragSource_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            UpdateWindowLocation();
        }

        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Turns off the standard drag-and-drop cursors, so the cursor is not swapped during
            // the drag.
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        /// <summary>
        /// A NaN startTime keeps every point; otherwise only points with X in [startTime, startTime
        /// + spanTime], inclusive, are kept. A chart object with null DataPoints still gets an
        /// empty list so columns stay aligned with labels.
        /// </summary>
        public DataObject CreateDataObjectFromChartObjects(List<ChartObject> chartObjects, double startTime, double spanTime, out int totalPoints)
        {
            totalPoints = 0;
            int maxPoints = 0;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            double largestDataPointCount = Double.MinValue;
            List<List<System.Windows.Point>> chartObjectsData = new List<List<System.Windows.Point>>();
            foreach (ChartObject chartObject in chartObjects)
            {
                if (chartObject.DataPoints != null)
                {
                    List<System.Windows.Point> chartObjectData = new List<System.Windows.Point>();
                    foreach (System.Windows.Point point in chartObject.DataPoints)
                    {

                        if (double.IsNaN(startTime) || (point.X >= startTime && point.X <= startTime + spanTime))
                        {
                            chartObjectData.Add(point);
                        }
                    }

                    chartObjectsData.Add(chartObjectData);
                }
                else
                {
                    chartObjectsData.Add(new List<System.Windows.Point>());
                }
            }
            // The longest filtered list sets the row count and maxPoints = last X − first X + 1;
            // e.g. 50 points with X from 10 to 59 give 50, while X from 10 to 34.5 in steps of 0.5
            // give (int)25.5 = 25. If every list is empty, no rows are written and maxPoints stays
            // 0.
            foreach (List<System.Windows.Point> chartObjectData in chartObjectsData)
            {
                if (chartObjectData.Count > largestDataPointCount && chartObjectData.Count > 0)
                {
                    largestDataPointCount = chartObjectData.Count;
                    var startTimePoint = chartObjectData.First().X;
                    maxPoints = (int)(chartObjectData.Last().X - startTimePoint + 1);
                }
            }

            //Set Labels
            for (int i = 0; i < chartObjects.Count; i++)
            {
                // Each label is followed by two tabs so it sits over its Time/Value pair; the last
                // one ends the header row.
                if (i < chartObjects.Count - 1)
                {
                    sb.AppendFormat("{0}\t\t", chartObjects[i].Label);
                }
                else
                {
                    sb.AppendFormat("{0}\t\n", chartObjects[i].Label);
                }
            }

            //Set Units
            for (int i = 0; i < chartObjects.Count; i++)
            {
                if (i < chartObjects.Count - 1)
                {
                    sb.AppendFormat("Time (s)\tValue ({0})\t", chartObjects[i].UnitSymbol);
                }
                else
                {
                    sb.AppendFormat("Time (s)\tValue ({0})\n", chartObjects[i].UnitSymbol);
                }
            }

            //Set Points
            for (int j = 0; j < largestDataPointCount; j++)
            {
                // Row j takes the j-th point of every list; a list shorter than j adds a tab in
                // place of its pair, and a tab or newline follows each object.
                for (int k = 0; k < chartObjectsData.Count; k++)
                {
                    if (j < chartObjectsData[k].Count)
                    {
                        sb.AppendFormat("{0}\t{1}", chartObjectsData[k][j].X, chartObjectsData[k][j].Y);
                    }
                    else
                    {
                        sb.Append("\t");
                    }

                    if (k < chartObjectsData.Count - 1)
                    {
                        sb.Append("\t");
                    }
                    else
                    {
                        sb.Append("\n");
                    }
                    totalPoints++;
                }
            }
            // The reported total is the X span of the longest list, not the number of cells
            // written.
            totalPoints = maxPoints;
            // The payload is stored as plain text, so drop targets that accept text receive the
            // table.
            return new System.Windows.DataObject(DataFormats.Text.ToString(), sb.ToString());
        }
    }
}
