using System;
using Keysight.CommunicationsFabric.Protocol;
using System.Windows.Media.Imaging;
namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// InstrumentIcon container maintains the appearance of the icon used for instruments
    /// </summary>
	public class InstrumentIcon : ModelBase
	{
        /// <summary>
        /// Image that represents the icon
        /// </summary>
        public BitmapSource Image
        {
            get
            {
                return _Image;
            }
            set
            {
                _Image = value;
                RaiseChanged(() => Image);
            }
        }

        private BitmapSource _Image = null;

        /// <summary>
        /// Raw bytes of the image for transport purposes
        /// </summary>
        public byte[] ImageBytes = null;


        /// <summary>
        /// Construct the data container into a form suitable for transport by Communications Fabric
        /// </summary>
        public ArgMap ToArgArray()
        {
            ArgMap retMap = new ArgMap();

            // A live Image takes precedence. ImageBytes is sent only when Image is null, and it
            // may be null too, giving a PngBytes entry with no data.
            if (null != Image)
            {
                retMap = KFImageEncoder.ImageToArgArray(Image);
            }
            else
            {
                retMap = KFImageEncoder.ImageToArgArray(ImageBytes);
            }


            return retMap;
        }

        /// <summary>
        /// Reconstruct an InstrumentIcon object from communications fabric data. 
        /// </summary>
        public static InstrumentIcon FromArgArray(ArgMap args)
        {
            if (args != null && args.Count > 0)
            {
                InstrumentIcon retVal = new InstrumentIcon();
                retVal.Image = KFImageEncoder.ImageFromArgArray(args);
                // PngBytes may arrive as a byte array or as an ArgList of numbers. The as-cast
                // gives null for the list form, which is handled below.
                retVal.ImageBytes = (args["PngBytes"] as byte[]);


                if (args["PngBytes"] is ArgList && retVal.ImageBytes == null)
                {
                    ArgList imgBytesList = args.GetArgList("PngBytes");
                    retVal.ImageBytes = new byte[imgBytesList.Count];
                    for (int i = 0; i < imgBytesList.Count; i++)
                    {
                        // Each element must be a boxed long, because the unboxing cast fails for
                        // any other numeric type. Only the low-order byte is kept, so 200 becomes
                        // 0xC8.
                        retVal.ImageBytes[i] = BitConverter.GetBytes((long)imgBytesList[i])[0];
                    }
                }
                
                return retVal;

            }

            // A null or empty map gives an icon with neither Image nor ImageBytes.
            return new InstrumentIcon();
        }

        /// <summary>
        /// construct an image from the raw bytes of the image data.
        /// </summary>
        public void MakeImage()
        {
            // ImageBytes must be set first; a null array makes the MemoryStream constructor throw.
            Image = KFImageEncoder.TranslateToBitmapSource(ImageBytes);
        }

        /// <summary>
        /// Construct raw image bytes out of the contents of the image
        /// </summary>
        public void MakeBytes()
        {
            // Image must be set first; the PNG encoder cannot create a frame from null.
            ImageBytes = KFImageEncoder.TranslateToBytes(Image);            
        }
	}
}
