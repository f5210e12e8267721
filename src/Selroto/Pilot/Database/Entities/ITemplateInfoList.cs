/*
 * IUnknown COM list of TemplateInfo records, read by index below Count and extended through Add.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITemplateInfoList
    {
        int Count { get; }
        TemplateInfo this[int index] { get; }
        void Add(TemplateInfo item);
    }
}
