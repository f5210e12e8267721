/*
 * Read-only search request handed across COM: text, a date window, content types, required and
 * excluded keywords, paging values, and a duplicate remover used while the search runs.
 */
using System;
using System.Runtime.InteropServices;
namespace Selroto.Web.Interop
{
    [ComVisible(true)]
    [Guid("3C738E29-B41B-4C17-A33E-721CBDE7BFEF")]
    public enum SearchType
    {
        /// <summary>
        /// Later members take implicit values 1 to 5, so inserting or reordering names changes the
        /// numbers COM clients pass.
        /// </summary>
        VideoSearch = 0,
        ImageSearch,
        AudioSearch,
        GraphicSearch,
        DataSearch,
        PersonSearch
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("A93446F5-8711-4448-918F-B9A9A6B0451F")]
    public interface ISearchParams
    {
        string SearchText { get; }
        DateTime FromDate { get; }
        DateTime ToDate { get; }
        ISearchTypeList SearchTypes { get; }
        IAssetKeywordList Keywords { get; }
        IAssetKeywordList DisallowedKeywords { get; }
        bool MustHaveAllTags { get; }
        bool SearchForPortraits { get; }
        int MaxResults { get; }
        int StartIndex { get; }
        bool IgnoreStartIndex { get; }
        /// <summary>
        /// Gets the count of items that will be returned.
        /// </summary>
        int Count { get; }
        int PersonId { get; }  
        /// <summary>
        /// Gets the item-remover used when search is executed.
        /// </summary>
        IDuplicateItemRemover DuplicateItemRemover { get; }
    }
}
