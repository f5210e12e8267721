using System;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// The host picked an item to add to the timeline: its payload URI and a description to show.
    /// </summary>
    public class ItemSelectedEventArgs : EventArgs
    {
        private readonly string uri;
        private readonly string description;

        public ItemSelectedEventArgs(string uri, string description)
        {
            this.uri = uri;
            this.description = description;
        }

        public string Uri
        {
            get { return uri; }
        }

        public string Description
        {
            get { return description; }
        }
    }
}
