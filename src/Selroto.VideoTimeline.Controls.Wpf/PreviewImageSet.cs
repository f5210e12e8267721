/*
 * Wraps a sequence of preview images in a read-only list sorted by Position, so readers see the
 * images in time order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// The preview images of one secondary event, ordered by position.
    /// </summary>
    public class PreviewImageSet
    {
        private readonly ReadOnlyCollection<PreviewImage> previewImages;

        public PreviewImageSet(IEnumerable<PreviewImage> previewImages)
        {
            // The sort is stable, so images with equal Position keep their input order. ToList
            // copies, so later changes to the source don't show here.
            this.previewImages = new ReadOnlyCollection<PreviewImage>(previewImages.OrderBy(image => image.Position).ToList());
        }

        public ReadOnlyCollection<PreviewImage> PreviewImages
        {
            get { return previewImages; }
        }
    }
}
