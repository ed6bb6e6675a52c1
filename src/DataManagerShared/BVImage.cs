using System;
using System.IO;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// An encoded image (the bytes of a GIF, JPEG, PNG, TIFF or bitmap file) and its type, as a
    /// BVVariant carries it.
    /// </summary>
    public class BVImage
    {
        const string _image_type_key = "BVImageType";
        const string _image_data_key = "BVImageData";

        public ImageTypeEnum ImageType { get; private set; }
        public byte[] ImageData { get; private set; }

        public BVImage(byte[] data, ImageTypeEnum type)
        {
            ImageData = data;
            ImageType = type;
        }

        public BVImage(ArgMap p) : this((byte[])p.Get(_image_data_key), (ImageTypeEnum)p.GetInt(_image_type_key, 0))
        {
        }

        public ArgMap ToArgMap()
        {
            return new ArgMap { { _image_type_key, (int)ImageType }, { _image_data_key, ImageData } };
        }

        /// <summary>One byte of type, then the image bytes.</summary>
        public byte[] ToBinaryFormat()
        {
            byte[] ret = new byte[ImageData.Length + 1];
            ret[0] = (byte)ImageType;
            Array.Copy(ImageData, 0, ret, 1, ImageData.Length);
            return ret;
        }

        /// <summary>Null when the bytes hold no image of a known type.</summary>
        public static BVImage FromBinaryFormat(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 2 || !Enum.IsDefined(typeof(ImageTypeEnum), (int)bytes[0]))
                return null;
            byte[] data = new byte[bytes.Length - 1];
            Array.Copy(bytes, 1, data, 0, data.Length);
            return new BVImage(data, (ImageTypeEnum)bytes[0]);
        }

        public void SaveImageToFile(string path)
        {
            File.WriteAllBytes(path, ImageData);
        }
    }
}
