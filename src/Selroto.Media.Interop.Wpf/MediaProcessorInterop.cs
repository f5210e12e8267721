using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using Selroto.Media.Interop.Wpf.Exceptions;
using Selroto.Vdf;
using Selroto.Web.OpenSearch;
using Selroto.Web.SyndicationService;

namespace Selroto.Media.Interop.Wpf
{
    /// <summary>
    /// Implements the IMediaProcessor interface.
    /// Enables users to verify whether or not media passes the restriction.
    /// Enables users to process media according to the restrictions.
    /// </summary>
    [ComVisible(true)]
    [Guid("662C40CB-4D51-4553-ACF9-BE53093CAE36")]
    public class MediaProcessorInterop : IMediaProcessor
    {
        private readonly IAssetSyndicationServiceAsync assetSyndicationServiceAsync;
        private Uri cropServiceUri;

        /// <summary>
        /// Creates a new MediaProcessorInterop instance.
        /// </summary>
        public MediaProcessorInterop()
            : this(new AssetSyndicationServiceAsync(new SyndicationServiceAsync(null))) { }

        /// <summary>
        /// Creates a new MediaProcessorInterop instance using the specified type of AssetSyndicationServices.
        /// </summary>
        /// <param name="assetSyndicationServiceAsync">The IAssetSyndicationServices to use</param>
        public MediaProcessorInterop(IAssetSyndicationServiceAsync assetSyndicationServiceAsync)
        {
            if (assetSyndicationServiceAsync == null) throw new ArgumentNullException("assetSyndicationServiceAsync");
            this.assetSyndicationServiceAsync = assetSyndicationServiceAsync;
        }

        #region IMediaProcessor

        /// <summary>
        /// Returns true when either no restriction is set, the keywords on the
        /// image doesn't contain a single restricted keyword, or,
        /// the keywords on the image match the restriction keywords.
        /// </summary>
        public bool HasValidKeywords(IMediaRestrictions restrictions, IMediaInfo mediaInfo)
        {
            if (restrictions == null) throw new ArgumentNullException("restrictions");

            if (mediaInfo == null) throw new ArgumentNullException("mediaInfo");

            // Disallowed keywords are checked first, so an item with any forbidden keyword fails
            // even when it has every required one.
            return NoDisallowedKeywords(restrictions.DisallowedKeywords.ToEnumerable(), mediaInfo.Keywords.ToEnumerable()) &&
                   CheckKeywords(restrictions.MustHaveAllKeywords, restrictions.RequiredKeywords.ToEnumerable(), mediaInfo.Keywords.ToEnumerable());
        }

        /// <summary>
        /// Checks that the media fulfills the restrictions, and if not, "fixes" the media so that 
        /// it does fulfill the restrictions.
        /// </summary>
        public IMediaProcessorResult VerifyAndProcess(IMediaRestrictions restrictions, IMediaInfo mediaInfo)
        {
            if (restrictions == null) throw new ArgumentNullException("restrictions");

            if (mediaInfo == null) throw new ArgumentNullException("mediaInfo");

            if (!HasValidKeywords(restrictions, mediaInfo))
            {
                // A null result tells the COM caller the item was rejected.
                return null;
            }

            if (restrictions.AlwaysUseCropTool)
            {
                // Having a crop service URI set routes the always-crop path to the service;
                // otherwise the crop is uploaded to the crop-ingest URI.
                if (cropServiceUri != null)
                {
                    return Crop(cropServiceUri, restrictions, mediaInfo);
                }

                var item = CropAndIngest(restrictions, mediaInfo);
                return item == null ? null : new MediaProcessorResult(item);
            }
            // The ratio check only runs when both target dimensions are positive, which also
            // avoids dividing by a zero height.
            if (restrictions.DestHeight > 0 && restrictions.DestWidth > 0)
            {
                // The whole image is downloaded just to read its pixel size.
                var image = Image.FromStream(new MemoryStream(GetMedia(mediaInfo.MediaUri)));

                double imgRatio = (double) image.Width/(double) image.Height;
                var restrictionRatio = (double)restrictions.DestWidth / (double)restrictions.DestHeight;

                // Exact floating-point comparison: 1920x1080 against 16:9 matches, but any image
                // whose ratio differs even slightly opens the crop tool.
                if (imgRatio != restrictionRatio)
                {
                    // Unlike the always-crop path there is no ingest fallback here; with no crop
                    // service URI set, Crop throws CropServiceUriException.
                    return Crop(cropServiceUri, restrictions, mediaInfo);
                }
            }

            return new MediaProcessorResult(mediaInfo);
        }

        public byte[] GetMedia(string uri)
        {
            try
            {
                var request = WebRequest.Create(uri) as  HttpWebRequest;
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    return ReadFully(stream);
                }
            }
            catch (ArgumentNullException)
            {
                throw;
            }
            catch (WebException)
            {
                throw;
            }
        }

        /// <summary>
        /// Set the URI used for the crop service.
        /// This will override the cropping with the cropped image from the service.
        /// </summary>
        /// <param name="uri">Base URI to the crop web service.</param>
        public void SetCropServiceUri(string uri)
        {
            // Throws UriFormatException for a malformed string and ArgumentNullException for null.
            cropServiceUri = new Uri(uri);
        }

        #endregion

        #region Internal static helpers
        internal static bool NoDisallowedKeywords(IEnumerable<string> disallowedKeywords, IEnumerable<string> imageKeywords)
        {
            var disallowed = disallowedKeywords.Select(k => k.ToUpperInvariant()).ToList();
            var image = imageKeywords.Select(k => k.ToUpperInvariant()).ToList();

              // Comparison is case-insensitive because both lists are upper-cased with the
              // invariant culture.
              return !disallowed.Any() || !disallowed.Intersect(image).Any();
        }

        internal static bool CheckKeywords(bool mustHaveAllKeywords, IEnumerable<string> requiredKeywords, IEnumerable<string> imageKeywords)
        {
            var required = requiredKeywords.Select(k => k.ToUpperInvariant()).ToList();
            var image = imageKeywords.Select(k => k.ToUpperInvariant()).ToList();

            // An empty required list accepts every item, whatever MustHaveAllKeywords says.
            if (required.Any())
            {
                if (mustHaveAllKeywords)
                {
                    // All mode: every required keyword must be on the image. Any mode: at least
                    // one is enough.
                    return !required.Except(image).Any();
                }
                return required.Intersect(image).Any();
            }

            // Not required
            return true;
        }
        #endregion

        #region Internal
        // Internal virtual for unit testing, it is not possible to
        // open the CropToolWindow with a fake service uri from unit, 
        // hence the need to inherit
        internal virtual ICropToolWrapper InitCropToolWrapper(IMediaRestrictions restrictions, IMediaInfo item)
        {
            var cropToolWrapper = GetCropToolWrapper();
            // MediaUri must be an absolute URI string or the Uri constructor throws.
            cropToolWrapper.LoadImage(new Uri(item.MediaUri));

            if (restrictions.DestWidth > 0 && restrictions.DestHeight > 0)
            {
                var allowCropAspectOverride = restrictions.AllowCropAspectOverride;
                var minSize = new Size(restrictions.DestWidth, restrictions.DestHeight);
                cropToolWrapper.SetMinimumCropSize(minSize, allowCropAspectOverride);
                // Resize is configured only alongside a minimum size; without target dimensions
                // the wrapper defaults stay.
                cropToolWrapper.ResizeToMinimumCropSize = restrictions.ResizeWhenCropping;
            }
            return cropToolWrapper;
        }

        internal virtual ICropToolWrapper GetCropToolWrapper()
        {
            return new CropToolWrapper();
        }
        #endregion

        #region Private

        private static byte[] ReadFully(Stream input)
        {
            // Copies in 16 KB chunks, so the response length does not need to be known in advance.
            var buffer = new byte[16*1024];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        private static void SetDefaultMetadataInPayload(Payload payload, AssetItem origItem)
        {
            var fieldNameToNewValue = new Dictionary<string, string>
            {
                {"title", origItem.Title},
                {"description", origItem.Summary},
            };

            var scalarFields = payload.Fields.OfType<ScalarField>();
            UpdateScalarFields(scalarFields, fieldNameToNewValue);
        }

        private static void UpdateScalarFields(IEnumerable<ScalarField> scalarFields,
            Dictionary<string, string> fieldNameToNewValue)
        {
            foreach (var kvp in fieldNameToNewValue)
            {
                // Field names are matched case-sensitively, and only the first field with a given
                // name is updated.
                var scalarField = scalarFields.FirstOrDefault(f => f.Name.Equals(kvp.Key));
                if (scalarField != null) scalarField.Value = kvp.Value;
            }
        }

        /// <summary>
        /// Opens cropTool window
        /// </summary>
        /// <param name="restrictions">The IMediaRestrictions</param>
        /// <param name="mediaInfo">The IMediaInfo</param>
        /// <returns>If operation went well, returns an AssetItem otherwise null.</returns>
        private AssetItem CropAndIngest(IMediaRestrictions restrictions, IMediaInfo mediaInfo)
        {
            var cropToolWrapper = InitCropToolWrapper(restrictions, mediaInfo);
            var result = cropToolWrapper.ShowModal();
            if (result)
            {
                var croppedImage = cropToolWrapper.Result;
                // The PNG stream from the wrapper is passed straight to the upload.
                return IngestImage(mediaInfo, croppedImage);
            }
            return null;
        }

        private MediaProcessorResult Crop(Uri cropService, IMediaRestrictions restrictions, IMediaInfo mediaInfo)
        {
            if (cropService == null)
            {
                throw new CropServiceUriException("Crop service was not set, but was needed to crop an image.");
            }
            var cropToolWrapper = InitCropToolWrapper(restrictions, mediaInfo);

            cropToolWrapper.CropServiceUri = cropService;
            
            var result = cropToolWrapper.ShowModal();
            // The result is the service URL built from the crop parameters, not an ingested asset,
            // so no thumbnail URI is set.
            return result ? new MediaProcessorResult(cropToolWrapper.FullCropServiceUri.AbsoluteUri) : null;
        }

        private AssetItem IngestImage(IMediaInfo item, Stream cropImage)
        {
            Uri cropIngestUri = null;
            try
            {
                // A null CropIngestUri throws ArgumentNullException here, which becomes
                // NoCropIngestUriException.
                cropIngestUri = new Uri(item.CropIngestUri);
                // First() blocks until the observable upload produces its first item.
                var assetItem = assetSyndicationServiceAsync.PostImage(cropImage, cropIngestUri, "cropped").First();

                // This calls a potentially blocking web service to update the
                // default meta data, so we want to be able to swallow exceptions
                if (!string.IsNullOrEmpty(item.AssetUri) &&
                    assetItem.DescribedByUri != null)
                {
                    try
                    {
                        PutDefaultMetaData(item, assetItem);
                    }
                    catch (Exception)
                    {
                        // The default meta data are not vital to the result
                    }

                }

                return assetItem;
            }
            catch (ArgumentNullException argEx)
            {
                throw new NoCropIngestUriException("Item has no crop ingest uri entry.", argEx);
            }
            catch (UriFormatException uriEx)
            {
                throw new InvalidCropUriException("Invalid crop ingest uri in item", uriEx);
            }
            catch (WebException wExec)
            {
                // cropIngestUri is declared outside the try so the failing address can go into the
                // message.
                throw new CropIngestException(string.Format("Error when calling cropIngestUri: {0}", cropIngestUri), wExec);
            }
        }

        private void PutDefaultMetaData(IMediaInfo item, AssetItem assetItem)
        {
            // The original item's title and summary are copied onto the payload of the newly
            // ingested image.
            var origItem = assetSyndicationServiceAsync.GetAssetItem(new Uri(item.AssetUri)).First();
            var payload = assetSyndicationServiceAsync.GetPayload(assetItem.DescribedByUri).First();
            SetDefaultMetadataInPayload(payload, origItem);
            assetSyndicationServiceAsync.PutPayload(payload, assetItem.DescribedByUri).First();
        }
        #endregion
    }

    /// <summary>
    /// Simple wrapper for the result, to avoid having to deal with the AssetItem in com
    /// </summary>
    [ComVisible(true)]
    [Guid("2ACE1AE3-6364-4027-88F6-AE9D979EAD42")]
    public interface IMediaProcessorResult
    {
        string ThumbUri { get; }
        string MediaUri { get; }
    }

    /// <summary>
    /// IMediaProcessorResult instance
    /// </summary>
    public class MediaProcessorResult : IMediaProcessorResult
    {
        /// <summary>
        /// Create a new MediaProcessorResult instance using a Selroto.Web.OpenSearch.AssetItem
        /// </summary>
        /// <param name="assetItem"></param>
        public MediaProcessorResult(AssetItem assetItem)
        {
            // For video the embedded asset XML is returned in place of a URI.
            MediaUri = assetItem.MediaType.Equals("video") ? assetItem.AssetXml : assetItem.MediaUri != null ? assetItem.MediaUri.AbsoluteUri : null;
            ThumbUri = assetItem.MediaInfo.Uri != null ? assetItem.MediaInfo.Uri.AbsoluteUri : null;
        }

        /// <summary>
        /// Create a new MediaProcessorResult instance using a IMediaInfo item
        /// </summary>
        /// <param name="mediaInfo"></param>
        public MediaProcessorResult(IMediaInfo mediaInfo)
        {
            MediaUri = mediaInfo.MediaType.Equals("video") ? mediaInfo.AssetXml : mediaInfo.MediaUri;
            ThumbUri = mediaInfo.ThumbUri;
        }

        /// <summary>
        /// Create a new MediaProcessorResult instance using a string, note: doesn't set thumb Uri
        /// </summary>
        /// <param name="mediaUri"></param>
        public MediaProcessorResult(string mediaUri)
        {
            MediaUri = mediaUri;
        }

        public string ThumbUri { get; private set; }

        public string MediaUri { get; private set; }
    }
}
