using System;
using System.Runtime.InteropServices;
using Selroto.Vdf;

namespace Selroto.VideoTimeline.Interop.Wpf
{
    /// <summary>
    /// Fixed Guid and IUnknown layout: hosts bind by vtable slot, so reordering, inserting or
    /// removing members here breaks every compiled COM client; add new members only at the end.
    /// Optional parameters like fetchOverlayTimeline defaulting to true are a C# convenience, so a
    /// COM caller may have to pass the flag explicitly, and the Dispose slot from IDisposable comes
    /// first in the vtable, ahead of GetAssetEntry. SetVideoHostService hands the editor its
    /// callback target, and the host in turn receives an IHostServiceListener through
    /// SetHostServiceListener, so the two sides hold references to each other. OnException passes a
    /// managed Exception across the boundary, and when fatal is true the host must close the
    /// plugin. OnTimelineValidityChanged(false) means SaveTimeline cannot succeed until a valid
    /// timeline is loaded, and OnTimelineSaved reports the outcome with the returned id.
    /// </summary>
    [ComVisible(true)]
    [Guid("9B57CA1B-8911-408B-80EA-CA6DC312C553")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoEditorInterop : IDisposable
    {
        /// <summary>
        /// Returns the asset entry from the Video Editor
        /// </summary>
        /// <returns></returns>
        string GetAssetEntry();

        /// <summary>
        /// Gets the current video editor configuration
        /// </summary>
        /// <returns></returns>
        IVideoEditorConfig GetVideoEditorConfig();

        /// <summary>
        /// Sets the video editor configuration
        /// </summary>
        /// <param name="videoEditorConfig"></param>
        void SetVideoEditorConfig(IVideoEditorConfig videoEditorConfig);

        /// <summary>
        /// Saves the timeline to Video Hub
        /// </summary> 
        /// <returns>Video hub id</returns>
        string SaveTimeline();

        /// <summary>
        /// Sets the asset entry from the asset interop object. Uses the duration lock from the asset entry, to determin 
        /// if we should update the current duration or not
        /// </summary>
        /// <param name="uri">The asset uri</param>
        /// <param name="xml">The asset entry</param>
        /// <param name="fetchOverlayTimeline">Should the Video Editor attempt to fetch an existing overlay timeline</param>
        void SetAssetEntryAndEventXml(string uri, string xml, bool fetchOverlayTimeline=true);

        /// <summary>
        /// Sets the asset entry from a fallback asset entry (clip) and uses a related asset entry to derive
        /// the event feed from (e.g. an event for the latest race). 
        /// </summary>
        /// <param name="uri">The asset uri</param>
        /// <param name="fallbackAssetXml">The clip/fallback asset entry</param>
        /// <param name="secondaryEventFeedXml">The event feed based on the secondary asset entry</param>
        /// <param name="fetchOverlayTimeline">Should the Video Editor attempt to fetch an existing overlay timeline</param>
        void SetAssetEntryWithFallbackAndEventXml(string uri, string fallbackAssetXml, string secondaryEventFeedXml, bool fetchOverlayTimeline = true);

        /// <summary>
        /// Sets the asset entry from the asset interop object.
        /// </summary>
        /// <param name="uri">The asset uri</param>
        /// <param name="xml">The asset entry</param>
        void SetVideoPreviewAndEventXml(string uri, string xml);

        /// <summary>
        /// Gets the event xml from the asset entry
        /// </summary>
        /// <returns></returns>
        string GetEventXml();

        /// <summary>
        /// Sets the Video Host service
        /// </summary>
        /// <param name="service"></param>
        void SetVideoHostService(IVideoHostServiceInterop service);


        /// <summary>
        /// Shows a message on the video player (and disable video playback functionality).
        /// </summary>
        /// <param name="message"></param>
        void ShowMessage(string message);

        /// <summary>
        /// Hides the message and it enables video playback functionality
        /// </summary>
        /// <returns></returns>
        void HideMessage();

        /// <summary>
        /// Enables or Disables the hosted service functionality.
        /// </summary>
        /// <param name="isEnable"></param>
        void EnableHostService(bool isEnable);

        /// <summary>
        /// Clears the loaded timeline
        /// </summary>
        void Clear();

        /// <summary>
        /// Gets the timeline name
        /// </summary>
        /// <returns></returns>
        string GetTimelineName();
    }
}
