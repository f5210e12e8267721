using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Selroto.Controls.Wpf;
using Selroto.Mse.Playlist;

namespace Selroto.Mse.Controls.Wpf.Playlist
{
	/// <summary>
	/// The tree list of a playlist rundown: a <see cref="TreeListView"/> whose rows take the
	/// background of their entries, with the settings the playlist controller passes on.
	/// </summary>
	public class PlaylistTreeListView : TreeListView
	{
		private bool useEntryBackgroundBrush;
		private bool useGroupBackgroundBrush;
		private bool showRowLines;
		private IDictionary<string, string> customColors;

		public PlaylistTreeListView()
		{
			Rows.CollectionChanged += RowsCollectionChanged;
		}

		/// <summary>
		/// The playlist shown; set by the <see cref="PlaylistTreeView"/>.
		/// </summary>
		public Mse.Playlist.Playlist Playlist { get; internal set; }

		/// <summary>
		/// Whether rows of entries that are not groups take the entry's background.
		/// </summary>
		public bool UseEntryBackgroundBrush
		{
			get { return useEntryBackgroundBrush; }
			set
			{
				useEntryBackgroundBrush = value;
				Items.Refresh();
			}
		}

		/// <summary>
		/// Whether rows of groups take the group's background.
		/// </summary>
		public bool UseGroupBackgroundBrush
		{
			get { return useGroupBackgroundBrush; }
			set
			{
				useGroupBackgroundBrush = value;
				Items.Refresh();
			}
		}

		/// <summary>
		/// Whether rows are separated by lines.
		/// </summary>
		public bool ShowRowLines
		{
			get { return showRowLines; }
			set
			{
				showRowLines = value;
				Items.Refresh();
			}
		}

		/// <summary>
		/// Whether the columns are sized to their contents whenever the rows change.
		/// </summary>
		public bool AutoFitColumns { get; set; }

		/// <summary>
		/// Where the default GUI settings are kept; null for the standard place.
		/// </summary>
		public string DefaultPath { get; set; }

		/// <summary>
		/// Whether "{0}" in <see cref="DefaultPath"/> stands for the MSE host.
		/// </summary>
		public bool UseHostInDefaultGUISettingsPath { get; set; }

		/// <summary>
		/// Whether groups without visible entries are hidden.
		/// </summary>
		public bool HideEmptyGroups
		{
			get { return Playlist != null && Playlist.HideEmptyGroups; }
			set
			{
				if (Playlist != null)
				{
					Playlist.HideEmptyGroups = value;
				}
			}
		}

		/// <summary>
		/// Colours by name: an entry whose GUI colour is one of the names gets that colour as
		/// background.
		/// </summary>
		public IDictionary<string, string> CustomColors
		{
			get { return customColors; }
			set
			{
				customColors = value;
				Items.Refresh();
			}
		}

		/// <summary>
		/// The default GUI settings path for the MSE host.
		/// </summary>
		public string DefaultPathForHost(string host)
		{
			return UseHostInDefaultGUISettingsPath && !string.IsNullOrEmpty(DefaultPath)
				? string.Format(DefaultPath, host)
				: DefaultPath;
		}

		/// <summary>
		/// Selects the entry, scrolls to it and gives it the keyboard focus.
		/// </summary>
		public void FocusOnEntry(Collections.Trees.ITreeNode entry)
		{
			SelectAndFocusOnEntry(entry);
		}

		/// <summary>
		/// Lets the user choose the font of the rows.
		/// </summary>
		public void ShowFontDialog()
		{
			using (var dialog = new System.Windows.Forms.FontDialog())
			{
				dialog.Font = new System.Drawing.Font(FontFamily.Source, (float)(FontSize * 72.0 / 96.0));
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					FontFamily = new FontFamily(dialog.Font.Name);
					FontSize = dialog.Font.Size * 96.0 / 72.0;
				}
			}
		}

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);
			var container = element as TreeListViewItem;
			var entry = item as PlaylistEntry;
			if (container == null || entry == null)
			{
				return;
			}
			container.ShowRowLines = showRowLines;
			bool useBackground = entry is PlaylistGroup ? useGroupBackgroundBrush : useEntryBackgroundBrush;
			string customColor;
			if (!useBackground)
			{
				BindingOperations.ClearBinding(container, BackgroundProperty);
				container.ClearValue(BackgroundProperty);
			}
			else if (customColors != null && !string.IsNullOrEmpty(entry.GuiColor) && customColors.TryGetValue(entry.GuiColor, out customColor))
			{
				container.Background = (Brush)new BrushConverter().ConvertFromString(customColor);
			}
			else
			{
				container.SetBinding(BackgroundProperty, new Binding("BackgroundBrush") { Source = entry });
				container.SetBinding(ForegroundProperty, new Binding("AutoForegroundBrush") { Source = entry });
			}
		}

		private void RowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var gridView = View as GridView;
			if (!AutoFitColumns || gridView == null)
			{
				return;
			}
			foreach (var column in gridView.Columns)
			{
				if (double.IsNaN(column.Width))
				{
					// Setting a width and back to automatic sizes the column to its contents again.
					column.Width = column.ActualWidth;
					column.Width = double.NaN;
				}
			}
		}
	}
}
