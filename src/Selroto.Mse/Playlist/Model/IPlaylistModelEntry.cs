/*
 * Describes one playlist entry as a playlist model holds it. Most of its state is string-valued:
 * naming, timing, status, errors and thumbnail data. Per-channel enable flags and custom
 * attributes are kept in observable dictionaries. An entry is attached to a playlist with Init and
 * detached with UnInit, relays dispatcher controller registration, and raises a channel cursor
 * event that carries a channel name.
 */
using System.ComponentModel;

using Selroto.Collections;
using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Playlist.Model
{
    public interface IPlaylistModelEntry : INotifyPropertyChanged, IDispatcherControlRelay
    {
        event ChannelCursorChangedHandler ChannelCursorChanged;
        
        string EffectDuration { get; set; }
        string ShowAutoDescription { get; set; }
        string InstanceId { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        string Path { get; }
        VizLayer VizLayer { get; set; }
        string ThumbnailUri { get; }
        ExtObjAir ObjAir { get; }
        byte[] ThumbnailData { get; }
        string Loaded { get; }
        string Available { get; }
        string LoadedErrors { get; }
        string AvailableErrors { get; }
        /// <summary>
        /// Unlike CustomAttributes, this dictionary has a setter, so the whole instance can be
        /// swapped and not just its contents.
        /// </summary>
        ObservableDictionary<string, bool> EnabledChannels { get; set; }
        ObservableDictionary<string, string> CustomAttributes { get; }
        PlaylistModel Playlist { get; }
        string ChannelOverride { get; set; }
        string ChannelStatus { get; set; }
        string BeginTime { get; set; }
        string EndTime { get; set; }
        string FixedDuration { get; set; }
        string Duration { get; set; }
        string TakeDuration { get; set; }
        string Timecode { get; set; }
        string BeginAt { get; set; }
        string Effect { get; set; }
        string EffectPath { get; set; }
        string PageStatus { get; set; }
        string GuiColor { get; set; }
        string TimelineError { get; set; }
        string Status { get; set; }
        string TakeCount { get; }
        string MediaId { get; set; }
        string Errors { get; set; }
        string OldName { get; }
        string ObjectId { get; }

        void Init(PlaylistModel playlist);
        void UnInit();
        bool SupportsScheduleCommand(string command);
        /// <summary>
        /// Exposed on the interface so that code outside the entry can raise a change notification
        /// for any of its properties.
        /// </summary>
        void FirePropertyChanged(string propertyName);
    }

    /// <summary>
    /// The handler carries only the channel name, so listeners must look up any other state
    /// themselves.
    /// </summary>
    public delegate void ChannelCursorChangedHandler(string channelName);
}
