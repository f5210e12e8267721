/*
 * Builds the header text for a playlist directory selection dialog, using the collection type of
 * the directory's root model when one exists and "playlist" otherwise. The binding is one-way,
 * since ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Selroto.Mse.Directory;

namespace Selroto.Mse.Controls.Wpf.Directory
{
    class PlaylistDirectoryToDialogHeaderConverter : IValueConverter
    {
        private const string Prefix = "Select a ";
        private const string FallbackItemType = "playlist";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var collection = value as PlaylistDirectory;
            // A null chain falls back at any level. A non-directory value, a missing Root or a
            // missing Model all give "Select a playlist".
            var itemType = collection != null && collection.Root != null && collection.Root.Model != null ? collection.Root.Model.CollectionType : FallbackItemType;
            return Prefix + itemType;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
