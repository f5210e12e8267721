using System.Runtime.InteropServices;

namespace Selroto.Media.Interop.Wpf
{
    /// <summary>
    /// Interface for MediaProcessor
    /// </summary>
    [ComVisible(true)]
    [Guid("37558375-A198-4F27-8335-B5725E267537"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaProcessor
    {
        /// <summary>
        /// Checks that the media fulfills the restrictions, and if not, "fixes" the media so that 
        /// it does fulfill the restrictions.
        /// </summary>
        IMediaProcessorResult VerifyAndProcess(IMediaRestrictions restrictions, IMediaInfo mediaInfo);

        /// <summary>
        /// Returns true when either no restriction is set, the keywords on the
        /// image doesn't contain a single restricted keyword, or,
        /// the keywords on the image match the restriction keywords.
        /// </summary>
        bool HasValidKeywords(IMediaRestrictions restrictions, IMediaInfo mediaInfo);

        /// <summary>
        /// Get the media from the a media uri
        /// </summary>
        byte[] GetMedia(string uri);

        /// <summary>
        /// Set the URI used for the crop service.
        /// This will override the cropping with the cropped image from the service.
        /// </summary>
        /// <param name="uri">Base URI to the crop web service.</param>
        void SetCropServiceUri(string uri);
    }
}
