using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.ServiceModel.Syndication;
using System.Text;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Feeds.Controls.Wpf;
using Selroto.Browsing.Feeds.Models;
using Selroto.Browsing.Wpf.Interfaces;

namespace Selroto.Browsing.Feeds.GraphicHub
{
    /// <summary>
    /// Define a custom feed browser VM whose root folder is filtered by a term
    /// initialized from the constructor's parameter
    /// </summary>
    public class VizGhBrowserViewModel : FeedBrowserViewModel
    {
        private readonly string filterTerm;

        /// <summary>Creates a new instance of the VizGhBrowserViewModel class.</summary>
        public VizGhBrowserViewModel() {}

        /// <summary>Creates a new instance of the VizGhBrowserViewModel class.</summary>
        public VizGhBrowserViewModel(string filterTerm)
        {
            this.filterTerm = filterTerm;
        }

        /// <summary>
        /// Select the Graphic Hub node defined by its path
        /// </summary>
        /// <param name="graphicHubPath">vertursource URL of the node to select</param>
        public bool SelectEntryFromGraphicHubPath(string graphicHubPath)
        {
            if (string.IsNullOrEmpty(graphicHubPath) || RootViewModel == null) return false;

            string term = null;
            const string optionalNodeType = @"*";

            //find out if the selroto source URL contains a node type
            var nodeTypeIndex = graphicHubPath.IndexOf(optionalNodeType, StringComparison.InvariantCulture);
            if (nodeTypeIndex > -1 && nodeTypeIndex + 1 < graphicHubPath.Length)
            {
                term = graphicHubPath.Substring(0, nodeTypeIndex);
                graphicHubPath = graphicHubPath.Substring(nodeTypeIndex + 1);
            }

            // The node type prefix is taken only when the "*" is followed by text; a trailing "*"
            // leaves the whole string as the path and no type filter.
            return RootViewModel.HasLoaded && SelectEntryFromGraphicHubPath(graphicHubPath, term);
        }

        /// <summary>
        /// Get the selected element as a Graphic Hub url
        /// </summary>
        /// <returns>null if its impossible to determined the URL</returns>
        public string GetGraphicHubPathFromSelectedEntry()
        {
            if (SelectedEntry == null || SelectedFolder == null) { return null; }

            // Titles from below the top node down to the selected folder, e.g. "Scenes/News";
            // empty when the folder is the top node.
            var candidate = BuildPathToRoot(SelectedFolder);
            var stringBuilder = new StringBuilder();

            var model = SelectedEntry.Model as FeedEntry;
            if (model != null)
            {
                // The first category in the types scheme becomes the prefix, e.g.
                // "scene*Scenes/News/Intro", which the path parser splits back at the first "*".
                var type = model.Item.Categories
                    .Where(category => category.Scheme == "http://www.selroto.com/types")
                    .Select(category => category.Name)
                    .FirstOrDefault();

                if (type != null)
                {
                    stringBuilder.Append(type);
                    stringBuilder.Append("*");
                }
            }

            stringBuilder.Append(candidate);

            if (SelectedEntry.Title != null)
            {
                if (!string.IsNullOrEmpty(candidate))
                {
                    stringBuilder.Append("/");
                }
                stringBuilder.Append(SelectedEntry.Title);
            }

            return stringBuilder.ToString();
        }

        protected override IFolder CreateRootFolder(string path)
        {
            return new VizGhRootFeedFolder(filterTerm) { Path = path };
        }

        /// <summary>
        /// Ensure through a side effect that the current folder model is loaded and expanded
        /// </summary>
        private static void EnsureFolderIsLoadedAndExpanded(IFolderViewModel folder)
        {
            if (!folder.HasLoaded)
            {
                // Blocks until the refresh finishes so the following folder lookup sees its
                // children; called off the UI thread this is a synchronous wait.
                folder.Refresh().Wait();
            }
            else if (folder.IsLoading || folder.IsLoadingMore)
            {
                // A folder already loaded but still fetching is awaited through its running task
                // instead of starting another refresh.
                folder.RefreshTask.Wait();
            }

            folder.IsExpanded = true;
        }

        private static bool HasParent(IFolderViewModel currentFolder)
        {
            return currentFolder?.Parent != null;
        }

        private static bool IsTopNode(IFolderViewModel currentFolder)
        {
            return currentFolder.Parent == null;
        }

        /// <summary>
        /// Build the path of folder titles from below the top node down to the given folder
        /// </summary>
        private string BuildPathToRoot(IFolderViewModel folder)
        {
            var titles = new LinkedList<string>();
            // Stops before the top node so its title never appears in the path; a null folder
            // yields an empty path.
            for (var currentFolder = folder; HasParent(currentFolder) && !IsTopNode(currentFolder); currentFolder = currentFolder.Parent)
            {
                titles.AddFirst(currentFolder.Title);
            }
            return string.Join("/", titles);
        }

        /// <summary>
        /// Select a node from its name and its parent names
        /// </summary>
        /// <param name="path">Graphic Hub path to locate a node in VE</param>
        /// <param name="term">Optional node type that can be used as extra filter information to locate a node in an ambiguous context</param>
        private bool SelectEntryFromGraphicHubPath(string path, string term)
        {
            // The caller's related-path setting is restored after the walk whatever the outcome.
            var previousMustLoadState = MustLoadRelatedPath;
            MustLoadRelatedPath = false;

            TrySelectAndExpandTopNode();

            string[] subPaths = path.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);

            for (var pathIndex = 0; pathIndex < subPaths.Length - 1; pathIndex++)
            {
                var subPath = subPaths[pathIndex];
                // Related-path loading is switched on only for the last folder before the entry,
                // so intermediate folders load without it.
                if (pathIndex == subPaths.Length - 2) MustLoadRelatedPath = true;

                if (!SelectedFolder.SelectFolderWithTitle(subPath)) break;
                
                EnsureFolderIsLoadedAndExpanded(SelectedFolder);
            }

            // The last path segment names the entry; if a folder step failed, the search runs in
            // the deepest folder reached, so a same-titled entry there can still match.
            var result = SelectedFolder?.SelectEntry(entryViewModel => MatchTitle(entryViewModel, term, subPaths.LastOrDefault()));
            MustLoadRelatedPath = previousMustLoadState;
            return result != null;
        }
        
        private bool MatchTitle(IEntryViewModel entryViewModel, string term, string titleCandidate)
        {
            if (entryViewModel.Title == titleCandidate)
            {
                var model = entryViewModel.Model as FeedEntry;
                // An entry without a feed model, or any call without a type, matches on title
                // alone.
                return term == null || model == null || model.Item.Categories.Any(category => category.Name == term);
            }
            return false;
        }

        private void TrySelectAndExpandTopNode()
        {
            // Selecting the root resets the walk to start from the top node.
            InvokeWithFallbackOnUiThread(()=>
            {
                RootViewModel.IsSelected = true;
            });
        }
    }
}
