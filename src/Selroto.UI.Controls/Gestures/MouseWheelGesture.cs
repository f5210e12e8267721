/*
 * Extends WPF's MouseGesture so that an input binding fires for only one wheel direction. The
 * constructor passes WheelClick to the base. Matches then also requires MouseWheelEventArgs whose
 * Delta sign agrees with MouseWheelAction.
 */
using System;
using System.Windows.Input;

namespace Selroto.UI.Controls.Gestures
{
    [Obsolete("Class will be removed in next version", false)]
    public class MouseWheelGesture : MouseGesture
    {
        public MouseWheelGesture()
            : base(MouseAction.WheelClick)
        {
        }

        public MouseWheelAction MouseWheelAction { get; set; }

        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            if (!base.Matches(targetElement, inputEventArgs)) {
                return false;
            }
            var args = inputEventArgs as MouseWheelEventArgs;
            if (args == null) {
                return false;
            }
            // Delta +120 matches WheelUp and -120 matches WheelDown; None, or a Delta of 0, never
            // matches.
            return (MouseWheelAction == MouseWheelAction.WheelUp && args.Delta > 0) ||
                   (MouseWheelAction == MouseWheelAction.WheelDown && args.Delta < 0);
        }
    }
}
