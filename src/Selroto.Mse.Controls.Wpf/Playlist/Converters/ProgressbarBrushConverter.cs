/*
 * Chooses a progress-bar brush from two bound values, time remaining and playout state. Playing
 * gives a green vertical gradient, which turns red in the last ten seconds. Stopped gives orange,
 * ended gives a blue gradient, and any other state gives gray. The three gradients share one shape
 * and are built by private helpers.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Selroto.Mse.Playlist;
using Selroto.Utilities.General;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
	public class ProgressbarBrushConverter : MultiValueConverterBase<ProgressbarBrushConverter>
	{
		public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// While either binding has no value yet, this returns an empty string instead of a
			// brush.
			if (values.Any(obj => obj == DependencyProperty.UnsetValue))
				return string.Empty;
			// A first value that is not a TimeCode becomes null, so the red end-of-play brush is
			// skipped.
			var timeRemaining = values[0] as TimeCode; 
			// This is a direct cast, so once both values are set the second one must be a
			// PlayoutState.
			switch ((PlayoutState)values[1])
			{
				case PlayoutState.Playing:
					// For example, 0h 0m 9s left gives the red brush, but 0h 1m 5s does not,
					// because hours and minutes must both be zero.
					if (timeRemaining != null && timeRemaining.Hours == 0 && timeRemaining.Minutes == 0 && timeRemaining.Seconds < 10)
						return CreateEndAlertBrush();
					return CreatePlayingBrush();
				case PlayoutState.Stopped:
					return new SolidColorBrush(Colors.Orange);
				case PlayoutState.Ended:
					return CreateCompleteBrush();
				default:
					return new SolidColorBrush(Colors.Gray);
			}
		}

		public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// The offsets place each color, whatever the list order: a pale top at 0, a bright band at
		/// 0.15 and a dark base at 1, running from top to bottom.
		/// </summary>
		private static Brush CreatePlayingBrush()
		{
			return new LinearGradientBrush(
				new GradientStopCollection(
					new GradientStopCollection
					{
						new GradientStop((Color)ColorConverter.ConvertFromString("#FFBDE2A5"), 0),
						new GradientStop((Color)ColorConverter.ConvertFromString("#FF339900"), 1),
						new GradientStop((Color)ColorConverter.ConvertFromString("#FF64E100"), 0.15)
					}),
				new Point(0.0, 0.0),
				new Point(0.0, 1.0));
		}

		private static Brush CreateEndAlertBrush()
		{
			return new LinearGradientBrush(
				new GradientStopCollection(
					new GradientStopCollection
					{
						new GradientStop((Color)ColorConverter.ConvertFromString("#FFFF91A5"), 0),
						new GradientStop(Colors.Maroon, 1),
						new GradientStop(Colors.Red, 0.15)
					}),
				new Point(0.0, 0.0),
				new Point(0.0, 1.0));
		}


		private static Brush CreateCompleteBrush()
		{
			return new LinearGradientBrush(
				new GradientStopCollection(
					new GradientStopCollection
					{
						new GradientStop((Color)ColorConverter.ConvertFromString("#FF96EBFA"), 0),
						new GradientStop((Color)ColorConverter.ConvertFromString("#FF0080FF"), 1),
						new GradientStop((Color)ColorConverter.ConvertFromString("#FF82C0FF"), 0.15),
					}),
				new Point(0.0, 0.0),
				new Point(0.0, 1.0));
		}
	}
}
