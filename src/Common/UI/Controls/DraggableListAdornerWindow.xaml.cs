/*
 * A borderless drag image that follows the pointer or flies to an element, then closes itself.
 * Once its handle exists it is made click-through, so the pointer still reaches windows below it.
 * UpdatePosition centres it on the cursor and PositionOver pins its top-left corner to an element.
 * ZipToElement and LeapToElement start background loops that post position and opacity changes to
 * the dispatcher every 20 ms and then post Close. SetContent supplies the size that the centring
 * maths relies on.
 */
using Keysight.BenchVue.Common.TypeSystem;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.ComponentModel;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for DraggableListAdornerWindow.xaml
    /// </summary>
    public partial class DraggableListAdornerWindow : Window
    {
        /// <summary>
        /// Index of the extended-style word for GetWindowLong and SetWindowLong.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const uint WS_EX_LAYERED = 0x80000;
        private const uint WS_EX_TRANSPARENT = 0x20;

        Visual _DpiReference = null;

        public DraggableListAdornerWindow() : base()
        {
            InitializeComponent();
            this.SourceInitialized += DraggableListAdornerWindow_SourceInitialized;
        }

        /// <summary>
        /// Runs on SourceInitialized because the HWND does not exist before then. ORing the flags
        /// keeps the existing extended styles, and layered plus transparent lets mouse input pass
        /// through.
        /// </summary>
        private void DraggableListAdornerWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            uint extendedStyle = (uint)Win32Helpers.GetWindowLong(hwnd, GWL_EXSTYLE);
            Win32Helpers.SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_LAYERED | WS_EX_TRANSPARENT);
        }

        public void UpdatePosition(Visual dpiReference = null)
        {
            // The first reference given is kept, and later calls without an argument reuse it. For
            // example, UpdatePosition(list) followed by UpdatePosition() still measures against
            // list, while a new non-null argument replaces it.
            if (_DpiReference == null || dpiReference != null)
            {
                _DpiReference = dpiReference;
            }
            var pos = Win32Helpers.GetMousePosition(_DpiReference == null ? this : _DpiReference);
            // Centres the window on the pointer. With Height 40 and a pointer Y of 300, Top
            // becomes 280.
            Top = pos.Y - this.Height / 2;
            Left = pos.X - this.Width / 2;
        }

        public void PositionOver(UIElement payload)
        {
            var src = PresentationSource.FromVisual(payload);
            // Without a presentation source the element is not on screen, and PointToScreen would
            // throw, so the window stays where it is.
            if (src == null)
            {
                return;
            }
            Point point = payload.PointToScreen(new Point(0, 0));
            Left = point.X;
            Top = point.Y;
        }

        public void ZipToElement(UIElement Payload)
        {
            DateTime start = DateTime.Now;
            Point locationFromScreen = Payload.PointToScreen(new Point(0, 0));
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate (object s, DoWorkEventArgs args)
            {
                // The worker thread only sleeps and posts, while each posted action reads and
                // writes the window on the UI thread. Each tick closes a quarter of the remaining
                // gap, so about twelve ticks leave roughly (3/4)^12 of it. Opacity is the
                // Manhattan gap divided by 500, so a 100 px gap gives 0.2.
                while (DateTime.Now < start + TimeSpan.FromMilliseconds(250))
                {
                    Utility.BeginInvokeSafe(new System.Action(()  =>
                    {
                        double diffX = Left - locationFromScreen.X;
                        double diffY = Top - locationFromScreen.Y;
                        Left -= diffX / 4;
                        Top -= diffY / 4;
                        this.Opacity = (Math.Abs(diffX) + Math.Abs(diffY)) / 500;
                    }));
                    System.Threading.Thread.Sleep(20);
                }
                // Posted after every move action, so it runs after them.
                Utility.BeginInvokeSafe(new System.Action(()  =>
                {
                    Close();
                }));
            };
            worker.RunWorkerAsync();
        }

        public void LeapToElement(UIElement Payload)
        {
            DateTime start = DateTime.Now;
            Point locationFromScreen = new Point(0, 0);
            // An element not yet connected to a presentation source makes PointToScreen throw. It
            // is retried once after 50 ms and, if it still fails, the leap targets the screen
            // origin.
            try
            {
                locationFromScreen = Payload.PointToScreen(new Point(0, 0));
            }
            catch (InvalidOperationException exception)
            {
                BenchVueLogger.Instance.Log("[DraggableListAdornerWindow.LeapToElement] InvalidOperation leaping: {0}{1}", exception.Message, exception.StackTrace);
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += delegate (object s, DoWorkEventArgs args)
                {
                    System.Threading.Thread.Sleep(50);
                    Utility.BeginInvokeSafe(new System.Action(()  =>
                    {
                        try
                        {
                            locationFromScreen = Payload.PointToScreen(new Point(0, 0));
                            CompleteLeap(start, locationFromScreen);
                        }
                        catch (InvalidOperationException e)
                        {
                            BenchVueLogger.Instance.Log("[DraggableListAdornerWindow.LeapToElement] Still invalidOperation leaping: {0}{1}", e.Message, e.StackTrace);

                            CompleteLeap(start, new Point(0, 0));
                        }
                    }));
                };
                worker.RunWorkerAsync();
                return;

            }
            CompleteLeap(start, locationFromScreen);
        }

        /// <summary>
        /// Each axis first accelerates away from its start with steps of 1, 1.5, 2.25 and so on
        /// pixels until half the distance remains, then eases by quarters. The start time comes
        /// from LeapToElement, so a retry delay shortens the 350 ms run.
        /// </summary>
        private void CompleteLeap(DateTime start, Point locationFromScreen)
        {
            double startDiffX = Left - locationFromScreen.X;
            double startDiffY = Top - locationFromScreen.Y;
            double halfDiffX = startDiffX * .5;
            double halfDiffY = startDiffY * .5;
            // The sign makes the subtraction head toward the target. With Left 100 and target 300
            // the difference is -200, so the accelerator is -1 and Left grows.
            double acceleratorX = (startDiffX < 0 ? -1 : 1);
            double acceleratorY = (startDiffY < 0 ? -1 : 1);

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate (object s, DoWorkEventArgs args)
            {
                while (DateTime.Now < start + TimeSpan.FromMilliseconds(350))
                {
                    Utility.BeginInvokeSafe(new System.Action(()  =>
                    {
                        double diffX = Left - locationFromScreen.X;
                        double diffY = Top - locationFromScreen.Y;

                        if (Math.Abs(diffX) > Math.Abs(halfDiffX))
                        {
                            Left -= acceleratorX;
                            acceleratorX *= 1.5;
                        }
                        else
                        {
                            Left -= diffX / 4;
                            // Opacity is set only while X is easing. It is 1 at the halfway gap
                            // and falls toward 0 at arrival.
                            this.Opacity = (Math.Abs(diffX) + Math.Abs(diffY)) / (0.5 * (Math.Abs(startDiffX) + Math.Abs(startDiffY)));
                        }


                        if (Math.Abs(diffY) > Math.Abs(halfDiffY))
                        {
                            Top -= acceleratorY;
                            acceleratorY *= 1.5;
                        }
                        else
                        {
                            Top -= diffY / 4;
                        }
                    }));
                    System.Threading.Thread.Sleep(20);
                }
                Utility.BeginInvokeSafe(new System.Action(()  =>
                {
                    Close();
                }));
            };
            worker.RunWorkerAsync();
        }

        public void SetContent(FrameworkElement element)
        {
            // Copies the element's explicit size, which UpdatePosition halves to centre the
            // window.
            Content = element;
            Width = element.Width;
            Height = element.Height;
        }
    }
}
