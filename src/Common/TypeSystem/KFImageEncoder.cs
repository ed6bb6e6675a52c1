/*
 * Converts images between WPF BitmapSource objects, PNG byte arrays and the ArgMap form used by
 * the Communications Fabric, where the bytes sit under the "PngBytes" key. Encoding goes through
 * PngBitmapEncoder, and decoding accepts the bytes either as a byte array or as an ArgList of
 * numbers, then rebuilds a frozen BitmapSource.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
	public class KFImageEncoder
	{
        public static ArgMap ImageToArgArray(BitmapSource Image)
        {
            ArgMap returnMap = new ArgMap();

            byte[] bytes;
            if (null != Image)
            {
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(Image));
                MemoryStream memStream = new MemoryStream(); 
                encoder.Save(memStream);
                // Saving leaves the stream at its end, and GetByteArray reads from the current
                // position, so without this rewind it would return an empty array.
                memStream.Position = 0;
                bytes = GetByteArray(memStream);
                memStream.Close();
                memStream.Dispose();
            }
            else
            {
                bytes = null;
            }
            // A null image still adds the key with a null value, so ImageFromArgArray later
            // returns null for it rather than failing.
            returnMap.Add("PngBytes", bytes);
            return returnMap;
        }

        public static ArgMap ImageToArgArray(byte[] imageBytes)
        {
            ArgMap returnMap = new ArgMap();
            returnMap.Add("PngBytes", imageBytes);
            return returnMap;
        }

        public static BitmapSource ImageFromArgArray(ArgMap args)
        {
            BitmapSource arg = null;
            if (args != null)
            {
                byte[] arr = args["PngBytes"] as byte[];

                // The bytes may arrive as an ArgList instead of a byte array; each element is
                // unboxed as a long and only the first byte from BitConverter is kept, so 200
                // becomes byte 200 on a little-endian machine.
                if (args["PngBytes"] is ArgList && arr == null)
                {
                    ArgList imgBytesList = args.GetArgList("PngBytes");
                    arr = new byte[imgBytesList.Count];
                    for (int i = 0; i < imgBytesList.Count; i++)
                    {
                        arr[i] = BitConverter.GetBytes((long)imgBytesList[i])[0];
                    }
                }

                if (arr != null)
                {
                    arg = TranslateToBitmapSource(arr);
                }

                return arg;

            }

            return null;
        }

        public static BitmapSource TranslateToBitmapSource(byte[] bytes)
        {
            MemoryStream memStream = new MemoryStream(bytes);
            BitmapImage img = new BitmapImage();

            img.BeginInit();
            img.StreamSource = memStream;
            // OnLoad makes EndInit read the whole stream, so the stream can be closed below, and
            // Freeze lets the image be used from other threads.
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.EndInit();
            img.Freeze();
            memStream.Close();
            memStream.Dispose();
            return img;
        }

        public static byte[] TranslateToBytes(BitmapSource image)
        {
            byte[] pngArray;

            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (MemoryStream memStream = new MemoryStream())
            {
                encoder.Save(memStream);
                pngArray = memStream.ToArray();
            }

            return pngArray;
        }

        private static byte[] GetByteArray(Stream input)
        {
            // Copies the stream from its current position to its end in chunks of 16 KB.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
