/*
 * Maps a HandlerStatus to a brush for status display: Good gives GreenBrush, Caching and
 * Connecting give RedBrush, Uninitialized gives GrayBrush, and any other value gives null. The
 * three brushes are dependency properties, so XAML can set or bind them on each converter
 * instance. Unset, they fall back to the solid green, red and gray defaults registered in
 * metadata. Converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Selroto.Mse.Handler.Model;

namespace Selroto.Mse.Controls.Wpf.Profile.Converters
{
    /// <summary>
    /// Converts a HandlerStatus value into one of the configured brushes.
    /// </summary>
    public class EnumToBrushSourceConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Brush that shall be used as green brush
        /// </summary>
        public static readonly DependencyProperty GreenBrushProperty = 
            DependencyProperty.Register("GreenBrush", typeof(Brush), typeof(EnumToBrushSourceConverter), 
                                        new PropertyMetadata(new SolidColorBrush(Colors.Green)));

        /// <summary>
        /// Brush that shall be used as red brush
        /// </summary>
        public static readonly DependencyProperty RedBrushProperty = 
            DependencyProperty.Register("RedBrush", typeof(Brush), typeof(EnumToBrushSourceConverter), 
                                        new PropertyMetadata(new SolidColorBrush(Colors.Red)));

        /// <summary>
        /// Brush that shall be used as gray brush
        /// </summary>
        public static readonly DependencyProperty GrayBrushProperty = 
            DependencyProperty.Register("GrayBrush", typeof (Brush), typeof (EnumToBrushSourceConverter),
                                        new UIPropertyMetadata(new SolidColorBrush(Colors.Gray)));

        /// <summary>
        /// Each default brush is created once in the property metadata and is shared by every
        /// converter instance that does not set its own brush.
        /// </summary>
        public Brush GreenBrush
        {
            // The value is read through the dependency property system, so a local or bound value
            // takes precedence over the metadata default.
            get { return (Brush) GetValue(GreenBrushProperty); }
            set { SetValue(GreenBrushProperty, value); }
        }

        public Brush RedBrush
        {
            get { return (Brush) GetValue(RedBrushProperty); }
            set { SetValue(RedBrushProperty, value); }
        }

        public Brush GrayBrush
        {
            get { return (Brush)GetValue(GrayBrushProperty); }
            set { SetValue(GrayBrushProperty, value); }
        }

        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var brush = (Brush) null;
            // This is a direct unboxing cast. A null value, or one that is not a HandlerStatus,
            // throws here instead of returning null.
            var status = (HandlerStatus)value;
            switch (status)
            {
                // Caching and Connecting share the red brush here. The multi-value status
                // converters show these same states in yellow.
                case HandlerStatus.Caching:
                    brush = RedBrush;
                    break;
                case HandlerStatus.Connecting:
                    brush = RedBrush;
                    break;
                case HandlerStatus.Good:
                    brush = GreenBrush;
                    break;
                case HandlerStatus.Uninitialized:
                    brush = GrayBrush;
                    break;
            }

            // Any status outside the four cases leaves brush null, so the binding target receives
            // no brush.
            return brush;
        }


        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <exception cref="NotImplementedException">Thrown on use.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
