/*
 * Code-behind for a status icon: a left mouse press asks the bound model to refresh its status. It
 * accepts either a HandlerViewModel or an OutputViewModel as the data context.
 */
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selroto.Mse.Controls.Wpf.Profile
{
    /// <summary>
    /// Interaction logic for HandlerStatusIcon.xaml
    /// </summary>
    public partial class HandlerStatusIcon : UserControl
    {
        public HandlerStatusIcon()
        {
            InitializeComponent();
        }

        private void StackPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null) { return; }

            // Any other data context, including null, is ignored, so the press does nothing.
            if (element.DataContext is HandlerViewModel)
            {
                ((HandlerViewModel)element.DataContext).Model.RefreshStatus();
            }
            else if (element.DataContext is OutputViewModel)
            {
                ((OutputViewModel)element.DataContext).Model.RefreshStatus();
            }

        }
    }
}
