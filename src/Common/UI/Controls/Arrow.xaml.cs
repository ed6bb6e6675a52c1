/*
 * Draws an arrow on ArrowCanvas from StartElement's top-left corner to EndElement's top-left
 * corner, built as a filled polyline shaft and head plus six small marker squares. Every property
 * change, every LayoutUpdated of either element, the Loaded event and main-window moves call
 * RedrawArrow. RedrawArrow clears the canvas and rebuilds all shapes from the current positions. A
 * shared timestamp limits rebuilds to one per 25 ms, and calls inside that window are dropped
 * rather than queued.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for Arrow.xaml
    /// </summary>
    public partial class Arrow : UserControl
    {
        #region Constructors
        public Arrow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Arrow_Loaded);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Draws once on load, then also redraws whenever the main window moves; with no main
        /// window at this point no move handler is attached.
        /// </summary>
        void Arrow_Loaded(object sender, RoutedEventArgs e)
        {
            RedrawArrow();

            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.LocationChanged += new EventHandler(MainWindow_LocationChanged);
            }
        }

        void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            RedrawArrow();
        }


        #endregion

        #region DependencyProperty Declarations

        /// <summary>
        /// Tail end of the arrow; changing it moves the LayoutUpdated subscription from the old
        /// element to the new one.
        /// </summary>
        public static readonly DependencyProperty StartElementProperty = DependencyProperty.Register(
            "StartElement",
            typeof(UIElement),
            typeof(Arrow),
            new UIPropertyMetadata(null, new PropertyChangedCallback(StartElementChanged)));

        public UIElement StartElement
        {
            get { return (UIElement)GetValue(StartElementProperty); }
            set { SetValue(StartElementProperty, value); }
        }

        public static void StartElementChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as Arrow).HandleStartElementChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Unhooking works with a fresh delegate because delegates compare by target and method, so
        /// the old element stops triggering redraws.
        /// </summary>
        private void HandleStartElementChanged(object oldValue, object newValue)
        {
            var old = (UIElement)oldValue;
            var newUI = (UIElement)newValue;

            if (newUI != null)
            {
                newUI.LayoutUpdated += new EventHandler(newStartElement_LayoutUpdated);
            }

            if (old != null)
            {
                old.LayoutUpdated -= new EventHandler(newStartElement_LayoutUpdated);
            }

            RedrawArrow();
        }

        /// <summary>
        /// Brush for the arrow body and all six marker squares; defaults to white.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            "Fill",
            typeof(Brush),
            typeof(Arrow),
            new UIPropertyMetadata(Brushes.White, new PropertyChangedCallback(FillChanged)));

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public static void FillChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as Arrow).HandleFillChanged(args.OldValue, args.NewValue);
        }

        private void HandleFillChanged(object oldValue, object newValue)
        {
            var old = (Brush)oldValue;
            var newBrush = (Brush)newValue;

            RedrawArrow();
        }

        /// <summary>
        /// Outline brush of the arrow body; the transparent default shows no outline.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke",
            typeof(Brush),
            typeof(Arrow),
            new UIPropertyMetadata(Brushes.Transparent, new PropertyChangedCallback(StrokeChanged)));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public static void StrokeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as Arrow).HandleStrokeChanged(args.OldValue, args.NewValue);
        }

        private void HandleStrokeChanged(object oldValue, object newValue)
        {
            var old = (Brush)oldValue;
            var newBrush = (Brush)newValue;

            RedrawArrow();
        }

        /// <summary>
        /// Changing it triggers a redraw, but the outline drawn in RedrawArrow stays 1 wide.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness",
            typeof(double),
            typeof(Arrow),
            new UIPropertyMetadata((double)1, new PropertyChangedCallback(StrokeThicknessChanged)));

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public static void StrokeThicknessChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as Arrow).HandleStrokeThicknessChanged(args.OldValue, args.NewValue);
        }

        private void HandleStrokeThicknessChanged(object oldValue, object newValue)
        {
            var old = (double)oldValue;
            var newDouble = (double)newValue;

            RedrawArrow();
        }

        /// <summary>
        /// Head end of the arrow; the tip lands on this element's top-left corner.
        /// </summary>
        public static readonly DependencyProperty EndElementProperty = DependencyProperty.Register(
            "EndElement",
            typeof(UIElement),
            typeof(Arrow),
            new UIPropertyMetadata(null, new PropertyChangedCallback(EndElementChanged)));

        public UIElement EndElement
        {
            get { return (UIElement)GetValue(EndElementProperty); }
            set { SetValue(EndElementProperty, value); }
        }

        public static void EndElementChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as Arrow).HandleEndElementChanged(args.OldValue, args.NewValue);
        }

        private void HandleEndElementChanged(object oldValue, object newValue)
        {
            var oldUI = (UIElement)oldValue;
            var newUI = (UIElement)newValue;

            if (newUI != null)
            {
                newUI.LayoutUpdated += new EventHandler(newEndElement_LayoutUpdated);
            }

            if (oldUI != null)
            {
                oldUI.LayoutUpdated -= new EventHandler(newEndElement_LayoutUpdated);
            }

            RedrawArrow();
        }

        /// <summary>
        /// Half the shaft width: the shaft extends Thickness on each side of the line, the head
        /// twice that, and the head is 4 × Thickness long.
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
            "Thickness",
            typeof(double),
            typeof(Arrow),
            new UIPropertyMetadata((double)1, new PropertyChangedCallback(ThicknessChanged)));

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        public static void ThicknessChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as Arrow).HandleThicknessChanged(args.OldValue, args.NewValue);
        }

        private void HandleThicknessChanged(object oldValue, object newValue)
        {
            var old = (double)oldValue;
            var newDouble = (double)newValue;

            RedrawArrow();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// LayoutUpdated fires after layout passes, so moving or resizing either element redraws
        /// the arrow, subject to the 25 ms gate.
        /// </summary>
        void newEndElement_LayoutUpdated(object sender, EventArgs e)
        {
            RedrawArrow();
        }

        void newStartElement_LayoutUpdated(object sender, EventArgs e)
        {
            RedrawArrow();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Time of the last completed draw, read by the gate; starting at construction time means
        /// calls in the first 25 ms are ignored.
        /// </summary>
        private DateTime _LastDraw = DateTime.Now;

        #endregion

        public void RedrawArrow()
        {
            // A call within 25 ms of the last draw is dropped, not deferred; only a later trigger
            // brings the picture up to date.
            if ((DateTime.Now - _LastDraw).TotalMilliseconds < 25)
            {
                return;
            }

            if (StartElement == null || EndElement == null || Application.Current.MainWindow == null || Visibility != System.Windows.Visibility.Visible)
            {
                return;
            }

            // Both endpoints are the elements' top-left corners in canvas coordinates.
            Point p1 = StartElement.TranslatePoint(new Point(0, 0), ArrowCanvas);
            Point p2 = EndElement.TranslatePoint(new Point(0, 0), ArrowCanvas);

            // Equal points would make dist zero below and the head fraction infinite.
            if (p1 == p2)
            {
                return;
            }

            // Only a call that gets past every check resets the gate; the early returns leave it
            // untouched.
            _LastDraw = DateTime.Now;

            ArrowCanvas.Children.Clear();

            double slope = GetSlope(p1, p2);

            // Angle of the perpendicular to the line; xoff/yoff is a vector of length Thickness
            // along it. A vertical line gives slope ±∞ and angle 0, a horizontal one slope 0 and
            // angle ±π/2, so both still yield a usable offset.
            double angle = Math.Atan(-(1 / slope));
            double yoff = Thickness * Math.Sin(angle);
            double xoff = Thickness * Math.Cos(angle);

            double yoff2 = 2 * yoff;
            double xoff2 = 2 * xoff;

            double dist = GetDistance(p1, p2);
            // Share of the line taken by the head: 4 × Thickness over the length.
            double distPercent = Thickness * 4 / dist;

            // Weighted blend that puts pInner 4 × Thickness back from p2 toward p1.
            Point pInner = new Point((distPercent * p1.X) + ((1 - distPercent) * p2.X), (distPercent * p1.Y) + ((1 - distPercent) * p2.Y));

            // The next steps leave pInner on the original p2, the tip, and move p2 back by the
            // diff to the head's base. Example: p1 (0,0), p2 (100,0), Thickness 2 give distPercent
            // 0.08, pInner (92,0) and diff (8,0), ending with pInner (100,0) and p2 (92,0).
            double xDiff = p2.X - pInner.X;
            double yDiff = p2.Y - pInner.Y;

            pInner.X = p2.X + (p2.X - pInner.X);
            pInner.Y = p2.Y + (p2.Y - pInner.Y);

            pInner.X -= xDiff;
            pInner.Y -= yDiff;

            p2.X -= xDiff;
            p2.Y -= yDiff;

            // Traces shaft edge at head base, head corner, tip, other head corner, other shaft
            // edge, both shaft edges at the tail, then back to the start to close. In the example
            // yoff is -2 and xoff about 0, so the shaft is 4 wide and the head 8.
            Polyline triangle = new Polyline();
            triangle.Fill = Fill;
            triangle.Stroke = Stroke;
            // Outline width is fixed at 1 rather than taken from StrokeThickness.
            triangle.StrokeThickness = 1;
            triangle.Points = new PointCollection();
            triangle.Points.Add(new Point(p2.X + xoff, p2.Y + yoff));
            triangle.Points.Add(new Point(p2.X + xoff2, p2.Y + yoff2));
            triangle.Points.Add(new Point(pInner.X, pInner.Y));
            triangle.Points.Add(new Point(p2.X - xoff2, p2.Y - yoff2));
            triangle.Points.Add(new Point(p2.X - xoff, p2.Y - yoff));
            triangle.Points.Add(new Point(p1.X - xoff, p1.Y - yoff));
            triangle.Points.Add(new Point(p1.X + xoff, p1.Y + yoff));
            triangle.Points.Add(new Point(p2.X + xoff, p2.Y + yoff));

            ArrowCanvas.Children.Add(triangle);

            // Three 3×3 squares at the head base (p2 was moved back) and three at the tail: on the
            // line at full opacity, on the +offset shaft edge at 0.5, on the -offset edge at 0.1.
            // Left/top at -1 roughly centres each square on its point.
            Rectangle r;
            r = new Rectangle();
            r.Height = 3;
            r.Width = 3;
            r.Fill = Fill;
            r.Opacity = 1;
            Canvas.SetLeft(r, p2.X - 1);
            Canvas.SetTop(r, p2.Y - 1);
            ArrowCanvas.Children.Add(r);

            r = new Rectangle();
            r.Height = 3;
            r.Width = 3;
            r.Fill = Fill;
            r.Opacity = 0.5;
            Canvas.SetLeft(r, p2.X - 1 + xoff);
            Canvas.SetTop(r, p2.Y - 1 + yoff);
            ArrowCanvas.Children.Add(r);

            r = new Rectangle();
            r.Height = 3;
            r.Width = 3;
            r.Fill = Fill;
            r.Opacity = 0.1;
            Canvas.SetLeft(r, p2.X - 1 - xoff);
            Canvas.SetTop(r, p2.Y - 1 - yoff);
            ArrowCanvas.Children.Add(r);

            r = new Rectangle();
            r.Height = 3;
            r.Width = 3;
            r.Fill = Fill;
            r.Opacity = 1;
            Canvas.SetLeft(r, p1.X - 1);
            Canvas.SetTop(r, p1.Y - 1);
            ArrowCanvas.Children.Add(r);

            r = new Rectangle();
            r.Height = 3;
            r.Width = 3;
            r.Fill = Fill;
            r.Opacity = 0.5;
            Canvas.SetLeft(r, p1.X - 1 + xoff);
            Canvas.SetTop(r, p1.Y - 1 + yoff);
            ArrowCanvas.Children.Add(r);

            r = new Rectangle();
            r.Height = 3;
            r.Width = 3;
            r.Fill = Fill;
            r.Opacity = 0.1;
            Canvas.SetLeft(r, p1.X - 1 - xoff);
            Canvas.SetTop(r, p1.Y - 1 - yoff);
            ArrowCanvas.Children.Add(r);
        }

        /// <summary>
        /// Infinite for a vertical line and NaN for identical points, which RedrawArrow excludes
        /// before calling.
        /// </summary>
        private double GetSlope(Point startPoint, Point endPoint)
        {
            return (endPoint.Y - startPoint.Y) / (endPoint.X - startPoint.X);
        }

        private double GetDistance(Point p1, Point p2)
        {
            return Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
        }

        /// <summary>
        /// Y value at x = 0 of the line through p1 with the given slope.
        /// </summary>
        private double GetYIntercept(Point p1, double slope)
        {
            return p1.Y - (slope * p1.X);
        }
    }
}
