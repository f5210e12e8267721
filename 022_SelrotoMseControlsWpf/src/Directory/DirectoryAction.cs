using Selroto.Controls.Wpf.Services;
using Selroto.Utilities.Helpers;

namespace Selroto.Mse.Controls.Wpf.Directory
{
    /// <summary>
    /// Whether a directory item was opened or only selected.
    /// </summary>
    public enum DirectoryAction
    {
        Opened,
        Selected
    }

    public delegate void PlaylistDirectoryActionEventHandler(object sender, DirectoryItemActionEventArgs args);
}
