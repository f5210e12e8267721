/*
 * IUnknown COM list of IdentifiedText values, read by index below Count and extended through Add.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IIdentifiedTextList
    {
        int Count { get; }
        IdentifiedText this[int index] { get; }
        void Add(IdentifiedText item);
    }
}
