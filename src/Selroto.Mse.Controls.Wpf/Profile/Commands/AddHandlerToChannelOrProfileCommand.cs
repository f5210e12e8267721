using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
    /// <summary>
    /// Can be used to add a handler (but not an mvcp) dragged from the tree, to the currently
    /// selected channel or profile, depending on what is defined as selected in the view model.
    /// </summary>
    public class AddHandlerToChannelOrProfileCommand : ProfileCommandBase
    {
        public AddHandlerToChannelOrProfileCommand()
        {
            // This default label is overwritten in CanExecute depending on the current selection.
            Text = "Add to channel";
        }

        public override bool CanExecute(object parameter)
        {
            // MVCP handlers derive from HandlerViewModel, so they must be excluded explicitly.
            if (!base.CanExecute(parameter) || !(parameter is HandlerViewModel) || parameter is MvcpHandlerViewModel) 
            { return false; }
            if (ViewModel.SelectedChannel == null && ViewModel.SelectedProfile == null) { return false; }

            // The selected channel takes priority over the selected profile. The label is updated
            // as a side effect so the menu matches the action that will run.
            if (ViewModel.SelectedChannel != null)
            {
                Text = "Add to channel"; 
                var vm = parameter as HandlerViewModel;
                // A duplicate handler disables the command rather than falling back to the
                // profile.
                if (ViewModel.ChannelContainsHandler(ViewModel.SelectedChannel.Model, vm.Model))
                { return false; }
            } else
            {
                Text = "Add to profile";
            }
            return true;
        }

        protected override void ExecuteInherentLogic(object parameter)
        {
            if (!(parameter is MvcpHandlerViewModel))
            {
                var vm = parameter as HandlerViewModel;
                if (vm != null)
                {
                    // The priority order here must match CanExecute, channel first and then
                    // profile, or the label and the action disagree.
                    if (ViewModel.SelectedChannel != null)
                    {
                        ViewModel.SelectedChannel.AddOutput(vm);
                    } else if (ViewModel.SelectedProfile != null)
                    {
                        ViewModel.AddChannelToSelectedProfile(vm);                        
                    }
                }
            }
        }
    }
}
