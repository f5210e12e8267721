/*
 * Extension helpers for folder view models: typed views of a folder's Folders and Entries
 * collections, and two walks up the Parent chain, one testing expansion and one testing ancestry.
 */
using System.Collections.Generic;
using System.Linq;
using Selroto.Browsing.Wpf.Interfaces;

namespace Selroto.Browsing.Wpf
{
    public static class Extensions
    {
        public static IEnumerable<IFolderViewModel> FolderViewModels(this IFolderViewModel folderViewModel)
        {
            return folderViewModel.Folders.Cast<IFolderViewModel>();
        }

        public static IEnumerable<IEntryViewModel> EntryViewModels(this IFolderViewModel folderViewModel)
        {
            return folderViewModel.Entries.Cast<IEntryViewModel>();
        }
        
        /// <summary>
        /// The folder itself is checked as well as every ancestor, and the walk stops at the first
        /// collapsed one; a null folder returns true.
        /// </summary>
        public static bool AllAncestorsAreExpanded(this IFolderViewModel folder)
        {
            while (folder != null)
            {
                if (!folder.IsExpanded) return false;
                folder = folder.Parent;
            }
            return true;
        }

        /// <summary>
        /// A folder counts as its own descendant, since the first comparison is with itself;
        /// identity is by reference, not Equals.
        /// </summary>
        public static bool IsDescendantOf(this IFolderViewModel folder, IFolderViewModel possibleAncestorFolder)
        {
            while (folder != null)
            {
                if (ReferenceEquals(folder, possibleAncestorFolder)) return true;
                folder = folder.Parent;
            }
            return false;
        }
    }
}
