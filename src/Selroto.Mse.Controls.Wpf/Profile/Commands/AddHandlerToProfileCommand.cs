using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
    /// <summary>
    /// Can be used to add a channel (but not an mvcp channel) dragged from the device tree, to the current profile.
    /// </summary>
    public class AddHandlerToProfileCommand : ProfileCommandBase
    {
        /// <summary>
        /// Text is the label shown for the command.
        /// </summary>
        public AddHandlerToProfileCommand()
        {
            Text = "Add to profile";
        }

        

        public override bool CanExecute(object parameter)
        {
            // MVCP handlers derive from HandlerViewModel, so they must be excluded explicitly
            // after the type check.
            if (!base.CanExecute(parameter) || !(parameter is HandlerViewModel) || parameter is MvcpHandlerViewModel) 
            { return false; }
            if (ViewModel.SelectedProfile == null) { return false; }
            return true;
        }

        protected override void ExecuteInherentLogic(object parameter)
        {
            // The checks are repeated because ExecuteInherentLogic may be reached without a prior
            // CanExecute.
            if (!(parameter is MvcpHandlerViewModel))
            {
                var vm = parameter as HandlerViewModel;
                if (vm != null && ViewModel.SelectedProfile != null)
                {
                    ViewModel.AddChannelToSelectedProfile(vm);
                }
            }
        }
    }
}
