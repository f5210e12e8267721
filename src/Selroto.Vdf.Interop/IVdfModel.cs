/*
 * COM contract for a model, loaded from model XML or scene-info XML, saved back to XML, merged
 * with another model, and used to create payloads.
 */
using System.Runtime.InteropServices;

namespace Selroto.Vdf.Interop
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("C615DFFB-D35C-4732-BC3E-13D0E155C5A6")]
    public interface IVdfModel
    {
        void Load(string xml);
        void LoadFromSceneInfoXml(string sceneInfoXml);
        string Save();
        IVdfPayload Instanciate();
        IVdfModel CreateModelWithExtraFields(IVdfModel other);
    }
}
