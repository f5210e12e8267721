/*
 * Loads the stored filter tree at a path into Filters, with FilterFactory creating each child
 * element, then starts an OldFilterPresetReader on the same connection. When that reader reports
 * IsComplete and Filters is still empty, the visibility filters it converted from legacy presets
 * are added, so legacy presets serve as a fallback.
 */
namespace Selroto.Mse.Playlist.Filters
{
	using MseClient.XmlBindings;
	using MseClient.Model;
	using System.Collections.ObjectModel;
	using OldFilterPresets;
	using System.ComponentModel;

	public class FilterManager : FilterTreeHandler
	{
		private OldFilterPresetReader presetReader;

		public FilterManager()
		{
			this.Filters = new ObservableCollection<IPlaylistFilter>();
		}

		[BindChildren(ElementFactory = typeof(FilterFactory))]
		public ObservableCollection<IPlaylistFilter> Filters { get; private set; }

        #region Overrides

		public override void Load(string path, MseConnectionModel mse)
		{
			base.Load(path, mse);

			presetReader = new OldFilterPresetReader();
			presetReader.PropertyChanged += PresetReader_PropertyChanged;

			presetReader.Load(mse);
		}

        #endregion

		private void PresetReader_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsComplete")
			{
				var presetReader = (sender as OldFilterPresetReader);
				if (presetReader.IsComplete)
				{
					// Presets are only copied into an empty list; any filter already in Filters
					// keeps the converted presets out.
					if (Filters.Count == 0)
						foreach (var visFilter in this.presetReader.Filters)
							Filters.Add(visFilter);
				}
			}
		}
	}
}
