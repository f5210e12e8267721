/*
 * Abstract numeric spin control over any comparable type, with the arithmetic, step multipliers
 * and text conversion supplied by subclasses. Value and Text are kept in step both ways. A Value
 * change is clamped to Minimum and Maximum, re-renders Text and raises ValueChanged. A Text change
 * is parsed back into Value, or on failure the text is restored from Value. The
 * synchingValueAndText flag keeps the two paths from re-entering each other. Values move through
 * the class-wide Increase and Decrease commands or by dragging sideways over the PART_Text
 * element; each step is LargeChange times a multiplier chosen from the modifier keys held.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Selroto.Controls.Wpf
{
    /// <summary>
    /// Dragging works with any UIElement here; the Return handling also needs the part to be a
    /// TextBox whose Text property is bound.
    /// </summary>
    [TemplatePart(Name = "PART_Text", Type = typeof (UIElement))]
    public abstract class NumericUpDownControl<T> : Control
        where T : IComparable<T>
    {
        /// <summary>
        /// The default is the current culture when this closed generic type is initialized, and
        /// that one object is shared by every instance that does not set its own.
        /// </summary>
        public static readonly DependencyProperty CultureInfoProperty = DependencyProperty.Register(
            "CultureInfo",
            typeof (CultureInfo),
            typeof (NumericUpDownControl<T>),
            new UIPropertyMetadata(CultureInfo.CurrentCulture, OnCultureInfoChanged));

        /// <summary>
        /// The base defaults are default(T), zero for numeric types, which would clamp every value
        /// to zero; the subclasses override them with their type's full range.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(
                "Maximum",
                typeof(T),
                typeof(NumericUpDownControl<T>),
                new PropertyMetadata(default(T), OnMaximumPropertyChanged));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(
                "Minimum",
                typeof(T),
                typeof(NumericUpDownControl<T>),
                new PropertyMetadata(default(T), OnMinimumPropertyChanged));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(T),
                typeof(NumericUpDownControl<T>),
                new PropertyMetadata(default(T), OnValuePropertyChanged));

        /// <summary>
        /// Shown application-wide while the template part holds mouse capture.
        /// </summary>
        public static readonly DependencyProperty CursorForDragModeProperty =
                DependencyProperty.Register(
                    "CursorForDragMode",
                    typeof (Cursor),
                    typeof (NumericUpDownControl<T>),
                    new UIPropertyMetadata(Cursors.SizeWE));

        /// <summary>
        /// Every change, including the control's own, runs ParseText and raises TextChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
                DependencyProperty.Register(
                    "Text",
                    typeof (string),
                    typeof (NumericUpDownControl<T>),
                    new UIPropertyMetadata(string.Empty, OnTextChanged));

        public static readonly RoutedEvent TextChangedEvent =
            EventManager.RegisterRoutedEvent(
                "TextChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(NumericUpDownControl<T>));

        /// <summary>
        /// Base step for commands and dragging. Its default(T) is zero and neither subclass
        /// overrides it, so nothing moves until it is set.
        /// </summary>
        public static readonly DependencyProperty LargeChangeProperty =
                DependencyProperty.Register(
                    "LargeChange",
                    typeof (T),
                    typeof (NumericUpDownControl<T>),
                    new UIPropertyMetadata(default(T)));

        public static readonly DependencyProperty DefaultValueProperty =
                DependencyProperty.Register(
                    "DefaultValue",
                    typeof (T),
                    typeof (NumericUpDownControl<T>),
                    new UIPropertyMetadata(default(T)));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent(
                "ValueChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<T>),
                typeof(NumericUpDownControl<T>));

        /// <summary>
        /// Template part currently wired to the drag and key handlers; it is replaced and wired
        /// again on each template application.
        /// </summary>
        private UIElement textBox;
        /// <summary>
        /// Pointer position, relative to the part, at the last drag step that was applied.
        /// </summary>
        private Point previousPosition;
        /// <summary>
        /// Guard shared by OnValueChanged and ParseText. While it is set, a Text or Value write
        /// made during a sync does not start the other direction again.
        /// </summary>
        private bool synchingValueAndText;

        /// <summary>
        /// Arithmetic the generic base cannot express on T, implemented by each subclass for its
        /// numeric type.
        /// </summary>
        protected abstract T Add(T left, T right);

        protected abstract T Subtract(T left, T right);

        protected abstract T Multiply(T left, T right);

        /// <summary>
        /// Step multipliers for no modifier, Alt, Ctrl and Ctrl+Shift, picked by GetMultiplier.
        /// </summary>
        protected abstract T GetNoMultiplier();

        protected abstract T GetAltMultiplier();

        protected abstract T GetControlMultiplier();

        protected abstract T GetControlShiftMultiplier();

        /// <summary>
        /// Parses the current Text and returns false when it cannot; ValueToText renders the
        /// current Value. Both read the control's properties instead of taking arguments.
        /// </summary>
        protected abstract bool TextToValue(out T value);

        protected abstract string ValueToText();

        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<T> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Each closed generic type has its own pair, bound to the class handlers in the static
        /// constructor.
        /// </summary>
        public static ICommand IncreaseCommand { get; private set; }

        public static ICommand DecreaseCommand { get; private set; }

        public CultureInfo CultureInfo
        {
            get { return (CultureInfo) GetValue(CultureInfoProperty); }
            set { SetValue(CultureInfoProperty, value); }
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public T DefaultValue
        {
            get { return (T) GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public Cursor CursorForDragMode
        {
            get { return (Cursor) GetValue(CursorForDragModeProperty); }
            set { SetValue(CursorForDragModeProperty, value); }
        }

        public string Error
        {
            get { return string.Empty; }
        }

        public T Value
        {
            get { return (T) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum
        {
            get { return (T) GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T) GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public T LargeChange
        {
            get { return (T) GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }

        public NumericUpDownControl()
        {
        }

        static NumericUpDownControl()
        {
            // These static commands and class bindings are created once per closed generic type.
            IncreaseCommand = new RoutedCommand("IncreaseCommand", typeof (NumericUpDownControl<T>));
            CommandManager.RegisterClassCommandBinding(
                typeof (NumericUpDownControl<T>),
                new CommandBinding(IncreaseCommand, OnIncreaseCommand));
            DecreaseCommand = new RoutedCommand("DecreaseCommand", typeof (NumericUpDownControl<T>));
            CommandManager.RegisterClassCommandBinding(
                typeof (NumericUpDownControl<T>),
                new CommandBinding(DecreaseCommand, OnDecreaseCommand));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Unhooks the previous part first, so a new template does not leave handlers on an old
            // element or add them twice to a reused one.
            if (textBox != null)
            {
                textBox.PreviewMouseLeftButtonDown -= TextBox_PreviewMouseLeftButtonDown;
                textBox.PreviewMouseLeftButtonUp -= TextBox_PreviewMouseLeftButtonUp;
                textBox.PreviewMouseMove -= TextBox_PreviewMouseMove;
                textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
                textBox.IsMouseCapturedChanged -= TextBox_IsMouseCapturedChanged;
            }

            // If the part is missing or not a UIElement, textBox stays null and no handlers are
            // attached.
            textBox = Template.FindName("PART_Text", this) as UIElement;
            if (textBox != null)
            {
                textBox.PreviewMouseLeftButtonDown += TextBox_PreviewMouseLeftButtonDown;
                textBox.PreviewMouseLeftButtonUp += TextBox_PreviewMouseLeftButtonUp;
                textBox.PreviewMouseMove += TextBox_PreviewMouseMove;
                textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
                textBox.IsMouseCapturedChanged += TextBox_IsMouseCapturedChanged;
            }
        }

        /// <summary>
        /// Alt takes precedence over everything, and Ctrl+Shift over Ctrl alone; Shift alone or no
        /// modifier gives GetNoMultiplier. For NumericUpDownDouble with Ctrl+Shift held, a
        /// LargeChange of 1 steps by 0.01.
        /// </summary>
        protected static T GetMultiplier(NumericUpDownControl<T> control)
        {
            T multiplier = control.GetNoMultiplier();
            if (ModifierKeys.Alt == (Keyboard.Modifiers & ModifierKeys.Alt))
            {
                multiplier = control.GetAltMultiplier();
            }
            else if ((ModifierKeys.Control | ModifierKeys.Shift) == (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)))
            {
                multiplier = control.GetControlShiftMultiplier();
            }
            else if (ModifierKeys.Control == (Keyboard.Modifiers & ModifierKeys.Control))
            {
                multiplier = control.GetControlMultiplier();
            }
            return multiplier;
        }

        /// <summary>
        /// Command and drag changes pass through here, so they are clamped before reaching Value.
        /// </summary>
        protected static void ChangeValue(NumericUpDownControl<T> control, T newValue)
        {
            T value = control.ClampValue(newValue);
            control.Value = value;
        }

        /// <summary>
        /// Example with Minimum 0 and Maximum 10: -3 gives 0, 12 gives 10 and 7 stays 7.
        /// </summary>
        protected virtual T ClampValue(T value)
        {
            if (value.CompareTo(Minimum) < 0)
            {
                return Minimum;
            }
            if (value.CompareTo(Maximum) > 0)
            {
                return Maximum;
            }
            return value;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            Key key = e.Key;
            if (key == Key.Return)
            {
                // Pushes the part's current text to its binding source now, since a TextBox Text
                // binding by default updates only when focus leaves. This tunneling override runs
                // before the part's own PreviewKeyDown handler.
                BindingExpression bindingExpression = BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty);
                bindingExpression.UpdateSource();
            }
        }

        protected virtual void OnValueChanged(T oldValue, T newValue)
        {
            // A Value write made during a sync is not processed again.
            if (synchingValueAndText)
            {
                // Break potential recursion
                return;
            }

            synchingValueAndText = true;

            // Values set directly, for example from a binding, are clamped here too. Writing the
            // clamped value back re-enters this method, which returns early because of the guard.
            T clampedValue = ClampValue(newValue);
            if (clampedValue.CompareTo(newValue) != 0)
            {
                Value = clampedValue;
                newValue = clampedValue;
            }

            // Rendered under the guard, so the OnTextChanged this causes does not parse the text
            // back.
            Text = ValueToText();

            synchingValueAndText = false;

            // Reports the clamped value after the guard is cleared, so one change raises one event
            // even when clamping rewrote Value.
            var arg = new RoutedPropertyChangedEventArgs<T>(oldValue, newValue) {RoutedEvent = ValueChangedEvent};

            RaiseEvent(arg);
        }

        protected virtual void OnMaximumChanged(T oldValue, T newValue)
        {
            Maximum = newValue;
        }

        protected virtual void OnMinimumChanged(T oldValue, T newValue)
        {
            Minimum = newValue;
        }

        private static void OnCultureInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NumericUpDownControl<T>;
            if (control != null)
            {
                // Re-renders in the new culture; the write goes through OnTextChanged and
                // ParseText like any other text change.
                control.Text = control.ValueToText();
            }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NumericUpDownControl<T>;
            if (control != null)
            {
                // Raised for every text change, even when ParseText returned early or reverted the
                // text.
                control.ParseText();
                control.RaiseEvent(new RoutedEventArgs(TextChangedEvent, control));
            }
        }

        private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as NumericUpDownControl<T>;
            if (control != null)
            {
                // Example: Value 5, LargeChange 2 and Alt held on NumericUpDownInteger gives 5 - 2
                // × 10 = -15, which is then clamped.
                T newValue = control.Subtract(control.Value, control.Multiply(control.LargeChange, GetMultiplier(control)));
                ChangeValue(control, newValue);
            }
        }

        private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as NumericUpDownControl<T>;
            if (control != null)
            {
                T newValue = control.Add(control.Value, control.Multiply(control.LargeChange, GetMultiplier(control)));
                ChangeValue(control, newValue);
            }
        }

        private static void OnMinimumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NumericUpDownControl<T>;
            if (control != null)
            {
                control.OnMinimumChanged((T)e.OldValue, (T)e.NewValue);
            }
        }

        private static void OnMaximumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NumericUpDownControl<T>;
            if (control != null)
            {
                control.OnMaximumChanged((T)e.OldValue, (T)e.NewValue);
            }
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NumericUpDownControl<T>;
            if (control != null)
            {
                control.OnValueChanged((T)e.OldValue, (T)e.NewValue);
            }
        }

        /// <summary>
        /// Example with Minimum 0 and Maximum 10: the text "15" parses to 15, ChangeValue stores
        /// 10, and OnValueChanged rewrites the text to "10".
        /// </summary>
        private void ParseText()
        {
            if (synchingValueAndText)
            {
                // Break potential recursion
                return;
            }

            synchingValueAndText = true;

            T value;
            if (TextToValue(out value))
            {
                // The guard is cleared before ChangeValue so OnValueChanged runs in full and
                // re-renders the text in canonical form.
                synchingValueAndText = false;
                ChangeValue(this, value);
            }
            else
            {
                // Text that does not parse is replaced by the current Value, written under the
                // guard so this reverting write is not parsed again.
                Text = ValueToText();
            }

            synchingValueAndText = false;
        }

        private void TextBox_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Toggles instead of reading the new capture state: gaining capture shows
            // CursorForDragMode and losing it clears the override.
            Mouse.OverrideCursor = (Mouse.OverrideCursor != null ? null : CursorForDragMode);
        }

        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = sender as UIElement;
            // Pressing the button captures the mouse and starts drag mode; the event is not
            // handled, so the part still receives the click.
            previousPosition = e.GetPosition(element);
            if (!element.IsMouseCaptured)
            {
                element.CaptureMouse();
            }
        }

        private void TextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var element = sender as UIElement;
            if (element.IsMouseCaptured)
            {
                element.ReleaseMouseCapture();
                var textBox = element as TextBox;
                if (textBox != null)
                {
                    // Releasing after a press, whether or not a drag happened, selects the whole
                    // text.
                    textBox.SelectAll();
                }
            }
        }

        private void TextBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var element = sender as UIElement;
            if (element.IsMouseCaptured)
            {
                Point position = e.GetPosition(element);
                // Whole pixels moved since the last applied step; Math.Floor makes any leftward
                // move count as at least -1.
                double difference = Math.Floor(position.X - previousPosition.X);
                int delta = (int) difference;
                if (delta != 0)
                {
                    // Pixels become T so the subclass arithmetic can form delta × LargeChange ×
                    // multiplier; for example, 3 pixels right with LargeChange 1 and Ctrl held on
                    // NumericUpDownDouble adds 3 × 1 × 0.1.
                    object converted = Convert.ChangeType(delta, typeof (T));
                    T newValue = Add(Value, Multiply(Multiply((T) converted, LargeChange), GetMultiplier(this)));
                    // Updated only when a step is applied, so moves smaller than a pixel add up
                    // until they reach a whole pixel.
                    previousPosition = position;
                    ChangeValue(this, newValue);
                    Text = ValueToText();
                    var textBox = element as TextBox;
                    if (textBox != null)
                    {
                        // Keeps the caret at the end while the text is rewritten during the drag.
                        textBox.CaretIndex = textBox.Text.Length;
                    }
                }
                // Marking the preview handled while the mouse is captured also marks the paired
                // MouseMove handled for the part's ordinary handlers.
                e.Handled = true;
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Re-renders Text from Value after OnPreviewKeyDown has pushed the typed text,
                // selects all of it, and keeps the part from handling the key.
                Text = ValueToText();
                var textBox = this.textBox as TextBox;
                textBox.CaretIndex = 0;
                textBox.SelectAll();
                e.Handled = true;
            }
        }
    }
}
