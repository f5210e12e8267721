/*
 * Int version of the numeric spin control. It parses and renders with the control's culture, steps
 * LargeChange by 10 when Alt is held and by 1 otherwise, and defaults its range to all int values.
 */
using System.Globalization;
using System.Windows;

namespace Selroto.Controls.Wpf
{
    public class NumericUpDownInteger : NumericUpDownControl<int>
    {
        #region Constants

        private const int NoMultiplier = 1;
        private const int AltMultiplier = 10;
        /// <summary>
        /// Ctrl and Ctrl+Shift give the same step as no modifier, so only Alt changes the step size
        /// here.
        /// </summary>
        private const int ControlMultiplier = 1;
        private const int ControlShiftMultiplier = 1;

        #endregion

        static NumericUpDownInteger()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (NumericUpDownInteger),
                                                     new FrameworkPropertyMetadata(typeof (NumericUpDownInteger)));
            DefaultValueProperty.OverrideMetadata(typeof (NumericUpDownInteger), new FrameworkPropertyMetadata(0));
            MaximumProperty.OverrideMetadata(typeof(NumericUpDownInteger), new FrameworkPropertyMetadata(int.MaxValue));
            MinimumProperty.OverrideMetadata(typeof(NumericUpDownInteger), new FrameworkPropertyMetadata(int.MinValue));
        }

        public NumericUpDownInteger()
        {
        }

        #region Protected properties and methods

        /// <summary>
        /// NumberStyles.Any lets int.TryParse accept group separators, currency symbols and a
        /// decimal point. Text with nonzero fractional digits, such as "2.5", still fails, and the
        /// text is then restored from Value.
        /// </summary>
        protected override bool TextToValue(out int value)
        {
            return (int.TryParse(Text,
                                 NumberStyles.Any,
                                 CultureInfo.NumberFormat,
                                 out value));
        }

        protected override string ValueToText()
        {
            return Value.ToString(CultureInfo.NumberFormat);
        }

        protected override int GetNoMultiplier()
        {
            return NoMultiplier;
        }

        protected override int GetAltMultiplier()
        {
            return AltMultiplier;
        }

        protected override int GetControlMultiplier()
        {
            return ControlMultiplier;
        }

        protected override int GetControlShiftMultiplier()
        {
            return ControlShiftMultiplier;
        }

        /// <summary>
        /// Example: LargeChange 5 with Alt held gives 5 × 10 = 50 per command; clamping to Minimum
        /// and Maximum comes only after this arithmetic.
        /// </summary>
        protected override int Multiply(int left, int right)
        {
            return left * right;
        }

        protected override int Add(int left, int right)
        {
            return left + right;
        }

        protected override int Subtract(int left, int right)
        {
            return left - right;
        }

        #endregion
    }
}
