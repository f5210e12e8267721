using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Selroto.Utilities.Wpf
{
	/// <summary>
	/// Shows dialogs over WPF content that may be hosted in a native window (a COM guest module),
	/// where the content has no WPF Window to serve as owner.
	/// </summary>
	public static class InteropDialogHelper
	{
		/// <summary>
		/// Shows the dialog modally over the window that holds the owner element: its WPF window
		/// when there is one, otherwise the native window of its presentation source. An owner
		/// that is not shown anywhere falls back to the rule of <see cref="DialogHelper"/>.
		/// </summary>
		public static bool? ShowDialog(Window dialog, DependencyObject owner)
		{
			var ownerWindow = owner != null ? Window.GetWindow(owner) : null;
			if (ownerWindow != null)
			{
				dialog.Owner = ownerWindow;
				return dialog.ShowDialog();
			}

			var ownerVisual = owner as Visual;
			var source = ownerVisual != null ? PresentationSource.FromVisual(ownerVisual) as HwndSource : null;
			if (source != null)
			{
				new WindowInteropHelper(dialog).Owner = source.Handle;
				return dialog.ShowDialog();
			}

			return DialogHelper.ShowDialog(dialog);
		}
	}
}
