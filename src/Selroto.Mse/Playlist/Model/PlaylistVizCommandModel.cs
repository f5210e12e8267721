/*
 * Models a raw viz command entry whose text is the element content and which also carries instance
 * and logic attributes. Its Description is the command text itself, so editing the description
 * rewrites the command. It accepts only the take command, compared case-sensitively, and Init only
 * records the playlist.
 */
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Playlist.Model
{
    public class PlaylistVizCommandModel : PlaylistVdomNodeBase, IPlaylistModelEntry
    {
        private string text;
        private string instance;
        private string logic;

        public PlaylistVizCommandModel()
        {
            Tag = Name = "viz";
        }

        [BindText]
        public string Text
        {
            get { return text; }
            set { Set(ref text, value, "Text"); }
        }

        [Bind("instance")]
        public string Instance
        {
            get { return instance; }
            set { Set(ref instance, value, "Instance"); }
        }

        [Bind("logic")]
        public string Logic
        {
            get { return logic; }
            set { Set(ref logic, value, "Logic"); }
        }

        /// <summary>
        /// Reads and writes go through Text, so a description edit is announced as a Text change.
        /// </summary>
        public override string Description
        {
            get { return Text; }
            set { Text = value; }
        }

        public PlaylistModel Playlist { get; private set; }

        public void Init(PlaylistModel playlist)
        {
            Playlist = playlist;
        }

        public void UnInit()
        {
            
        }

        public bool SupportsScheduleCommand(string command)
        {
            return command == "take";
        }
    }
}
