/*
 * Separates a standalone Window host from an Overlay host; WindowsModalWindow always reports
 * Window.
 */
using System.Windows.Controls.Primitives;

namespace Selroto.UI.Controls
{
    public enum ModalWindowType
    {
        Window,
        Overlay
    }
}
