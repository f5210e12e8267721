/*
 * Wheel directions that MouseWheelGesture compares against the sign of the event's Delta.
 */
namespace Selroto.UI.Controls.Gestures
{
    public enum MouseWheelAction
    {
        None,
        WheelUp,
        WheelDown
    }
}
