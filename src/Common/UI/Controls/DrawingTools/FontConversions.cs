namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools.Utilities
{
    using System.Globalization;
    using System.Windows;

    /// <summary>Font style, weight and stretch to and from the names kept in the settings file.</summary>
    public static class FontConversions
    {
        public static FontStyle FontStyleFromString(string value)
        {
            return string.IsNullOrEmpty(value) ? FontStyles.Normal : (FontStyle)new FontStyleConverter().ConvertFromString(null, CultureInfo.InvariantCulture, value);
        }

        public static string FontStyleToString(FontStyle value)
        {
            return new FontStyleConverter().ConvertToString(null, CultureInfo.InvariantCulture, value);
        }

        public static FontWeight FontWeightFromString(string value)
        {
            return string.IsNullOrEmpty(value) ? FontWeights.Normal : (FontWeight)new FontWeightConverter().ConvertFromString(null, CultureInfo.InvariantCulture, value);
        }

        public static string FontWeightToString(FontWeight value)
        {
            return new FontWeightConverter().ConvertToString(null, CultureInfo.InvariantCulture, value);
        }

        public static FontStretch FontStretchFromString(string value)
        {
            return string.IsNullOrEmpty(value) ? FontStretches.Normal : (FontStretch)new FontStretchConverter().ConvertFromString(null, CultureInfo.InvariantCulture, value);
        }

        public static string FontStretchToString(FontStretch value)
        {
            return new FontStretchConverter().ConvertToString(null, CultureInfo.InvariantCulture, value);
        }
    }
}
