using System;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;
using Selroto.Media.Controls.Wpf.Imaging;

namespace Selroto.Media.Interop.Wpf
{
    public interface ICropToolWrapper
    {
        /// <summary>
        /// Get the result (the cropped image). Is null unless the window was opened, and the user actually cropped an image.
        /// </summary>
        Stream Result { get; }

        /// <summary>
        /// If image is smaller than the minimum size, resize to minimum size.
        /// </summary>
        bool ResizeToMinimumCropSize { get; set; }

        /// <summary>
        /// The URI for the service crop the image and return the uri to it.
        /// </summary>
        Uri CropServiceUri { get; set; }

        /// <summary>
        /// Combines the defined CropServiceUri, and the custom crop information we've set (as parameters on the URI).
        /// e.g. http://crop.example/WebService.aspx?img=images/foo.jpg&W1=958&W2=113&W3=1187&W4=519
        /// </summary>
        Uri FullCropServiceUri { get; }

        /// <summary>
        /// Load the new (uncropped) existing image into the crop tool.
        /// Local or remote uri.
        /// </summary>
        /// <param name="uri">URI to be cropped</param>
        void LoadImage(Uri uri);

        /// <summary>
        /// Specify custom crop size
        /// </summary>
        /// <param name="minimumSize">The minimum size.</param>
        /// <param name="allowCropAspectOverride">Does this override aspectratio by default</param>
        void SetMinimumCropSize(Size minimumSize, bool allowCropAspectOverride);

        /// <summary>
        /// Open the CropTool Window, use the service uri for cropping, if one has been defined.
        /// CropToolWindow is modal.
        /// </summary>
        bool ShowModal();
    }

    /// <summary>
    /// Wrapper class for the crop tool WPF Window.
    /// </summary>
    public class CropToolWrapper : ICropToolWrapper
    {
        private readonly CropToolWindow cropToolControl;
        private readonly CropToolViewModel cropToolViewModel;

        public CropToolWrapper()
        {
            // One window per wrapper; ShowDialog can only be called once on a WPF window, so the
            // wrapper is single-use.
            cropToolControl = new CropToolWindow();
            cropToolViewModel = cropToolControl.CropToolViewModel;
        }

        public Stream Result
        {
            get
            {
                // Null until the user completes a crop, so callers get null rather than an empty
                // stream.
                var bmpSource = cropToolViewModel.CroppedImage;
                if (bmpSource != null)
                {
                    // The stream is not disposed here; ownership passes to the caller.
                    var imageStream = new MemoryStream();
                    var encoder = new PngBitmapEncoder();
                    var frame = BitmapFrame.Create(bmpSource);
                    encoder.Frames.Add(frame);
                    encoder.Save(imageStream);
                    // Rewind so readers start at the encoded PNG header instead of the end of the
                    // written data.
                    imageStream.Position = 0;
                    return imageStream;
                }
                return null;
            }
        }

        public bool ResizeToMinimumCropSize
        {
            get { return cropToolViewModel.Resize; }
            set { cropToolViewModel.Resize = value; }
        }

        public Uri CropServiceUri
        {
            get { return cropToolViewModel.CropServiceBaseUri; }
            set { cropToolViewModel.CropServiceBaseUri = value; }
        }

        public Uri FullCropServiceUri
        {
            get { return cropToolViewModel.FullCropServiceUri; }
        }

        public void LoadImage(Uri uri)
        {
            cropToolViewModel.LoadImage(uri);
        }

        public void SetMinimumCropSize(Size minimumSize, bool allowCropAspectOverride)
        {
            // Uses the minimum size both as the aspect ratio and as the minimum crop dimensions,
            // e.g. 1200x600 gives a 2:1 lock.
            var cropAspect = new CropInfo("Target ratio", minimumSize.Width, minimumSize.Height,
                minimumSize.Width, minimumSize.Height);
            cropToolViewModel.SetAspect(cropAspect, allowCropAspectOverride);
        }

        /// <summary>
        /// Open the CropToolWindow. CropToolWindow is Modal.
        /// </summary>
        /// <returns>Did the user crop an image and close the CropToolWindow successfully</returns>
        public bool ShowModal()
        {
            var result = cropToolControl.ShowDialog();
            // ShowDialog returns a nullable bool; a null result counts as not cropped.
            return result != null && result.Value;
        }
    }
}
