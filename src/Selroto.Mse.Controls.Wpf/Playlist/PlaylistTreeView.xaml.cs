using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Selroto.Collections;
using Selroto.Controls.Wpf;
using Selroto.Mse.Controls.Wpf.Playlist.Commands;
using Selroto.Mse.Playlist;

namespace Selroto.Mse.Controls.Wpf.Playlist
{
	/// <summary>
	/// Shows the playlist of its <see cref="PlaylistControllerViewModel"/> (the DataContext) as a
	/// tree list. It gives the view model its <see cref="GUISettingsManager"/> and shows the
	/// playlist as the settings say: row lines, row colours, hidden columns and sorting.
	/// </summary>
	public partial class PlaylistTreeView : UserControl
	{
		private readonly NotifyPropertyChangedBase notifier;
		private PlaylistControllerViewModel viewModel;
		private GUISettingsManager guiManager;
		private Mse.Playlist.Playlist playlist;
		private TextWrapping textWrapping = TextWrapping.NoWrap;

		public PlaylistTreeView()
		{
			notifier = new NotifyPropertyChangedBase { Sender = this };
			InitializeComponent();
			DataContextChanged += PlaylistTreeViewDataContextChanged;
		}

		/// <summary>
		/// Raised when an entry is opened, selected or has its context menu opened.
		/// </summary>
		public event PlaylistEntryActionEventHandler PlaylistEntryAction;

		/// <summary>
		/// Raises "TextWrapping" and "GUISettingsManager" for this view.
		/// </summary>
		public NotifyPropertyChangedBase Notifier
		{
			get { return notifier; }
		}

		public PlaylistTreeListView TreeView
		{
			get { return tree; }
		}

		public Mse.Playlist.Playlist Playlist
		{
			get { return playlist; }
		}

		public ViewBase View
		{
			get { return tree.View; }
			set
			{
				tree.View = value;
				ApplyGuiSettings();
			}
		}

		public ContextMenu TreeContextMenu
		{
			get { return tree.ContextMenu; }
			set { tree.ContextMenu = value; }
		}

		/// <summary>
		/// The text wrapping of the cells; cell templates bind to it.
		/// </summary>
		public TextWrapping TextWrapping
		{
			get { return textWrapping; }
			set
			{
				if (textWrapping != value)
				{
					textWrapping = value;
					notifier.FirePropertyChanged("TextWrapping");
				}
			}
		}

		/// <summary>
		/// Inserts each column at the index given for it; an index past the end appends.
		/// </summary>
		public void SetCustomColumns(IEnumerable<int> index, IEnumerable<GridViewColumn> columns)
		{
			var gridView = tree.View as GridView;
			if (gridView == null)
			{
				return;
			}
			foreach (var pair in index.Zip(columns, (i, c) => new { Index = i, Column = c }))
			{
				gridView.Columns.Remove(pair.Column);
				gridView.Columns.Insert(System.Math.Max(0, System.Math.Min(pair.Index, gridView.Columns.Count)), pair.Column);
			}
			ApplyGuiSettings();
		}

		public void RemoveCustomColumn(GridViewColumn column)
		{
			var gridView = tree.View as GridView;
			if (gridView != null)
			{
				gridView.Columns.Remove(column);
			}
		}

		/// <summary>
		/// Starts a new settings session after the view model's settings path changed.
		/// </summary>
		public void OnViewModelGuiSettingsPathChanged()
		{
			InitializeSession();
		}

		/// <summary>
		/// Unhooks the view model, the playlist and the settings.
		/// </summary>
		public void Dispose()
		{
			DataContextChanged -= PlaylistTreeViewDataContextChanged;
			SetViewModel(null);
		}

		private void PlaylistTreeViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			SetViewModel(e.NewValue as PlaylistControllerViewModel);
		}

		private void SetViewModel(PlaylistControllerViewModel newViewModel)
		{
			if (viewModel != null)
			{
				viewModel.PropertyChanged -= ViewModelPropertyChanged;
			}
			viewModel = newViewModel;
			if (viewModel != null)
			{
				viewModel.PropertyChanged += ViewModelPropertyChanged;
				if (viewModel.GuiManager == null && viewModel.MseConnection != null)
				{
					viewModel.GuiManager = new GUISettingsManager(viewModel.MseConnection, tree.DefaultPathForHost(viewModel.MseConnection.HostString));
				}
			}
			SetGuiManager(viewModel == null ? null : viewModel.GuiManager);
			SetPlaylist(viewModel == null ? null : viewModel.Playlist);
		}

		private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Playlist":
				case "InvisibleRoot":
					SetPlaylist(viewModel.Playlist);
					break;
				case "GuiManager":
					SetGuiManager(viewModel.GuiManager);
					break;
			}
		}

		private void SetGuiManager(GUISettingsManager manager)
		{
			if (guiManager == manager)
			{
				return;
			}
			if (guiManager != null)
			{
				guiManager.PropertyChanged -= GuiManagerPropertyChanged;
			}
			guiManager = manager;
			if (guiManager != null)
			{
				guiManager.PropertyChanged += GuiManagerPropertyChanged;
				InitializeSession();
			}
			ApplyGuiSettings();
			notifier.FirePropertyChanged("GUISettingsManager");
		}

		private void SetPlaylist(Mse.Playlist.Playlist newPlaylist)
		{
			if (playlist != null)
			{
				playlist.FocusOnEntry -= PlaylistFocusOnEntry;
			}
			playlist = newPlaylist;
			tree.Playlist = playlist;
			tree.Root = playlist == null ? null : playlist.InvisibleRoot;
			var commands = playlist == null ? null : playlist.Commands as PlaylistCommands;
			tree.RenameSelectedItems = commands == null ? null : commands.RenameSelectedItem;
			if (playlist != null)
			{
				playlist.FocusOnEntry += PlaylistFocusOnEntry;
			}
			InitializeSession();
		}

		private void InitializeSession()
		{
			if (guiManager == null || viewModel == null || playlist == null)
			{
				return;
			}
			guiManager.InitializeSession(string.IsNullOrEmpty(viewModel.GUISettingsPath) ? playlist.Path : viewModel.GUISettingsPath);
		}

		private void GuiManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentGUISettings")
			{
				ApplyGuiSettings();
			}
		}

		/// <summary>
		/// Shows row lines, row colours and the visible columns as the current settings say.
		/// </summary>
		private void ApplyGuiSettings()
		{
			var settings = guiManager == null ? null : guiManager.CurrentGUISettings;
			if (settings == null)
			{
				return;
			}
			tree.ShowRowLines = settings.ShowRowLines;
			tree.AlternationCount = settings.ShowAlternatingRowColors ? 2 : 0;
			var gridView = tree.View as GridView;
			if (gridView == null)
			{
				return;
			}
			foreach (var column in gridView.Columns)
			{
				var header = column.Header as string;
				if (header == null || !TreeProperties.GetHidable(column))
				{
					continue;
				}
				bool visible = settings.IsColumnVisible(header);
				if (!visible && column.Width != 0)
				{
					column.Width = 0;
				}
				else if (visible && column.Width == 0)
				{
					column.Width = double.NaN;
				}
			}
		}

		private void PlaylistFocusOnEntry(PlaylistEntry entry)
		{
			tree.FocusOnEntry(entry);
		}

		private void TreeNodeOpened(TreeListView sender, NodeEventArgs args)
		{
			FirePlaylistEntryAction(PlaylistAction.Opened, args.Node as PlaylistEntry);
		}

		private void TreeNodeSelected(TreeListView sender, NodeEventArgs args)
		{
			FirePlaylistEntryAction(PlaylistAction.Selected, args.Node as PlaylistEntry);
		}

		private void TreeContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			FirePlaylistEntryAction(PlaylistAction.ContextOpened, playlist == null ? null : playlist.LastSelectedItem as PlaylistEntry);
		}

		/// <summary>
		/// Sorts by the clicked column when the settings allow sorting, and keeps the choice in the
		/// settings.
		/// </summary>
		private void TreeColumnHeaderClick(object sender, RoutedEventArgs e)
		{
			var header = e.OriginalSource as GridViewColumnHeader;
			if (header == null || header.Column == null || playlist == null)
			{
				return;
			}
			var settings = guiManager == null ? null : guiManager.CurrentGUISettings;
			if (settings != null && !settings.IsSortable)
			{
				return;
			}
			tree.ColumnHeaderClicked(header, playlist);
			if (guiManager != null)
			{
				guiManager.SetSorting(TreeProperties.GetSortKey(header.Column) ?? header.Column.Header as string, playlist.SortDirection);
			}
		}

		private void FirePlaylistEntryAction(PlaylistAction action, PlaylistEntry entry)
		{
			if (entry == null || PlaylistEntryAction == null || playlist == null)
			{
				return;
			}
			PlaylistEntryAction(this, new PlaylistEntryActionEventArgs(entry, playlist.SelectedItems.OfType<PlaylistEntry>().ToList(), action));
		}
	}
}
