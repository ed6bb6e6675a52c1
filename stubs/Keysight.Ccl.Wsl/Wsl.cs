// Stand-in for Keysight.Ccl.Wsl, the maker's WPF control and theme library: the trace palette, the logo image
// element and the theme resource keys the program looks up. Compile stand-in (WPF does not run here).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Keysight.Ccl.Wsl
{
    /// <summary>The theme's resource keys the program looks up by name, each with a plain value
    /// (merge into the application's resources).</summary>
    public class WslThemeResources : ResourceDictionary
    {
        public WslThemeResources()
        {
            var d = this;
            d["WslCaptionFontSizeKey"] = 14.0;
            d["WslMessageFontFamilyKey"] = new FontFamily("Segoe UI");
            d["WslMessageFontSizeKey"] = 12.0;
            d["WslMessageFontStyleKey"] = FontStyles.Normal;
            d["WslMessageFontWeightKey"] = FontWeights.Normal;
            d["Control.Static.Foreground"] = Brushes.Black;
            d["Control.Color.MediumLight"] = Color.FromRgb(0xC8, 0xC8, 0xC8);
            d["Control.Color.MediumDark"] = Color.FromRgb(0x64, 0x64, 0x64);
            d["Layout.ForegroundPanel.Group.Background.Dark.Brush"] = Brushes.DimGray;
        }
    }
}

namespace Keysight.Ccl.Wsl.UI.Media
{
    /// <summary>The trace colour palette.</summary>
    public static class TraceColors
    {
        public static Color Trace1Color { get { return Color.FromRgb(0xFF, 0xC0, 0x00); } }
        public static Color Trace2Color { get { return Color.FromRgb(0x00, 0xB0, 0xF0); } }
        public static Color Trace3Color { get { return Color.FromRgb(0xFF, 0x40, 0xFF); } }
        public static Color Trace4Color { get { return Color.FromRgb(0x00, 0xD0, 0x40); } }
        public static Color Trace5Color { get { return Color.FromRgb(0xFF, 0x50, 0x50); } }
        public static Color Trace6Color { get { return Color.FromRgb(0x60, 0x80, 0xFF); } }
        public static Color Trace7Color { get { return Color.FromRgb(0xFF, 0xFF, 0x60); } }
        public static Color Trace8Color { get { return Color.FromRgb(0x80, 0xFF, 0xFF); } }
        public static Color Trace9Color { get { return Color.FromRgb(0xFF, 0x90, 0x30); } }
        public static Color Trace10Color { get { return Color.FromRgb(0xA0, 0x60, 0xFF); } }
        public static Color Trace11Color { get { return Color.FromRgb(0xA0, 0xFF, 0x60); } }
        public static Color Trace12Color { get { return Color.FromRgb(0xFF, 0xA0, 0xC0); } }
    }
}

namespace Keysight.Ccl.Wsl.UI.Controls.DynamicVectorImages
{
    /// <summary>The maker's logo drawn as a vector element (stand-in: an empty box of the size given).</summary>
    public class KeysightLogoImage : Viewbox
    {
    }
}
