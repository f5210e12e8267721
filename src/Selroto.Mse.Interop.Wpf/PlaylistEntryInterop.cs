/*
 * Wraps one playlist entry for COM hosts. Reads and writes go straight through to the entry and
 * its model without caching, so each property reflects the entry's current state. Navigation
 * members return new wrappers for parents and children. Indexes and child counts can be taken
 * either over all elements or over visible ones only.
 */
using System;
using System.Linq;


namespace Selroto.Mse.Interop.Wpf
{
    public class PlaylistEntryInterop : IPlaylistEntry
    {
        private readonly Selroto.Mse.Playlist.PlaylistEntry playlistEntry;


        public PlaylistEntryInterop(Selroto.Mse.Playlist.PlaylistEntry entry)
        {
            // Rejects null at construction so every member can use the entry without checks;
            // callers such as GetEntry test for null first.
            if (entry == null)
                throw new NullReferenceException("A PlaylistEntryInterop is instantiated with a PlaylistEntry being null.");
            playlistEntry = entry;
        }


        public string Path
        {
            get { return playlistEntry.Path; }
        }


        public string InstanceId
        {
            get { return playlistEntry.InstanceId; }
        }


        public string Effect
        {
            get { return playlistEntry.Model.Effect; }
            set { playlistEntry.Model.Effect = value; }
        }


        public string Name
        {
            get { return playlistEntry.Name; }
            set
            {
                // Renaming is refused for groups and for entries outside a show-type playlist; a
                // rename is done by assigning the entry's Page.
                if (IsGroup)
                    throw new InvalidOperationException("Groups cannot be renamed");
                if (playlistEntry.Playlist.PlaylistType != Playlist.PlaylistType.Show)
                    throw new InvalidOperationException("Only pagelist pages can be renamed.");
                playlistEntry.Page = value;
            }
        }


        /// <summary>
        /// The page name from before a rename. If the page was not recently renamed, the value will equal Name.
        /// </summary>
        public string OldName
        {
            get { return playlistEntry.Model.OldName; }
        }
        

        public bool IsSelected
        {
            get { return playlistEntry.IsSelected; }
        }


        public bool IsElement
        {
            get { return playlistEntry.IsElement; }
        }


        public bool IsImage
        {
            get { return playlistEntry.IsImage; }
        }


        public bool IsVideo
        {
            get { return playlistEntry.IsVideo; }
        }


        public bool IsVideoComposite
        {
            get { return playlistEntry.IsVideoComposite; }
        }


        public bool IsPilotDataElement
        {
            get { return playlistEntry.IsPilotDataElement; }
        }


        public bool IsGroup
        {
            // Video composites are groups underneath but are not reported as groups to the host.
            get { return playlistEntry.IsGroup && !playlistEntry.IsVideoComposite; }
        }


        /// <summary>
        /// Returns the index of an element, or -1 if the element has no parent, or is a video composite, or otherwise not a child of a parent.
        /// </summary>
        public int Index
        {
            get { return playlistEntry.Index; }
        }


        /// <summary>
        /// Returns the visible index of an element, or -1 if the element has no parent, or is a video composite, or otherwise not a child of a parent.
        /// </summary>
        public int VisibleIndex
        {
            get
            {
                // Counts the visible siblings before this entry. With siblings A (visible), B
                // (hidden) and C (visible), C gets 1. A hidden entry, or one without a parent
                // element list, gives -1. An entry missing from its parent's elements throws.
                if (!playlistEntry.IsVisible || playlistEntry.Parent == null || playlistEntry.Parent.Elements == null)
                    return -1;
                int i = 0;
                foreach (var child in playlistEntry.Parent.Elements)
                {
                    if (child == playlistEntry)
                        return i;
                    if (child.IsVisible)
                        ++i;
                }
                throw new InvalidOperationException("The element was not found among parent elements.");
            }
        }


        public IPlaylistEntry Parent
        {
            get
            {
                var parentGroup = playlistEntry.Parent;
                // Top-level entries have the playlist's invisible root as parent, and that is
                // reported as no parent, so null.
                return parentGroup == null || parentGroup == parentGroup.Playlist.InvisibleRoot
                           ? null
                           : new PlaylistEntryInterop(playlistEntry.Parent);
            }
        }


        public bool IsPreviewEnabled
        {
            get { return playlistEntry.PreviewEnabled; }
        }


        public string PlayoutConcept
        {
            get { return playlistEntry.Concept; }
        }


        public IInteropDictionary PlayoutContext
        {
            // A new dictionary wrapper is built over GetPlayoutContext on each read.
            get { return new IndexableDictionary(playlistEntry.GetPlayoutContext()); }
        }


        public bool IsPage
        {
            // Depends only on the playlist type: every entry of a show-type playlist counts as a
            // page.
            get { return playlistEntry.Playlist.PlaylistType == Playlist.PlaylistType.Show; }
        }


        public string PlayoutChannel
        {
            get { return playlistEntry.PlayoutChannel; }
        }


        public string VizLayer
        {
            get
            {
                var layer = playlistEntry.VizLayer;
                // A layer of 0 falls back to the entry's default layer, and the number is returned
                // as text.
                if (layer == 0) 
                    layer = playlistEntry.DefaultVizLayer;
                return layer.ToString();
            }
        }


        /// <summary>
        /// Returns true if the page has status "Finished"
        /// </summary>
        public bool IsFinished
        {
            // Exact, case-sensitive comparison with the status text.
            get { return playlistEntry.PageStatus == "Finished"; }
        }


        public string SceneDuration
        {
            get { return playlistEntry.SceneDuration; }
        }


        public string Description
        {
            get { return playlistEntry.Description; }
            set { playlistEntry.Description = value; }
        }


        // Groups/elements.


        public int ChildCount
        {
            get
            {
                // Uses the entry's own IsGroup, so video composites report their elements, unlike
                // this class's IsGroup property.
                return playlistEntry.IsGroup
                           ? playlistEntry.Elements.Count
                           : 0;
            }
        }


        public int VisibleChildCount
        {
            get
            {
                return playlistEntry.IsGroup
                           ? playlistEntry.Elements.Count(element => element.IsVisible)
                           : 0;
            }
        }


        public IPlaylistEntry GetChild(int index, bool onlyVisible)
        {
            // The public pages playlist has weak typing and is not able to cast to any
            // group-specific interface, so the checking has to be done at runtime:
            if (!playlistEntry.IsGroup)
                throw new InvalidOperationException("GetChild can only be used with groups and video composite groups.");
            // Without onlyVisible the index goes straight into Elements; with it, only visible
            // children are counted.
            return !onlyVisible
                       ? new PlaylistEntryInterop(playlistEntry.Elements[index])
                       : GetVisibleChild(playlistEntry, index);
        }


        public void Initialize()
        {
            playlistEntry.Playlist.InitializeElement(playlistEntry);
        }


        internal static IPlaylistEntry GetVisibleChild(Selroto.Mse.Playlist.PlaylistEntry parent, int index)
        {
            // The index is first checked against all elements, then visible children are counted;
            // the post-increment compares before it counts. With children A (hidden), B and C
            // (visible), index 1 returns C. An index at or past the visible count throws even when
            // it is within the total count.
            if (index >= 0 && index < parent.Elements.Count)
            {
                int visibleCount = 0;
                foreach (var child in parent.Elements)
                    if (child.IsVisible && visibleCount++ == index)
                        return new PlaylistEntryInterop(child);
            }
            throw new ArgumentOutOfRangeException("index", index, "index is out of range");
        }
    }
}
