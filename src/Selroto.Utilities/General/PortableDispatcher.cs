using System;
using Selroto.Utilities.Logging;

namespace Selroto.Utilities.General
{
    /// <summary>
    /// Dispacher class that should not refer to specific graphics systems.
    /// This should abstrict which graphics system is in play.
    /// </summary>
    public static class PortableDispatcher
    {

        #region Public Fields and Methods

        /// <summary>
        /// Returns a graphics system specific dispatcher
        /// </summary>
        /// <returns>A graphics system specific dispatcher that implements IPortableDispatcher</returns>
        public static IPortableDispatcher GetDispatcher(DispatcherType dispatcherType)
        {
            // The UI assemblies are loaded by name at run time, so this library does not reference
            // WPF or GTK directly.
            switch (dispatcherType)
            {                        
                case DispatcherType.Wpf:
                    return GetDispatcher("Selroto.Utilities.Wpf", "Selroto.Utilities.Wpf.WpfDispatcher");
                case DispatcherType.Gtk:
                    return GetDispatcher("Selroto.Util.Gtk", "Selroto.Util.Gtk.GtkDispatcher");                                    
                default:
                    return null;
            }            
        }
        #endregion

        #region Methods

        private static IPortableDispatcher GetDispatcher(string assemblyName, string className)
        {
            try { 
                // CreateInstanceAndUnwrap needs a public parameterless constructor on the named
                // class.
                var instance = AppDomain.CurrentDomain.CreateInstanceAndUnwrap(assemblyName, className);
                return instance as IPortableDispatcher;
            }
            catch (Exception)
            {
                // A missing assembly, a missing type, or a failed constructor all give null, the
                // same as an unknown dispatcher type.
                return null;
            }            
        }
        #endregion
    }
}
