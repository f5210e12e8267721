/*
 * Declares the COM callback for search progress: an initial total, then each asset item or person
 * together with its current and total counts.
 */
using System.Runtime.InteropServices;

namespace Selroto.Web.Interop
{
    [Guid("33EF149B-6B4B-4E89-ABAB-AC98E26A1D49")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssetSearchCallbackListener
    {
        void ReportPartialResultProgress(IAssetSearchItem item, int currentCount, int totalCount);
        void ReportPersonSearchResultProgress(IPerson item, int currentCount, int totalCount);
        void ReportInitialResult(int totalResult);
    }
}
