using System;
using System.Globalization;
using System.Windows.Data;

namespace Selroto.Vdf.Controls.Wpf.Converter
{
    /// <summary>
    /// A field's text box takes line breaks unless the field is single line.
    /// </summary>
    public class FieldVmToAcceptsReturnConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fieldVm = value as FieldVm;
            return fieldVm != null && (fieldVm.FieldDef == null || !fieldVm.FieldDef.Singleline);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
