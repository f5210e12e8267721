/*
 * Loads a small thumbnail bitmap from an absolute URI. Instead of throwing, it returns null when
 * the location is not absolute or loading fails.
 */
using System;
using System.Diagnostics;
using System.Windows.Media.Imaging;

namespace Selroto.Vdf.Controls.Wpf.Image
{
    /// <summary>
    /// Creates a low quality image for display as thumbnail preview.
    /// </summary>
    public class PreviewImageCreator : IBitmapImageCreator
    {
        /// <summary>
        /// <see cref="IBitmapImageCreator.Create" />
        /// </summary>
        public BitmapImage Create(string imageLocation)
        {
            Uri uri;
            BitmapImage image = null;

            // Relative or malformed locations return null without writing a trace.
            if (Uri.TryCreate(imageLocation, UriKind.Absolute, out uri))
            {
                try
                {
                    image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = uri;
                    // With both dimensions set, WPF decodes the image to 100 by 100 pixels without
                    // keeping its aspect ratio, which keeps memory use low for previews.
                    image.DecodePixelWidth = 100;
                    image.DecodePixelHeight = 100;
                    image.EndInit();
                }
                catch (Exception e)
                {
                    image = null;
                    Trace.TraceError($"Non-critical error: Failed to create preview image for {nameof(imageLocation)}='{imageLocation}'! See details below:\n{e}");
                }                
            }

            return image;
        }
    }
}
