/*
 * A playlist directory entry for a show: it is displayed by its name, uses "Untitled show" as its
 * empty text, and creates its child view models as further show items.
 */
using Selroto.Mse.Directory.Model;

namespace Selroto.Mse.Directory
{
    public class ShowDirectoryItem : PlaylistDirectoryItem
    {
        public ShowDirectoryItem(PlaylistDirectory directory, IDirectoryItemModel item, PlaylistDirectoryItem parent)
            : base(directory, item, parent)
        {
        }

        public override string EmptyDescription
        {
            get { return "Untitled show"; }
        }

        public override PlaylistDirectoryItem CreateViewModel(IDirectoryItemModel entry)
        {
            // The child shares this item's directory and gets this item as its parent.
            return new ShowDirectoryItem(PlaylistDirectory, entry, this);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
