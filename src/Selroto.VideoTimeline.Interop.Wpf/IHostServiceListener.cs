/*
 * COM-visible IUnknown callback contract with three notifications: an item was selected, an item
 * edit finished (with its old and new ids and a cancelled flag), and the session ended.
 */
using System.Runtime.InteropServices;

namespace Selroto.VideoTimeline.Interop.Wpf
{
    /// <summary>
    /// Callback interface from HostMediator to VideoEditorGuestModule.
    /// </summary>
    [ComVisible(true)]
    [Guid("50772891-6F55-49CF-AC61-372F81C4C049")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHostServiceListener
    {
        void ItemSelected(string id, string description);
        void ItemEdited(string oldId, string newId, string description, bool cancelled);
        void SessionEnded();
    }
}
