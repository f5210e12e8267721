/*
 * Declares the COM interface that DotNetWebGuestModule implements: the certificate flag,
 * credential registration, and blocking and asynchronous downloads. Dispose is part of it, so COM
 * clients can remove the certificate validator.
 */
using System.Runtime.InteropServices;

namespace Selroto.Web.Interop
{
    [Guid("56C7914C-EE41-446D-9A28-66F5CA9992CB")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDotNetWebGuestModule
    {
        bool AcceptAllInvalidServerCertificates { get; set; }
        void Dispose();
        void UpdateUriAuthentication(string uriPrefix, string username, string password);
        IDownloadResult Download(string uri, bool useCache);
        IAsyncDownloadOperation DownloadAsync(string uri, IAsyncDownloadCallbackListener callbackListener);
    }
}
