/*
 * Holds the annotation tool's pen and text font settings with their defaults.
 */
namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System.Windows.Media;

    /// <summary>The annotation tool's settings, kept in an XML file by SettingsManager.</summary>
    public class Settings
    {
        /// <summary>
        /// Defaults are a red line of width 1 and size 12 Tahoma text, with style, weight and
        /// stretch all Normal.
        /// </summary>
        public Settings()
        {
            LineWidth = 1;
            ObjectColor = Colors.Red;
            TextFontFamilyName = "Tahoma";
            TextFontSize = 12;
            // Style, weight and stretch are kept as names rather than as WPF font types.
            TextFontStyle = "Normal";
            TextFontWeight = "Normal";
            TextFontStretch = "Normal";
        }

        public double LineWidth { get; set; }
        public Color ObjectColor { get; set; }
        public string TextFontFamilyName { get; set; }
        public double TextFontSize { get; set; }
        public string TextFontStyle { get; set; }
        public string TextFontWeight { get; set; }
        public string TextFontStretch { get; set; }
    }
}
