using System;
using System.Runtime.InteropServices;

namespace Selroto.VideoTimeline.Interop.Wpf
{
     /// <summary>
    /// Interface for talking to the Video Host Service (Ajax)
    /// </summary>
    [ComVisible(true)]
    [Guid("58526E2E-90ED-4EB1-9472-6FA5099E32D9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoHostServiceInterop
    {
         /// <summary>
        /// Open the video in the editor
        /// </summary>
        /// <param name="id"></param>
        void EditItem(string id);

        /// <summary>
        /// Select an existing item for Quencher
        /// </summary>
        void SelectItemToAdd();

        /// <summary>
        /// Sets the hosted service listener. Used to communicate events from hosted service
        /// to Video Editor
        /// </summary>
        /// <param name="listener"></param>
        void SetHostServiceListener(IHostServiceListener listener);

        /// <summary>
        /// Gets the app server name
        /// </summary>
        /// <returns></returns>
        string GetAppServer();

        /// <summary>
        /// Gets the payload uri template
        /// </summary>
        /// <returns></returns>
        string GetPayloadUriTemplate();

        /// <summary>
        /// Callback: When an error has occured in the Video Editor 
        /// </summary>
        /// <param name="message"></param>
        void LogError(string message);

        /// <summary>
        /// Handles exceptions. When the fatal flag is set it indicates the plugin must be closed.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="fatal"></param>
        void OnException(Exception exception, bool fatal);

        /// <summary>
        /// The call back for when the timeline changes (roundtrip) in the Video Editor
        /// </summary>
        void OnTimelineChanged();

        /// <summary>
        /// Notifies the Host service that the timeline has been saved
        /// </summary>
        /// <param name="success"></param>
        /// <param name="id"></param>
        /// <param name="message"></param>
        void OnTimelineSaved(bool success, string id, string message);

        /// <summary>
        /// Called when the validity of the timeline has changed. I.e when a non recoverable timeline 
        /// has been loaded, In this state the timeline cannot be saved
        /// </summary>
        /// <param name="isTimelineValid"></param>
        void OnTimelineValidityChanged(bool isTimelineValid);
    }
}
