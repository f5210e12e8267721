/*
 * IUnknown COM list of TemplateLayer records, with Count, an indexer and Add in that vtable order.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITemplateLayerList
    {
        int Count { get; }
        TemplateLayer this[int index] { get; }
        void Add(TemplateLayer item);
    }
}
