using System.Runtime.InteropServices;

namespace Selroto.Web.Interop
{
    /// <summary>
    /// Reads the Atom entry XML of an asset, as <see cref="IAssetSearchItem.AssetXml"/> holds it.
    /// </summary>
    [Guid("F5025342-17A6-4E81-8CA3-BC9FBB05AE05")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssetXmlParser
    {
        IAssetSearchItem ParseAssetXml(string assetXml);
    }
}
