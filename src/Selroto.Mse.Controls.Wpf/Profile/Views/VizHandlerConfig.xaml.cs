using System.Windows;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Views
{
    /// <summary>
    /// Dialog for the settings of a Viz handler. OK gives the dialog result true; the caller
    /// then writes the view model back to the handler.
    /// </summary>
    public partial class VizHandlerConfig : Window
    {
        public VizHandlerConfig(VizHandlerConfigViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            Loaded += (sender, e) => HostTextBox.Focus();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
