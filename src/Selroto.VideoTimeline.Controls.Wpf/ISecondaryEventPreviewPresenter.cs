/*
 * Contract for starting and stopping the preview of a secondary event item; both methods take a
 * non-null item.
 */
using JetBrains.Annotations;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    public interface ISecondaryEventPreviewPresenter
    {
        void PreviewSecondaryEventItem([NotNull] SecondaryEventItem item);

        void StopPreviewingSecondaryEventItem([NotNull] SecondaryEventItem item);
    }
}
