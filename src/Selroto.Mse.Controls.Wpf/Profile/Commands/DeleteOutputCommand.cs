/*
 * Deletes either one OutputViewModel or every item of a collection parameter, without a
 * confirmation prompt.
 */
using System.Collections;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
	public class DeleteOutputCommand : ProfileCommandBase
	{
		public DeleteOutputCommand()
		{
			Text = "Remove output";
		}

		public override bool CanExecute(object parameter)
		{
			return base.CanExecute(parameter) && (parameter is OutputViewModel || parameter is ICollection);
		}

		protected override void ExecuteInherentLogic(object parameter)
		{
			var output = parameter as OutputViewModel;

			if (output != null)
			{
				output.Delete();
				// A single output returns early, so the collection branch runs only for other
				// parameter types.
				return;
			}

			var col = parameter as ICollection;

			if (col != null)
			{
				// A snapshot copy is iterated so that deleting outputs does not change the
				// collection being enumerated.
				foreach (var outputToDel in new ArrayList(col))
				{
					output = outputToDel as OutputViewModel;
					output.Delete();
				}
			}
		}
	}
}
