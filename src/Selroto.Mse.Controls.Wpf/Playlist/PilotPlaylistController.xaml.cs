/*
 * Wraps the XAML-declared _playlistControl, exposing it and forwarding context-menu actions: text
 * wrapping and the font dialog go to its tree view, while activate and deactivate go to the
 * playlist of a PlaylistControllerViewModel data context. Once loaded, it forces software-only
 * rendering for the hosting window, since HwndTarget belongs to the whole window and not just this
 * control.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Selroto.Mse.Controls.Wpf.Playlist
{
    /// <summary>
    /// Interaction logic for PilotPlaylistController.xaml
    /// </summary>
    public partial class PilotPlaylistController : UserControl, INotifyPropertyChanged
    {
        private bool isCleanUpButtonVisible = true;

        public event PropertyChangedEventHandler PropertyChanged;


        public PilotPlaylistController()
        {
            this.InitializeComponent();

            this.Loaded += delegate
            {
                PresentationSource presentationSource = PresentationSource.FromVisual(this);
                // FromVisual returns null when the control is not yet connected to a presentation
                // source, so rendering is left unchanged then.
                if (presentationSource == null)
                    return;

                System.Windows.Interop.HwndTarget target = presentationSource.CompositionTarget as System.Windows.Interop.HwndTarget;
                if (target != null)
                    target.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            };
        }

        public bool IsCleanUpButtonVisible
        {
            get { return isCleanUpButtonVisible; }
            set
            {
                isCleanUpButtonVisible = value;
                // Notifies on every set, even when the value is unchanged.
                OnPropertyChanged("IsCleanUpButtonVisible");
            }
        }

        public PlaylistController PlaylistControl
        {
            get { return _playlistControl; }
        }

        private void TextWrappingMenuItemClick(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (item == null)
                return;

            // A checked item selects Wrap and an unchecked one selects NoWrap.
            _playlistControl.TreeView.TextWrapping = item.IsChecked ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }

        private void FontMenuItemClick(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (item == null)
                return;

            _playlistControl.TreeView.TreeView.ShowFontDialog();
        }

        private void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Copying the handler to a local keeps a subscriber removed between the null check and
            // the call from causing a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

		private void ActivateClick(object sender, RoutedEventArgs e)
		{
			// With no view model, or a different type, the click does nothing.
			var viewmodel = DataContext as PlaylistControllerViewModel;
			if (viewmodel != null)
				viewmodel.Playlist.Activate();
		}

		private void DectivateClick(object sender, RoutedEventArgs e)
		{
			var viewmodel = DataContext as PlaylistControllerViewModel;
			if (viewmodel != null)
				viewmodel.Playlist.Deactivate();
		}		
    }
}
