/*
 * A draggable trigger-level marker that reports how far the pointer has moved vertically since the
 * press, in MainCanvas pixels, rather than reporting a level value. A left press goes through
 * StartDrag, which captures the mouse, saves the cursor point and Value, and raises
 * ValueChangeStarted. Each tracked move raises ValueChanged with the Y distance from the press
 * point. Release drops capture and raises ValueChangeCompleted with Value. Tracking ends when
 * capture is lost, and ReleaseMouseCapture itself causes that loss, so MainCanvas must be set
 * before any drag because every point is measured against it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Interaction logic for TriggerLevel.xaml
    /// </summary>
    public partial class TriggerLevel : UserControl, IMarginWidget
    {
        /// <summary>
        /// Axis the current drag acts on; null means no axis has been chosen yet, and the first
        /// moves then pick one. It is written through DragOrientation so that the cursor shape
        /// stays in step with it.
        /// </summary>
        Orientation? mDragOrientation;   // null==undefined
        #region DependencyProperties
        /// <summary>
        /// Registered without metadata, so the label text is null until something sets it.
        /// </summary>
        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register("LabelText", typeof(string), typeof(TriggerLevel));

        public static readonly DependencyProperty DisplayModeProperty =
            DependencyProperty.Register("DisplayMode", typeof(MarginWidgetDisplayModeEnum), typeof(TriggerLevel));
        #endregion

        #region IMarginWidget implementation
        /// <summary>
        /// Exposes the control itself to code that handles it through IMarginWidget.
        /// </summary>
        public FrameworkElement Element { get { return this; } }

        public event EventHandler ValueChangeStarted;
        /// <summary>
        /// Raised during a vertical drag with the pointer's pixel distance from the press point,
        /// not with a new level value.
        /// </summary>
        public event EventHandler<TriggerLevelChangedCanvasValueEventArgs> ValueChanged;
        public event EventHandler<TriggerLevelChangedEventArgs> ValueChangeCompleted;

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }
        #endregion

        /// <summary>
        /// True from a successful capture in StartDrag until capture is lost; the move and release
        /// handlers do nothing while it is false.
        /// </summary>
        private bool MouseTrackingActive { get; set; }
        private Point CursorAtMouseDown { get; set; }

        public ChartObject ParentChartObject { get; set; }

        /// <summary>
        /// This class does not assign Value itself, so the value reported on completion is whatever
        /// other code has stored here.
        /// </summary>
        public double Value { get; set; }
        /// <summary>
        /// Copy of Value taken at the start of each successful drag; it is not updated while the
        /// drag goes on.
        /// </summary>
        public double ValueAtMouseDown { get; set; }

        private Orientation? DragOrientation
        {
            get { return mDragOrientation; }
            set
            {
                // Setting the axis also changes the cursor: four-way arrows while undecided,
                // left-right for horizontal, and up-down for vertical.
                if (value == null)
                {
                    Cursor = Cursors.SizeAll;
                }
                else
                {
                    if (value == Orientation.Horizontal)
                        Cursor = Cursors.SizeWE;
                    else
                        Cursor = Cursors.SizeNS;
                }
                mDragOrientation = value;
            }
        }

        public MarginWidgetDisplayModeEnum DisplayMode
        {
            get { return (MarginWidgetDisplayModeEnum)GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TriggerLevel"/> class.
        /// </summary>
        public TriggerLevel()
        {
            InitializeComponent();
            this.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.MouseMove += OnMouseMove;
            this.LostMouseCapture += OnLostMouseCapture;

            // Drags start locked to the vertical axis, so moves raise ValueChanged at once and
            // skip the 5-pixel axis detection.
            DragOrientation = Orientation.Vertical;

            ChangeSkin();
        }

        private void ChangeSkin()
        {

        }

        /// <summary>
        /// Called when [mouse left button down].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled is set even when capture fails, so the press does not bubble on to parent
            // elements.
            StartDrag(e);
            e.Handled = true;
        }

        public void StartDrag(MouseButtonEventArgs e)
        {
            // If CaptureMouse fails, nothing is recorded and no event is raised, so the later move
            // and release handlers stay idle.
            if (this.CaptureMouse())
            {
                this.MouseTrackingActive = true;
                // The press point is taken in MainCanvas coordinates, the same space the move
                // handler uses, so their difference is an offset in canvas pixels.
                this.CursorAtMouseDown = e.GetPosition(MainCanvas);
                this.ValueAtMouseDown = this.Value;
                
                if (ValueChangeStarted != null)
                {
                    ValueChangeStarted(this, EventArgs.Empty);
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

                // While no axis is chosen, the pointer must move more than 5 pixels from the press
                // before one is picked, and horizontal wins only if |dx| exceeds |dy| by more than
                // 2. For example, dx 6 and dy 3 give a length of 6.7, and 6 > 5, so the axis is
                // horizontal; dx 4 and dy 3 give a length of exactly 5, so the axis stays
                // undecided.
                if (DragOrientation == null)
                {
                    var diff = this.CursorAtMouseDown - cursorPos;
                    if (diff.Length > 5)
                    {
                        DragOrientation = (Math.Abs(diff.X) > Math.Abs(diff.Y) + 2) ? Orientation.Horizontal : Orientation.Vertical;
                    }
                }
                else
                {
                    // A horizontal drag is marked handled here but raises no event, because this
                    // marker only reports vertical movement.
                    if (DragOrientation == Orientation.Vertical)
                        OnDragVertical(e);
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
                // Tracking is not cleared here; ReleaseMouseCapture raises LostMouseCapture, and
                // that handler resets the flag.
                this.ReleaseMouseCapture();

                if (ValueChangeCompleted != null)
                {
                    // Reports Value, which this class does not change during the drag.
                    ValueChangeCompleted(this, new TriggerLevelChangedEventArgs(this.Value));
                }
            }
        }

        /// <summary>
        /// Called when [lost mouse capture].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // Also ends tracking when capture is taken away without a button release; in that case
            // no completed event is raised.
            if (this.MouseTrackingActive)
            {
                MouseTrackingActive = false;
            }
        }

        /// <summary>
        /// Canvas that press and move positions are measured against; it must be set before a drag
        /// so that the offsets are in that canvas's space.
        /// </summary>
        public Canvas MainCanvas { get; set; }
        /// <summary>
        /// Top position of the TriggerLevel within the MainCanvas
        /// </summary>
        public double Position 
        { 
            get 
            {
                // Uses the Canvas.Top attached property, which places the marker only when its
                // parent is a Canvas.
                return Canvas.GetTop(this);
            } 
            set 
            {
                Canvas.SetTop(this, value);
            } 
        }

        private void OnDragVertical(MouseEventArgs e)
        {
            var cursorPos = e.GetPosition(MainCanvas);

            // Y grows downward in WPF, so dragging up gives a negative offset. For example, a
            // press at Y 120 with the pointer now at Y 100 yields -20.
            if (ValueChanged != null)
                ValueChanged(this, new TriggerLevelChangedCanvasValueEventArgs(cursorPos.Y - CursorAtMouseDown.Y));
        }
    }

    

    /// <summary>
    /// Carries the vertical pixel distance from the drag's press point, not a level value.
    /// </summary>
    public class TriggerLevelChangedCanvasValueEventArgs : EventArgs
    {
        public double CanvasOffset { get; private set; }

        public TriggerLevelChangedCanvasValueEventArgs(double canvasOffset)
        {
            this.CanvasOffset = canvasOffset;
        }
    }
}
