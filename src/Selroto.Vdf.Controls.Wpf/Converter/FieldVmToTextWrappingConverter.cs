using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Selroto.Vdf.Controls.Wpf.Converter
{
    /// <summary>
    /// A field's text wraps when the editor settings wrap content and the field is not single
    /// line.
    /// </summary>
    public class FieldVmToTextWrappingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fieldVm = value as FieldVm;
            var wraps = fieldVm != null && fieldVm.ContentWrapping && (fieldVm.FieldDef == null || !fieldVm.FieldDef.Singleline);
            return wraps ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
