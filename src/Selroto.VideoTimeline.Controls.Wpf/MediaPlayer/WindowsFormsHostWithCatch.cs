using System.ComponentModel;
using System.Windows;
using System.Windows.Forms.Integration;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// In WPF, when the user closes the window with the X button, all the objects on the window are disposed.
    /// In the case of the browser to be hosted in WindowsFormsHost, disposing the internal web browser control can throw an exception.
    /// However this is a recoverable exception and the next steps, that are the right ones, are done successfully and the browser is completely disposed.
    /// The class below overrides OnPropertyChanged and simply catches the exception.
    /// </summary>
    internal class WindowsFormsHostWithCatch : WindowsFormsHost
    {
        /// <summary>
        /// Only Win32Exception is swallowed; any other exception from the base still propagates to
        /// the caller.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                base.OnPropertyChanged(e);
            }
            catch (Win32Exception)
            {
            }
        }
    }
}
