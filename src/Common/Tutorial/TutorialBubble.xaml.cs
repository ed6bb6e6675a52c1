/*
 * Places a draggable tutorial bubble on a canvas beside a target element and draws an arrow from
 * the bubble's edge to the target's edge. AddToCanvas wires the bubble to the target, its host
 * window and its Window and ScrollViewer ancestors. Their location and layout events all lead to
 * UpdatePosition, which queues DoPositionUpdate on the main thread. DoPositionUpdate places the
 * bubble from the target's screen location, the placement mode and the drag offsets, then
 * recomputes both arrow end points with the BasicLine intersection helper and redraws the arrow.
 * The removed, hidden and off-screen flags gate each refresh, and RemoveFromCanvas undoes the
 * wiring.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using Keysight.BenchVue.Common.TypeSystem.ThreadingLib;
using Keysight.BenchVue.Common.UI.Controls;

namespace Keysight.BenchVue.Common.Tutorial
{
    /// <summary>
    /// The infinite line through P1 and P2 in the form A*x + B*y = C; A, B and C are recomputed
    /// from the points on every read.
    /// </summary>
    public class BasicLine
    {
        public Point P1;
        public Point P2;
        public double A
        {
            get
            {
                return P2.Y - P1.Y;
            }
        }
        public double B
        {
            get
            {
                return P1.X - P2.X;
            }
        }
        public double C
        {
            get
            {
                return A * P1.X + B * P1.Y;
            }
        }

        public BasicLine(Point a, Point b)
        {
            P1 = a;
            P2 = b;
        }

        /// <summary>
        /// Sentinel returned for parallel or coincident lines; callers compare against it before
        /// using a result.
        /// </summary>
        public static readonly Point NoIntersection = new Point(Double.MaxValue, Double.MaxValue);

        /// <summary>
        /// Solves both line equations by Cramer's rule, so the result is where the infinite lines
        /// meet and may lie outside both segments. Example: (0,0)-(2,2) gives A=2, B=-2, C=0, and
        /// (0,2)-(2,0) gives A=-2, B=-2, C=-4, so det is -8 and the result is (1,1).
        /// </summary>
        public Point Intersection(BasicLine otherLine)
        {
            double det = this.A * otherLine.B - otherLine.A * this.B;
            if(det == 0)
            {
                //Parallel lines
                return NoIntersection;
            }
            double x = (otherLine.B * this.C - this.B * otherLine.C) / det;
            double y = (this.A * otherLine.C - otherLine.A * this.C) / det;
            return new Point(x, y);
        }
    }
    
    /// <summary>
    /// Interaction logic for TutorialBubble.xaml
    /// </summary>
    public partial class TutorialBubble : UserControl
    {
        public static readonly DependencyProperty BubbleCornersProperty = DependencyProperty.Register("BubbleCorners", typeof(CornerRadius), typeof(TutorialBubble), new PropertyMetadata(new CornerRadius(5)));
        public static readonly DependencyProperty BubbleBordersProperty = DependencyProperty.Register("BubbleBorders", typeof(Thickness), typeof(TutorialBubble), new PropertyMetadata(new Thickness(1)));
        


        /// <summary>
        /// Top-left of the bubble in canvas coordinates, set at the end of DoPositionUpdate.
        /// </summary>
        public Point Position;
        public Point CenterOfGravity { get { return new Point(Position.X + ActualWidth/2, Position.Y + ActualHeight/2); } }
        /// <summary>
        /// End of the arrow: where the line from ClosestCorner to the target's centre crosses the
        /// target's inset border, or the centre itself when no crossing qualifies.
        /// </summary>
        public Point TargetPosition;
        /// <summary>
        /// Start of the arrow: a point on the bubble's inset border facing TargetPosition, not
        /// necessarily a corner.
        /// </summary>
        public Point ClosestCorner;

        public Window HostWindow;

        public CornerRadius BubbleCorners
        {
            get { return (CornerRadius)GetValue(BubbleCornersProperty); }
            set { SetValue(BubbleCornersProperty, value); }
        }

        public Thickness BubbleBorders
        {
            get { return (Thickness)GetValue(BubbleBordersProperty); }
            set { SetValue(BubbleBordersProperty, value); }
        }

        /// <summary>
        /// Last known screen location of the target, used to ignore layout passes that did not move
        /// it.
        /// </summary>
        public Point TargetElementPosition;
        

        public static readonly DependencyProperty TutorialContentProperty = DependencyProperty.Register("TutorialContent", typeof(UIElement), typeof(TutorialBubble), new PropertyMetadata(null));

        public UIElement TutorialContent
        {
            get { return (UIElement)GetValue(TutorialContentProperty); }
            set
            {
                SetValue(TutorialContentProperty, value);
            }
        }
        /// <summary>
        /// Created on first use by UpdatePosition; its action is DoPositionUpdate.
        /// </summary>
        private PeriodicEventThread _PositionUpdateThread;
        private Object _ArrowLock;
        public TutorialInfo Info;
        public TutorialArrowLine ArrowLine;
        private bool _Removed;
        private bool _Hidden;
        private bool _OffScreen;
        /// <summary>
        /// Keeps the target's Loaded and IsVisibleChanged handlers from being attached more than
        /// once.
        /// </summary>
        private bool _WaitingForTargetVisible;
        private PeriodicEventThread _ContainerUpdateThread;

        private bool ShouldBeVisible()
        {
            return (!_Removed) && (!_Hidden) && (!_OffScreen);
        }
        List<FrameworkElement> _Containers = new List<FrameworkElement>();
        List<Rect> _ContainerRects = new List<Rect>();
        object _ContainerLock = new object();
        public TutorialBubble()
        {
            InitializeComponent();
            _ArrowLock = new object();
            Loaded += TutorialBubble_Loaded;
        }

        /// <summary>
        /// The first placement happens here, once the bubble is loaded into the canvas, since
        /// AddToCanvas does not call UpdatePosition itself.
        /// </summary>
        private void TutorialBubble_Loaded(object sender, RoutedEventArgs e)
        {
            UpdatePosition();
        }

        /// <summary>
        /// If we have been hidden because the target element has not been initialized, wait until it has
        /// </summary>
        private void WaitForTargetVisible(FrameworkElement targetDimensions)
        {
            if (!_WaitingForTargetVisible)
            {
                _WaitingForTargetVisible = true;
                targetDimensions.Loaded += targetDimensions_Loaded;
                targetDimensions.IsVisibleChanged += targetDimensions_IsVisibleChanged;
            }
        }
        /// <summary>
        /// Always clears the flag and detaches both handlers, so a target that is hidden later can
        /// register again.
        /// </summary>
        private void StopWaitingForTargetVisible(FrameworkElement targetDimensions)
        {
            _WaitingForTargetVisible = false;
            targetDimensions.Loaded -= targetDimensions_Loaded;
            targetDimensions.IsVisibleChanged -= targetDimensions_IsVisibleChanged;
        }
        private void targetDimensions_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdatePosition();
        }

        private void targetDimensions_Loaded(object sender, RoutedEventArgs e)
        {
            UpdatePosition();
        }

        /// <summary>
        /// Every refresh enters here. The work goes to a lazily created PeriodicEventThread with
        /// ExecuteOnMainThread set, because DoPositionUpdate reads and changes WPF elements.
        /// </summary>
        public void UpdatePosition()
        {
            if (_PositionUpdateThread == null)
            {
                _PositionUpdateThread = new PeriodicEventThread(25, "TutorialBubblePositionUpdate", false);
                _PositionUpdateThread.SetAction(() => { DoPositionUpdate(); });
                _PositionUpdateThread.ExecuteOnMainThread = true;
            }
            _PositionUpdateThread.TriggerAction();
        }
        public void DoPositionUpdate()
        {
            if (!ShouldBeVisible())
                return;
            // Collapsing the bubble and dropping the arrow first means it stays hidden while the
            // target is not ready; WaitForTargetVisible then retries when the target loads or
            // changes visibility.
            Visibility = Visibility.Collapsed;
            ClearArrow();
            FrameworkElement targetDimensions = Info.TargetElement as FrameworkElement;
            if (!targetDimensions.IsVisible || !targetDimensions.IsLoaded || !targetDimensions.IsInitialized)
            {
                WaitForTargetVisible(targetDimensions);
                return;
            }

            Visibility = Visibility.Visible;

            // The target's top-left in 96-DPI screen units, from GetLocation.
            Point location = GetLocation(Info.TargetElement);
            double xPos = location.X;
            double yPos = location.Y;

            // Measuring with unbounded space and arranging at the desired size makes DesiredSize
            // current before the placement math uses it.
            Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            Arrange(new Rect(DesiredSize));

            xPos += Info.XOffset;
            yPos += Info.YOffset;

            // Bottom and Right move past the target's far edge, while Left and Top move back by
            // the bubble's own size; any other mode keeps the target's top-left plus the offsets.
            switch (Info.Placement)
            {
                case PlacementMode.Bottom:
                    yPos += targetDimensions.ActualHeight;
                    break;
                case PlacementMode.Left:
                    xPos -= DesiredSize.Width;
                    break;
                case PlacementMode.Right:
                    xPos += targetDimensions.ActualWidth;
                    break;
                case PlacementMode.Top:
                    yPos -= DesiredSize.Height;
                    break;
            }

            // Clamps the bubble to the popup canvas window. The right edge is checked before the
            // left, so a bubble wider than the window ends at x = 0. The top is checked before the
            // bottom, so a bubble taller than the window keeps its bottom inside and may get a
            // negative y.
            if (xPos + DesiredSize.Width > TutorialManager.Instance.PopupCanvasWindowReference.ActualWidth)
                xPos = TutorialManager.Instance.PopupCanvasWindowReference.ActualWidth - DesiredSize.Width;
            
            if (xPos < 0)
                xPos = 0;

            if (yPos < 0)
            {
                yPos = 0;
            }
            if (yPos + DesiredSize.Height > TutorialManager.Instance.PopupCanvasWindowReference.ActualHeight)
            {
                yPos = TutorialManager.Instance.PopupCanvasWindowReference.ActualHeight - DesiredSize.Height;
            }

            // For the first screen whose right edge the bubble crosses, the bubble moves wholly
            // past that edge if more than half of it overhangs, and otherwise moves back inside.
            // With a right edge of 1920 and a width of 300, x = 1800 becomes 1920 and x = 1700
            // becomes 1620.
            foreach(System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
            {
                if(xPos < s.Bounds.Right)
                {
                    //tutorial may overlap a screen edge, so try to avoid that.
                    if (xPos + DesiredSize.Width > s.Bounds.Right)
                    {
                        if(xPos + DesiredSize.Width/2 > s.Bounds.Right)
                        {
                            xPos = s.Bounds.Right;
                            break;
                        }
                        else
                        {
                            xPos = s.Bounds.Right - DesiredSize.Width;
                            break;
                        }
                        
                    }
                }
            }


            Canvas.SetLeft(this, xPos);
            Canvas.SetTop(this, yPos);
            Position = new Point(xPos, yPos);
            // Order matters: the corner is found against the previous TargetPosition, the target
            // point is then clipped against the new corner, and UpdateArrow draws between the two.
            UpdateClosestCorner();
            UpdateTargetPosition();
            UpdateArrow();

        }

        /// <summary>
        /// Hide sets _Hidden and hides the visuals. Unhide clears the flag and queues a refresh,
        /// which still shows nothing while the bubble is removed or off screen.
        /// </summary>
        public void Hide()
        {
            _Hidden = true;
            HideVisuals();
        }
        public void Unhide()
        {
            _Hidden = false;
            UpdatePosition();
        }
        /// <summary>
        /// Removes the current arrow's two visuals from Info.Canvas; does nothing when there is no
        /// arrow.
        /// </summary>
        private void ClearArrow()
        {
            if (ArrowLine != null)
            {
                Info.Canvas.Children.Remove(ArrowLine.Arrow);
                Info.Canvas.Children.Remove(ArrowLine.Path);

                ArrowLine = null;
            }
        }
        /// <summary>
        /// The lock keeps the clear-and-recreate steps from interleaving. After RemoveFromCanvas,
        /// no new arrow is made.
        /// </summary>
        public void UpdateArrow()
        {
            lock(_ArrowLock)
            {
                ClearArrow();
                if (_Removed)
                    return;
                ArrowLine = new TutorialArrowLine();

                //The arrow should end at the edge of the element;
                ArrowLine.Create(ClosestCorner, TargetPosition);
                Info.Canvas.Children.Add(ArrowLine.Arrow);
                Info.Canvas.Children.Add(ArrowLine.Path);
                // Z-index 2 overrides the 1 set in Create. The bubble itself uses 10, so the arrow
                // is drawn beneath it.
                Panel.SetZIndex(ArrowLine.Arrow, 2);
                Panel.SetZIndex(ArrowLine.Path, 2);
            }
        }
        /// <summary>
        /// Must be called before any refresh, since every update reads Info. The bubble starts
        /// collapsed and is shown only by DoPositionUpdate. The target's current location becomes
        /// the baseline for TargetElement_LayoutUpdated.
        /// </summary>
        public void AddToCanvas(TutorialInfo info)
        {
            
            Info = info;
            this.Visibility = System.Windows.Visibility.Collapsed;

            Info.Canvas.Children.Add(this);
            Panel.SetZIndex(this, 10);
            RefreshHostWindow();
            TargetElementPosition = GetLocation(Info.TargetElement);
            UpdateTargetPosition();

            Info.TargetElement.LayoutUpdated += TargetElement_LayoutUpdated;
            
            ListenToContainerLayoutUpdates();
            
            // Clearing _Removed lets a bubble that was removed earlier be added again.
            _Removed = false;
        }

        /// <summary>
        /// LayoutUpdated fires for layout passes anywhere, so a refresh is queued only when the
        /// target's screen location has actually changed.
        /// </summary>
        private void TargetElement_LayoutUpdated(object sender, EventArgs e)
        {
            if (GetLocation(Info.TargetElement) != TargetElementPosition)
            {
                TargetElementPosition = GetLocation(Info.TargetElement);
                UpdateTargetPosition();
                UpdatePosition();
            }
        }

        private void HostWindow_LocationChanged(object sender, EventArgs e)
        {
            UpdatePosition();
        }
        /// <summary>
        /// Detaches from the previous host window first, so repeated calls do not stack handlers.
        /// The host is the target's Window, or else the application's main window. If the target is
        /// null, the previous host is kept and subscribed again.
        /// </summary>
        public void RefreshHostWindow()
        {
            if (HostWindow != null)
            {
                HostWindow.LocationChanged -= HostWindow_LocationChanged;
            }
            if(Info.TargetElement != null)
            {
                HostWindow = Window.GetWindow(Info.TargetElement);
            }
            if(HostWindow == null)
            {
                HostWindow = Application.Current.MainWindow;
            }
            HostWindow.LocationChanged += HostWindow_LocationChanged;
        }
        /// <summary>
        /// Setting _Removed first makes any queued DoPositionUpdate or UpdateArrow do nothing. The
        /// remaining steps detach the mouse, target, waiting and container handlers.
        /// </summary>
        public void RemoveFromCanvas()
        {

            _Removed = true;
            ClearArrow();
            Visibility = System.Windows.Visibility.Collapsed;
            Info.Canvas.Children.Remove(this);

            if (HostWindow != null)
            {
                HostWindow.LocationChanged -= HostWindow_LocationChanged;
            }

            MouseDown -= UserControl_MouseDown;
            MouseMove -= UserControl_MouseMove;
            MouseUp -= UserControl_MouseUp;
            StopWaitingForTargetVisible(Info.TargetElement as FrameworkElement);

            Info.TargetElement.LayoutUpdated -= TargetElement_LayoutUpdated;
          
            StopListeningToContainerLayoutUpdates();
        }

        /// <summary>
        /// Collects the target's Window and every ScrollViewer ancestor, nearest first, and listens
        /// to their layout passes. Each search starts above the element passed in, so the loop
        /// climbs from one ScrollViewer to the next and stops when GetParentOfType returns null.
        /// </summary>
        private void ListenToContainerLayoutUpdates()
        {
            //Window 
            FrameworkElement parent = GetParentOfType<Window>(Info.TargetElement);
            if (parent != null)
            {
                _Containers.Add(parent);
                parent.LayoutUpdated += parent_LayoutUpdated;
            }

            //ScrollViewers
            parent = GetParentOfType<ScrollViewer>(Info.TargetElement);
            while (parent != null)
            {
                _Containers.Add(parent);
                parent.LayoutUpdated += parent_LayoutUpdated;
                parent = GetParentOfType<ScrollViewer>(parent);
            }
        }
        private void StopListeningToContainerLayoutUpdates()
        {
            foreach(FrameworkElement f in _Containers)
            {
                f.LayoutUpdated -= parent_LayoutUpdated;
            }
        }
        /// <summary>
        /// Coalesces container layout passes through a second main-thread PeriodicEventThread. Its
        /// action refreshes TargetPosition, rebuilds _ContainerRects and checks the containers in
        /// _Containers order. The bubble stays eligible only if the target overlaps each container
        /// and the arrow end lies inside it. The first failure sets _OffScreen, hides the visuals
        /// and returns, leaving _ContainerRects partly filled.
        /// </summary>
        private void parent_LayoutUpdated(object sender, EventArgs e)
        {
            if (_ContainerUpdateThread == null)
            {
                _ContainerUpdateThread = new PeriodicEventThread(150, "ContainerUpdateThread", false);
                _ContainerUpdateThread.SetAction(() => {
                    UpdateTargetPosition();
                    Rect targetRect = GetBounds((FrameworkElement)Info.TargetElement);
                    lock (_ContainerLock)
                    {
                        _ContainerRects.Clear();
                        foreach (FrameworkElement f in _Containers)
                        {
                            Rect containerRect = GetBounds(f);
                            _ContainerRects.Add(containerRect);

                            //If the target intersects this container, we want to show it. Otherwise hide it and stop checking
                            if (targetRect.IntersectsWith(containerRect))
                            {
                                // Clearing _OffScreen before queuing the refresh lets
                                // DoPositionUpdate pass its ShouldBeVisible check.
                                _OffScreen = false;
                                UpdatePosition();
                            }
                            else
                            {
                                _OffScreen = true;
                                HideVisuals();
                                return;
                            }

                            //If the arrow end point is outside the container, don't show the arrow or anything else
                            //But keep checking in case this container layout causes the target position to change relative to this container
                            if (!containerRect.Contains(TargetPosition))
                            {
                                _OffScreen = true;
                                HideVisuals();
                                return;
                            }
                        }
                    }
                });
                _ContainerUpdateThread.ExecuteOnMainThread = true;
            }
            _ContainerUpdateThread.TriggerAction();
        }
        private bool CheckPointInParents(Point p)
        {
            lock (_ContainerLock)
            {
                foreach (Rect r in _ContainerRects)
                {

                }
            }
            return true;
        }
        /// <summary>
        /// Only hides the visuals; the caller sets the flag that keeps later refreshes from showing
        /// them again.
        /// </summary>
        private void HideVisuals()
        {
            Visibility = System.Windows.Visibility.Collapsed;
            ClearArrow();
        }
        /// <summary>
        /// Walks up the visual tree starting from obj's parent and returns the nearest ancestor of
        /// type T, so obj itself is never returned. When no ancestor matches, the loop ends on an
        /// element that is not a T, and the final as-cast yields null.
        /// </summary>
        private T GetParentOfType<T>(DependencyObject obj) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            if (parent == null)
                return null;
            DependencyObject oldParent = parent;
            while (!(parent is T))
            {
                oldParent = parent;
                parent = VisualTreeHelper.GetParent(parent);
                if(parent == null)
                {
                    //If no parent, we want to return the element that was closest, instead of just null
                    parent = oldParent;
                    break;
                }
            }
            return parent as T;
        }
        /// <summary>
        /// Finds the arrow's start. The line from the bubble's centre to TargetPosition is
        /// intersected with the four edges of the bubble's rectangle, inset by 5 on each side when
        /// both sides exceed 10, and the crossing nearest the target wins. The containment test
        /// uses the rectangle grown by 1, so crossings that fall exactly on an edge survive
        /// rounding. Example: a bubble at (0,0) sized 110x60 with the target at (255,30) gives the
        /// inset (5,5,100,50). The line y=30 meets the side edges at (5,30) and (105,30), and
        /// (105,30) is chosen.
        /// </summary>
        private void UpdateClosestCorner()
        {
            Point start = Position;
            FrameworkElement end = this;

            BasicLine l = new BasicLine(new Point(start.X + end.ActualWidth/2, start.Y + end.ActualHeight/2), TargetPosition);
            Rect r;

            if (end.ActualWidth > 10 && end.ActualHeight > 10)
            {
                r = new Rect(start.X + 5, start.Y + 5, end.ActualWidth - 10, end.ActualHeight - 10);
            }
            else
            {
                r = new Rect(start.X, start.Y, end.ActualWidth, end.ActualHeight);
            }

            List<BasicLine> els = new List<BasicLine>();
            els.Add(new BasicLine(r.TopLeft, r.TopRight));
            els.Add(new BasicLine(r.TopRight, r.BottomRight));
            els.Add(new BasicLine(r.BottomRight, r.BottomLeft));
            els.Add(new BasicLine(r.BottomLeft, r.TopLeft));
            r = new Rect(r.Left - 1, r.Top - 1, r.Width + 2, r.Height + 2);
            Point closest = BasicLine.NoIntersection;
            double closestDistance = Double.MaxValue;
            foreach(BasicLine el in els)
            {
                Point intersect = l.Intersection(el);
                if (intersect != BasicLine.NoIntersection && r.Contains(intersect))
                {
                    double d = Distance(intersect, TargetPosition);
                    if(d < closestDistance)
                    {
                        closest = intersect;
                        closestDistance = d;
                    }
                }
            }
            // With no crossing, for instance when the target equals the centre so every
            // determinant is 0, the previous ClosestCorner is kept.
            if(closest != BasicLine.NoIntersection)
            {
                ClosestCorner = closest;
            }
        }
        /// <summary>
        /// Sets TargetPosition to the target's centre, then clips the line from ClosestCorner to
        /// that centre against the target's bounds, inset by 5 when both sides exceed 10. It takes
        /// the crossing nearest ClosestCorner, so the arrow stops on the near side of the target;
        /// if nothing qualifies, the centre is kept.
        /// </summary>
        private void UpdateTargetPosition()
        {
            Point loc = GetLocation(Info.TargetElement);
            FrameworkElement end = Info.TargetElement as FrameworkElement;


                
            TargetPosition = new Point(loc.X + end.ActualWidth / 2, loc.Y + end.ActualHeight / 2);

            //Cut the line at the boundary of the target's rect, closest to the corner
            BasicLine l = new BasicLine(ClosestCorner, TargetPosition);

            Rect r = GetBounds(end);

            if(r.Width > 10 && r.Height > 10)
            {
                r = new Rect(r.X+5, r.Y+5, r.Width-10, r.Height-10);
            }
            
                

            List<BasicLine> els = new List<BasicLine>();
            els.Add(new BasicLine(r.TopLeft, r.TopRight));
            els.Add(new BasicLine(r.TopRight, r.BottomRight));
            els.Add(new BasicLine(r.BottomRight, r.BottomLeft));
            els.Add(new BasicLine(r.BottomLeft, r.TopLeft));
            r = new Rect(r.Left - 1, r.Top - 1, r.Width + 2, r.Height + 2);
            Point closest = BasicLine.NoIntersection;
            double closestDistance = Double.MaxValue;
            foreach (BasicLine el in els)
            {
                Point intersect = l.Intersection(el);
                if (intersect != BasicLine.NoIntersection && r.Contains(intersect))
                {
                    double d = Distance(intersect, ClosestCorner);
                    if (d < closestDistance)
                    {
                        closest = intersect;
                        closestDistance = d;
                    }
                }
            }
            if (closest != BasicLine.NoIntersection)
            {
                TargetPosition = closest;
            }

        }

        /// <summary>
        /// The element's rectangle in the same 96-DPI screen units that GetLocation returns.
        /// </summary>
        private Rect GetBounds(FrameworkElement element)
        {
            Point loc = GetLocation(element);
            return new Rect(loc.X, loc.Y, element.ActualWidth, element.ActualHeight);
        }
        /// <summary>
        /// PointToScreen returns device pixels, and dividing by the composition target's scale
        /// converts them to 96-DPI units. At 150% scaling, M11 is 1.5 and widthDPI is 144, so a
        /// screen x of 300 becomes 200. Any exception, such as for an element with no presentation
        /// source, leaves the result at (0,0).
        /// </summary>
        private Point GetLocation(UIElement targetElement)
        {
            Point p = new Point(0, 0);
            try
            {
                var presentationSource = PresentationSource.FromVisual(targetElement);
                p = targetElement.PointToScreen(new Point(0d, 0d));
                double widthDPI = 96 * presentationSource.CompositionTarget.TransformToDevice.M11;
                double heightDPI = 96 * presentationSource.CompositionTarget.TransformToDevice.M22;
                p = new Point(p.X * 96/widthDPI, p.Y*96/heightDPI);
            }
            catch { }
            return p;
        }
        /// <summary>
        /// Euclidean distance, used to rank the edge crossings.
        /// </summary>
        private double Distance(Point a, Point b)
        {
            double xdif = (a.X - b.X);
            double xsq = xdif * xdif;
            double ydif = (a.Y - b.Y);
            ydif *= ydif;
            return Math.Sqrt(xsq + ydif);
        }

        private bool _MouseDown;
        private Point _DragStartPoint;
        private Point _LastTickPoint;
        private Point _Offset;
        /// <summary>
        /// _Offset is the grab point inside the bubble, so _LastTickPoint holds where the bubble's
        /// top-left would be under the cursor. Capturing the mouse keeps move and up events
        /// arriving after the cursor leaves the bubble.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CaptureMouse();
            _DragStartPoint = _LastTickPoint = e.GetPosition(Info.Canvas);
            Point mouseLocation = e.GetPosition(this);
            Point position = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
            _Offset = mouseLocation;
            _LastTickPoint.Y -= _Offset.Y;
            _LastTickPoint.X -= _Offset.X;
            _MouseDown = true;
        }

        /// <summary>
        /// Each move adds the change in that implied top-left to Info.XOffset and Info.YOffset and
        /// queues a refresh, so the drag is stored relative to the target. With _Offset (20,10), a
        /// press at (120,110) and a move to (130,105), XOffset grows by 10 and YOffset shrinks by
        /// 5.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (_MouseDown)
            {
                Point p = e.GetPosition(Info.Canvas);
                p.Y -= _Offset.Y;
                p.X -= _Offset.X;
                double xdif = _LastTickPoint.X - p.X;
                double ydif = _LastTickPoint.Y - p.Y;
                Info.XOffset -= xdif;
                Info.YOffset -= ydif;
                _LastTickPoint = p;
                UpdatePosition();
            }
        }

        /// <summary>
        /// Ends the drag; the accumulated offsets stay in Info.
        /// </summary>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _MouseDown = false;
            ReleaseMouseCapture();
        }

    }
}
