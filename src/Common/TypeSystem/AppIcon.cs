using Keysight.CommunicationsFabric.Protocol;
using System.IO;
using System.Windows.Media.Imaging;
using System.Linq;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// A class to hold an app icon
    /// </summary>
    public class AppIcon
    {
        public BitmapImage Image;

        /// <summary>
        /// Convert AppIcon to an Argmap
        /// </summary>
        /// <returns>Argmap</returns>
        public ArgMap ToArgArray()
        {
            ArgMap result = new ArgMap();
            return result;
        }

        /// <summary>
        /// Create an AppIcon from an Argmap.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static AppIcon FromArgArray(ArgMap args)
        {
            // This reads the "PngBytes" entry but does not use it, and returns an icon with no
            // image set.
            _ = args["PngBytes"];
            AppIcon icon = new AppIcon();
            return icon;
        }

        /// <summary>
        /// Create a BitmapImage from an array of bytes.
        /// </summary>
        /// <param name="bytes"></param>
        public void MakeImage(byte[] bytes)
        {
            Image = new BitmapImage();
            System.IO.MemoryStream memStream = new System.IO.MemoryStream(bytes);
            Image = new BitmapImage();
            Image.BeginInit();
            Image.StreamSource = memStream;
            // OnLoad decodes the whole image during EndInit, which is what allows the stream to be
            // closed right afterwards.
            Image.CacheOption = BitmapCacheOption.OnLoad;
            Image.EndInit();
            // Freezing makes the image read-only and usable from threads other than the one that
            // created it.
            Image.Freeze();

            memStream.Close();
            memStream.Dispose();

        }

        /// <summary>
        /// Convert a Memory Stream to an array of bytes.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private byte[] GetByteArray(Stream input)
        {

            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                // Copies in 16 KB chunks from the stream's current position until Read returns 0
                // at end of stream.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
