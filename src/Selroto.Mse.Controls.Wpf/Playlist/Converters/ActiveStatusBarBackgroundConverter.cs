/*
 * Maps a PlaylistProfileStatus to a status-bar brush: light green when active in the current
 * profile, red when active in another, light gray for any other status.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using Selroto.Mse.Playlist;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    public class ActiveStatusBarBackgroundConverter : ValueConverterBase<ActiveStatusBarBackgroundConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-PlaylistProfileStatus value makes this unboxing cast throw.
            var status = (PlaylistProfileStatus)value;
            if (status == PlaylistProfileStatus.ActiveInCurrent)
                return Brushes.LightGreen;
            if (status == PlaylistProfileStatus.ActiveInOther)
                return Brushes.Red;
            return Brushes.LightGray;
        }
    }
}
