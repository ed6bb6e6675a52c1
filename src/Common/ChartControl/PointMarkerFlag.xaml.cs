/*
 * Implements a draggable chart marker flag. Its shape, stroke and fill are chosen by its marker
 * type and exposed as bindable properties, and the control is its own DataContext. A left press
 * calls StartDrag, which captures the mouse and snapshots the cursor position on MainCanvas along
 * with XValue and ValueLong. Each later mouse move raises OffsetChanged with the horizontal pixel
 * distance from that press point. Releasing the button drops capture, so OnLostMouseCapture ends
 * tracking and raises one final offset, while assigning XValue or ValueLong raises
 * UpdateGridValueRequest.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.ChartControl
{

    /// <summary>
    /// Carries one drag report: the flag being dragged and its horizontal offset in MainCanvas
    /// coordinates, measured from where the press started, so it is positive to the right and
    /// cumulative rather than per move.
    /// </summary>
    public class PMOffsetChangedEventArgs : EventArgs
    {
        public double Offset { get; private set; }
        public PointMarkerFlag PointMarker;
        public PMOffsetChangedEventArgs(PointMarkerFlag pointMarker, double offset)
        {
            PointMarker = pointMarker;
            Offset = offset;
        }
    }
    public partial class PointMarkerFlag : ContentControl
    {
        /// <summary>
        /// Registered without metadata, so the brush is null until a caller or the XAML sets one.
        /// </summary>
        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register("Brush", typeof(Brush), typeof(PointMarkerFlag));

        /// <summary>
        /// MarkerClicked and MarkerRightClicked come from MainGrid_MouseDown, OffsetChanged comes
        /// during and at the end of a drag, and UpdateGridValueRequest comes whenever XValue or
        /// ValueLong is assigned.
        /// </summary>
        public event EventHandler MarkerClicked;
        public event EventHandler MarkerRightClicked;
        public event EventHandler<PMOffsetChangedEventArgs> OffsetChanged;
        public event EventHandler UpdateGridValueRequest;

        /// <summary>
        /// Must be assigned before a drag begins, because press and move positions are both taken
        /// relative to this canvas.
        /// </summary>
        public Canvas MainCanvas { get; set; }
        /// <summary>
        /// Type is assigned before InitializeComponent and Init because PathData, ControlWidth and
        /// ControlHeight all branch on it; the related marker is stored last.
        /// </summary>
        public PointMarkerFlag(PointMarker pm, enumPointMarkerType type, enumPointMarkerMode Mode)
        {
            Type = type;
            PMMode = Mode;
            InitializeComponent();
            Init();
            RelatedPointMarker = pm;
        }
        private void Init()
        {
            // Binding the control to itself lets the XAML read PathData, StrokeThickness, Fill and
            // the other plain properties directly.
            DataContext = this;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseLeftButtonUp += OnMouseLeftButtonUp;
            MouseMove += OnMouseMove;
            LostMouseCapture += OnLostMouseCapture;

            LabelName.Text = _strPMLabel;
            // NaN marks that no position has been assigned yet.
            XValue = Double.NaN;
            YValue = Double.NaN;
            GridValue = Double.NaN;
            ValueLong = 0;
        }

        public PointMarker RelatedPointMarker { get; set; }
        public Brush Brush
        {
            get
            {
                return (Brush)GetValue(BrushProperty);
            }
            set
            {
                SetValue(BrushProperty, value);
            }
        }
        /// <summary>
        /// Raises UpdateGridValueRequest on every assignment, even when the value does not change;
        /// YValue has no such notification.
        /// </summary>
        public double XValue
        {
            get
            {
                return _XValue;
            }
            set
            {
                _XValue = value;
                if (UpdateGridValueRequest != null)
                {
                    this.UpdateGridValueRequest(this, System.EventArgs.Empty);
                }
            }
        }
        public double YValue
        {
            get
            {
                return _YValue;
            }
            set
            {
                _YValue = value;
            }
        }
        /// <summary>
        /// Snapshots taken by StartDrag so an OffsetChanged handler can compute a new position as
        /// the press-time value plus the reported offset.
        /// </summary>
        public long ValueLongAtMouseDown { get; set; }
        public double ValueAtMouseDown { get; set; }
        public bool MouseTrackingActive { get; set; }
        public bool IsThisLimitMarker { get; set; }
        /// <summary>
        /// Pointer position on MainCanvas at the press; offsets are measured against its X only, so
        /// vertical movement is ignored.
        /// </summary>
        private Point CursorAtMouseDown { get; set; }
        public double GridValue
        {
            get;
            set;
        }
        public long ValueLong
        {
            get { return _valueLong; }
            set
            {
                _valueLong = value;
                if (UpdateGridValueRequest != null)
                {
                    this.UpdateGridValueRequest(this, System.EventArgs.Empty);
                }
            }
        }
        private string strokeThickness = "5";
        /// <summary>
        /// Getter with side effects: besides returning the path geometry for Type, it overwrites
        /// StrokeThickness and Fill, and MkrColor for Alarm. Those properties therefore hold their
        /// type-specific values only after PathData has been read. The default case leaves Fill at
        /// whatever it was.
        /// </summary>
        public string PathData
        {
            get
            {
                string PathData;
                switch (Type)
                {
                    case enumPointMarkerType.Alarm:
                        StrokeThickness = "5";
                        MkrColor = new SolidColorBrush(Colors.Red);
                        Fill = Colors.Red.ToString();
                        PathData = "M 0,0 A 180,180 180 1 1 1,1 Z";

                        break;
                    case enumPointMarkerType.Circle:
                        StrokeThickness = "50";
                        Fill = "Transparent";
                        PathData = "M 0,0 A 180,180 180 1 1 1,1 Z";
                        break;
                    case enumPointMarkerType.Diamond:
                        StrokeThickness = ".5";
                        Fill = "Transparent";
                        PathData = "M0.65331486,48.737182 L48.930941,-0.47756614 98.263815,47.67308 47.875691,97.685905 z";
                        break;
                    case enumPointMarkerType.DownTriangle:
                        StrokeThickness = "10";
                        Fill = "Transparent";
                        PathData = "M 0 6 L 12 6 L 6 0 Z";
                        break;
                    case enumPointMarkerType.UpTriangle:
                        StrokeThickness = "5";
                        Fill = "Transparent";
                        PathData = "M 0 0 L 6 6 L 12 0 Z";
                        break;
                    case enumPointMarkerType.LeftTriangle:
                        StrokeThickness = "2";
                        Fill = "Transparent";
                        PathData = "F1 M 319.344,237.333L 287.328,218.849L 287.328,255.818L 319.344,237.333 Z ";
                        break;
                    case enumPointMarkerType.RightTriangle:
                        StrokeThickness = "2";
                        Fill = "Transparent";
                        PathData = "F1 M 287.328,237.333L 319.344,255.818L 319.344,218.849L 287.328,237.333 Z ";
                        break;
                    case enumPointMarkerType.Tilde:
                        StrokeThickness = "50";
                        Fill = "Transparent";
                        PathData = "M 10,100 C 10,300 300,-200 300,100";
                        break;
                    case enumPointMarkerType.ReverseU:
                        StrokeThickness = "10";
                        Fill = "Transparent";
                        PathData = "M 10,100 C 35,0 135,0 160,100 135,0 35,0 10,100";
                        break;
                    case enumPointMarkerType.Rectangle:
                        StrokeThickness = "10";
                        Fill = "Transparent";
                        PathData = "M0.5,0.5 L804.5,0.5 L804.5,403.5 L0.5,403.5 z";
                        break;
                    case enumPointMarkerType.star:
                        StrokeThickness = "5";
                        Fill = "Transparent";
                        PathData = "M 50,50 l 15,0 l 5,-15 l5,15 l 15,0 l -10,10 l 4,15 l-15,-9 l -15,9 l 7,-15 Z";
                        break;
                    case enumPointMarkerType.Circle1:
                        StrokeThickness = "50";
                        Fill = "Transparent";
                        PathData = "M 0,0 A 180,180 180 1 1 1,1 Z";
                        break;
                    case enumPointMarkerType.Plus:
                        StrokeThickness = "56";
                        Fill = "Transparent";
                        PathData = "M0.5,0 L0.5,1 M0,0.5 L1,0.5";
                        break;
                    case enumPointMarkerType.Cross:
                        StrokeThickness = "56";
                        Fill = "Transparent";
                        PathData = "M0,0 L1,1 M0,1 L1,0";
                        break;
                    case enumPointMarkerType.Random:
                        StrokeThickness = "5";
                        Fill = "Fill";
                        PathData = "M0.65331486,48.737182 L48.930941,-0.47756614 98.263815,47.67308 47.875691,97.685905 z";
                        break;
                    default:
                        StrokeThickness = "50";
                        PathData = "M 0,0 A 180,180 180 1 1 1,1 Z";
                        break;
                }
                return PathData;
            }
        }
        public string StrokeThickness
        {
            get
            {
                return strokeThickness;
            }
            set
            {
                strokeThickness = value;
            }
        }
        private string _Foreground = "White";
        public string ForegroundColor
        {
            get
            {
                return _Foreground;
            }
            set
            {
                _Foreground = value;
            }
        }
        private SolidColorBrush mkrColor = new SolidColorBrush(Colors.Orange);
        public SolidColorBrush MkrColor
        {
            get
            {
                return mkrColor;
            }
            set
            {
                mkrColor = value;
            }
        }
        private String _strPMLabel = "1";
        public string PMLabel
        {
            get
            {
                return _strPMLabel;
            }
            set
            {
                _strPMLabel = value;
                LabelName.Text = value;
            }
        }
        private Visibility _PMVisibility;
        public Visibility PMVisibility
        {
            get
            {
                return _PMVisibility;
            }
            set
            {
                _PMVisibility = value;

            }
        }

        private Visibility _LabelVisible;
        public Visibility LabelVisibility
        {
            get
            {
                return _LabelVisible;
            }
            set
            {
                _LabelVisible = value;

            }
        }

        /// <summary>
        /// Defaults to 65 by 65; for DataTrack flags both getters below return 30 regardless of the
        /// stored value.
        /// </summary>
        private int controlWidth = 65;
        private int controlHeight = 65;
        public int ControlWidth
        {
            get
            {
                if (Type == enumPointMarkerType.DataTrack)
                    return 30;
                else
                    return controlWidth;
            }
            set
            {
                controlWidth = value;
            }
        }
        public int ControlHeight
        {
            get
            {
                if (Type == enumPointMarkerType.DataTrack)
                    return 30;
                else
                    return controlHeight;
            }
            set
            {
                controlHeight = value;
            }
        }
        private string fill = "Fill";
        public string Fill
        {
            get
            {
                return fill;
            }
            set
            {
                fill = value;
            }
        }
       
        /// <summary>
        /// A public field rather than a property, so changes raise no notification; PathData and
        /// the size getters read it on each call.
        /// </summary>
        public enumPointMarkerType Type;

        public enumPointMarkerMode PMMode
        {
            get;
            set;
        }
        
        private double _XValue;
        private long _valueLong;
        private double _YValue;
        /// <summary>
        /// A left press raises MarkerClicked and leaves the event unhandled. A right press raises
        /// MarkerRightClicked and marks the event handled so it stops routing. With no subscriber
        /// the press is left untouched.
        /// </summary>
        private void MainGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MarkerClicked != null && e.ChangedButton == MouseButton.Left)
            {
                MarkerClicked(this, e);
            }
            if (MarkerRightClicked != null && e.ChangedButton == MouseButton.Right)
            {
                MarkerRightClicked(this, e);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Public so a caller can start a drag from another element's press; DataTrack flags never
        /// drag.
        /// </summary>
        public void StartDrag(MouseButtonEventArgs e)
        {
            if (Type == enumPointMarkerType.DataTrack)
                return;
           
            // capture the mouse (this means we get mouse event messages even
            // if the mouse is outside our control
            CaptureMouse();

            // The tracking flag gates OnMouseMove and OnLostMouseCapture; the value snapshots let
            // handlers rebase from the press-time values.
            MouseTrackingActive = true;
            CursorAtMouseDown = e.GetPosition(MainCanvas);
            ValueAtMouseDown = XValue;
            ValueLongAtMouseDown = ValueLong;
        }
        /// <summary>
        /// The offset is recomputed from the press point on each move: a press at x=100 followed by
        /// a move to 130 reports 30, then a move back to 120 reports 20.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // are we moving the interval?
            if (MouseTrackingActive)
            {
                OnDragHorizontal(e);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Marked handled so the press does not bubble on to parent elements.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StartDrag(e);
            e.Handled = true;
        }
        /// <summary>
        /// Only releases capture; the resulting LostMouseCapture event does the final report, so a
        /// capture lost any other way ends the drag the same way.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MouseTrackingActive)
            {
                ReleaseMouseCapture();
            }
        }
        /// <summary>
        /// Virtual hook so a subclass can intercept offset reports before subscribers see them.
        /// </summary>
        protected virtual void OnOffsetChanged(PMOffsetChangedEventArgs e)
        {
            RaiseGenericEventSafely(OffsetChanged, e);
        }

        private void OnDragHorizontal(MouseEventArgs e)
        {
            var pt = e.GetPosition(MainCanvas);
            // compute offset
            double offset = pt.X - CursorAtMouseDown.X;
            OnOffsetChanged(new PMOffsetChangedEventArgs(this, offset));
        }
        /// <summary>
        /// Clears the tracking flag before reporting so later moves are ignored, then raises the
        /// final offset measured where capture was lost.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (MouseTrackingActive)
            {
                MouseTrackingActive = false;
                var pt = e.GetPosition(MainCanvas);
                // compute offset
                double offset = pt.X - CursorAtMouseDown.X;
                OnOffsetChanged(new PMOffsetChangedEventArgs(this, offset));
            }
        }
        /// <summary>
        /// Null-checked invoke of a plain handler; the generic overload below does the same for
        /// typed arguments such as PMOffsetChangedEventArgs.
        /// </summary>
        protected virtual void RaiseEventSafely(EventHandler eventHandler, EventArgs e)
        {
            if (eventHandler != null) eventHandler(this, e);
        }
        protected virtual void RaiseGenericEventSafely<T>(EventHandler<T> eventHandler, T e)
        where T : System.EventArgs
        {
            if (eventHandler != null) eventHandler(this, e);
        }

    }


}
