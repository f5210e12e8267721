/*
 * Binding target for a legacy filter's settings. HideEmptyGroups comes from the element itself,
 * Active and the subcategories from its "pilot" child, and IsPilotFilter is set by
 * OldFilterPreset.
 */
namespace Selroto.Mse.Playlist.Filters.OldFilterPresets
{
	using MseClient.XmlBindings;
	using System.Collections.ObjectModel;

	class OldFilter
	{
		private Collection<OldSubCat> subCats = new Collection<OldSubCat>();

		
		public bool IsPilotFilter { get; set; }

		[Bind("hideEmptyGroups")]
		public bool HideEmptyGroups { get; set; }

		[Bind("active", SubPath = "pilot")]
		public bool Active { get; set; }

		[BindChildren(SubPath = "pilot")]
		public Collection<OldSubCat> SubCategories
		{
			get { return this.subCats; }
			set { this.subCats = value; }
		}
	}
}
