/*
 * Builds a playlist directory backed by a carousel directory model and root item, keeping the
 * inherited sorting, move and drop behavior.
 */
using Selroto.Mse.Directory.Model;
using Selroto.Mse.MseClient;

namespace Selroto.Mse.Directory
{
    /// <summary>
    /// Directory class for one integer directory root and directory items
    /// </summary>
    public class CarouselDirectory : PlaylistDirectory
    {
        public CarouselDirectory(MseConnection mseConnection)
        {
            MseConnection = mseConnection;

            var directoryModel = new CarouselDirectoryModel(mseConnection.MseConnectionModel);
            // Forwards the model's IsComplete changes so listeners of this directory see them.
            directoryModel.PropertyChanged += DirModel_PropertyChanged;
            Root = new CarouselDirectoryItem(this, directoryModel.Root, null);
            DirectoryModel = directoryModel;
        }
    }
}
