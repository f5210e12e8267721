using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// The trace sources whose output goes to the registered logger.
    /// </summary>
    [ComVisible(true)]
    [Guid("BDCA9920-234E-474E-A8B3-D22905013F56")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITraceSourceSet
    {
        void AddTraceSource(ITraceSource traceSource);
        void Clear();
    }
}
