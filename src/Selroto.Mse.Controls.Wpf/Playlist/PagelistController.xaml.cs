/*
 * Hosts a playlist control and gives any PlaylistControllerViewModel set as its data context
 * page-style row defaults. Its context-menu handlers read each menu item's checked state to switch
 * wrapping and empty-group hiding on the inner tree view, or open its font dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selroto.Mse.Controls.Wpf.Playlist {

	/// <summary>
	///   Interaction logic for PagelistController.xaml
	/// </summary>
	public partial class PagelistController : UserControl {

		public PagelistController() {
			InitializeComponent();
			// Subscribing here reapplies the defaults each time a new view model is assigned.
			DataContextChanged += PagelistControllerDataContextChanged;
		}

		public PlaylistController PlaylistControl => PlayControl;

		private static void PagelistControllerDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			var plvm = e.NewValue as PlaylistControllerViewModel;
			// A cleared or non-playlist data context is left untouched.
			if ( plvm != null ) {
				plvm.DefaultGuiSettings = new GUISettings { ShowAlternatingRowColors = false, ShowRowLines = true };
			}
		}

		private void EntryContextMenu_Opened( object sender, RoutedEventArgs e ) { }

		private void EntryContextMenu_Closed( object sender, RoutedEventArgs e ) { }

		private void TextWrappingMenuItem_Click( object sender, RoutedEventArgs e ) {
			var mi = sender as MenuItem;
			// Handlers ignore senders that are not menu items.
			if ( mi == null ) {
				return;
			}
			PlayControl.TreeView.TextWrapping = mi.IsChecked ? TextWrapping.Wrap : TextWrapping.NoWrap;
		}

		private void FontMenuItem_Click( object sender, RoutedEventArgs e ) {
			PlayControl.TreeView.TreeView.ShowFontDialog();
		}

		private void HideEmptyGroupsMenuItem_Click( object sender, RoutedEventArgs e ) {
			var mi = sender as MenuItem;
			if ( mi != null ) {
				PlayControl.TreeView.TreeView.HideEmptyGroups = mi.IsChecked;
			}
		}
	}
}
