/*
 * Read-only person record exposed to COM clients, which reaches media details and a metadata list
 * through further interfaces.
 */
using System;
using System.Runtime.InteropServices;

namespace Selroto.Web.Interop
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("4D840D26-3F62-4DE0-B6B5-FC10A42B490D")]
    public interface IPerson
    {
        /// <summary>
        /// The interface is IUnknown-only, so members are vtable slots in declaration order and
        /// reordering them breaks compiled COM clients.
        /// </summary>
        string Id { get; }
        string Description { get; }
        string ImagesUri { get; }
        string TransferMediaUri { get; }
        int TotalImages { get; }
        DateTime Published { get; }
        DateTime Updated { get; }
        IMediaInfo MediaInfo { get; }
        IKeyValueList Metadata { get; }              
    }
}
