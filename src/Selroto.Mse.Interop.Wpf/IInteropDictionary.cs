/*
 * Declares a COM-visible string-to-string map that callers can read by key or walk by position
 * through Count, GetKeyAt and GetValueAt.
 */
using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    [Guid("7BCA5095-11E1-43c0-AD65-5E6F0527F0C1")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInteropDictionary
    {
        int Count();
        string GetValue(string key);
        string GetKeyAt(int index);
        string GetValueAt(int index);
        void SetValue(string key, string value);
        void Remove(string key);
        bool ContainsKey(string key);
    }
}
