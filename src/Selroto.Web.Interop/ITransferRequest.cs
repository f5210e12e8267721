/*
 * Read-only transfer-request status for COM clients: title, self link, lifecycle state, warning
 * and error text, and integer progress.
 */
using System;
using System.Runtime.InteropServices;
namespace Selroto.Web.Interop
{
    [ComVisible(true)]
    [Guid("87AEB0C9-2BAB-4C06-B50C-4053010D5051")]
    public enum RequestState
    {
        /// <summary>
        /// Values run from 0 to 6 in declaration order, and COM clients see only these numbers.
        /// </summary>
        Pending,
        Waiting,
        Held,
        Processing,
        Error,
        Cancelled,
        Done
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("B1C3EFFC-2E15-4375-AD40-424FDC074771")]
    public interface ITransferRequest
    {
        string Title { get; }
        string SelfLink { get; }
        RequestState State { get; }
        string Warning { get; }
        string Error { get; }
        int Progress { get; }
    }
}
