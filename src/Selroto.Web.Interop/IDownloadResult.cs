using System.Runtime.InteropServices;

namespace Selroto.Web.Interop
{
    /// <summary>
    /// The outcome of a download: the bytes, or the error message when it failed.
    /// </summary>
    [Guid("C76F60CF-8791-47E2-A22C-F65ECA7826B0")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDownloadResult
    {
        string Uri { get; }
        string ErrorMessage { get; }
        byte[] GetBytes();
        string GetString();
    }

    /// <summary>
    /// A download in progress; <see cref="GetResult"/> waits for it.
    /// </summary>
    [Guid("6A29C08B-7CE9-482A-AFC6-623F765090CC")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAsyncDownloadOperation
    {
        void Cancel();
        IDownloadResult GetResult();
    }

    /// <summary>
    /// Told once when a download that was not cancelled has finished.
    /// </summary>
    [Guid("6E90D04B-7A5C-4260-A8B5-232B0DEA0EF1")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAsyncDownloadCallbackListener
    {
        void OnDownloadFinished(IAsyncDownloadOperation operation);
    }
}
