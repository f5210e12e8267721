/*
 * IUnknown COM list of ScriptUnit records, with Count, an indexer and Add in that vtable order.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IScriptUnitList
    {
        int Count { get; }
        ScriptUnit this[int index] { get; }
        void Add(ScriptUnit item);
    }
}
