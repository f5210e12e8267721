/*
 * Pairs the failing overlay group with the message the page gave for its image.
 */
using System;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// The page could not show a preview image of the given group.
    /// </summary>
    public class HtmlMediaPlayerOverlayGroupPreviewErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the same group object that was passed in, so handlers can match it by reference
        /// against the groups they keep.
        /// </summary>
        private readonly HtmlMediaPlayerOverlayGroup group;
        private readonly string imageOverlayErrorMessage;

        public HtmlMediaPlayerOverlayGroupPreviewErrorEventArgs(HtmlMediaPlayerOverlayGroup group, string imageOverlayErrorMessage)
        {
            this.group = group;
            this.imageOverlayErrorMessage = imageOverlayErrorMessage;
        }

        public HtmlMediaPlayerOverlayGroup Group
        {
            get { return group; }
        }

        public string ImageOverlayErrorMessage
        {
            get { return imageOverlayErrorMessage; }
        }
    }
}
