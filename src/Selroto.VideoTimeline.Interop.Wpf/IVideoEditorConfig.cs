/*
 * COM-visible IUnknown settings contract made of four get/set pairs: three URI strings and a
 * preview frame rate. VideoEditorGuestModule.SetVideoEditorConfig reads the preview server URI,
 * the frame rate and the update service URI to build its preview and update clients.
 */
using System.Runtime.InteropServices;

namespace Selroto.VideoTimeline.Interop.Wpf
{
    [ComVisible(true)]
    [Guid("DB9F97C4-9263-44D1-B5D4-FEE807494699")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoEditorConfig
    {
        string GetPilotDataServerUri();
        void SetPilotDataServerUri(string dataServerUri);

        int GetPreviewFramesPerSecond();
        void SetPreviewFramesPerSecond(int framesPerSecond);
        
        string GetTimelineUpdateServiceUri();
        void SetTimelineUpdateServiceUri(string tusUri);
        
        string GetPreviewServerUri();
        void SetPreviewServerUri(string uri);
    }
}
