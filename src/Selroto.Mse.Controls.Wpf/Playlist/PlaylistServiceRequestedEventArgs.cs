using System;

namespace Selroto.Mse.Controls.Wpf.Playlist
{
    /// <summary>
    /// Base event args for events that request a playlist service.
    /// </summary>
    public class PlaylistServiceRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// Set to true by a subscriber that has provided the requested service, so the host knows
        /// the request was answered.
        /// </summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Event args for event that indicates VDCP Handler dialog has been requested
    /// </summary>
    public sealed class VdcpConfigurationDialogRequestedEventArgs : PlaylistServiceRequestedEventArgs
    {
        private readonly string handlerNameHint;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handlerNameHint">A hint of what to the users may want as the name of the handler</param>
        public VdcpConfigurationDialogRequestedEventArgs(string handlerNameHint)
        {
            // Stored as given with no null check, so the hint may be null or empty and the dialog
            // must cope with either.
            this.handlerNameHint = handlerNameHint;
        }

        /// <summary>
        /// A hint of what to the users may want as the name of the handler
        /// </summary>
        public string HandlerNameHint { get { return handlerNameHint; } }
    }
}
