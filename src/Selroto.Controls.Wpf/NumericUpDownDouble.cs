/*
 * Double version of the numeric spin control. It parses text with the control's culture in any
 * number style and falls back to Calculator.TryCalculate, and it renders with the same culture.
 * Alt scales LargeChange by 10, Ctrl by 0.1 and Ctrl+Shift by 0.01, and the range defaults to all
 * doubles.
 */
using System.Globalization;
using System.Windows;
using Selroto.Utilities.General;

namespace Selroto.Controls.Wpf
{
    public class NumericUpDownDouble : NumericUpDownControl<double>
    {
        #region Constants

        private const double NoMultiplier = 1.0;
        private const double AltMultiplier = 10.0;
        private const double ControlMultiplier = 0.1;
        private const double ControlShiftMultiplier = 0.01;

        #endregion

        static NumericUpDownDouble()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (NumericUpDownDouble),
                                                     new FrameworkPropertyMetadata(typeof (NumericUpDownDouble)));
            // Defaults to the full double range. Infinities compare beyond it and are clamped to
            // double.MaxValue or double.MinValue; NaN compares below every number in CompareTo, so
            // it is clamped to Minimum.
            DefaultValueProperty.OverrideMetadata(typeof (NumericUpDownDouble), new FrameworkPropertyMetadata(0.0));
            MaximumProperty.OverrideMetadata(typeof (NumericUpDownDouble), new FrameworkPropertyMetadata(double.MaxValue));
            MinimumProperty.OverrideMetadata(typeof (NumericUpDownDouble), new FrameworkPropertyMetadata(double.MinValue));
        }

        public NumericUpDownDouble()
        {
        }

        #region Protected properties and methods

        /// <summary>
        /// The culture-aware parse comes first, and NumberStyles.Any lets it accept currency
        /// symbols, group separators and exponents; only text it rejects goes to the fallback.
        /// </summary>
        protected override bool TextToValue(out double value)
        {
            return (double.TryParse(Text,
                                    NumberStyles.Any,
                                    CultureInfo.NumberFormat,
                                    out value) ||
                    Calculator.TryCalculate(Text, out value));
        }

        protected override string ValueToText()
        {
            return Value.ToString(CultureInfo.NumberFormat);
        }

        /// <summary>
        /// Example: with LargeChange 1, Ctrl steps by 0.1 and Ctrl+Shift by 0.01.
        /// </summary>
        protected override double GetNoMultiplier()
        {
            return NoMultiplier;
        }

        protected override double GetAltMultiplier()
        {
            return AltMultiplier;
        }

        protected override double GetControlMultiplier()
        {
            return ControlMultiplier;
        }

        protected override double GetControlShiftMultiplier()
        {
            return ControlShiftMultiplier;
        }

        protected override double Multiply(double left, double right)
        {
            return left * right;
        }

        protected override double Add(double left, double right)
        {
            return left + right;
        }

        protected override double Subtract(double left, double right)
        {
            return left - right;
        }

        #endregion
    }
}
