/*
 * IUnknown COM list of ConceptVariantSceneInfo rows, read by index below Count and extended
 * through Add.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IConceptVariantSceneInfoList
    {
        int Count { get; }
        ConceptVariantSceneInfo this[int index] { get; }
        void Add(ConceptVariantSceneInfo item);
    }
}
