/*
 * A draggable vertical-offset marker tied to one chart object that reports how far the pointer has
 * moved vertically from the press point, in the parent element's pixels. A press of any mouse
 * button goes through StartDrag, which captures the mouse, records the press point and Value, and
 * raises ValueChangeStarted. Tracked moves raise ValueChanged with the Y delta, and the first of
 * them also raises MoveVisualToTop. Release raises ValueChangeCompleted and, if nothing moved,
 * MoveVisualToBottom. Value is kept in a private field behind a filter that ignores magnitudes
 * outside 1e-13 to 1e13, and the event arguments carry RelatedChartObject.
 */
using Keysight.BenchVue.Common.ChartControl.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Interaction logic for VerticalOffset.xaml
    /// </summary>
    public partial class VerticalOffset : UserControl
    {
        /// <summary>
        /// Axis the current drag acts on; null means no axis has been chosen yet. It is written
        /// through DragOrientation so that the cursor shape follows it.
        /// </summary>
        Orientation? mDragOrientation;   // null==undefined
        /// <summary>
        /// Backing store for Value, written only by SetVerticalOffset, so it keeps its last
        /// accepted number when a new one is rejected.
        /// </summary>
        double offsetValue = 0.0;
        public VerticalOffsetViewModel viewModel;
        /// <summary>
        /// False from each mouse press until the first tracked move; it decides between raising
        /// MoveVisualToTop on that move and MoveVisualToBottom on release.
        /// </summary>
        bool hasMoved;
        #region DependencyProperties
        public static readonly DependencyProperty TraceNameProperty =
           DependencyProperty.Register("TraceName", typeof(string), typeof(VerticalOffset));

        public string TraceName
        {
            get { return (string)GetValue(TraceNameProperty); }
            set { SetValue(TraceNameProperty, value); }
        }

        public static readonly DependencyProperty DisplayModeProperty =
            DependencyProperty.Register("DisplayMode", typeof(MarginWidgetDisplayMode), typeof(VerticalOffset));

        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register("LabelText", typeof(string), typeof(VerticalOffset));

        /// <summary>
        /// Backs Label2Text; the CLR property name differs from the registered name
        /// CustomLabelText, which is the name that bindings and styles use.
        /// </summary>
        public static readonly DependencyProperty CustomLabelTextProperty =
            DependencyProperty.Register("CustomLabelText", typeof(string), typeof(VerticalOffset));

        public static readonly DependencyProperty GroundVisibilityProperty =
            DependencyProperty.Register("GroundVisibility", typeof(Visibility), typeof(VerticalOffset));

        public static readonly DependencyProperty LabelFontWeightProperty =
           DependencyProperty.Register("LabelFontWeight", typeof(FontWeight), typeof(VerticalOffset), new PropertyMetadata(FontWeights.Bold));

        public static readonly DependencyProperty LabelFontSizeProperty =
            DependencyProperty.Register("LabelFontSize", typeof(double), typeof(VerticalOffset), new PropertyMetadata(15.0));

        public static readonly DependencyProperty LeftMarginProperty =
            DependencyProperty.Register("LeftMargin", typeof(Thickness), typeof(VerticalOffset));

        public static readonly DependencyProperty IconLeftMarginProperty =
            DependencyProperty.Register("IconLeftMargin", typeof(Thickness), typeof(VerticalOffset));

        public static readonly DependencyProperty CustomLabelMarginProperty =
            DependencyProperty.Register("CustomLabelMargin", typeof(double), typeof(VerticalOffset));

        #endregion

        public event EventHandler<VerticalOffsetChangedEventArgs> ValueChangeStarted;
        public event EventHandler<VerticalOffsetChangedCanvasOffsetEventArgs> ValueChanged;
        public event EventHandler<VerticalOffsetChangedEventArgs> ValueChangeCompleted;
        /// <summary>
        /// Raised with a null sender and null arguments, so handlers cannot use either one to
        /// identify the marker.
        /// </summary>
        public event EventHandler<VerticalOffsetChangedEventArgs> CustomLabelTextChanged;


        public MarginWidgetDisplayMode DisplayMode
        {
            get { return (MarginWidgetDisplayMode)GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }            
        }

        //
        // Summary:
        //     Gets or sets the bold value of the font.
        //
        // Returns:
        //     A System.Windows.FontWeight value. The default value is the System.Windows.FontWeights.Bold
        //     value.
        public FontWeight LabelFontWeight
        {
            get { return (FontWeight)GetValue(LabelFontWeightProperty); }
            set {SetValue(LabelFontWeightProperty, value);}            
        }

         
        //
        // Summary:
        //     Gets or sets the size (height) of the font.
        //
        // Returns:
        //     A System.Double value. The default value is 15.
        public double LabelFontSize
        {
            get { return (double)GetValue(LabelFontSizeProperty); }
            set { SetValue(LabelFontSizeProperty, value); }
        }


        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public string Label2Text
        {
            get { return (string)GetValue(CustomLabelTextProperty); }
            set 
            { 
                SetValue(CustomLabelTextProperty, value);

                // This event fires only when the Label2Text setter runs, and it fires even if the
                // value did not change; bindings and styles that set CustomLabelTextProperty
                // directly bypass the setter and raise nothing.
                if (CustomLabelTextChanged != null)
                {
                    CustomLabelTextChanged(null, null);
                }
            }
        }
 
        public Visibility GroundVisibility
        {
            get { return (Visibility)GetValue(GroundVisibilityProperty); }
            set { SetValue(GroundVisibilityProperty, value); }
        }

        public Thickness LeftMargin
        {
            get { return (Thickness)GetValue(LeftMarginProperty); }
            set { SetValue(LeftMarginProperty, value); }
        }

        public Thickness IconLeftMargin
        {
            get { return (Thickness)GetValue(IconLeftMarginProperty); }
            set { SetValue(IconLeftMarginProperty, value); }
        }

        public double CustomLabelMargin
        {
            get { return (double)GetValue(CustomLabelMarginProperty); }
            set { SetValue(CustomLabelMarginProperty, value); }
        }

        /// <summary>
        /// Top position of the Vertical Offset within its parent canvas
        /// </summary>
        public double Position 
        { 
            get 
            {
                // Uses the Canvas.Top attached property, which affects placement only when the
                // parent is a Canvas.
                return Canvas.GetTop(this);
            } 
            set 
            {
                Canvas.SetTop(this, value);
            } 
        }

        /// <summary>
        /// Passed along in the start, change and completed event arguments.
        /// </summary>
        public ChartObject RelatedChartObject { get; set; }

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

        /// <summary>
        /// True from a successful capture in StartDrag until capture is lost; the move and release
        /// handlers check it before doing anything.
        /// </summary>
        private bool MouseTrackingActive { get; set; }
        private Point CursorAtMouseDown { get; set; }

        public event EventHandler MoveVisualToBottom;
        public event EventHandler MoveVisualToTop;

        public double Value
        {
            get { return offsetValue; }
            // Setting Value can be silently ignored: SetVerticalOffset drops values whose
            // magnitude lies outside 1e-13 to 1e13, and the getter then still returns the previous
            // value.
            set { SetVerticalOffset(value); }
        }

        /// <summary>
        /// Copy of Value taken at the start of each successful drag; it is not updated while
        /// dragging.
        /// </summary>
        public double ValueAtMouseDown { get; set; }

        public FrameworkElement Element { get { return this; } }

        public VerticalOffset()
        {
            InitializeComponent();
            this.MouseDown += OnMouseDown;
            this.MouseUp += OnMouseUp;
            this.MouseMove += OnMouseMove;
            this.LostMouseCapture += OnLostMouseCapture;
            // Starts locked to vertical dragging, so the first tracked move already raises
            // ValueChanged.
            DragOrientation = Orientation.Vertical;

            // Replaces the null default of LabelText with an empty string.
            this.LabelText = "";
            this.GroundVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Starts dragging (the same behavior as mouse press).
        /// Needed to allow widget creation when placing down first (as well as later dragging).
        /// </summary>
        public void StartDrag(Point chartPos)
        {
            // If capture fails, nothing is recorded and ValueChangeStarted is not raised, so the
            // move handler stays idle.
            if (this.CaptureMouse())
            {
                this.MouseTrackingActive = true;
                // chartPos must be in the parent element's coordinates, because moves are measured
                // against Parent; a point taken in another space would shift every delta.
                this.CursorAtMouseDown = chartPos;
                this.ValueAtMouseDown = this.Value;

                if (ValueChangeStarted != null)
                {
                    ValueChangeStarted(this, new VerticalOffsetChangedEventArgs(RelatedChartObject, Value));
                }                
            }
        }


        /// <summary>
        /// Called when [mouse down].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The press point is taken relative to the parent, matching the move handler. Because
            // this listens to MouseDown, any mouse button starts a drag.
            StartDrag(e.GetPosition(this.Parent as IInputElement));
            e.Handled = true;

            // Reset after StartDrag and only here, so a drag begun by calling StartDrag directly
            // keeps the earlier hasMoved state.
            hasMoved = false;
        }

        public void SetVerticalOffset(double value)
        {
            // Zero passes both checks and is stored. A negative value is kept only from -1e13 to
            // -1e-13, and a positive one only from 1e-13 to 1e13, with the bounds included. For
            // example, 5e-14 and 2e13 are ignored, while -2.5 is stored. NaN fails both sign tests
            // and is stored as it is, while infinities are rejected.
            if (value < 0)
            {
                if (value > -1e-13 || value < -1e+13)
                {
                    return;
                }
            }
            else if (value > 0)
            {
                if (value > 1e+13 || value < 1e-13)
                {
                    return;
                }
            }

            this.offsetValue = value;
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
                // Fires once per press, on the first tracked move and before that move's
                // ValueChanged.
                if ((!hasMoved) && (this.MoveVisualToTop != null))
                {
                    MoveVisualToTop.Invoke(this, EventArgs.Empty);
                }
                hasMoved = true;

                var cursorPos = e.GetPosition(this.Parent as IInputElement);

                // While no axis is chosen, travel must exceed 5 pixels, and horizontal wins only
                // if |dx| > |dy| + 2. For example, dx 3 and dy 5 give a length of 5.8, and 3 is
                // not above 7, so the axis is vertical.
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
                    // A horizontal drag is marked handled but raises no event.
                    if (DragOrientation == Orientation.Vertical)
                        OnDragVertical(e);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when [mouse up].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.MouseTrackingActive)
            {
                // Tracking is not cleared here; ReleaseMouseCapture raises LostMouseCapture, and
                // that handler resets the flag.
                this.ReleaseMouseCapture();

                if (ValueChangeCompleted != null)
                {
                    ValueChangeCompleted(this, new VerticalOffsetChangedEventArgs(RelatedChartObject, this.Value));
                }
            }

            // Checked outside the tracking test, so it also runs when capture failed at the press,
            // or on any release over the control while hasMoved is false.
            if ((!hasMoved) && (this.MoveVisualToBottom != null))
            {
                MoveVisualToBottom.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when [lost mouse capture].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (this.MouseTrackingActive)
            {
                // Also ends tracking when capture is lost without a release; in that case no
                // completed event is raised.
                MouseTrackingActive = false;
            }
        }

        private void OnDragVertical(MouseEventArgs e)
        {
            var chartPos = e.GetPosition(this.Parent as IInputElement);

            // Calculate the difference in location between when the user first clicked and
            // where the cursor is now.
            var deltaY = chartPos.Y - CursorAtMouseDown.Y;

            if (this.ValueChanged != null)
            {
                // A positive deltaY means the pointer is below the press point. For example, a
                // press at Y 200 with the pointer now at 230 gives 30; this is a pixel distance,
                // not a new Value.
                ValueChanged(this, new VerticalOffsetChangedCanvasOffsetEventArgs(this.RelatedChartObject, deltaY));
            }
        }
    }

    /// <summary>
    /// The start and completed events carry Value, whereas this event carries the pixel offset of
    /// the drag together with the chart object.
    /// </summary>
    public class VerticalOffsetChangedCanvasOffsetEventArgs : EventArgs
    {
        public ChartObject ChartObject { get; set; }
        public double CanvasOffset { get; set; }

        public VerticalOffsetChangedCanvasOffsetEventArgs(ChartObject chartObject, double canvasOffset)
        {
            this.ChartObject = chartObject;
            this.CanvasOffset = canvasOffset;
        }
    }
}
