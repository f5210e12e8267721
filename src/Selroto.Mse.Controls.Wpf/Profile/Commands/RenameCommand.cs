/*
 * Turns on edit mode for any parameter that exposes a public, writable bool property named
 * IsInEditMode, found through reflection.
 */
using System.Reflection;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
	public class RenameCommand : ProfileCommandBase
	{
		public RenameCommand()
		{
			this.Text = "Rename";
		}

		public override bool CanExecute(object parameter)
		{
			// base.CanExecute is not consulted, so availability depends only on the parameter.
			if (parameter == null)
			{
				return false;
			}

			var prop = parameter.GetType().GetProperty("IsInEditMode");

			return (prop != null) && prop.PropertyType == typeof(bool) && prop.CanWrite;
		}

		protected override void ExecuteInherentLogic(object parameter)
		{
			PropertyInfo prop = parameter.GetType().GetProperty("IsInEditMode");
			prop.SetValue(parameter, true, null);
		}
	}
}
