using System.Windows;

namespace Selroto.Mse.Controls.Wpf.Playlist.DefaultGUI
{
    /// <summary>
    /// Lets the operator pick the default scene and video effects of a playlist. The DataContext
    /// is a DefaultEffectSelectorViewModel; the caller saves it when the dialog returns true.
    /// </summary>
    public partial class DefaultEffectDialog : Window
    {
        public DefaultEffectDialog()
        {
            InitializeComponent();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
