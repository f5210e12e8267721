/*
 * Opens a password dialog for a profile. The profile comes from the parameter, or otherwise from
 * the selected profile. The command is enabled for a profile without password protection, or for
 * one whose password is already verified. On acceptance, the new password is stored and the
 * profile is marked as verified.
 */
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using Selroto.Mse.Controls.Wpf.Profile.Views;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
    /// <summary>
    /// Opens up a set/change password window for a profile.
    /// </summary>
    public class SetPasswordCommand : ProfileCommandBase
    {
        public override bool CanExecute(object parameter)
        {
            var vmProfile = GetProfile(parameter);
            if (vmProfile == null) { return false; }
            // A protected profile that has not yet been verified cannot have its password changed.
            return !vmProfile.IsPasswordProtected || vmProfile.IsPasswordVerified;
        }

        protected override void ExecuteInherentLogic(object parameter)
        {
            var changePasswordDialog = new ChangePasswordDialog();
            var vmProfile = GetProfile(parameter);
            changePasswordDialog.OldPassword = vmProfile.Password;
            if (changePasswordDialog.ShowDialog() == true)
            {
                vmProfile.Password = changePasswordDialog.NewPassword;
                // Marking the profile as verified keeps the command enabled afterwards, since
                // CanExecute accepts a protected profile only once it is verified.
                vmProfile.IsPasswordVerified = true;
            }
        }

        /// <summary>
        /// A ProfileViewModel parameter wins. Any other parameter, including null, falls back to
        /// SelectedProfile. The result is null when there is no view model.
        /// </summary>
        private ProfileViewModel GetProfile(object parameter)
        {
            var vmProfile = parameter as ProfileViewModel;
            if (!(parameter is ProfileViewModel))
            {
                if (ViewModel != null)
                    vmProfile = ViewModel.SelectedProfile;
                else
                    vmProfile = null;
            }
            return vmProfile;
        }
    }
}
