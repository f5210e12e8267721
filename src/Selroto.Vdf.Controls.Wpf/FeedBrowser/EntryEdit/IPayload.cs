/*
 * Event argument types for adding an entry: EntryAddEventArgs carries the Payload and a callback,
 * and the callback receives EntryAddCallbackEventArgs holding a payload and an error text.
 */
using System;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Controls.Wpf.FeedBrowser.EntryEdit
{
    public class EntryAddCallbackEventArgs : EventArgs
    {
        public Payload Payload { get; set; }

        public string Error { get; set; }
    }

    public class EntryAddEventArgs : EventArgs
    {
        public EntryAddEventArgs(Payload payload)
        {
            Payload = payload;
        }

        public Payload Payload { get; set; }

        public Action<EntryAddCallbackEventArgs> EntryAddCallback { get; set; } 
    }
}
