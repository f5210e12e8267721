
/*
 * Lists two directory item actions and declares a handler delegate taking
 * DirectoryItemActionEventArgs.
 */
namespace Selroto.Mse.Controls.Wpf.Directory
{
    public enum DirectoryAction
    {
        Opened,
        Selected
    }

    public delegate void PlaylistDirectoryActionEventHandler(object sender, DirectoryItemActionEventArgs args);
}
