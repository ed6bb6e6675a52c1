using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Interaction logic for TimeOffset.xaml
    /// </summary>
    public partial class TimeOffset : UserControl
    {
        /// <summary>
        /// Drag axis. Null means undecided, and the axis would then be chosen on the first move
        /// past 5 units. The constructor fixes it to horizontal.
        /// </summary>
        Orientation? _DragOrientation;   // null==undefined
        #region DependencyProperties
        public static readonly DependencyProperty DisplayModeProperty =
            DependencyProperty.Register("DisplayMode", typeof(MarginWidgetDisplayModeEnum), typeof(TimeOffset));

        public MarginWidgetDisplayModeEnum DisplayMode
        {
            get { return (MarginWidgetDisplayModeEnum)GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(TimeOffset));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion

        /// <summary>
        /// A plain CLR event raised on mouse down with Value as it was when the drag began. Unlike
        /// the two routed events below, it does not bubble.
        /// </summary>
        public event EventHandler<TimeOffsetChangedEventArgs> ValueChangeStarted;

        #region  TimeOffset routed event interface
        /// <summary>
        /// The TimeOffset RoutedEvent. Reports the horizontal TimeOffset, in pixels, of the thumb.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimeOffset));

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }
        /// <summary>
        /// The TimeOffset RoutedEvent. Reports when dragging stops.
        /// </summary>
        public static readonly RoutedEvent ValueChangeCompletedEvent = EventManager.RegisterRoutedEvent(
            "ValueChangeComplete", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimeOffset));

        public event RoutedEventHandler ValueChangeCompleted
        {
            add { AddHandler(ValueChangeCompletedEvent, value); }
            remove { RemoveHandler(ValueChangeCompletedEvent, value); }
        }
        #endregion

        private bool MouseTrackingActive { get; set; }
        private Point CursorAtMouseDown { get; set; }
        public double ValueAtMouseDown { get; set; }

        public Canvas MainCanvas { get; set; }

        /// <summary>
        /// Left position of the TimeOffset within the MainCanvas
        /// </summary>
        public double Position
        {
            get
            {
                // Canvas.GetLeft returns NaN until a left is set, so read Position only after the
                // control has been placed on MainCanvas.
                return Canvas.GetLeft(this);
            }
            set
            {
                Canvas.SetLeft(this, value);
            }
        }

        public double ValueLong { get; set; } = 0;
        public double ValueLongAtMouseDown { get; set; } = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeOffset"/> class.
        /// </summary>
        public TimeOffset()
        {
            InitializeComponent();
            this.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.MouseMove += OnMouseMove;
            this.LostMouseCapture += OnLostMouseCapture;

            SetDragOrientation(Orientation.Horizontal);
        }

        /// <summary>
        /// Sets the drag orientation.
        /// </summary>
        /// <param name="orientation">The orientation.</param>
        private void SetDragOrientation(Orientation? orientation)
        {
            // Setting the axis also sets the cursor: SizeAll while undecided, SizeWE for
            // horizontal, SizeNS for vertical.
            if (orientation == null)
            {
                Cursor = Cursors.SizeAll;
            }
            else
            {
                if (orientation == Orientation.Horizontal)
                    Cursor = Cursors.SizeWE;
                else
                    Cursor = Cursors.SizeNS;
            }

            this._DragOrientation = orientation;
        }

        /// <summary>
        /// Called when [mouse left button down].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // If capture fails, no drag starts and the press is left unhandled, so it keeps
            // routing.
            if (this.CaptureMouse())
            {
                this.MouseTrackingActive = true;
                // Press and move positions are both measured against MainCanvas, so it must be set
                // before a drag and must not change during one.
                this.CursorAtMouseDown = e.GetPosition(MainCanvas);
                
                // These snapshots keep the starting values available for the rest of the drag.
                this.ValueAtMouseDown = this.Value;
                this.ValueLongAtMouseDown = this.ValueLong;
                e.Handled = true;

                if(ValueChangeStarted != null)
                {
                    ValueChangeStarted.Invoke(this, new TimeOffsetChangedEventArgs(Value));
                }
            }
        }

        /// <summary>
        /// Called when [mouse move].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this.MouseTrackingActive)
            {
                var cursorPos = e.GetPosition(MainCanvas);

                // The axis is picked once travel passes 5 units, and horizontal needs |dx| to
                // exceed |dy| by more than 2. Example: (4,3) has length 5 and stays undecided;
                // (5,3) becomes vertical because 5 is not above 3+2.
                if (_DragOrientation == null)
                {
                    var diff = this.CursorAtMouseDown - cursorPos;
                    if (diff.Length > 5)
                    {
                        SetDragOrientation((Math.Abs(diff.X) > Math.Abs(diff.Y) + 2) ? Orientation.Horizontal : Orientation.Vertical);
                    }
                }
                else
                {
                    // Only horizontal drags report. A vertical drag is swallowed without raising
                    // anything.
                    if (_DragOrientation == Orientation.Horizontal)
                        OnDragHorizontal(e);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when [mouse left button up].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.MouseTrackingActive)
            {
                // Releasing capture raises LostMouseCapture, which clears tracking. The completion
                // carries Value, which dragging never writes, so it reflects only what listeners
                // set during the drag.
                this.ReleaseMouseCapture();
                RaiseEvent(new TimeOffsetRoutedEventArgs(ValueChangeCompletedEvent, this.Value));
            }
        }

        /// <summary>
        /// Called when [lost mouse capture].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // This is the only place tracking ends. If capture is lost without a button release,
            // ValueChangeCompleted is never raised.
            if (this.MouseTrackingActive)
            {
                MouseTrackingActive = false;
            }
        }

        /// <summary>
        /// Called when [drag horizontal].
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void OnDragHorizontal(MouseEventArgs e)
        {
            var cursorPos = e.GetPosition(MainCanvas);
            // The offset is cumulative from the press point, not per move: moving right 10 pixels
            // and then 5 more reports 10, then 15. The control does not move itself.
            RaiseEvent(new TimeOffsetRoutedEventArgs(ValueChangedEvent, cursorPos.X - CursorAtMouseDown.X));
        }
    }

    /// <summary>
    /// Each constructor fills only one property and the other stays 0. A long argument selects the
    /// second overload and leaves Offset at 0.
    /// </summary>
    public class TimeOffsetRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets the Offset.
        /// </summary>
        public double Offset { get; private set; }

        public double OffsetLong { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeOffsetRoutedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="offset">The offset.</param>
        public TimeOffsetRoutedEventArgs(RoutedEvent routedEvent, double offset) : base(routedEvent)
        {
            this.Offset = offset;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeOffsetRoutedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="offsetLong">The offset.</param>
        public TimeOffsetRoutedEventArgs(RoutedEvent routedEvent, long offsetLong) : base(routedEvent)
        {
            this.OffsetLong = offsetLong;
        }
    }

    /// <summary>
    /// TimeOffsetChangedEventArgs
    /// </summary>
    public class TimeOffsetChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the Offset.
        /// </summary>
        public double Offset { get; private set; }

        /// <summary>
        /// Set only by the long overload. The double overload leaves it at 0.
        /// </summary>
        public double OffsetLong { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeOffsetChangedEventArgs"/> class.
        /// </summary>
        /// <param name="offset">The offset.</param>
        public TimeOffsetChangedEventArgs(double offset)
        {
            this.Offset = offset;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeOffsetChangedEventArgs"/> class.
        /// </summary>
        /// <param name="offsetLong">The offset.</param>
        public TimeOffsetChangedEventArgs(long offsetLong) 
        {
            this.OffsetLong = offsetLong;
        }
    }

    
}
