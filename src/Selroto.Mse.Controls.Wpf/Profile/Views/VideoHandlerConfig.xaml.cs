using System.Windows;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Views
{
    /// <summary>
    /// Dialog for the settings of a video handler. OK gives the dialog result true; the caller
    /// then applies the view model to the handler.
    /// </summary>
    public partial class VideoHandlerConfig : Window
    {
        public VideoHandlerConfig(VideoHandlerConfigViewModel viewModel)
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
