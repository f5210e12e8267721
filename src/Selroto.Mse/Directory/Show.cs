/*
 * Wraps a show model filled from the path given at construction and exposes its playlists as an
 * observable collection.
 */
using System.Collections.ObjectModel;

using Selroto.Collections;
using Selroto.Mse.Directory.Model;
using Selroto.Mse.MseClient;
using Selroto.Mse.Playlist;
using Selroto.Mse.Playlist.Model;

namespace Selroto.Mse.Directory
{
    public class Show : IViewModel<ShowModel>
    {
        public Show(MseConnection mseConnection, string path)
        {
            mseConnection.EnsurePathExists(path);
            this.Model = new ShowModel();
            mseConnection.MseConnectionModel.LoadData(this.Model, path);
        }

        /// <summary>
        /// Returns the model's own collection rather than a copy, so changes made by the loaded
        /// model show up here.
        /// </summary>
        public ObservableCollection<PlaylistVdomNodeBase> Playlists
        {
            get { return this.Model.Playlists; }
        }

        public ShowModel Model { get; private set; }
    }
}
