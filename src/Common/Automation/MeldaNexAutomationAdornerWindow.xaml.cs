/*
 * An overlay window that lets mouse input pass through to windows below it, follows the cursor or
 * an element's screen position, and can animate toward a target element before closing itself. Its
 * extended styles are set once its native handle exists. ZipToElement and LeapToElement run a
 * timed loop on a background worker and send each step to the UI thread, so every change to the
 * window happens there.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.Automation
{
	public partial class BenchVueAutomationAdornerWindow : Window
	{
		private const int GWL_EXSTYLE = -20;
		private const uint WS_EX_LAYERED = 0x80000;
		private const uint WS_EX_TRANSPARENT = 0x20;

		/// <summary>
		/// Subtracted from the cursor position in UpdatePosition, so a chosen point of the window,
		/// not its top-left corner, stays under the cursor.
		/// </summary>
		public int OffsetX = 0;
		public int OffsetY = 0;

		/// <summary>
		/// This is used to figure out the DPI of the destination monitor.
		/// </summary>
		Visual _DpiReference = null;
		
		
		public BenchVueAutomationAdornerWindow()
		{
			this.InitializeComponent();
			this.SourceInitialized += this.DraggableListAdornerWindow_SourceInitialized;
		}

		private void DraggableListAdornerWindow_SourceInitialized(object sender, EventArgs e)
		{
			var win = new WindowInteropHelper(this);
			var handle = win.Handle;
			var extendedStyle = (uint)Win32Helpers.GetWindowLong(handle, GWL_EXSTYLE);
			// The existing extended styles are kept by OR-ing in the new flags; layered plus
			// transparent lets clicks fall through to whatever lies under the overlay.
			Win32Helpers.SetWindowLong(handle, GWL_EXSTYLE, extendedStyle | WS_EX_LAYERED | WS_EX_TRANSPARENT);
		}
		
		public void UpdatePosition(Visual dpiReference = null)
		{
			// A null argument keeps the stored reference, so later calls reuse the first visual
			// passed; with none stored, the window itself is used.
			if (this._DpiReference == null || dpiReference != null)
			{
				this._DpiReference = dpiReference;
			}
			var mousePosition = Win32Helpers.GetMousePosition(this._DpiReference ?? this);

			Top = mousePosition.Y - OffsetY;
			Left = mousePosition.X - OffsetX;
		}

		public void PositionOver(UIElement payload)
		{
			var locationFromScreen = payload.PointToScreen(new System.Windows.Point(0, 0));
			Left = locationFromScreen.X;
			Top = locationFromScreen.Y;
		}

		public void ZipToElement(UIElement Payload)
		{
			var start = DateTime.Now;
			var locationFromScreen = Payload.PointToScreen(new System.Windows.Point(0, 0));
			var worker = new BackgroundWorker();
			worker.DoWork += (a, b) =>
			{
				// About 12 steps of 20 ms, each removing a quarter of the remaining gap: a 400 px
				// gap becomes 300, then 225, and opacity goes 0.8, 0.6, and so on, from the gap
				// before each step.
				while (DateTime.Now < (start + TimeSpan.FromMilliseconds(250)))
				{
					Utility.BeginInvokeSafe(() =>
					{
						var xDiff = Left - locationFromScreen.X;
						var yDiff = Top - locationFromScreen.Y;

						//Slowly narrow the difference
						Left -= xDiff / 4;
						Top -= yDiff / 4;
						this.Opacity = (Math.Abs(xDiff) + Math.Abs(yDiff)) / 500.0;
					});
					Thread.Sleep(20); //50Hz
				}

				//Completely close when the window is out of sight
				Utility.BeginInvokeSafe(() => { this.Close(); });
				
			};
			worker.RunWorkerAsync();
		}
	
		public void LeapToElement(UIElement Payload)
		{
			var start = DateTime.Now;
			var locationFromScreen = Payload.PointToScreen(new System.Windows.Point(0, 0));
			var startDiffX = Left - locationFromScreen.X;
			var startDiffY = Top - locationFromScreen.Y;
			var halfDiffX = startDiffX * .5;
			var halfDiffY = startDiffY * .5;
			// Step size starts at 1 px toward the target and grows 1.5 times per step until the
			// remaining gap is under half the starting gap; after that it eases by quarters.
			double acceleratorX = startDiffX < 0 ? -1 : 1;
			double acceleratorY = startDiffY < 0 ? -1 : 1;
			var worker = new BackgroundWorker();
			worker.DoWork += (a, b) =>
			{
				while (DateTime.Now < (start + TimeSpan.FromMilliseconds(350)))
				{
					Utility.BeginInvokeSafe(() =>
					{
						var xDiff = Left - locationFromScreen.X;
						var yDiff = Top - locationFromScreen.Y;

						if (Math.Abs(xDiff) > Math.Abs(halfDiffX))
						{
							Left -= acceleratorX;
							acceleratorX *= 1.5;
						}
						else
						{
							Left -= xDiff / 4;
							// The divisor is half the starting distance, so opacity is about 1 at
							// the halfway point and fades toward 0; it changes only while the
							// horizontal gap is in its easing phase.
							this.Opacity = (Math.Abs(xDiff) + Math.Abs(yDiff)) / (.5 * (Math.Abs(startDiffX) + Math.Abs(startDiffY)));
						}
						if (Math.Abs(yDiff) > Math.Abs(halfDiffY))
						{
							Top -= acceleratorY;
							acceleratorY *= 1.5;
						}
						else
						{
							Top -= yDiff / 4;

						}
						
					});
					Thread.Sleep(20); //50Hz
				}

				//Completely close when the window is out of sight
				Utility.BeginInvokeSafe(() => { this.Close(); });
			};
			worker.RunWorkerAsync();

		}
		public void SetContent(FrameworkElement element)
		{
			this.Content = element;
			this.Width = element.Width;
			this.Height = element.Height;
		}
	}
}
