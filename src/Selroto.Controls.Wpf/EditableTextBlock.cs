/*
 * A TextBox subclass that displays its text as a label and only accepts keyboard focus and edits
 * while IsInEditMode is true. A left press on the template's PART_TextBlock is forwarded to the
 * enclosing ListBoxItem so the item gets selected. If that item was already selected and
 * AllowClickToEdit is set, a 200 ms timer starts. When the timer ticks, edit mode turns on only if
 * the button was released and the mouse barely moved. Entering edit mode snapshots the text,
 * focuses the box and selects all. Return commits through the binding, Escape reverts, and losing
 * focus also commits. Tooltips are suppressed unless forced or the measured text is wider than the
 * label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Selroto.Utilities.Wpf;
using Selroto.Utilities.Wpf.DragDrop;

namespace Selroto.Controls.Wpf
{
    public class EditableTextBlock: TextBox
    {
        /// <summary>
        /// Default true, but the coercion replaces any value with false while a modifier key is
        /// held at the moment of setting, so a Ctrl-click or Shift-click makes the control
        /// non-editable.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable",
                                                                                                    typeof(bool),
                                                                                                    typeof(EditableTextBlock),
                                                                                                    new PropertyMetadata(true, null, CoerceIsEditable));

        /// <summary>
        /// Coerced against IsEditable, so it can only become true while IsEditable is true; the
        /// change callback acts only on the switch to true.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode",
                                                                                                     typeof(bool),
                                                                                                     typeof(EditableTextBlock),
                                                                                                     new PropertyMetadata(false, IsInEditModeChanged, CoerceIsInEditMode));
        /// <summary>
        /// Defaults to false, in which case a press never starts the edit timer and never sets
        /// ShowEditableIndicator.
        /// </summary>
        public static readonly DependencyProperty AllowClickToEditProperty = DependencyProperty.Register("AllowClickToEdit", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(EditableTextBlock), new UIPropertyMetadata(TextTrimming.None, TextTrimmingChanged));
        /// <summary>
        /// Registered without metadata, so it defaults to false.
        /// </summary>
        public static readonly DependencyProperty AlwaysShowToolTipProperty = DependencyProperty.Register("AlwaysShowToolTip", typeof(bool), typeof(EditableTextBlock));
        /// <summary>
        /// Set true when the mouse is over, or presses on, an already selected item that allows
        /// click-to-edit; cleared on mouse leave.
        /// </summary>
        public static readonly DependencyProperty ShowEditableIndicatorProperty = DependencyProperty.Register("ShowEditableIndicator", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        /// <summary>
        /// Text captured when edit mode turns on; Escape restores it.
        /// </summary>
        private string oldText;
        /// <summary>
        /// Delays entering edit mode after a press so that a drag starting on the label does not
        /// open the editor.
        /// </summary>
        private readonly DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Cleared on each press and set on release over the label; the timer tick requires it to
        /// be true.
        /// </summary>
        private bool buttonReleased;
        /// <summary>
        /// Press position relative to this control, compared with the current position when the
        /// timer ticks.
        /// </summary>
        private Point initMousePos;
        /// <summary>
        /// Element that held keyboard focus before this control, given focus back after Return or
        /// Escape.
        /// </summary>
        private IInputElement oldFocusElement;
        
        
        static EditableTextBlock()
        {
            // Makes WPF look up the style keyed by this type rather than TextBox's, which is where
            // PART_TextBlock comes from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditableTextBlock), new FrameworkPropertyMetadata(typeof(EditableTextBlock)));
        }

        public EditableTextBlock()
        {
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0,0,0,0,200);

            KeyDown += TextBox_KeyDown;

 
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;

            // Both events go to one handler; only LostKeyboardFocus supplies
            // KeyboardFocusChangedEventArgs, which the handler uses to check where focus went.
            LostFocus += TextBox_LostFocus;
            LostKeyboardFocus += TextBox_LostFocus;
            PreviewGotKeyboardFocus += TextBox_PreviewGotKeyboardFocus;

            ToolTipOpening += TextBox_ToolTipOpening;
            // Removes the TextBox's default edit context menu.
            ContextMenu = null;
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        public bool AlwaysShowToolTip
        {
            get { return (bool)GetValue(AlwaysShowToolTipProperty); }
            set { SetValue(AlwaysShowToolTipProperty, value); }
        }

        public bool AllowClickToEdit
        {
            get { return (bool)GetValue(AllowClickToEditProperty); }
            set { SetValue(AllowClickToEditProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty);}
            set { SetValue(TextTrimmingProperty, value); }
        }

        public bool ShowEditableIndicator
        {
            get { return (bool)GetValue(ShowEditableIndicatorProperty);}
            set { SetValue(ShowEditableIndicatorProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers are attached only if the template has a TextBlock named PART_TextBlock;
            // without it, clicking can never start edit mode.
            TextBlock textBlock = GetTemplateChild("PART_TextBlock") as TextBlock;
            if (textBlock != null)
            {
                textBlock.PreviewMouseLeftButtonUp += TextBlock_PreviewMouseUp;
                textBlock.PreviewMouseLeftButtonDown += TextBlock_PreviewMouseLeftButtonDown;
                textBlock.TextTrimming = TextTrimming;
                textBlock.ContextMenu = null;
            }
        }

        /// <summary>
        /// Coercion runs at set time, so the result depends on the modifier keys held at that
        /// instant rather than when the property was last read.
        /// </summary>
        private static object CoerceIsEditable(DependencyObject obj, object value)
        {
            return (bool)value && Keyboard.Modifiers == ModifierKeys.None; // to enable multiselect, we dont want to be in edit mode when multiple is selected.
        }

        private static void IsInEditModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The snapshot is taken before focusing so that Escape can revert. Focus succeeds here
            // because IsInEditMode already reads true, which the preview focus handler requires.
            if ((bool)args.NewValue)
            {
                ((EditableTextBlock)obj).oldText = ((EditableTextBlock)obj).Text;
                EditableTextBlock textBox = ((EditableTextBlock)obj);
                textBox.Focus();
                textBox.SelectAll();
            }
        }

        private static object CoerceIsInEditMode(DependencyObject obj, object value)
        {
            // Example: with IsEditable false, setting true yields false and the change callback
            // does not fire.
            EditableTextBlock textBlock = (EditableTextBlock)obj;
            return (bool)value && textBlock.IsEditable;
        }

        private static void TextTrimmingChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The part is null before the template is applied; OnApplyTemplate copies the value
            // across later.
            var textBlock = ((EditableTextBlock)dependencyObject).GetTemplateChild("PART_TextBlock") as TextBlock;
            if (textBlock != null)
            {
                textBlock.TextTrimming = (TextTrimming)dependencyPropertyChangedEventArgs.NewValue;
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The second of the two focus-loss events arrives after the first has cleared
            // IsInEditMode and returns here.
            if (!IsInEditMode)
                return;

            // True means an Explicit binding was already pushed, so nothing else is needed.
            if (ExitEditing(true))
                return;

            // When keyboard focus moved to another element, the source is not updated here; only
            // focus lost to nowhere, or plain LostFocus args, fall through.
            var args = e as KeyboardFocusChangedEventArgs;
            if (args != null)
                if (args.NewFocus != null)
                    return;

            EditableTextBlock editTextBox = e.Source as EditableTextBlock;
            if (editTextBox == null)
                return;

            var bindingExpression = editTextBox.GetBindingExpression(TextProperty);
            if (bindingExpression != null && !editTextBox.IsReadOnly && editTextBox.IsEnabled)
            {
                bindingExpression.UpdateSource();
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                {
                    ExitEditingAndRestoreFocus(true);
                    e.Handled = true;
                    break;
                }
                case Key.Escape:
                {
                    // Reverts only from a non-empty snapshot that differs; if editing began on
                    // empty text, Escape keeps whatever was typed.
                    if (!string.IsNullOrEmpty(oldText) && oldText != Text)
                    {
                        Text = oldText;
                    }
                    ExitEditingAndRestoreFocus(false);
                    e.Handled = true;
                    break;
                }
                default:
                    break;
            }
        }

        private void ExitEditingAndRestoreFocus(bool explicitUpdateSource)
        {
            // Leaving edit mode first means the focus loss caused by refocusing hits the early
            // return in TextBox_LostFocus.
            ExitEditing(explicitUpdateSource);
            if (oldFocusElement != null)
            {
                oldFocusElement.Focus();
            }
        }

        private bool ExitEditing(bool explicitUpdateSource)
        {
            IsInEditMode = false;

            // Returns true only after pushing an Explicit-trigger binding. Example: with
            // UpdateSourceTrigger.LostFocus it returns false, and TextBox_LostFocus goes on to its
            // own update.
            if (!explicitUpdateSource || IsReadOnly || !IsEnabled)
            {
                return false;
            }

            var bindingExpression = GetBindingExpression(TextProperty);
            if (bindingExpression == null)
                return false;

            if (bindingExpression.ParentBinding.UpdateSourceTrigger != UpdateSourceTrigger.Explicit)
                return false;

            bindingExpression.UpdateSource();
            return true;
        }

        private void TextBlock_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            buttonReleased = true;
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopped at once so each press produces at most one tick.
            dispatcherTimer.Stop();

            if (!buttonReleased)
                return; //  prevent entering edit mode when dragging

            // Prevent entering edit mode when moving the mouse (but not moving more than the drag delta, to allow the user to do some slow dragging)
            if (DragDropUtils.IsMovementBigEnough(initMousePos, Mouse.GetPosition(this)))
                return;
            
            // Still subject to coercion by IsEditable.
            IsInEditMode = true;
        }

        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Re-setting forces the coercion to re-read the current modifier keys, so a
            // modifier-click turns editing off for multiselect.
            IsEditable = true;

            var lbi = this.FindVisualAncestor<ListBoxItem>();
            if(lbi != null && !IsInEditMode)
            {
                // Captured before raising the event, so a click that selects the item does not
                // count as a click on an already selected item.
                bool isSelected = lbi.IsSelected;
                // Raises a synthetic MouseDown on the ListBoxItem so the item reacts to the click.
                var mouseEventArgs = new MouseButtonEventArgs(e.Device as MouseDevice, 0, MouseButton.Left) {RoutedEvent = Mouse.MouseDownEvent};
                lbi.RaiseEvent(mouseEventArgs);
                if (AllowClickToEdit)
                    ShowEditableIndicator = true;
                // The first click on an unselected item only selects it; a later click on the
                // selected item goes on to start the timer.
                if (!isSelected)
                    return;
            }

            if (!IsEditable || !AllowClickToEdit)
                return;

            buttonReleased = false;
            initMousePos = e.GetPosition(this);
            
            // Stop then Start restarts the full 200 ms interval, so repeated presses give a single
            // tick after the last one.
            dispatcherTimer.Stop();
            dispatcherTimer.Start();
        }

        private void TextBox_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.OldFocus != null)
            {
                oldFocusElement = e.OldFocus;
            }
            // Handling the preview event cancels the focus change, so clicking or tabbing cannot
            // focus the box outside edit mode.
            e.Handled = !IsInEditMode;
        }

        /// <summary>
        /// Sums each character's advance width times the font size, with no kerning or layout.
        /// Example: three glyphs of 0.5 em at size 12 give 18. Returns NaN if there is no glyph
        /// typeface, a character has no glyph, or anything throws.
        /// </summary>
        private double GetTextWidth(TextBlock textBlock)
        {
            try
            {
                var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                GlyphTypeface glyphTypeface;
                if (!typeface.TryGetGlyphTypeface(out glyphTypeface))
                    return double.NaN;

                string text = textBlock.Text;
                double renderingEmSize = textBlock.FontSize;

                ushort[] glyphIndexes = new ushort[text.Length];
                double[] advanceWidths = new double[text.Length];

                double totalWidth = 0;

                for (int n = 0; n < text.Length; n++)
                {
                    ushort glyphIndex;
                    if (!glyphTypeface.CharacterToGlyphMap.TryGetValue(text[n], out glyphIndex))
                        return double.NaN;

                    glyphIndexes[n] = glyphIndex;

                    double width = glyphTypeface.AdvanceWidths[glyphIndex]*renderingEmSize;

                    advanceWidths[n] = width;

                    totalWidth += width;
                }

                return totalWidth;
            }
            catch
            {
                return double.NaN;
            }
        }

        private void TextBox_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Suppressed by default; it is re-enabled only when forced or when the text overflows.
            e.Handled = true;

            if (IsInEditMode)
            {
                return;
            }

            if (AlwaysShowToolTip)
            {
                e.Handled = false;
                return;
            }

            var textBlock = ((EditableTextBlock)sender).GetTemplateChild("PART_TextBlock") as TextBlock;
            // Only non-wrapping text is measured; wrapping text shows no tooltip unless
            // AlwaysShowToolTip is set.
            if (textBlock != null && textBlock.TextWrapping == TextWrapping.NoWrap)
            {
                double width = GetTextWidth(textBlock);
                // An unknown width counts as overflow. Example: ActualWidth 100 with a measured
                // width of 130 shows the tooltip.
                if (double.IsNaN(width) ||
                    width > textBlock.ActualWidth)
                    e.Handled = false;
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            ShowEditableIndicator = false;
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            var lbi = this.FindVisualAncestor<ListBoxItem>();
            if (lbi != null && lbi.IsSelected && AllowClickToEdit)
                ShowEditableIndicator = true;
        }
    }
}
