using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;

namespace Selroto.Utilities.Wpf
{
	/// <summary>
	/// WPF utilities for: RoutedCommands
	/// </summary>
	public static class Utilities
	{
		#region Handling RoutedCommands

		public static RoutedCommand AddCommand(this UIElement owner, string name, ExecutedRoutedEventHandler handler, CanExecuteRoutedEventHandler canExecute,
											params InputGesture[] gestures)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException("Name can not be empty.", "name");

			var ownerType = owner.GetType();
			// The owner's runtime type becomes the command's OwnerType. Passing no gestures gives
			// an empty gesture collection.
			var command = new RoutedCommand(name, ownerType, new InputGestureCollection(gestures));

			// The binding lives on the owner, so the command is handled only when it is routed
			// through this element.
			owner.CommandBindings.Add(new CommandBinding(command, handler, canExecute));
			return command;
		}

		/// <summary>
		/// Helper method (extension method) for WPF
		/// Allow the form/window to switch between normal (A single window with borders) and full-screen of any sorts.
		/// If the current window is non-fullscreen, it is made fullscreen, if it is in fullscreen mode, it is made non-fullscreen.
		/// </summary>
		/// <param name="window"></param>
		public static void FullscreenSwitch(this Window window)
		{
			// Any borderless window counts as fullscreen. A borderless window that is not
			// maximized therefore gets a border and normal state on the next call.
			if (window.WindowStyle != WindowStyle.None)
			{
				window.WindowStyle = WindowStyle.None;
				window.WindowState = WindowState.Maximized;
			}
			else
			{
				window.WindowStyle = WindowStyle.SingleBorderWindow;
				window.WindowState = WindowState.Normal;
			}
		}

		/// <summary>
		/// Set's this window as owner of the dialog once a dialog is opened (will not work if this window is not the active one when a dialog is opened)
		/// </summary>
		/// <param name="window"></param>
		public static void SetActiveApplicationWindowAsOwner(this Window window)
		{
			var app = Application.Current;

			// Utilities are used by CommandLine so Apps can't always be assumed
			if (app != null)
			{
				foreach (Window win in app.Windows)
				{
					// The first active window wins. If none is active, the visible main window is
					// used, and with neither the owner is left as it was.
					if (win.IsActive)
					{
						window.Owner = win;
						break;
					}
				}

				// If the previous window stuff didn't provide a window, we check the MainWindow and if visible make it owner
				if (window.Owner == null && app.MainWindow != null && app.MainWindow.IsVisible)
					window.Owner = app.MainWindow;

				// The dialog is centred only when an owner was found; otherwise the startup
				// location is left unchanged.
				if (window.Owner != null)
					window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
		}
		#endregion

	}
}
