/*
 * A legacy subcategory's name and active flag, bound from XML.
 */
namespace Selroto.Mse.Playlist.Filters.OldFilterPresets
{
	using MseClient.XmlBindings;

	class OldSubCat
	{
		[BindName]
		public string Name { get; set; }

		[Bind("active")]
		public bool Active { get; set; }
	}
}
