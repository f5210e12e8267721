/*
 * Dialog that collects a new VDCP handler name, enables OK only when the name is non-empty, and
 * closes with DialogResult true on OK.
 */
namespace Selroto.Mse.Controls.Wpf.Vdcp
{
	using System.Windows;
	using System.Windows.Controls;
	using Selroto.Mse;

	public partial class CreateVdcpHandlerDialog : Window
	{
		public CreateVdcpHandlerDialog()
		{
			InitializeComponent();
		}

		public string EnteredHandlerName
		{
			get { return handlerNameTextBox.Text; }
		}

		void OnHandlerNameTextBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			// TextChanged can fire during InitializeComponent, before okButton is connected, so
			// the null check avoids a NullReferenceException.
			if (okButton == null)
			{
				return;
			}

			okButton.IsEnabled = EnteredHandlerName != string.Empty;
		}

		void OnOkButtonClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
