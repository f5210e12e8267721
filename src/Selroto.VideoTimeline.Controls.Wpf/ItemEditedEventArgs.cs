using System;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// The host finished editing an item. Saving an edit can give the item a new URI; a cancelled
    /// edit leaves the item as it was.
    /// </summary>
    public class ItemEditedEventArgs : EventArgs
    {
        private readonly string oldUri;
        private readonly string newUri;
        private readonly string description;
        private readonly bool cancelled;

        public ItemEditedEventArgs(string oldUri, string newUri, string description, bool cancelled)
        {
            this.oldUri = oldUri;
            this.newUri = newUri;
            this.description = description;
            this.cancelled = cancelled;
        }

        public string OldUri
        {
            get { return oldUri; }
        }

        public string NewUri
        {
            get { return newUri; }
        }

        public string Description
        {
            get { return description; }
        }

        public bool Cancelled
        {
            get { return cancelled; }
        }
    }
}
