using System.Runtime.InteropServices;

namespace Selroto.Media.Interop.Wpf
{
    /// <summary>
    /// Interface for defining a set of restrictions
    /// </summary>
    [ComVisible(true)]
    [Guid("D1B8B0CA-7FB4-4018-8AD8-E11D46EAAB25"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaRestrictions
    {
        /// <summary>
        /// Destination width to resize to.
        /// </summary>
        int DestWidth { get; }

        /// <summary>
        /// Destination height to resize to.
        /// </summary>
        int DestHeight { get; }

        /// <summary>
        /// If true, the CropTool will always be used
        /// even if the image hasn't ”forbidden” keywords. This
        /// can be used if you always want to be able to crop images
        /// before adding them.
        /// </summary>
        bool AlwaysUseCropTool { get; }

        /// <summary>
        /// If true the image will be resized to match the specified restrictions.
        /// </summary>
        bool ResizeWhenCropping { get; }

        /// <summary>
        /// If true then the image must have all the specified keywords to be considered valid.
        /// Otherwise the image must have at least one of the keywords.
        /// </summary>
        bool MustHaveAllKeywords { get; }

        /// <summary>
        /// List of keywords that IMediaItems MUST contain.
        /// </summary>
        IStringEnumerator RequiredKeywords { get; }

        /// <summary>
        /// List of keywords that IMediaItems CANNOT contain.
        /// </summary>
        IStringEnumerator DisallowedKeywords { get; }

        /// <summary>
        /// Allow crop aspect override, the aspect of source image will not be locked to restriction,
        /// but resize will take place if source image is smaller than what is required.
        /// </summary>
        bool AllowCropAspectOverride { get; }
    }
}
