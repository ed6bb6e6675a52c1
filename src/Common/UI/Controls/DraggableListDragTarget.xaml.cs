/*
 * Provides a drop zone that accepts drops, raises Dropped unless it was built with dontDrag set to
 * true, and animates between Expanded and Collapsed visual states. The parameterless constructor
 * starts it collapsed, while the dontDrag constructor leaves the starting state alone. Kill
 * collapses the zone and raises Dead about 150 ms later on the UI thread.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public partial class DraggableListDragTarget : UserControl
    {

        public int DropIndex;
        public event EventHandler Dead;
        public event EventHandler Dropped;

        private bool _DontDrag;

        public DraggableListDragTarget()
        {
            InitializeComponent();
            this.Drop += new DragEventHandler(DraggableListDragTarget_Drop);
            this.AllowDrop = true;
            this.Hide();
        }
          
        public DraggableListDragTarget(bool dontDrag)
        {
            InitializeComponent();
            this.Drop += new DragEventHandler(DraggableListDragTarget_Drop);
            this.AllowDrop = true;
            _DontDrag = dontDrag;
        }

        void DraggableListDragTarget_Drop(object sender, DragEventArgs e)
        {
            if (!_DontDrag)
            {
                Dropped(this, e);
            }
        }

        /// <summary>
        /// Write-only; the bitmap goes straight into the ImagePreview element.
        /// </summary>
        public BitmapSource PreviewImage
        {
            set
            {
                ImagePreview.Source = value;
            }
        }

        public void Show()
        {
            VisualStateManager.GoToState(this, "Expanded", true);
        }

        public void Hide()
        {
            VisualStateManager.GoToState(this, "Collapsed", true);
        }

        /// <summary>
        /// Reaches the same Expanded state as Show but jumps there without the transition.
        /// </summary>
        public void ShowFast()
        {
            VisualStateManager.GoToState(this, "Expanded", false);
        }

        public void Kill()
        {
            // start a timer to kill the object in 0.15 seconds
            this.Hide();
            // System.Timers.Timer fires on a thread-pool thread, so the handler marshals back to
            // the dispatcher before raising Dead; stopping the timer there ends the repeats it
            // would otherwise raise every 150 ms.
            Timer killTimer = new Timer(150);
            killTimer.Elapsed += (a,b) => this.Dispatcher.BeginInvoke(
                new System.Action(()=>
                {
                    if (Dead != null)
                    {
                        Dead(this, null);
                    }
                    killTimer.Stop();
                }));
            killTimer.Start();

        }
    }
}
