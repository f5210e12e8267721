/*
 * Reads legacy filter presets from "/config/playlists/filter_presets" into OldFilterPresets and
 * converts each added preset into a VisibilityFilter in Filters. Each converted filter takes its
 * description from the preset name, copies HideEmptyGroups, and holds one And condition. A pilot
 * preset gets an Or condition over its inactive subcategories, and any other preset gets a single
 * Category equals "video" test. IsComplete has change notification so FilterManager can wait for
 * it.
 */
namespace Selroto.Mse.Playlist.Filters.OldFilterPresets
{
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.Linq;

	using Selroto.Collections;
	using MseClient.Common;
	using MseClient.Model;
	using MseClient.XmlBindings;

	class OldFilterPresetReader : NotifyPropertyChangedBase, ICompletable
	{
		private bool isComplete = false;
		private ObservableCollection<OldFilterPreset> presets = new ObservableCollection<OldFilterPreset>();
		private ObservableCollection<GenericPlaylistFilter> filters = new ObservableCollection<GenericPlaylistFilter>();

		public OldFilterPresetReader()
		{
			presets.CollectionChanged += Presets_CollectionChanged;
		}

		public OldFilterPresetReader(MseConnectionModel mse)
			: this()
		{
			Load(mse);
		}

		public bool IsComplete
		{
			get { return this.isComplete; }
			set { Set(ref this.isComplete, value); }
		}

		[BindChildren]
		public ObservableCollection<OldFilterPreset> OldFilterPresets
		{
			get { return this.presets; }
		}

		public ObservableCollection<GenericPlaylistFilter> Filters
		{
			get { return this.filters; }
		}

		public void Load(MseConnectionModel mse)
		{
			mse.LoadData(this, "/config/playlists/filter_presets", false);
		}

		private void Presets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only additions are converted; removing a preset leaves its converted filter in
			// Filters.
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (OldFilterPreset preset in e.NewItems)
				{
					var oldFilter = preset.OldFilter;
					var newFilter = new VisibilityFilter
						{
							Description = preset.Name
						};
					newFilter.HideEmptyGroups = preset.OldFilter.HideEmptyGroups;
					var mainCondition = new FilterCondition(ConditionType.And);
					newFilter.Conditions.Add(mainCondition);

					if (preset.OldFilter.IsPilotFilter)
					{
						const string subCat = "SubCategory";
						// With Contains and an empty value this expression matches every entry,
						// because FieldExpression.Matches returns true early; its Property also
						// serves as the tag for the subcategory condition.
						var orphanage = new FieldExpression(subCat, ComparisonType.Contains, string.Empty);

						mainCondition.Filters.Add(orphanage);

						// Only inactive subcategories are kept, each mapped to true. For example,
						// A active and B and C inactive give {B: true, C: true}. Duplicate
						// subcategory names make ToDictionary throw.
						var trueFalse = oldFilter.SubCategories.Where(sc => !sc.Active).ToDictionary(sc => sc.Name, sc => true);

						var filtered = FilterCondition.BuildCondition(ConditionType.Or, orphanage.Property, trueFalse);
						filtered.ConditionTag = orphanage.Property;
						mainCondition.Filters.Add(filtered);
					}
					else // basic
					{
						mainCondition.Filters.Add(new FieldExpression("Category", ComparisonType.Equals, "video"));
					}

					Filters.Add(newFilter);
				}
			}
		}
	}
}
