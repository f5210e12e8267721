/*
 * Creates a profile named "New Profile", selects its view model and puts it straight into edit
 * mode.
 */
using Selroto.Collections;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
	public class CreateProfileCommand : ProfileCommandBase
	{
		public CreateProfileCommand()
		{
			Text = "Add profile";
		}

		protected override void ExecuteInherentLogic(object parameter)
		{
			var newProfile = ViewModel.CreateProfile("New Profile");
			// The view model is looked up from the returned model, so Profiles must already hold a
			// wrapper for it when CreateProfile returns.
			ViewModel.SelectedProfile = ViewModel.Profiles.FindViewModelForModel(newProfile);
			ViewModel.SelectedProfile.InvokeEditMode();
		}
	}
}
