/*
 * Draws a small overview strip for a chart. The full data extent appears as a decorative sine
 * trace, the visible window as an outlined rectangle, and trigger and marker positions as vertical
 * lines, all mapped onto one shared range minX..maxX that covers both data and view. Callers set
 * the View and Data ranges, call SetIsThereData, then call Render, which recomputes the
 * percentages that the mouse handlers later read. Clicks and drags turn canvas positions into
 * times and raise MoveLocationRequest, the four button handlers raise MoveRequest, and hovering
 * raises TimeLabelRequest and places a time overlay. The control never changes its own view range;
 * it only reports requests and redraws when told.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;
using Keysight.BenchVue.Common.Resources.Resources;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Interaction logic for LocationBar.xaml
    /// </summary>
    public partial class LocationBar : UserControl, IComponentConnector
    {        
        #region public properties and members

        /// <summary>
        /// Start of the visible window, in the same x units as DataStart; set by the owner, never
        /// changed by this control.
        /// </summary>
        public double ViewStart { get; set; } 
        public double ViewSpan { get; set; }
        /// <summary>
        /// Derived end of the view; with ViewStart 8 and ViewSpan 4 this is 12.
        /// </summary>
        public double ViewEnd
        {
            get
            {
                return ViewStart + ViewSpan;
            }
        }
        
        public double DataStart { get; set; }
        public double DataSpan { get; set; }
        /// <summary>
        /// Derived end of the data; with DataStart 0 and DataSpan 10 this is 10.
        /// </summary>
        public double DataEnd
        {
            get
            {
                return DataStart + DataSpan;
            }
        }

        /// <summary>
        /// Chooses between the full drawing and the plain outline in Render, and gates the time
        /// overlay in RenderTimeOverlay; set only through SetIsThereData.
        /// </summary>
        private bool isThereData;

        /// <summary>
        /// Render only handles XAxisDataType.Double; any other value makes Render throw
        /// NotImplementedException when there is data.
        /// </summary>
        public XAxisDataType XAxisDataType;

        #endregion public properties and members

        public enum MoveDirection
        {
            Left, LeftPage, Right, RightPage
        }

        #region private properties and members

        private Brush barBrush = null;
        private Brush edgeBrush = null;
        private Brush edgeNoDataBrush = null;
        private Brush sineBrush = null;
        public Brush TriggerBrush = null;
        private Brush markerBrush = null;
        private Brush backgroundBrush = null;

        /// <summary>
        /// Drag state: inMoveMode is true only while MainCanvas holds mouse capture after a press,
        /// and lastMoveMousePos is the last position a drag request was raised for.
        /// </summary>
        private DateTime lastMoveTime = DateTime.MinValue;
        private bool inMoveMode = false;
        private Point lastMoveMousePos;
        private TimeSpan moveRepeatInterval;
        private bool mousePressedInViewRect;
        /// <summary>
        /// Time distance from the press point to the view centre, stored on press inside the view
        /// so that dragging keeps the view centre at the same offset under the pointer.
        /// </summary>
        private double mouseDownOverViewRectTimeOffset;
        /// <summary>
        /// Last hovered position as a fraction of canvas width; NaN means no hover, which makes
        /// Render compute a NaN time and hide the overlay.
        /// </summary>
        private double mouseOverPercent;
        /// <summary>
        /// While true, Render labels the view centre instead of the hovered point; set by
        /// ShowTimeOfViewRect and cleared by HideTime.
        /// </summary>
        private bool isShowingViewRectTime;

        /// <summary>
        /// Shared mapping computed by RecalculatePercentages: minX..maxX spans both data and view,
        /// and the percent fields are positions within that range as fractions of spanMinMaxX.
        /// </summary>
        private double minX;
        private double maxX;
        private double spanMinMaxX;
        private double dataStartPercent;
        private double dataSpanPercent;
        private double viewStartPercent;
        private double viewSpanPercent;

        #endregion private properties and members

        /// <summary>
        /// Registered with default false; the change callback switches the canvas cursor between
        /// Arrow and Hand.
        /// </summary>
        public static readonly DependencyProperty IsViewOnlyProperty = DependencyProperty.Register("IsViewOnly",
            typeof(bool),
            typeof(LocationBar),
            new UIPropertyMetadata(false, new PropertyChangedCallback(HandleIsViewOnlyChanged)));     

        public bool IsViewOnly
        {
            get { return (bool)GetValue(IsViewOnlyProperty); }
            set { SetValue(IsViewOnlyProperty, value); }
        }

        public double TriggerTime { get; set; }
        public Dictionary<string, LocationBarMarker> VerticalMarkers { get; set; }

        /// <summary>
        /// The callback is registered for LocationBar, so the cast gives the control; a true value
        /// shows the Arrow cursor, and false shows Hand to hint that clicking moves the view.
        /// </summary>
        public static void HandleIsViewOnlyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            LocationBar b = obj as LocationBar;

            if (args.NewValue != null)
            {
                if ((bool)args.NewValue)
                {
                    b.MainCanvas.Cursor = Cursors.Arrow;
                }
                else
                {
                    b.MainCanvas.Cursor = Cursors.Hand;
                }
            }
        }

        /// <summary>
        /// Reads and writes the overlay text box directly; RenderTimeOverlay positions this box but
        /// does not set its text.
        /// </summary>
        public string TimeOverlayText
        {
            get
            {
                return TimeOverlayTextBox.Text;
            }
            set
            {
                TimeOverlayTextBox.Text = value;
            }
        }

        /// <summary>
        /// When false, Render skips VerticalMarkers entirely, even visible ones.
        /// </summary>
        public bool AreMarkersEnabled { get; set; }

        /// <summary>
        /// MoveRequest carries a relative step from the buttons, MoveLocationRequest an absolute
        /// target time from the mouse, and TimeLabelRequest the time the overlay is about to show.
        /// </summary>
        public event EventHandler<LocationBarMoveEventArgs> MoveRequest;
        public event EventHandler<LocationBarMoveEventArgs> MoveLocationRequest;
        public event EventHandler<LocationBarTimeLabelRequest> TimeLabelRequest;

        public LocationBar()
        {
            InitializeComponent();

            MainCanvas.MouseDown += new MouseButtonEventHandler(MainCanvas_MouseDown);
            MainCanvas.MouseUp += new MouseButtonEventHandler(MainCanvas_MouseUp);
            MainCanvas.MouseMove += new MouseEventHandler(MainCanvas_MouseMove);
            MainCanvas.MouseEnter += MainCanvas_MouseEnter;
            MainCanvas.MouseLeave += MainCanvas_MouseLeave;

            var brushConverter = new BrushConverter();
            // Fallback bar colour; if the application resource exists it must be a Color for the
            // cast to succeed, and its alpha is forced to 0 so the brush is fully transparent.
            barBrush = (Brush)brushConverter.ConvertFromString("#00636363");
            if(Application.Current != null){
                var o = Application.Current.TryFindResource("Control.Color.MediumLight");
                if(o != null){
                    Color c = (Color) o;
                    c.A = 0;
                    Brush b = new SolidColorBrush(c);
                    barBrush = b;
                }
            }
            edgeBrush = (Brush)brushConverter.ConvertFromString("#BBFFFFFF");
            edgeNoDataBrush = (Brush)brushConverter.ConvertFromString("#33FFFFFF");
            sineBrush = (Brush)brushConverter.ConvertFromString("#99FFFFFF");
            TriggerBrush = (Brush)brushConverter.ConvertFromString("#EE8F11");
            backgroundBrush = (Brush)brushConverter.ConvertFromString("#001B1B1B");
            markerBrush = (Brush)brushConverter.ConvertFromString("#BDFF9428");
            lastMoveTime = DateTime.Now;
            inMoveMode = false;
            moveRepeatInterval = TimeSpan.FromMilliseconds(250);
            // -1 is the initial trigger time before any owner sets one.
            TriggerTime = -1;
            VerticalMarkers = new Dictionary<string, LocationBarMarker>();

            // Starts with no hover, so the first Render hides the time overlay.
            mouseOverPercent = Double.NaN;

            // Fills the button tooltips from the localized strings; the owner calls this again
            // after a language switch.
            UpdateOnLanguageChange();
        }

        private void MainCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            HideTime();
        }

        private void MainCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        public void UpdateOnLanguageChange()
        {
            LeftPageButton.ToolTip = CommonStrings.CommonUIChartLocationBarMoveLeftPage;
            LeftButton.ToolTip = CommonStrings.CommonUIChartLocationBarMoveLeftSingle;
            RightPageButton.ToolTip = CommonStrings.CommonUIChartLocationBarMoveRightPage;
            RightButton.ToolTip = CommonStrings.CommonUIChartLocationBarMoveRightSingle;
        }

        private void MainCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a drag begun in MainCanvas_MouseDown; releasing capture lets other elements
            // receive mouse input again.
            if (inMoveMode)
            {
                MainCanvas.ReleaseMouseCapture();
                inMoveMode = false;
            }
        }

        /// <summary>
        /// Clamps the pointer to the canvas, updates the hover fraction and overlay, and during a
        /// drag raises a target time. Example: width 600, minX 0, spanMinMaxX 12, pointer at x 150
        /// gives percent 0.25 and time 3.
        /// </summary>
        private void MainCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // A zero width would make the percent a division by zero, so nothing is done until
            // layout has given the canvas a size.
            if (MainCanvas.ActualWidth > 0)
            {
                Point p = e.GetPosition(MainCanvas);
                p = BoundCoercePosition(p);
                double percent = 0;

                // lastMoveMousePos only changes during a drag, so outside a drag this compares
                // against the position of the last drag or press.
                if (Math.Abs(lastMoveMousePos.X - p.X) > 0)
                {
                    percent = p.X / MainCanvas.ActualWidth;
                    mouseOverPercent = percent;

                    double time = minX + (percent * spanMinMaxX);
                    RenderTimeOverlay(time);

                    if (inMoveMode)
                    {
                        // A drag that began inside the view keeps the grab offset, so the view
                        // centre follows the pointer without jumping to it.
                        if (mousePressedInViewRect)
                        {
                            RaiseMoveLocationEvent(time + mouseDownOverViewRectTimeOffset);
                        }
                        else
                        {
                            RaiseMoveLocationEvent(time);
                        }
                        lastMoveTime = DateTime.Now;
                        lastMoveMousePos = p;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the overlay for a time, or hides it for NaN or when there is no data. Inside the
        /// view the label snaps to the view centre and a connecting line is drawn; outside it the
        /// label sits at the hovered time without the line.
        /// </summary>
        private void RenderTimeOverlay(double time)
        {
            if (!Double.IsNaN(time) && isThereData)
            {
                TimeOverlayGrid.Visibility = Visibility.Visible;
                if (time >= ViewStart && time <= ViewEnd)
                {
                    var stime = ViewStart + ViewSpan / 2;
                    // The view centre as a fraction of the shared range; with ViewStart 8,
                    // ViewSpan 4, minX 0 and span 12 this is 10/12, about 0.833.
                    var percentTime = (stime - minX) / spanMinMaxX;
                    RaiseTimeLabelRequestEvent(stime);
                    Canvas.SetTop(TimeOverlayGrid, 28);
                    // Subtracts half the text width so the label is centred on the time position;
                    // the top is fixed at 28 canvas units.
                    Canvas.SetLeft(TimeOverlayGrid, percentTime * MainCanvas.ActualWidth - TimeOverlayTextBox.ActualWidth / 2);
                    TimeOverlayLine.X1 = percentTime * MainCanvas.ActualWidth;
                    TimeOverlayLine.Y1 = MainCanvas.ActualHeight;
                    TimeOverlayLine.X2 = percentTime * MainCanvas.ActualWidth;
                    // The line runs from the canvas bottom up to 3 units below the label top,
                    // which is 31.
                    TimeOverlayLine.Y2 = Canvas.GetTop(TimeOverlayGrid) + 3;
                    TimeOverlayLine.Visibility = Visibility.Visible;
                }
                else
                {
                    RaiseTimeLabelRequestEvent(time);
                    var percentTime = (time - minX) / spanMinMaxX;
                    Canvas.SetTop(TimeOverlayGrid, 28);
                    Canvas.SetLeft(TimeOverlayGrid, percentTime * MainCanvas.ActualWidth - TimeOverlayTextBox.ActualWidth / 2);
                    TimeOverlayLine.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                TimeOverlayGrid.Visibility = Visibility.Hidden;
                TimeOverlayLine.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Clamps only X into 0..ActualWidth so presses or drags outside the canvas, which capture
        /// still delivers, map to the ends of the range; Y is left unchanged.
        /// </summary>
        private Point BoundCoercePosition(Point pos)
        {
            if (pos.X < 0)
            {
                pos.X = 0;
            }
            if (pos.X > MainCanvas.ActualWidth)
            {
                pos.X = MainCanvas.ActualWidth;
            }
            return pos;
        }

        /// <summary>
        /// A press maps to a time. Inside the view it requests the current view centre, so the view
        /// stays put and the grab offset is stored; outside it requests the pressed time. It then
        /// captures the mouse to start a drag. The event is marked handled even in view-only mode.
        /// </summary>
        private void MainCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsViewOnly)
            {
                if (MainCanvas.ActualWidth > 0)
                {
                    Point p = e.GetPosition(MainCanvas);
                    double percent = 0;
                    p = BoundCoercePosition(p);
                    percent = p.X / MainCanvas.ActualWidth;

                    double time = minX + (percent * spanMinMaxX);
                    if (inMoveMode == false)
                    {
                        if (time >= ViewStart && time <= ViewEnd)
                        {
                            mousePressedInViewRect = true;
                            // Example: view 8..12 has centre 10; a press at time 9 stores offset
                            // 1, so the request is 9 + 1 = 10 and a later drag to 11 requests 12.
                            mouseDownOverViewRectTimeOffset = ViewStart + ViewSpan / 2 - time;
                            RaiseMoveLocationEvent(time + mouseDownOverViewRectTimeOffset);
                        }
                        else
                        {
                            mousePressedInViewRect = false;
                            RaiseMoveLocationEvent(time);
                        }
                    }

                    if (inMoveMode == false)
                    {
                        // Drag mode is entered only if capture succeeds; otherwise move events
                        // will not raise location requests.
                        if (MainCanvas.CaptureMouse())
                        {
                            inMoveMode = true;
                            lastMoveTime = DateTime.Now;
                            lastMoveMousePos = p;
                        }
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Reports whether a canvas x lies on the drawn view rectangle, and if so how far from its
        /// left edge; the offset is 0 when the result is false.
        /// </summary>
        private bool IsPositionWithinViewAreaAndOffset(double pos, out double offset)
        {
            double canvasBarViewXStart;
            double canvasBarViewXEnd;

            GetViewBarCanvasPositions(out canvasBarViewXStart, out canvasBarViewXEnd);

            if (canvasBarViewXStart <= pos && pos <= canvasBarViewXEnd)
            {
                offset = pos - canvasBarViewXStart;
                return true;
            }
            offset = 0;

            return false;
        }

        /// <summary>
        /// Builds the shared range from the smaller start and the larger end of data and view, then
        /// expresses each as fractions. Example: data 0..10 and view 8..12 give minX 0, maxX 12 and
        /// span 12, with data 0 to 0.833 and view 0.667 to 1. If both spans are 0 at one start,
        /// spanMinMaxX is 0 and the fractions become NaN or infinite.
        /// </summary>
        private void RecalculatePercentages()
        {
            if (this.ViewStart < this.DataStart)
            {
                this.minX = ViewStart;
            }
            else
            {
                this.minX = DataStart;
            }
            if (this.ViewEnd > this.DataEnd)
            {
                this.maxX = ViewEnd;
            }
            else
            {
                this.maxX = DataEnd;
            }
            this.spanMinMaxX = maxX - minX;
            this.dataStartPercent = (this.DataStart - minX) / this.spanMinMaxX;
            this.dataSpanPercent = this.DataSpan / this.spanMinMaxX;
            this.viewStartPercent = (this.ViewStart - this.minX) / this.spanMinMaxX;
            this.viewSpanPercent = this.ViewSpan / this.spanMinMaxX;
        }

        /// <summary>
        /// Converts the view fractions to canvas x, keeping the rectangle at least 1 unit wide so a
        /// very small view stays visible and hit-testable. With width 600 and view 0.667..1 the
        /// edges are 400 and 600.
        /// </summary>
        private void GetViewBarCanvasPositions(out double leftViewCanvasPos, out double rightViewCanvasPos)
        {
            leftViewCanvasPos = MainCanvas.ActualWidth * this.viewStartPercent;
            rightViewCanvasPos = MainCanvas.ActualWidth * (this.viewStartPercent + this.viewSpanPercent);
            if ((rightViewCanvasPos - leftViewCanvasPos) < 1)
            {
                rightViewCanvasPos = leftViewCanvasPos + 1;
            }
        }

        /// <summary>
        /// Rebuilds every canvas child from scratch, so the owner must call this after changing
        /// ranges, markers or the data flag. It also refreshes the percentages that mouse handling
        /// depends on.
        /// </summary>
        public void Render()
        {
            Path path = new Path();
            List<Point> points;

            double canvasWidth = MainCanvas.ActualWidth;
            double canvasHeight = MainCanvas.ActualHeight;

            // Clearing drops every previously drawn path before the new ones are added.
            MainCanvas.Children.Clear();
            MainCanvas.Background = backgroundBrush;

            if (isThereData)
            {
                // render time bar
                if (this.XAxisDataType == XAxisDataType.Double)
                {
                    {
                        // Must run first: every drawing step below and later mouse handling read
                        // minX, spanMinMaxX and the percent fields.
                        RecalculatePercentages();
                    }

                    // render data area
                    {
                        double canvasDataXStart = canvasWidth * dataStartPercent;
                        double canvasDataXEnd = canvasWidth * (dataStartPercent + dataSpanPercent);
                        if ((canvasDataXEnd - canvasDataXStart) < 1)
                        {
                            canvasDataXEnd = canvasDataXStart + 1;
                        }

                        points = new List<Point>();
                        // Samples every 3 canvas units. The phase restarts at the data start, and
                        // 10 × 1.5 gives 15 cycles per full canvas width, so a 300-unit canvas has
                        // one cycle every 20 units. The amplitude is 15% of the height about the
                        // middle.
                        for (int i = (int)canvasDataXStart; i < (int)canvasDataXEnd; i += 3)
                        {
                            double angle = 2 * Math.PI * 10 * (i - (int)canvasDataXStart) / canvasWidth * 1.5;
                            Point p = new Point(i, 0.5 * canvasHeight + 0.15 * canvasHeight * Math.Sin(angle));
                            points.Add(p);
                        }
                        path = CreatePath(points, sineBrush, 1);
                        MainCanvas.Children.Add(path);
                    }

                    // render view area
                    {
                        double canvasViewXStart;
                        double canvasViewXEnd;
                        GetViewBarCanvasPositions(out canvasViewXStart, out canvasViewXEnd);

                        points = new List<Point>();

                        points.Add(new Point(canvasViewXStart, 0));
                        points.Add(new Point(canvasViewXEnd, 0));
                        points.Add(new Point(canvasViewXEnd, canvasHeight));
                        points.Add(new Point(canvasViewXStart, canvasHeight));
                        // Repeats the first corner to close the outline, because CreatePath builds
                        // open figures.
                        points.Add(new Point(canvasViewXStart, 0));

                        path = CreatePath(points, edgeBrush, 1);
                        path.SnapsToDevicePixels = true;
                        MainCanvas.Children.Add(path);
                    }

                    // render trigger location
                    {
                        double triggerPercent = (DataStart - minX - DataStart) / spanMinMaxX;
                        
                        if (triggerPercent >= 0 && triggerPercent <= 1)
                        {
                            double canvasTriggerX = canvasWidth * triggerPercent;

                            points = new List<Point>();
                            points.Add(new Point(canvasTriggerX, 0));
                            points.Add(new Point(canvasTriggerX, canvasHeight));
                            path = CreatePath(points, TriggerBrush, 2);
                            MainCanvas.Children.Add(path);
                        }
                    }

                    // render markers locations
                    if (AreMarkersEnabled)
                    {
                        foreach (var marker in VerticalMarkers.Values)
                        {
                            if (marker.IsVisible)
                            {
                                // Markers outside the shared range, whose fraction is below 0 or
                                // above 1, are not drawn.
                                double locationPercent = (marker.Time - minX) / spanMinMaxX;

                                if (locationPercent >= 0 && locationPercent <= 1)
                                {
                                    double canvasX = canvasWidth * locationPercent;

                                    points = new List<Point>();
                                    points.Add(new Point(canvasX, 0));
                                    points.Add(new Point(canvasX, this.ActualHeight));
                                    path = CreatePath(points, marker.Brush, 2);
                                    MainCanvas.Children.Add(path);
                                }
                            }
                        }
                    }

                    double time;
                    // Button hover keeps the label on the view centre; otherwise the last hover
                    // fraction is reused, and NaN there hides the overlay.
                    if (isShowingViewRectTime && isThereData)
                    {
                        time = ViewStart + ViewSpan / 2;
                    }
                    else
                    {
                        time = this.minX + (mouseOverPercent * spanMinMaxX);
                    }

                    RenderTimeOverlay(time);

                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            else
            {
                // Without data, only a faint outline of the whole canvas is drawn and no overlay
                // is shown.
                points = new List<Point>();

                points.Add(new Point(0, 0));
                points.Add(new Point(canvasWidth, 0));
                points.Add(new Point(canvasWidth, canvasHeight));
                points.Add(new Point(0, canvasHeight));
                points.Add(new Point(0, 0));

                path = CreatePath(points, edgeNoDataBrush, 1);

                MainCanvas.Children.Add(path);
            }
        }

        /// <summary>
        /// Only stores the flag; nothing is redrawn until Render is called.
        /// </summary>
        public void SetIsThereData(bool isThereData0)
        {
            isThereData = isThereData0;
        }

        /// <summary>
        /// Turns a point list into an open polyline stroked with flat caps. Fewer than two points
        /// give an empty geometry. The geometry is frozen because it is never changed after
        /// creation.
        /// </summary>
        Path CreatePath(List<Point> points, Brush brush, int thickness)
        {
            Path path = new Path();
            path.Stroke = brush;
            path.StrokeThickness = thickness;
            path.StrokeStartLineCap = PenLineCap.Flat;
            path.StrokeEndLineCap = PenLineCap.Flat;

            StreamGeometry streamGeometry = new StreamGeometry();
            if (points.Count > 1)
            {
                using (var context = streamGeometry.Open())
                {
                    context.BeginFigure(points[0], false, false);
                    for (int i = 1; i < points.Count; i++)
                    {
                        context.LineTo(points[i], true, false);
                    }
                }
            }
            streamGeometry.Freeze();
            path.Data = streamGeometry;
            path.SnapsToDevicePixels = true;
            return path;
        }

        #region Control Events (to bind XAML)
        private void LeftPageButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Page buttons send ±1.0 and single-step buttons send ±0.1 as the MoveRequest Time
            // value; how that is applied is up to the handler. The label then switches to the view
            // centre.
            RaiseMoveEvent(-1.0);
            ShowTimeOfViewRect();
        }

        private void LeftButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RaiseMoveEvent(-0.1);
            ShowTimeOfViewRect();
        }

        private void RightPageButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RaiseMoveEvent(1.0);
            ShowTimeOfViewRect();
        }

        private void RightButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RaiseMoveEvent(0.1);
            ShowTimeOfViewRect();
        }
        #endregion Control Events (to bind XAML)

        #region private methods

        /// <summary>
        /// Both MoveRequest raisers do nothing in view-only mode, whereas location and label
        /// requests are raised regardless.
        /// </summary>
        private void RaiseMoveEvent(MoveDirection moveDirection)
        {
            if (!IsViewOnly)
            {
                if (MoveRequest != null)
                {
                    MoveRequest(this, new LocationBarMoveEventArgs(moveDirection));
                }
            }
        }

        private void RaiseMoveEvent(double location)
        {
            if (!IsViewOnly)
            {
                if (MoveRequest != null)
                {
                    MoveRequest(this, new LocationBarMoveEventArgs(location));
                }
            }
        }

        /// <summary>
        /// Carries an absolute target time; moveDirection in these arguments keeps its default
        /// value, Left.
        /// </summary>
        private void RaiseMoveLocationEvent(double location)
        {
            if (MoveLocationRequest != null)
            {
                MoveLocationRequest(this, new LocationBarMoveEventArgs(location));
            }
        }

        private void RaiseTimeLabelRequestEvent(double location)
        {
            if (TimeLabelRequest != null)
            {
                TimeLabelRequest(this, new LocationBarTimeLabelRequest(location));
            }
        }

        #endregion private methods

        /// <summary>
        /// Redraws on resize because every canvas position is a fraction multiplied by the current
        /// ActualWidth or ActualHeight.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Render();
        }

        private void RepeatButton_MouseEnter(object sender, MouseEventArgs e)
        {
            ShowTimeOfViewRect();
        }      
  
        /// <summary>
        /// Pins the overlay to the view centre until HideTime runs, and later Render calls keep
        /// that choice; without data the time is NaN and the overlay is hidden.
        /// </summary>
        private void ShowTimeOfViewRect()
        {
            isShowingViewRectTime = true;
            double time;
            if (isThereData)
            {
                time = this.ViewStart + this.ViewSpan / 2;
            }
            else
            {
                time = double.NaN;
            }
            RenderTimeOverlay(time);
        }

        /// <summary>
        /// Clears both hover and view-centre modes, so the overlay hides now and stays hidden on
        /// the next Render.
        /// </summary>
        private void HideTime()
        {
            mouseOverPercent = Double.NaN;
            isShowingViewRectTime = false;
            RenderTimeOverlay(Double.NaN);
        }

        private void RepeatButton_MouseLeave(object sender, MouseEventArgs e)
        {
            HideTime();
        }
        
    }

    /// <summary>
    /// Each constructor sets only one field; the other keeps its default, which is Left for
    /// moveDirection and 0 for Time.
    /// </summary>
    public class LocationBarMoveEventArgs : EventArgs
    {
        public LocationBar.MoveDirection moveDirection;
        public double Time;

        public LocationBarMoveEventArgs(LocationBar.MoveDirection moveDirection)
        {
            this.moveDirection = moveDirection;
        }

        public LocationBarMoveEventArgs(double time)
        {
            Time = time;
        }
    }

    public class LocationBarTimeLabelRequest : EventArgs
    {
        public double Time;

        public LocationBarTimeLabelRequest(double time)
        {
            Time = time;
        }
    }

    /// <summary>
    /// One vertical marker line, drawn by Render only when IsVisible is true, AreMarkersEnabled is
    /// on, and Time falls within the shared range.
    /// </summary>
    public class LocationBarMarker
    {
        public double Time;
        public Brush Brush;
        public bool IsVisible;
    }
}
