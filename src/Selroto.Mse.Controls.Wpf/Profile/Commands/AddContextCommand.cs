/*
 * Adds a context entry to an output view model's model, keyed by the first free name of the form
 * "new key N" and given the value "no Value". The command is enabled only when the base check
 * passes and the parameter is an output view model.
 */
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
    /// <summary>
    /// Adds a new, uniquely named context entry to an output.
    /// </summary>
    public class AddContextCommand : ProfileCommandBase
    {
        public AddContextCommand()
        {
            Text = "Add Context";
        }

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter) && parameter is OutputViewModel ;
        }

        protected override void ExecuteInherentLogic(object parameter)
        {
            var vm = parameter as OutputViewModel;
            if (vm != null)
            {
                string keyBase = "new key";
                var index = 0;
                // The loop tries N from 0 upward until a key is free. If "new key 0" and "new key
                // 1" exist, it stops at 2 and adds "new key 2".
                while (vm.Model.Context.ContainsKey(keyBase + " " + index))
                {
                    index++;
                }
                vm.Model.Context.Add(keyBase + " " + index, "no Value");
            }
        }
    }
}
