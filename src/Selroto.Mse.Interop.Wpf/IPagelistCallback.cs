using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Callbacks the page list makes into its native host.
    /// </summary>
    [Guid("BD5AF7C8-A347-43B0-92B2-58242B225154")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPagelistCallback
    {
        /// <summary>
        /// Called in response to <see cref="IPageList.CopyWithOffset"/>,
        /// <see cref="IPageList.MoveWithOffset"/>, <see cref="IPageList.CopyToNumber"/>
        /// and <see cref="IPageList.MoveToNumber"/>, to report the new status of the page,
        /// e.g. from NEW to OK, or from OK to OUT_OF_SYNC.
        /// </summary>
        void PageStatusChanged(IPlaylistEntry entry);

        /// <summary>
        /// Called when a page is renamed by a call to
        /// <see cref="IPageList.CopyWithOffset"/>, <see cref="IPageList.MoveWithOffset"/>,
        /// <see cref="IPageList.CopyToNumber"/> and <see cref="IPageList.MoveToNumber"/>.
        /// </summary>
        void PageRenamed(IPlaylistEntry entry);

        /// <summary>
        /// Called when the page list was fully loaded by the control. After this call
        /// <see cref="IPageList.GetPageNames"/> will return the true list
        /// of pages.
        /// </summary>
        void PageListLoaded();

        void PageInserted(String entryName);
        /// <summary>
        /// Raised before a page is inserted, so the host can stop the insert through the returned
        /// value.
        /// </summary>
        bool BeforePageInserted(String entryName);
        /// <summary>
        /// Forwards an event from the PepTalk events folder set by SetPepTalkEventsRoot.
        /// </summary>
        void PepTalkEvent(String eventType, String fullPath, String subPath, String name, String valueText);
    }
}
