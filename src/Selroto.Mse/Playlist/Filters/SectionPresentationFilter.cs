/*
 * A filter whose extra action changes how sections are shown when the entry's playlist hides
 * section heads; the match result passes through unchanged.
 */
namespace Selroto.Mse.Playlist.Filters
{
	using MseClient.XmlBindings;

	public class SectionPresentationFilter : GenericPlaylistFilter
	{
		public override object Clone()
		{
			var f = new SectionPresentationFilter();
			this.CloneInternals(f);
			return f;
		}

		protected override bool OnFilterAction(PlaylistEntry entry, bool matchStatus)
		{
			if (entry == null)
				return matchStatus;

			// Without HideSectionHeads nothing is changed. On every path the method returns
			// matchStatus as it came in.
			if (!entry.Playlist.HideSectionHeads)
				return matchStatus;

            var section = entry as PlaylistSection;
			if (section != null)
			{
                if (section.SectionHeads == null || section.SectionElements == null)
					return matchStatus;

                // The heads part is collapsed and marked as a hidden header. The section itself is
                // collapsed only when its elements part is collapsed too.
                section.SectionHeads.IsExpanded = false;
                section.SectionHeads.IsHiddenSectionHeader = true;

                if (!section.SectionElements.IsExpanded)
                    section.IsExpanded = false;

                section.FirePropertyChanged("HasVisibleItems");

                section.SectionElements.IsHiddenSectionHeader = true;

                // Filtering recurses into the section's elements, and through them into nested
                // groups, with each child's result discarded.
                foreach (PlaylistEntry e in section.SectionElements.Elements)
					ExecuteFilter(e);
			}

			else if (entry is PlaylistGroup)
			{
				foreach (PlaylistEntry e in (entry as PlaylistGroup).Elements)
					ExecuteFilter(e);
			}
			return matchStatus;
		}
	}
}
