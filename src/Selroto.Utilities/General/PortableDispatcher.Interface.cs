/*
 * Declares a cross-toolkit dispatcher with queued and direct delegate invocation, an access check
 * and an unhandled exception event, plus an enum naming three UI toolkits.
 */
using System;

namespace Selroto.Utilities.General
{
    /// <summary>
    /// Crossplatform dispatcher interface
    /// </summary>
    public interface IPortableDispatcher
    {
        event PortableUnhandledExceptionEventHandler UnhandledException;

        void BeginInvoke(Delegate dlg, params object[] arguments);
        void Invoke(Delegate dlg, params object[] arguments);
        bool CheckAccess();
    }

    public enum DispatcherType
    {
        Wpf, Gtk, WinForms
    }
    
    public delegate void PortableUnhandledExceptionEventHandler(object sender, Exception e);
}
