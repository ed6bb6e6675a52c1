/*
 * Code-behind for an overlay that, while locked, covers its area and shows a lock button that
 * follows the pointer. Pressing and holding the left button on it drives an animation of the
 * button's circle stroke, and only a completed animation runs the LockClicked command; releasing
 * early cancels it and restores the stroke. LockEnabled controls whether the overlay and its hit
 * detector are visible at all.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public partial class LockOverlay : UserControl
    {
        /// <summary>
        /// Command run either by Button_Click or by a completed hold animation; it is executed with
        /// a null parameter and skipped when unset.
        /// </summary>
        public static readonly DependencyProperty LockClickedProperty =
            DependencyProperty.Register("LockClicked", typeof(ICommand), typeof(LockOverlay),
                        new UIPropertyMetadata(null));
        public ICommand LockClicked
        {
            get
            {
                return (ICommand)GetValue(LockClickedProperty);
            }
            set
            {
                SetValue(LockClickedProperty, value);
            }
        }

        /// <summary>
        /// Changes go through SetLock, which shows or hides the whole overlay.
        /// </summary>
        public static readonly DependencyProperty LockEnabledProperty =
            DependencyProperty.Register("LockEnabled", typeof(bool), typeof(LockOverlay),
                new UIPropertyMetadata(false, HandleLockEnabledChanged));

        public bool LockEnabled
        {
            get
            {
                return (bool)GetValue(LockEnabledProperty);
            }
            set
            {
                SetValue(LockEnabledProperty, value);
            }
        }

        public static void HandleLockEnabledChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            var item = obj as LockOverlay;
            item.SetLock((bool)args.NewValue);
        }

        public static readonly DependencyProperty LockButtonToolTipProperty =
            DependencyProperty.Register("LockButtonToolTip", typeof(string), typeof(LockOverlay),
                new UIPropertyMetadata(null));

        public string LockButtonToolTip
        {
            get
            {
                return (string)GetValue(LockButtonToolTipProperty);
            }
            set
            {
                SetValue(LockButtonToolTipProperty, value);
            }
        }

        /// <summary>
        /// used to keep track of the starting dash array for the button animation.
        /// </summary>
        double startArray = double.NaN;

        #region initialization
        public LockOverlay()
        {
            this.InitializeComponent();

            // Registered with handledEventsToo set to true so these handlers still run after the
            // button has marked the mouse events handled, as WPF buttons do for the left press.
            LockButton.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(LockButton_MouseDown), true);
            LockButton.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(LockButton_MouseUp), true);

            // The lock button starts hidden until the pointer enters.
            VisualStateManager.GoToState(this, "LockHidden", true);
            // Applies the initial value explicitly because a property-changed callback does not
            // fire for the default value, so without this call the visibility from markup would
            // stand until LockEnabled first changes.
            SetLock(LockEnabled);
        }
        #endregion

        #region click event handlers
        /// <summary>
        /// Runs the command at once, without the hold animation.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (LockClicked != null)
            {
                LockClicked.Execute(null);
            }
        }

        private void SetLock(bool lockState)
        {
            // Hidden rather than Collapsed keeps the overlay's layout space while it stops showing
            // and taking mouse input.
            if (lockState)
            {
                HitDetector.Visibility = System.Windows.Visibility.Visible;
                this.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                HitDetector.Visibility = System.Windows.Visibility.Hidden;
                this.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // The button appears only when locking is enabled, while leaving always hides it.
            if (LockEnabled)
            {
                VisualStateManager.GoToState(this, "LockVisible", true);
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "LockHidden", true);
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Centres the button horizontally on the pointer, with the pointer two thirds of the
            // button height down. Example: pointer (100, 50) and a 30 by 30 button give left 85
            // and top 30.
            Point pos = e.GetPosition(this);
            double xPos = pos.X - LockButton.ActualWidth / 2;
            double yPos = pos.Y - (LockButton.ActualHeight / 1.5);

            // The clamps keep xPos + 15 and yPos + 15 between 0 and the overlay's width and
            // height; a pointer at y = -40 gives a raw top of -60, clamped to -15.
            if (yPos + 15 < 0)
            {
                yPos = -15;
            }
            if (yPos + 15 > this.ActualHeight)
            {
                yPos = this.ActualHeight - 15;
            }

            if (xPos + 15 < 0)
            {
                xPos = -15;
            }
            if (xPos + 15 > this.ActualWidth)
            {
                xPos = this.ActualWidth - 15;
            }

            Canvas.SetLeft(LockButton, xPos);
            Canvas.SetTop(LockButton, yPos);
        }

        #endregion

        /// <summary>
        /// Non-null only while a hold animation runs; MouseDown starts one only when none is
        /// active, and completion or MouseUp clears it.
        /// </summary>
        CodeBehindAnimator circleStrokeAnimator = null;
        private void LockButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var circle = (Ellipse)GetLockButtonElementByName("Circle");
                if(circle == null)
                {
                    return;
                }
                // NaN marks that the resting first dash value has not been captured yet; it is
                // read once on the first press and later used to restore the circle.
                if (double.IsNaN(startArray))
                {
                    startArray = circle.StrokeDashArray[0];
                }
                // Needs at least two dash entries: the animator is built from the second entry's
                // value and startArray, and each progress step writes into the first entry.
                if (circleStrokeAnimator == null && circle.StrokeDashArray.Count > 1)
                {
                    circleStrokeAnimator = new CodeBehindAnimator(circle.StrokeDashArray[1], startArray);
                    circleStrokeAnimator.Duration = 500;
                    circleStrokeAnimator.AnimationProgressed += circleStrokeAnimator_AnimationProgressed;
                    circleStrokeAnimator.AnimationComplete += circleStrokeAnimator_AnimationComplete;
                    circleStrokeAnimator.Start();
                }
            }
        }

        void circleStrokeAnimator_AnimationComplete(object sender, CodeBehindAnimationArgs e)
        {
            var circle = (Ellipse)GetLockButtonElementByName("Circle");
            // Restores the resting dash first, then runs the command only if the animation reports
            // success.
            circle.StrokeDashArray[0] = startArray;
            if (e.Success && LockClicked != null)
            {
                LockClicked.Execute(null);
            }
            circleStrokeAnimator = null;
        }

        void circleStrokeAnimator_AnimationProgressed(object sender, CodeBehindAnimationArgs e)
        {
            var circle = (Ellipse)GetLockButtonElementByName("Circle");
            circle.StrokeDashArray[0] = e.NewValue;
        }

        private void LockButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (circleStrokeAnimator != null)
                {
                    // Releasing early cancels the hold, so the command does not run, and the
                    // stroke snaps back to its resting value.
                    circleStrokeAnimator.TryCancel();
                    circleStrokeAnimator = null;
                    var circle = (Ellipse)GetLockButtonElementByName("Circle");
                    circle.StrokeDashArray[0] = startArray;
                }
            }
        }
        /// <summary>
        /// Looks up a part of LockButton's template; any exception from the lookup returns null,
        /// which LockButton_MouseDown treats as nothing to animate.
        /// </summary>
        private object GetLockButtonElementByName(string name)
        {
            try
            {
                return LockButton.Template.FindName(name, LockButton);
            }
            catch (Exception)
            {
                return null;
            }
        }
        private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void Button_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }
    }
}
