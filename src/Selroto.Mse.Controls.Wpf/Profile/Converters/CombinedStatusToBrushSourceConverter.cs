using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Selroto.Mse.Handler.Model;

namespace Selroto.Mse.Controls.Wpf.Profile.Converters
{
    /// <summary>
    ///     Class that provides the logic for converting a boolean + HandlerStatus value pair into
    ///     a brush used for the status indicator of a MVCP channel.
    /// </summary>
    public class CombinedStatusToBrushSourceConverter : DependencyObject, IMultiValueConverter
    {
        /// <summary>
        /// Each instance holds its own brushes and returns the same brush objects on every call.
        /// </summary>
        private readonly Brush yellowBrush = new SolidColorBrush(Colors.Yellow);
        private readonly Brush greenBrush = new SolidColorBrush(Colors.Green);
        private readonly Brush grayBrush = new SolidColorBrush(Colors.Gray);
        private readonly Brush redBrush = new SolidColorBrush(Colors.Red);

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] is checked for UnsetValue and values[1] must be a HandlerStatus;
            // otherwise no brush is returned.
            if (values[0] == DependencyProperty.UnsetValue || !(values[1] is HandlerStatus)) { return null; }
            var runningStatus = (bool)values[0];
            var handlerStatus = (HandlerStatus)values[1];

            Brush brushResult = null;
            if (runningStatus)
            {
                // While running, a status not listed here leaves the result null, so nothing is
                // painted. This differs from the image converters, which use red.
                switch (handlerStatus)
                {
                    case HandlerStatus.Caching:
                        brushResult = yellowBrush;
                        break;
                    case HandlerStatus.Connecting:
                        brushResult = yellowBrush;
                        break;
                    case HandlerStatus.Good:
                        brushResult = greenBrush;
                        break;
                    case HandlerStatus.Uninitialized:
                        brushResult = grayBrush;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // When not running, only Unknown stays gray; every other status is red.
                brushResult = handlerStatus == HandlerStatus.Uninitialized ? grayBrush : redBrush;
            }
            return brushResult;
        }

        /// <summary>
        /// ConvertBack method is not implemented.
        /// </summary>
        /// <exception cref="NotImplementedException">This method is never implemented. It throws upon use.</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
