using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace Selroto.Interop.Wpf
{
    /// <summary>
    /// Base of the COM guest modules: the host calls <see cref="CreateGuestUI"/>, the module builds
    /// its visual, and the visual is put into the host's window.
    /// </summary>
    [ComVisible(true)]
    public abstract class GuestModuleBase : IGuestModule
    {
        /// <summary>
        /// The host has no WPF <see cref="Application"/>, yet module code reads
        /// <see cref="Application.Current"/> (resources, dispatcher, windows): the first module
        /// creates one, which stays until it is shut down explicitly.
        /// </summary>
        protected GuestModuleBase()
        {
            if (Application.Current == null)
            {
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            }
        }

        public IGuestUI CreateGuestUI(IGuestUIParameters parameters)
        {
            return CreateWpfGuest(parameters, CreateVisual());
        }

        /// <summary>
        /// Create the visual that the module should display. Modules without a UI keep this, and
        /// their guest window stays empty.
        /// </summary>
        /// <returns>The visual, or null.</returns>
        protected virtual Visual CreateVisual()
        {
            return null;
        }

        /// <summary>
        /// Wraps the visual in a <see cref="GuestUI"/> under the host's window. Overrides set the
        /// guest-specific API on the result or read the module-specific parameter.
        /// </summary>
        protected virtual IGuestUI CreateWpfGuest(IGuestUIParameters parameters, Visual visual)
        {
            return new GuestUI(parameters, visual);
        }
    }
}
