namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Font chooser for the text tool: a family list, a size and bold/italic choices. Typeface and
    /// FaceSize give the font set in it; OK closes it with a true result.
    /// </summary>
    public class FontDialog : BenchVueDialogWindow
    {
        private readonly ListBox families = new ListBox { Height = 200, Width = 220 };
        private readonly TextBox size = new TextBox { Width = 60, Margin = new Thickness(0, 5, 0, 5) };
        private readonly CheckBox bold = new CheckBox { Content = "B", FontWeight = FontWeights.Bold };
        private readonly CheckBox italic = new CheckBox { Content = "I", FontStyle = FontStyles.Italic };
        private FontStretch stretch = FontStretches.Normal;

        public FontDialog()
        {
            BenchVueDialogButton = BenchVueDialogButtonOptions.ButtonOKCancel;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            families.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source).ToList();
            families.DisplayMemberPath = "Source";
            var panel = new StackPanel { Margin = new Thickness(5) };
            panel.Children.Add(families);
            panel.Children.Add(size);
            panel.Children.Add(bold);
            panel.Children.Add(italic);
            Content = panel;
        }

        /// <summary>Font size in device-independent units; an unreadable entry keeps the size given.</summary>
        public double FaceSize
        {
            get
            {
                double value;
                return double.TryParse(size.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) && value > 0 ? value : faceSize;
            }
            set
            {
                faceSize = value;
                size.Text = value.ToString("0.##", CultureInfo.CurrentCulture);
            }
        }

        private double faceSize = 12;

        public Typeface Typeface
        {
            get
            {
                var family = families.SelectedItem as FontFamily ?? new FontFamily("Tahoma");
                return new Typeface(family, italic.IsChecked == true ? FontStyles.Italic : FontStyles.Normal,
                    bold.IsChecked == true ? FontWeights.Bold : FontWeights.Normal, stretch);
            }
            set
            {
                families.SelectedItem = ((System.Collections.Generic.List<FontFamily>)families.ItemsSource)
                    .FirstOrDefault(f => f.Source == value.FontFamily.Source);
                families.ScrollIntoView(families.SelectedItem ?? families.Items[0]);
                bold.IsChecked = value.Weight.ToOpenTypeWeight() >= FontWeights.Bold.ToOpenTypeWeight();
                italic.IsChecked = value.Style != FontStyles.Normal;
                stretch = value.Stretch;
            }
        }
    }
}
