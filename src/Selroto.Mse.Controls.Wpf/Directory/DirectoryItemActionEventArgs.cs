/*
 * Carries the result of an action on directory items to event handlers. It holds the action, the
 * item it was chosen on and the whole selection. All three are set once in the constructor and are
 * read-only to handlers.
 */
using System;
using System.Collections.Generic;
using Selroto.Mse.Directory;

namespace Selroto.Mse.Controls.Wpf.Directory
{
    public class DirectoryItemActionEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored as passed: items is not copied.
        /// </summary>
        public DirectoryItemActionEventArgs(
            PlaylistDirectoryItem item, IEnumerable<PlaylistDirectoryItem> items, DirectoryAction action)
        {
            SelectedItem = item;
            SelectedItems = items;
            Action = action;
        }

        public DirectoryAction Action { get; private set; }
        public IEnumerable<PlaylistDirectoryItem> SelectedItems { get; private set; }
        public PlaylistDirectoryItem SelectedItem { get; private set; }
    }
}
