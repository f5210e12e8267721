using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selroto.VizProtocol
{
    /// <summary>
    /// Base class for all viz protocol clients.
    /// </summary>
    public abstract class VizClientBase : IDisposable
    {
        /// <summary>
        /// Set once and never reset.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Returns null unless a derived class overrides it.
        /// </summary>
        public virtual MessageChannel Channel { get { return null; } }

        /// <summary>
        /// Closes the connection to the PURE server and frees any resources used.
        /// </summary>
        public virtual void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Closes the connection to the PURE server and frees any resources used.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from running Dispose(false) after an explicit dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs a PURE query to viz engine
        /// </summary>
        /// <param name="cmd">The query to invoke. Note: Id generation is handled by client.</param>
        /// <returns>A task that returns the string value of a query of type string.</returns>
        public abstract Task<string> QueryVizAsync(string cmd);

        public abstract Task<byte[]> QueryVizIconAsync(string cmd);

        public abstract Task<byte[]> QueryVizCaptureAsync(string cmd);

        /// <summary>
        /// Sends the specified viz commands without waiting for a response (receipt).
        /// </summary>
        /// <param name="commands">The commands to send.</param>
        public abstract void SendCommands(params string[] commands);

        /// <summary>
        /// Sends the specified viz commands without waiting for a response (receipt).
        /// </summary>
        /// <param name="commands">The commands to send.</param>
        public abstract void SendCommands(IEnumerable<string> commands);

        public abstract Task<T> QueryMulti<T>(IEnumerable<Subcommand> commands, IMessageReader<T> multipleResponseReader);

        /// <summary>
        /// Override this method for implementing your own disposal logic.
        /// </summary>
        /// <param name="disposing">Whether or not the instance is being disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Overrides must call this base method, or ThrowIfDisposed will never throw.
            disposed = true;
        }

        /// <summary>
        /// Throws an ObjectDisposedException if this instance has been closed.
        /// </summary>
        protected void ThrowIfDisposed()
        {
            // The flag is read without a lock, so a dispose on another thread may not be seen at
            // once.
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);
        }
    }
}
