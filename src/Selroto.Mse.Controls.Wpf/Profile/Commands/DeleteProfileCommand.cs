/*
 * Removes the selected profile after a confirmation prompt whose default button is Cancel.
 */
using System.Windows;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
	public class DeleteProfileCommand : ProfileCommandBase
	{
		public DeleteProfileCommand()
		{
			Text = "Remove profile";
		}

		public override bool CanExecute(object parameter)
		{
			// Requiring more than one profile means this command can never remove the last
			// remaining profile.
			return base.CanExecute(parameter) && ViewModel.SelectedProfile != null &&
					ViewModel.Profiles.Count > 1;
		}

		protected override void ExecuteInherentLogic(object parameter)
		{
			var profile = ViewModel.SelectedProfile;

			if (MessageBox.Show("Are you sure you want to remove the profile: " + profile.Name + "?", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
			{
				// Removal is done on the profile view model's underlying model.
				ViewModel.RemoveProfile(profile.Model);
			}
		}
	}
}
