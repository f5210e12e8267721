using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// This interface IS NOT safe for reentrancy and MUST NOT be called from another thread from the one executing the plugin (incl. the one for internal plugin log events).
    /// </summary>
    [ComVisible(true)]
    [Guid("7b84e8c9-617c-4503-ae5c-cb2f2162913a")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPluginLoggerListener
    {
        /// <summary>
        /// Each entry carries its own timestamp, so time reflects when the event happened rather
        /// than when the listener receives it.
        /// </summary>
        void LogDebug(string msg, DateTime time);
        void LogInfo(string msg, DateTime time);
        void LogWarning(string msg, DateTime time);
        /// <summary>
        /// Like the other log methods, this must be called on the plugin's own thread, because the
        /// interface is not reentrant.
        /// </summary>
        void LogError(string msg, DateTime time);

        /// <param name="fullMessage">This is the xml-formatted text content</param>
        /// <returns>True if the listener wants the logger to throw an exception, false if not</returns>
        bool LogUnhandledException(string fullMessage, DateTime time);
    }
}
