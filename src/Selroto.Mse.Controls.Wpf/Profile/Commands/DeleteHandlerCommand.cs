/*
 * Removes a handler from the profile's handler collection. It accepts only a HandlerViewModel that
 * is not an MvcpChannelViewModel.
 */
using System.Windows;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using Selroto.Mse.Handler;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
	public class DeleteHandlerCommand : ProfileCommandBase
	{
		public DeleteHandlerCommand()
		{
			Text = "Remove handler";
		}

		public override bool CanExecute(object parameter)
		{
			return parameter is HandlerViewModel && !(parameter is MvcpChannelViewModel) && base.CanExecute(parameter);
		}

		protected override void ExecuteInherentLogic(object parameter)
		{
			if (parameter is HandlerViewModel && !(parameter is MvcpChannelViewModel))
			{
				var handlerParameter = parameter as HandlerViewModel;
				// Deletion goes through the handler collection and passes the underlying model,
				// not the view model.
				ViewModel.Handlers.DeleteHandler(handlerParameter.Model);
			}
		}
	}
}
