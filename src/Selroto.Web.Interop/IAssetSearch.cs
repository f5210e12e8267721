/*
 * Declares the COM interface for asset searching: configuring a provider and listener, running a
 * search, reading keywords and invoker strings, and paging through results. The Has* properties
 * tell which of the first, previous, next and last steps are available.
 */
using System;
using System.Runtime.InteropServices;

namespace Selroto.Web.Interop
{
    [Guid("F1320B7B-151D-41F7-8DA7-D3A726B79FAB")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssetSearch
    {
        bool HasNextResult { get; }
        bool HasPreviousResult { get; }
        bool HasFirstResult { get; }
        bool HasLastResult { get; }
        bool CheckIfProvidersSupportMediaType(SearchType type);
        void Configure(string uri, string username, string password);
        void SetCallbackListener(IAssetSearchCallbackListener listener);
        void Search(ISearchParams interopSearchParams);
        IAssetKeywordList GetKeywords();
        string GetInvoker(string uri);
        void GetNext();
        void GetPrevious();
        void GetFirst();
        void GetLast();
        void Canceled();
    }
}
