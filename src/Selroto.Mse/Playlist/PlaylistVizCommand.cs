/*
 * Exposes a Viz command model as a playlist entry. Logic, command text and Instance read and write
 * straight through to the model. Fixed overrides mark the entry as a VizCommand with no channel
 * warning, no thumbnail and no channel list.
 */
using Selroto.Mse.Playlist.Model;


namespace Selroto.Mse.Playlist
{
    using System.Collections.ObjectModel;


    // Playlist VizCommand entry data implementation.
    public class PlaylistVizCommand : PlaylistEntry
    {
        #region Fields

        /// <summary>
        /// Holds the model cast from the entry given to the constructor; every property reads and
        /// writes it.
        /// </summary>
        private readonly PlaylistVizCommandModel model;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Used to create playlist VizCommand data.
        /// </summary>
        public PlaylistVizCommand(Playlist playlistVm, PlaylistGroup parent, IPlaylistModelEntry entry)
            : base(playlistVm, parent, entry)
        {
            // The cast throws if the entry is not a PlaylistVizCommandModel.
            model = (PlaylistVizCommandModel)entry;
        }

        #endregion Constructors

        #region Properties

        public string Logic
        {
            get { return model.Logic; }
            set { model.Logic = value; }
        }

        public string VizCommand
        {
            // The command text is stored in the model's Text field.
            get { return model.Text; }
            set { model.Text = value; }
        }

        public override string Instance
        {
            get { return model.Instance; }
            set { model.Instance = value; }
        }

        public override bool IsVizCommand
        {
            get { return true; }
        }

        public override string TypeDescription
        {
            get { return "VizCommand"; }
        }

        public override bool ChannelWarning
        {
            get { return false; }
        }

        public override bool CanHaveThumbnail
        {
            get { return false; }
        }

        public override ObservableCollection<string> Channels
        {
            // Returns null rather than an empty collection, so callers reading Channels must
            // handle null.
            get { return null; }
        }

        #endregion Properties
    }
}
