using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Keysight.BenchVue.Common.Resources;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using ToolTip = System.Windows.Controls.ToolTip;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// This holds a Base Control.  The view the Base Control are added to under the covers are ControlHolders.  This way we can move
    /// the control under the covers with the Base Control having no knowledge this is occuring have no dependency on UIElements, desktops, etc.
    /// You can see the code in the cs file of derivings for this control that this when it needs to maintain a few variables that are of interest
    /// to the Framework (variables that are serialized or restored from an instance).
    /// </summary>
    public partial class ControlHolder : UserControl, IControlHolder
    {
        /// <summary>
        /// The e control type
        /// </summary>
        private enumControlType _eControlType;
        /// <summary>
        /// The underlying or encaspulated Base Control (depricated should not be used but added for compatiblity)
        /// </summary>
        private BaseControl _Control;
        /// <summary>
        /// The delegate that is raised when the close button is clicked.
        /// </summary>
        private CallbackOnDlgClose _delClose = null;
        /// <summary>
        /// The delegate that is raised when the control is clicked.
        /// </summary>
        public ControlClicked _delControlClicked = null;
        /// <summary>
        /// The parameter that indicates if this instances of ControlHolder is in resize mode(left click down, and moving the control)
        /// </summary>
        private bool isInResizeMode = false;
        /// <summary>
        /// The parameter that indicates if this instance of ControlHolder is in move mode (left click down, moving the control)
        /// </summary>
        private bool isInMoveMode = false;
        /// <summary>
        /// The initial point when we get a mouse down, we need to remember this point
        /// for sizing and previous positions etc.
        /// </summary>
        private Point initialMouseDown;
        /// <summary>
        /// The initial size, for use with sizing events (we remember this point
        /// for sizing)
        /// </summary>
        private Size initialSize;
        /// <summary>
        /// The initial position.
        /// </summary>
        private Point initialPosition;
        /// <summary>
        /// The launch width so we know how small to allow the control to go (we remember this point)
        /// </summary>
        private double launchWidth;
        /// <summary>
        /// The launch height so we know how small to allow the control to go (we remember this point)
        /// </summary>
        private double launchHeight;
        /// <summary>
        /// The _MinHeight so we know how small to allow the control to go (we remember this point)
        /// </summary>
        private double _MinHeight;
        /// <summary>
        /// The _MinWidth so we know how small to allow the control to go (we remember this point)
        /// </summary>
        private double _MinWidth;
        /// <summary>
        /// The _isResizable so we know how small to allow the control to go (we remember this point)
        /// </summary>
        private bool _isResizable;
        /// <summary>
        /// True means the control is in full (covering the whole view) else false.
        /// </summary>
        private bool _bFullView = false;
        /// <summary>
        /// The isResizable parameter, as xaml can't recognize the keyword resizable.
        /// </summary>
        private bool isResizable = true;
        /// <summary>
        /// The _n unique key, or member of the UniqueKey so we can find Base Controls when serializing their state.
        /// </summary>
        private int _nUniqueKey = -1;
        /// <summary>
        /// Brush to specify when the control has gained focus
        /// </summary>
        public Brush SelectionBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF2BA1D5");
        /// <summary>
        /// Brush to specify when the control loses focus
        /// </summary>
        public Brush DeSelectionBrush = new SolidColorBrush(Colors.WhiteSmoke);


        /// <summary>
        /// Initializes a new instance of the <see cref="ControlHolder"/> class.
        /// </summary>
        /// <param name="control">The control.</param>
        public ControlHolder(BaseControl control)
        {
            // Must run before the Control setter below, which clears and fills the CenterGrid
            // created here. A null control throws on the next line.
            InitializeComponent();
            // Without a Loader, the size limits come from the control's own properties. With a
            // Loader, only the launch size is copied, so _MinWidth and _MinHeight stay 0 and
            // _isResizable stays false, which makes the launch size the resize floor.
            if (control.Loader == null)
            {
                // back-compat
                this.launchWidth = this.Width = control.LaunchWidth;
                this.launchHeight = this.Height = control.LaunchHeight;
                this.MinHeight = this._MinHeight = control.MinControlHeight;
                this.MinWidth = this._MinWidth = control.MinControlWidth;
                this._isResizable = control.IsResizable;
            }
            else
            {
                this.launchWidth = this.Width = control.Loader.LaunchWidth;
                this.launchHeight = this.Height = control.Loader.LaunchHeight;
            }
            // Assigning through the property is what places the control into CenterGrid.
            this.Control = control;
            this.ControlType = control.ControlType; // so we can check in the undo code's etc if any of these have changed
            // Copied once here; later changes to the control's key or type are not reflected in
            // this holder.
            this.UniqueKey = control.UniqueKey;
            // Lets the CloseBtnToolTip binding in the XAML resolve against this holder.
            DataContext = this;
        }
        /// <summary>
        /// Gets or sets the control.
        /// </summary>
        /// <value>
        /// The control.
        /// </value>
        public BaseControl Control
        {
            get { return _Control; }
            set 
            { 
                _Control = value;
                // Clearing first means at most one control is hosted. A WPF element can have only
                // one logical parent, so adding a control that already sits in another panel
                // throws. Setting null just empties the grid.
                CenterGrid.Children.Clear();
                if (value != null)
                    CenterGrid.Children.Add(value);
            }
        }
        /// <summary>
        /// We use this so we know what the type was of the base control.
        /// We don't use a typed member because dealing with write once read many
        /// serialization issues.
        /// </summary>
        public enumControlType ControlType { get { return _eControlType; } set { _eControlType = value; } }
        /// <summary>
        /// Gets or sets the unique key.
        /// </summary>
        /// <value>
        /// The unique key.
        /// </value>
        public int UniqueKey { get { return _nUniqueKey; } set { _nUniqueKey = value; } }

        /// <summary>
        /// Gets the tool tip for the Close button.
        /// </summary>
        /// <value>
        /// The tool tip.
        /// </value>
        public string CloseBtnToolTip
        {
            get
            {
                // Looked up on every read, so the text follows the current string provider.
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGraphicsSetupControlHolderCloseToolTip");
            }
        }
        /// <summary>
        /// Closes the button event handler, this raises the callback we give the holder so it knows how to get removed from
        /// the canvas etc.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // With no callback registered, the button does nothing; the holder never removes
            // itself.
            if (_delClose != null)
                _delClose(this);
        }
        /// <summary>
        /// Resize grip grid's mouse left button down event handler.  For swiching into resize mode in CaptureControlHolder.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ResizeGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing on the grip keeps move events coming to it after the pointer leaves the 12
            // px square. If capture fails, resize mode is not entered.
            if (ResizeGrip.CaptureMouse() == true)
            {
                //Store the initial mouse position, size and set isInResizeMode to true.
                initialMouseDown = e.GetPosition(this);
                // The start point is taken relative to this holder because its top-left corner
                // stays fixed while resizing; move mode measures against the parent instead.
                initialSize = this.RenderSize;
                isInResizeMode = true;
                // Marking the press handled stops it bubbling to UserControl_MouseLeftButtonDown,
                // so a press on the grip neither starts move mode nor raises the clicked callback.
                e.Handled = true;
            }
        }
        /// <summary>
        /// Resize grip grid's mouse left button up event handler.  For exiting resize mode in CaptureControlHolder.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ResizeGrip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing when nothing is captured has no effect.
            ResizeGrip.ReleaseMouseCapture();
            isInResizeMode = false;
        }
        /// <summary>
        /// Resize grip grid's mouse move event handler.  For resizing in CaptureControlHolder.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void ResizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            if (isInResizeMode)
            {
                //Get the current position and the parent control.
                Point currentPoint = e.GetPosition(this);
                // Throws unless the holder sits directly in a Canvas. Canvas Left and Top must
                // already be set on this holder, because unset values read as NaN and every size
                // computed below would then be NaN.
                Canvas parentControl = (Canvas)this.Parent;

                //The position of the control holder, this is the point that is initialized when the drag and drop starts
                Point controlHolderPoint = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));

                //Calculate the width and height based on the current point.
                //If this.Width and this.Height are set the first time, they will be set to 0.
                //And when the user starts dragging, the first sizable control will be resized
                //with the offset between 0 and the initialSize.

                double newWidth = initialSize.Width + currentPoint.X - initialMouseDown.X;

                // Applies to both axes: the right and bottom edges must end at least 25 px from
                // the canvas's left and top. Example: a holder at X = 10 is kept at least 15 wide.
                double secondColumnWidth = 25d;
                // Applies to both axes: the right and bottom edges stop 5 px short of the canvas
                // edge. Example: on a canvas 800 wide, a holder at X = 100 is capped at a width of
                // 695.
                double rightMargin = 5;

                // Order matters here: the canvas clamps run first and the launch or minimum floor
                // runs last, so the floor wins when the canvas is too small to fit it.
                if (newWidth < 0)
                {
                    newWidth = 0;
                }

                if(controlHolderPoint.X + newWidth < secondColumnWidth)
                {
                    newWidth = secondColumnWidth - controlHolderPoint.X;
                }

                if (controlHolderPoint.X + newWidth > parentControl.ActualWidth - rightMargin)
                {
                    // Allow it to freely overlap the right edge as required to span the window.
                    newWidth = parentControl.ActualWidth - rightMargin - controlHolderPoint.X;
                }

                //no resizable allowed
                if (!this._isResizable && newWidth < this.launchWidth)
                    newWidth = this.launchWidth;
                else if (newWidth < this._MinWidth) //check mins
                    newWidth = this._MinWidth;

                // When _isResizable is false the launch width is the floor; otherwise _MinWidth
                // is.
                this.Width = newWidth;
                
                // Height goes through the same steps as width, using the same 25 px and 5 px
                // limits against the canvas height.
                double newHeight = initialSize.Height + currentPoint.Y - initialMouseDown.Y;
                if (newHeight < 0)
                {
                    newHeight = 0; // only setting this.Height = 0 means it can only shrink by one.
                }

                if (controlHolderPoint.Y + newHeight < secondColumnWidth)
                {
                    newHeight = secondColumnWidth - controlHolderPoint.Y;
                }

                if (controlHolderPoint.Y + newHeight > parentControl.ActualHeight - rightMargin)
                {
                    // Allow it to freely overlap the bottom edge as required to span the window.
                    newHeight = parentControl.ActualHeight - rightMargin - controlHolderPoint.Y;
                }

                //no resizable allowed
                if (!this._isResizable && newHeight < this.launchHeight)
                    newHeight = this.launchHeight;
                else if (newHeight < this._MinHeight)  //check mins
                    newHeight = this._MinHeight;

                this.Height = newHeight;
            }
        }
        /// <summary>
        /// User control's mouse left button down event handler.  For switching into move mode in CaptureControlHolder.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) // This is the non resize part .
        {
            // Whenever the user clicks on this control raise the GotFocus event of any registered hosts
            // so they know this control has gained focus.
            RaiseGotFocusEvent();

            //Move only when clicked on the top panel.
            //The top panel height is 30px.
            if (e.GetPosition(this).Y <= 30 && this.CaptureMouse() == true)
            {
                // Only a press inside the 30 px title row, which matches the height of the first
                // grid row, starts a move. The clicked callback above fires for a press anywhere
                // on the holder.
                isInMoveMode = true;
                initialPosition = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
                // Measured against the parent rather than this holder, because the holder moves
                // during the drag and a point relative to itself would shift with it.
                initialMouseDown = e.GetPosition(this.Parent as UIElement);
                e.Handled = true;
            }
        }
        /// <summary>
        /// User control's mouse left button up event handler.  For exiting move mode in CaptureControlHolder.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Runs on any left release over the holder, including the end of a resize, and always
            // clears move mode.
            this.ReleaseMouseCapture();
            isInMoveMode = false;
        }
        /// <summary>
        /// User control's mouse move event handler.  For moving in CaptureControlHolder.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Moving is gated by IsResizable, which DrawingPatternChanged toggles. Resizing is
            // gated by the separate _isResizable copied from the control.
            if (isInMoveMode && this.IsResizable == true)
            {
                Point currentPosition = e.GetPosition(this.Parent as UIElement);

                //Calculate the left position.
                double left = initialPosition.X + currentPosition.X - initialMouseDown.X;
                // Throws if the parent is not a Panel; the positions set below only take effect
                // inside a Canvas.
                var parent = (Panel)this.Parent;
                // Keeps at least 50 px of the holder inside the canvas horizontally. Example: a
                // 300 px wide holder in an 800 px canvas keeps left between -250 and 750.
                double margin = 50.0;

                //Prevent moving out of the parent control.
                if (left < -this.ActualWidth + margin)
                {
                    left = -this.ActualWidth + margin;
                }

                if (left > parent.ActualWidth - margin)
                {
                    left = parent.ActualWidth - margin;
                }

                Canvas.SetLeft(this, left);

                // Account for control height in correction factor
                margin = this.ActualHeight;
                double top = initialPosition.Y + currentPosition.Y - initialMouseDown.Y;

                // Because margin equals ActualHeight here, this lower bound is 0, so the top edge
                // never rises above the canvas.
                if (top < -this.ActualHeight + margin)
                {
                    top = -this.ActualHeight + margin;
                }

                margin = 50.0; // this is the top of the screen so negative y values are not allowed
                // The top edge stays at least 50 px above the canvas bottom, so the whole 30 px
                // title row stays visible. Example: on a 600 px canvas, top is at most 550.
                if (top > parent.ActualHeight - margin)
                {
                    top = parent.ActualHeight - margin;
                }

                Canvas.SetTop(this, top);
            }
        }
        /// <summary>
        /// Double clicking within the control views the control full view mode, and if performed again restores the control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Whenever the user clicks on this control raise the GotFocus event of any registered hosts
            // so they know this control has gained focus.
            RaiseGotFocusEvent();

            //Move only when clicked on the top panel.
            //The top panel height is 30px.
            if (e.GetPosition(this).Y <= 30 && this.IsResizable)
            {
                // Full view needs IsResizable to be true and the double-click to land in the title
                // row.
                if (!_bFullView)
                {
                    // Go to full view
                    _bFullView = true;
                    var parent = (Canvas) this.Parent;

                    // An inset of 2 px on each side accounts for the 4 px taken off the canvas
                    // size. Example: an 800 x 600 canvas gives an 796 x 596 holder.
                    Canvas.SetLeft(this, 2);
                    Canvas.SetTop(this, 2);
                    this.Height = parent.ActualHeight - 4;
                    this.Width = parent.ActualWidth - 4;
                }
                else
                {
                    // Return to previous placement and sizing
                    _bFullView = false;
                    // Restoring uses the launch size, not the size the holder had before full
                    // view. The new left and top come from the click point relative to this
                    // holder, so they fall within its width and the 30 px title row.
                    var position = e.GetPosition(this);
                    Canvas.SetLeft(this, position.X);
                    Canvas.SetTop(this, position.Y);
                    this.Height = launchHeight;
                    this.Width = launchWidth;
                }

            }
        }

        /// <summary>
        /// Raises the got focus event.
        /// </summary>
        private void RaiseGotFocusEvent()
        {
            // With no subscribers, nothing is raised.
            if (_delControlClicked != null)
                _delControlClicked(this);
        }
        /// <summary>
        /// Registers for callback on close.
        /// </summary>
        /// <param name="obCallbackOnDlgClose">The ob callback on dialog close.</param>
        public void RegisterForCallBackOnClose(CallbackOnDlgClose obCallbackOnDlgClose)
        {
            // Callbacks chain through +=, so registering the same delegate twice makes it run
            // twice.
            _delClose += obCallbackOnDlgClose;
        }

        /// <summary>
        /// Registers for control clicked.
        /// </summary>
        /// <param name="obControlClicked">The on control clicked.</param>
        public void RegisterForControlClicked(ControlClicked obControlClicked)
        {
            // Callbacks chain through +=, so registering the same delegate twice makes it run
            // twice.
            _delControlClicked += obControlClicked;
        }
        /// <summary>
        /// Gets or sets a value indicating whether this control is resizable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this control is resizable; otherwise, <c>false</c>.
        /// </value>
        public bool IsResizable
        {
            // This is separate from _isResizable: this flag gates moving and full view, and it
            // starts as true.
            get { return isResizable; }
            set { isResizable = value; }
        }

        /// <summary>
        /// Drawings the pattern changed.
        /// </summary>
        /// <param name="isAuto">if set to <c>true</c> [is automatic].</param>
        public void DrawingPatternChanged(bool isAuto)
        {
            // Auto mode hides the resize grip and blocks moving and full view. Hidden keeps the
            // grip's layout space. _isResizable is left untouched, so the resize floor does not
            // change.
            if (isAuto)
            {
                IsResizable = false;
                ResizeGrip.Visibility = Visibility.Hidden;
            }
            else
            {
                IsResizable = true;
                ResizeGrip.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// This isn't utilized in beta 1, versus implemented because as controls are maintained let
        /// them know when there isn't an opportunity for them to fix troubles. On a change we send them a
        /// changed event since maintaining state is happening versus reapplying state in a magic lazy sense.
        /// </summary>
        /// <param name="loader">The loader.</param>
        public void ParamChangedHandler(Loader loader)
        {
            // A null loader leaves the title as it was.
            if (loader != null)
                TitleLabel.Content = loader.Title;
        }

    }
}
