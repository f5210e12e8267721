/*
 * Dialog code-behind that exposes its tree's current selection and reports acceptance when OK is
 * clicked.
 */
using System.Windows;

namespace Selroto.Mse.Controls.Wpf.Directory
{
    public partial class PlaylistOrShowSelectionDialog
    {
        public PlaylistOrShowSelectionDialog()
        {
            InitializeComponent();
        }

        public Mse.Directory.PlaylistDirectoryItem SelectedDirectoryItem
        {
            get { return tree.SelectedItem; }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult in WPF closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
