using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Selroto.Mse.Playlist;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    public class DisplayChannelConverter : MultiValueConverterBase<DisplayChannelConverter>
    {
        #region Overrides of MultiValueConverterBase<DisplayChannelConverter>

        /// <summary>
        /// Checks that the channel is valid and returns the correct value.
        /// </summary>
        /// <param name="values">
        /// The values to convert:
        /// [0] - channel string in ClipData.AnimationChannel.
        /// [1] - reference to ClipData.AnimationChannelStatus.
        /// [2] - boolean indicating AlwaysOverrideFields value of ClipData.AnimationChannel.
        /// [3] - boolean indicating auto adjust value of ClipData.AutoAdjustChannel.
        /// </param>
        /// <returns>The value to display in the playlist for ClipData.AnimationChannel field.</returns>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // All four inputs must have resolved before the casts.
            if (values.Any(obj => obj == DependencyProperty.UnsetValue))
            {
                AppLog.Error("One of the values in DisplayChannelConverter is not set.");
                return string.Empty;
            }

            var channelString = values[0] as string;
            var status = (CompositeChannelState)values[1];
            var alwaysOverrideFields = (bool)values[2];
            var autoAdjustChannel = (bool)values[3];

            // We always override fields - mark the channel name according to the
            // different composite channel states.
            if (!alwaysOverrideFields)
            {
                return channelString;
            }

            var result = channelString;
            // Any other state combination shows the channel name unchanged.
            switch (status)
            {
                case CompositeChannelState.Cleared:
                    // A trailing '*' marks a cleared channel, e.g. "Ch1*".
                    result = channelString + "*";
                    break;
                case CompositeChannelState.Unavailable:
                case CompositeChannelState.Unavailable | CompositeChannelState.Unassigned:
                    result = channelString;
                    break;
                case CompositeChannelState.Unassigned:
                    // An undefined channel replaces the name entirely.
                    result = "[UNASSIGNED]";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reverse conversion.
        /// </summary>
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new[] { value };
        }

        #endregion
    }
}
