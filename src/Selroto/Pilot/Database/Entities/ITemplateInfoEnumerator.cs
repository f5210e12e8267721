/*
 * IUnknown COM enumerator over TemplateInfo records, shaped like a .NET enumerator with Current,
 * MoveNext and Dispose.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITemplateInfoEnumerator
    {
        TemplateInfo Current { get; }
        bool MoveNext();
        void Dispose();
    }
}
