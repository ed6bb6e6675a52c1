using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.UI.Controls.MagicInput
{
    /// <summary>
    /// Up and down spin buttons above and below a text box, labelled with the field's name. The
    /// buttons repeat while held and pass the adorned box to UpCommand/DownCommand; Escape raises
    /// EscapePressed.
    /// </summary>
    public class UpDownButtonAdorner : UserControl
    {
        private const double ButtonHeight = 14;
        private readonly RepeatButton _up = new RepeatButton { Height = ButtonHeight, Content = "\u25B2", FontSize = 8, Focusable = true };
        private readonly RepeatButton _down = new RepeatButton { Height = ButtonHeight, Content = "\u25BC", FontSize = 8, Focusable = true };
        private readonly TextBlock _label = new TextBlock { FontSize = 9, HorizontalAlignment = HorizontalAlignment.Center };

        public event EventHandler EscapePressed;

        public UpDownButtonAdorner()
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ButtonHeight) });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ButtonHeight) });
            Grid.SetRow(_label, 1);
            Grid.SetRow(_down, 2);
            _label.VerticalAlignment = VerticalAlignment.Bottom;
            _label.IsHitTestVisible = false;
            grid.Children.Add(_up);
            grid.Children.Add(_label);
            grid.Children.Add(_down);
            Content = grid;
            PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape && EscapePressed != null)
                {
                    EscapePressed(this, EventArgs.Empty);
                    e.Handled = true;
                }
            };
        }

        /// <summary>The text box the buttons step.</summary>
        public TextBox AdornedBox { get; private set; }

        /// <summary>How far the buttons reach above the adorned box.</summary>
        public double RequiredVerticalOffset
        {
            get { return ButtonHeight; }
        }

        public string ButtonLabel
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        public ICommand UpCommand
        {
            get { return _up.Command; }
            set { _up.Command = value; }
        }

        public ICommand DownCommand
        {
            get { return _down.Command; }
            set { _down.Command = value; }
        }

        /// <summary>
        /// Attaches the buttons to a box: the buttons span the box (a wide field gets wider buttons) and
        /// step commandTarget.
        /// </summary>
        public void SetAdornedElement(TextBox box, bool isWideField, TextBox commandTarget)
        {
            AdornedBox = box;
            Width = box.ActualWidth * (isWideField ? 1.5 : 1.0);
            Height = box.ActualHeight + 2 * ButtonHeight;
            _up.CommandParameter = commandTarget;
            _down.CommandParameter = commandTarget;
        }

        /// <summary>True while focus is on the buttons.</summary>
        public bool CheckFocus()
        {
            return IsKeyboardFocusWithin;
        }

        /// <summary>Stops a held button from repeating.</summary>
        public void KillSpinIncrement()
        {
            _up.ReleaseMouseCapture();
            _down.ReleaseMouseCapture();
        }
    }
}
