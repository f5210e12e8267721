using System.Runtime.InteropServices;

namespace Selroto.Media.Interop.Wpf
{
    /// <summary>
    /// Interface for the actual media item.
    /// </summary>
    [ComVisible(true)]
    [Guid("38B25134-D10D-41AE-B76C-A3972FBB336E"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaInfo
    {
        /// <summary>
        /// From the Media Desk's type attribute. "image", "video", "graphics", "video" or whatever the customer has
        /// defined for their type.
        /// </summary>
        string MediaType { get; }

        /// <summary>
        /// From the item's thumbnail. Will be used as a static snapshot of the item if present. For a video item it  
        /// will be shown instead of the file. Hence you really want to add something here.
        /// </summary>
        string ThumbUri { get; }

        /// <summary>
        /// From the item's link element with the rel=”enclosure” attribute. This is the actual asset to add to the project.
        /// </summary>
        string MediaUri { get; }

        /// <summary>
        /// The uri to the preview of the item.
        /// </summary>
        string PreviewUri { get; }

        /// <summary>
        /// The uri to the asset represented by the media item
        /// </summary>
        string AssetUri { get; }

        /// <summary>
        /// Getter that returns a string with the embedded xml representing the asset 
        /// or null if that element doesn't exist.
        /// <para>An asset element is the actual asset (image or video) to alter in EPF. Hence it doesn’t make sense 
        /// to change any of its content.</para>
        /// </summary>
        string AssetXml { get; }

        /// <summary>
        /// From the item's link element with the rel=”crop-ingest” attribute. 
        /// Represents a URL from which you can ingest a new version of this asset (image or video) after it gets edited.
        /// <para>The collection can have a member that represents a ‘crop-ingest’ link.
        /// This is the address that the MAM resource supports to get updates in the way that the original
        /// asset gets modified.</para>
        /// </summary>
        string CropIngestUri { get; }

        /// <summary>
        /// All the keywords associated with the image.
        /// </summary>
        IStringEnumerator Keywords { get; }
    }
}
