/*
 * An editable combo box that runs a bound command with the selected item on each selection change
 * and blocks direct keyboard use. The constructor makes it editable but not focusable.
 * OnApplyTemplate then copies AllowDrop and the SupressTextContextMenu choice onto the inner text
 * box once, so both must be set before the template is applied to take effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace Selroto.Mse.Controls.Wpf.Playlist.CustomControls
{
    public class CustomComboBox : ComboBox
    {
        /// <summary>
        /// Optional; while null, selection changes run no command.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(
                "Command",
                typeof(ICommand),
                typeof(CustomComboBox),
                new PropertyMetadata(null));

        /// <summary>
        /// Defaults to true, so the text box's context menu is removed unless this is set to false.
        /// </summary>
        public static readonly DependencyProperty SupressTextContextMenuProperty =
            DependencyProperty.Register(
                "SupressTextContextMenu",
                typeof(bool),
                typeof(CustomComboBox),
                new PropertyMetadata(true));


        public CustomComboBox()
        {
            this.IsEditable = true;
            this.Focusable = false;
            this.AllowDrop = false;
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public bool SupressTextContextMenu
        {
            get { return (bool)GetValue(SupressTextContextMenuProperty); }
            set { SetValue(SupressTextContextMenuProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            
            base.OnApplyTemplate();
     
            // Templates without a TextBox named PART_EditableTextBox skip the adjustments below.
            var txtBox = GetTemplateChild("PART_EditableTextBox") as TextBox;
            if (txtBox != null)
            {
                txtBox.AllowDrop = this.AllowDrop;
                txtBox.Cursor = Cursors.Arrow;
                if (SupressTextContextMenu)
                {
                    txtBox.ContextMenu = null;
                }
            }
        }

        

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (Command != null)
            {
                // CanExecute is not consulted, and the new selection, possibly null, is the
                // parameter.
                Command.Execute(this.SelectedItem);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Marking every preview key as handled stops typing and key navigation from reaching
            // the control.
            e.Handled = true;
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Handling the focus preview keeps keyboard focus from moving into the control or its
            // text box.
            e.Handled = true;
        }
    }
}
