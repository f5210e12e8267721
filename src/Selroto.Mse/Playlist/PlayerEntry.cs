/*
 * Declares enums for search direction, cursor value and composite channel state.
 */
using Selroto.Mse.MseClient.XmlBindings.Transformers;
using Selroto.Mse.Playlist.Model;

namespace Selroto.Mse.Playlist
{
    public enum SearchDirection
    {
        Forward,
        Backward
    }

    public enum CursorValue
    {
        None, 
        Current, 
        Parent,
        Next
    }

    public enum CompositeChannelState
    {
        Normal,
        Assigned,
        Unassigned,
        Conflict,
        Override,
        /// <summary>
        /// Cleared and Unavailable are set to 8 and 16, while the earlier members run from 0 to 4;
        /// the enum carries no Flags attribute.
        /// </summary>
        Cleared = 8,
        Unavailable = 16,
    }
}
