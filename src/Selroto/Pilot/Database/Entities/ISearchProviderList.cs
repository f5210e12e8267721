/*
 * IUnknown COM list of SearchProvider records, read by index below Count and extended through Add.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISearchProviderList
    {
        int Count { get; }
        SearchProvider this[int index] { get; }
        void Add(SearchProvider item);
    }
}
