/*
 * Models a playlist section made of two optional groups, section heads and section elements, each
 * bound from its own sub-path and allowed to be inline. Init passes the owning playlist down to
 * both groups, and a group bound after Init gets it from its setter, so either order ends with
 * initialized groups. UnInit only clears the playlist reference, and the section accepts no
 * schedule commands.
 */
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Playlist.Model
{
    public class PlaylistSectionModel : PlaylistVdomNodeBase, IPlaylistModelEntry
    {
        private PlaylistGroupModel head;
        private PlaylistGroupModel elements;

        public PlaylistSectionModel()
        {
            Tag = "section";
        }

        public PlaylistModel Playlist { get; private set; }

        [BindTarget(SubPath = "section_heads", CanBeInline = true)]
        public PlaylistGroupModel SectionHeads
        {
            get { return this.head; }
            private set
            {
                // Initializes the group only when it changed, is not null and a playlist is
                // already known; otherwise Init does it later.
                if (Set(ref head, value, "SectionHeads")
                    && head != null && Playlist != null)
                {
                    head.Init(Playlist);
                }
            }
        }

        [BindTarget(SubPath = "section_elements", CanBeInline = true)]
        public PlaylistGroupModel SectionElements
        {
            get { return elements; }
            private set
            {
                if (Set(ref elements, value, "SectionElements")
                    && elements != null && Playlist != null)
                {
                    elements.Init(Playlist);
                }
            }
        }

        public void Init(PlaylistModel playlist)
        {
            Playlist = playlist;
            if (SectionHeads != null)
                SectionHeads.Init(playlist);
            if (SectionElements != null)
                SectionElements.Init(playlist);
        }

        public void UnInit()
        {
            Playlist = null;
        }

        public bool SupportsScheduleCommand(string command)
        {
            return false;
        }
    }
}
