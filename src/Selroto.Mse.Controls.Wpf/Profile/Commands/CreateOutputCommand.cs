/*
 * Adds an output to the selected channel's model. The command is disabled while no channel is
 * selected.
 */
namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
	public class CreateOutputCommand : ProfileCommandBase
	{
		public CreateOutputCommand()
		{
			this.Text = "Add output";
		}

		public override bool CanExecute(object parameter)
		{
			return base.CanExecute(parameter) && this.ViewModel.SelectedChannel != null;
		}

		protected override void ExecuteInherentLogic(object parameter)
		{
			ViewModel.SelectedChannel.Model.AddOutput();
		}
	}
}
