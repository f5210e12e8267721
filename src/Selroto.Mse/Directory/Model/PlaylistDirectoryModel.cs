namespace Selroto.Mse.Directory.Model
{
    using Selroto.Utilities;
    using Selroto.Mse.MseClient.Model;
    using Selroto.Collections;
    using Selroto.Mse.MseClient.Common;
    using Selroto.Mse.MseClient.XmlBindings;
    using Selroto.Mse.MseClient.XmlParser;

    using System.Collections.ObjectModel;

    /// <summary>
    /// Represents the model for the playlist directory.
    /// </summary>
    public class PlaylistDirectoryModel : NotifyPropertyChangedBase, IDirectoryModel, ICompletable
    {
        /// <summary>True if this object is completed.</summary>
        private bool isComplete;

        /// <summary>Initializes a new instance of the PlaylistDirectoryModel class.</summary>
        /// <param name="mseConnection">The mse connection.</param>
        public PlaylistDirectoryModel(MseConnectionModel mseConnection)
        {
            Root = new PlaylistDirectoryItemModel();
            // The "group" tag creates the root's child collection, which Items exposes, so it has
            // to be set before LoadData fills the collection.
            Root.Tag = "group";
            // Loading starts inside the constructor, so IsComplete can change soon after
            // construction.
            mseConnection.LoadData(this, "/directory/playlists");
        }

        /// <summary>
        /// Gets or sets a value indicating whether this directory model is complete.
        /// </summary>
        public bool IsComplete
        {
            get { return isComplete; }
            set { Set(ref isComplete, value, "IsComplete"); }
        }

        /// <summary>
        /// Gets/sets the root.
        /// </summary>
        /// <value>The root.</value>
        public IDirectoryItemModel Root { get; private set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        [BindPath]
        public string Path { get; set; }

        /// <summary>Gets the items.</summary>
        [BindChildren(ElementFactory = typeof(PlaylistDirectoryItemModelFactory))]
        public ObservableCollection<IDirectoryItemModel> Items
        {
            // Items is the same collection as Root.Children, so data bound here fills the root's
            // children.
            get { return Root.Children; }
        }            
    }
}
