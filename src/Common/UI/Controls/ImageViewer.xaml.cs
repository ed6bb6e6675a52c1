/*
 * Hosts a drawing canvas, and when no settings file exists it first saves default text settings
 * for the drawing tools before building its XAML content.
 */
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for ImageViewer.xaml
    /// </summary>
    public partial class ImageViewer : UserControl
    {
        public ImageViewer()
        {
            if(Keysight.BenchVue.Common.UI.Controls.DrawingTools.SettingsManager.IsSettingFileExist== false)
            {
                // 20 points converted to 96-per-inch units: 20 * 96 / 72 ≈ 26.67.
                Keysight.BenchVue.Common.UI.Controls.DrawingTools.SettingsManager.ApplicationSettings.TextFontSize = 20 * 96.0 / 72.0;
                Keysight.BenchVue.Common.UI.Controls.DrawingTools.SettingsManager.ApplicationSettings.TextFontFamilyName = "Verdana";
                Keysight.BenchVue.Common.UI.Controls.DrawingTools.SettingsManager.SaveSettings();
            }

            InitializeComponent();
        }

        /// <summary>
        /// Exposes the canvas named in the XAML.
        /// </summary>
        public Keysight.BenchVue.Common.UI.Controls.DrawingTools.DrawingCanvas Canvas => drawingCanvas;
    }
}
