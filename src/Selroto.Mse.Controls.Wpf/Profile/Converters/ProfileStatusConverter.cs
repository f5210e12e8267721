using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Selroto.Mse.Playlist;

namespace Selroto.Mse.Controls.Wpf.Profile.Converters
{
    /// <summary>
    ///     Provides methods for converting a <see cref="PlaylistProfileStatus"/> value to various
    ///     other types (e.g. a Brush, a text string or a Visibility setting.
    /// </summary>
    public class ProfileStatusConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// This method takes as its first argument a <see cref="PlaylistProfileStatus"/> and converts it into
        /// a second value, depending on the type specified in the second argument.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-null value of any type other than PlaylistProfileStatus also yields null.
            PlaylistProfileStatus? playlistProfileStatus = value as PlaylistProfileStatus?;
            if (playlistProfileStatus == null) return null;
            // Accepts Brush or any subclass. A status outside the three handled cases falls
            // through and ends in the exception at the bottom.
            if (targetType == typeof(Brush) || targetType.IsSubclassOf(typeof(Brush)))
            {
                if (playlistProfileStatus.HasValue)
                {
                    switch (playlistProfileStatus.Value)
                    {
                        case PlaylistProfileStatus.ActiveInCurrent:
                            return Brushes.Green;
                        case PlaylistProfileStatus.ActiveInOther:
                            return Brushes.Yellow;
                        case PlaylistProfileStatus.Inactive:
                            return Brushes.LightGray;
                    }
                }
            }
            if (targetType == typeof(String))
            {
                // The string cast throws InvalidCastException if the parameter is a non-string.
                if ((string)parameter == "Verbose" && playlistProfileStatus.HasValue)
                {
                    switch (playlistProfileStatus.Value)
                    {
                        case PlaylistProfileStatus.ActiveInCurrent:
                            return "active in the current profile";
                        case PlaylistProfileStatus.ActiveInOther:
                            return "active in another profile. To activate for this profile, you must first deactivate.";
                        case PlaylistProfileStatus.Inactive:
                            return "not active in any profile";
                    }
                }
                // Used when the parameter is not "Verbose", or as a fallback when the verbose
                // switch does not match.
                if (playlistProfileStatus.HasValue)
                {
                    switch (playlistProfileStatus.Value)
                    {
                        case PlaylistProfileStatus.ActiveInCurrent:
                            return "Active";
                        case PlaylistProfileStatus.ActiveInOther:
                            return "Active in another profile";
                        case PlaylistProfileStatus.Inactive:
                            return "Inactive";
                    }
                }
            }
            // Only the "Active" and "Inactive" parameters are recognised; anything else ends in
            // the exception below.
            if (targetType == typeof(Visibility))
            {
                if ((string)parameter == "Active")
                {
                    // Active here means active in any profile, including another one.
                    if ((playlistProfileStatus.Value == PlaylistProfileStatus.ActiveInCurrent) ||
                        (playlistProfileStatus.Value == PlaylistProfileStatus.ActiveInOther))
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }

                if ((string)parameter == "Inactive")
                {
                    if (playlistProfileStatus.Value == PlaylistProfileStatus.Inactive)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
            }
            // Reached for an unsupported targetType, an unrecognised parameter, or an unmapped
            // status value.
            throw new ArgumentOutOfRangeException("targetType");
        }

        /// <summary>
        /// This method takes as its first argument a <see cref="PlaylistProfileStatus"/> and converts it into
        /// a second, depending on the type specified in the second argument. 
        /// 
        /// The difference between this method and its single-value counterpart is that this method can take a 
        /// Playlist as its second argument. If it finds one, it will improve and amp up on the message it 
        /// conveys to the user.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] must be the status; values[1] may be a Playlist or anything else.
            PlaylistProfileStatus? playlistProfileStatus = values[0] as PlaylistProfileStatus?;
            if (playlistProfileStatus == null) return null;
            Selroto.Mse.Playlist.Playlist playlist = values[1] as Selroto.Mse.Playlist.Playlist;
            if (targetType == typeof (string) && playlist != null)
            {
                // Only ActiveInAnotherProfile gains the profile name; every other case defers to
                // the single-value Convert.
                switch (playlistProfileStatus)
                {
                    case PlaylistProfileStatus.ActiveInOther:
                        // The profile name is the last '/'-separated segment of the path, so
                        // "a/b/News" gives "News". A trailing '/' gives an empty name.
                        string profile = playlist.ActiveProfilePath.Split(new[] {'/'}).Last();
                        if ((string) parameter == "Verbose")
                        {
                            return "active in the profile " + profile + ". To activate for this profile, you must first deactivate.";
                        }
                        return "Active in profile " + profile;
                }
            }
            // This passes the non-null status to the single-value overload, which applies the same
            // rules as above.
            return Convert(playlistProfileStatus, targetType, parameter, culture);
        }


        /// <summary>
        /// Not implemented
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
