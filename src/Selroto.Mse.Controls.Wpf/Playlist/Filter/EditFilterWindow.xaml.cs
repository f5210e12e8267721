/*
 * Code-behind for the dialog that edits a GenericFilterViewModel. It binds the window to the view
 * model and mirrors the default check box into IsDefault. When the window closes without
 * DialogResult set to true by the button, it runs the view model's CancelAndCloseCommand.
 */
using System.Windows;
using System.Windows.Input;
using Selroto.Mse.Controls.Wpf.Playlist.Filter;
using Selroto.Mse.Controls.Wpf.Playlist.Filter.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Playlist.Filter
{    
    public partial class EditFilterWindow : Window
    {
        private readonly GenericFilterViewModel vm;
        public EditFilterWindow(GenericFilterViewModel vm)
        {
            this.vm = vm;
            this.DataContext = vm;
            InitializeComponent();
            // The initial state is copied before the handlers are attached, so loading it does not
            // set ForceUpdateIsDefault or write IsDefault back.
            DefaultCheckBox.IsChecked = vm.IsDefault;
            DefaultCheckBox.Checked += DefaultCheckBox_Checked;
            DefaultCheckBox.Unchecked += DefaultCheckBox_Checked;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void WindowClosed(object sender, System.EventArgs e)
        {
            // DialogResult is a nullable bool, so both null (closed without the button) and false
            // count as a cancel here.
            if (true != DialogResult)
                vm.CancelAndCloseCommand.Execute(null);
        }

        private void DefaultCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetDefaultFilterNameOnViewModel();
        }

        private void SetDefaultFilterNameOnViewModel()
        {
            vm.ForceUpdateIsDefault = true;
            vm.IsDefault = DefaultCheckBox.IsChecked.GetValueOrDefault();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Key presses in the name box raise the force flag while the box is checked, even
            // though IsDefault itself stays the same.
            if (DefaultCheckBox.IsChecked.GetValueOrDefault())
            {
                vm.ForceUpdateIsDefault = true;
            }
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            FilterName.SelectAll();
            FilterName.Focus();
        }
    }
}
