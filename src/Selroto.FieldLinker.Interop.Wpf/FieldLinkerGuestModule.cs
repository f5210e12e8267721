/*
 * Hosts the field-linker UI as a guest module by building a FieldLinker control as its visual and,
 * on request, a modal FieldLinkerWindow, and binds both to its logic's view model. For the dialog,
 * the logic first starts loading the template field, then the window is shown, and Save runs only
 * if the dialog returns true. Exceptions in both paths go to the logic's HandleException.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using Selroto.Interop.Wpf;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf;
using Selroto.Vdf.Controls.Wpf.ModelEditor;

namespace Selroto.FieldLinker.Interop.Wpf
{
	public class FieldLinkerGuestModule : GuestModuleBase, IFieldLinkerGuestModule
	{
		#region Constructor
		public FieldLinkerGuestModule()
		{
			Logic = new FieldLinkerGuestModuleLogic();
		}
		#endregion

		#region IFieldLinkerGuestModule implementation
		FieldLinkerWindow fieldLinkerWindow;
		Selroto.Vdf.Controls.Wpf.ModelEditor.FieldLinker fieldLinker;

		FieldLinkerGuestModuleLogic logic;
		public IFieldLinkerGuestModuleLogic Logic
		{
			get { return logic; }
			set
			{
				try
				{
					if (ReferenceEquals(logic, value))
					{
						return;
					}
					if (logic != null)
					{
						logic.PropertyChanged -= Logic_OnPropertyChanged;
					}
					// The cast accepts only FieldLinkerGuestModuleLogic instances; any other
					// implementation throws here, and the exception is traced and rethrown.
					logic = (FieldLinkerGuestModuleLogic) value;
					if (logic != null)
					{
						logic.PropertyChanged += Logic_OnPropertyChanged;
						// Raised by hand so any view that already exists picks up the new view
						// model at once.
						Logic_OnPropertyChanged(logic, new PropertyChangedEventArgs("ViewModel"));
					}
				}
				catch (Exception e)
				{
					Trace.TraceError(Logger.ExceptionToMessage(e));
					throw;
				}
			}
		}

		public bool ShowDialogForTemplateAndField(string templatePath, string fieldName)
		{
			try
			{
				fieldLinkerWindow = new FieldLinkerWindow
				{
					Title = "Select collection for: " + fieldName
				};

				// The window field is assigned first, so a ViewModel change raised during loading
				// is bound to this window.
				logic.LoadAsync(templatePath, fieldName);

				if (true == DialogHelper.ShowDialog(fieldLinkerWindow))
				{
					return logic.Save();
				}
			}
			catch (Exception e)
			{
				logic.HandleException(e);
			}
			// Reached when the dialog is not confirmed or when an exception was handled.
			return false;
		}
		#endregion

		#region implementation of GuestModuleBase
		protected override Visual CreateVisual()
		{
			try
			{
				fieldLinker = new Selroto.Vdf.Controls.Wpf.ModelEditor.FieldLinker
				{
					Background = new SolidColorBrush(Color.FromArgb(255, 158, 158, 172))
				};
			}
			catch (Exception e)
			{
				logic.HandleException(e);
			}

			// If construction threw, the field still holds its earlier value, which may be null.
			return fieldLinker;
		}
		#endregion

		#region PropertyChanged
		void Logic_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			var fieldLinkerGuestModuleLogic = sender as FieldLinkerGuestModuleLogic;
			if (fieldLinkerGuestModuleLogic != null)
			{
				string propertyName = propertyChangedEventArgs.PropertyName;
				switch (propertyName)
				{
					// Only ViewModel changes are mirrored to the views; other property names are
					// ignored.
					case "ViewModel":
						if (fieldLinkerWindow != null)
						{
							fieldLinkerWindow.DataContext = fieldLinkerGuestModuleLogic.ViewModel;
						}

						if (fieldLinker != null)
						{
							fieldLinker.DataContext = fieldLinkerGuestModuleLogic.ViewModel;
						}
						break;
				}
			}
		}
		#endregion
	}
}
