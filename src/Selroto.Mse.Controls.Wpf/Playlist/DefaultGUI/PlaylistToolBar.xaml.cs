/*
 * Hosts the playlist toolbar laid out in its XAML; no code-behind logic.
 */
using System.Windows.Controls;

namespace Selroto.Mse.Controls.Wpf.Playlist.DefaultGUI
{
    public partial class PlaylistToolBar : UserControl
    {
        public PlaylistToolBar()
        {
            InitializeComponent();
        }
    }
}
