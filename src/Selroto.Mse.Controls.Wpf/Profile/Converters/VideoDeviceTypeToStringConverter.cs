using System;
using System.Globalization;
using System.Windows.Data;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Converters
{
    /// <summary>
    /// Converts a <see cref="VideoDeviceType"/> value to string and vice versa.
    /// </summary>
    public class VideoDeviceTypeToStringConverter : IValueConverter
    {
        /// <summary>
        /// ConvertBack matches these exact strings, so changing display text also changes what
        /// parses back.
        /// </summary>
        private const string VizVideo = "Viz Engine";
        private const string Mvcp     = "MVCP compatible";
        private const string DummyServer = "Dummy Server";

        /// <summary>
        /// Converts the supplied<see cref="VideoDeviceType"/> object to a matching string object.
        /// </summary>
        /// <exception cref="ArgumentException">Thrown if the value isn't a <see cref="VideoDeviceType"/>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">out of range <see cref="VideoDeviceType"/> were seen.</exception>
        /// <returns><see cref="string"/></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // Null maps to null, but a value of any other type throws instead of returning null.
            if (!(value is VideoDeviceType)) { throw new ArgumentException("VideoDeviceTypeToStringConverter can only convert VideoDeviceType objects, not " + value.GetType()); }
            var type = (VideoDeviceType)value;
            switch (type)
            {
                case VideoDeviceType.VizVideo:
                    return VizVideo;
                case VideoDeviceType.MvcpServer:
                    return Mvcp;
                case VideoDeviceType.DummyServer:
                    return DummyServer;
                default:
                    // An enum value not listed here throws, so each new VideoDeviceType needs a
                    // case here and one in ConvertBack.
                    throw new ArgumentOutOfRangeException("value");
            }

        }

        /// <summary>
        /// Converts the supplied <see cref="string"/> object to a matching <see cref="VideoDeviceType"/> object.
        /// </summary>
        /// <exception cref="ArgumentException">Thrown if the value isn't a string.</exception>
        /// <exception cref="ArgumentOutOfRangeException">out of range <see cref="VideoDeviceType"/> were seen.</exception>
        /// <returns><see cref="VideoDeviceType"/></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null fails this check too and throws. The message names the wrong type, but the
            // check is for string.
            if (!(value is string)) { throw new ArgumentException("VideoDeviceTypeToStringConverter can only convert VideoDeviceType objects"); }
            switch ((string)value)
            {
                case VizVideo:
                    return VideoDeviceType.VizVideo;
                case Mvcp:
                    return VideoDeviceType.MvcpServer;
                case DummyServer:
                    return VideoDeviceType.DummyServer;
                default:
                    // Matching is exact and case-sensitive; any other string throws.
                    throw new ArgumentOutOfRangeException("value");
            }
        }
    }
}
