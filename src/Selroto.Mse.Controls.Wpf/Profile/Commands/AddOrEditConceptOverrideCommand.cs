/*
 * Lets the user edit the concept context of a viz output in a modal settings window. The result is
 * written back to the output only when the dialog is accepted.
 */
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using Selroto.Mse.Controls.Wpf.Profile.Views;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
    /// <summary>
    /// Command used to add or edit a (single) concept context override associated with a channel.
    /// </summary>
    public class AddOrEditConceptOverrideCommand : ProfileCommandBase
    {
        public AddOrEditConceptOverrideCommand()
        {
            Text = "Add concept override";
        }

        public override bool CanExecute(object parameter)
        {
            if (base.CanExecute(parameter))
            {
                // Only outputs whose Type equals "viz" enable the command. Every other output type
                // keeps it disabled.
                if (parameter is OutputViewModel  && (parameter as OutputViewModel).Type.Equals("viz"))
                { return true; }
            }
            return false;
        }
 
        protected override void ExecuteInherentLogic(object parameter)
        {
            var outputViewModel = parameter as OutputViewModel;
            if (outputViewModel != null)
            {
                // The window starts with the output's current override, so the user edits the
                // existing value rather than starting empty.
                var w = new ChannelOutputSettingsWindow { ConceptOverride = outputViewModel.ConceptContext };
                // On cancel, the output's ConceptContext is left as it was.
                if (DialogHelper.ShowDialog(w).Value)
                {
                    outputViewModel.ConceptContext = w.ConceptOverride;
                }
            }
        }
    }
}
