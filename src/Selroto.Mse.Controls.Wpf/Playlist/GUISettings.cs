using System.Collections.Generic;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Controls.Wpf.Playlist
{
	/// <summary>
	/// How a playlist is shown on one client: sorting, grid lines, row colours, hidden columns and
	/// the default filter. Bound to "gui_settings" under a client settings path on the MSE; a plain
	/// instance (not loaded) only carries values, for example overridden defaults.
	/// </summary>
	public class GUISettings : NotifyPropertyChangedBase, ICompletable
	{
		private bool isComplete;
		private bool stored;
		private bool isSortable = true;
		private string sortBy;
		private SortOrder sortOrder = SortOrder.Ascending;
		private bool showRowLines;
		private bool showAlternatingRowColors = true;
		private string hiddenColumns = string.Empty;
		private string defaultFilter = string.Empty;

		/// <summary>
		/// True once these settings were written by a user action; until then the defaults apply.
		/// </summary>
		[BindText(SubPath = "gui_settings/stored")]
		public bool Stored
		{
			get { return stored; }
			set { Set(ref stored, value, "Stored"); }
		}

		[BindText(SubPath = "gui_settings/sortable")]
		public bool IsSortable
		{
			get { return isSortable; }
			set { Set(ref isSortable, value, "IsSortable"); }
		}

		/// <summary>
		/// The entry property the playlist is sorted by; empty for none.
		/// </summary>
		[BindText(SubPath = "gui_settings/sort_by")]
		public string SortBy
		{
			get { return sortBy; }
			set { Set(ref sortBy, value, "SortBy"); }
		}

		[BindText(SubPath = "gui_settings/sort_order")]
		public SortOrder SortOrder
		{
			get { return sortOrder; }
			set { Set(ref sortOrder, value, "SortOrder"); }
		}

		[BindText(SubPath = "gui_settings/show_row_lines")]
		public bool ShowRowLines
		{
			get { return showRowLines; }
			set { Set(ref showRowLines, value, "ShowRowLines"); }
		}

		[BindText(SubPath = "gui_settings/show_alternating_row_colors")]
		public bool ShowAlternatingRowColors
		{
			get { return showAlternatingRowColors; }
			set { Set(ref showAlternatingRowColors, value, "ShowAlternatingRowColors"); }
		}

		/// <summary>
		/// The headers of the hidden columns, comma separated.
		/// </summary>
		[BindText(SubPath = "gui_settings/hidden_columns")]
		public string HiddenColumns
		{
			get { return hiddenColumns; }
			set { Set(ref hiddenColumns, value ?? string.Empty, "HiddenColumns"); }
		}

		/// <summary>
		/// The description of the filter shown when the playlist is opened on this client.
		/// </summary>
		[BindText(SubPath = "gui_settings/default_filter")]
		public string DefaultFilter
		{
			get { return defaultFilter; }
			set { Set(ref defaultFilter, value ?? string.Empty, "DefaultFilter"); }
		}

		public bool IsComplete
		{
			get { return isComplete; }
			set { Set(ref isComplete, value, "IsComplete"); }
		}

		/// <summary>
		/// Whether the column with this header is shown.
		/// </summary>
		public bool IsColumnVisible(string header)
		{
			return !HiddenColumnList().Contains(header);
		}

		/// <summary>
		/// Shows or hides the column with this header.
		/// </summary>
		public void SetColumnVisible(string header, bool visible)
		{
			var hidden = HiddenColumnList();
			hidden.Remove(header);
			if (!visible)
			{
				hidden.Add(header);
			}
			HiddenColumns = string.Join(",", hidden);
		}

		/// <summary>
		/// Creates the nodes of every setting, so bound writes have a place to go. The path has to
		/// end with a separator.
		/// </summary>
		internal void EnsureSettingsPath(MseConnection mse, string settingsPath)
		{
			foreach (var leaf in new[] { "stored", "sortable", "sort_by", "sort_order", "show_row_lines", "show_alternating_row_colors", "hidden_columns", "default_filter" })
			{
				mse.EnsurePathExists(settingsPath + "gui_settings/" + leaf);
			}
		}

		/// <summary>
		/// Copies the shown settings; the default filter, the stored flag and the completion state
		/// stay.
		/// </summary>
		internal void CopySettings(GUISettings other)
		{
			IsSortable = other.IsSortable;
			SortBy = other.SortBy;
			SortOrder = other.SortOrder;
			ShowRowLines = other.ShowRowLines;
			ShowAlternatingRowColors = other.ShowAlternatingRowColors;
			HiddenColumns = other.HiddenColumns;
		}

		private List<string> HiddenColumnList()
		{
			return HiddenColumns.Split(',').Where(h => h.Length > 0).ToList();
		}
	}
}
