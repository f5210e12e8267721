/*
 * Contract for objects told when a modal window is attached or detached.
 */
namespace Selroto.UI.Controls
{
    public interface IModalWindowContent
    {
        void ModalWindowAttached(IModalWindow window);
        void ModalWindowDeattached(IModalWindow window);
    }
}
