using System;
using System.Globalization;
using Selroto.Mse.Playlist;
using Selroto.Utilities.General;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    /// <summary>
    /// Builds the status bar text from the playlist in values[0]. A missing playlist and the
    /// Disabled status give the same "No profile set." text.
    /// </summary>
    public class ActiveStatusBarStatusConverter : MultiValueConverterBase<ActiveStatusBarStatusConverter>
    {
        #region Overrides of MultiValueConverterBase<ActiveStatusBarStatusConverter>

        /// <summary>
        /// Modifies the source data before passing it to the target for display in the UI.
        /// </summary>
        /// <returns>
        /// The value to be passed to the target dependency property.
        /// </returns>
        /// <param name="values">The source data being passed to the target: [0]: Playlist</param>
        /// <param name="targetType">The <see cref="T:System.Type" /> of data expected by the target dependency property.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var playlist = values[0] as Selroto.Mse.Playlist.Playlist;
            if (playlist == null || playlist.PlaylistProfileStatus == PlaylistProfileStatus.NoCurrent)
                return "No profile set.";
            // Default counts as active too. The last path level of ActiveProfilePath is shown, so
            // a null path depends on GetLastPathLevel.
            if (playlist.PlaylistProfileStatus == PlaylistProfileStatus.ActiveInCurrent || playlist.PlaylistProfileStatus == PlaylistProfileStatus.ActiveInOther)
                return ("Active for profile: " + playlist.ActiveProfilePath.GetLastPathLevel());
            return "Inactive.";
        }

        #endregion
    }
}
