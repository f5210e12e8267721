using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Selroto.UI.Controls
{
	[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
	public class EditableTextBlock : Control
	{
		/// <summary>
		/// Identifies the CanEdit dependency property.
		/// </summary>
		public static readonly DependencyProperty CanEditProperty =
			DependencyProperty.Register("CanEdit", typeof(bool), typeof(EditableTextBlock),
				new FrameworkPropertyMetadata(true, CanEditChanged));

		/// <summary>
		/// Identifies the IsEditing dependency property.
		/// </summary>
		public static readonly DependencyProperty IsEditingProperty =
			DependencyProperty.Register("IsEditing", typeof(bool), typeof(EditableTextBlock),
				new FrameworkPropertyMetadata(false, IsEditingChanged, IsEditingCoerce));

		/// <summary>
		/// Identifies the TextWrapping dependency property.
		/// </summary>
		public static readonly DependencyProperty TextWrappingProperty =
			TextBlock.TextWrappingProperty.AddOwner(typeof(EditableTextBlock),
				new FrameworkPropertyMetadata(TextWrapping.Wrap));

		/// <summary>
		/// Identifies the TextTrimming dependency property.
		/// </summary>
		public static readonly DependencyProperty TextTrimmingProperty =
			TextBlock.TextTrimmingProperty.AddOwner(typeof(EditableTextBlock));

		/// <summary>
		/// Identifies the TextDecorations dependency property.
		/// </summary>
		public static readonly DependencyProperty TextDecorationsProperty =
			TextBlock.TextDecorationsProperty.AddOwner(typeof(EditableTextBlock),
				new FrameworkPropertyMetadata(ReturnFrozen(new TextDecorationCollection()),
					FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Identifies the TextAlignment dependency property.
		/// </summary>
		public static readonly DependencyProperty TextAlignmentProperty =
			TextBlock.TextAlignmentProperty.AddOwner(typeof(EditableTextBlock));

		/// <summary>
		/// Identifies the Text dependency property.
		/// </summary>
		public static readonly DependencyProperty TextProperty =
			TextBox.TextProperty.AddOwner(typeof(EditableTextBlock),
				new FrameworkPropertyMetadata(string.Empty,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, TextCoerce));

		/// <summary>
		/// Identifies the AcceptsReturn dependency property.
		/// </summary>
		public static readonly DependencyProperty AcceptsReturnProperty =
			TextBoxBase.AcceptsReturnProperty.AddOwner(typeof(EditableTextBlock));

		/// <summary>
		/// Identifies the AcceptsTab dependency property.
		/// </summary>
		public static readonly DependencyProperty AcceptsTabProperty =
			TextBoxBase.AcceptsTabProperty.AddOwner(typeof(EditableTextBlock));

		private string originalText = string.Empty;

		private TextBox textBox;

		private bool monitoringMouse;

		private bool recaptureMouse;

		private bool cancelMouseUp;

		static EditableTextBlock()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditableTextBlock),
				new FrameworkPropertyMetadata(typeof(EditableTextBlock)));

			UIElement.AllowDropProperty.OverrideMetadata(typeof(EditableTextBlock),
				new FrameworkPropertyMetadata(false, null, AllowDropCoerce));
		}

		public EditableTextBlock()
		{
			DataObject.AddCopyingHandler(this, DataObjectAddCopying);
		}

		/// <summary>
		/// Gets or sets a value indicating whether editing is enabled.
		/// </summary>
		public bool CanEdit
		{
			get
			{
				return (bool)GetValue(CanEditProperty);
			}

			set
			{
				SetValue(CanEditProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control is being edited.
		/// </summary>
		public bool IsEditing
		{
			get
			{
				return (bool)GetValue(IsEditingProperty);
			}

			set
			{
				SetValue(IsEditingProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating how the text wraps in the control.
		/// </summary>
		public TextWrapping TextWrapping
		{
			get
			{
				return (TextWrapping)GetValue(TextWrappingProperty);
			}

			set
			{
				SetValue(TextWrappingProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating how text trims in the control.
		/// </summary>
		public TextTrimming TextTrimming
		{
			get
			{
				return (TextTrimming)GetValue(TextTrimmingProperty);
			}

			set
			{
				SetValue(TextTrimmingProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating how the text is aligned in the control.
		/// </summary>
		public TextAlignment TextAlignment
		{
			get
			{
				return (TextAlignment)GetValue(TextAlignmentProperty);
			}

			set
			{
				SetValue(TextAlignmentProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets a collection of text decorations to be applied to the text.
		/// </summary>
		public TextDecorationCollection TextDecorations
		{
			get
			{
				return (TextDecorationCollection)GetValue(TextDecorationsProperty);
			}

			set
			{
				SetValue(TextDecorationsProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the text value.
		/// </summary>
		public string Text
		{
			get
			{
				return (string)GetValue(TextProperty);
			}

			set
			{
				SetValue(TextProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether pressing ENTER in a multiline instance creates a new line of text
		/// in the control or activates the default button for the form.
		/// </summary>
		public bool AcceptsReturn
		{
			get
			{
				return (bool)GetValue(AcceptsReturnProperty);
			}

			set
			{
				SetValue(AcceptsReturnProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether pressing the TAB key in a multiline text box control types
		/// a TAB character in the control or moves the focus to the next control in the tab order.
		/// </summary>
		public bool AcceptsTab
		{
			get
			{
				return (bool)GetValue(AcceptsTabProperty);
			}

			set
			{
				SetValue(AcceptsTabProperty, value);
			}
		}

		/// <summary>
		/// Gets the text box in the editable text box.
		/// </summary>
		public TextBox TextBox
		{
			get
			{
				return textBox;
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The template must contain a TextBox named PART_TextBox. Any other result leaves
			// textBox null, and the next line throws.
			textBox = Template.FindName("PART_TextBox", this) as TextBox;
			textBox.LostMouseCapture += TextBox_LostMouseCapture;
			textBox.LostFocus += TextBox_LostFocus;
			textBox.PreviewMouseDown += TextBox_PreviewMouseDown;
			textBox.ContextMenu = null;
		}

		protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
		{
			base.OnTemplateChanged(oldTemplate, newTemplate);

			if (textBox != null)
			{
				textBox.LostMouseCapture -= TextBox_LostMouseCapture;
				textBox.LostFocus -= TextBox_LostFocus;
				// Detached so the previous template's text box no longer drives this control.
				textBox.PreviewMouseDown -= TextBox_PreviewMouseDown;
			}

			textBox = null;
		}

		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// Swallows the release of the press that started or resumed editing, so it does not
			// reach the text box. The flag covers one release only, because it is cleared below
			// either way.
			if (IsEditing && cancelMouseUp)
			{
				e.Handled = true;
			}

			cancelMouseUp = false;
			base.OnPreviewMouseLeftButtonUp(e);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			if (CanEdit && !IsEditing)
			{
				StartEdit();
				cancelMouseUp = true;
				e.Handled = true;
			}

			base.OnMouseLeftButtonDown(e);
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			// Editing can be under way without monitoring, as after a press inside the control. A
			// new press starts monitoring again, and its release is swallowed.
			if (IsEditing && !monitoringMouse)
			{
				MonitorMouse();
				cancelMouseUp = true;
			}

			base.OnPreviewMouseDown(e);
		}

		protected virtual void OnIsEditingChanged(bool oldValue, bool newValue)
		{
			if (newValue)
			{
				// Saved for Escape. TextCoerce keeps Text from ever being null, so this is always
				// a string.
				originalText = Text;
				// This needs the template to have been applied, since textBox is set only in
				// OnApplyTemplate.
				textBox.SelectAll();
			}
			else
			{
				originalText = string.Empty;
				// This is cleared before capture is released, so the LostMouseCapture raised by
				// that release does not set IsEditing again.
				monitoringMouse = false;

				if (textBox.IsMouseCaptured)
				{
					Mouse.Capture(null);
				}
			}
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			bool isEditing = IsEditing;
			switch (e.Key)
			{
				case Key.Escape:
					if (isEditing)
					{
						// Text must be restored before IsEditing goes false, because leaving edit
						// mode resets originalText to an empty string.
						Text = originalText;
						IsEditing = false;
						e.Handled = true;
					}

					break;

				case Key.F2:
					if (!isEditing)
					{
						StartEdit();
						e.Handled = true;
					}

					break;

				// Enter starts editing. While editing, it ends editing unless AcceptsReturn is
				// set; then only Ctrl+Enter ends it, and plain Enter goes on to the text box.
				case Key.Return:
					if (!isEditing)
					{
						StartEdit();
						e.Handled = true;
					}
					else if (!AcceptsReturn || Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
					{
						IsEditing = false;
						e.Handled = true;
					}

					break;
			}

			base.OnPreviewKeyDown(e);
		}

		private static void IsEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((EditableTextBlock)d).OnIsEditingChanged((bool)e.OldValue, (bool)e.NewValue);
		}

		private static object IsEditingCoerce(DependencyObject d, object value)
		{
			bool newValue = (bool)value;
			var et = (EditableTextBlock)d;
			// IsEditing can never become true while CanEdit is false.
			if (newValue && !et.CanEdit)
			{
				return false;
			}

			return value;
		}

		private static void CanEditChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var et = (EditableTextBlock)d;
			// The coercion only blocks entering edit mode, so an edit already in progress is ended
			// here when CanEdit is turned off.
			if (!(bool)e.NewValue && et.IsEditing)
			{
				et.IsEditing = false;
			}
		}

		/// <summary>
		/// Always false, so no local value, style or binding can make the control a drop target.
		/// </summary>
		private static object AllowDropCoerce(DependencyObject d, object value)
		{
			return false;
		}

		private static void DataObjectAddCopying(object sender, DataObjectCopyingEventArgs e)
		{
			// Only drag copies are cancelled; copying through the clipboard still works.
			if (e.IsDragDrop)
			{
				e.CancelCommand();
			}
		}

		private static object TextCoerce(DependencyObject d, object value)
		{
			// A null Text is stored as an empty string.
			return value ?? string.Empty;
		}

		/// <summary>
		/// Frozen so the single default collection shared by every instance cannot be changed
		/// through any one of them.
		/// </summary>
		private static Freezable ReturnFrozen(Freezable freezable)
		{
			freezable.Freeze();
			return freezable;
		}

		private void StartEdit()
		{
			IsEditing = true;

			textBox.Focus();

			MonitorMouse();
		}

		/// <summary>
		/// Capture goes to the text box itself, so it keeps getting mouse input that would
		/// otherwise reach the elements under the pointer.
		/// </summary>
		private void MonitorMouse()
		{
			monitoringMouse = true;

			// Capture the mouse so we can tell if it leaves the text box
			Mouse.Capture(textBox);
		}

		private void TextBox_LostMouseCapture(object sender, MouseEventArgs e)
		{
			// Capture was lost after a press inside the control, so it is taken back and editing
			// goes on.
			if (recaptureMouse)
			{
				recaptureMouse = false;
				MonitorMouse();
				e.Handled = true;
			}
			else if (monitoringMouse)
			{
				// Capture was lost while monitoring, either by a press outside or by another
				// element taking it, so edit mode ends.
				monitoringMouse = false;
				IsEditing = false;
				e.Handled = true;
			}
		}

		private void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			IsEditing = false;
		}

		/// <summary>
		/// While editing, the text box holds mouse capture, so presses anywhere arrive here. A
		/// press inside this control keeps editing going; a press outside ends it.
		/// </summary>
		private void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (monitoringMouse)
			{
				Point position = Mouse.GetPosition(this);
				Rect bounds = new Rect(RenderSize);

				if (bounds.Contains(position))
				{
					// The text box takes capture for its own selection and drops it on release.
					// This flag makes the next LostMouseCapture restore monitoring instead of
					// ending the edit.
					monitoringMouse = false;
					recaptureMouse = true;
				}
				else
				{
					// Releasing capture raises LostMouseCapture while monitoringMouse is still
					// set, which ends editing. The press is marked handled so the text box does
					// not act on it.
					Mouse.Capture(null);
					e.Handled = true;
				}
			}
		}
	}
}
