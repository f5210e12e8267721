/*
 * Code-behind for a search box control: when its text box loses focus, the selected folder's
 * immediate-filter command runs with a null parameter.
 */
using System.Windows;
using System.Windows.Controls;
using Selroto.Browsing.Wpf.Interfaces;

namespace Selroto.Browsing.Controls.Wpf
{
    /// <summary>
    /// Interaction logic for BrowserSearchBox.xaml
    /// </summary>
    public partial class BrowserSearchBox : UserControl
    {
        public BrowserSearchBox()
        {
            InitializeComponent();
        }

        private void TextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var searchBoxModel = DataContext as IBrowserViewModel;
            // A data context of any other type, or none, leaves the filter untouched.
            if (searchBoxModel != null)
                searchBoxModel.SelectedFolder.ImmediateFilter.Execute(null);
        }
    }
}
