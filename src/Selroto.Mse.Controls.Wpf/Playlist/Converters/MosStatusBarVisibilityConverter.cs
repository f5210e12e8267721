using System;
using System.Globalization;
using System.Windows;
using Selroto.Mse.Playlist;
using Selroto.Utilities.Wpf.Converters.Base;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    /// <summary>
    /// Converts playlist type to visibility.
    /// If playlist type MOS, return Visible, else return Collapsed.
    /// </summary>
    public class MosStatusBarVisibilityConverter : ValueConverterBase<MosStatusBarVisibilityConverter>
    {
        #region Overrides

        public override object Convert(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            // during InitialiseComponent
            if (value == DependencyProperty.UnsetValue)
            {
                // This returns a bool instead of a Visibility while the binding source is still
                // unset.
                return false;
            }

            // A direct unboxing cast, so any other non-PlaylistType value throws.
            var playlistType = (PlaylistType)value;
            return playlistType == PlaylistType.Mos ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion
    }
}
