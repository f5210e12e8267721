/*
 * Binds the CEF web view to the JS bridge: the bridge is registered as the page's "external"
 * object, and an embedded GlobalScope.js script is read once and evaluated after every completed
 * load. HomeUrl navigates the browser by setting its address.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using CefSharp;
using CefSharp.Wpf;

namespace Selroto.OrderMgt.Interop.Wpf
{
    public class WebWrapper
    {
        public WebWrapper(WebView webView, OrderPageJsBridge bridge)
        {
            this.browser = webView;
            this.jsBridge = bridge;
            this.globalScript = GetGlobalScopeScript();
            this.Initialize();
        }

        public String HomeUrl
        {
            get { return this.homeUrl; }
            set
            { 
                this.homeUrl = value;
                // new Uri throws on a malformed or relative URL, so an invalid home URL fails here
                // before any navigation.
                this.browser.Address = new Uri(this.homeUrl).OriginalString;
            }
        }

        public void SetHost(IOrderMgtHost host)
        {
            this.jsBridge.SetHost(host);
        }

        private static String GetGlobalScopeScript()
        {
            // The resource name is the class namespace plus ".GlobalScope.js"; if that resource is
            // missing, the stream is null and construction fails.
            using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(WebWrapper).Namespace + ".GlobalScope.js"))
            using (var reader = new StreamReader(resourceStream))
            {
                return reader.ReadToEnd();
            }
        }

        private void Initialize()
        {
            this.browser.LoadCompleted += this.WebViewLoadCompleted;
            this.browser.ConsoleMessage += (sender, e) =>
            {
            };
            this.browser.RegisterJsObject("external", this.jsBridge);
        }

        private void WebViewLoadCompleted(object sender, LoadCompletedEventArgs url)
        {
            this.browser.EvaluateScript(this.globalScript);
        }

        private readonly WebView browser;
        private readonly OrderPageJsBridge jsBridge;
        private readonly String globalScript;

        private String homeUrl;
    }
}
