/*
 * Static WPF bitmap helpers that crop by corner coordinates, resize by drawing into a
 * RenderTargetBitmap, compute padded row strides, and convert images to Bgra32 so they carry an
 * alpha channel. Crop and Resize catch any failure and rethrow it as a plain Exception with the
 * original as its inner exception.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Selroto.Media.Imaging
{
    public static class ImageTools
    {
        public static BitmapSource Crop(BitmapSource bitmapSource, int x1, int y1, int x2, int y2)
        {
            try
            {
                int x = x1;
                int y = y1;
                // The width and height are x2 - x1 and y2 - y1, so x2 and y2 are exclusive: (10,
                // 20, 110, 70) gives a 100x50 region starting at (10, 20).
                int width = x2 - x1;
                int height = y2 - y1;
                return new CroppedBitmap(bitmapSource, new System.Windows.Int32Rect(x, y, width, height));
            }
            catch (Exception exception)
            {
                throw new Exception("Error cropping image", exception);
            }
        }

        public static BitmapSource Resize(BitmapSource bitmapSource, int width, int height, BitmapScalingMode scalingMode)
        {
            try
            {
                BitmapFrame bitmapFrame = BitmapFrame.Create(bitmapSource);

                DrawingGroup drawingGroup = new DrawingGroup();
                // The scaling mode set on the group controls the interpolation used when the frame
                // is stretched to fill the target rectangle.
                RenderOptions.SetBitmapScalingMode(drawingGroup, scalingMode);
                drawingGroup.Children.Add(new ImageDrawing(bitmapFrame, new System.Windows.Rect(0, 0, width, height)));

                DrawingVisual drawingVisual = new DrawingVisual();
                DrawingContext drawingContext = drawingVisual.RenderOpen();
                drawingContext.DrawDrawing(drawingGroup);

                // At 96 DPI one logical unit is one pixel, so the 0,0,width,height rectangle drawn
                // above fills this bitmap exactly.
                RenderTargetBitmap resizedImage = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
                // The context is closed before Render so that the visual holds the recorded
                // drawing when it is rendered.
                drawingContext.Close();
                resizedImage.Render(drawingVisual);
                return BitmapFrame.Create(resizedImage);
            }
            catch (Exception exception)
            {
                throw new Exception("Error resizing image", exception);
            }
        }

        public static int CalculateStride(int width, int bitsPerPixel, int alignBytes)
        {
            // The row is rounded up to whole bytes and then padded up to a multiple of alignBytes.
            // For example, width 3 at 24 bpp gives 9 bytes, 9 % 4 = 1, so the stride becomes 12.
            // alignBytes must be nonzero.
            int stride = (int)Math.Ceiling(width * (bitsPerPixel / 8.0));
            int mod = stride % alignBytes;
            if (mod != 0)
            {
                stride += alignBytes - mod;
            }
            return stride;
        }

        public static BitmapSource EnsureAlphaChannel(BitmapSource source)
        {
            PixelFormat pixelFormat = PixelFormats.Bgra32;
            // When the source is already Bgra32, it is returned unchanged with no conversion.
            if (source.Format != pixelFormat)
            {
                source = ConvertBitmapFormat(source, pixelFormat);
            }
            return source;
        }

        private static BitmapSource ConvertBitmapFormat(BitmapSource source, PixelFormat newFormat)
        {
            FormatConvertedBitmap convertedImage = new FormatConvertedBitmap();

            convertedImage.BeginInit();
            convertedImage.Source = source;
            convertedImage.DestinationFormat = newFormat;
            convertedImage.EndInit();
            return convertedImage;
        }
    }
}
