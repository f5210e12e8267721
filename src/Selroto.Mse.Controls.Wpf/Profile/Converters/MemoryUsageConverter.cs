/*
 * Turns a memory usage value into either a bar brush or a visibility, chosen by the binding's
 * target type. Both paths share GetPercentValue, which caps the value at 100 and maps
 * unconvertible input to -1. A value of -1 then gives a light gray brush and Collapsed. Any other
 * target type gets null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Selroto.Mse.Controls.Wpf.Profile.Converters
{
    /// <summary>
    /// Used to convert a memory consumption integer value to
    /// a gradient brush or a visibility property.
    /// </summary>
    public class MemoryUsageConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var intValue = GetPercentValue(value);

            if (targetType.Equals(typeof(Brush)))
            {
                return PercentToBrush(intValue);
            }
            if (targetType.Equals(typeof(Visibility)))
            {
                return PercentToVisibility(intValue);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
           throw new NotImplementedException();
        }

        private static int GetPercentValue(object value)
        {
            int intValue;
            try
            {
                // Any IConvertible works here, including strings and doubles. Null converts to 0,
                // while text that cannot be parsed throws and is caught below.
                intValue = System.Convert.ToInt32(value);
                // Only the upper bound is clamped. Values below 0 pass through, and any negative
                // number is treated like the -1 failure marker downstream.
                if (intValue > 100) { intValue = 100; }
            }
            catch (Exception)
            { intValue = -1; }

            return intValue;
        }

        private static Brush PercentToBrush(int intValue)
        {
            if (intValue < 0)
            {
                return new SolidColorBrush(Color.FromRgb(220, 220, 220));
            }
            // The gradient axis spans only 0.002 around the percentage, so the brush has a nearly
            // hard edge. With 40, red fills x below about 0.399 and green fills x above 0.401, and
            // Pad carries each end colour outward.
            double transitionPoint = intValue / 100d;
            return new LinearGradientBrush
            {
                StartPoint = new Point(transitionPoint - (0.001), 0.5),
                EndPoint = new Point(transitionPoint + (0.001), 0.5),
                SpreadMethod = GradientSpreadMethod.Pad,
                GradientStops = { new GradientStop(Color.FromRgb(180, 20, 20), 0d),
                    new GradientStop(Color.FromRgb(20, 180, 20), 1d) }
            };
        }

        private static Visibility PercentToVisibility(int intValue)
        {
            // Zero is still visible. Only negative values, which include unconvertible input,
            // collapse the element.
            if (intValue >= 0)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }
  
}
