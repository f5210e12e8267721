/*
 * Dialog window for linking fields, with a Save command that is enabled only when the bound view
 * model reports CanSave.
 */
using System.Windows;
using System.Windows.Input;

namespace Selroto.Vdf.Controls.Wpf.ModelEditor
{
    /// <summary>
    /// Interaction logic for FieldLinkerWindow.xaml
    /// </summary>
    public partial class FieldLinkerWindow : Window
    {
        public FieldLinkerWindow()
        {
            InitializeComponent();
        }

        private FieldLinkerViewModel ViewModel { get { return DataContext as FieldLinkerViewModel; } }

        private void SaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var vm = ViewModel;
            // A DataContext that is not a FieldLinkerViewModel keeps Save disabled.
            e.CanExecute = vm != null && vm.CanSave;
        }

        private void SaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // On a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        private void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            Close();
        }
    }
}
