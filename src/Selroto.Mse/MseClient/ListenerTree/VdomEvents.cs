/*
 * Declares the document event handler and the kinds of change an event reports; undefined is
 * first, so it is the default.
 */
namespace Selroto.Mse.MseClient.ListenerTree
{
    public delegate void VdomEventHandler(object sender, VDomEventArgs vDomEventArgs);

    public enum VdomEventType
    {
        undefined,
        attribute_changed,
        text_changed,
        inserted,
        removed,
        replaced,
        moved,
        renamed,
        available,
        trailing_text_changed
    }
}
