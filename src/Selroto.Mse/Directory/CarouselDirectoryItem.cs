/*
 * Directory view-model node for carousels whose reference path is its own path. Every child it
 * creates is another carousel node parented to it, and it displays as its bare name.
 */
using Selroto.Mse.Directory.Model;
using Selroto.Mse.MseClient.Model;

namespace Selroto.Mse.Directory {
    public class CarouselDirectoryItem : PlaylistDirectoryItem {
        public CarouselDirectoryItem(PlaylistDirectory directory, IDirectoryItemModel item, PlaylistDirectoryItem parent) : base(directory, item, parent) {}

        public override string EmptyDescription {
            get { return "Untitled carousel"; }
        }

        public override string RefPath { get { return Path; } }

        /// <summary>
        /// Each child built from an entry shares this node's playlist directory and has this node
        /// as parent.
        /// </summary>
        public override PlaylistDirectoryItem CreateViewModel(IDirectoryItemModel entry) {
            return new CarouselDirectoryItem(PlaylistDirectory, entry, this);
        }

        public override string ToString()
        {
            return Name;
        }

    }
}
