using System.Runtime.InteropServices;

namespace Selroto.Web.Interop
{
    [Guid("1F9411BD-2A5F-4507-ABA6-ADEC38C7B980")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDuplicateItemRemoverFactory
    {
        IDuplicateItemRemover CreateDuplicateItemRemover();
    }

    /// <summary>
    /// Tells whether an item id was already seen at another location (another provider).
    /// </summary>
    [Guid("6AB31C8C-7583-4A3B-9405-0C6F5BA3DB94")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDuplicateItemRemover
    {
        bool HasBeenSeen(string id, object location);
    }
}
