/*
 * Edits a double through a text box. Typed text is parsed by a pluggable IValuePresenter<double>.
 * It is committed to the Value dependency property on Return, on losing focus, or at once when the
 * text changes while the box is not focused. Value is coerced into the MinValue to MaxValue range,
 * and each change raises the bubbling ValueChanged routed event and writes the formatted value
 * back into Text. The dirty flag records edits that wait for a commit, and the synchronizing and
 * reformatting flags mark text writes made by the control itself so OnTextChanged does not treat
 * them as edits. Return also sends keyboard focus back to the element that held it before this
 * box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selroto.Controls.Wpf
{
    /// <summary>
    /// Text box for entering decimal values.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        /// <summary>
        /// Handler signature for ValueChanged; the args carry the previous value and the new,
        /// already coerced value.
        /// </summary>
        public delegate void ValueChangedEventHandler(
            object sender,
            ValueChangedEventArgs e);

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent(
                PropertyNameValueChanged,
                RoutingStrategy.Bubble,
                typeof(ValueChangedEventHandler),
                typeof(NumericTextBox));

        /// <summary>
        /// Default is 0.0. Every set passes through CoerceValue first, so the stored value and the
        /// one reported to FirstChanceOnValueChanged are already clamped; with the default bounds
        /// of double.MinValue and double.MaxValue no finite value is clipped.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                PropertyNameValue,
                typeof(double),
                typeof(NumericTextBox),
                new FrameworkPropertyMetadata(
                    0.0,
                    FirstChanceOnValueChanged,
                    CoerceValue));

        /// <summary>
        /// Changing either bound re-coerces Value in its changed callback, and the bound itself is
        /// coerced so it cannot cross the other one.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register(
                PropertyNameMinValue,
                typeof(double),
                typeof(NumericTextBox),
                new PropertyMetadata(
                    double.MinValue,
                    FirstChanceOnMinValueChanged,
                    CoerceMinValue));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register(
                PropertyNameMaxValue,
                typeof(double),
                typeof(NumericTextBox),
                new PropertyMetadata(
                    double.MaxValue,
                    FirstChanceOnMaxValueChanged,
                    CoerceMaxValue));

        /// <summary>
        /// Shared by every instance until SetPresentation supplies another; it formats and parses
        /// with the current culture's number format.
        /// </summary>
        public static readonly IValuePresenter<double> DefaultPresenter =
            new DefaultValuePresenter();

        private const string PropertyNameValueChanged = "ValueChanged";
        private const string PropertyNameValue = "Value";
        private const string PropertyNameMinValue = "MinValue";
        private const string PropertyNameMaxValue = "MaxValue";

        /// <summary>
        /// Converts Value to Text and back; SetPresentation rejects null, so this is set for the
        /// life of the instance.
        /// </summary>
        private IValuePresenter<double> presenter;

        /// <summary>
        /// Element that had keyboard focus just before this box got it, used by ReturnFocus; null
        /// when no element had focus.
        /// </summary>
        private IInputElement previousKeyboardFocusHolder;
        /// <summary>
        /// Set when Text changed through editing or an outside write and has not been parsed yet;
        /// EnsureTextIsValidAndUpdateValue does nothing while it is false.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// True while the control writes Text or Value itself; it stops OnTextChanged from marking
        /// the box dirty and stops OnValueChanged from rewriting Text a second time.
        /// </summary>
        private bool synchronizing;
        /// <summary>
        /// True only while a parsed value is written back in the presenter's format.
        /// </summary>
        private bool reformatting;

        public event ValueChangedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        static NumericTextBox()
        {
            // Adjust property value overrides.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(NumericTextBox),
                new FrameworkPropertyMetadata(
                    typeof(NumericTextBox)));
        }

        public NumericTextBox()
        {
            // Renders the initial Value (0.0) so the box does not start empty; the write is made
            // under the synchronizing flag, so it does not count as an edit.
            SetPresentation(DefaultPresenter);
        }

        /// <summary>
        /// Replaces the presenter and re-renders the current Value with it at once, overwriting any
        /// typed text that was not yet committed.
        /// </summary>
        public void SetPresentation(IValuePresenter<double> presenter)
        {
            if (presenter == null)
                throw (new ArgumentNullException("presenter"));

            this.presenter = presenter;

            synchronizing = true;
            Text = presenter.Format(Value);
            synchronizing = false;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            // Recorded on every focus gain, so Return always goes back to the element used most
            // recently before this one.
            previousKeyboardFocusHolder = e.OldFocus;
        }

        /// <summary>
        /// Handles lost focus events.
        /// </summary>
        /// <param name="e">Event arguments for the lost focus event.</param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            // Commits typed text whenever the box loses focus.
            EnsureTextIsValidAndUpdateValue();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            var key = e.Key;
            switch (key)
            {
                case Key.Return:
                    // The value is committed before focus moves, so the lost-focus commit that
                    // follows finds dirty cleared and does nothing.
                    e.Handled = true;
                    EnsureTextIsValidAndUpdateValue();
                    ReturnFocus();
                    break;

                default:
                    break;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // Writes made by the control itself are not edits.
            if (reformatting || synchronizing)
                return;

            dirty = true;

            // While focused, edits pile up until Return or loss of focus. When not focused, for
            // example when Text is set from code or a binding, the text is committed at once.
            if (IsFocused)
                return;

            EnsureTextIsValidAndUpdateValue();
        }

        /// <summary>
        /// Raises ValueChanged first, then mirrors the new value into Text, unless the change came
        /// from EnsureTextIsValidAndUpdateValue, which sets Text itself.
        /// </summary>
        protected virtual void OnValueChanged(ValueChangedEventArgs e)
        {
            RaiseEvent(e);

            if (synchronizing)
                return;

            synchronizing = true;
            Text = presenter.Format(e.NewValue);
            synchronizing = false;
        }

        /// <summary>
        /// WPF calls this only when the effective value really changes, so a set that coerces to
        /// the current value raises no ValueChanged.
        /// </summary>
        private static void FirstChanceOnValueChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var numericTextBox = d as NumericTextBox;
            if (numericTextBox == null)
                return;

            numericTextBox.OnValueChanged(
                new ValueChangedEventArgs(
                    (double)e.OldValue,
                    (double)e.NewValue,
                    ValueChangedEvent,
                    numericTextBox));
        }

        private static void FirstChanceOnMinValueChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var numericTextBox = d as NumericTextBox;
            if (numericTextBox == null)
                return;

            // A moved bound can leave Value out of range, so coercion runs again. For example,
            // Value 50 with MinValue raised to 60 becomes 60 and raises ValueChanged. Coercion
            // starts from the last value set, so lowering MinValue back to 0 restores 50.
            numericTextBox.CoerceValue(ValueProperty);
        }

        private static void FirstChanceOnMaxValueChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var numericTextBox = d as NumericTextBox;
            if (numericTextBox == null)
                return;

            // Same re-coercion as for MinValue, for the upper bound.
            numericTextBox.CoerceValue(ValueProperty);
        }

        /// <summary>
        /// Example with range 0 to 100: 150 gives 100, -5 gives 0 and 42 stays 42. NaN fails both
        /// comparisons and passes through unchanged.
        /// </summary>
        private static object CoerceValue(
            DependencyObject d,
            object value)
        {
            var numericTextBox = d as NumericTextBox;
            if (numericTextBox == null)
                return value;

            var coercedValue = (double)value;

            if (coercedValue < numericTextBox.MinValue)
                coercedValue = numericTextBox.MinValue;

            if (coercedValue > numericTextBox.MaxValue)
                coercedValue = numericTextBox.MaxValue;

            return coercedValue;
        }

        /// <summary>
        /// Keeps MinValue from going above the current MaxValue; for example, MinValue 200 with
        /// MaxValue 100 is stored as 100.
        /// </summary>
        private static object CoerceMinValue(
            DependencyObject d,
            object value)
        {
            var numericTextBox = d as NumericTextBox;
            if (numericTextBox == null)
                return value;

            var coercedValue = (double)value;

            if (coercedValue > numericTextBox.MaxValue)
                coercedValue = numericTextBox.MaxValue;

            return coercedValue;
        }

        /// <summary>
        /// MaxValue below the current MinValue is raised to MinValue.
        /// </summary>
        private static object CoerceMaxValue(
            DependencyObject d,
            object value)
        {
            var numericTextBox = d as NumericTextBox;
            if (numericTextBox == null)
                return value;

            var coercedValue = (double)value;

            if (coercedValue < numericTextBox.MinValue)
                coercedValue = numericTextBox.MinValue;

            return coercedValue;
        }

        /// <summary>
        /// Returns focus to the UI element that had it before the edit mode was entered.
        /// </summary>
        private void ReturnFocus()
        {
            // Without a recorded element, focus stays in this box.
            if (previousKeyboardFocusHolder == null)
                return;

            previousKeyboardFocusHolder.Focus();
        }

        /// <summary>
        /// Ensures the value currently received in the text of this text box is valid.
        /// </summary>
        private void EnsureTextIsValidAndUpdateValue()
        {
            // Only text changed since the last commit is parsed, so repeated Return presses or
            // focus changes do not raise events again.
            if (!dirty)
                return;

            dirty = false;

            // Every Text and Value write below belongs to the control, so OnTextChanged ignores
            // them and OnValueChanged leaves Text alone.
            synchronizing = true;
            double result;
            var textIsValid = presenter.TryParse(Text, out result);
            if (!textIsValid)
            {
                // Text that does not parse is thrown away by restoring the committed value; for
                // example, "abc" with Value 5 becomes "5".
                Text = presenter.Format(Value);
            }
            else
            {
                reformatting = true;
                Text = presenter.Format(result);
                reformatting = false;

                Value = result;
                // Coercion may store a different number. With MaxValue 100, typing 150 stores 100,
                // so the text is rewritten to match. This check also covers the case where the
                // coerced value equals the old Value, when no change callback runs at all.
                if (Value != result)
                    Text = presenter.Format(Value);
            }
            synchronizing = false;
        }

        /// <summary>
        /// Converts with the current culture: Parse throws on bad input, while TryParse returns
        /// false.
        /// </summary>
        private class DefaultValuePresenter :
            IValuePresenter<double>
        {
            public double Parse(string s)
            {
                return (double.Parse(s));
            }

            public string Format(double value)
            {
                return (value.ToString());
            }

            public bool TryParse(string s, out double result)
            {
                return double.TryParse(s, out result);
            }
        }

        /// <summary>
        /// Carries the previous and new Value. The two-argument constructor leaves RoutedEvent
        /// unset, so that must be assigned before the args are raised.
        /// </summary>
        public class ValueChangedEventArgs : RoutedEventArgs
        {
            private readonly double oldValue;
            private readonly double newValue;

            public ValueChangedEventArgs(double oldValue, double newValue)
            {
                this.oldValue = oldValue;
                this.newValue = newValue;
            }

            public ValueChangedEventArgs(
                double oldValue,
                double newValue,
                RoutedEvent routedEvent) :
                    base(routedEvent)
            {
                this.oldValue = oldValue;
                this.newValue = newValue;
            }

            public ValueChangedEventArgs(
                double oldValue,
                double newValue,
                RoutedEvent routedEvent,
                object source) :
                    base(
                        routedEvent,
                        source)
            {
                this.oldValue = oldValue;
                this.newValue = newValue;
            }

            public double OldValue
            {
                get { return (oldValue); }
            }

            public double NewValue
            {
                get { return (newValue); }
            }
        }
    }
}
