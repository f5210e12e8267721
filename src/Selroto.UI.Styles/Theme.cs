/*
 * Enumerates themes; default(Theme) is Carbon (zero), not the member named Default.
 */
namespace Selroto.UI.Styles
{
    public enum Theme
    {
        Carbon,
        Steel,
        Default,
    }
}
