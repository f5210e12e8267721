using System;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// Keeps the previews of a timeline's secondary events up to date while it runs.
    /// </summary>
    public abstract class PreviewOverlayManager : IDisposable
    {
        /// <summary>
        /// Stops following the timeline and drops every preview shown.
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// Requests the previews of all items again, for example after the preview server
        /// changed.
        /// </summary>
        public abstract void RefreshAll();

        public void Dispose()
        {
            Stop();
        }
    }
}
