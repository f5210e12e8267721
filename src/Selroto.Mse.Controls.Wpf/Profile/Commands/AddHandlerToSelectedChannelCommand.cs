/*
 * Adds a dragged handler view model to the selected channel as an output. CanExecute rejects MVCP
 * handler view models, requires a selected channel, and rejects a handler the channel already
 * contains. ExecuteInherentLogic repeats the MVCP and selection checks before calling AddOutput.
 */
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
    /// <summary>
    /// Can be used to add a handler (but not an mvcp) dragged from the tree, to the currently
    /// selected channel.
    /// </summary>
    public class AddHandlerToSelectedChannelCommand : ProfileCommandBase
    {
        public AddHandlerToSelectedChannelCommand()
        {
            Text = "Add to selected channel";
        }

        public override bool CanExecute(object parameter)
        {
            if (!base.CanExecute(parameter) || !(parameter is HandlerViewModel) || parameter is MvcpHandlerViewModel) 
            { return false; }
            if (ViewModel.SelectedChannel == null) { return false; }

            if (ViewModel.SelectedChannel != null)
            {
                var vm = parameter as HandlerViewModel;
                // This duplicate check runs against the channel's model. vm is non-null here
                // because the is-check above already passed.
                if (ViewModel.ChannelContainsHandler(ViewModel.SelectedChannel.Model, vm.Model))
                { return false; }
            }
            return true;
        }

        protected override void ExecuteInherentLogic(object parameter)
        {
            if (!(parameter is MvcpHandlerViewModel))
            {
                var vm = parameter as HandlerViewModel;
                if (vm != null && ViewModel.SelectedChannel != null)
                {
                    // AddOutput receives the view model itself, not its Model.
                    ViewModel.SelectedChannel.AddOutput(vm);
                }
            }
        }
    }
}
