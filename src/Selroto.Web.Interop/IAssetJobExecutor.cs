using System.Runtime.InteropServices;

namespace Selroto.Web.Interop
{
    /// <summary>
    /// Tells the transfer destinations of an asset that its media will soon be used.
    /// </summary>
    [Guid("16177539-123C-4219-B847-9DA2DCEAB0A7")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssetJobExecutor
    {
        void SetCallbackListener(IAssetExecutingCallback listener);
        void NotifyTheMediaWillSoonBeUsed(string xml);
    }

    /// <summary>
    /// Receives the transfer requests the destinations started, or the error.
    /// </summary>
    [Guid("E2BC54D5-B1B6-4FDF-8C22-2BEA02F68E6B")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssetExecutingCallback
    {
        void ReportError(string message);
        void ReportJobExecutingResult(ITransferRequestList result);
    }

    [Guid("44CBBB77-00A6-4DC6-A0A3-1C7BB9A24A80")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITransferRequestList
    {
        int Count();
        ITransferRequest ElementAt(int index);
    }
}
