using System.Windows.Media.Imaging;

namespace Selroto.Vdf.Controls.Wpf.Image
{
    /// <summary>
    /// Creator for BitmapImage based on an image location which can be:
    /// <list type="">
    ///  <item> An URI of another vdf controller with the resource.
    ///  <item> A "macro" for the asset id of a bundled control image: #asset_123.
    ///  <item> A "macro" for the url of a bundled control image: #url_filename.jpg.
    ///  <item> Location of an XML file containing asset info for an image.
    /// </list>
    /// </summary>
    public interface IBitmapImageCreator
    {
        /// <summary>
        /// The location may be a URI, an asset or URL macro starting with '#', or an asset XML
        /// file.
        /// </summary>
        BitmapImage Create(string imageLocation);
    }
}
