using System.Threading.Tasks;
using Selroto.Browsing.Feeds.GraphicHub;
using Selroto.Browsing.Feeds.Models;
using Selroto.Browsing.Wpf.Interfaces;
using Selroto.Vdf.Controls.Wpf.APISuggestion;
using System;
using System.Text;

namespace Selroto.Vdf.Controls.Wpf
{
    public class VizGhFeedBrowserManager
    {
        private VizGhBrowserViewModel vizGhBrowserViewModel;

        private string selectedEntryPath;
        private bool isInitialized;

        public VizGhBrowserViewModel VizGhBrowserVm { get { return this.vizGhBrowserViewModel; } } 

        /// <summary>
        /// Initializes the Viz Graphic Hub Browser.
        /// </summary>
        /// <param name="resources">The resources used to create the web requests of the browser.
        /// Setting that property to null will make the browser use its default download.</param>
        /// <param name="filterTerm">The filterTerm that can be used to filter on the Graphic Hub path.</param>
        /// <param name="source">The source URI of the Graphic Hub feed to browse.</param>
        public void Initialize(IEditorResources resources, string filterTerm, Uri source)
        {
            // Only the first successful call takes effect; a call that failed for lack of a feed
            // Uri may be repeated.
            if (isInitialized)
            {
                return;
            }

            this.vizGhBrowserViewModel = new VizGhBrowserViewModel(filterTerm)
            {
                Settings =
                {
                    SortMode = BrowserSortMode.Select,
                    FolderSortMode = BrowserSortMode.Select
                },
                AutoLoadOnExpand = false,
                FeedUri = source
            };

            var vm = this.vizGhBrowserViewModel;

            if (vm.FeedUri == null)
            {
                // With no feed Uri the error is shown in the current folder and the manager stays
                // uninitialised, so Load does nothing.
                vm.CurrentFolder.LastError =
                    "Unable to browse resources since a connection couldn't be established to Viz Graphic Hub.";
                return;
            }

            if (resources != null)
            {
                // When resources are given, downloads go through their web requests instead of the
                // browser's default download.
                vm.DownloadUriFunc = uri => new DownloadUriResult(resources.CreateWebRequest(new Uri(uri)).GetResponse());
            }

            this.isInitialized = true;
        }


        /// <summary>
        /// Loads the specified path in the Viz Graphic Hub Browser.
        /// <c>Initialize</c> should be called prior to this method.
        /// </summary>
        /// <param name="path">The path that should be loaded in Viz Graphic Hub.</param>
        public void Load(string path)
        {
            if (!isInitialized)
            {
                return;
            }

            this.selectedEntryPath = path;

            // Both continuations report errors: one for a failed selection and one for a failed
            // refresh.
            var task = this.vizGhBrowserViewModel.Refresh();
            
            task.ContinueWith(this.SelectEntry)
                .ContinueWith(t => this.HandleError(t));

            task.ContinueWith(this.HandleError);
        }

        private void SelectEntry(Task loadingTask)
        {
            if (!this.vizGhBrowserViewModel.SelectEntryFromGraphicHubPath(this.selectedEntryPath))
            {
                return;
            }

            // The user-selection command runs on the dispatcher of the folder collection, since
            // the continuation may run on a worker thread.
            this.vizGhBrowserViewModel.Folders.Dispatcher.Invoke(
                delegate
                    {
                        //we also need to raise the user action on the model
                        this.vizGhBrowserViewModel.EntrySelectedByUserCommand.Execute(this.vizGhBrowserViewModel.SelectedEntry);
                    });
        }

        private void HandleError(Task task)
        {
            // A faulted task reports its message plus each inner message, one per line; otherwise
            // a folder error, if any, is shown.
            if (task != null && task.Exception != null)
            {
                var exceptionMessageStringBuilder = new StringBuilder(task.Exception.Message);

                foreach (var ex in task.Exception.InnerExceptions)
                {
                    exceptionMessageStringBuilder.Append(Environment.NewLine);
                    exceptionMessageStringBuilder.Append(ex.Message);
                }

                this.vizGhBrowserViewModel.LastError = exceptionMessageStringBuilder.ToString();
            }
            else if (this.vizGhBrowserViewModel.CurrentFolder != null &&
                this.vizGhBrowserViewModel.CurrentFolder.HasError)
            {
                this.vizGhBrowserViewModel.LastError = this.vizGhBrowserViewModel.CurrentFolder.LastError;
            }
        }
    }
}
