/*
 * Lets an element inside a Canvas be dragged with the left mouse button by rewriting its
 * Canvas.Left and Canvas.Top, or, when DragGhost is set, by moving a translucent adorner copy and
 * sliding the real element to it on release. The attached properties switch the behaviour on and
 * tune it, and OnAttach hooks mouse and key events on the owner only when the drag target's visual
 * parent is a Canvas. A button press records the start location and captures the mouse. Each move,
 * and each Shift or Alt change, recomputes the location through Drag and UpdateTargetLocation, and
 * release, lost capture or Escape ends the drag through StopDragging. Shift locks movement to one
 * axis, Alt suspends snapping, and Escape returns the element to where the drag began.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Selroto.UI.Styles.Adorners;
using Selroto.UI.Styles.Animations;

namespace Selroto.UI.Styles.Behaviors
{
    /// <summary>
    /// Adds drag and drop behaviour.
    /// </summary>
    public class Draggable : BehaviorBase<Draggable>
    {
        public static readonly DependencyProperty IsDraggableProperty = DependencyProperty.RegisterAttached("IsDraggable", typeof(bool), typeof(Draggable),
            new PropertyMetadata(false, AttachDetachBoolHandler));
        /// <summary>
        /// Element that is moved; when unset, the owner itself is moved. The owner still receives
        /// the mouse and key input either way.
        /// </summary>
        public static readonly DependencyProperty DragTargetProperty = DependencyProperty.RegisterAttached("DragTarget", typeof(UIElement), typeof(Draggable),
            new PropertyMetadata(null, DragTargetChangedCallback));
        /// <summary>
        /// When true, the default, the moved element is clamped so it stays inside the canvas, or
        /// at the canvas's left/top edge if it is larger than the canvas.
        /// </summary>
        public static readonly DependencyProperty KeepInBoundsProperty = DependencyProperty.RegisterAttached("KeepInBounds", typeof(bool), typeof(Draggable),
            new PropertyMetadata(true));
        public static readonly DependencyProperty SnapProperty = DependencyProperty.RegisterAttached("Snap", typeof(bool), typeof(Draggable),
            new PropertyMetadata(false));
        /// <summary>
        /// Grid step for horizontal snapping; 0, the default, leaves that axis off the grid, and
        /// negative values are coerced to 0.
        /// </summary>
        public static readonly DependencyProperty SnapXStepsProperty = DependencyProperty.RegisterAttached("SnapXSteps", typeof(double), typeof(Draggable),
            new PropertyMetadata(0D, null, SnapCoerceCallback));
        public static readonly DependencyProperty SnapYStepsProperty = DependencyProperty.RegisterAttached("SnapYSteps", typeof(double), typeof(Draggable),
            new PropertyMetadata(0D, null, SnapCoerceCallback));
        public static readonly DependencyProperty DragGhostProperty = DependencyProperty.RegisterAttached("DragGhost", typeof(bool), typeof(Draggable),
            new PropertyMetadata(false));

        public static bool GetIsDraggable(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDraggableProperty);
        }

        public static void SetIsDraggable(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDraggableProperty, value);
        }

        public static UIElement GetDragTarget(DependencyObject obj)
        {
            return (UIElement)obj.GetValue(DragTargetProperty);
        }

        public static void SetDragTarget(DependencyObject obj, UIElement value)
        {
            obj.SetValue(DragTargetProperty, value);
        }

        public static bool GetKeepInBounds(DependencyObject obj)
        {
            return (bool)obj.GetValue(KeepInBoundsProperty);
        }

        public static void SetKeepInBounds(DependencyObject obj, bool value)
        {
            obj.SetValue(KeepInBoundsProperty, value);
        }

        public static bool GetSnap(DependencyObject obj)
        {
            return (bool)obj.GetValue(SnapProperty);
        }

        public static void SetSnap(DependencyObject obj, bool value)
        {
            obj.SetValue(SnapProperty, value);
        }

        public static double GetSnapXSteps(DependencyObject obj)
        {
            return (double)obj.GetValue(SnapXStepsProperty);
        }

        public static void SetSnapXSteps(DependencyObject obj, double value)
        {
            obj.SetValue(SnapXStepsProperty, value);
        }

        public static double GetSnapYSteps(DependencyObject obj)
        {
            return (double)obj.GetValue(SnapYStepsProperty);
        }

        public static void SetSnapYSteps(DependencyObject obj, double value)
        {
            obj.SetValue(SnapYStepsProperty, value);
        }

        public static bool GetDragGhost(DependencyObject obj)
        {
            return (bool)obj.GetValue(DragGhostProperty);
        }

        public static void SetDragGhost(DependencyObject obj, bool value)
        {
            obj.SetValue(DragGhostProperty, value);
        }

        /// <summary>
        /// Location of the target when the current drag began, in canvas coordinates; it changes
        /// only when a drag ends normally or the size handler saves a location, so Escape can
        /// restore it.
        /// </summary>
        private Point position = new Point(-1, -1);
        /// <summary>
        /// Mouse position over the canvas at button press; each move adds the mouse's offset from
        /// this point to position.
        /// </summary>
        private Point mouseStartDragPosition;
        private bool isDragging;
        /// <summary>
        /// Set when the owner had to be made focusable to receive the key events used during a
        /// drag, so StopDragging can undo that.
        /// </summary>
        private bool forcedFocus;
        private UIElement dragTarget;
        /// <summary>
        /// Visual parent of the drag target found at attach time; null means no handlers were
        /// hooked up.
        /// </summary>
        private Canvas canvas;

        /// <summary>
        /// Axis a Shift-drag moves along: X lets only the horizontal coordinate change, Y only the
        /// vertical one.
        /// </summary>
        private enum AxisLock
        {
            None, X, Y
        }

        private AxisLock axisLock = AxisLock.None;
        /// <summary>
        /// Minimum distance in pixels at which a snapped location jumps to a canvas edge.
        /// </summary>
        private const double SnapToEdgeThreshold = 10;
        /// <summary>
        /// Slack in pixels by which a Shift-drag favours the horizontal axis when choosing a lock.
        /// </summary>
        private const double LockAxisThreshold = 4;

        /// <summary>
        /// Copied from DragGhost at each button press, so changing the property mid-drag does not
        /// switch modes.
        /// </summary>
        private bool isGhost;
        private ElementAdorner dragAdorner;

        protected override void OnAttach()
        {
            base.OnAttach();
            dragTarget = GetDragTarget(Owner) ?? Owner;
            canvas = VisualTreeHelper.GetParent(dragTarget) as Canvas;
            // Without a Canvas parent there are no Left/Top values to move, so the behaviour stays
            // inert and OnDetach has nothing to undo.
            if (canvas == null)
            {
                return;
            }
            // Subscribes to the target's size changes so its location is re-clamped and re-snapped
            // when it resizes.
            OnDragTargetChanged(null, dragTarget);
            Owner.PreviewMouseLeftButtonDown += Owner_PreviewMouseLeftButtonDown;
            Owner.PreviewMouseLeftButtonUp += Owner_PreviewMouseLeftButtonUp;
            Owner.MouseMove += Owner_MouseMove;
            Owner.LostMouseCapture += Owner_LostMouseCapture;
            Owner.PreviewKeyDown += Owner_PreviewKeyDown;
            Owner.PreviewKeyUp += Owner_PreviewKeyUp;
        }

        protected override void OnDetach()
        {
            base.OnDetach();
            if (canvas != null)
            {
                OnDragTargetChanged(dragTarget, null);
                Owner.PreviewMouseLeftButtonDown -= Owner_PreviewMouseLeftButtonDown;
                Owner.PreviewMouseLeftButtonUp -= Owner_PreviewMouseLeftButtonUp;
                Owner.MouseMove -= Owner_MouseMove;
                Owner.LostMouseCapture -= Owner_LostMouseCapture;
                Owner.PreviewKeyDown -= Owner_PreviewKeyDown;
                Owner.PreviewKeyUp -= Owner_PreviewKeyUp;
                dragTarget = null;
                canvas = null;
            }
        }

        /// <summary>
        /// Moves the SizeChanged subscription from the old target to the new one; the canvas found
        /// at attach time is kept.
        /// </summary>
        protected virtual void OnDragTargetChanged(UIElement oldValue, UIElement newValue)
        {
            if (canvas == null) return;
            if (oldValue is FrameworkElement fe1) fe1.SizeChanged -= DragTarget_SizeChanged;
            if (newValue is FrameworkElement fe2) fe2.SizeChanged += DragTarget_SizeChanged;
            dragTarget = newValue;
        }

        private static void DragTargetChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Draggable instance = GetInstance(d);
            // A cleared DragTarget maps back to the owner on either side, so the subscription swap
            // follows the element actually being moved.
            if (instance != null)
                instance.OnDragTargetChanged((UIElement)e.OldValue ?? instance.Owner, (UIElement)e.NewValue ?? instance.Owner);
        }

        private static object SnapCoerceCallback(DependencyObject d, object baseValue)
        {
            var v = (double)baseValue;
            // Negative steps become 0, which disables snapping on that axis: -5 is stored as 0.
            return Math.Max(0, v);
        }

        private void Owner_LostMouseCapture(object sender, MouseEventArgs e)
        {
            e.Handled = StopDragging();
        }

        private void Owner_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = Drag();
        }

        private bool Drag()
        {
            if (!isDragging) return false;

            // Taken relative to the canvas so the offset from mouseStartDragPosition is in the
            // same coordinates as Canvas.Left/Top.
            var mousePos = Mouse.GetPosition(canvas);

            double x = position.X, y = position.Y;

            // A lock, once chosen, holds until Shift is released.
            if (axisLock == AxisLock.None && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                var dX = Math.Abs(mousePos.X - mouseStartDragPosition.X);
                var dY = Math.Abs(mousePos.Y - mouseStartDragPosition.Y);
                // The larger movement since the press wins, with 4 px slack toward X: dX 10 and dY
                // 12 give 14 >= 12, so X; dX 2 and dY 10 give 6 < 10, so Y. If the first test
                // fails the second always holds, so a lock is always chosen here.
                if (dX + LockAxisThreshold >= dY) axisLock = AxisLock.X; else if (dY + LockAxisThreshold >= dX) axisLock = AxisLock.Y;
            }

            // The location is always the start position plus the total mouse offset rather than a
            // sum of steps, so clamping and snapping never drift.
            if (axisLock != AxisLock.Y) x = position.X + (mousePos.X - mouseStartDragPosition.X);
            if (axisLock != AxisLock.X) y = position.Y + (mousePos.Y - mouseStartDragPosition.Y);

            // false keeps position as the drag-start location for later moves and for Escape.
            UpdateTargetLocation(x, y, false);
            return true;
        }

        private void Owner_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = StopDragging();
        }

        /// <summary>
        /// Returns whether a drag was in progress, which the handlers use as their Handled value;
        /// aborted is true only for Escape.
        /// </summary>
        private bool StopDragging(bool aborted = false)
        {
            if (!isDragging) return false;
            // Cleared before releasing capture, because Mouse.Capture(null) raises
            // LostMouseCapture, which calls back here and must then return false.
            isDragging = false;
            axisLock = AxisLock.None;
            Mouse.Capture(null);
            if (isGhost)
            {
                isGhost = false;
                var adorner = dragAdorner;
                dragAdorner = null;
                // The adorner is removed only after the slide finishes, so the copy stays visible
                // while it moves.
                Action callback = () =>
                {
                    AdornerLayer.GetAdornerLayer(canvas).Remove(adorner);
                };
                // On abort the ghost slides back to the start and the element never moved;
                // otherwise the element slides to where the ghost was dropped, and that becomes
                // the saved position.
                if (aborted) SlideAnimationHelper.AnimateRenderTransformTo(adorner.GetElement(), position.X, position.Y, callback);
                else
                {
                    SlideAnimationHelper.AnimateCanvasElementTo(dragTarget, adorner.X, adorner.Y, callback);
                    position.X = adorner.X;
                    position.Y = adorner.Y;
                }
            }
            else
            {
                // Without a ghost the element itself moved, so an abort writes back the start
                // location and a normal drop records where it ended.
                if (aborted)
                {
                    Canvas.SetLeft(dragTarget, position.X);
                    Canvas.SetTop(dragTarget, position.Y);
                }
                else
                {
                    position.X = Canvas.GetLeft(dragTarget);
                    position.Y = Canvas.GetTop(dragTarget);
                }
            }
            if (forcedFocus)
            {
                forcedFocus = false;
                Owner.Focusable = false;
            }
            return true;
        }

        private void Owner_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var left = Canvas.GetLeft(dragTarget);
            var top = Canvas.GetTop(dragTarget);
            // An unset Left/Top reads as NaN and counts as 0, matching where a Canvas places such
            // an element.
            position.X = double.IsNaN(left) ? 0 : left;
            position.Y = double.IsNaN(top) ? 0 : top;
            mouseStartDragPosition = Mouse.GetPosition(canvas);
            // Keyboard focus is needed for the Shift, Alt and Escape handlers; an owner that
            // refuses focus is made focusable for the drag.
            if (!Owner.Focus())
            {
                forcedFocus = true;
                Owner.Focusable = true;
                Owner.Focus();
            }
            // Capture keeps MouseMove and button-up events coming to the owner even when the
            // pointer leaves it.
            Mouse.Capture(Owner);
            isDragging = true;
            isGhost = GetDragGhost(Owner);
            if (isGhost)
            {
                // A new copy is created for each drag, and is only removed from the adorner layer
                // once the slide at the end of that drag has finished.
                if (dragAdorner == null)
                    dragAdorner = new ElementAdorner(canvas, dragTarget, position.X, position.Y) { Opacity = 0.6 };
                AdornerLayer.GetAdornerLayer(canvas).Add(dragAdorner);
            }
            // Marks the tunnelling press handled so the owner's children do not also react to it.
            e.Handled = true;
        }

        private void Owner_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt arrives as Key.System, with the real key in SystemKey.
            var key = (e.Key == Key.System ? e.SystemKey : e.Key);
            // Pressing Shift or Alt reruns Drag at the current mouse position so the axis lock or
            // snapping change shows without a mouse move. && binds tighter than ||, so Alt acts
            // even while an axis is locked.
            if (IsShiftKey(key) && axisLock == AxisLock.None || IsAltKey(key))
            {
                e.Handled = Drag();
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = StopDragging(true);
            }
        }

        private void Owner_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            var key = (e.Key == Key.System ? e.SystemKey : e.Key);
            if (IsShiftKey(key))
            {
                // Clearing the lock and rerunning Drag lets the element follow the mouse freely on
                // both axes again.
                axisLock = AxisLock.None;
                e.Handled = Drag();
            }
            else if (IsAltKey(key))
            {
                // Releasing Alt reruns Drag so snapping resumes at once.
                e.Handled = Drag();
            }
        }

        private bool IsShiftKey(Key key)
        {
            return key == Key.LeftShift || key == Key.RightShift;
        }

        private bool IsAltKey(Key key)
        {
            return key == Key.LeftAlt || key == Key.RightAlt;
        }

        private void DragTarget_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Re-applies bounds and snapping to the current location with the new size, and saves
            // the result as position.
            var left = Canvas.GetLeft(dragTarget);
            left = double.IsNaN(left) ? 0 : left;
            var top = Canvas.GetTop(dragTarget);
            top = double.IsNaN(top) ? 0 : top;
            UpdateTargetLocation(left, top, true);
        }

        private void UpdateTargetLocation(double left, double top, bool saveLocation)
        {
            // Largest Left and Top that keep the target inside: a 500-wide canvas and a 100-wide
            // target give 400.
            double actualWidth = canvas.ActualWidth - dragTarget.RenderSize.Width;
            double actualHeight = canvas.ActualHeight - dragTarget.RenderSize.Height;
            if (GetKeepInBounds(Owner))
            {
                // With a limit of 400, left -20 becomes 0 and 450 becomes 400; if the target is
                // wider than the canvas the limit is negative and left ends at 0.
                left = Math.Max(0, Math.Min(left, actualWidth));
                top = Math.Max(0, Math.Min(top, actualHeight));
            }
            #region Snap
            var snap = GetSnap(Owner);
            // Holding Alt suspends snapping for this update.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)) snap = false;
            if (snap)
            {
                double xs = GetSnapXSteps(Owner);
                double ys = GetSnapYSteps(Owner);
                // For non-negative values this rounds to the nearest step: left 37 with step 10
                // gives 4.2, truncated to 4, so 40.
                if (xs > 0) left = (int)(left / xs + 0.5) * xs;
                if (ys > 0) top = (int)(top / ys + 0.5) * ys;
                // Edge snapping reaches at least 10 px or half a step: step 30 gives 15, so with a
                // 400 limit any left from 385 to 415 becomes 400. It runs after grid snapping, so
                // a nearby edge wins over the grid.
                double px = Math.Max(SnapToEdgeThreshold, xs * 0.5);
                double py = Math.Max(SnapToEdgeThreshold, ys * 0.5);
                if (Math.Abs(left) <= px) left = 0; else if (Math.Abs(left - actualWidth) <= px) left = actualWidth;
                if (Math.Abs(top) <= py) top = 0; else if (Math.Abs(top - actualHeight) <= py) top = actualHeight;
            }
            #endregion
            // In ghost mode only the adorner moves; the element stays put until StopDragging
            // slides it.
            if (isGhost) dragAdorner.SetPosition(left, top);
            else
            {
                Canvas.SetLeft(dragTarget, left);
                Canvas.SetTop(dragTarget, top);
            }
            // Only the size handler saves; drag moves leave position at the drag start.
            if (saveLocation)
            {
                position.X = left;
                position.Y = top;
            }
        }
    }
}
