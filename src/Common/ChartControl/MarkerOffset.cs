using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Shapes;

using Point = System.Windows.Point;
using Cursors = System.Windows.Input.Cursors;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using UserControl = System.Windows.Controls.UserControl;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using System.Runtime.InteropServices.ComTypes;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Carries the trace and the time at which a new point marker is requested on it.
    /// </summary>
    public class PointMarkerInsertEventArgs : EventArgs
    {
        public ChartObject ChartObject { get; set; }
        public double Time { get; private set; }

        public PointMarkerInsertEventArgs(ChartObject chartObject, double time)
        {
            ChartObject = chartObject;
            Time = time;
        }
    }

    /// <summary>
    /// Wraps a point marker for events about it. IsRemoveRequest starts false, so the raiser must
    /// set it to mark the event as a removal.
    /// </summary>
    public class PointMarkerEventArgs : EventArgs
    {
        public PointMarker PointMarker { get; private set; }

        public bool IsRemoveRequest = false;

        public PointMarkerEventArgs(PointMarker pointMarker)
        {
            PointMarker = pointMarker;
        }
    }

    public class MarkerOffsetChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The MarkerOffset to be moved.
        /// For vertical markers, we are dragging along X axis, therefore the Left property should be adjusted
        /// accordingly.
        /// For horizontla markers, we are dragging along Y axis, therefore the Top property should be adjusted
        /// accordingly.
        /// </summary>
        public MarkerOffset MarkerOffset;

        /// <summary>
        /// The distance with which MarkerOffset need to be moved.
        /// The value is measured in canvas units.
        /// For vertical markers, Offset is the distance delta that will be added to the Left
        /// property of MarkerOffset.
        /// For horizontla markers, Offset is the distance delta that will be added to the Top
        /// property of MarkerOffset.
        /// </summary>
        public double Offset { get; private set; }

        /// <summary>
        /// Arguments passed around with the OffsetChanged handled events.
        /// </summary>
        public MarkerOffsetChangedEventArgs(MarkerOffset markerOffset, double offset)
        {
            MarkerOffset = markerOffset;
            // Offset is measured from the pointer position taken when the drag started, not from
            // the previous move, so each event carries the whole distance so far. For example, a
            // press at X = 100 and a move to 130 gives 30; a further move to 125 gives 25 rather
            // than -5.
            Offset = offset;
        }
    }

    /// <summary>
    /// Interaction logic for MarkerOffset.xaml
    /// </summary>
    public partial class MarkerOffset : UserControl, IMarginWidget
    {
        public string Key;

        public void DummyFunc()
        {

        }

        /// <summary>
        /// This flag is set to true if we are currently monitoring for the MouseMove event, which starts only
        /// left after the MouseLeftButtonDown is detected, and ends when the MouseLeftButtonUp is reported
        /// that is, it is True during the drag-and-drop operation.
        /// </summary>
        public bool MouseTrackingActive { get; set; }
        /// <summary>
        /// When true, StartDrag snapshots Value even for a horizontal marker and ignores
        /// HorizontalMarkerFixedToGrid.
        /// </summary>
        public bool IsThisLimitMarker { get; set; }

        /// <summary>
        /// As opposed to Vertical markers which always follow the mouse, when dragged, Horizontal
        /// markers may be set to follow the mouse or be pinned to the grid lines.
        /// </summary>
        public bool HorizontalMarkerFixedToGrid { get; set; }

        #region Dependency Properties

        /// <summary>
        /// The text to be displayed among the marker lines. 
        /// </summary>
        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register("Text", typeof(string), typeof(MarkerOffset));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The size of the font of the text displayed among the marker lines.
        /// </summary>
        public static readonly DependencyProperty TextFontSizeProperty
            = DependencyProperty.Register("TextFontSize", typeof(double), typeof(MarkerOffset),
                new PropertyMetadata(50.0));
        public double TextFontSize
        {
            get { return (double)GetValue(TextFontSizeProperty); }
            set { SetValue(TextFontSizeProperty, value); }
        }

        /// <summary>
        /// The display mode of the marker.
        /// </summary>
        public static readonly DependencyProperty DisplayModeProperty
            = DependencyProperty.Register("DisplayMode", typeof(MarginWidgetDisplayModeEnum), typeof(MarkerOffset));
        public MarginWidgetDisplayModeEnum DisplayMode
        {
            get { return (MarginWidgetDisplayModeEnum)GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }
        }

        /// <summary>
        /// Bubble the OffsetChanged out.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnOffsetChanged(MarkerOffsetChangedEventArgs e)
        {
            RaiseGenericEventSafely(OffsetChanged, e);
        }

        /// <summary>
        /// Raises an event for a generic type, taking care of a null passed as the event handler
        /// (in case no-one is listening).
        /// </summary>
        protected virtual void RaiseGenericEventSafely<T>(EventHandler<T> eventHandler, T e) where T : EventArgs
        {
            // The delegate is read once into this parameter, so the null check and the call see
            // the same invocation list even if a handler unsubscribes in between.
            if (eventHandler != null)
                eventHandler(this, e);
        }

        /// <summary>
        /// Raises an event, taking care of a null passed as the event handler
        /// (in case no-one is listening).
        /// </summary>
        /// <param name="eventHandler">The event to be raised</param>
        /// <param name="e">The arguments to be passed with the event</param>
        protected virtual void RaiseEventSafely(EventHandler eventHandler, EventArgs e)
        {
            if (eventHandler != null)
                eventHandler(this, e);
        }

        /// <summary>
        /// Offset change sent when the marker was dragged.
        /// </summary>
        public event EventHandler<MarkerOffsetChangedEventArgs> OffsetChanged;

        /// <summary>
        /// The direction of the marker: vertical markers are dragged along the X axis,
        /// horizontal markers along the Y axis.
        /// </summary>
        public MarkerOrientation Orientation
        {
            get { return (MarkerOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(MarkerOrientation), typeof(MarkerOffset),
            new UIPropertyMetadata(MarkerOrientation.Vertical, HandleOrientationChanged));
        /// <summary>
        /// Updates the cursors to match the new orientation.
        /// </summary>
        public static void HandleOrientationChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MarkerOffset markerOffset = obj as MarkerOffset;
            MarkerOrientation orientation = (MarkerOrientation)args.NewValue;
            // UpdateCursors touches ChartGrabPath, so the orientation must not change before the
            // constructor has created that path.
            markerOffset.UpdateCursors(orientation);
        }

        /// <summary>
        /// Only the control and the grab path get a resize cursor. The chart line is not hit-test
        /// visible, so a cursor on it would never show.
        /// </summary>
        private void UpdateCursors(MarkerOrientation orientation)
        {
            if (orientation == MarkerOrientation.Vertical)
            {
                Cursor = Cursors.SizeWE;
                ChartGrabPath.Cursor = Cursors.SizeWE;
            }
            else
            {
                Cursor = Cursors.SizeNS;
                ChartGrabPath.Cursor = Cursors.SizeNS;
            }
        }

        public MarkerControlPosition ControlPosition
        {
            get { return (MarkerControlPosition)GetValue(ControlPositionProperty); }
            set { SetValue(ControlPositionProperty, value); }
        }

        public static readonly DependencyProperty ControlPositionProperty =
            DependencyProperty.Register("ControlPosition", typeof(MarkerControlPosition), typeof(MarkerOffset),
            new UIPropertyMetadata(MarkerControlPosition.Top, HandleControlPositionChanged));
        public static void HandleControlPositionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MarkerControlPosition position = (MarkerControlPosition)args.NewValue;
        }

        public MarkerShape Shape
        {
            get { return (MarkerShape)GetValue(ShapeProperty); }
            set { SetValue(ShapeProperty, value); }
        }

        public static readonly DependencyProperty ShapeProperty =
            DependencyProperty.Register("Shape", typeof(MarkerShape), typeof(MarkerOffset),
            new UIPropertyMetadata(MarkerShape.Arrow, HandleShapeChanged));
        /// <summary>
        /// FindResource throws when a key cannot be found, so each named style must be reachable
        /// from this control. Custom applies CustomIconStyle as it is, even when it is null.
        /// </summary>
        public static void HandleShapeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MarkerOffset markerOffset = obj as MarkerOffset;
            MarkerShape shape = (MarkerShape)args.NewValue;
            if (shape == MarkerShape.Arrow)
                markerOffset.Style = (Style)(markerOffset.FindResource("MarkerOffsetArrowStyle"));
            else if (shape == MarkerShape.Circle)
                markerOffset.Style = (Style)(markerOffset.FindResource("MarkerOffsetCircleStyle"));
            else if (shape == MarkerShape.Star)
                markerOffset.Style = (Style)(markerOffset.FindResource("MarkerOffsetStarStyle"));
            else if (shape == MarkerShape.Diamond)
                markerOffset.Style = (Style)(markerOffset.FindResource("MarkerOffsetDiamondStyle"));
            else if (shape == MarkerShape.Triangle)
                markerOffset.Style = (Style)(markerOffset.FindResource("MarkerOffsetTriangleStyle"));
            else if (shape == MarkerShape.Custom)
                markerOffset.Style = markerOffset.CustomIconStyle;
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(MarkerOffset),
            new PropertyMetadata(Brushes.Transparent));

        public Style CustomIconStyle
        {
            get { return (Style)GetValue(CustomIconStyleProperty); }
            set { SetValue(CustomIconStyleProperty, value); }
        }

        public static readonly DependencyProperty CustomIconStyleProperty =
            DependencyProperty.Register("CustomIconStyle", typeof(Style), typeof(MarkerOffset),
            new UIPropertyMetadata(null, HandleCustomIconStyleChanged));
        /// <summary>
        /// Applies the new style at once, whatever Shape is set to. A null value leaves the current
        /// style in place.
        /// </summary>
        public static void HandleCustomIconStyleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MarkerOffset markerOffset = obj as MarkerOffset;
            Style style = args.NewValue as Style;
            if (style != null)
                markerOffset.Style = style;
        }

        /// <summary>
        /// Raised when the marker is clicked and released without being dragged.
        /// </summary>
        public event EventHandler MoveVisualToBottom;
        /// <summary>
        /// Raised the first time the marker moves during a drag.
        /// </summary>
        public event EventHandler MoveVisualToTop;

        public static readonly DependencyProperty IsDraggableProperty =
            DependencyProperty.Register("IsDraggable", typeof(bool), typeof(MarkerOffset),
            new PropertyMetadata(true, HandleIsDraggableChanged));
        /// <summary>
        /// Runs only when the value changes, so a marker that stays draggable keeps the cursors
        /// from UpdateCursors and the Foreground from the constructor.
        /// </summary>
        private static void HandleIsDraggableChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

            MarkerOffset markerOffset = obj as MarkerOffset;
            if ((bool)args.NewValue)
            {
                markerOffset.Foreground = Brushes.Black;
                if (markerOffset.Orientation == MarkerOrientation.Horizontal)
                {
                    markerOffset.Cursor = Cursors.SizeNS;
                    markerOffset.ChartGrabPath.Cursor = Cursors.SizeNS;
                    markerOffset.ChartLinePath.Cursor = Cursors.SizeNS;
                }
                else if (markerOffset.Orientation == MarkerOrientation.Vertical)
                {
                    markerOffset.Cursor = Cursors.SizeWE;
                    markerOffset.ChartGrabPath.Cursor = Cursors.SizeWE;
                    markerOffset.ChartLinePath.Cursor = Cursors.SizeWE;
                }
            }
            else
            {
                // A locked marker shows the plain arrow on every part, so nothing suggests it can
                // be dragged.
                markerOffset.Foreground = Brushes.White;
                markerOffset.Cursor = Cursors.Arrow;
                markerOffset.ChartGrabPath.Cursor = Cursors.Arrow;
                markerOffset.ChartLinePath.Cursor = Cursors.Arrow;
            }
        }
        public bool IsDraggable
        {
            get { return (bool)GetValue(IsDraggableProperty); }
            set { SetValue(IsDraggableProperty, value); }
        }

        /// <summary>
        /// The value of the marker. Setting it requests an update of the grid value.
        /// </summary>
        private double value;
        public double Value
        {
            get
            {
                return value;
            }
            set
            {
                // Every assignment raises UpdateGridValueRequest, even when the value is
                // unchanged. The constructor sets NaN before anyone can subscribe, so no request
                // goes out then.
                this.value = value;
                if (UpdateGridValueRequest != null)
                    UpdateGridValueRequest(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The grid position of the marker; a horizontal marker fixed to the grid reports it
        /// as its value at the time the drag has started.
        /// </summary>
        public double GridValue { get; set; }
        /// <summary>
        /// Snapshot taken by StartDrag at the same moment as the press point. Each OffsetChanged
        /// offset is relative to that moment, so the two combine into the current position.
        /// </summary>
        public double ValueAtMouseDown { get; set; }

        private long valueLong;
        public long ValueLong
        {
            get
            {
                return valueLong;
            }
            set
            {
                valueLong = value;
                if (UpdateGridValueRequest != null)
                    UpdateGridValueRequest(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Set only for vertical or limit markers. A horizontal drag leaves the previous snapshot
        /// in place.
        /// </summary>
        public long ValueLongAtMouseDown { get; set; }

        public event EventHandler UpdateGridValueRequest;

        /// <summary>
        /// Element is convenient for using with rendering operatons, supplied by IMarginWidget interface.
        /// </summary>
        public FrameworkElement Element
        {
            get { return this; }
        }

        public Brush InvertedForeground
        {
            get { return (Brush)GetValue(InvertedForegroundProperty); }
            set { SetValue(InvertedForegroundProperty, value); }
        }

        public static readonly DependencyProperty InvertedForegroundProperty =
            DependencyProperty.Register("InvertedForeground", typeof(Brush), typeof(MarkerOffset),
            new PropertyMetadata(Brushes.White));

        /// <summary>
        /// This reference needs to be preserved when the marker is added to the AssociatedMarkers collection,
        /// which will update this property as well.
        /// </summary>
        public List<MarkerOffset> AssociatedMarkers { get; set; }

        /// <summary>
        /// If this marker is a trace point marker, this list holds on to all np2 traces 
        /// that have that same point trace marker for the chart to do optimized chart drawing
        /// </summary>
        public List<ChartObject> AssociatedChartObjects { get; set; }

        /// <summary>
        /// The dashed line drawn across the chart for this marker, and the transparent
        /// path used to grab and drag it.
        /// </summary>
        public Path ChartLinePath { get; set; }
        public Path ChartGrabPath { get; set; }

        public UIElement OverlayValueControl { get; set; }
        public TextBlock OverlayValueControlTextBlock { get; set; }

        public Brush ChartLineBrush
        {
            get { return (Brush)GetValue(ChartLineBrushProperty); }
            set { SetValue(ChartLineBrushProperty, value); }
        }

        public static readonly DependencyProperty ChartLineBrushProperty =
            DependencyProperty.Register("ChartLineBrush", typeof(Brush), typeof(MarkerOffset),
            new PropertyMetadata(Brushes.Orange));

        #endregion

        public MarkerOffset()
        {
            InitializeComponent();

            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseLeftButtonUp += OnMouseLeftButtonUp;
            MouseMove += OnMouseMove;
            LostMouseCapture += OnLostMouseCapture;

            // Vertical is already the default, so this assignment fires no change callback. A
            // callback here would reach UpdateCursors while ChartGrabPath is still null, so
            // setting any other orientation at this point would throw.
            Orientation = MarkerOrientation.Vertical;
            Value = Double.NaN;
            GridValue = Double.NaN;
            ValueLong = 0;
            Foreground = Brushes.White;
            Fill = Brushes.Transparent;
            BorderBrush = (Brush)new BrushConverter().ConvertFromString("#FFFFA500"); // #FFFFA500;
            ChartLineBrush = (Brush)new BrushConverter().ConvertFromString("#FFFFA500"); // #FFFFA500;

            Path chartLinePath = new Path();
            chartLinePath = new Path();
            // Takes the brush current at construction. Later changes to ChartLineBrush do not
            // reach this path by themselves.
            chartLinePath.Stroke = ChartLineBrush;
            chartLinePath.StrokeThickness = 2;
            chartLinePath.StrokeDashArray = DashStyles.Dash.Dashes;
            // Hit testing is left to the grab path, so the thin dashed line never takes the mouse.
            chartLinePath.IsHitTestVisible = false;    // perf improvement : no need for this
            ChartLinePath = chartLinePath;

            var grabThickness = 10.0;
            Path chartGrabPath = new Path();
            // A transparent stroke is still hit-testable, unlike a null one. This invisible band,
            // 10 units wide, is what the user actually grabs.
            chartGrabPath.Stroke = Brushes.Transparent;
            chartGrabPath.StrokeThickness = grabThickness;
            chartGrabPath.Cursor = (Orientation == MarkerOrientation.Vertical) ? Cursors.SizeWE : Cursors.SizeNS;
            chartGrabPath.Tag = this; // so we know this is a pull point for a cut line marker
            ChartGrabPath = chartGrabPath;

            AssociatedMarkers = new List<MarkerOffset>();
            AssociatedChartObjects = new List<ChartObject>();

            // Applied explicitly because the Orientation assignment above raised no callback.
            UpdateCursors(Orientation);

            CreateValueOverlayControl();
        }

        private void CreateValueOverlayControl()
        {
            Label overlayLabel = new Label();
            overlayLabel.VerticalContentAlignment = VerticalAlignment.Center;
            overlayLabel.HorizontalContentAlignment = HorizontalAlignment.Center;
            overlayLabel.Background = (Brush)new BrushConverter().ConvertFromString("#55000000");
            TextBlock textBlock = new TextBlock();
            OverlayValueControlTextBlock = textBlock;
            
            overlayLabel.Content = textBlock;
            OverlayValueControl = overlayLabel;
        }
        private static void OnDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MarkerOffset _this = (MarkerOffset)sender;
        }

        public Canvas MainCanvas { get; set; }

        #region dragging operation
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StartDrag(e);
            // Handled even when the marker is not draggable, so the press never reaches the chart
            // underneath.
            e.Handled = true;
            // Reset after StartDrag so that the next move counts as the first one of this press.
            hasMoved = false;
        }

        /// <summary>
        /// Does nothing when IsDraggable is false. The press point is taken in MainCanvas
        /// coordinates, and every later offset is measured against it.
        /// </summary>
        public void StartDrag(MouseButtonEventArgs e)
        {
            if (IsDraggable)
            {
                // Capture keeps move and up events coming to this control even when the pointer
                // leaves it during a fast drag.
                CaptureMouse();
                MouseTrackingActive = true;
                CursorAtMouseDown = e.GetPosition(MainCanvas);

                // A limit marker always starts from Value, whatever its orientation.
                if (Orientation == MarkerOrientation.Vertical || IsThisLimitMarker)
                {
                    ValueAtMouseDown = Value;
                    ValueLongAtMouseDown = ValueLong;
                }
                else if (Orientation == MarkerOrientation.Horizontal)
                {
                    // A horizontal marker pinned to the grid starts from GridValue instead of its
                    // free Value.
                    if(HorizontalMarkerFixedToGrid)
                        ValueAtMouseDown = GridValue;
                    else
                        ValueAtMouseDown = Value;
                }
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (IsDraggable && MouseTrackingActive)
            {
                if (!hasMoved)
                {
                    // WE ONLY WANT THESE SENT OUT THE FIRST TIME THE MOUSE POSITION CHANGES - NOT BEFORE
                    if (MoveVisualToTop != null)
                        MoveVisualToTop(this, EventArgs.Empty);
                }

                hasMoved = true;
                // Handles both orientations: X for vertical markers, Y for horizontal ones.
                OnDragHorizontal(e);

                e.Handled = true;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MouseTrackingActive)
            {
                // Releasing capture raises LostMouseCapture, which ends the drag and sends the
                // final offset.
                ReleaseMouseCapture();
            }

            // A press and release with no move in between counts as a click, including on a marker
            // that is not draggable.
            if (!hasMoved)
            {
                if (MoveVisualToBottom != null)
                {
                    MoveVisualToBottom(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Also runs when capture is taken away without a button release, so a drag always ends
        /// with one last OffsetChanged.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (MouseTrackingActive)
            {
                // Cleared before the final event, so handlers can tell from MouseTrackingActive
                // that this offset is the last one of the drag.
                MouseTrackingActive = false;

                if (Orientation == MarkerOrientation.Horizontal)
                {
                    Point mousePosition = e.GetPosition(MainCanvas);
                    OnOffsetChanged(new MarkerOffsetChangedEventArgs(this, mousePosition.Y - CursorAtMouseDown.Y));
                }
                else if (Orientation == MarkerOrientation.Vertical)
                {
                    Point mousePosition = e.GetPosition(MainCanvas);
                    OnOffsetChanged(new MarkerOffsetChangedEventArgs(this, mousePosition.X - CursorAtMouseDown.X));
                }
            }
        }

        private Point CursorAtMouseDown { get; set; }
        
        private bool hasMoved;

        /// <summary>
        /// Maps to Canvas.Left for vertical markers and to Canvas.Top for horizontal ones. An unset
        /// value reads as NaN. Changing Orientation switches which attached property is used but
        /// does not move the stored values.
        /// </summary>
        public double Position
        {
            get
            {
                if (Orientation == MarkerOrientation.Vertical)
                {
                    return Canvas.GetLeft(this);
                }
                else
                {
                    return Canvas.GetTop(this);
                }
            }
            set
            {
                if (Orientation == MarkerOrientation.Vertical)
                {
                    Canvas.SetLeft(this, value);
                }
                else
                {
                    Canvas.SetTop(this, value);
                }
            }
        }

        private void OnDragHorizontal(MouseEventArgs e)
        {
            Point mousePosition = e.GetPosition(MainCanvas);
            if (Orientation == MarkerOrientation.Vertical)
            {
                OnOffsetChanged(new MarkerOffsetChangedEventArgs(this, mousePosition.X - CursorAtMouseDown.X));
            }
            else
            {
                OnOffsetChanged(new MarkerOffsetChangedEventArgs(this, mousePosition.Y - CursorAtMouseDown.Y));
            }
        }
        #endregion

    }
}
