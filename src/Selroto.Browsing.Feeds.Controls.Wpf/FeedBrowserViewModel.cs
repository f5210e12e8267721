#region using

using System;
using Selroto.Browsing.Wpf.Interfaces;
using static Selroto.Browsing.Wpf.Extensions;
using Selroto.Browsing.Wpf.ViewModels;
using Selroto.Browsing.Feeds.Models;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Feeds.Interfaces;
using Selroto.Browsing.Core.Models;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using Selroto.Browsing.Core;
#endregion

namespace Selroto.Browsing.Feeds.Controls.Wpf
{
    /// <summary>
    /// A view model for a component for showing a Feed list and Entries.
    /// </summary>
    public class FeedBrowserViewModel : BrowserViewModel
    {
        #region Private Fields

        // default function
        private Func<string, IDownloadUriResult> downloadUriFunc = FeedFolder.DefaultUriGetterFunc;

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the URI for the feed.
        /// </summary>
        public Uri FeedUri
        {
            get
            {
                if (RootViewModel == null || RootViewModel.Path == null)
                {
                    return null;
                }
                // Throws UriFormatException if Path is not a valid absolute URI.
                return new Uri(RootViewModel.Path);
            }           
            set
            {
                // The first assignment builds the root folder; later ones only change its path, so
                // the root view model stays the same instance.
                string path = (value != null) ? value.ToString() : null;
                // Create a new folder if we do not have one yet. 
                if (RootViewModel == null)
                {
                    var root = CreateRootFolder(path);
                    var rootViewModel = this.CreateSubFolderViewModel(root);
                    this.Add(rootViewModel);
                }
                else
                {
                    RootViewModel.Path = path;
                }
            }
        }

        /// <summary>
        /// Looks up the Uri for the currently selected Entry.
        /// </summary>
        public Uri SelectedEntryUri
        {
            get
            {
                //Do not use SelectedEntryPath here.
                if (SelectedEntry == null)
                {
                    return null;
                }

                Uri uri;
                if (Uri.TryCreate(SelectedEntry.Path, UriKind.Absolute, out uri) == false)
                {
                    return null;
                }
                return uri;
            }            
            set
            {
                // A null value is ignored, so the current selection is not cleared.
                if (value != null)
                {
                    SelectedEntryPath = value.ToString();
                }                
            }
        }

        public FeedEntry SelectedFeedEntry
        {
            get
            {
                EntryViewModel entryViewModel = SelectedEntry as EntryViewModel;
                
                if (entryViewModel == null)
                {
                    return null;
                }

                return entryViewModel.Model as FeedEntry;                
            }
        }

        public SyndicationFeed SyndicationFeedForSelectedFeedEntry
        {
            get
            {
                var selectedFeedEntry = SelectedFeedEntry;
                if (selectedFeedEntry!=null)
                {
                    return selectedFeedEntry.Feed;
                }
                return null;
            }
        }

        public Func<FeedEntry, Uri> SelectedContentUriFunc
        { 
            get; 
            set;
        }

        public Func<string, IDownloadUriResult> DownloadUriFunc 
        { 
            get
            {
                return downloadUriFunc;
            }
            set
            {
                // Null resets to the default getter, so the null check in CreateRefreshContext
                // never takes its fallback branch.
                downloadUriFunc = value?? FeedFolder.DefaultUriGetterFunc;
            }
        }
        public Uri SelectedContentUri
        {
            get
            {
                if (SelectedFeedEntry != null)
                {                    
                    if (SelectedContentUriFunc == null)
                    {
                        return null;
                    }

                    return SelectedContentUriFunc.Invoke(SelectedFeedEntry);
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the FeedEntryViewModel for the currently selected Model.
        /// </summary>
        public FeedEntryViewModel SelectedFeedEntryViewModel
        {
            get
            {
                // Throws InvalidCastException if the selected entry is some other view model type.
                return (FeedEntryViewModel)SelectedEntry;
            }            
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Looks up the RootViewModel.
        /// </summary>
        protected FolderViewModel RootViewModel
        {
            get
            {
                // If we have a root, return it, else return null.                
                return (this.RootFolders.Count > 0 ? this.RootFolders[0] : null) as FolderViewModel;
            }
        }

        #endregion

        /// <summary>
        /// Creates the RefreshContext
        /// </summary>
        /// <param name="refreshPath">The Absolute Path we want to refresh.</param>
        /// <param name="filterOrSearchText">Specification for how to filter existing items.</param>
        public override IRefreshContext CreateRefreshContext(CancellationToken token, ICredentials credentials, string refreshPath, string filterOrSearchText)
        {
            if (DownloadUriFunc == null)
            {
                return base.CreateRefreshContext(token, credentials, refreshPath, filterOrSearchText);
            }

            // Create and populate the refresh context
            return new FeedRefreshContext()
            {
                Token = token,
                Credentials = credentials,
                Path = refreshPath,
                SearchText = filterOrSearchText,
                DownloadUriFunc = DownloadUriFunc,
                MustLoadRelatedPath = this.MustLoadRelatedPath,
            };
        }

        /// <summary>
        /// Attempts to select an Entry with the supplied id in the currently selected FolderViewModel.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>True if an Entry was found with that id, else False</returns>
        public bool SelectEntryWithId(string id)
        {
            bool isSelected = false;
            if (this.SelectedFolder != null)
            {
                // Matches by SyndicationItem.Id with ordinal equality; with duplicate ids the
                // first match is selected.
                var entryViewModel = this.SelectedFolder.EntryViewModels().FirstOrDefault(evm => evm.Model is FeedEntry && ((FeedEntry)evm.Model).Item.Id == id);
                if ( entryViewModel != null)
                {
                    this.SelectedFolder.Entries.MoveCurrentTo(entryViewModel);
                    isSelected = true;
                }
            }            
            return isSelected;
        }
        /// <summary>
        /// Gets the content for the currently selected entry.
        ///     If the Content is a link to more content that is retrived and stored in ContentText.
        /// </summary>
        public ContentResult GetSelectedContent()
        {
            // Blocks until any download ends; calling this on the UI thread stalls the UI while
            // linked content is fetched.
            return GetSelectedContentAsync().Result;
        }
        
        /// <summary>
        /// Failures are returned in ErrorMessage rather than thrown. Only URL content needs an
        /// actual background download; other content is returned as a completed task.
        /// </summary>
        public Task<ContentResult> GetSelectedContentAsync()
        {
            var result = new ContentResult();

            if (SelectedFeedEntry == null)
            {
                var source = new TaskCompletionSource<ContentResult>();
                result.ErrorMessage = "No item selected.";
                source.SetResult(result);
                return source.Task;
            }
            
            var item = SelectedFeedEntry.Item;
             if (item.Content != null)
            {
                result.ContentType = item.Content.Type;

                // Delegates determination of content to content type.
                var urlContent = item.Content as UrlSyndicationContent;
                // Is it a URL to more content?
                if (urlContent != null)
                {
                    result.ContentUri = urlContent.Url;                   
                    // The download runs on a worker thread and the continuation fills in the same
                    // result object captured above.
                    return Task.Factory.StartNew(() => DownloadUriFunc(urlContent.Url.ToString()))
                                .ContinueWith(t => 
                                {
                                    if (t.Exception != null)
                                    {
                                         result.ErrorMessage = t.Exception.Flatten().InnerException.ToString();
                                        return result; // Here we return a result with an error msg, instead of throwing an exception.
                                    }
                                    else
                                    {
                                        // Any status other than 200 counts as an error, for
                                        // example a redirect status of 301 that was not followed.
                                        if (t.Result.StatusCode != HttpStatusCode.OK)
                                        {
                                            result.ErrorMessage = t.Result.StatusCode.ToString();
                                        }
                                        else
                                        {
                                            result.ContentText = t.Result.Content;
                                        }
                                    }
                                    return result;
                                });
                }
                else
                {
                    // Is it XML we should transform?
                    var xmlContent = item.Content as XmlSyndicationContent;
                    if (xmlContent != null)
                    {
                        // Write the Atom Entry content to an XML writer
                        var sw = new StringWriter();
                        var xtw = new XmlTextWriter(sw);
                        // The content is wrapped in a "temp" element so it parses as one root; the
                        // first child is the original payload.
                        xmlContent.WriteTo(xtw, "temp", string.Empty);
                        var doc = XElement.Parse(sw.GetStringBuilder().ToString());

                        // Read the Atom Entry XMLContent
                        var node = doc.FirstNode;
                        // Only the first node is kept; any sibling nodes after it are dropped.
                        result.ContentText = node.ToString(SaveOptions.None);
                    }
                    else
                    {
                        // Any other content kind reaches here; a type that is not text makes
                        // textContent null and throws.
                        var textContent = item.Content as TextSyndicationContent;
                        result.ContentText = textContent.Text;
                    }
                }
            }
            var src = new TaskCompletionSource<ContentResult>();
            src.SetResult(result);

            return src.Task;
        }

        #region Protected Virtual Methods

        protected override void OnSelectedEntryChanged()
        {
            base.OnSelectedEntryChanged();

            // These derived properties depend on SelectedEntry, so bindings on them need notifying
            // too.
            FirePropertyChanged("SelectedEntryUri");
            FirePropertyChanged("SelectedFeedEntry");
            FirePropertyChanged("SelectedContentUri");
            FirePropertyChanged("SelectedFeedEntryViewModel");
        }

        protected override FolderViewModel CreateSubFolderViewModel(IFolder ifolder)
        {
            return new FeedFolderViewModel(ifolder, this, null);
        }

        protected virtual IFolder CreateRootFolder(string path)
        {
            var root = new FeedFolder(null);
            root.Path = path;
            return root;
        }
        #endregion

    }
}
