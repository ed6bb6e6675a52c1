// Stand-in for Keysight.Ccl.Wsl, the maker's WPF control and theme library: the trace palette and the logo image
// element. Compile stand-in (WPF does not run here).
using System.Windows.Controls;
using System.Windows.Media;

namespace Keysight.Ccl.Wsl.UI.Media
{
    /// <summary>The trace colour palette.</summary>
    public static class TraceColors
    {
        public static Color Trace1Color { get { return Color.FromRgb(0xFF, 0xC0, 0x00); } }
        public static Color Trace2Color { get { return Color.FromRgb(0x00, 0xB0, 0xF0); } }
        public static Color Trace3Color { get { return Color.FromRgb(0xFF, 0x66, 0xCC); } }
        public static Color Trace4Color { get { return Color.FromRgb(0x92, 0xD0, 0x50); } }
        public static Color Trace5Color { get { return Color.FromRgb(0xFF, 0x99, 0x00); } }
        public static Color Trace6Color { get { return Color.FromRgb(0xB4, 0xA7, 0xD6); } }
        public static Color Trace7Color { get { return Color.FromRgb(0xFF, 0x33, 0x33); } }
        public static Color Trace8Color { get { return Color.FromRgb(0x33, 0xCC, 0xCC); } }
        public static Color Trace9Color { get { return Color.FromRgb(0xCC, 0x99, 0x66); } }
        public static Color Trace10Color { get { return Color.FromRgb(0x66, 0x99, 0xFF); } }
        public static Color Trace11Color { get { return Color.FromRgb(0xFF, 0xFF, 0x66); } }
        public static Color Trace12Color { get { return Color.FromRgb(0xCC, 0xCC, 0xCC); } }
    }
}

namespace Keysight.Ccl.Wsl.UI.Controls.DynamicVectorImages
{
    /// <summary>The maker's logo drawn as a vector element (stand-in: an empty box of the size given).</summary>
    public class KeysightLogoImage : Viewbox
    {
    }
}
