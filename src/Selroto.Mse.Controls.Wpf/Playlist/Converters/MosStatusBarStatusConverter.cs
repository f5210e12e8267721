/*
 * Turns the same two booleans into status-bar text, checking alive before active, so a missing
 * gateway reads as unknown whatever the active flag says.
 */
using System;
using System.Globalization;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
	public class MosStatusBarStatusConverter : MultiValueConverterBase<MosStatusBarStatusConverter>
	{
		public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values[0] is bool && values[1] is bool)
			{
				var mosIsAlive = (bool)values[0];
				var mosIsActive = (bool)values[1];
				if (!mosIsAlive)
					return "Unknown (no gateway)";
				if (!mosIsActive)
					return "Inactive";
				return "Active";
			}
			// Any input other than two bools gives this text.
			return "Not initialized";
		}
	}
}
