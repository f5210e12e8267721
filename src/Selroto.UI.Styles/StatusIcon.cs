/*
 * Enumerates status icon kinds; None is value zero, so default(StatusIcon) is None.
 */
namespace Selroto.UI.Styles
{
    public enum StatusIcon
    {
        None,
        Error,
        Warning,
        Info,
        OK
    }
}
