/*
 * IUnknown COM list of GeneratedTemplate records, read by index below Count and extended through
 * Add.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGeneratedTemplateList
    {
        int Count { get; }
        GeneratedTemplate this[int index] { get; }
        void Add(GeneratedTemplate item);
    }
}
