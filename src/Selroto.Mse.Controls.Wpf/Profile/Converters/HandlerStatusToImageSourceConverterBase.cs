/*
 * Turns a running flag and a HandlerStatus into a status bitmap. Each subclass supplies only its
 * gray, green, yellow and red image names through four abstract properties. Convert picks one of
 * these names and resolves it to a URI through ProfileResourceLocator. ConvertBack is implemented
 * explicitly and throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Selroto.Mse.Handler.Model;

namespace Selroto.Mse.Controls.Wpf.Profile.Converters
{
    /// <summary>
    ///     Base (abstract) class for converting a boolean + HandlerStatus value pair into a Media ImageSource.
    /// </summary>
    public abstract class HandlerStatusToImageSourceConverterBase : IMultiValueConverter
    {

        public virtual object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or non-bool first value counts as not running. A non-status second value
            // counts as Uninitialized. So unset bindings show the gray image instead of throwing.
            var runningStatus = values[0] is bool && (bool)values[0];
            var handlerStatus = values[1] is HandlerStatus ? (HandlerStatus)values[1] : HandlerStatus.Uninitialized;

            string imageResource;
            if (runningStatus)
            {
                // For example, running with Connecting picks ImageYellow. Running with any status
                // outside the four named cases falls to ImageRed.
                switch (handlerStatus)
                {
                    case HandlerStatus.Caching:
                    case HandlerStatus.Connecting:
                        imageResource = ImageYellow;
                        break;
                    case HandlerStatus.Good:
                        imageResource = ImageGreen;
                        break;
                    case HandlerStatus.Uninitialized:
                        imageResource = ImageGray;
                        break;
                    default:
                        imageResource = ImageRed;
                        break;
                }
            }
            else
            {
                // When not running, every status except Uninitialized shows red. For example,
                // stopped but Good still gives ImageRed.
                imageResource = handlerStatus == HandlerStatus.Uninitialized ? ImageGray : ImageRed;
            }
            // A new BitmapImage is built on every conversion.
            return new BitmapImage(ProfileResourceLocator.GetImageResourceUri(imageResource));
        }

        /// <summary>
        /// ConvertBack method is not implemented.
        /// </summary>
        /// <exception cref="NotImplementedException">This method is never implemented. It throws upon use.</exception>
        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public abstract string ImageGray { get; }
        
        public abstract string ImageGreen { get; }

        public abstract string ImageYellow { get; }

        public abstract string ImageRed { get;  }
    }
}
