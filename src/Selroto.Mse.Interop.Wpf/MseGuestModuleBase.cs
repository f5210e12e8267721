/*
 * Shared base for guest modules that talk to an MSE host. All instances share one static
 * connection pool, created lazily on the first SetMseHost with a WPF dispatcher. Each instance
 * keeps its own connection taken from that pool. Construction also routes dialog ownership to the
 * active window, and subclasses can override how a connection is obtained and connected.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Selroto.Interop.Wpf;
using Selroto.Mse.MseClient;
using Selroto.Utilities.General;
using Selroto.Utilities.Wpf;
using IPortableDispatcher = Selroto.Utilities.General.IPortableDispatcher;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true)]
    public abstract class MseGuestModuleBase : GuestModuleBase, IMseGuestModule
    {
        /// <summary>
        /// Static, so every guest module in the process uses the same pool; null until SetMseHost
        /// first runs.
        /// </summary>
        private static MseConnectionPool mseConnPool;

        protected MseGuestModuleBase()
        {
            DialogHelper.SetWindowOwnerFunc = SetActiveWindowAsOwner;
            
            //following is to guarantee that first Window created is not having focus steal issues, i.e. appear as hidden
            //by default behind mainwindow in mse.exe or opened in background in editor process
            new Window();
        }

        protected MseConnection Mse { get; private set; }

        protected MseConnectionPool MseConnectionPool
        {
            get { return mseConnPool; }
        }

         /// <summary>
         /// Reads through the pool, so it throws NullReferenceException if accessed before any
         /// SetMseHost call.
         /// </summary>
         protected IPortableDispatcher Dispatcher
         {
             get { return mseConnPool.Dispatcher; }
         }

        [DllImport("user32.dll", EntryPoint = "GetActiveWindow", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr GetActiveWindow();

        /// <summary>
        /// Creates the pool on first use, then takes this instance's connection and connects it.
        /// Mse is assigned before DoConnect because DoConnect reads it.
        /// </summary>
        public virtual void SetMseHost(string host)
        {
            try
            {
                if (mseConnPool == null)
                    mseConnPool = new MseConnectionPool(PortableDispatcher.GetDispatcher(DispatcherType.Wpf));

                Mse = GetMseConnection(host, mseConnPool);
                DoConnect(host);
            }
            catch (Exception ex)
            {
                Trace.TraceError(Selroto.Utilities.Logging.Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        protected virtual MseConnection GetMseConnection(string host, MseConnectionPool connectionPool)
        {
            return mseConnPool.GetMseConnection(host);
        }

        /// <summary>
        /// Connects only when the connection's host string differs, so repeated calls for the same
        /// host do not reconnect.
        /// </summary>
        protected virtual void DoConnect(string host)
        {
            if (Mse.HostString != host)
                Mse.Connect(host);
        }

        /// <summary>
        /// Uses the calling thread's active window as owner, falling back to the process main
        /// window when there is none (zero handle), and centres the dialog on it.
        /// </summary>
        private static void SetActiveWindowAsOwner(Window window)
        {
            var handle = GetActiveWindow();
            if (handle == IntPtr.Zero)
                handle = Process.GetCurrentProcess().MainWindowHandle;

            var owner = new WindowInteropHelper(window) { Owner = handle };
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
