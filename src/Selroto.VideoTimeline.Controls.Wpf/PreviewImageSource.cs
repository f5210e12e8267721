using System;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// Where the overlay preview gets the images of a secondary event from. The host module
    /// derives from it and knows how an item id maps to a preview request.
    /// </summary>
    public abstract class PreviewImageSource
    {
        /// <summary>
        /// Requests the preview images of the item with the given id, rendered at the given size.
        /// The item lasts <paramref name="duration"/>; a source may return one image for the whole
        /// item or several spread over it. With <paramref name="loadImageStream"/> false only the
        /// image URLs are needed. Failures end the sequence with an exception whose message can be
        /// shown to the user.
        /// </summary>
        public abstract IObservable<PreviewImage> LoadPreviews(string id, int width, int height, TimeSpan duration, bool loadImageStream);
    }
}
