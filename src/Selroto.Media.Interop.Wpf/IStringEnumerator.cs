using System.Runtime.InteropServices;

namespace Selroto.Media.Interop.Wpf
{
    /// <summary>
    /// Interface for iterating strings
    /// </summary>
    [ComVisible(true),
    Guid("B6C6499C-7D28-41B5-807A-0253AAB1F1CA"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStringEnumerator
    {
        /// <summary>
        /// Returns the numbers of elements
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Returns the element at the specified index.
        /// </summary>
        string ElementAt(int index);
    }
}
