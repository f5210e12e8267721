using System.Windows.Controls;

namespace Selroto.Mse.Controls.Wpf.Playlist.DefaultGUI
{
    /// <summary>
    /// The purpose of this control, is to show a "loading" / "please wait" message 
    /// to the user, so they dont click anything else until the playlist has been 
    /// populated with news items. This is perticular usefull with language shifting 
    /// graffitis etc
    /// </summary>
    public partial class PlaylistLoadedProgressIndicator : UserControl
    {
        /// <summary>
        /// The markup declares no child content, so this constructor only loads an empty control.
        /// </summary>
        public PlaylistLoadedProgressIndicator()
        {
            InitializeComponent();
        }
    }
}
