using System.Runtime.InteropServices;

namespace Selroto.Web.Interop
{
    /// <summary>
    /// A keyword (tag) of the asset search: the label shown and the term searched for.
    /// </summary>
    [Guid("42CC8233-2E28-4B74-8CD8-264C7EF8AB54")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssetKeyword
    {
        string Label { get; }
        string Term { get; }
    }

    [Guid("27D8C010-48B7-490D-BC7B-59F2846701B4")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssetKeywordList
    {
        int Count();
        IAssetKeyword ElementAt(int index);
    }

    [Guid("142345C8-DDFB-4764-9789-C84C133C9FCE")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISearchTypeList
    {
        int Count();
        SearchType ElementAt(int index);
    }

    /// <summary>
    /// A category of an asset entry.
    /// </summary>
    [Guid("F0D19C27-A9E3-4619-9636-C590C283CD69")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssetCategory
    {
        string Term { get; }
        string Scheme { get; }
        string Label { get; }
    }

    [Guid("316E2871-1CD1-442D-B8C5-8EBC2351E6EB")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssetCategoryList
    {
        int Count();
        IAssetCategory ElementAt(int index);
    }

    /// <summary>
    /// Name-value pairs, such as a person's metadata.
    /// </summary>
    [Guid("82161053-28EB-4F33-8BDE-F156D183CCD3")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IKeyValueList
    {
        int Count();
        string KeyAt(int index);
        string ValueAt(int index);
    }

    /// <summary>
    /// The thumbnail of an item and the size of its media.
    /// </summary>
    [Guid("D716DD19-402E-41B6-9EB3-7A152B4C2B22")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaInfo
    {
        string Uri { get; }
        int Width { get; }
        int Height { get; }
        string Dimensions { get; }
        bool HasDimensions { get; }
    }
}
