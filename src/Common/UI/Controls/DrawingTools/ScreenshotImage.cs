/*
 * Renders a DrawingCanvas, together with a background Image and the canvas's own graphics, into a
 * bitmap, then encodes it as JPEG, GIF, PNG or BMP bytes, or loads it as a BitmapImage. Each
 * encoder method does the same steps in order: render through GetRenderTargetBitmap, optionally
 * crop with a rectangle first clamped by HandleCroppedAreaBoundaries, optionally copy the
 * uncompressed result to the clipboard, then encode it into a MemoryStream and return its bytes.
 * The caller's cropping rectangle is passed by value, so clamping it never changes the caller's
 * copy.
 */
namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public static class ScreenshotImage
    {
        /// <summary>
        /// A default Int32Rect has zero width and height, so HasArea is false and the whole render
        /// is encoded; the clipboard gets the same cropped bitmap that is encoded, before JPEG
        /// compression.
        /// </summary>
        public static byte[] GetJpgImage(this DrawingCanvas source, Image image, int quality, EnumSaveTo dest, Int32Rect croppingRect = new Int32Rect())
        {
            BitmapSource renderBitmap = GetRenderTargetBitmap(source, image);

            if (croppingRect.HasArea)
            {
                HandleCroppedAreaBoundaries(ref croppingRect, source);

                renderBitmap = new CroppedBitmap(renderBitmap, croppingRect);
            }

            if (dest == EnumSaveTo.Clipboard)
            {
                Clipboard.SetImage(renderBitmap);
            }

            var jpgEncoder = new JpegBitmapEncoder();
            // QualityLevel is the JPEG encoder's compression quality setting, where higher values
            // keep more detail and give larger output.
            jpgEncoder.QualityLevel = quality;
            jpgEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));

            byte[] jpegImage;

            using (var stream = new MemoryStream())
            {
                jpgEncoder.Save(stream);
                // ToArray copies the full stream contents, so the returned array stays valid after
                // the stream is disposed.
                jpegImage = stream.ToArray();
            }

            return jpegImage;
        }

        public static byte[] GetGifImage(this DrawingCanvas source, Image image, int quality, EnumSaveTo dest, Int32Rect croppingRect = new Int32Rect())
        {
            BitmapSource renderBitmap = GetRenderTargetBitmap(source, image);

            if (croppingRect.HasArea)
            {
                HandleCroppedAreaBoundaries(ref croppingRect, source);

                renderBitmap = new CroppedBitmap(renderBitmap, croppingRect);
            }

            if (dest == EnumSaveTo.Clipboard)
            {
                Clipboard.SetImage(renderBitmap);
            }

            var gifEncoder = new GifBitmapEncoder();
            gifEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));

            byte[] gifImage;

            using (var stream = new MemoryStream())
            {
                gifEncoder.Save(stream);
                gifImage = stream.ToArray();
            }

            return gifImage;
        }
        public static byte[] GetPngImage(this DrawingCanvas source, Image image, int quality, EnumSaveTo dest, Int32Rect croppingRect = new Int32Rect())
        {
            BitmapSource renderBitmap = GetRenderTargetBitmap(source, image);

            if (croppingRect.HasArea)
            {
                HandleCroppedAreaBoundaries(ref croppingRect, source);

                renderBitmap = new CroppedBitmap(renderBitmap, croppingRect);
            }

            if (dest == EnumSaveTo.Clipboard)
            {
                Clipboard.SetImage(renderBitmap);
            }

            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));

            byte[] pngImage;

            using (var stream = new MemoryStream())
            {
                pngEncoder.Save(stream);
                pngImage = stream.ToArray();
            }

            return pngImage;
        }

        /// <summary>
        /// Clamps the rectangle to the canvas's actual size; for example X = -10, Width = 100
        /// becomes X = 0, Width = 90, and on a canvas 200 wide, X = 150, Width = 100 becomes Width
        /// = 50.
        /// </summary>
        private static void HandleCroppedAreaBoundaries(ref Int32Rect croppingRect, DrawingCanvas drawingCanvas)
        {
            // validate that the cropped area boundaries are inside the draw area
            if (croppingRect.X < 0)
            {
                // Adding a negative X shrinks the width by the part that lay left of the canvas,
                // so the right edge stays where it was.
                croppingRect.Width += croppingRect.X;
                croppingRect.X = 0;
            }

            if (croppingRect.Y < 0)
            {
                croppingRect.Height += croppingRect.Y;
                croppingRect.Y = 0;
            }

            // The top and left edges are fixed before the bottom and right checks, so those checks
            // see the already shifted origin.
            if (croppingRect.Y + croppingRect.Height > drawingCanvas.ActualHeight)
            {
                // The canvas size is a double and is truncated by the cast, so a height of 300.7
                // with Y = 0 gives 300.
                croppingRect.Height = (int)(drawingCanvas.ActualHeight - croppingRect.Y);
            }

            if (croppingRect.X + croppingRect.Width > drawingCanvas.ActualWidth)
            {
                croppingRect.Width = (int)(drawingCanvas.ActualWidth - croppingRect.X);
            }
        }
        public static byte[] GetBmpImage(this DrawingCanvas source, Image image, int quality, EnumSaveTo dest, Int32Rect croppingRect = new Int32Rect())
        {
            BitmapSource renderBitmap = GetRenderTargetBitmap(source, image);

            if (croppingRect.HasArea)
            {
                HandleCroppedAreaBoundaries(ref croppingRect, source);

                renderBitmap = new CroppedBitmap(renderBitmap, croppingRect);
            }

            if (dest == EnumSaveTo.Clipboard)
            {
                Clipboard.SetImage(renderBitmap);
            }

            var bmpEncoder = new BmpBitmapEncoder();
            bmpEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));

            byte[] bmpImage;

            using (var stream = new MemoryStream())
            {
                bmpEncoder.Save(stream);
                bmpImage = stream.ToArray();
            }

            return bmpImage;
        }

        /// <summary>
        /// Builds a 96 DPI Pbgra32 bitmap the size of the canvas's render size, truncated to whole
        /// pixels, and returns null when either dimension is zero. The picture is layered: first
        /// the canvas as a VisualBrush, then the image's source stretched over the same rectangle,
        /// then the canvas's graphics drawn by its Draw method.
        /// </summary>
        public static RenderTargetBitmap GetRenderTargetBitmap(this DrawingCanvas source, Image image)
        {
            // The bitmap's pixel size equals the canvas's render size.
            double renderHeight = source.RenderSize.Height;
            double renderWidth = source.RenderSize.Width;
            if ((renderHeight == .0) || (renderWidth == .0))
                return null;

            // With a scale of 1, the pixel size equals the render size and the scale transforms
            // leave coordinates unchanged.
            const double scale = 1;
            var heightScale = renderHeight * scale;

            var bmpCopied = new RenderTargetBitmap((int)(renderWidth * scale), (int)heightScale, 96, 96, PixelFormats.Pbgra32);
            var dv = new VisualBrush(source);

            var dg = new DrawingVisual();
            var dc = dg.RenderOpen();
            var dimImage = new Rect(0, 0, renderWidth, renderHeight);
            using (dc)
            {
                dc.PushTransform(new ScaleTransform(scale, scale));
                dc.DrawRectangle(dv, null,
                    new Rect(new Point(0, 0), new Point(renderWidth, renderHeight)));

                dc.DrawImage(image.Source, dimImage);

                // Draw runs with ActualScale set to the export scale and between RemoveClip and
                // RefreshClip; the saved scale is put back right after, so the canvas shown on
                // screen keeps its own scale.
                var temp = source.ActualScale;
                source.ActualScale = scale;
                source.RemoveClip();
                // The pushed clip keeps the graphics inside the canvas rectangle, and the three
                // Pop calls undo this clip and the two transforms pushed after it.
                dc.PushClip(new RectangleGeometry(dimImage));
                dc.PushTransform(new TranslateTransform(-0, -0));
                dc.PushTransform(new ScaleTransform(scale, scale));
                source.Draw(dc);
                source.ActualScale = temp;
                source.RefreshClip();
                dc.Pop();
                dc.Pop();
                dc.Pop();
            }
            // Rendering happens after the drawing context is closed by the using block, since a
            // DrawingVisual's content is only committed when its context closes.
            bmpCopied.Render(dg);

            return bmpCopied;
        }
        /// <summary>
        /// Goes through a PNG round trip so the result is a BitmapImage rather than a
        /// RenderTargetBitmap.
        /// </summary>
        public static BitmapImage GetBitmapImage(this DrawingCanvas source, Image image, int quality)
        {
            var bmpCopied = GetRenderTargetBitmap(source, image);

            var bi = new BitmapImage();
            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(bmpCopied));

            using (var ms = new MemoryStream())
            {
                pngEncoder.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);
                bi.BeginInit();
                // OnLoad makes EndInit read and decode the whole stream at once, which is why the
                // stream can be disposed when the using block ends.
                bi.CacheOption = BitmapCacheOption.OnLoad;
        
                bi.StreamSource = ms;
                bi.EndInit();
            }   
            return bi;
        }
    }
}
