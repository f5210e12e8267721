/*
 * WPF form that hosts the embedded browser: it initializes CEF, wraps the web view with a JS
 * bridge, and expands URL placeholders before loading. SetCallback should come before SetHomeUrl,
 * because host-provided placeholder values are looked up through the stored host and become empty
 * without it. The Go button applies the same placeholder expansion to a typed URL.
 */
using System;
using System.Security.Principal;
using CefSharp;
using System.Windows;
using CefSharp.Wpf;

namespace Selroto.OrderMgt.Interop.Wpf
{
    public partial class OrderForm : IDisposable
    {
        private readonly WebWrapper wrapper;
        private IOrderMgtHost hostInterface;

        public OrderForm()
        {
            InitializeComponent();

            var settings = new Settings()
            {
                PackLoadingDisabled = false
            };
            // CEF is initialized here, before the wrapper registers the bridge on the web view.
            CEF.Initialize(settings);

            this.wrapper = new WebWrapper(this.WebView, new OrderPageJsBridge());
            // The debug panel starts collapsed; the guest module may change it after construction.
            this.IsDebugToolsVisible = false;
        }

        public bool IsDebugToolsVisible
        {
            get
            {
                return this.DebugPanel.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                this.DebugPanel.Visibility = value?System.Windows.Visibility.Visible:System.Windows.Visibility.Collapsed;
            }
        }

        public void SetCallback(IOrderMgtHost host)
        {
            this.hostInterface = host;
            this.wrapper.SetHost(host);
        }

        public void SetHomeUrl(String url)
        {
            url = this.ReplaceUrlPlaceholders(url);
            this.wrapper.HomeUrl = url;
        }

        public void Dispose()
        {
            this.WebView.Dispose();
        }

        private String ReplaceUrlPlaceholders(String url)
        {
            // Note that the '+' will not be decoded:
            var loggedInUser = this.GetLoggedInUser().Replace(@"\", "+");
            // {user} is replaced first, so the generic replacer never treats it as a host key;
            // DOMAIN\name becomes DOMAIN+name and then DOMAIN%2Bname.
            url = url.Replace(@"{user}", Uri.EscapeDataString(loggedInUser));

            url = TemplateUriReplacer.Replace(url, key =>
            {
                // Without a host, every remaining placeholder becomes an empty string.
                return this.hostInterface != null ? this.hostInterface.GetHostValue(key) : String.Empty;
            });

            return url;
        }

        private String GetLoggedInUser()
        {
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            if (null == identity)
                return String.Empty;
            return identity.Name;
        }

        private void Button_Debug_Click(object sender, RoutedEventArgs e)
        {
            this.WebView.ShowDevTools();
        }

        private void Button_Go_Click(Object sender, RoutedEventArgs e)
        {
            var newUrl = this.ReplaceUrlPlaceholders(this.UrlBox.Text);
            this.WebView.Load(newUrl);
        }
    }
}
