using System.Windows.Input;

namespace Selroto.Controls.Wpf.Gestures
{
  /// <summary>
  /// Represents a mouse gesture whith additional information about mousewheel actions.
  /// </summary>
  public class MouseWheelGesture : MouseGesture
  {
    /// <summary>
    /// Constructs a default mouse wheel gesture.
    /// </summary>
    public MouseWheelGesture()
      : base(MouseAction.WheelClick)
    {
      // WheelClick is the action WPF's MouseGesture assigns to wheel events, so base.Matches
      // accepts wheel turns with the right modifiers. Direction is filtered in Matches.
      mouseWheelAction = MouseWheelAction.AllMovement;
    }

    /// <summary>
    /// Constructs a mouse gesture with the given mouse wheel action.
    /// </summary>
    /// <param name="action">The mouse wheel action.</param>
    public MouseWheelGesture(MouseWheelAction action)
      : base(MouseAction.WheelClick)
    {
      mouseWheelAction = action;
    }

    /// <summary>
    /// Constructs a mouse gesture with the given mouse wheel action and
    /// modifier keys.
    /// </summary>
    /// <param name="action">The mouse wheel action.</param>
    /// <param name="modifierKeys">The modifier keys.</param>
    public MouseWheelGesture(MouseWheelAction action, ModifierKeys modifierKeys)
      : base(MouseAction.WheelClick, modifierKeys)
    {
      mouseWheelAction = action;
    }

    /// <summary>
    /// Gets or sets the mouse wheel action.
    /// </summary>
    /// <value>The <see cref="MouseWheelAction"/>.</value>
    public MouseWheelAction MouseWheelAction
    {
      get { return mouseWheelAction; }
      set { mouseWheelAction = value; }
    }

    /// <summary>
    /// Determines whether this instance of MouseWheelGesture matches the input
    /// associated with the specified input event args.
    /// </summary>
    /// <param name="targetElement">The target.</param>
    /// <param name="inputEventArgs">The input event data to compare this gesture
    /// to.</param>
    /// <returns>
    /// true if the event data matches this gesture; otherwise, false.
    /// </returns>
    public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
    {
      if (base.Matches(targetElement, inputEventArgs))
      {
        var mweArgs = inputEventArgs as MouseWheelEventArgs;
        // A zero Delta matches only AllMovement. Non-wheel input never matches, even when base
        // accepts it.
        if (null != mweArgs
          && (MouseWheelAction == MouseWheelAction.AllMovement
          || (MouseWheelAction == MouseWheelAction.WheelDown && mweArgs.Delta < 0)
          || (MouseWheelAction == MouseWheelAction.WheelUp && mweArgs.Delta > 0)))
        {
          return true;
        }
      }

      return false;
    }

    MouseWheelAction mouseWheelAction;
  }
}
