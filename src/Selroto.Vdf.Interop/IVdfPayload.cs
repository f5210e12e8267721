/*
 * COM contract for a payload made from a model: XML load and save, field lookup by path, an auto
 * description, and refreshing feed-linked fields synchronously or through a cancellable refresher.
 */
using System.Runtime.InteropServices;

namespace Selroto.Vdf.Interop
{
    [ComVisible(true)] 
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("A5814DA8-893D-41C9-822D-8A3D994A4E5C")]
    public interface IVdfPayload
    {
        void Load(string xml);
        string Save();
        string GetFieldNames();
        IVdfField GetField(string path);
        void RefreshLinkedData(IVdfPayloadRefreshCallback callback);
        IVdfPayloadRefresher RefreshLinkedDataAsync(IVdfPayloadRefreshCallback callback);
        string GetAutoDescription();
    }
}
