using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Routes the plugin's log, trace and trace source output to the host.
    /// </summary>
    [ComVisible(true)]
    [Guid("94F0455A-8833-4A42-B6B2-52B0E72AD8C7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginLogger
    {
        /// <summary>
        /// Sends the output to logger from now on; null stops it.
        /// </summary>
        void RegisterLogger(IPluginLoggerListener logger);
        ITraceSourceSet TraceSources { get; }
    }
}
