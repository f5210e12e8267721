/*
 * Runs the crop dialog: the constructor creates the view model, binds it as DataContext, turns its
 * CropDone event into a true DialogResult and its CropCancelled event into Close, while the OK and
 * Cancel handlers only forward to the view model.
 */
using System.Windows;
using Selroto.Media.Controls.Wpf.Imaging;

namespace Selroto.Media.Interop.Wpf
{
    /// <summary>
    /// Interaction logic for CropToolWindow.xaml
    /// </summary>
    public partial class CropToolWindow
    {
        public CropToolWindow()
        {
            InitializeComponent();
            CropToolViewModel = new CropToolViewModel();
            // When the window was opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            CropToolViewModel.CropDone += (s, e) => { DialogResult = true; };
            CropToolViewModel.CropCancelled += (s, e) => { Close(); };
            DataContext = CropToolViewModel;
        }

        public CropToolViewModel CropToolViewModel { get; private set; }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            CropToolViewModel.Crop();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            CropToolViewModel.Cancel();
        }
    }
}
