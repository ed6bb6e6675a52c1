namespace Keysight.BenchVue.Common.Automation
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using Keysight.BenchVue.Common.TypeSystem.Utilities;
    using Keysight.BenchVue.Common.UI.Controls;

    /// <summary>
    /// Interaction logic for BenchVueAutomationWrapperThumbAdorner.xaml
    /// </summary>
    public partial class BenchVueAutomationWrapperThumbAdorner : UserControl
    {
        #region Properties and Prroperty Handlers

        /// <summary>
        ///  AdornedName Property
        /// </summary>
        public static readonly DependencyProperty AdornedNameProperty = DependencyProperty.Register("AdornedName", typeof(string), typeof(BenchVueAutomationWrapperThumbAdorner), new PropertyMetadata(""));

        /// <summary>
        /// Name of the child visual this adorner is adorning
        /// </summary>
        public string AdornedName
        {
            get { return (string)this.GetValue(AdornedNameProperty); }
            set { this.SetValue(AdornedNameProperty, value); }
        }

        /// <summary>
        /// Vlaue Changed handler, doesn't do anything at the moment
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Do Nothing
        }

        /// <summary>
        /// AttachedProperty used to set Margin of Adorner from within a ResourceDictionary, bound to the wrapperElement's DataTemplate property
        /// </summary>
        public static DependencyProperty AutomationMarginProperty = DependencyProperty.RegisterAttached("AutomationMargin", typeof(Thickness), typeof(BenchVueAutomationWrapperThumbAdorner), new UIPropertyMetadata(new Thickness(0), OnValueChanged));

        /// <summary>
        /// Set Automation Margin 
        /// </summary>
        /// <param name="element">elementgetting the property pulled from</param>
        /// <param name="value">new value</param>
        public static void SetAutomationMargin(UIElement element, Thickness value)
        {
            element.SetValue(AutomationMarginProperty, value);
        }

        /// <summary>
        /// Get Automation Margin
        /// </summary>
        /// <param name="element">element getting the property pulled from</param>
        /// <returns>property's value</returns>
        public static Thickness GetAutomationMargin(UIElement element)
        {
            return (Thickness)element.GetValue(AutomationMarginProperty);
        }

        /// <summary>
        ///  HideAdornerVisualsProperty Property
        /// </summary>
        public static readonly DependencyProperty HideAdornerVisualsProperty = DependencyProperty.Register("HideAdornerVisuals", typeof(bool), typeof(BenchVueAutomationWrapperThumbAdorner), new UIPropertyMetadata(false, new PropertyChangedCallback(HideAdornerVisualsChanged)));

        /// <summary>
        /// Gets or Sets whether the visuals of the adorner are hidden from view or not, just the drag gripper will show if it's not another property in the list
        /// </summary>
        public bool HideAdornerVisuals
        {
            get { return (bool)this.GetValue(HideAdornerVisualsProperty); }
            set { this.SetValue(HideAdornerVisualsProperty, value); }
        }

        /// <summary>
        /// Method used when changing the HideAdornerVisuals property that handles the changes needed in the visuals on this thumb
        /// </summary>
        /// <param name="obj">Object</param>
        /// <param name="args">Property Changed Arguments</param>
        public static void HideAdornerVisualsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as BenchVueAutomationWrapperThumbAdorner).HandleHideAdornerVisualsChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Handles actual changing of the border and background visibilities and input passthrough
        /// </summary>
        /// <param name="oldValue">The previous value</param>
        /// <param name="newValue">The new value</param>
        private void HandleHideAdornerVisualsChanged(object oldValue, object newValue)
        {
            // Unused
            bool _oldValue = (bool)oldValue;
            // Only the Border frame and its blur child are collapsed. DragGripperGrid is a
            // sibling, so the gripper stays usable when the visuals are hidden.
            if ((bool)newValue)
            {
                this.Border.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Border.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        ///  HideGripperProperty Property
        /// </summary>
        public static readonly DependencyProperty HideGripperProperty = DependencyProperty.Register("HideGripper", typeof(bool), typeof(BenchVueAutomationWrapperThumbAdorner), new UIPropertyMetadata(false, new PropertyChangedCallback(HideGripperChanged)));

        /// <summary>
        /// Gets or Sets whether the Edit Handle for the drag area is hidden or seen. Always preferred to have it visible unless there just isn't enough room for both it and the visuals
        /// </summary>
        public bool HideGripper
        {
            get { return (bool)this.GetValue(HideGripperProperty); }
            set { this.SetValue(HideGripperProperty, value); }
        }

        /// <summary>
        /// Method used to handle when HideGripper property is changed.
        /// </summary>
        /// <param name="obj">Object</param>
        /// <param name="args">Event Arguments</param>
        public static void HideGripperChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as BenchVueAutomationWrapperThumbAdorner).HandleHideGripperChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Handle the changes in the edit Handle's visibility here
        /// </summary>
        /// <param name="oldValue">The previous value</param>
        /// <param name="newValue">The new value</param>
        private void HandleHideGripperChanged(object oldValue, object newValue)
        {
            // unused
            bool _oldValue = (bool)oldValue;
            if ((bool)newValue)
            {
                // DragGripper sits inside this grid, so collapsing it also removes the drag and
                // double-click hit area.
                this.DragGripperGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.DragGripperGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        ///  Placement Property
        /// </summary>
        public static readonly DependencyProperty PlacementProperty = DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(BenchVueAutomationWrapperThumbAdorner), new UIPropertyMetadata(PlacementMode.Right, new PropertyChangedCallback(PlacementChanged)));

        /// <summary>
        /// Gets or Sets Placement for the DragGripper sides 
        /// </summary>
        public PlacementMode Placement
        {
            get { return (PlacementMode)this.GetValue(PlacementProperty); }
            set { this.SetValue(PlacementProperty, value); }
        }

        /// <summary>
        /// Method used to handle changing the Placement
        /// </summary>
        /// <param name="obj">Object</param>
        /// <param name="args">Event Arguments</param>
        public static void PlacementChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as BenchVueAutomationWrapperThumbAdorner).HandlePlacementChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Actual implementation of how to handle change of the placement 
        /// </summary>
        /// <param name="oldValue">The previous value</param>
        /// <param name="newValue">The new value</param>
        private void HandlePlacementChanged(object oldValue, object newValue)
        {
            // Unused
            PlacementMode _oldValue = (PlacementMode)oldValue;
            PlacementMode _newValue = (PlacementMode)newValue;
            // The default is Right, and the property-changed callback never runs for a default
            // value. The initial layout therefore comes from the XAML: Width 15,
            // HorizontalAlignment Right. PlacementMode values other than these four cases leave
            // the gripper as it is.
            switch (_newValue)
            {
                case PlacementMode.Bottom:
                    // This visual state pins the grid to the bottom edge. Width NaN means Auto,
                    // which together with Stretch turns the 15-wide vertical strip into a 15-high
                    // strip across the full width. The false argument applies the state without
                    // transition animation.
                    VisualStateManager.GoToState(this, "Bottom", false);

                    DragGripperGrid.Width = double.NaN;
                    DragGripperGrid.Height = 15;
                    DragGripperGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
                case PlacementMode.Right:
                    VisualStateManager.GoToState(this, "Right", false);

                    // Clearing the height set by Top or Bottom and stretching vertically makes the
                    // strip span the full height again. The horizontal side comes from the Right
                    // visual state's animation, which takes precedence over local values.
                    DragGripperGrid.Height = double.NaN;
                    DragGripperGrid.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case PlacementMode.Left:
                    VisualStateManager.GoToState(this, "Left", false);

                    // Same height reset as Right; the Left visual state supplies the horizontal
                    // alignment.
                    DragGripperGrid.Height = double.NaN;
                    DragGripperGrid.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case PlacementMode.Top:
                    VisualStateManager.GoToState(this, "Top", false);
                    
                    // Mirrors Bottom: the visual state pins the grid to the top edge, and Auto
                    // width with Stretch makes it a full-width strip 15 high.
                    DragGripperGrid.Width = double.NaN;
                    DragGripperGrid.Height = 15;
                    DragGripperGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
        }

        /// <summary>
        ///  DoubleClickCommand Property
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(BenchVueAutomationWrapperThumbAdorner));

        /// <summary>
        /// Gets or Sets Property that allows for a Command to be assigned to the adorner, currently only the drag gripper layer
        /// </summary>
        public ICommand DoubleClickCommand
        {
            get { return (ICommand)this.GetValue(DoubleClickCommandProperty); }
            set { this.SetValue(DoubleClickCommandProperty, value); }
        }

        /// <summary>
        /// DragStarted EventHandler used to notify the main thumb mode it should start a drag and drop operation
        /// </summary>
        public event EventHandler DragStarted;

        /// <summary>
        /// Used to store the start point of a potential drag and drop operation so we can start the drag from this thumb's operation.
        /// </summary>
        private static Point _DragStartPoint = DragDropUtilities.DragNullPoint;

        /// <summary>
        ///  DragGripperTooltip Property
        /// </summary>
        public static readonly DependencyProperty DragGripperTooltipProperty = DependencyProperty.Register("DragGripperTooltip", typeof(string), typeof(BenchVueAutomationWrapperThumbAdorner));

        /// <summary>
        /// Gets or Sets value used to display a tooltip for the dragGripper handle
        /// </summary>
        public string DragGripperTooltip
        {
            get { return (string)this.GetValue(DragGripperTooltipProperty); }
            set { this.SetValue(DragGripperTooltipProperty, value); }
        }

        #endregion

        /// <summary>
        /// Reference to the Content Presenter used to host the XAML for this adorner
        /// </summary>
        public AdornerContentPresenter ParentPresenter;

        /// <summary>
        /// Default constructor fo the BenchVueAutomationWrapperThumbAdorner component, just calls the InitializeComponents method just like all other XAML UserControls
        /// </summary>
        public BenchVueAutomationWrapperThumbAdorner()
        {
            this.InitializeComponent();

            // Assigned as a local value, so a style setter for DragGripperTooltip cannot override
            // it. Callers change the text by setting the property after construction.
            this.DragGripperTooltip = "Double click or drag property into the Sequence window to add to the active Sequence";
        }

        /// <summary>
        /// Gets MouseDown Events for the Drag Handle
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Args</param>
        private void DragGripper_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Change the state of the adorner to look pressed
            VisualStateManager.GoToState(this, "Pressed", true);

            // Get the drag start point based on the top left corner of the parent
            FrameworkElement element = sender as FrameworkElement;
            // Positions are taken relative to the gripper's parent when it has one. MouseMove
            // applies the same rule, so the start point and the current point share one coordinate
            // space. Preview events record the press even if an inner element handles it.
            if (element.Parent != null)
            {
                // The start point is not cleared on mouse up. Only MouseLeave resets it, so a
                // later move with the left button down is still measured from this point.
                _DragStartPoint = e.GetPosition(element.Parent as FrameworkElement);
            }
            else
            {
                 _DragStartPoint = e.GetPosition(element);
            }
        }

        /// <summary>
        /// Gets MouseMove Events for the Drag Handle
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Args</param>
        private void DragGripper_MouseMove(object sender, MouseEventArgs e)
        {
            // If we have the left mouse button pressed down and have had the mouse click on this adorner before
            if (e.LeftButton == MouseButtonState.Pressed && _DragStartPoint != DragDropUtilities.DragNullPoint)
            {
                // Determine the delta of the current mouse point vs the staring point on the drag handle panel, if it's a move send an event for a drag start for the main thumb to pick up on
                FrameworkElement element = sender as FrameworkElement;
                Point mouseDelta;
                if (element.Parent != null)
                {
                    mouseDelta = e.GetPosition(element.Parent as FrameworkElement);
                }
                else
                {
                    mouseDelta = e.GetPosition(element);
                }

                // The start point is not reset here, so every qualifying move while the button
                // stays down raises DragStarted again. Handlers must tolerate repeated calls. The
                // event is raised with null arguments.
                if (DragDropUtilities.IsDragGesture(mouseDelta, _DragStartPoint))
                {
                    // Drag Started Event
                    this.DragStarted(this, null);
                }
            }
        }

        /// <summary>
        /// Gets MouseEnter Events for the Drag Handle
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Args</param>
        private void DragGripper_MouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        /// <summary>
        /// Gets MouseLeave Events for the Drag Handle
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Args</param>
        private void DragGripper_MouseLeave(object sender, MouseEventArgs e)
        {
            // Only the MouseOver group goes back to Normal here. The Pressed group is reset only
            // by PreviewMouseUp, so releasing the button outside the gripper leaves the pressed
            // look.
            VisualStateManager.GoToState(this, "Normal", true);

            // On leave, always assume the drag has been stopped, so clear the drag start point
            _DragStartPoint = DragDropUtilities.DragNullPoint;
        }

        /// <summary>
        /// MouseUp Event for the Drag handle
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Args</param>
        private void DragGripper_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Return Visual State to NotPressed
            VisualStateManager.GoToState(this, "NotPressed", true);
        }

        /// <summary>
        /// Method that is used by the Main Thumb to update the state of this to indicate it has a MouseOver state
        /// </summary>
        /// <param name="state">MouseOver state is true or false</param>
        public void SetMouseOverState(bool state)
        {
            // Lets the main thumb mirror its own hover onto the gripper. Only the MouseOver group
            // changes; the Pressed/NotPressed group is untouched.
            if (state)
            {
                VisualStateManager.GoToState(this, "MouseOver", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", true);
            }
        }
    }
}
