using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Selroto.Vdf.Controls.Wpf.Converter
{
    /// <summary>
    /// Turns a field's language tag into the <see cref="XmlLanguage"/> of a text box (for spell
    /// checking); no tag, or one that is not a known culture, gives the converter's culture.
    /// </summary>
    public class NullLanguageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var language = value as string;
            if (!string.IsNullOrEmpty(language))
            {
                try
                {
                    return XmlLanguage.GetLanguage(CultureInfo.GetCultureInfo(language).IetfLanguageTag);
                }
                catch (CultureNotFoundException)
                {
                }
            }
            return XmlLanguage.GetLanguage((culture ?? CultureInfo.CurrentCulture).IetfLanguageTag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var language = value as XmlLanguage;
            return language == null ? null : language.IetfLanguageTag;
        }
    }
}
