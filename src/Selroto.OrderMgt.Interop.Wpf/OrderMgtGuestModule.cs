/*
 * COM-visible guest module that builds the order form lazily and keeps its settings until the form
 * exists. Callback, home URL and debug visibility are stored in fields and forwarded to the form
 * when there is one; CreateVisual replays them onto a new form. SetHomeUrlAndCallback sets the
 * callback before the URL so that placeholder lookups reach the host. Dispose releases the form
 * and clears the field, so later setters only update the fields.
 */
using System;
using System.Windows.Media;
using System.Runtime.InteropServices;
using Selroto.Interop.Wpf;

namespace Selroto.OrderMgt.Interop.Wpf
{
    [ComVisible(true)]
    public class OrderMgtGuestModule : GuestModuleBase, IOrderMgtInterop
    {
        #region Implementation data
        private OrderForm window;
        private IOrderMgtHost callback;
        /// <summary>
        /// Default address, used when the host supplies none before the visual is created.
        /// </summary>
        private String homeUrl = "http://localhost:8888/";
        private bool isDebugToolsVisible = false;
        #endregion

        #region COM exports
        public bool IsDebugToolsVisible{
            // Reads false while no form exists; unlike SetIsDebugToolsVisible, the setter does not
            // keep the value for a later form.
            get { return this.window != null && this.window.IsDebugToolsVisible; }
            set
            {
                if (this.window != null)
                {
                    this.window.IsDebugToolsVisible = value;
                }
            }
        }

        public void SetHomeUrlAndCallback(String url, IOrderMgtHost host)
        {
            this.SetCallback(host);
            this.SetHomeUrl(url);
        }

        public void SetIsDebugToolsVisible(bool visible)
        {
            this.isDebugToolsVisible = visible;
            if (this.window != null)
            {
                this.window.IsDebugToolsVisible = visible;
            }
        }

        public void Dispose()
        {
            if (this.window != null)
            {
                this.window.Dispose();
            }
            this.window = null;
        }
        #endregion

        #region Implementation of GuestModule
        public void SetCallback(IOrderMgtHost host)
        {
            this.callback = host;
            if (this.window != null)
            {
                this.window.SetCallback(host);
            }
        }

        public void SetHomeUrl(String url)
        {
            this.homeUrl = url;
            if (this.window != null)
            {
                this.window.SetHomeUrl(url);
            }
        }

        protected override Visual CreateVisual()
        {
            this.window = new OrderForm();
            this.window.SetCallback(this.callback);
            this.window.SetHomeUrl(this.homeUrl);

            this.window.IsDebugToolsVisible = this.isDebugToolsVisible;
            return this.window;
        }
        #endregion
    }
}
