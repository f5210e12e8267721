/*
 * Selects all text when a single-line TextBox or a PasswordBox gets keyboard focus, and selects
 * the caret's line on a triple-click in a multi-line TextBox. OnAttach subscribes only when the
 * owner is one of those two controls, and OnDetach removes the same handlers. A press on an
 * unfocused box focuses it and is marked handled, so the press cannot move the caret over the
 * selection the focus handler has just made.
 */
#region Usings

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#endregion

namespace Selroto.UI.Styles.Behaviors
{
    public class TextBoxSelectBehavior : BehaviorBase<TextBoxSelectBehavior>
    {
        public static readonly DependencyProperty AutoSelectProperty = DependencyProperty.RegisterAttached (
            "AutoSelect",
            typeof (bool),
            typeof (TextBoxSelectBehavior),
            new PropertyMetadata (false, AttachDetachBoolHandler));

        bool initialized;
        TextBox textbox;
        PasswordBox passwordbox;

        public static bool GetAutoSelect (DependencyObject obj)
        {
            return (bool) obj.GetValue (AutoSelectProperty);
        }

        public static void SetAutoSelect (DependencyObject obj, bool value)
        {
            obj.SetValue (AutoSelectProperty, value);
        }

        protected override void OnAttach ()
        {
            base.OnAttach ();
            
            textbox = Owner as TextBox;
            passwordbox = Owner as PasswordBox;

            // initialized records that handlers were added, so OnDetach removes only what was
            // subscribed.
            if (textbox != null || passwordbox != null) {
                initialized = true;

                Owner.GotKeyboardFocus += Owner_GotKeyboardFocus;
                Owner.PreviewMouseLeftButtonDown += Owner_PreviewMouseLeftButtonDown;
            }
        }

        protected override void OnDetach ()
        {
            base.OnDetach ();

            if (initialized) {
                Owner.GotKeyboardFocus -= Owner_GotKeyboardFocus;
                Owner.PreviewMouseLeftButtonDown -= Owner_PreviewMouseLeftButtonDown;
            }

            textbox = null;
            passwordbox = null;

            initialized = false;
        }

        void Owner_GotKeyboardFocus (object sender, KeyboardFocusChangedEventArgs e)
        {
            // Multi-line TextBoxes keep their caret on focus rather than getting a full selection.
            if (textbox != null && !textbox.AcceptsReturn)
                textbox.SelectAll ();
            else if (passwordbox != null)
                passwordbox.SelectAll ();
        }

        void Owner_PreviewMouseLeftButtonDown (object sender, MouseButtonEventArgs e)
        {
            if (!Owner.IsKeyboardFocusWithin) {
                Owner.Focus ();
                e.Handled = true;
            } else if (e.ClickCount == 3 && textbox != null && textbox.AcceptsReturn) {
                var text = textbox.Text;
                // A negative start would break the searches below, so it is clamped to 0.
                var start = Math.Max (textbox.SelectionStart, 0);

                // The backward search starts before the caret, so a caret just before a line's
                // own newline still finds the line start. A caret at 0 starts the first line. The
                // line includes its trailing newline. For example, with "ab\ncd" and the caret at
                // 4, begin is 3, end is 5 and the length is 2.
                var begin = start == 0 ? 0 : text.LastIndexOf ('\n', Math.Min (start - 1, text.Length - 1)) + 1;
                // The forward search starts at the caret itself, so a caret sitting on a newline
                // ends the line there.
                var end = text.IndexOf ('\n', start);
                // Without a later newline the line runs to the end of the text; otherwise it takes
                // in its newline.
                end = end < 0 ? text.Length : end + 1;
                // Clamping keeps the length passed to Select from going negative.
                var len = Math.Max (end - begin, 0);

                textbox.Select (begin, len);
                e.Handled = true;
            }
        }
    }
}
