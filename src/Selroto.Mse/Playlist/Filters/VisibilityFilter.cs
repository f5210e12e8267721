
namespace Selroto.Mse.Playlist.Filters
{
    public class VisibilityFilter : GenericPlaylistFilter
    {
        public enum VisibilityPolicy
        {
            UseMatchingRules,
            EverythingVisible
        }

        public VisibilityFilter() : this(VisibilityPolicy.UseMatchingRules) {}
        public VisibilityFilter(VisibilityPolicy policy) { this.Policy = policy; }
        public VisibilityFilter(string description, params FilterCondition[] conds) : base(description, conds) { }

        public VisibilityPolicy Policy { get; set; } 



        public override bool Matches(PlaylistEntry entry)
        {
            // This comes before the policy check, so these videos never match, even under
            // EverythingVisible.
            if (entry.IsVideo && entry.Parent.IsVideoComposite)
            {
                //composite child video entries in the server are not filtered
                return false;
            }


            if (Policy == VisibilityPolicy.UseMatchingRules)
            {
                //Utilize the filtering options provided in "GenericFilter"
                return base.Matches(entry);
            }
            else
            {
                //Dont care about the matching rules, everything matches
                return true;
            }
        }

        public override bool ExecuteFilter(PlaylistEntry entry, bool matchStatus)
        {
            // Goes straight to the action and skips the base filtering step.
            if (Policy == VisibilityPolicy.EverythingVisible)
            {
                return OnFilterAction(entry, matchStatus);
            }

            return base.ExecuteFilter(entry, matchStatus);
        }

        public override object Clone()
        {
            var toRet = new VisibilityFilter();
            CloneInternals(toRet);

            // The parameterless constructor sets UseMatchingRules, so the policy must be copied
            // explicitly.
            toRet.Policy = this.Policy;
            return toRet;
        }

        internal bool ExistenceOfVisibleChildrenAffectsParentVisibility(PlaylistGroup group)
        {
            // there can only be one video (compoite) in a group, and it need to be visible
            // not affected by children's visibility. The "group itself" would be hidden
            // either by "HideEmptyGroups" or by non-match.
            if (group.IsVideoComposite)
                return false;

            // True only when empty groups are hidden and the group would otherwise be shown.
            return (group.Playlist.HideEmptyGroups || this.HideEmptyGroups) && (!this.FilterOnGroup || Matches(group));
        }

        protected override bool OnFilterAction(PlaylistEntry entry, bool matchResult)
        {
            PlaylistGroup group = entry as PlaylistGroup;
            if (group == null)
            {
                // Elements under a video-composite group is visible depending on whether or not
                // they're video (or templates)
                if (!entry.Parent.IsVideoComposite)
                    entry.WantsToBeVisible = matchResult;
                else
                    // group.IsVideoComposite: no need to check if it's a composite here.
                    // because element under a group that is videocomposite, is the actual composite,
                    // which always is selected
                    entry.WantsToBeVisible = !entry.IsVideo;
                // The caller gets the raw match result even when a child of a composite gets a
                // visibility of its own.
                return matchResult;
            }

            bool hasVisibleRecursive = false, hasVisibleImmediate = false;

            // a group, for instance directly under root, should only be visible,
            // if one of its union-chilrden is visible

            //by default, a group is visible if the filter process them. FIXING BUG: 30807
            bool groupIsVisible = group.IsVideoComposite ? matchResult : !FilterOnGroup || matchResult;

            // Each child's old visibility is read before re-filtering it and the new one after, so
            // the order of these steps must stay as it is.
            foreach (PlaylistEntry entry2 in group.Elements)
            {
                if (entry2.WantsToBeVisible)
                    hasVisibleRecursive = true;

                // the children of a composite can NEVER affect the visibility of its parent
                // The "group itself" will be filteret based on matchresult.

                ExecuteFilter(entry2);

                if (entry2.WantsToBeVisible)
                {
                    hasVisibleImmediate = true;
                }
            }

            // if no child is visible recursively and we want to hide
            // empty groups, the parent is not visible

            // this only applyes to groups, but not to video-composite,
            // since they do not follow the normal visibility rule
            if (group.Playlist.HideEmptyGroups || this.HideEmptyGroups)
            {
                // Composites are never hidden for lack of visible children; their visibility rests
                // on matchResult alone.
                if (!hasVisibleImmediate && !group.IsVideoComposite)
                    groupIsVisible = false;
            }

            group.WantsToBeVisible = groupIsVisible;

            // hasVisibleRecursive holds the children's visibility from before this pass and
            // hasVisibleImmediate the one after it, so the event fires only when the group goes
            // from having visible children to having none, or back.
            if (hasVisibleRecursive != hasVisibleImmediate)
                group.FirePropertyChanged("HasVisibleItems");

            return matchResult;
        }
    }
}
