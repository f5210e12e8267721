/*
 * Names three wheel cases: any movement, or only upward or only downward turns.
 */
namespace Selroto.Controls.Wpf.Gestures {
    public enum MouseWheelAction {
        AllMovement,
        WheelUp,
        WheelDown
    }
}
