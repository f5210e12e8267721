namespace Selroto.Mse.Directory.Model
{
    using Selroto.Collections;
    using Selroto.Utilities;
    using Selroto.Mse.MseClient.XmlBindings;
    using Selroto.Mse.Playlist.Model;

    using System.Collections.ObjectModel;
    using System.IO;


    /// <summary>Represents a show</summary>
    public class ShowModel : NotifyPropertyChangedBase
    {
        /// <summary>Initializes a new instance of the ShowModel class.</summary>
        public ShowModel()
        {
            // The collection exists before binding, so bound playlists are added to it rather than
            // to a null reference.
            Playlists = new ObservableCollection<PlaylistVdomNodeBase>();
        }

        /// <summary>Gets the list of playlists for this show.</summary>
        [BindChildren(SubPath = "playlists")]
        public ObservableCollection<PlaylistVdomNodeBase> Playlists { get; internal set; }
    }
}
