namespace Selroto.Mse.Directory
{
    using Selroto.Mse.Directory.Model;
    using Selroto.Mse.MseClient;


    /// <summary>Presents trio show files from an MSE instance.</summary>
    public class ShowDirectory : PlaylistDirectory
    {
        /// <summary>Initializes a new instance of the ShowDirectory class.</summary>
        /// <param name="mseConnection">The mse connection.</param>
        public ShowDirectory(MseConnection mseConnection)
        {
            // The connection is set before the model is built, so the model can use it at once.
            MseConnection = mseConnection;
            var model = new ShowDirectoryModel(mseConnection.MseConnectionModel);
            model.PropertyChanged += DirModel_PropertyChanged;
            // Root is created before DirectoryModel is assigned, so the root view model is in
            // place whenever the directory model is set.
            Root = new ShowDirectoryItem(this, model.Root, null);
            DirectoryModel = model;
        }
    }
}
