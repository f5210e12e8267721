using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Selroto.Mse.MseClient;
using Selroto.Utilities.Logging;
using System.Xml.Linq;
using System.IO;
using Selroto.Mse.Playlist.Filters;
using Selroto.Mse.Playlist;
using Selroto.Mse.Playlist.Model;
using Selroto.Mse.Controls.Wpf.Playlist.Filter;
using Selroto.Mse.Directory;
using System.Runtime.CompilerServices;
using Selroto.Utilities.Wpf;
using Selroto.Controls.Wpf;
using Selroto.Collections.Trees;
using System.Windows.Controls.Primitives;
using Selroto.Utilities.General;
using BindingFlags = System.Reflection.BindingFlags;

namespace Selroto.Mse.Controls.Wpf.Playlist
{
	/// <summary>
	/// Interaction logic for PlaylistController.xaml
	/// </summary>
	public partial class PlaylistController : UserControl, INotifyPropertyChanged
	{
		public static readonly DependencyProperty ToolBarVisibilityProperty = DependencyProperty.Register(
			"ToolBarVisibility", typeof(Visibility), typeof(PlaylistController),
			new UIPropertyMetadata(Visibility.Collapsed));

		public static readonly DependencyProperty IconProviderProperty = DependencyProperty.Register(
			"IconProvider", typeof(IBitmapProvider), typeof(PlaylistController), new UIPropertyMetadata(null, IconProviderPropertyChanged));

		/// <summary>
		/// This only reaches a view model that is already the DataContext. A view model attached
		/// later does not get the provider from here, because the DataContextChanged handler does
		/// not copy it.
		/// </summary>
		private static void IconProviderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var playlistController = (PlaylistController)d;

			var viewModel = playlistController.ViewModel;
			if (viewModel != null)
			{
				viewModel.VizThumbnailProvider = e.NewValue as IBitmapProvider;
			}
		}

		public event PlaylistEntryActionEventHandler PlaylistEntryAction;
		public event PropertyChangedEventHandler PropertyChanged;

		public IBitmapProvider IconProvider
		{
			get { return (IBitmapProvider)GetValue(IconProviderProperty); }
			set { SetValue(IconProviderProperty, value); }
		}

		public Visibility ToolBarVisibility
		{
			get { return (Visibility)GetValue(ToolBarVisibilityProperty); }
			set { SetValue(ToolBarVisibilityProperty, value); }
		}

		public PlaylistController()
		{
			InitializeComponent();

			// Falls back to the default toolbar only when the XAML supplied no toolbar content.
			if (ToolBarControl.Content == null)
				ToolBarControl.Content = new DefaultGUI.PlaylistToolBar();

			// Dispose removes this handler again, so keep the two in step.
			PlaylistTreeView.Notifier.PropertyChanged += PlaylistTreeView_PropertyChanged;

			KeyDown += PlaylistController_KeyDown;
			DataContextChanged += PlaylistController_DataContextChanged;

			ShowProfileStatusBar = true;
			// Entry backgrounds are on and group backgrounds are off by default.
			// EnableBackgroundGuiColors and UseGroupBackgroundBrush change them later.
			PlaylistTreeView.TreeView.UseEntryBackgroundBrush = true;
			PlaylistTreeView.TreeView.UseGroupBackgroundBrush = false;
		}

		public PlaylistController(string host) : this()
		{
			// this() has already wired DataContextChanged, so setting DataContext here runs the
			// view model hookup.
			DataContext = new PlaylistControllerViewModel(host);
		}

		public PlaylistController(Selroto.Mse.MseClient.MseConnection mse) : this()
		{
			if (mse != null)
				DataContext = new PlaylistControllerViewModel(mse);
			else
				throw new ArgumentNullException("mse", "MseConnection given to PlaylistController is null.");
		}

		/// <summary>
		/// Returns the <see cref="PlaylistControllerViewModel"/>, if this PlaylistController has
		/// been setup with one (this implies that the functions LoadPlaylist are invoked).
		/// </summary>
		public PlaylistControllerViewModel ViewModel
		{
			get { return DataContext as PlaylistControllerViewModel; }
		}

		public ContextMenu TreeContextMenu
		{
			get { return PlaylistTreeView.TreeContextMenu; }
			set { PlaylistTreeView.TreeContextMenu = value;}
		}

		public FrameworkElement PlaylistToolBar
		{
			// Returns null when the content is a FrameworkElement other than a ToolBar, even
			// though the setter accepts any.
			get { return ToolBarControl.Content as ToolBar; }
			set { ToolBarControl.Content = value; }
		}

		public GridView PlaylistColumns
		{
			get { return PlaylistTreeView.View as GridView; }
			set { PlaylistTreeView.View = value; }
		}

		public Selroto.Mse.Playlist.Playlist Playlist 
		{
			// Needs a PlaylistControllerViewModel as DataContext. Otherwise ViewModel is null and
			// this throws a NullReferenceException.
			get { return ViewModel.Playlist; }
		}

		public bool AutoResizeColumns
		{
			get { return PlaylistTreeView.TreeView.AutoFitColumns; }
			set { PlaylistTreeView.TreeView.AutoFitColumns = value; }
		}

		public bool UseGroupBackgroundBrush
		{
			get { return PlaylistTreeView.TreeView.UseGroupBackgroundBrush; }
			set { PlaylistTreeView.TreeView.UseGroupBackgroundBrush = value; }
		}

        public PlaylistTreeView TreeView
        {
            get { return PlaylistTreeView; }
        }

		/// <summary>
		/// Gets or sets the text wrapping of the contents of the tree view.
		/// </summary>
		public TextWrapping TextWrapping
		{
			get { return PlaylistTreeView.TextWrapping; }
			set { PlaylistTreeView.TextWrapping = value; }
		}

		public GUISettingsManager GuiSettingsManager
		{
			get { return ViewModel == null ? null : ViewModel.GuiManager; }
		}

        /// <summary>
        /// Gets or sets the path from which to load the default GUI settings file.
        ///
        /// If this is a URI the settings will be loaded from the MSE where this Plugin is loaded.
        /// </summary>
        public string DefaultGUISettingsPath
        {
            get { return TreeView.TreeView.DefaultPath; }
            set { TreeView.TreeView.DefaultPath = value; }
        }

        /// <summary>
        /// Gets or sets wether to use host as a variable in the DefaultGUISettingsPath.
        /// </summary>
        /// <example>
        /// <code>
        /// DefaultGUISettingsPath = "http://{0}/path/to/gui/settings.xml;
        /// PlaylistController.UseHostInDefaultGUISettingsPath = true;
        /// </code>
        /// </example>
        public bool UseHostInDefaultGUISettingsPath
        {
            get { return TreeView.TreeView.UseHostInDefaultGUISettingsPath; }
            set { TreeView.TreeView.UseHostInDefaultGUISettingsPath = value; }
        }

		public bool ShowProfileStatusBar { get; set; }

		/// <summary>
		/// Loads a playlist with the given name as the current playlist.
		/// </summary>
		/// <param name="playlistPath">Path to pass on to the view model.</param>
		public void LoadPlaylist(string playlistPath)
		{
			ViewModel.LoadPlaylist(playlistPath);
		}

		/// <summary>
		/// Loads a playlist with the given name as the current playlist.
		/// </summary>
		/// <param name="playlistDirItem">Directory item of the playlist to pass on to the view model.</param>
		public void LoadPlaylist(PlaylistDirectoryItem playlistDirItem)
		{
			ViewModel.LoadPlaylist(playlistDirItem);
		}

		/// <summary>
		/// Unhooks events so that the control and associated viewmodel will be GC'ed. Any instance of this
		/// class or its dependants will have to be disposed manually using this method.
		/// </summary>
		public void Dispose()
		{
			// Detach from tree view
			PlaylistTreeView.PlaylistEntryAction -= PlaylistTreeView_PlaylistEntryAction;
			PlaylistTreeView.Notifier.PropertyChanged -= PlaylistTreeView_PropertyChanged;
			PlaylistTreeView.Dispose();

			// Remove events
			KeyDown -= PlaylistController_KeyDown;
			DataContextChanged -= PlaylistController_DataContextChanged;

			// Only the handlers are removed here, and the view model stays the DataContext.
			if (ViewModel != null)
			{
				ViewModel.PropertyChanged -= ViewModelPropertyChanged;
				ViewModel.ShowFontDialogEvent -= ViewModelShowFontDialogEvent;
			}
		}

		/// <summary>
		/// Calls up PlaylistTreeView.SetCustomColumns. See its documentation for details.
		/// </summary>
		public void SetCustomColumns(IEnumerable<int> index, IEnumerable<GridViewColumn> columns)
		{
			PlaylistTreeView.SetCustomColumns(index, columns);
		}

		/// <summary>
		/// Calls up PlaylistTreeView.RemoveCustomColumn. See its documentation for details.
		/// </summary>
		public void RemoveCustomColumn(GridViewColumn column)
		{
			PlaylistTreeView.RemoveCustomColumn(column);
		}

		/// <summary>
		/// Sets focus
		/// </summary>
		/// <param name="control">The control to focus</param>
		public void SetFocus(FocusableControls control)
		{
			switch (control)
			{
				case FocusableControls.Playlist:
					TryFocusOnPlaylistTreeView();
					break;
				case FocusableControls.SearchBox:
					TryFocusOnSearchTextBox();
					break;
			}
		}

		/// <summary>
		/// Enables or disables background colors selected from a GUI.
		/// </summary>
		/// <param name="enabled">Wether to enable or disable</param>
		/// <exception cref="System.InvalidOperationException">When a valid Playlist is not in use or a valid
		/// Treeview is not setup.</exception>
		public void EnableBackgroundGuiColors(bool enabled)
		{
			if (Playlist == null)
				throw new InvalidOperationException("EnableBackgroundGuiColors called without a Playlist.");
			if (TreeView == null)
				throw new InvalidOperationException("EnableBackgroundGuiColors called without a TreeView.");

			TreeView.TreeView.UseEntryBackgroundBrush = enabled;

			// At most one GuiColorFilter is added, so repeated calls with true do not stack
			// filters.
			if (enabled)
			{
				if (Playlist.Filters.Count(filter => filter is GuiColorFilter) == 0)
					Playlist.Filters.Add(new GuiColorFilter());
			}
			else
			{
				// Only the first GuiColorFilter is removed, and with none present nothing changes.
				var existingFilter = Playlist.Filters.FirstOrDefault(filter => filter is GuiColorFilter);
                if (existingFilter != null)
					Playlist.Filters.Remove(existingFilter);
			}
		}

		/// <summary>
		/// Set custom background color values to be used when background gui colors are used.
		/// See <see cref="EnableBackgroundGuiColors"/>
		/// </summary>
		/// <param name="iniFilePath">The file path to the Ini file containing the custom color values.</param>
		public void SetCustomColorResource(string iniFilePath)
		{
            var iniFileHandler = new IniFileHandler(iniFilePath);
			// Only the CUSTOM_COLOR section of the ini file is read.
			TreeView.TreeView.CustomColors = iniFileHandler.ReadIniValues("CUSTOM_COLOR");
		}

		public void SetDefaultSorting(string columnId)
		{
			if (string.IsNullOrEmpty(columnId))
				return;
			
			GridViewColumnHeader columnHeaderToSortBy = null;
			// The header row comes from the visual tree, so this only works once the tree view's
			// template has been applied and its headers generated.
			GridViewHeaderRowPresenter headerRow = VisualHelper.FindVisualChild<GridViewHeaderRowPresenter>(PlaylistTreeView.TreeView);
			if (headerRow == null)
				return;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(headerRow); i++)
            {
                DependencyObject obj = VisualTreeHelper.GetChild(headerRow, i);
                if (obj != null && obj is GridViewColumnHeader)
                {
					GridViewColumn gridViewColumn = ((GridViewColumnHeader)obj).Column;
					// Only the argument is lower-cased, so "Name" matches a column id "name" but
					// not one stored as "Name".
					if (gridViewColumn != null && Selroto.Controls.Wpf.TreeProperties.GetColumnId(gridViewColumn).Equals(columnId.ToLower()))
                    {
                        columnHeaderToSortBy = obj as GridViewColumnHeader;
                        break;
                    }
                }
            }

			if (columnHeaderToSortBy != null)
				PlaylistTreeView.TreeView.ColumnHeaderClicked(columnHeaderToSortBy, Playlist);
		}

		private void PlaylistController_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var oldViewModel = e.OldValue as PlaylistControllerViewModel;
			if (oldViewModel != null)
			{
				oldViewModel.PropertyChanged -= ViewModelPropertyChanged;
				oldViewModel.ShowFontDialogEvent -= ViewModelShowFontDialogEvent;

				// The old view model's GUI settings manager is disposed and cleared, so it is not
				// reused after switching DataContext.
				if (oldViewModel.GuiManager != null)
				{
					oldViewModel.GuiManager.Dispose();
					oldViewModel.GuiManager = null;
				}

				if (oldViewModel.Playlist != null)
				{
					oldViewModel.Playlist.CanRequestMosPlaylistControl -= RequestMosPlaylistControlConfirmation;
				}
			}

			var newViewModel = e.NewValue as PlaylistControllerViewModel;
			if (newViewModel != null)
			{
				newViewModel.PropertyChanged += ViewModelPropertyChanged;
				newViewModel.ShowFontDialogEvent += ViewModelShowFontDialogEvent;

				// The control's current wrapping is pushed into the new view model, so the
				// control's setting wins over the view model's on attach.
				newViewModel.TextWrapping = TextWrapping;

				// Unlike the old view model, the new one must have a Playlist here, or subscribing
				// throws.
				newViewModel.Playlist.CanRequestMosPlaylistControl += RequestMosPlaylistControlConfirmation;
			}
		}

		private bool RequestMosPlaylistControlConfirmation(PlaylistMosMetaDataModel mosMetaData)
		{
			// Returns true without asking when the playlist is active or has no host. The message
			// box appears only when both checks fail, and only Yes returns true.
			return mosMetaData.Active || String.IsNullOrEmpty(mosMetaData.Host) ||
				MessageBox.Show("This playlist is already controlled by another Media Sequencer. Are you sure you want to continue?",
				"Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
		}

		private void ViewModelShowFontDialogEvent(object sender, EventArgs e)
		{
			PlaylistTreeView.TreeView.ShowFontDialog();
		}

		/// <summary>
		/// Together with PlaylistTreeView_PropertyChanged, this keeps TextWrapping in step between
		/// view model and tree view in both directions.
		/// </summary>
		private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "TextWrapping":
					TextWrapping = ViewModel.TextWrapping;
					break;
				case "GUISettingsPath":
					TreeView.OnViewModelGuiSettingsPathChanged();
					break;
			}
		}

		private void PlaylistController_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Tab:
					//We don't want to loose focus if we are on another controll, but we want to switch between
					//Search field and the list view
					HandleTabKey();
					break;
				case Key.F:
					// Either Ctrl key works. The event is marked handled only for Ctrl+F, so a
					// plain F passes on.
					if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
					{
						TryFocusOnSearchTextBox();
						e.Handled = true;
					}
					break;
			}
		}

		private void HandleTabKey()
		{
			// This is an exact type check, so focus in a subclass of SearchTextBox does not
			// trigger the switch.
			if (Keyboard.FocusedElement.GetType() == typeof (Selroto.Controls.Wpf.SearchTextBox))
				TryFocusOnPlaylistTreeView();
		}

		private void TryFocusOnPlaylistTreeView()
		{
			if (PlaylistTreeView.Playlist == null)
				return;

			// With nothing selected, the first entry is selected. The count is checked again since
			// the selection may still be empty afterwards, and then there is nothing to focus.
			if (PlaylistTreeView.Playlist.SelectedItems.Count == 0)
				PlaylistTreeView.Playlist.SelectFirst(false);

			if(PlaylistTreeView.Playlist.SelectedItems.Count > 0)
				PlaylistTreeView.TreeView.FocusOnEntry(PlaylistTreeView.Playlist.LastSelectedItem);
		}

		private void TryFocusOnSearchTextBox()
		{
			var searchTextBox = VisualHelper.FindVisualChild<SearchTextBox>(ToolBarControl);
			if (searchTextBox != null)
			{
				// Selecting the existing text lets the next keystrokes replace the old search.
				searchTextBox.SelectAll();
				searchTextBox.Focus();
			}
		}

		private void PlaylistTreeView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "TextWrapping":
					// Without a view model there is nothing to update, so only listeners are told.
					if (ViewModel != null)
						ViewModel.TextWrapping = TextWrapping;
					FireNotifyPropertyChanged(e.PropertyName);
					break;
				case "GUISettingsManager":
					// notify listeners
					FireNotifyPropertyChanged(e.PropertyName);
					break;
			}
		}

		private void FireNotifyPropertyChanged(string propertyName)
		{
			if(PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}



		/// <summary>
		/// Re-raises the tree view's entry action with this control as sender.
		/// </summary>
		private void PlaylistTreeView_PlaylistEntryAction(object sender, PlaylistEntryActionEventArgs args)
		{
			if (PlaylistEntryAction != null)
				PlaylistEntryAction(this, args);
		}

	}
}
