namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    /// <summary>
    /// A swatch button that opens a palette. Picking a color sets SelectedColor (raising
    /// SelectedColorChanged) and closes the palette (raising ColorPickerClosed).
    /// </summary>
    public class ColorPicker : UserControl
    {
        private static readonly Color[] Palette =
        {
            Colors.Black, Colors.White, Colors.Gray, Colors.Red, Colors.Orange, Colors.Yellow,
            Colors.Green, Colors.Cyan, Colors.Blue, Colors.Purple, Colors.Magenta, Colors.Brown
        };

        private readonly Border swatch = new Border { Width = 20, Height = 20, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
        private readonly Popup popup = new Popup { StaysOpen = false };
        private Color selectedColor = Colors.Black;

        public event Action<Color> SelectedColorChanged;
        public event Action<bool> ColorPickerClosed;

        public ColorPicker()
        {
            var button = new ToggleButton { Content = swatch };
            var palette = new UniformGrid { Columns = 6, Background = Brushes.White };
            foreach (var color in Palette)
            {
                var c = color;
                var pick = new Button { Width = 20, Height = 20, Margin = new Thickness(1), Background = new SolidColorBrush(c) };
                pick.Click += (s, e) => { SelectedColor = c; popup.IsOpen = false; };
                palette.Children.Add(pick);
            }
            popup.Child = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = palette };
            popup.PlacementTarget = button;
            button.Click += (s, e) => popup.IsOpen = true;
            popup.Closed += (s, e) =>
            {
                button.IsChecked = false;
                if (ColorPickerClosed != null)
                    ColorPickerClosed(true);
            };
            var panel = new Grid();
            panel.Children.Add(button);
            panel.Children.Add(popup);
            Content = panel;
            swatch.Background = new SolidColorBrush(selectedColor);
        }

        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                selectedColor = value;
                swatch.Background = new SolidColorBrush(value);
                if (SelectedColorChanged != null)
                    SelectedColorChanged(value);
            }
        }
    }
}
