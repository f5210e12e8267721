/*
 * Adds a new channel to the view model's selected profile. The command is enabled only while a
 * profile is selected.
 */
namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
    /// <summary>
    /// Adds a new channel to the selected profile.
    /// </summary>
    public class CreateChannelCommand : ProfileCommandBase
    {
        public CreateChannelCommand()
        {
            Text = "Add channel";
        }

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter) && ViewModel.SelectedProfile != null;
        }

        protected override void ExecuteInherentLogic(object parameter)
        {
            // Called without a handler, unlike the drag-and-drop commands, which pass the dropped
            // handler view model.
            ViewModel.AddChannelToSelectedProfile();
        }
    }
}
