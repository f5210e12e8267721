using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Writes the transitions feed of the host into the VDOM.
    /// </summary>
    [ComVisible(true)]
    [Guid("F6B165B4-CB19-4042-B1AC-F8FB1D849A36")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITransitions
    {
        void WriteTransitionsToVdom(string transitionsFeed);
    }
}
