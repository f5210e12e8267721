/*
 * COM contract for a single field of a payload: its name, scalar value, origin URI, definition and
 * feed details, and XML load and save. VdfFieldGuestModule implements it, and IVdfPayload.GetField
 * returns it.
 */
using System.Runtime.InteropServices;

namespace Selroto.Vdf.Interop
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0D331779-FFC0-46B0-A84B-54B49DC62DCF")]
    public interface IVdfField
    {
        bool IsLinkedToFeed { get; }
        bool IsValueXml { get; }
        string MediaType { get; }
        string GetName();
        string GetValue();
        void SetValue(string value);
        string GetOriginUri();
        void SetOriginUri(string originUri);
        string GetFieldDefXml();
        string GetFeedUri();
        void Load(string fieldXml);
        string Save();
    }
}
