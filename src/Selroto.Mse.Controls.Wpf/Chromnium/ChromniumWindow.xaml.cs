/*
 * Hosts a CefSharp WPF WebView declared in the XAML and exposes it through the Browser property,
 * so callers can drive the embedded browser.
 */
using System.Windows;

namespace Selroto.Mse.Controls.Wpf.Chromnium
{
    /// <summary>
    /// Interaction logic for ChromniumWindow.xaml
    /// </summary>
    public partial class ChromniumWindow : Window
    {
        public ChromniumWindow()
        {
            InitializeComponent();
        }

        public CefSharp.Wpf.WebView Browser { get { return this.web_view; } }

    }
}
