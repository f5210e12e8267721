/*
 * Internal enum of three notification severities, from informational up to error.
 */
namespace Selroto.UI.Controls
{
    enum NotificationType
    {
        Info,
        Warning,
        Error
    }
}
