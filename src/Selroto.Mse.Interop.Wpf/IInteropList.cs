using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// A list of strings handed across COM; indexes run from 0 to Count() - 1.
    /// </summary>
    [ComVisible(true)]
    [Guid("47F7BD02-CA01-44D8-832A-3C1E20DF4CE7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInteropList
    {
        void Add(string item);
        int Count();
        string GetItemAt(int index);
    }
}
