/*
 * Lays a transparent, borderless window over another window so that the canvas it holds can draw
 * tutorial bubbles and arrows on top of that window. ShowWindow hooks the owner's move and resize
 * events and copies the owner's bounds before showing. After that, each owner move or resize
 * copies the bounds again. HideWindow only hides the window and leaves the handlers hooked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.Tutorial
{
    /// <summary>
    /// Borderless transparent window laid over its owner, holding the canvas the tutorial bubbles
    /// and arrows are drawn on. It follows the owner's position and size while shown.
    /// </summary>
    public class PopupCanvasWindow : Window
    {
        private Window _trackedOwner;

        public PopupCanvasWindow()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            // With ShowActivated off, showing the overlay leaves focus and activation on the
            // owner.
            ShowActivated = false;
            ResizeMode = ResizeMode.NoResize;
            PopupCanvas = new Canvas();
            Content = PopupCanvas;
        }

        public Canvas PopupCanvas { get; private set; }

        public void ShowWindow()
        {
            // Handlers move only when Owner differs from the window hooked last, so repeated calls
            // add no duplicate handlers and a former owner no longer moves this window.
            if (_trackedOwner != Owner)
            {
                if (_trackedOwner != null)
                {
                    _trackedOwner.LocationChanged -= Owner_BoundsChanged;
                    _trackedOwner.SizeChanged -= Owner_BoundsChanged;
                }
                _trackedOwner = Owner;
                if (_trackedOwner != null)
                {
                    _trackedOwner.LocationChanged += Owner_BoundsChanged;
                    _trackedOwner.SizeChanged += Owner_BoundsChanged;
                }
            }
            FollowOwner();
            Show();
        }

        public void HideWindow()
        {
            Hide();
        }

        private void Owner_BoundsChanged(object sender, EventArgs e)
        {
            FollowOwner();
        }

        private void FollowOwner()
        {
            if (Owner == null)
                return;
            // A maximized owner is covered from the screen origin (0,0) instead of from its Left
            // and Top.
            var topLeft = Owner.WindowState == WindowState.Maximized ? new Point(0, 0) : new Point(Owner.Left, Owner.Top);
            Left = topLeft.X;
            Top = topLeft.Y;
            Width = Owner.ActualWidth;
            Height = Owner.ActualHeight;
        }
    }
}
