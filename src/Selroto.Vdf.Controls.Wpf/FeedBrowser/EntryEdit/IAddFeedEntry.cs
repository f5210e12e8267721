/*
 * Exposes one event, RequestEntryAdd, which implementers raise with EntryAddEventArgs to request
 * adding an entry.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Selroto.Vdf.Controls.Wpf.FeedBrowser.EntryEdit
{
    [SuppressMessage("ReSharper", "UnusedMemberInSuper.Global", Justification="public API")]
    public interface IAddFeedEntry
    {
        event EventHandler<EntryAddEventArgs> RequestEntryAdd;
    }
}
