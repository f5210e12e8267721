using System.Windows;

namespace Selroto.Mse.Controls.Wpf
{
	/// <summary>
	/// Window styles of the monitor views beyond the ones WPF names: full screen is a window
	/// without border, shown maximized.
	/// </summary>
	public static class ViewWindowStyle
	{
		public const WindowStyle FullScreen = WindowStyle.None;
	}
}
