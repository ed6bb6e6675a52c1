/*
 * Turns mouse drags on a thin handle into changes of BoundHeight or BoundWidth, kept between
 * MinBoundary and MaxBoundary, for the host to apply to the region being resized. On mouse down
 * the control captures the mouse and records the pointer position relative to its outermost
 * input-element ancestor. Each mouse move then applies only the movement since the previous event
 * and resets that position. The IsUp, IsDown and IsLeftDrag flags, checked in that order, choose
 * which bound changes and in which direction. Enter, leave, down and up switch the cursor and the
 * visual state of every child in SplitterPanel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for CustomGridSplitter.xaml
    /// </summary>
    public partial class CustomGridSplitter : UserControl
    {
        /// <summary>
        /// Set on mouse down and cleared on mouse up; mouse moves are ignored while it is false.
        /// </summary>
        private bool dragInProgress;
        /// <summary>
        /// Last pointer position relative to referenceElement; it is rewritten after every applied
        /// move so each move adds only its own delta.
        /// </summary>
        private Point referencePosition;
        /// <summary>
        /// Topmost IInputElement ancestor, chosen on mouse down instead of the splitter itself,
        /// whose own position can shift as the bound size changes.
        /// </summary>
        private IInputElement referenceElement;

        /// <summary>
        /// Registered under the name IsUp, and that name is the one bindings and styles must use.
        /// </summary>
        public static readonly DependencyProperty IsUpDownProperty =
        DependencyProperty.Register("IsUp", typeof(bool), typeof(CustomGridSplitter), new UIPropertyMetadata(false));

        /// <summary>
        /// When true, BoundHeight grows as the pointer moves up; it takes precedence over IsDown
        /// and IsLeftDrag.
        /// </summary>
        public bool IsUp
        {
            get { return (bool)GetValue(IsUpDownProperty); }
            set { SetValue(IsUpDownProperty, value); }
        }

        public static readonly DependencyProperty IsDownProperty =
        DependencyProperty.Register("IsDown", typeof(bool), typeof(CustomGridSplitter), new UIPropertyMetadata(false));

        /// <summary>
        /// When true and IsUp is false, BoundHeight grows as the pointer moves down.
        /// </summary>
        public bool IsDown
        {
            get { return (bool)GetValue(IsDownProperty); }
            set { SetValue(IsDownProperty, value); }
        }

        public static readonly DependencyProperty IsLeftDragProperty =
        DependencyProperty.Register("IsLeftDrag", typeof(bool), typeof(CustomGridSplitter), new UIPropertyMetadata(false));

        /// <summary>
        /// When true and both vertical flags are false, BoundWidth grows as the pointer moves left;
        /// with all three flags false, BoundWidth grows as it moves right.
        /// </summary>
        public bool IsLeftDrag
        {
            get { return (bool)GetValue(IsLeftDragProperty); }
            set { SetValue(IsLeftDragProperty, value); }
        }

        public static readonly DependencyProperty BoundWidthProperty =
        DependencyProperty.Register("BoundWidth", typeof(double), typeof(CustomGridSplitter), new UIPropertyMetadata(Convert.ToDouble(0)));

        /// <summary>
        /// Each move adds its delta to the current value, so this starts at 0 unless it is set or
        /// bound to the region's real size.
        /// </summary>
        public double BoundWidth
        {
            get { return (double)GetValue(BoundWidthProperty); }
            set { SetValue(BoundWidthProperty, value); }
        }

        public static readonly DependencyProperty BoundHeightProperty =
        DependencyProperty.Register("BoundHeight", typeof(double), typeof(CustomGridSplitter), new UIPropertyMetadata(Convert.ToDouble(0)));

        public double BoundHeight
        {
            get { return (double)GetValue(BoundHeightProperty); }
            set { SetValue(BoundHeightProperty, value); }
        }

        /// <summary>
        /// Lower clamp for whichever bound is being changed, default 50; the int is widened to
        /// double for the comparison.
        /// </summary>
        public static readonly DependencyProperty MinBoundaryProperty =
        DependencyProperty.Register("MinBoundary", typeof(int), typeof(CustomGridSplitter), new UIPropertyMetadata(50));

        public int MinBoundary
        {
            get { return (int)GetValue(MinBoundaryProperty); }
            set { SetValue(MinBoundaryProperty, value); }
        }

        /// <summary>
        /// Upper clamp, default int.MaxValue, so by default only the lower clamp limits a drag.
        /// </summary>
        public static readonly DependencyProperty MaxBoundaryProperty =
        DependencyProperty.Register("MaxBoundary", typeof(int), typeof(CustomGridSplitter), new UIPropertyMetadata(int.MaxValue));

        public int MaxBoundary
        {
            get { return (int)GetValue(MaxBoundaryProperty); }
            set { SetValue(MaxBoundaryProperty, value); }
        }

        public CustomGridSplitter()
        {
            InitializeComponent();

            // Orientation is applied on Loaded so that IsUp and IsDown values from XAML or
            // bindings are already set.
            this.Loaded += new RoutedEventHandler(CustomGridSplitter_Loaded);
        }

        private void CustomGridSplitter_Loaded(object sender, RoutedEventArgs e)
        {
            SetOrientation();
        }

        /// <summary>
        /// Public so the host can reapply the layout if the direction flags change after loading;
        /// each branch sets only one alignment and leaves the other untouched.
        /// </summary>
        public void SetOrientation()
        {
            if (IsUp || IsDown) {
                SplitterPanel.Orientation = Orientation.Horizontal;
                SplitterPanel.HorizontalAlignment = HorizontalAlignment.Center;
            } else {
                SplitterPanel.Orientation = Orientation.Vertical;
                SplitterPanel.VerticalAlignment = VerticalAlignment.Center;
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps move and up events coming here when a fast drag leaves the thin
            // handle.
            this.CaptureMouse();

            //Use the outermost input element in the visual tree as reference.
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            // Each IInputElement found overwrites the previous one, so the loop ends on the
            // topmost; if none is found, referenceElement keeps its earlier value.
            while (parent != null) {
                if (parent is IInputElement) {
                    referenceElement = parent as IInputElement;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            referencePosition = e.GetPosition(referenceElement);
            dragInProgress = true;

            // Every child of SplitterPanel must be a Control, or this cast throws; the same holds
            // for the other loops over these children.
            foreach (Control item in SplitterPanel.Children) {
                VisualStateManager.GoToState(item, "Pressed", true);
            }
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.ReleaseMouseCapture(); // IMPORTANT: Release mouse-capture after the operation is completed.
            if (dragInProgress)
                dragInProgress = false; // Cancel drag operation.

            ClearVisualStates();
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Both deltas are positive when the pointer has moved up or left since the last event.
            if (dragInProgress) {
                // vertical Drag
                double gapHeight = referencePosition.Y - e.GetPosition(referenceElement).Y;
                // horizontal drag
                double gapWidth = referencePosition.X - e.GetPosition(referenceElement).X;

                var result = new Point((gapWidth), (gapHeight));

                if (result.X != double.NaN && result.Y != double.NaN) {
                    double newValue;

                    // Example: BoundHeight 200 and the pointer rising from Y 300 to 280 gives
                    // result.Y 20 and a new height of 220.
                    if (IsUp) {
                        newValue = BoundHeight + result.Y;

                        if (newValue < MinBoundary)
                            newValue = MinBoundary;
                        if (newValue > MaxBoundary)
                            newValue = MaxBoundary;

                        BoundHeight = newValue;
                    } else if (IsDown) {
                        // The same 20-pixel rise here gives 180, so dragging down grows the
                        // height; a result below MinBoundary is raised to it.
                        newValue = BoundHeight - result.Y;

                        if (newValue < MinBoundary)
                            newValue = MinBoundary;
                        if (newValue > MaxBoundary)
                            newValue = MaxBoundary;

                        BoundHeight = newValue;
                    } else if (IsLeftDrag) {
                        newValue = BoundWidth + result.X;

                        if (newValue < MinBoundary)
                            newValue = MinBoundary;
                        if (newValue > MaxBoundary)
                            newValue = MaxBoundary;

                        BoundWidth = newValue;
                    } else {
                        // Pointer moving right from X 100 to 130 gives result.X -30, so BoundWidth
                        // grows by 30.
                        newValue = BoundWidth - result.X;

                        if (newValue < MinBoundary)
                            newValue = MinBoundary;
                        if (newValue > MaxBoundary)
                            newValue = MaxBoundary;

                        BoundWidth = newValue;
                    }

                    // Rebasing makes the next event measure only new movement; without it the
                    // whole offset since mouse down would be added again on every event.
                    referencePosition = e.GetPosition(referenceElement);
                }
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // The cursor shows the resize axis: north-south for vertical modes and west-east
            // otherwise.
            if (IsUp || IsDown)
                this.Cursor = Cursors.SizeNS;
            else
                this.Cursor = Cursors.SizeWE;

            foreach (Control item in SplitterPanel.Children) {
                VisualStateManager.GoToState(item, "MouseOver", true);
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // A null cursor lets the inherited cursor apply again.
            this.Cursor = null;
            ClearVisualStates();
        }

        /// <summary>
        /// Public, and also called on mouse up and mouse leave, so a release over the control still
        /// shows Normal.
        /// </summary>
        public void ClearVisualStates()
        {
            foreach (Control item in SplitterPanel.Children) {
                VisualStateManager.GoToState(item, "Normal", true);
            }
        }
    }
}
