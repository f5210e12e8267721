/*
 * Lists three named levels of alpha-channel support as enum values.
 */
namespace Selroto.UI.Controls
{
    public enum AlphaSupportMode
    {
        SupportAlphaChannel,
        SupportNoColor,
        NoAlphaSupport
    }
}
