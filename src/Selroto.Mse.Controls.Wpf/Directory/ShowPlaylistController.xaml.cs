using Selroto.Mse.Directory;
using System.Windows.Controls;

namespace Selroto.Mse.Controls.Wpf.Directory
{
	public partial class ShowPlaylistController : UserControl
	{
		public ShowPlaylistController()
		{
            this.InitializeComponent();
		}

        /// <summary>
        /// Provides an event to signal when the selection of the Playlists has changed.
        /// </summary>
        public event SelectionChangedEventHandler PlaylistSelectionChanged
        {
            // Handlers attach straight to the playlist list box, so the sender is that ListBox.
            // Channel list changes are not forwarded.
            add
            {
                lsbPlaylist.SelectionChanged += value;
            }
            remove
            {
                lsbPlaylist.SelectionChanged -= value;
            }
        }
	}
}
