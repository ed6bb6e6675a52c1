using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Keysight.BenchVue.Common.UI
{
    /// <summary>
    /// Takes a picture of the whole desktop (all screens) and saves it as a PNG file in the temp
    /// folder, for attaching to a defect report.
    /// </summary>
    public static class BenchVueScreenShotSaver
    {
        /// <returns>The saved file's path.</returns>
        public static string TakeScreenShotAndSave()
        {
            var bounds = System.Windows.Forms.SystemInformation.VirtualScreen;
            var path = Path.Combine(Path.GetTempPath(), "ScreenShot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png");
            using (var bitmap = new Bitmap(bounds.Width, bounds.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);
                }
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }
    }
}
