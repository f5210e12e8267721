using System.Runtime.InteropServices;

namespace Selroto.Web.Interop
{
    /// <summary>
    /// A callback with no arguments (the image ingest panel was closed).
    /// </summary>
    [Guid("2F3BFD7F-E8B7-4DD6-A578-5ABF49C81C82")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISimpleCallback
    {
        void Callback();
    }

    /// <summary>
    /// Receives whether the VME service answered.
    /// </summary>
    [Guid("2799F2E3-FD30-46E6-A0E3-8A04F6D6CFC1")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVmeAvailabilityCallback
    {
        void VmeAvailable(bool available);
    }
}
