/*
 * IUnknown COM enumerator over DataElement records, shaped like a .NET enumerator with Current,
 * MoveNext and Dispose.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDataElementEnumerator
    {
        DataElement Current { get; }
        bool MoveNext();
        void Dispose();
    }
}
