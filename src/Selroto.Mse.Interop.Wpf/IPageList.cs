using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// COM page list; a callback must be set to learn when loading finishes.
    /// </summary>
    [Guid("26F54043-A69E-422C-A1AC-74EF70075257")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPageList
    {
        void SetCallback(IPagelistCallback hostCallback);
            
        /// <summary>
        /// Returns the path corresponding to the page.
        /// </summary>
        String GetPath(String pageName);


        /// <summary>
        /// nameIsUiName tells whether name is the UI label or the stored group name.
        /// </summary>
        String GetGroupPath(String name, bool nameIsUiName);
        IInteropList GetGroupNames(bool namesForUi);


        IPlaylistEntry GetEntry(String pageName);
        /// <summary>
        /// Only complete after IPagelistCallback.PageListLoaded has been raised.
        /// </summary>
        IInteropList GetPageNames();
            
        /// <summary>
        /// Copy the pages in pageNames with offset *offset*.
        /// </summary>
        /// <param name="offset">The offset number.</param>
        /// <param name="pageNames">
        /// A newline separeted list of page names that will provide input data. Cannot be null or empty.
        /// </param>
        void CopyWithOffset(Int32 offset, IInteropList pageNames);

        /// <summary>
        /// Move the pages in pageNames with offset *offset*.
        /// </summary>
        /// <param name="offset">The offset number.</param>
        /// <param name="pageNames">
        /// A newline separeted list of page names that will provide input data. Cannot be null or empty.
        /// </param>
        void MoveWithOffset(Int32 offset, IInteropList pageNames);
            
        /// <summary>
        /// Copy the pages in pageNames the the new number.
        /// </summary>
        /// <param name="newNumber">The new number.</param>
        /// <param name="pageNames">
        /// A newline separeted list of page names that will provide input data. Cannot be null or empty.
        /// </param>
        void CopyToNumber(Int32 newNumber, IInteropList pageNames);

        /// <summary>
        /// Move the pages in pageNames the the new number.
        /// </summary>
        /// <param name="newNumber">The new number.</param>
        /// <param name="pageNames">
        /// A newline separeted list of page names that will provide input data. Cannot be null or empty.
        /// </param>
        void MoveToNumber(Int32 newNumber, IInteropList pageNames);

        /// <summary>
        /// Sets the root path of the PepTalk event folder.
        /// </summary>
        /// <param name="path">Path to root PepTalk event folder.</param>
        void SetPepTalkEventsRoot(String path);
    }
}
