/*
 * Shows a playlist section as a group made of two child groups, the section heads and the section
 * elements, built from the PlaylistSectionModel and added to its own Elements. If either child
 * model is missing at construction, the section listens to the model until both groups exist and
 * then unsubscribes. When the playlist hides section heads, visibility and expansion follow the
 * elements group, and that group's HasVisibleItems changes are passed on.
 */
using System.ComponentModel;
using Selroto.Mse.Playlist.Model;

namespace Selroto.Mse.Playlist
{
    public class PlaylistSection : PlaylistGroup
    {
        readonly PlaylistSectionModel sectionModel;

        public PlaylistSection(Playlist playlist, PlaylistGroup parent, IPlaylistModelEntry entry)
            : base(playlist, parent, entry)
        {
            sectionModel = (PlaylistSectionModel)entry;
            InitSectionHeads();
            InitSectionElements();
            // Subscribes only when a child group is still missing; SectionModelOnPropertyChanged
            // removes the handler once both exist.
            if (SectionElements == null || SectionHeads == null)
            {
                sectionModel.PropertyChanged += SectionModelOnPropertyChanged;
            }
        }

        public override string Description
        {
            get { return sectionModel.Description; }
            set { sectionModel.Description = value; }
        }

        public override bool IsSection { get { return true; } }
        public PlaylistGroup SectionHeads { get; private set; }
        public PlaylistGroup SectionElements { get; private set; }
        public override bool IsRunnable { get { return false; } }

        public override bool IsExpanded
        {
            get { return base.IsExpanded; }
            set
            {
                if (IsExpanded != value)
                {
                    // When heads are hidden the elements group holds the visible content, so
                    // expanding the section also expands it if it is collapsed.
                    if (Playlist.HideSectionHeads && value && SectionElements != null && !SectionElements.IsExpanded)
                    {
                        SectionElements.DirectSetIsExpanded(true);
                    }

                    base.IsExpanded = value;
                }
            }
        }

        public override bool HasVisibleItems
        {
            get
            {
                // With heads hidden only the elements group counts; false when that group does not
                // exist yet.
                return Playlist.HideSectionHeads ? SectionElements != null && SectionElements.HasVisibleItems : base.HasVisibleItems;
            }
        }

        void SectionElementsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards changes only when heads are hidden, because only then is this group's
            // HasVisibleItems taken from the elements group.
            if (!Playlist.HideSectionHeads)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "HasVisibleItems":
                    FirePropertyChanged(e.PropertyName);
                    break;
            }
        }

        void SectionModelOnPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            switch (eventArgs.PropertyName)
            {
                case "SectionHeads":
                    InitSectionHeads();
                    break;
                case "SectionElements":
                    InitSectionElements();
                    break;
            }

            // Once both groups exist no further model changes are needed, so the handler is
            // removed.
            if (SectionHeads != null && SectionElements != null)
            {
                sectionModel.PropertyChanged -= SectionModelOnPropertyChanged;
            }
        }

        void InitSectionHeads()
        {
            // Creates the group once; later calls do nothing while a group exists or the model has
            // no heads.
            if (SectionHeads == null && sectionModel.SectionHeads != null)
            {
                SectionHeads = CreateSubGroup(sectionModel.SectionHeads);
            }
        }

        void InitSectionElements()
        {
            if (SectionElements == null && sectionModel.SectionElements != null)
            {
                SectionElements = CreateSubGroup(sectionModel.SectionElements);
                SectionElements.PropertyChanged += SectionElementsPropertyChanged;
            }
        }

        PlaylistGroup CreateSubGroup(PlaylistGroupModel model)
        {
            // Each child group is marked WantsToBeVisible, added as a child, and filtered by the
            // playlist right away.
            var group = new PlaylistGroup(Playlist, this, model) { WantsToBeVisible = true };
            Elements.Add(group);
            Playlist.ExecuteFilters(group, false);
            return group;
        }
    }
}
