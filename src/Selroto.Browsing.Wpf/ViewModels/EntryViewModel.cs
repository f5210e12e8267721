/*
 * Wraps an IEntry model for display, passing through its title, date and path and producing a
 * thumbnail on each read of Thumbnail. The thumbnail comes straight from the model when it
 * implements IThumbnail, or is loaded as a BitmapImage from an IThumbnailUri address. A bitmap
 * that is still downloading is frozen later by a handler that runs when the download completes.
 */
using System;
using System.Diagnostics;
using System.Net.Cache;
using System.Runtime;
using System.Windows.Media.Imaging;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Wpf.Interfaces;

namespace Selroto.Browsing.Wpf.ViewModels
{
    [DebuggerDisplay("Title = {Title}, Path = {Path}")]
    public class EntryViewModel : BaseViewModel, IEntryViewModel
    {
        /// <summary>
        /// Accepts a cached response that has gone stale by up to one minute; one policy instance
        /// is shared by all entries.
        /// </summary>
        private static readonly RequestCachePolicy MyCachePolicy = new HttpRequestCachePolicy(HttpCacheAgeControl.MaxStale, new TimeSpan(0, 1, 0));

        private readonly IEntry model;

        public EntryViewModel(IEntry model)
        {
            if (model == null) throw new ArgumentNullException("model");
            this.model = model;
        }

        public string Title
        {
            get { return model.Title; }
        }

        public DateTime LastUpdated
        {
            get { return model.LastUpdated; }
        }

        /// <summary>
        /// Lazy load the thumbnail.
        /// </summary>
        public virtual object Thumbnail
        {
            // Nothing is cached here: each read builds a new bitmap.
            get { return GetThumbnail(); }
        }

        /// <summary>
        /// Path to folder within our namespace.
        /// </summary>
        public string Path
        {
            get { return model.Path; }
        }
        
        public IEntry Model
        {
            get { return model; }
        }

        private object GetThumbnail()
        {
            try
            {
                if (model is IThumbnail)
                    return (model as IThumbnail).Thumbnail;
                var thumbnailWithUri = model as IThumbnailUri;
                if (thumbnailWithUri == null || thumbnailWithUri.ThumbnailUri == null) return null;
                var uri = thumbnailWithUri.ThumbnailUri;
                // MemoryFailPoint checks that about 16 MB can be allocated and otherwise throws
                // InsufficientMemoryException, which ends in a null thumbnail.
                using (new MemoryFailPoint(16))
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // Decoding at 300 pixels wide bounds memory use; with only the width set, the
                    // height scales to keep the aspect ratio.
                    bitmap.DecodePixelWidth = 300;
                    bitmap.UriCachePolicy = MyCachePolicy;
                    bitmap.UriSource = uri;
                    bitmap.EndInit();
                    // A bitmap still downloading cannot be frozen yet, so freezing waits for
                    // DownloadCompleted; a frozen bitmap can be used from other threads.
                    if (bitmap.IsDownloading)
                    {
                        bitmap.DownloadCompleted += BitmapOnDownloadCompleted;
                    }
                    else if (bitmap.CanFreeze)
                    {
                        bitmap.Freeze();
                    }
                    return bitmap;
                }
            }
            catch (InsufficientMemoryException)
            {
            }
            catch (Exception)
            {
            }

            // Any failure gives null, so the view shows no thumbnail instead of an error.
            return null;
        }

        private void BitmapOnDownloadCompleted(object sender, EventArgs eventArgs)
        {
            var bitmap = (BitmapImage) sender;
            // Unsubscribing removes the bitmap's reference back to this view model once it is no
            // longer needed.
            bitmap.DownloadCompleted -= BitmapOnDownloadCompleted;
            if (bitmap.CanFreeze)
                bitmap.Freeze();
        }
    }
}
