/*
 * Edits a single string, ConceptOverride, which the window's XAML binds to because the window is
 * its own DataContext; the button closes the window with a true result.
 */
using System.Windows;
using System.Windows.Input;

namespace Selroto.Mse.Controls.Wpf.Profile.Views
{
    /// <summary>
    /// Interaction logic for ChannelOutputSettingsWindow.xaml
    /// </summary>
    public partial class ChannelOutputSettingsWindow : Window
    {
        /// <summary>
        /// Defaults to an empty string until the bindings or the caller write a value.
        /// </summary>
        public static readonly DependencyProperty ConceptOverrideProperty = DependencyProperty.Register("ConceptOverride", typeof(string), typeof(ChannelOutputSettingsWindow), new UIPropertyMetadata(string.Empty));
        public string ConceptOverride
        {
            get
            {
                return (string)GetValue(ConceptOverrideProperty);
            }
            set
            {
                SetValue(ConceptOverrideProperty, value);
            }
        }

        public ChannelOutputSettingsWindow()
        {
            InitializeComponent();
            DataContext = this;
            Loaded += ChannelOutputSettingsWindow_Loaded;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Focus is set on Loaded, once the text box is in the visual tree and can take keyboard
        /// focus.
        /// </summary>
        private void ChannelOutputSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(ConceptTextBox);
        }
    }
}
