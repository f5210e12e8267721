using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Selroto.Media.Controls.Wpf.Imaging;

namespace Selroto.Media.Interop.Wpf
{
    /// <summary>
    /// View model of the crop tool window: the loaded image, the selection drawn over it, the
    /// aspect ratio and minimum size the selection must keep, and the cropped result.
    /// </summary>
    public class CropToolViewModel : INotifyPropertyChanged
    {
        private BitmapSource image;
        private Uri imageUri;
        private Rect selection = Rect.Empty;
        private CropInfo targetAspect = new CropInfo();
        private bool keepAspect = true;
        private bool allowAspectOverride;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the user accepts the selection; <see cref="CroppedImage"/> then holds the crop.
        /// </summary>
        public event EventHandler CropDone;

        /// <summary>
        /// Raised when the user leaves the tool without cropping.
        /// </summary>
        public event EventHandler CropCancelled;

        /// <summary>
        /// The image to crop.
        /// </summary>
        public BitmapSource Image
        {
            get { return image; }
            private set
            {
                image = value;
                OnPropertyChanged("Image");
            }
        }

        /// <summary>
        /// The selection in the image's own units (device-independent, as the image is shown
        /// unscaled); Rect.Empty when nothing is selected.
        /// </summary>
        public Rect Selection
        {
            get { return selection; }
            set
            {
                selection = value;
                OnPropertyChanged("Selection");
                OnPropertyChanged("SelectionText");
                OnPropertyChanged("CanCrop");
            }
        }

        /// <summary>
        /// The selection's size in image pixels, for display.
        /// </summary>
        public string SelectionText
        {
            get
            {
                var pixels = GetSelectionInPixels();
                return pixels.IsEmpty ? string.Empty : string.Format(CultureInfo.InvariantCulture, "{0} x {1}", pixels.Width, pixels.Height);
            }
        }

        /// <summary>
        /// The aspect ratio and minimum size the selection keeps: the target's, or the minimum
        /// size alone when the user has turned the aspect ratio off.
        /// </summary>
        public CropInfo AspectInfo
        {
            get
            {
                return keepAspect
                    ? targetAspect
                    : new CropInfo(targetAspect.Name, 0, 0, targetAspect.MinimumWidth, targetAspect.MinimumHeight);
            }
        }

        /// <summary>
        /// Whether the selection keeps the target's aspect ratio; only the user can turn this off,
        /// and only when <see cref="AllowAspectOverride"/>.
        /// </summary>
        public bool KeepAspect
        {
            get { return keepAspect; }
            set
            {
                keepAspect = value || !allowAspectOverride;
                OnPropertyChanged("KeepAspect");
                OnPropertyChanged("AspectInfo");
            }
        }

        public bool AllowAspectOverride
        {
            get { return allowAspectOverride; }
        }

        /// <summary>
        /// Whether a selection smaller than the minimum size is scaled up to it.
        /// </summary>
        public bool Resize { get; set; }

        /// <summary>
        /// The crop web service; with it the crop is described by <see cref="FullCropServiceUri"/>.
        /// </summary>
        public Uri CropServiceBaseUri { get; set; }

        /// <summary>
        /// The crop service address with the image path and the selection's corners in pixels:
        /// <c>?img=path&amp;W1=x1&amp;W2=y1&amp;W3=x2&amp;W4=y2</c>. Null without a service or image.
        /// </summary>
        public Uri FullCropServiceUri
        {
            get
            {
                if (CropServiceBaseUri == null || imageUri == null)
                {
                    return null;
                }
                var pixels = GetSelectionInPixels();
                var builder = new UriBuilder(CropServiceBaseUri)
                {
                    Query = string.Format(CultureInfo.InvariantCulture, "img={0}&W1={1}&W2={2}&W3={3}&W4={4}",
                        imageUri.AbsolutePath.TrimStart('/'), pixels.X, pixels.Y, pixels.X + pixels.Width, pixels.Y + pixels.Height)
                };
                return builder.Uri;
            }
        }

        /// <summary>
        /// The cropped image once the user has accepted a selection.
        /// </summary>
        public BitmapSource CroppedImage { get; private set; }

        /// <summary>
        /// A selection can be cropped when it is at least the minimum size, or when it may be
        /// scaled up to it.
        /// </summary>
        public bool CanCrop
        {
            get
            {
                var pixels = GetSelectionInPixels();
                return !pixels.IsEmpty && pixels.Width > 0 && pixels.Height > 0 &&
                       (Resize || (pixels.Width >= targetAspect.MinimumWidth && pixels.Height >= targetAspect.MinimumHeight));
            }
        }

        /// <summary>
        /// Loads the image (a local or remote address) and clears the selection.
        /// </summary>
        public void LoadImage(Uri uri)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = uri;
            bitmap.EndInit();
            imageUri = uri;
            Image = bitmap;
            Selection = Rect.Empty;
        }

        /// <summary>
        /// Sets the aspect ratio and minimum size of the crop; with <paramref name="allowOverride"/>
        /// the user may turn the aspect ratio off.
        /// </summary>
        public void SetAspect(CropInfo cropInfo, bool allowOverride)
        {
            targetAspect = cropInfo ?? new CropInfo();
            allowAspectOverride = allowOverride;
            keepAspect = true;
            OnPropertyChanged("AllowAspectOverride");
            OnPropertyChanged("KeepAspect");
            OnPropertyChanged("AspectInfo");
        }

        /// <summary>
        /// Crops the selection (scaled up to the minimum size when <see cref="Resize"/> asks for
        /// it) and raises <see cref="CropDone"/>; does nothing while <see cref="CanCrop"/> is false.
        /// </summary>
        public void Crop()
        {
            if (!CanCrop)
            {
                return;
            }
            var pixels = GetSelectionInPixels();
            BitmapSource cropped = new CroppedBitmap(image, pixels);
            if (Resize && (pixels.Width < targetAspect.MinimumWidth || pixels.Height < targetAspect.MinimumHeight))
            {
                var scale = Math.Max(targetAspect.MinimumWidth / pixels.Width, targetAspect.MinimumHeight / pixels.Height);
                cropped = new TransformedBitmap(cropped, new ScaleTransform(scale, scale));
            }
            cropped.Freeze();
            CroppedImage = cropped;
            OnPropertyChanged("CroppedImage");
            if (CropDone != null)
            {
                CropDone(this, EventArgs.Empty);
            }
        }

        public void Cancel()
        {
            CroppedImage = null;
            if (CropCancelled != null)
            {
                CropCancelled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The selection in image pixels, clipped to the image; empty without image or selection.
        /// </summary>
        private Int32Rect GetSelectionInPixels()
        {
            if (image == null || selection.IsEmpty || image.Width <= 0 || image.Height <= 0)
            {
                return Int32Rect.Empty;
            }
            var scaleX = image.PixelWidth / image.Width;
            var scaleY = image.PixelHeight / image.Height;
            var x = Math.Max(0, (int)Math.Round(selection.X * scaleX));
            var y = Math.Max(0, (int)Math.Round(selection.Y * scaleY));
            var width = Math.Min(image.PixelWidth - x, (int)Math.Round(selection.Width * scaleX));
            var height = Math.Min(image.PixelHeight - y, (int)Math.Round(selection.Height * scaleY));
            return width <= 0 || height <= 0 ? Int32Rect.Empty : new Int32Rect(x, y, width, height);
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
