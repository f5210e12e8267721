using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Selroto.Browsing.Core;
using Selroto.Browsing.Core.Interfaces;
using Selroto.Browsing.Core.Models;
using Selroto.Browsing.Wpf.Interfaces;

namespace Selroto.Browsing.Wpf.ViewModels
{
    /// <summary>
    /// Browser view model.
    /// </summary>
#pragma warning disable S3881 // "IDisposable" should be implemented correctly
    public class BrowserViewModel : FolderViewModel, IBrowserViewModel
#pragma warning restore S3881 // "IDisposable" should be implemented correctly
    {
        /// <summary>
        /// Defines the AutoLoadOnExpandDefaultValue
        /// </summary>
        public const bool AutoLoadOnExpandDefaultValue = true;

        /// <summary>
        /// Defines the SearchDelayDefaultValue
        /// </summary>
        public const int SearchDelayDefaultValue = 500;

        /// <summary>
        /// Defines the sorting
        /// </summary>
        private readonly SortingViewModel sorting;

        /// <summary>
        /// Defines the settings
        /// </summary>
        private IBrowserSettingsViewModel settings;

        /// <summary>
        /// Defines the selectedFolder
        /// </summary>
        private IFolderViewModel selectedFolder;

        /// <summary>
        /// Defines the autoLoadOnExpand
        /// </summary>
        private bool autoLoadOnExpand;

        /// <summary>
        /// Defines the mustLoadRelatedPath
        /// </summary>
        private bool mustLoadRelatedPath;

        /// <summary>
        /// Defines the autoRefresh
        /// </summary>
        private bool autoRefresh;

        /// <summary>
        /// Defines the showTree
        /// </summary>
        private bool showTree;

        /// <summary>
        /// Defines the autoUpdateShowTree
        /// </summary>
        private bool autoUpdateShowTree;

        /// <summary>
        /// Defines the searchDelay
        /// </summary>
        private int searchDelay;

        /// <summary>
        /// Defines the taskSchedulerForGui
        /// </summary>
        private TaskScheduler taskSchedulerForGui;

        /// <summary>
        /// Defines the taskSchedulerForBackground
        /// </summary>
        private TaskScheduler taskSchedulerForBackground;

        /// <summary>
        /// Defines the isDetailsVisible
        /// </summary>
        private bool isDetailsVisible;

        /// <summary>
        /// Defines the isDetailsToggable
        /// </summary>
        private bool isDetailsToggable;

        /// <summary>
        /// Defines the previousSelectedEntry
        /// </summary>
        private IEntryViewModel previousSelectedEntry;

        /// <summary>
        /// Defines the previousEntrySelectedByUser
        /// </summary>
        private IEntryViewModel previousEntrySelectedByUser;

        /// <summary>
        /// Defines the detailViewDataContext
        /// </summary>
        private object detailViewDataContext;

        /// <summary>
        /// The SelectedEntryChanged
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs<IEntryViewModel>> SelectedEntryChanged;

        /// <summary>
        /// Occurs when EntrySelecetedByUser.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs<IEntryViewModel>> EntrySelectedByUser;
        /// <summary>
        /// Occurs when DeselectEntry.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs<IEntryViewModel>> DeselectEntry;

        /// <summary>
        /// Occurs when SelectedFolderChanged.
        /// </summary>
        public event EventHandler SelectedFolderChanged;

        /// <summary>
        /// Creates a browser with no root folders yet (see <see cref="Add(IFolder[])"/>), default
        /// settings, and selection and refresh that load folders as they are selected.
        /// </summary>
        public BrowserViewModel()
            : base(new Folder())
        {
            // The browser is the folder view model of its own root level.
            Browser = this;
            SelectedEntries = new List<IEntryViewModel>();
            autoLoadOnExpand = AutoLoadOnExpandDefaultValue;
            searchDelay = SearchDelayDefaultValue;
            autoRefresh = true;
            autoUpdateShowTree = true;

            sorting = new SortingViewModel();
            sorting.PropertyChanged += Sorting_PropertyChanged;
            Settings = new BrowserSettingsViewModel();
            RootFolders.CollectionChanged += RootFolders_CollectionChanged;

            EntrySelectedByUserCommand = new RelayCommand(entry => FireEntrySelectedByUserEvent(entry as IEntryViewModel));
            DeselectEntryCommand = new RelayCommand(_ => FireDeselectEntryEvent(null), _ => SelectedFolder != null);
            RefreshCommand = new RelayCommand(_ => Refresh());
            RefreshSelectedFolderCommand = new RelayCommand(_ => RefreshSelectedFolder());
            InitializeMenuItemsForEntries();
        }

        public object DetailViewDataContext
        {
            get
            {
                return detailViewDataContext;
            }
            set
            {
                Set(ref detailViewDataContext, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the settings
        /// </summary>
        public IBrowserSettingsViewModel Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // Unsubscribe from settings watching.
                if (settings != null)
                {
                    // The old settings are unhooked first, so swapping settings never leaves two
                    // sources pushing into Sorting.
                    settings.PropertyChanged -= Settings_PropertyChanged;
                }

                // When the new value is null, the handler is left unhooked and Sorting keeps the
                // values it already had.
                Set(ref settings, value);

                if (settings == null)
                {
                    return;
                }

                // Automatically update Sorting when settings are changed.
                settings.PropertyChanged += Settings_PropertyChanged;

                // Load settings into Sorting.
                sorting.LoadSettings(settings);
            }
        }

        /// <summary>
        /// Gets or sets whether the selected folder
        /// </summary>
        public IFolderViewModel SelectedFolder
        {
            get
            {
                // Select first root folder when CurrentFolder is null, ensures there is always a selected folder.
                if (selectedFolder == null && CurrentFolder == null && Folders.Count > 0)
                {
                    // Reading this property can move the current folder, so the getter changes
                    // state; with no root folders it stays null.
                    Folders.MoveCurrentToFirst();
                }

                // Hack to make sure we have a valid value when CurrentFolder is used.
                if (selectedFolder == null && CurrentFolder != null)
                {
                    // The value falls back to CurrentFolder and is cached, so later reads skip
                    // this branch until the field is set again.
                    selectedFolder = CurrentFolder;
                }

                var folder = selectedFolder;

                // Hack to ensure that the tree shows visually that SelectedFolder is selected.
                if (folder != null && !folder.IsSelected)
                {
                    // Reading the property marks the returned folder as selected, so the tree
                    // highlight follows the selection.
                    folder.IsSelected = true;
                }

                return folder;
            }
            set
            {
                // Any new assignment clears the multi-selection, even when the same folder is set
                // again.
                SelectedEntries.Clear();

                var folder = selectedFolder;

                // Hack to ensure that the tree removes visual state of previous SelectedFolder.
                if (folder != null && folder != value)
                {
                    // The old folder is unmarked before the field changes; otherwise two tree
                    // nodes would show as selected.
                    folder.IsSelected = false;
                }

                // Change the selected folder.
                if (Set(ref selectedFolder, value) && selectedFolder != null)
                {
                    // Setting null does not raise the change handling, because
                    // OnSelectedFolderChanged dereferences selectedFolder.
                    OnSelectedFolderChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the selected entry path
        /// </summary>
        public string SelectedEntryPath
        {
            get
            {
                if (SelectedEntry == null)
                {
                    return string.Empty;
                }

                return SelectedEntry.Path;
            }
            set
            {
                // The selection runs in the background; a fault is observed and dropped, so a path
                // that cannot be selected is ignored without a trace.
                SetSelectedPath(value).ContinueWith(t => { }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Gets or sets whether the selected entry
        /// </summary>
        public IEntryViewModel SelectedEntry
        {
            get
            {
                if (SelectedFolder == null)
                {
                    return null;
                }

                // SelectedEntry is always derived from the selected folder's current entry; there
                // is no backing field for it.
                return SelectedFolder.CurrentEntry;
            }
            set
            {
                // The assigned value is ignored; this setter only raises notifications, and
                // callers move CurrentEntry on the folder itself.
                OnSelectedEntryChanged();
            }
        }
        public IList<IEntryViewModel> SelectedEntries {
            get;
            private set;
        }
        /// <summary>
        /// Gets the EntrySelectedByUserCommand.
        /// </summary>
        public ICommand EntrySelectedByUserCommand { get; private set; }
        /// <summary>
        /// Gets the DeselectEntryCommand.
        /// </summary>
        public ICommand DeselectEntryCommand { get; private set; }
        /// <summary>
        /// Gets the RootFolders
        /// </summary>
        public ObservableCollection<IFolderViewModel> RootFolders
        {
            get
            {
                return FolderViewModels;
            }
        }

        /// <summary>
        /// Gets or sets whether tree or list should be shown.
        /// </summary>
        public bool ShowTree
        {
            get
            {
                return showTree;
            }
            set
            {
                Set(ref showTree, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the details should be visible.
        /// </summary>
#pragma warning disable 0809
        [Obsolete("Use IsDetailsVisible on Browser or BrowserPanel instead.")]
        public bool IsDetailsVisible
        {
            get
            {
                return isDetailsVisible;
            }
            set
            {
                Set(ref isDetailsVisible, value);
            }
        }
#pragma warning restore 0809

        /// <summary>
        /// Gets or sets whether the details can be toggled on and off and thereby hide or show option in menu.
        /// </summary>
#pragma warning disable 0809
        [Obsolete("Use IsDetailsToggable on Browser or BrowserPanel instead.")]
        public bool IsDetailsToggable
        {
            get
            {
                return isDetailsToggable;
            }
            set
            {
                Set(ref isDetailsToggable, value);
            }
        }
#pragma warning restore 0809

        /// <summary>
        /// Gets or sets whether to automatically refresh a folder when expanded.
        /// </summary>
        public bool AutoLoadOnExpand
        {
            get
            {
                return autoLoadOnExpand;
            }
            set
            {
                Set(ref autoLoadOnExpand, value);
            }
        }

        /// <summary>
        /// Gets the refresh command.
        /// </summary>
        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// Gets the RefreshSelectedFolderCommand
        /// </summary>
        public ICommand RefreshSelectedFolderCommand { get; private set; }

        /// <summary>
        /// The List mode is deprecated. If you want the items to be in a list you have to set the
        /// WrapModeTemplate or GridModeTemplate. If you use the CompactFeedBrowser then you can set
        /// FewItemsEntryListTemplate directly on it.
        /// </summary>
#pragma warning disable 0809
        [Obsolete("The List mode is deprecated. If you want the items to be in a list you have to set the WrapModeTemplate or GridModeTemplate. If you use the CompactFeedBrowser then you can set FewItemsEntryListTemplate directly on it.")]
        public DataTemplate EntryListTemplate { get; set; }
#pragma warning restore 0809

        /// <summary>
        /// Gets or sets the template for wrap mode.
        /// </summary>
#pragma warning disable 0809
        [Obsolete("Use the EntryWrapTemplate DependencyProperty on Browser (or FeedBrowser) instead.")]
        public DataTemplate EntryWrapTemplate { get; set; }
#pragma warning restore 0809

        /// <summary>
        /// DEPRECATED. Gets or sets the template to be shown if an error occurs.
        /// </summary>
#pragma warning disable 0809
        [Obsolete("Replaced with DataTemplate called ErrorTemplate DependencyProperty on BrowserEntriesPresenter.")]
        public ControlTemplate ErrorTemplate { get; set; }
#pragma warning restore 0809

        /// <summary>
        /// DEPRECATED. Gets or sets the template to be shown if the folder is empty.
        /// </summary>
#pragma warning disable 0809
        [Obsolete("Replaced with DataTemplate called EmptyTemplate DependencyProperty on BrowserEntriesPresenter.")]
        public ControlTemplate EmptyTemplate { get; set; }
#pragma warning restore 0809

        /// <summary>
        /// DEPRECATED. Gets or sets the template to be shown while loading.
        /// </summary>
#pragma warning disable 0809
        [Obsolete("Replaced with DataTemplate called LoadingTemplate DependencyProperty on BrowserEntriesPresenter.")]
        public ControlTemplate LoadingTemplate { get; set; }
#pragma warning restore 0809

        /// <summary>
        /// DEPRECATED. Gets or sets the template for load more button.
        /// </summary>
#pragma warning disable 0809
        [Obsolete("Replaced with ControlTemplate called LoadMoreButtonTemplate DependencyProperty on BrowserEntriesPresenter.")]
        public ControlTemplate LoadMoreButtonTemplate { get; set; }
#pragma warning restore 0809

        /// <summary>
        /// DEPRECATED. Gets or sets the template for login screen.
        /// </summary>
#pragma warning disable 0809
        [Obsolete("Replaced with DataTemplate called LoginTemplate DependencyProperty on BrowserEntriesPresenter.")]
        public ControlTemplate LoginTemplate { get; set; }
#pragma warning restore 0809

        /// <summary>
        /// Gets or sets the SearchDelay
        /// </summary>
        public int SearchDelay
        {
            get
            {
                return searchDelay;
            }
            set
            {
                Set(ref searchDelay, value);
            }
        }

        /// <summary>
        /// Defines the current sorting settings.
        /// </summary>
        public ISortingViewModel Sorting
        {
            get
            {
                return sorting;
            }
        }

        /// <summary>
        /// Gets or sets the TaskScheduler used for all background tasks.
        /// </summary>
        public virtual TaskScheduler TaskSchedulerForBackground
        {
            // The default is created lazily the first time it is read and then kept.
            get { return taskSchedulerForBackground ?? (taskSchedulerForBackground = TaskScheduler.Default); }
            set { Set(ref taskSchedulerForBackground, value); }
        }

        /// <summary>
        /// Gets or sets the TaskScheduler used for all tasks that require UI manipulation.
        /// </summary>
        public virtual TaskScheduler TaskSchedulerForGui
        {
            // FromCurrentSynchronizationContext captures the context of the thread that first
            // reads this, so it must first be read on the UI thread or it throws when there is no
            // context.
            get { return taskSchedulerForGui ?? (taskSchedulerForGui = TaskScheduler.FromCurrentSynchronizationContext()); }
            set { Set(ref taskSchedulerForGui, value); }
        }
        public System.Windows.Controls.SelectionMode SelectionMode { get; set; }
        /// <summary>
        /// Gets or sets a flag for loading fallback if path is not found.
        /// </summary>
        public bool MustLoadRelatedPath
        {
            get
            {
                return mustLoadRelatedPath;
            }
            set
            {
                // No change notification is raised; the flag only takes effect in later refresh
                // contexts and selection changes.
                mustLoadRelatedPath = value;
            }
        }

        /// <summary>
        /// Gets the MenuItemsForEntries
        /// </summary>
        public ObservableCollection<IMenuItemViewModel> MenuItemsForEntries { get; private set; }

        /// <summary>
        /// Refreshes the selected folder in the browser control.
        /// </summary>
        public Task RefreshSelectedFolder()
        {
            if (SelectedFolder != null)
            {
                return SelectedFolder.Refresh();
            }

            // A null Task is returned when nothing is selected, so callers must check for null
            // before awaiting; Refresh returns a completed task instead.
            return null;
        }

        /// <summary>
        /// Refreshes the current folder in the browser control.
        /// </summary>
        public override Task Refresh()
        {
            if (CurrentFolder != null)
            {
                // The tree visibility is re-evaluated on the UI scheduler once the refresh
                // finishes, whether or not it succeeded.
                return CurrentFolder.Refresh().ContinueWith(task => UpdateShowTree(), TaskSchedulerForGui);
            }
            else
            {
                // A completed task is returned so callers can always await or continue the result.
                var tcs = new TaskCompletionSource<bool>();
                tcs.SetResult(true);

                return tcs.Task;
            }
        }

        /// <summary>
        /// Adds the specified folder to the root-level.
        /// </summary>
        /// <param name="roots">The folders to add.</param>
        public void Add(params IFolder[] roots)
        {
            foreach (var f in roots)
            {
                Add(CreateSubFolderViewModel(f));
            }
        }

        /// <summary>
        /// Adds the specified folder to the root-level.
        /// </summary>
        /// <param name="roots">The folders to add.</param>
        public void Add(params IFolderViewModel[] roots)
        {
            foreach (var f in roots)
            {
                // First RootFolders Browser must be set to null
                f.Browser = null;
                // Browser is cleared around IsExpanded, presumably so that expanding does not
                // reach back into this browser while the folder is being added.
                f.IsExpanded = true;
                // Then restore the right browser to the RootFolders Browser
                f.Browser = this;
                // Adding to RootFolders raises RootFolders_CollectionChanged, which subscribes to
                // the folder and may select it.
                RootFolders.Add(f);
            }
        }
        public void ChangeSelectedEntries(IEnumerable<IEntryViewModel> addedEntries, IEnumerable<IEntryViewModel> removedEntries) {
            if (addedEntries == null) {
                throw new ArgumentNullException("addedEntries");
            }
             if (removedEntries == null) {
                throw new ArgumentNullException("removedEntries");
            }
            // This is evaluated lazily over the current list; ToList below materialises it before
            // the property is reassigned.
            var old = SelectedEntries.Where(entry => !removedEntries.Contains(entry));
            // Union removes duplicates, so an entry that is added twice appears once. Assigning a
            // new list replaces the old instance, which holders of the previous list do not see.
            SelectedEntries = old.Union(addedEntries ).ToList();
        }
        /// <summary>
        /// Sets the path of the selected element.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The task used to set the selected path.</returns>
        public Task SetSelectedPath(string path)
        {
            // The first root folder whose SelectPath returns true stops the search; later roots
            // are not tried.
            return Task.Factory.StartNew(() =>
            {
                // Iterate through RootFolders...
                foreach (var item in FolderViewModels)
                {
                    // ...until we find the item with the provided path.
                    if (item.SelectPath(path))
                    {
                        break;
                    }
                }
            }, CancellationToken.None, TaskCreationOptions.None, TaskSchedulerForBackground);
        }

        /// <summary>
        /// Creates a refresh context.
        /// </summary>
        /// <param name="token">A cancellation-token used for operations that supports it.</param>
        /// <param name="credentials">The credentials of the user. You must not log these.</param>
        /// <param name="refreshPath">The path to refresh.</param>
        /// <param name="filterOrSearchText">The filter or the search text to represent thousands of filters.</param>
        /// <returns>A <see cref="IRefreshContext"/>.</returns>
        public virtual IRefreshContext CreateRefreshContext(CancellationToken token, ICredentials credentials, string refreshPath, string filterOrSearchText)
        {
			return new RefreshContext()
            {
                Token = token,
                Credentials = credentials,
                Path = refreshPath,
                SearchText = filterOrSearchText,
                MustLoadRelatedPath = MustLoadRelatedPath
            };
        }

        /// <summary>
        /// Disables the tree from being shown, regardless of circumstances.
        /// </summary>
        public void DisableTreeView()
        {
            // autoUpdateShowTree is cleared first, so later UpdateShowTree calls cannot turn the
            // tree back on.
            autoUpdateShowTree = false;
            ShowTree = false;
        }

        /// <summary>
        /// This method will be called when the selected entry changes.
        /// Used to update the SelectedItem in the Browser and possibly trigger events /  log
        /// </summary>
        protected virtual void OnSelectedEntryChanged()
        {
            FirePropertyChanged("SelectedEntry");
            FirePropertyChanged("SelectedEntryPath");

            if (SelectedEntryChanged != null)
            {
                // The previous value is the one from the last notification, not the value before
                // this particular assignment.
                SelectedEntryChanged(this, new PropertyChangedEventArgs<IEntryViewModel>(previousSelectedEntry, SelectedEntry));
            }
            previousSelectedEntry = SelectedEntry;
        }

        /// <summary>
        /// Called when the selected folder changes.
        /// </summary>
        private void OnSelectedFolderChanged()
        {
            // Deselect entry in newly selected folder to avoid problems.
            SelectedEntry = null;

            // Select current folder in parent folder.
            if (selectedFolder.Parent != null && selectedFolder.Parent.CurrentFolder != selectedFolder)
            {
                // Moving the parent's current item keeps the parent's collection view in line with
                // the selection set here.
                selectedFolder.Parent.Folders.MoveCurrentTo(selectedFolder);
            }
            else if (selectedFolder.Parent == null)
            {
                // A root folder has no parent, so the browser's own Folders view is moved instead.
                Folders.MoveCurrentTo(selectedFolder);
            }

            if (SelectedFolderChanged != null)
            {
                SelectedFolderChanged(this, new EventArgs());
            }

            if (autoRefresh)
            {
                // Refresh only when nothing is loaded yet, or when a related-path load is required
                // but not yet done; the task is not awaited.
                if (!selectedFolder.HasLoaded || (!selectedFolder.HasLoadedRelatedPath && MustLoadRelatedPath))
                {
                    selectedFolder.Refresh();
                }
            }
        }

        /// <summary>
        /// Copies changed settings into the sorting.
        /// </summary>
        /// <param name="sender">The sender object<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Descending":
                    // Only these three property names are copied; other settings changes do not
                    // touch Sorting.
                    sorting.Descending = settings.Descending;
                    break;
                case "SortMode":
                    sorting.SortMode = settings.SortMode;
                    break;
                case "FolderSortMode":
                    sorting.FolderSortMode = settings.FolderSortMode;
                    break;
            }
        }

        /// <summary>
        /// Copies changed sorting into the settings and applies it.
        /// </summary>
        /// <param name="sender">The sender object<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
        private void Sorting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Descending":
                    // Settings is dereferenced without a check, so a sorting change while Settings
                    // is null throws here.
                    Settings.Descending = sorting.Descending;
                    if (SelectedFolder != null)
                    {
                        SelectedFolder.Entries.CustomSort = Sorting.CurrentSort;
                    }
                    break;
                case "CurrentSort":
                    Settings.SortMode = sorting.SortMode;
                    if (SelectedFolder != null)
                    {
                        SelectedFolder.Entries.CustomSort = Sorting.CurrentSort;
                    }
                    break;
                case "CurrentFolderSort":
                    Settings.FolderSortMode = sorting.FolderSortMode;
                    // Only the root folders' child views get the new folder sort here.
                    foreach (var item in RootFolders)
                    {
                        item.Folders.CustomSort = sorting.CurrentFolderSort;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles changes to the root folders collection.
        /// </summary>
        /// <param name="sender">The sender object<see cref="object"/></param>
        /// <param name="e">The e<see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/></param>
       private void RootFolders_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        // Only the first item is handled; a multi-item change event subscribes
                        // just one folder.
                        var addedFolder = (IFolderViewModel)e.NewItems[0];
                        AddRootFolder(addedFolder);
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        var removedFolder = (IFolderViewModel)e.OldItems[0];
                        RemoveRootFolder(removedFolder);
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    {
                        RemoveRootFolder((IFolderViewModel)e.OldItems[0]);
                        AddRootFolder((IFolderViewModel)e.NewItems[0]);
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    {
                        // On Reset no folder is unsubscribed, because OldItems is not available
                        // for a reset.
                        SelectedFolder = null;
                        SelectedEntry = null;
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
                default:
                    // Every NotifyCollectionChangedAction value is handled above, so reaching this
                    // branch means an unknown action.
                    throw new ArgumentOutOfRangeException();
            }

            // The tree visibility is recomputed after every handled change, since it depends on
            // the number of roots.
            UpdateShowTree();
        }

         /// <summary>
        /// Subscribes to an added root folder.
        /// </summary>
        /// <param name="addedFolder">The addedFolder<see cref="IFolderViewModel"/></param>
        private void AddRootFolder(IFolderViewModel addedFolder)
        {
            addedFolder.PropertyChanged += RootFolder_PropertyChanged;

            // If this is the first folder, then select it.
            if (CurrentFolder == null && 0 < Folders.Count)
            {
                // Make sure autoRefresh is disabled when selecting.
                var tempBrowser = autoRefresh;
                // autoRefresh is turned off while moving, so the first-time selection does not
                // start a refresh; the old value is restored afterwards.
                autoRefresh = false;
                Folders.MoveCurrentToFirst();
                autoRefresh = tempBrowser;

                // The moved current item has to be reported, because the getter derives the folder
                // from CurrentFolder.
                FirePropertyChanged("SelectedFolder");
            }
        }

        /// <summary>
        /// Unsubscribes from a removed root folder.
        /// </summary>
        /// <param name="removedFolder">The removedFolder<see cref="IFolderViewModel"/></param>
        private void RemoveRootFolder(IFolderViewModel removedFolder)
        {
            removedFolder.PropertyChanged -= RootFolder_PropertyChanged;

            // If removing selectedFolder (or any parent folder) then deselect it.
            if (selectedFolder != null && selectedFolder.IsDescendantOf(removedFolder))
            {
                // The entry is cleared before the folder, while SelectedFolder still points at the
                // folder being removed.
                SelectedEntry = null;
                SelectedFolder = null;
            }
        }

        /// <summary>
        /// Aggregates the loading state of the root folders.
        /// </summary>
        /// <param name="sender">The sender object<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
       private void RootFolder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasLoaded":
                    // Each flag is the OR over all roots; for example, if one of three roots is
                    // still loading, IsLoading stays true.
                    HasLoaded = RootFolders.Any(rootFolder => rootFolder.HasLoaded);
                    break;
                case "IsLoading":
                    IsLoading = RootFolders.Any(rootFolder => rootFolder.IsLoading);
                    if (!IsLoading)
                    {
                        // The tree is updated only once loading has finished, because CanShowTree
                        // returns false while the current folder is loading.
                        UpdateShowTree();
                    }

                    break;
                case "IsLoadingMore":
                    IsLoadingMore = RootFolders.Any(rootFolder => rootFolder.IsLoadingMore);
                    break;
            }
        }
        private void FireEntrySelectedByUserEvent(IEntryViewModel entry)
        {
            if (EntrySelectedByUser != null)
            {
                EntrySelectedByUser(this, new PropertyChangedEventArgs<IEntryViewModel>(previousEntrySelectedByUser, entry));
            }
            previousEntrySelectedByUser = entry;
        }
        //this method will be called when the user decides to deselect the entry.
        private void FireDeselectEntryEvent(IEntryViewModel entry) {
            if (DeselectEntry != null) {
                // The event pairs the last entry selected by the user with the entry passed in.
                DeselectEntry(this, new PropertyChangedEventArgs<IEntryViewModel>(previousEntrySelectedByUser, entry));
            }
            // SelectedFolder is dereferenced here, so it must be non-null when this is called.
            SelectedFolder.Entries.MoveCurrentTo(entry);
            SelectedEntry = entry;
            previousEntrySelectedByUser = entry;
        }

        /// <summary>
        /// Update the show tree.
        /// </summary>
        private void UpdateShowTree()
        {
            if (autoUpdateShowTree)
            {
                ShowTree = CanShowTree();
            }
        }

        /// <summary>
        /// Returns whether the tree can be shown.
        /// </summary>
        /// <returns>True if tree can be shown; else false.</returns>
        private bool CanShowTree()
        {
            // Always show tree if there's multiple root nodes.
            if (RootFolders.Count > 1)
            {
                // With more than one root the tree is always shown, even if the roots have no
                // child folders.
                return true;
            }

            // Return whether current folder has child folders.
            var currentFolder = CurrentFolder;
            // The tree is not shown while the current folder is loading or when it has no child
            // folders.
            return currentFolder != null && !currentFolder.IsLoading && currentFolder.Folders.Count > 0;
        }

        /// <summary>
        /// Initialize MenuItemsForEntries collection.
        /// </summary>
        private void InitializeMenuItemsForEntries()
        {
            // The commands are read at this point, so they must be assigned before this runs or
            // the items keep null commands.
            MenuItemsForEntries = new ObservableCollection<IMenuItemViewModel>
            {
                new MenuItemViewModel { Header = "Refresh", InputGestureText = "F5", Command = RefreshSelectedFolderCommand },
                new MenuItemViewModel { Header = "Deselect", Command = DeselectEntryCommand },
            };

            // The sorting items are inserted between Deselect and ItemSize, in the order Sorting
            // provides them.
            foreach (var sortingMenuItem in Sorting.MenuItems)
            {
                MenuItemsForEntries.Add(sortingMenuItem);
            }

            MenuItemsForEntries.Add(new MenuItemViewModel { Header = "ItemSize" });
        }
    }
}
