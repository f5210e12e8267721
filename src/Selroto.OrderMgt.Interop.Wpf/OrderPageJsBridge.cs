/*
 * Object exposed to page script as the host interface: it reports the Windows user and relays
 * order events and host-value lookups to the real host. Calls that arrive off the UI thread are
 * marshalled synchronously onto the dispatcher captured in SetHost. While no host is set, each
 * relay returns empty or does nothing.
 */
using System;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

namespace Selroto.OrderMgt.Interop.Wpf
{
    [ComVisible(true)]
    public class OrderPageJsBridge : IOrderMgtHost
    {
        #region Data
        private IOrderMgtHost host;
        private Dispatcher currentDispatcher;
        #endregion

        public void SetHost(IOrderMgtHost host)
        {
            this.host              = host;
            // SetHost must run before any relay call, since the dispatcher is null until then; it
            // captures the application's dispatcher rather than the calling thread's.
            this.currentDispatcher = Application.Current.Dispatcher;
        }

        #region External
        public string GetLoggedInUser()
        {
            var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            if (null==identity)
                return String.Empty;
            // The backslash becomes '+', so DOMAIN\name is returned as DOMAIN+name, the same form
            // the order form substitutes for {user} before escaping.
            return identity.Name.Replace(@"\", "+");
        }

        public void OnOrderCreated(String assetEntry)
        {
            this.InvokeOnDispatcher(() => 
                {
                    if (this.host != null)
                    {
                        this.host.OnOrderCreated(assetEntry);
                    }
                });
        }

        public void OnImageOrderCreated(String expectedMediaUrl)
        {
            this.InvokeOnDispatcher(() => 
                {
                    if (this.host != null)
                    {
                        this.host.OnImageOrderCreated(expectedMediaUrl);
                    }
                });
        }

        public void OnOrderCanceled()
        {
            this.InvokeOnDispatcher(() =>
                {
                    if (this.host != null)
                    {
                        this.host.OnOrderCanceled();
                    }
                });
        }

        public string GetHostKeys()
        {
            return this.InvokeOnDispatcher(() => { return this.host == null ? string.Empty : this.host.GetHostKeys(); });
        }

        public String GetHostValue(string key)
        {
            return this.InvokeOnDispatcher(() => { return this.host == null ? string.Empty : this.host.GetHostValue(key); });
        }

        private T InvokeOnDispatcher<T>(Func<T> function)
        {
            // On the UI thread the function runs inline; on any other thread Invoke blocks the
            // caller until the dispatcher has run it and returns its result.
            if (!this.currentDispatcher.CheckAccess())
            {
                return this.currentDispatcher.Invoke<T>(function);
            }
            else
            {
                return function();
            }
        }

        private void InvokeOnDispatcher(Action action)
        {
            if (!this.currentDispatcher.CheckAccess())
            {
                this.currentDispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }
        #endregion
    }
}
