using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Keysight.BenchVue.Common.UI.Controls
{
	/// <summary>
	/// Dialog window of the program: a BenchVueWindow whose template shows DialogTitle and the button
	/// set named by BenchVueDialogButton (parts BUTTON_OK, BUTTON_CANCEL, BUTTON_YES, BUTTON_NO,
	/// BUTTON_CLOSE). A button sets UserSelection and closes the dialog with its result.
	/// </summary>
	public class BenchVueDialogWindow : BenchVueWindow
	{
		public static readonly DependencyProperty DialogTitleProperty =
			DependencyProperty.Register("DialogTitle", typeof(string), typeof(BenchVueDialogWindow), new UIPropertyMetadata(""));
		public string DialogTitle
		{
			get { return (string)GetValue(DialogTitleProperty); }
			set { SetValue(DialogTitleProperty, value); }
		}

		public static readonly DependencyProperty OkStringProperty =
			DependencyProperty.Register("OkString", typeof(string), typeof(BenchVueDialogWindow), new UIPropertyMetadata("OK"));
		public string OkString
		{
			get { return (string)GetValue(OkStringProperty); }
			set { SetValue(OkStringProperty, value); }
		}

		public static readonly DependencyProperty BenchVueDialogButtonProperty =
			DependencyProperty.Register("BenchVueDialogButton", typeof(BenchVueDialogButtonOptions), typeof(BenchVueDialogWindow),
				new UIPropertyMetadata(BenchVueDialogButtonOptions.ButtonOK));
		public BenchVueDialogButtonOptions BenchVueDialogButton
		{
			get { return (BenchVueDialogButtonOptions)GetValue(BenchVueDialogButtonProperty); }
			set { SetValue(BenchVueDialogButtonProperty, value); }
		}

		public BenchVueDialogUserSelection UserSelection { get; private set; }

		static BenchVueDialogWindow()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(BenchVueDialogWindow), new FrameworkPropertyMetadata(typeof(BenchVueDialogWindow)));
		}

		public BenchVueDialogWindow()
		{
			MinimizeVisible = false;
			MaximizeVisible = false;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			Hook("BUTTON_OK", BenchVueDialogUserSelection.eOk, true);
			Hook("BUTTON_YES", BenchVueDialogUserSelection.eYes, true);
			Hook("BUTTON_NO", BenchVueDialogUserSelection.eNo, false);
			Hook("BUTTON_CANCEL", BenchVueDialogUserSelection.eCancel, false);
			Hook("BUTTON_CLOSE", BenchVueDialogUserSelection.eClose, false);
		}

		private void Hook(string part, BenchVueDialogUserSelection selection, bool result)
		{
			var button = GetTemplateChild(part) as Button;
			if (button != null)
			{
				button.Click += (s, e) =>
				{
					UserSelection = selection;
					if (IsModal)
						DialogResult = result;
					else
						Close();
				};
			}
		}

		private bool IsModal;

		/// <summary>
		/// Shows the dialog modally; with ownedByMainWindow the application's main window (when shown)
		/// owns it.
		/// </summary>
		public bool? ShowDialogModal(bool ownedByMainWindow)
		{
			var main = Application.Current != null ? Application.Current.MainWindow : null;
			return ShowDialogModal(ownedByMainWindow && main != this && main != null && main.IsVisible ? main : null);
		}

		/// <summary>Shows the dialog modally, owned by the given window (none when null).</summary>
		public bool? ShowDialogModal(Window owner)
		{
			if (owner != null)
				Owner = owner;
			IsModal = true;
			try { return ShowDialog(); }
			finally { IsModal = false; }
		}

		/// <summary>Shows the dialog modally, owned by the native window handle (none when zero).</summary>
		public bool? ShowDialogModal(IntPtr owner)
		{
			if (owner != IntPtr.Zero)
				new WindowInteropHelper(this).Owner = owner;
			return ShowDialogModal((Window)null);
		}

		/// <summary>Shows a message with the given buttons over the main window.</summary>
		public static bool? ShowDialog(string title, string message, BenchVueDialogButtonOptions buttons)
		{
			var dialog = new BenchVueDialogWindow
			{
				DialogTitle = title,
				Title = title,
				BenchVueDialogButton = buttons,
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
				ShowInTaskbar = false,
				Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(5) }
			};
			return dialog.ShowDialogModal(true);
		}
	}
}
