/*
 * Lets COM clients switch auto-reconnect on or off for an MSE connection that the shared pool has
 * already registered. The only operation validates its input and the pool state and throws instead
 * of creating anything. Some guest module must already have set the MSE host for that name, which
 * creates the pool and the connection.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Media;
using Selroto.Interop.Wpf;
using Selroto.Mse.MseClient;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// A module for exposing the MSE connection pool to COM clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("5309DE7F-3467-4366-89DD-E8B6A76D7FBF")]
    public class MseConnectionPoolGuestModule : MseGuestModuleBase, IMseConnectionPool
    {
        /// <summary>
        /// Fails in three ways. An empty or null host name raises ArgumentNullException. A missing
        /// pool or an unregistered host raises InvalidOperationException. Only an existing
        /// connection is looked up, so no new connection is opened.
        /// </summary>
        public void SetAutoReconnectForHost(string hostName, bool autoReconnect)
        {
            if (string.IsNullOrEmpty(hostName))
            {
                throw new ArgumentNullException(nameof(hostName),
                    "An MSE host name must be given for setting an auto-reconnect flag.");
            }

            if (MseConnectionPool == null)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                    "Could not set an auto-reconnect flag for host {0} because the connection pool doesn't exist " +
                    "yet. You need to set the MSE host for any guest module before calling this.",
                    hostName));
            }

            MseConnection mseConnection;
            if (!MseConnectionPool.TryGetExistingMseConnection(hostName, out mseConnection))
            {
                throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture,
                    "Could not set an auto-reconnect flag for host {0} because the connection pool hasn't " +
                    "yet registered a connection for it yet. You need to set the MSE host for any guest module " +
                    "before calling this.",
                    hostName));
            }

            // Sets the flag on the model of the connection found for this host name.
            mseConnection.MseConnectionModel.AutoReconnect = autoReconnect;
        }

        /// <summary>
        /// This guest has no GUI.
        /// </summary>
        protected override Visual CreateVisual()
        {
            // This module serves only the connection-pool API, so asking it for a visual fails.
            throw new NotSupportedException("This guest has no GUI.");
        }
    }
}
