/*
 * Wraps one IFolder for WPF binding. RefreshCore loads the folder's children on the browser's
 * background scheduler, then OnRefreshFinished runs on the GUI scheduler and splits the results
 * into sub-folder view models and entry view models, held in observable collections behind
 * ListCollectionViews. Expansion, login, paging and searchable filtering all start refreshes
 * through RefreshCore, which cancels the previous token source and chains onto any pending
 * RefreshTask so runs happen one after another. SelectPath walks down the tree by path prefix,
 * blocking on refreshes, and falls back to asking the model for ancestors. Browser must be set
 * before any refresh, and the GUI scheduler must run on the Dispatcher's thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Core.Models;
using Selroto.Browsing.Wpf.Interfaces;
using Selroto.Utilities.General;

namespace Selroto.Browsing.Wpf.ViewModels
{
    [DebuggerDisplay("Title = {Title}, IsSelected = {IsSelected}, IsExpanded = {IsExpanded}, Entries = {Entries.Count}, Folders = {Folders.Count}")]
    public class FolderViewModel : BaseViewModel, IFolderViewModel
    {
        private readonly IFolder folder;
        /// <summary>
        /// Backing store for the Folders view; subclasses and other instances can read or write it,
        /// and an unloaded child may hold only the shared DummyFolderViewModel placeholder.
        /// </summary>
        protected readonly OptimizedObservableCollection<IFolderViewModel> FolderViewModels = new OptimizedObservableCollection<IFolderViewModel>();
        private readonly OptimizedObservableCollection<IEntryViewModel> entryViewModels = new OptimizedObservableCollection<IEntryViewModel>();
        private string lastError = string.Empty;
        private bool isLoading;
        private bool isSelected;
        private bool hasLoaded;
        private bool hasLoadedRelatedPath;
        private bool isExpanded;
        private bool hasError;
        /// <summary>
        /// Source of the newest RefreshCore run; the next run cancels it, and OnRefreshFinished
        /// clears it only if it is still that run's own source.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Non-null while a refresh chain is pending; RefreshCore chains new work after it, and
        /// OnRefreshFinished sets it back to null.
        /// </summary>
        private Task refreshTask;
        private bool authorizationRequired;
        private bool canSearch;
        private string path;
        private string title;
        private DateTime lastUpdated;
        private int? count;
        private int? folderCount;
        private int? entryCount;
        private string filter;
        private bool canShowMore;
        private IPagingViewModel paging;
        private bool isLoadingMore;
        /// <summary>
        /// Last item reported by Entries_CurrentChanged, so repeated CurrentChanged events for the
        /// same item raise no notification.
        /// </summary>
        private object previousCurrentEntry;
        /// <summary>
        /// folder is read at once and so must not be null; browser and parent are optional here,
        /// but refreshing, selecting and searchable filtering later dereference Browser.
        /// </summary>
        public FolderViewModel(IFolder folder, IBrowserViewModel browser = null, IFolderViewModel parent = null)
        {
            this.folder = folder;
            title = folder.Title;
            path = folder.Path;
            lastUpdated = folder.LastUpdated;
            // Only ISearchable folders can start as searchable; OnRefreshFinished recomputes this
            // after every refresh.
            var searchable = folder as ISearchable;
            if (searchable != null)
                canSearch = searchable.CanSearch;
            Parent = parent;
            Browser = browser;
            // The views add a current item, sorting and filtering on top of the collections
            // without changing the collections themselves.
            Folders = new ListCollectionView(FolderViewModels);
            Entries = new ListCollectionView(entryViewModels);
            Folders.CurrentChanged += Folders_CurrentChanged;
            Entries.CurrentChanged += Entries_CurrentChanged;
            // Login is enabled only when the command parameter is a PasswordBox and UserName is
            // not empty.
            LoginCommand = new RelayCommand(obj => Login(obj as PasswordBox), obj => obj is PasswordBox && !string.IsNullOrEmpty(UserName));
            ClearFilterCommand = new RelayCommand(_ => Filter = string.Empty, _ => !string.IsNullOrEmpty(Filter));
            MoveSelectedEntryToNext = new RelayCommand(_ => Entries.MoveCurrentToNext(), _ => Entries.Count > 0);
            MoveSelectedEntryToPrevious = new RelayCommand(_ => Entries.MoveCurrentToPrevious(), _ => Entries.Count > 0);
            ImmediateFilter = new RelayCommand(_ => FilterImmediately(), _ => !string.IsNullOrEmpty(Filter));
            if (browser != null)
            {
                // Sorting is copied only when a browser is given; sub folders receive it because
                // CreateSubFolderViewModel passes Browser on.
                Folders.CustomSort = browser.Sorting.CurrentFolderSort;
                Entries.CustomSort = browser.Sorting.CurrentSort;
            }
        }

        public event EventHandler<PropertyChangedEventArgs<bool>> IsLoadingChanged;
        public string Title
        {
            // Falls back to the path when no title is set.
            get { return title ?? path; }
            private set { Set(ref title, value); }
        }
        public DateTime LastUpdated
        {
            get { return lastUpdated; }
            private set { Set(ref lastUpdated, value); }
        }
        
        public string Path
        {
            get { return path; }
            set { Set(ref path, value); }
        }
        public IFolder Model
        {
            get { return folder; }
        }
        /// <summary>
        /// The explicit IEntryViewModel members expose the same folder model, so the folder can be
        /// handled as an entry.
        /// </summary>
        IEntry IEntryViewModel.Model
        {
            get { return folder; }
        }
        /// <summary>
        /// Folders are shown without a thumbnail.
        /// </summary>
        object IEntryViewModel.Thumbnail
        {
            get { return null; }
        }
        public ListCollectionView Folders
        {
            get;
            private set;
        }
        public ListCollectionView Entries
        {
            get;
            private set;
        }
        /// <summary>
        /// Marked obsolete as an error, so any compiled use fails.
        /// </summary>
        [Obsolete("Use BrowserEntriesPresenter.ItemsControl instead.", true)]
        public ItemsControl ItemsControl { get; set; }
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                // Loading happens only when Set reports a change to true. The first expansion runs
                // a full Refresh; later ones only load children that are not yet loaded.
                if (Set(ref isExpanded, value) && value && folder != null && Browser != null)
                {
                    if (!HasLoaded)
                    {
                        Refresh();
                    }
                    else
                    {
                        RefreshSubFoldersOnExpand();
                    }
                }
            }
        }
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Selecting pushes this folder into Browser.SelectedFolder; deselecting does not
                // clear it.
                if (Set(ref isSelected, value) && value)
                {
                    Browser.SelectedFolder = this;
                }
            }
        }
        public bool IsLoading
        {
            get { return isLoading; }
            protected set
            {
                // The old value is captured before Set, so the event carries both the previous and
                // the new state.
                var previous = isLoading;
                if (!Set(ref isLoading, value))
                {
                    return;
                }
                if (IsLoadingChanged != null)
                {
                    IsLoadingChanged(this, new PropertyChangedEventArgs<bool>(previous, value));
                }
            }
        }
        public bool IsLoadingMore
        {
            get
            {
                return isLoadingMore;
            }
            protected set { Set(ref isLoadingMore, value); }
        }
        public IFolderViewModel CurrentFolder
        {
            // Null when the view has no current item.
            get { return (IFolderViewModel) Folders.CurrentItem; }
        }
        public IEntryViewModel CurrentEntry
        {
            get { return (IEntryViewModel) Entries.CurrentItem; }
        }
        public IFolderViewModel Parent
        {
            get;
            private set;
        }
        public string LastError
        {
            get
            {
                return lastError;
            }
            set
            {
                if (Set(ref lastError, value))
                {
                    // HasError follows LastError's length, so LastError must be set to a string
                    // rather than null.
                    HasError = lastError.Length > 0;
                }
            }
        }
        public bool HasError
        {
            get
            {
                return hasError;
            }
            private set { Set(ref hasError, value); }
        }

        public bool HasLoaded
        {
            get
            {
                return hasLoaded;
            }
            protected set { Set(ref hasLoaded, value); }
        }
        public bool HasLoadedRelatedPath
        {
            get
            {
                return hasLoadedRelatedPath;
            }
            protected set { Set(ref hasLoadedRelatedPath, value); }
        }

        public Task RefreshTask
        {
            get
            {
                return refreshTask;
            }
            private set { Set(ref refreshTask, value); }
        }
        public IBrowserViewModel Browser
        {
            get;
            set;
        }

        /// <summary>
        /// After a refresh this is FolderCount plus EntryCount. A parent fills it in from ICanCount
        /// before this folder is loaded.
        /// </summary>
        public int? Count
        {
            get
            {
                return count;
            }
            private set { Set(ref count, value); }
        }
        public int? FolderCount
        {
            get
            {
                return folderCount;
            }
            private set { Set(ref folderCount, value); }
        }
        public int? EntryCount
        {
            get
            {
                return entryCount;
            }
            private set { Set(ref entryCount, value); }
        }

        public bool AuthorizationRequired
        {
            get
            {
                return authorizationRequired;
            }
            private set { Set(ref authorizationRequired, value); }
        }
        public ICommand LoginCommand
        {
            get; 
            private set;
        }
        public ICommand ClearFilterCommand
        {
            get;
            private set;
        }
        public ICommand MoveSelectedEntryToNext
        {
            get;
            private set;
        }
        public ICommand MoveSelectedEntryToPrevious
        {
            get;
            private set;
        }
        public ICommand ImmediateFilter
        {
            get;
            private set;
        }
        public string UserName
        {
            get;
            set;
        }

        public bool CanSearch
        {
            get { return canSearch; }
            set { Set(ref canSearch, value); }
        }

        public string Filter
        {
            get { return filter; }
            set
            {
                // Searchable folders send the filter to the model through a delayed Refresh, where
                // it becomes the SearchText. Other folders filter the loaded entries locally
                // through a view predicate.
                if (CanSearch)
                {
                    SetWithDelay(ref filter, value, "Filter", Browser.SearchDelay, () => Refresh());
                }
                else if (Set(ref filter, value))
                {
                    Entries.Filter = CreateFilterPredicate(filter);
                    // When the current entry is filtered out, the view's current item becomes
                    // null, so the first visible entry is chosen.
                    if (Entries.CurrentItem == null)
                    {
                        Entries.MoveCurrentToFirst();
                    }
                }
            }
        }
        
        public IPagingViewModel Paging
        {
            get { return paging; }
            private set { Set(ref paging, value); }
        }
        public bool CanShowMore
        {
            get { return canShowMore; }
            private set
            {
                if (Set(ref canShowMore, value))
                {
                    // Makes WPF re-query CanExecute on commands whose state depends on
                    // CanShowMore.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }
        /// <summary>
        /// Set by Login, passed to the next refresh, and cleared only after a refresh succeeds, so
        /// a failed login keeps them.
        /// </summary>
        protected ICredentials Credentials
        {
            get;
            private set;
        }

        public Task RefreshRecursively()
        {
            // Starts from the pending refresh if there is one. Each child's recursive refresh is
            // then chained after it one at a time on the GUI scheduler, and Unwrap flattens the
            // nested task. The children are the ones present when this method runs, not those the
            // refresh will produce, and each must be a FolderViewModel.
            Task task = refreshTask ?? Refresh();
            TaskScheduler taskSchedulerForGui = Browser.TaskSchedulerForGui;
            foreach (var model in FolderViewModels.Cast<FolderViewModel>())
            {
                task = task.ContinueWith(t => model.RefreshRecursively(), taskSchedulerForGui).Unwrap();
            }
            return task;
        }

        public virtual Task Refresh()
        {
            // A plain refresh hands the context straight to the model's own Refresh.
            return RefreshCore(refreshContext => folder.Refresh(refreshContext));
        }
        public virtual Task ShowMore()
        {
            // IsLoadingMore is reset by OnRefreshFinished.
            IsLoadingMore = true;
            return RefreshCore(refreshContext =>
            {
                // Passes the number already loaded, or 1 when it is unknown, and clears the search
                // text. For example, after 50 loaded items PreviousCount is 50. The folder must
                // implement IPaging for the cast to succeed.
                refreshContext.PreviousCount = Count ?? 1;
                refreshContext.SearchText = null;
                return ((IPaging) folder).LoadNextPage(refreshContext);
            });
        }
        public IEnumerator GetEnumerator()
        {
            // Yields only this folder, as a one-item sequence.
            return new List<IFolderViewModel> {this}.GetEnumerator();
        }

        public bool SelectPath(string selectThisPath)
        {
            bool selected = false;
            
            // Blocks the calling thread until any pending or newly started refresh has finished,
            // so the children can be searched.
            if (!HasLoaded)
                Refresh();

            if (RefreshTask != null)
                RefreshTask.Wait();
            
            // First, select common parent folder
            var childFolder = Extensions.FolderViewModels(this).Where(f => !string.IsNullOrEmpty(f.Path) && selectThisPath.StartsWith(f.Path)).FirstOrDefault();
            
            // A child whose path is a prefix of the target takes over the search recursively. For
            // target "/a/b/c" the child "/a/b" matches. Otherwise this folder is the deepest
            // match: it is selected, its ancestors are expanded, and an entry is looked up by full
            // path or by the title equal to the last path level.
            if (childFolder == null)
            {
                SetSelectedFolderOnDispatcher(this);
                ExpandAllAncestors();
                var selectedEntry = this.EntryViewModels().FirstOrDefault(e => (selectThisPath.Equals(e.Path) || e.Title.Equals(selectThisPath.GetLastPathLevel())));

                if (selectedEntry != null)
                {
                    SetSelectedEntryOnDispatcher(this, selectedEntry);
                    selected = true;
                }
                else if (folder is ICanGetAncestors)
                {
                    // When no loaded entry matches, a model that can list ancestors is asked to
                    // drill down to the target.
                    selected = TryToDrillDownToRoot(this, folder as ICanGetAncestors, selectThisPath);
                }
            }
            else
            {
                return childFolder.SelectPath(selectThisPath);
            }

            return selected;
        }

        public bool SelectFolderWithTitle(string folderTitle)
        {
            // Uses an exact title match, and the first match wins.
            var folderViewModel = FolderViewModels.FirstOrDefault(f => f.Title == folderTitle);
            if (folderViewModel != null)
            {
                SetSelectedFolderOnDispatcher(folderViewModel);
                return true;
            }
            return false;
        }
        public bool SelectEntryWithTitle(string entryTitle)
        {
            return SelectEntry(e => e.Title == entryTitle) != null;
        }
        public IEntryViewModel SelectEntry(Predicate<IEntryViewModel> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }
            // Searches the unfiltered collection, so an entry hidden by the current filter can be
            // chosen.
            var entryViewModel = entryViewModels.FirstOrDefault(e => predicate(e));
            if (entryViewModel != null)
            {
                SetSelectedEntryOnDispatcher(this, entryViewModel);
            }
            return entryViewModel;
        }
        protected virtual Predicate<object> CreateFilterPredicate(string filterText)
        {
            // An empty filter returns null, which removes filtering from the view.
            if (string.IsNullOrEmpty(filterText))
            {
                return null;
            }
            // Lowercases both sides for a case-insensitive substring match; "Cat" matches the
            // title "my cat.png".
            var filterLowerCase = filterText.ToLower();
            return obj => obj != null && ((IEntryViewModel)obj).Title.ToLower().Contains(filterLowerCase);
        }
        /// <summary>
        /// Virtual factories let subclasses supply their own view models; sub folders get this
        /// Browser and this folder as Parent.
        /// </summary>
        protected virtual FolderViewModel CreateSubFolderViewModel(IFolder ifolder)
        {
            return new FolderViewModel(ifolder, Browser, this);
        }
        protected virtual EntryViewModel CreateSubEntryViewModel(IEntry ientry)
        {
            return new EntryViewModel(ientry);
        }
        private static void SetSelectedFolderOnDispatcher(IFolderViewModel folder)
        {
            if (!folder.Folders.Dispatcher.CheckAccess())
            {
                folder.Folders.Dispatcher.Invoke(new Action<IFolderViewModel>(SetSelectedFolderOnDispatcher), folder);
            }
            folder.IsSelected = true;
        }
        private static void SetSelectedEntryOnDispatcher(IFolderViewModel folder, IEntryViewModel entry)
        {
            // Off the dispatcher thread, the call is repeated through Dispatcher.Invoke and then
            // returns. A null entry clears the current item.
            if (!folder.Entries.Dispatcher.CheckAccess())
            {
                folder.Entries.Dispatcher.Invoke(new Action<IFolderViewModel, IEntryViewModel>(SetSelectedEntryOnDispatcher), folder, entry);
                return;
            }
            folder.Entries.MoveCurrentTo(entry);
        }
        /// <summary>
        /// One shared placeholder, built without a browser, is added to unloaded children that
        /// report sub folders, so the tree shows an expander arrow before loading.
        /// </summary>
        private static readonly IFolderViewModel DummyFolderViewModel = new FolderViewModel(new Folder());
        private static bool TryToDrillDownToRoot(FolderViewModel startFolder, ICanGetAncestors iCanGetAncestors, string path)
        {
            IEntry newEntryModel;
            Stack<IFolder> ancestors;
            try
            {
                // The model returns a stack of folders down to the target and may return a new
                // entry model. Any exception from it makes the drill-down report failure.
                ancestors = iCanGetAncestors.GetAncestors(startFolder.CreateRefreshContext(CancellationToken.None, startFolder.Credentials, path, null), out newEntryModel);
            }
            catch (Exception)
            {
                return false;
            }
            IFolderViewModel parentFolder = startFolder;
            // Expanding the start folder may start its refresh through the IsExpanded setter.
            parentFolder.IsExpanded = true;
            foreach (var ifolder in ancestors.Skip(1)) // Skip own IFolder
            {
                // Each ancestor must already exist as a loaded child with the same path; the walk
                // stops at the first one that does not.
                var folderViewModel = parentFolder.FolderViewModels().FirstOrDefault(f => f.Path.Equals(ifolder.Path));
                if (folderViewModel == null)
                {
                    break;
                }
                if (!folderViewModel.HasLoaded)
                {
                    // Unloaded ancestors are refreshed synchronously so their children exist
                    // before the next step looks for them.
                    folderViewModel.Refresh().Wait();
                }
                folderViewModel.IsExpanded = true;
                SetSelectedFolderOnDispatcher(folderViewModel);
                parentFolder = folderViewModel;
            }

            // Looks for the entry by exact path in the deepest folder reached. If it is missing,
            // the selection is cleared.
            IEntryViewModel evm = parentFolder.EntryViewModels().FirstOrDefault(e => path == e.Path);
            SetSelectedEntryOnDispatcher(parentFolder, evm);
            if (evm != null)
            {
                return true;
            }
            if (newEntryModel != null)
            {
                // The entry the model returned is added to the start folder, not to the deepest
                // folder reached, and then selected.
                startFolder.AddAndSelectNewEntryModelOnDispatcher(newEntryModel);
                return true;
            }
            return false;
        }

        private Task RefreshCore(Func<IRefreshContext, ICollection<IEntry>> action)
        {
            if (Browser == null)
            {
                // Every refresh path needs Browser for schedulers and contexts.
                throw new NullReferenceException("No browser set.");
            }
            // Sub folders are rebuilt on the first load, or when the previous context asked for
            // the related path. Otherwise only entries are replaced and folder results are
            // dropped.
            bool mustLoadSubFolders = !HasLoaded || HasLoadedRelatedPath;
            
            // HasLoaded is set before the work starts, so repeated expansions do not start another
            // full load.
            HasLoaded = true;
            IsLoading = true;
            LastError = string.Empty;
            CanShowMore = false;

            if (cancellationTokenSource != null)
                cancellationTokenSource.Cancel();
            // The new source is also kept in a local, so OnRefreshFinished can tell whether it
            // still owns the field.
            var source = cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;

            // The filter travels as the search text. The cast below requires the context to be a
            // RefreshContext.
            IRefreshContext context = CreateRefreshContext(token, Credentials, Path, filter);
            ((RefreshContext)context).MustLoadPath = mustLoadSubFolders;
            // Records whether this run asked for the related path, which decides whether the next
            // run rebuilds sub folders.
            HasLoadedRelatedPath = context.MustLoadRelatedPath;

            Action<Task<ICollection<IEntry>>, bool, CancellationTokenSource> continuationFunction = OnRefreshFinished;
            
            Func<ICollection<IEntry>> refreshFunction = () =>
            {
                // The token is checked before and after the model call, so a superseded run ends
                // as cancelled instead of delivering stale results.
                token.ThrowIfCancellationRequested();
                var entries = action(context);
                token.ThrowIfCancellationRequested();
                return entries;
            };
            
            // With a refresh pending, the new work waits for it whatever its outcome; otherwise it
            // starts on the background scheduler. Either way, cancelling before it starts cancels
            // the task.
            Task<ICollection<IEntry>> entriesTask = RefreshTask == null ? Task.Factory.StartNew(refreshFunction, token, TaskCreationOptions.None, Browser.TaskSchedulerForBackground) : 
                                                    RefreshTask.ContinueWith(t => refreshFunction(), token, TaskContinuationOptions.None, Browser.TaskSchedulerForBackground);

            // OnRefreshFinished is scheduled on the GUI scheduler without the token, so it also
            // runs for cancelled work and handles that itself. The stored RefreshTask is the final
            // empty continuation, which carries the token.
            return RefreshTask = entriesTask.ContinueWith(t => continuationFunction(t, mustLoadSubFolders, source), Browser.TaskSchedulerForGui).ContinueWith(t =>
            {

            }, token, TaskContinuationOptions.None, Browser.TaskSchedulerForBackground);
        }

        private void OnRefreshFinished(Task<ICollection<IEntry>> t, bool isFolderRefreshed, CancellationTokenSource source)
        {
            // Clearing the source here means a later refresh will not cancel a token that has
            // already finished. Only this run's own source is cleared, so a superseded run leaves
            // the newer refresh's source for the next refresh to cancel.
            if (cancellationTokenSource == source)
                cancellationTokenSource = null;
            // Updating the collections and views below requires the Dispatcher's thread.
            if (!Folders.Dispatcher.CheckAccess())
            {
                throw new InvalidOperationException("OnRefreshFinished was not called on the GUI thread. Make sure the Browser.TaskSchedulerForGui is set to run on the same thread as the Dispatcher.");
            }
            // A cancelled run changes nothing and leaves the loading flags to the run that
            // superseded it.
            if (t.IsCanceled)
            {
                return;
            }

            // All flattened error messages are joined with blank lines between them; for example,
            // two failures "A" and "B" become "A", an empty line, then "B". Any error also empties
            // both collections.
            LastError = t.Exception != null ? string.Join(Environment.NewLine + Environment.NewLine, t.Exception.Flatten().InnerExceptions.Select(e => e.Message))
                            : string.Empty;
            if (!string.IsNullOrEmpty(LastError))
            {
                FolderViewModels.Clear();
                entryViewModels.Clear();
            }

            // Only the first inner exception is checked for an authentication failure.
            AuthorizationRequired = t.Exception != null && t.Exception.InnerException is AuthenticationException;
            if (t.Status == TaskStatus.RanToCompletion)
            {
                List<IFolderViewModel> newFolders = new List<IFolderViewModel>();
                List<IEntryViewModel> newEntries = new List<IEntryViewModel>();

                foreach (var ientry in t.Result)
                {
                    var ifolder = ientry as IFolder;
                    if (ifolder != null)
                    {
                        // Folder results are kept only when this run rebuilds sub folders;
                        // anything that is not an IFolder becomes an entry.
                        if (isFolderRefreshed)
                        {
                            var folderViewModel = CreateSubFolderViewModel(ifolder);

                            var canCount = ifolder as ICanCount;
                            if (canCount != null)
                            {
                                // The private field is set without notification. A child that
                                // reports zero items counts as loaded, so expanding it never
                                // starts a load.
                                folderViewModel.hasLoaded = canCount.Count == 0;
                                folderViewModel.FolderCount = canCount.FolderCount;
                                // Without auto-loading, a placeholder child makes the expander
                                // arrow show; the child's first Refresh replaces it through Reset.
                                if (folderViewModel.FolderCount > 0 && !Browser.AutoLoadOnExpand)
                                {
                                    // we have to add at least one item here, so the expanded arrow will be visible.
                                    folderViewModel.FolderViewModels.Add(DummyFolderViewModel);
                                }
                                folderViewModel.EntryCount = canCount.EntryCount;
                                folderViewModel.Count = canCount.Count;
                            }

                            newFolders.Add(folderViewModel);
                        }
                    }
                    else
                    {
                        newEntries.Add(CreateSubEntryViewModel(ientry));
                    }
                }
                var paging = folder as IPaging;
                // A page after the first (StartIndex above 1) is appended. The first page, or a
                // folder without paging, replaces the collections and updates Path.
                if (paging != null && paging.StartIndex > 1)
                {
                    if (isFolderRefreshed)
                    {
                        FolderViewModels.Add(newFolders, false);
                    }
                    entryViewModels.Add(newEntries, false);
                }
                else
                {
                    if (isFolderRefreshed)
                    {
                        FolderViewModels.Reset(newFolders);
                    }
                    entryViewModels.Reset(newEntries);
                    Path = folder.Path;
                }
                
                if (0 < FolderViewModels.Count)
                {
                    Folders.MoveCurrentToFirst();
                }
                
                // An expanded folder immediately loads its not-yet-loaded children when
                // AutoLoadOnExpand is on.
                if (IsExpanded)
                {
                    RefreshSubFoldersOnExpand();
                }

                // Counts are recomputed from the collections, so after appended pages they cover
                // everything loaded so far.
                FolderCount = FolderViewModels.Count;
                EntryCount = entryViewModels.Count;
                Count = FolderCount + EntryCount;
                Title = folder.Title;
                LastUpdated = folder.LastUpdated;
                Credentials = null;
            }

            var searchable = folder as ISearchable;
            // Search and paging state are updated even when the refresh failed.
            CanSearch = searchable != null && searchable.CanSearch;
            var p = folder as IPaging;
            CanShowMore = p != null && p.CanLoadNextPage;
            // The paging view model is created once, with the TotalCount seen on the first
            // refresh.
            if (p != null && Paging == null)
            {
                Paging = new PagingViewModel(this, p.TotalCount);
            }

            // Clearing the task lets the next RefreshCore start fresh instead of chaining.
            RefreshTask = null;
            IsLoading = false;
            IsLoadingMore = false;
        }

        private void Login(PasswordBox passwordBox)
        {
            // Builds credentials from the PasswordBox's secure password and retries the load with
            // them.
            Credentials = new NetworkCredential(UserName, passwordBox.SecurePassword);
            Refresh();
        }
        private void Folders_CurrentChanged(object sender, EventArgs e)
        {
            FirePropertyChanged("CurrentFolder");
        }
        private void Entries_CurrentChanged(object sender, EventArgs e)
        {
            var currentEntry = Entries.CurrentItem;
            // Notifies only when the current item really changes. The browser's selected entry is
            // updated only when this folder is the selected folder and an entry is current.
            if (previousCurrentEntry == currentEntry)
            {
                return;
            }
            previousCurrentEntry = currentEntry;
            FirePropertyChanged("CurrentEntry");
            if (Entries.CurrentItem != null && Browser.SelectedFolder == this)
            {
                Browser.SelectedEntry = CurrentEntry;
            }
        }
        private void RefreshSubFoldersOnExpand()
        {
            // Without AutoLoadOnExpand, children load only when they are expanded themselves.
            if (!Browser.AutoLoadOnExpand)
            {
                return;
            }
            // Children already counted as empty were marked loaded and are skipped.
            foreach (var folderViewModel in FolderViewModels.Where(f => !f.HasLoaded))
            {
                folderViewModel.Refresh();
            }
        }

        private IRefreshContext CreateRefreshContext(CancellationToken token, ICredentials credentials, string refreshPath, string searchText)
        {
            // The browser can supply its own context. When it returns null, a default one asks for
            // both the path and the related path.
            IRefreshContext refreshContext = Browser.CreateRefreshContext(token, credentials, refreshPath, searchText);
            if (refreshContext == null)
            {
                refreshContext = new RefreshContext
                {
                    Token = token,
                    Credentials = credentials,
                    Path = refreshPath,
                    SearchText = searchText,
                    MustLoadPath = true,
                    MustLoadRelatedPath = true
                };
            }
            return refreshContext;
        }
        private void AddAndSelectNewEntryModelOnDispatcher(IEntry newEntryModel)
        {
            if (!Entries.Dispatcher.CheckAccess())
            {
                Entries.Dispatcher.Invoke(() => AddAndSelectNewEntryModel(newEntryModel));
                return;
            }
            AddAndSelectNewEntryModel(newEntryModel);
        }

        private void AddAndSelectNewEntryModel(IEntry newEntryModel)
        {
            // Reuses an existing entry with the same non-empty path instead of adding a duplicate.
            var entryViewModel = entryViewModels.FirstOrDefault(evm => !string.IsNullOrEmpty(evm.Path) && evm.Path == newEntryModel.Path);
            if (entryViewModel == null)
            {
                entryViewModel = CreateSubEntryViewModel(newEntryModel);
                entryViewModels.Add(entryViewModel);
            }
            Entries.MoveCurrentTo(entryViewModel);
        }
        
        private void ExpandAllAncestors()
        {
            // Walks up the Parent chain; each expansion can start that folder's own load.
            for (IFolderViewModel expander = this; expander != null; expander = expander.Parent)
            {
                expander.IsExpanded = true;
            }
        }
        private void FilterImmediately()
        {
            // Works with the delayed set in the Filter setter: the refresh runs here only when
            // StopDelayedSetAction returns true for "Filter", without waiting for
            // Browser.SearchDelay.
            if (StopDelayedSetAction("Filter"))
            {
                Refresh();
            }
        }
    }
}
