using System;
using System.Windows;

namespace Selroto.Utilities.Wpf
{
	/// <summary>
	/// Should be used for all WPF dialogs to be able to standardize on how shown and which owner-window is set
	/// </summary>
	public static class DialogHelper
	{
		/// <summary>
		/// Installs the default owner rule before any ShowDialog call can run.
		/// </summary>
		static DialogHelper()
		{
			// Set the default to be this application's active window
			SetWindowOwnerFunc = SetActiveApplicationWindowAsOwner;
		}

		/// <summary>
		/// This function should be used for all application dialogs and not ShowDialog()
		/// </summary>
		public static bool? ShowDialog(Window window)
		{
			// ShowDialog blocks until the dialog closes, so the owner has to be set before it.
			SetWindowOwnerFunc(window);
			return window.ShowDialog();
		}
		
		/// <summary>
		/// This function should be changed in case dialogs require something different to be set up as owner. 
		/// A special case would be if several windows in the application should be able to have dialogs over them. At this point 
		/// there is no way to do that, except for setting an own owner for each dialog separately
		/// </summary>
		public static Action<Window> SetWindowOwnerFunc { get { return setOwnerFunc; } set { setOwnerFunc = value; } }
		/// <summary>
		/// Replacing this changes the owner rule for every dialog shown through ShowDialog from
		/// then on.
		/// </summary>
		static Action<Window> setOwnerFunc;

		/// <summary>
		/// By default the owner of a dialog is set to be the applications active window
		/// </summary>
		/// <param name="window"></param>
		private static void SetActiveApplicationWindowAsOwner(Window window)
		{
			window.SetActiveApplicationWindowAsOwner();
		}
	}
}
