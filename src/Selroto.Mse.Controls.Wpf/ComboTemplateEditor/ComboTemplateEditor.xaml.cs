/*
 * Dialog window whose OK and Cancel buttons set DialogResult and close it; its text boxes select
 * all text on focus or double-click, take focus on a first click without moving the caret, and
 * swallow Space.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selroto.Mse.Controls.Wpf.ComboTemplateEditor
{
    public partial class ComboTemplateEditor : Window
    {
        public ComboTemplateEditor()
        {
            InitializeComponent();
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void SelectText(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                textBox.SelectAll();
            }
        }

        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null || textBox.IsKeyboardFocusWithin)
            {
                return;
            }

            // Marking the click handled keeps the TextBox from placing the caret, which would
            // replace the select-all made when focus arrives.
            e.Handled = true;
            textBox.Focus();
        }

        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // SelectText never reads its event args, so null is passed.
            SelectText(sender, null);
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Swallow spaces to avoid scrolling backgrounds.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
    }
}
