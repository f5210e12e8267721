namespace Selroto.Mse.Interop.Wpf
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;
    using Selroto.Collections;
    using Selroto.Mse.Config;
    using Selroto.Mse.Controls.Wpf.Playlist;
    using Selroto.Mse.Controls.Wpf.Playlist.Commands;
    using Selroto.Mse.MseClient.ElementScheduler;
    using Selroto.Mse.Playlist;
    using Selroto.Mse.Playlist.DragDrop;
    using Selroto.Mse.Playlist.Model;
    using Selroto.Utilities.General;
    using Selroto.Utilities.Logging;
    using Selroto.Utilities.Wpf;
    using Selroto.Utilities.Wpf.DragDrop;

    /// <summary>
    /// Base class for playlist COM/C++ guest modules.
    /// </summary>
    [ComVisible(true)]
    public abstract class PlaylistGuestModuleBase : MseGuestModuleBase, Playlist.IClipboardAccess
    {
        private TrioSettings trioSettings;
        private string tmpPath;

        /// <summary>
        /// Gets the callback.
        /// </summary>
        protected internal IPlaylistCallback Callback { get; private set; }

        /// <summary>
        /// Gets the pilot callback.
        /// </summary>
        protected internal IPilotPlaylistCallback PilotCallback { get; private set; }

        /// <summary>
        /// Gets or sets whether preview server url should be set for playlist elements.
        /// </summary>
        public bool EnableFetchingFromAtomThumbnailUri
        {
            get
            {
                return !this.ViewModel.DisableFetchingFromAtomThumbnailUri;
            }

            set
            {
                this.ViewModel.DisableFetchingFromAtomThumbnailUri = !value;
            }
        }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        protected internal PlaylistControllerViewModel ViewModel { get; private set; }

        /// <summary>
        /// Gets a value indicating if numerical callup is enabled.
        /// </summary>
        protected bool NumericalCallupMode
        {
            get
            {
                return this.trioSettings != null && this.trioSettings.NumericalCallupMode;
            }
        }

        /// <summary>
        /// Gets or sets the VDCP callback used to communicate between guest module
        /// and the host.
        /// </summary>
        private IPlaylistVdcpCallback VdcpCallback { get; set; }

        /// <summary>
        /// Loads the playlist.
        /// </summary>
        /// <param name="path">The playlist path.</param>
        public virtual void LoadPlaylist(string path)
        {
            if (this.ViewModel == null)
            {
                throw new InvalidOperationException("Someone tries to load " + path + " while playlistControllerViewModel is null. Please call DoConnect() first.");
            }

            // LoadPlaylist must follow DoConnect. The trio settings are applied after the load
            // because UpdateAllFromTrioSettings reads ViewModel.Playlist for the tracer.
            this.ViewModel.LoadPlaylist(path);
            UpdateAllFromTrioSettings();
            // The handlers are added on every load without removing earlier ones first. Only
            // UnInit removes them.
            this.ViewModel.Playlist.ErrorMessages.CollectionChanged += this.ErrorMessagesOnCollectionChanged;
            this.ViewModel.Playlist.PropertyChanged += this.PlaylistOnPropertyChanged;
        }

        /// <summary>
        /// Sets up.
        /// </summary>
        /// <param name="host">The host.</param>
        public void Init(string host)
        {
            if (this.ViewModel == null)
            {
                this.SetMseHost(host);
            }
        }

        /// <summary>
        /// Uninitializes this instance.
        /// </summary>
        public virtual void UnInit()
        {
            // The pool entry and the playlist event handlers are removed before Disconnect
            // disposes the playlist and sets ViewModel to null, because both still need the live
            // playlist object.
            if (this.ViewModel != null && this.ViewModel.Playlist != null)
            {
                PlaylistPool.GetInstance().RemovePlaylist(this.ViewModel.Playlist.Path);
                
                if (this.ViewModel.Playlist.ShowPlaylist != null)
                {
                    this.ViewModel.Playlist.ShowPlaylist.PropertyChanged -= this.ShowPlaylistOnPropertyChanged;
                }

                this.ViewModel.Playlist.ErrorMessages.CollectionChanged -= this.ErrorMessagesOnCollectionChanged;
                this.ViewModel.Playlist.PropertyChanged -= this.PlaylistOnPropertyChanged;
            }

            this.Disconnect();
        }

        /// <summary>
        /// Updates the data context.
        /// </summary>
        /// <remarks>A guest module cannot assume it is still using the same data context as defined
        /// in the GXL before the last playlist disconnect call.</remarks>
        protected abstract void UpdateDataContext();

        /// <summary>
        /// Sets the file path on gui settings.
        /// </summary>
        /// <param name="path">The path.</param>
        public void SetGUISettingsPath(string path)
        {
            this.ViewModel.GUISettingsPath = path;
        }

        /// <summary>
        /// Sets the filter by name.
        /// </summary>
        /// <param name="filterName">The filter name.</param>
        public void SetFilterByName(string filterName)
        {
            try
            {
                this.ViewModel.FilterManager.SetFilter(filterName);
            }
            catch (ArgumentException e)
            {
                // An unknown filter name is only logged and the current filter stays.
                AppLog.Error(e.Message);
            }
        }

        /// <summary>
        /// Sets the element scheduler.
        /// </summary>
        /// <param name="scheduler">The scheduler.</param>
        public void SetElementScheduler(IInteropCancelableElementScheduler scheduler)
        {
            // Only the concrete guest module type is accepted, because the underlying
            // ElementScheduler is taken from it. Any other implementation, or null, throws
            // ArgumentException.
            var elementSchedulerGuestModule = scheduler as CancelableElementSchedulerGuestModule;
            if (elementSchedulerGuestModule == null)
            {
                throw new ArgumentException();
            }

            this.ViewModel.Playlist.ElementScheduler = elementSchedulerGuestModule.ElementScheduler;
        }

        /// <summary>
        /// Deletes the selected playlist entries.
        /// </summary>
        /// <param name="force">Force the delete, don't check if entry is loaded.</param>
        public void DeleteSelected(bool force)
        {
            Execute(GetPlaylistCommands().RemoveSelectedItems, force);
        }

        /// <summary>
        /// Deletes all playlist entries.
        /// </summary>
        /// <param name="force">Force any deletion, don't check loaded state.</param>
        public void DeleteAll(bool force)
        {
            // Every entry below the invisible root is selected, so deleting the selection removes
            // the whole playlist. Deletion of loaded entries still depends on force.
            this.ViewModel.Playlist.SelectEntries(e => true, this.ViewModel.Playlist.InvisibleRoot);
            this.DeleteSelected(force);
        }

        /// <summary>
        /// Sets the show path (for external playlists).
        /// </summary>
        /// <param name="showPath">The show path.</param>
        public virtual void SetShowPath(string showPath)
        {
            var pool = PlaylistPool.GetInstance();
            var showPlaylist = pool.GetPlaylist(showPath);

            if (showPlaylist == null)
            {
                // A missing show is reported with a NullReferenceException carrying the path, not
                // an ArgumentException.
                throw new NullReferenceException("Cannot find a show on the playlist pool on path: " + showPath);
            }

            this.ViewModel.Playlist.ShowPlaylist = showPlaylist;
            // This subscription is removed in UnInit only while ShowPlaylist is still set. Calling
            // SetShowPath again adds another handler.
            this.ViewModel.Playlist.ShowPlaylist.PropertyChanged += this.ShowPlaylistOnPropertyChanged;
            // Example: a show path "/shows/news" gives a master playlist path of
            // "/shows/news/mastertemplates", assuming AddPath joins with a separator.
            var masterPath = showPath.AddPath("mastertemplates");
            var masterPlaylist = pool.GetPlaylist(masterPath);

            // When the mastertemplates playlist already sits in the pool, the method returns
            // early, so SetConceptFromShowPlaylist is not called on that path. The concept then
            // follows only later Concept or IsComplete changes.
            if (masterPlaylist != null)
            {
                return;
            }

            masterPlaylist = new Playlist(this.Mse, masterPath, true, null);
            pool.AddPlaylist(masterPlaylist);
            SetConceptFromShowPlaylist();
        }

        /// <summary>
        /// Sets the trio settings.
        /// </summary>
        /// <param name="path">Path to trio setting.</param>
        public void SetTrioSettings(string path)
        {
            // The settings are created and loaded only once per instance, and later calls with
            // another path are ignored. The handler is attached before Load so that the IsComplete
            // change raised while loading is seen.
            if (this.trioSettings == null)
            {
                this.trioSettings = new TrioSettings();
                this.trioSettings.PropertyChanged += this.TrioSettingsPropertyChanged;
                this.trioSettings.Load(this.Mse, path);
                // UserRestrictions is read right after Load starts, so it may reflect settings
                // that are not complete yet.
                this.ViewModel.Playlist.UserRestrictions = this.trioSettings.UserRestrictions;
            }
        }

        /// <summary>
        /// Sets the entry operation tracer.
        /// </summary>
        /// <param name="tracer">The <see cref="ITraceSource"/>.</param>
        /// <exception cref="ArgumentNullException">If tracer is null.</exception>
        /// <exception cref="InvalidOperationException">If view model is null.</exception>
        public void SetEntryOperationTracer(ITraceSource tracer)
        {
            if (tracer == null)
            {
                throw new ArgumentNullException("tracer", "A tracer needs to be provided. If you want to disable tracing rather provide a disabled tracer.");
            }

            if (this.ViewModel == null)
            {
                throw new InvalidOperationException("Cannot set an entry operation tracer because the view model is null. Please call DoConnect() first.");
            }

            // The tracer must be a TraceSourceGuestModule; any other ITraceSource makes this cast
            // throw InvalidCastException.
            var traceSource = (TraceSourceGuestModule)tracer;
            this.ViewModel.Playlist.EntryOperationTracer = traceSource.Source;
            // Trace settings are applied now only if the settings are already complete. Otherwise
            // UpdateAllFromTrioSettings applies them when IsComplete is raised.
            if (this.trioSettings != null && this.trioSettings.IsComplete)
            {
                this.trioSettings.TraceSettings.SetEnabledOnTraceSource(this.ViewModel.Playlist.EntryOperationTracer);
            }
        }

        /// <summary>
        /// Takes the selected entry.
        /// </summary>
        public void Take()
        {
            if (CheckSelectionsForPlayout())
            {
                GetPlaylistCommands().Take.Execute(null);
            }
        }

        /// <summary>
        /// Schedules the viz command on selected entry.
        /// </summary>
        /// <param name="command">The command.</param>
        public void ScheduleVizCommandOnSelectedEntry(string command)
        {
            if (CheckSelectionsForPlayout())
            {
                GetPlaylistCommands().ScheduleVizCommandOnSelectedEntry.Execute(command);
            }
        }

        /// <summary>
        /// Request scene icon callback.
        /// </summary>
        /// <param name="scenepath">The scenepath.</param>
        /// <param name="data">The data.</param>
        public void RequestSceneIconCallback(string scenepath, byte[] data)
        {
            if (this.ViewModel == null)
            {
                return;
            }

            var delegatingIconProvider = this.ViewModel.VizThumbnailProvider as DelegatingIconProvider;
            if (delegatingIconProvider != null)
            {
                delegatingIconProvider.HandleResponse(scenepath, data);
            }
        }

        /// <summary>
        /// Activates selected playlist page.
        /// </summary>
        public void Activate()
        {
            Execute(GetPlaylistCommands().Activate);
        }

        /// <summary>
        /// Removes selected playlist page from next channel.
        /// </summary>
        public void Deactivate()
        {
            Execute(GetPlaylistCommands().Deactivate);
        }

        /// <summary>
        /// Executes out on the selected playlist page.
        /// </summary>
        public void Out()
        {
            if (CheckSelectionsForPlayout())
            {
                GetPlaylistCommands().Out.Execute(null);
            }
        }

        /// <summary>
        /// Cues the selected entry.
        /// </summary>
        public void Cue()
        {
            if (CheckSelectionsForPlayout())
            {
                GetPlaylistCommands().Cue.Execute(null);
            }
        }

        /// <summary>
        /// Pauses playback of any selected video page.
        /// </summary>
        public void PauseVideo()
        {
            Execute(GetPlaylistCommands().PauseVideo);
        }

        /// <summary>
        /// Stops playback of any selected video page.
        /// </summary>
        public void StopVideo()
        {
            Execute(GetPlaylistCommands().StopVideo);
        }

        /// <summary>
        /// Updates selected playlist page.
        /// </summary>
        public void Update()
        {
            Execute(GetPlaylistCommands().Update);
        }

        /// <summary>
        /// Updates last locally taken playlist page.
        /// </summary>
        public void UpdateLastLocallyTaken()
        {
            Execute(GetPlaylistCommands().UpdateLastLocallyTaken);
        }

        /// <summary>
        /// Adds a group to the playlist.
        /// </summary>
        /// <param name="description">The description.</param>
        public virtual void AddGroup(string description)
        {
            this.ViewModel.Playlist.CreateAndAddGroup(this.ViewModel.Playlist.SelectedEntry, null, description, null, null);
        }

        /// <summary>
        /// Gets the storage path.
        /// </summary>
        /// <returns>The storage path.</returns>
        /// <exception cref="InvalidOperationException">If playlist is null</exception>
        public String GetStoragePath()
        {
            if (this.ViewModel == null || this.ViewModel.Playlist == null)
            {
                throw new InvalidOperationException("No playlist is currently associated with this guest module.");
            }

            return this.ViewModel.Playlist.Path;
        }

        /// <summary>
        /// Gets the selected entry
        /// </summary>
        /// <returns>The selected entry</returns>
        public IPlaylistEntry GetSelectedEntry()
        {
            var entry = this.ViewModel.Playlist.SelectedEntry;
            return entry == null ? null : new PlaylistEntryInterop(entry);
        }

        /// <summary>
        /// Select the specified playlist entry (by path) or the parent group.
        /// In the latter case wait until the element is in the visible
        /// part of the tree (until the parent is expanded).
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="wait">if set to <c>true</c> [wait].</param>
        /// <returns><c>true</c> if the entry was selected, <c>false</c> the
        /// parent entry was selected if possible.</returns>
        public bool SelectEntry(string path, bool wait)
        {
            PlaylistGroup parent;
            var entry = this.ViewModel.Playlist.FindEntry(path, out parent);
            if (entry != null)
            {
                // A found entry that is not visible is selected only when the caller asked to
                // wait. Otherwise false is returned and nothing changes.
                if (!entry.IsVisible && !wait)
                {
                    return false;
                }

                this.ViewModel.Playlist.DoSelectEntry(entry, false);
                return true;
            }

            // When the entry is not found and the caller does not wait, or no parent group exists,
            // false is returned and no handler is registered.
            if (wait && parent != null)
            {
                // A previous pending wait is dropped before a new one is registered, so at most
                // one parent group holds ParentOnCollectionChanged for the path stored in tmpPath.
                // The old parent is found again by looking up the old path, because only the path
                // is kept.
                if (!string.IsNullOrEmpty(this.tmpPath))
                {
                    PlaylistGroup oldParent;
                    this.ViewModel.Playlist.FindEntry(this.tmpPath, out oldParent);
                    if (oldParent != null)
                    {
                        oldParent.CollectionChanged -= this.ParentOnCollectionChanged;
                    }
                }

                // The handler stays attached until an added child has exactly this path. If that
                // child never arrives, the subscription remains until the next wait or until the
                // handler matches.
                parent.CollectionChanged += this.ParentOnCollectionChanged;
                this.tmpPath = path;
            }

            return false;
        }

        /// <summary>
        /// Jumps to external cursor, if possible.
        /// </summary>
        public void JumpToExternalCursor()
        {
            PlaylistGroup parent;
            var path = this.ViewModel.Playlist.CurrentProfile.ExternalCursor;
            var entry = this.ViewModel.Playlist.FindEntry(path, out parent);
            if (entry != null)
            {
                this.ViewModel.Playlist.DoSelectEntry(entry, true);
            }
        }

        /// <summary>
        /// Selects the first element.
        /// </summary>
        public void SelectFirstElement()
        {
            this.ViewModel.Playlist.SelectFirstElement(false);
        }

        /// <summary>
        /// Selects the next element.
        /// </summary>
        public void SelectNextElement()
        {
            this.ViewModel.Playlist.SelectNextElement(false);
        }

        /// <summary>
        /// Selects the previous element.
        /// </summary>
        public void SelectPreviousElement()
        {
            this.ViewModel.Playlist.SelectPreviousElement(false);
        }

        /// <summary>
        /// Selects the first group.
        /// </summary>
        public void SelectFirstGroup()
        {
            this.ViewModel.Playlist.SelectFirstGroup(false);
        }

        /// <summary>
        /// Selects the next group.
        /// </summary>
        public void SelectNextGroup()
        {
            this.ViewModel.Playlist.SelectNextGroup(false);
        }

        /// <summary>
        /// Selects the previous group.
        /// </summary>
        public void SelectPreviousGroup()
        {
            this.ViewModel.Playlist.SelectPreviousGroup(false);
        }

        /// <summary>
        /// Selects the first.
        /// </summary>
        public void SelectFirst()
        {
            this.ViewModel.Playlist.SelectFirst(false);
        }

        /// <summary>
        /// Selects the element after last locally taken.
        /// </summary>
        public void SelectElementAfterLastLocallyTaken()
        {
            Execute(GetPlaylistCommands().SelectElementAfterLastLocallyTaken);
        }

        /// <summary>
        /// Selects the next ready.
        /// </summary>
        public void SelectNextReady()
        {
            Execute(GetPlaylistCommands().SelectNextReady);
        }

        /// <summary>
        /// Selects the previous ready.
        /// </summary>
        public void SelectPreviousReady()
        {
            Execute(GetPlaylistCommands().SelectPreviousReady);
        }

        /// <summary>
        /// Sets the playlist concept.
        /// </summary>
        /// <param name="concept">The concept.</param>
        public void SetConcept(string concept)
        {
            this.ViewModel.Playlist.Concept = concept;
        }

        /// <summary>
        /// Gets the playlist concept.
        /// </summary>
        /// <returns></returns>
        public string GetConcept()
        {
            try
            {
                return this.ViewModel.Playlist.Concept;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError(Logger.ExceptionToMessage(e));
                // The error is traced and then rethrown with its original stack, so the COM caller
                // still receives it.
                throw;
            }
        }

        /// <summary>
        /// Initializes all page which needs initialization.
        /// </summary>
        public void Initialize()
        {
            Execute(GetPlaylistCommands().Initialize);
        }

        /// <summary>
        /// Initializes selected page.
        /// </summary>
        public void InitializeSelected()
        {
            Execute(GetPlaylistCommands().InitializeSelected);
        }

        /// <summary>
        /// Initializes group on the channel tagged as default channel.
        /// </summary>
        public void InitializeOnChannel(string channel)
        {
            Execute(GetPlaylistCommands().InitializeOnChannel, channel);
        }

        /// <summary>
        /// Returns the path to first element in the selection list or empty path
        /// if nothing is selected.
        /// </summary>
        /// <returns>Path</returns>
        public string GetSelectedEntryPath()
        {
            string path = string.Empty;
            if (this.ViewModel != null && this.ViewModel.Playlist != null && this.ViewModel.Playlist.LastSelectedItem != null)
            {
                // LastSelectedItem is returned, which may differ from the first item of the
                // selection.
                path = ((PlaylistEntry)this.ViewModel.Playlist.LastSelectedItem).Path;
            }

            return path;
        }

        /// <summary>
        /// Returns IInteropList with paths to selcted elements.
        /// </summary>
        /// <returns>IInteropList</returns>
        public IInteropList GetSelectedElements()
        {
            // Only elements, videos and video composites are returned. Groups in the selection are
            // left out.
            return new InteropList(this.ViewModel.Playlist.SelectedItems.Cast<PlaylistEntry>()
                .Where(entry => entry.IsElement || entry.IsVideo || entry.IsVideoComposite)
                .Select(entry => entry.Path));
        }

        /// <summary>
        /// Opens the dialog for advanced element editing with the selected entry.
        /// </summary>
        public void OpenSelectedItemInVdomConfig()
        {
            this.ViewModel.OpenSelectedEntryInVdomConfig();
        }

        /// <summary>
        /// Selects the first element in the group which equals the given id and
        /// hereafter select the next element.
        /// </summary>
        /// <param name="id">the id of the group</param>
        public void GoToFirstItemInOrAfterGroupByStoryId(string id)
        {
            // SingleOrDefault throws when more than one top-level group has this name. Only
            // top-level elements are searched.
            var group = this.ViewModel.Playlist.Elements.SingleOrDefault(e => e.IsGroup && e.Name == id);
            if (group != null)
            {
                this.ViewModel.Playlist.DoSelectEntry(group, true);
                this.ViewModel.Playlist.SelectNextElement(true);
            }
        }

        /// <summary>
        /// Reads the playlist from file on disk.
        /// </summary>
        public void Read()
        {
            Execute(GetPlaylistCommands().Read);
        }

        /// <summary>
        /// Sets the callback.
        /// </summary>
        /// <param name="hostCallback">The host callback.</param>
        public void SetCallback(IPlaylistCallback hostCallback)
        {
            // The previous callback's COM reference is released before it is replaced, so the host
            // object is not held past its replacement. Managed callbacks are just dropped.
            if (this.Callback != null && Marshal.IsComObject(this.Callback))
            {
                Marshal.ReleaseComObject(this.Callback);
            }

            this.Callback = hostCallback;
            // The VDCP and pilot callbacks are optional interfaces on the same host object. Each
            // is null when the host does not implement it, and the VDCP dialog handler then leaves
            // the request unhandled.
            this.VdcpCallback = hostCallback as IPlaylistVdcpCallback;
            this.PilotCallback = hostCallback as IPilotPlaylistCallback;

            // The icon provider is created only once and only after a callback exists. Calling
            // this before DoConnect or with a null callback does nothing, and a later call can
            // still install it.
            SetIconProvider();
        }

        /// <summary>
        /// Selects the first runnable.
        /// </summary>
        public void SelectFirstRunnable()
        {
            this.ViewModel.Playlist.SelectFirstRunnable(false);
        }

        /// <summary>
        /// Selects the next runnable.
        /// </summary>
        public void SelectNextRunnable()
        {
            this.ViewModel.Playlist.SelectNextRunnable(false);
        }

        /// <summary>
        /// Selects the previous runnable.
        /// </summary>
        public void SelectPreviousRunnable()
        {
            this.ViewModel.Playlist.SelectPreviousRunnable(false);
        }

        /// <summary>
        /// Play the next page on a selected playlist page.
        /// </summary>
        public void Continue()
        {
            if (CheckSelectionsForPlayout())
            {
                GetPlaylistCommands().Continue.Execute(null);
            }
        }

        /// <summary>
        /// Cut
        /// </summary>
        public void Cut()
        {
            if (CheckSelectionsForPlayout())
            {
                GetPlaylistCommands().Cut.Execute(null);
            }
        }

        /// <summary>
        /// forget all channels the playlist has requested from the element scheduler
        /// </summary>
        public void CleanupChannels()
        {
            Execute(GetPlaylistCommands().CleanupChannels);
        }

        /// <summary>
        /// Returns IInteropDictionary with playlist context keys and values, or null if unavailable.
        /// </summary>
        /// <returns>IInteropDictionary.</returns>
        public IInteropDictionary GetPlaylistContext()
        {
            if (this.ViewModel != null && this.ViewModel.Playlist != null)
            {
                var dict = new ObservableDictionary<string, string>();

                //use reference if available
                if (this.ViewModel.Playlist.ShowPlaylist != null)
                {
                    dict.Add("concept", this.ViewModel.Playlist.ShowPlaylist.Concept);
                }

                //override if available
                if (!string.IsNullOrEmpty(this.ViewModel.Playlist.Concept))
                {
                    dict["concept"] = this.ViewModel.Playlist.Concept;
                }

                return new IndexableDictionary(dict);
            }

            return null;
        }

        /// <summary>
        /// Sets the attribute on selected items.
        /// </summary>
        /// <param name="name">Attribute name.</param>
        /// <param name="value">Attribute value.</param>
        public void SetAttributeOnSelectedItems(string name, string value)
        {
            SetAttributeOnSelected(name, value);
        }

        /// <summary>
        /// Set channel on the selected element.
        /// </summary>
        /// <param name="channelName">Name of the channel.</param>
        public void SetChannelOnSelectedItems(string channelName)
        {
            if (channelName == null)
            {
                channelName = string.Empty;
            }

            // An empty or null name clears the channel on all selected entries. A non-empty name
            // must match a channel of the current profile, or nothing changes and an error is
            // logged.
            if (channelName != string.Empty && this.ViewModel.Playlist.CurrentProfile.Channels.All(channel => channel.Name != channelName))
            {
                Selroto.Utilities.Logging.AppLog.Error("Channel '" + channelName + "' does not exist in the current profile.");
                return;
            }

            foreach (PlaylistEntry entry in this.ViewModel.Playlist.SelectedItems)
            {
                entry.Channel = channelName;
            }
        }

        /// <summary>
        /// Sets the scene transition path.
        /// </summary>
        /// <param name="path">The path.</param>
        public void SetSceneTransitionPath(string path)
        {
            this.ViewModel.Playlist.SceneTransitionPath = path;
        }

        /// <summary>
        /// Sets the scene transitions.
        /// </summary>
        /// <param name="transitions">The transitions.</param>
        public void SetSceneTransitions(string transitions)
        {
            // Transitions are space-separated. Example: "cut mix wipe" gives three entries, and
            // null or empty gives an empty collection.
            var transitionCollection = !string.IsNullOrEmpty(transitions) ? new ObservableCollection<string>(transitions.Split(' ')) : new ObservableCollection<string>();
            this.ViewModel.Playlist.SceneTransitions = transitionCollection;
        }

        /// <summary>
        /// Reloads existing thumbnails from the specified templates.
        /// </summary>
        /// <param name="templates">The templates.</param>
        public void ReloadThumbnails(string templates)
        {
            // Template names may be separated by commas or spaces. Example: "a,b c" gives "a", "b"
            // and "c"; null or empty passes null to ReloadThumbnails. Repeated separators yield
            // empty names.
            var templateArray = !string.IsNullOrEmpty(templates) ? templates.Split(',', ' ') : null;
            
            this.ViewModel.Playlist.ReloadThumbnails(templateArray);
        }

        /// <summary>
        /// Sets automatic reactivation after init transition by setting this to true.
        /// </summary>
        /// <param name="shouldReactivate">True if automatic reactivation after init transition should happen.</param>
        public void SetAutoReactivate(bool shouldReactivate)
        {
            this.ViewModel.Playlist.AutoReactivate = shouldReactivate;
        }

        /// <summary>
        /// Gets the playlist entry type.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>type as string.</returns>
        public string GetPlaylistEntryType(string path)
        {
            var entry = this.ViewModel.Playlist.GetEntry(path);
            // Unknown paths yield the literal "unknown"; otherwise the full .NET type name is
            // returned.
            return entry == null ? "unknown" : entry.GetType().ToString();
        }

        /// <summary>
        /// Gets the video path.
        /// </summary>
        /// <param name="compositePath">The composite path.</param>
        /// <returns>the video path.</returns>
        public string GetVideoPath(string compositePath)
        {
            var playlistVideoCompositeGroup = this.ViewModel.Playlist.GetEntry(compositePath) as PlaylistVideoCompositeGroup;
            if (playlistVideoCompositeGroup == null)
            {
                // An empty string is returned when the path is not a video composite group. A
                // composite without a video makes the Path read below throw.
                return string.Empty;
            }

            return playlistVideoCompositeGroup.GetCompositeVideo().Path;
        }

        /// <summary>
        /// Open the transition select dialog
        /// </summary>
        public void OpenEffectsDialog()
        {
            this.ViewModel.OpenEffectsDialog();
        }

        /// <summary>
        /// Set/remove a default scene effect. Needs to refer to one of the visible transitions.
        /// To see what transitions are available, this can be queried from the 
        /// PlaylistTransitions.SceneTransitions list.
        /// </summary>
        /// <param name="effect">The description of the default scene effect or an empty string if none.</param>
        public void SetDefaultSceneEffect(string effect)
        {
            var description = string.Empty;
            if (!string.IsNullOrEmpty(effect))
            {
                // The effect name is trimmed before the lookup. A name of only spaces becomes
                // empty and clears the default effect.
                effect = effect.Trim();
            }

            if (!string.IsNullOrEmpty(effect))
            {
                if (!this.ViewModel.Playlist.PlaylistTransitions.SceneTransitions.Contains(effect))
                {
                    // Transitions starting with "[" are left out of the list shown in the error
                    // message.
                    var available = this.ViewModel.Playlist.PlaylistTransitions.SceneTransitions.Where(t => !t.StartsWith("[")).ToList().CommaText().Trim(',');
                    AppLog.Error("The scene transition '" + effect + "' is not found. These are available: [" + available + "]");
                    return;
                }

                // The stored value is the full transition path, built from SceneTransitionPath and
                // the name, not the name alone.
                description = this.ViewModel.Playlist.SceneTransitionPath.AddPath(effect);
            }

            this.ViewModel.Playlist.DefaultSceneEffect = description;
        }

        /// <summary>
        /// Set/remove a default video effect. Needs to refer to one of the visible transitions.
        /// To see what transitions are available, this can be queried from the
        /// PlaylistTransitions.VideoTransitions list.
        /// </summary>
        /// <param name="effectDescription">The description of the video effect or an empty string if none.</param>
        public void SetDefaultVideoEffect(string effectDescription)
        {
            if (string.IsNullOrEmpty(effectDescription) || string.IsNullOrWhiteSpace(effectDescription))
            {
                this.ViewModel.Playlist.DefaultVideoEffect = string.Empty;
                return;
            }

            // Video effects are matched on the exact, untrimmed description, and the transition's
            // path is stored.
            var transition = this.ViewModel.Playlist.PlaylistTransitions.VideoTransitions.FirstOrDefault(t => t.Description == effectDescription);
            if (transition == null)
            {
                var available = this.ViewModel.Playlist.PlaylistTransitions.VideoTransitions.Where(t => !t.Description.StartsWith("[")).Select(t => t.Description).ToList().CommaText().Trim(',');
                AppLog.Error("The video/still effect '" + effectDescription + "' is not found. These are available: [" + available + "]");
                return;
            }

            this.ViewModel.Playlist.DefaultVideoEffect = transition.Path;
        }

        /// <summary>
        /// Gets the top level count.
        /// </summary>
        /// <param name="onlyVisible">if set to <c>true</c> counts only visible items.</param>
        /// <returns>Number of top level entries.</returns>
        public int GetTopLevelCount(bool onlyVisible)
        {
            if (!onlyVisible)
            {
                return this.ViewModel.Playlist.Elements.Count;
            }

            return this.ViewModel.Playlist.Elements.Count(element => element.IsVisible);
        }

        /// <summary>
        /// Looks up top level entry.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="onlyVisible">if set to <c>true</c> only visible elements are indexable.</param>
        /// <returns>The entry.</returns>
        public IPlaylistEntry LookupTopLevelEntry(int index, bool onlyVisible)
        {
            if (!onlyVisible)
            {
                // Without filtering, the index goes straight into Elements, so an out-of-range
                // index throws.
                return new PlaylistEntryInterop(this.ViewModel.Playlist.Elements[index]);
            }

            return PlaylistEntryInterop.GetVisibleChild(this.ViewModel.Playlist.InvisibleRoot, index);
        }

        /// <summary>
        /// Gives the complete state of the playlist.
        /// </summary>
        /// <returns>bool</returns>
        public bool GetIsComplete()
        {
          return this.ViewModel.Playlist.IsComplete;
        }

        /// <summary>
        /// Find the next instance of a search query and select it.
        /// </summary>
        /// <param name="phrase">The search query.</param>
        public void FindNext(string phrase)
        {
            this.ViewModel.Playlist.DoFindNext(phrase, false, true);
        }

        /// <summary>
        /// Sets the visibility on a column.
        /// </summary>
        /// <param name="header">The header name of the column. Absence of path is equal to path "clipinfo".</param>
        /// <param name="visible">if set to <c>true</c> the column is set to visisble; otherwise it is set to hidden.</param>
        public void SetColumnVisible(string header, bool visible)
        {
            this.ViewModel.GuiManager.ShowColumn(header, visible);
        }

        /// <summary>
        /// Disable/enable playout on the playlist.
        /// </summary>
        /// <param name="disable">if set to <c>true</c> [disable].</param>
        public void DisablePlayout(bool disable)
        {
            this.ViewModel.Playlist.DisablePlayout = disable;
        }

        /// <summary>
        /// Replaces the channel.
        /// </summary>
        /// <param name="oldChannel">The old channel.</param>
        /// <param name="newChannel">The new channel.</param>
        /// <param name="all">if set to <c>true</c> [all].</param>
        public void ReplaceChannel(string oldChannel, string newChannel, bool all)
        {
            if (all)
            {
                // With all set, only top-level elements whose own Channel matches are changed.
                foreach (var el in this.ViewModel.Playlist.Elements.Where(el => el.Channel == oldChannel))
                {
                    el.Channel = newChannel;
                }
            }
            else
            {
                if (this.ViewModel.Playlist.SelectedEntry != null)
                {
                    if (this.ViewModel.Playlist.SelectedEntry.Channel == oldChannel)
                    {
                        this.ViewModel.Playlist.SelectedEntry.Channel = newChannel;
                    }
                    else
                    {
                        // An entry that inherits its channel from a referred page is not changed.
                        // Only a warning is logged.
                        if (this.ViewModel.Playlist.SelectedEntry.PlayoutChannel == oldChannel)
                        {
                            AppLog.Warning("The playlist element uses the channel of its referred page. Therefore its channel cannot be changed by this command. You must either change channels for all or update the channel for the referred page.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the drag object to clipboard.
        /// </summary>
        /// <param name="dragObject">The drag object.</param>
        public void CopyDragObjectToClipboard(PlaylistDragObject dragObject)
        {
            // The clipboard is cleared first so that no earlier formats remain next to the drag
            // object.
            ClipboardWrapper.Clear();
            ClipboardWrapper.CopyDragObjectToClipboard(dragObject);
        }

        /// <summary>
        /// Sets up.
        /// </summary>
        /// <param name="host">The host.</param>
        protected override void DoConnect(string host)
        {
            AppLog.Info("Init(" + host + ")");
            base.DoConnect(host);

            // A new view model is created on every connect and its events are attached here;
            // Disconnect detaches the same four handlers. Init only connects while ViewModel is
            // null, so repeated Init calls do not create a second one.
            this.ViewModel = new PlaylistControllerViewModel(this.Mse);
            this.ViewModel.PlaylistContextChanged += this.PlaylistContextChanged;
            this.ViewModel.PlaylistEntryContextChanged += this.PlaylistEntryContextChanged;
            this.ViewModel.PlaylistDeleted += this.PlaylistControllerViewModelPlaylistDeleted;
            this.ViewModel.VdcpConfigurationDialogRequested += this.OnVdcpConfigurationDialogRequested;

            // UpdateDataContext runs after the view model exists and its events are wired, so the
            // data context it sets always sees the new instance.
            this.UpdateDataContext();
        }

        /// <summary>
        /// Sets the icon provider.
        /// </summary>
        protected void SetIconProvider()
        {
            // An existing provider is never replaced here. Disconnect sets it to null so that the
            // next connect can install a new one bound to this module.
            if (this.ViewModel == null || this.ViewModel.VizThumbnailProvider != null || this.Callback == null)
            {
                return;
            }

            this.ViewModel.VizThumbnailProvider = new DelegatingIconProvider(this.RequestIcon);
        }

        /// <summary>
        /// Playlists the controller playlist entry action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="PlaylistEntryActionEventArgs"/> instance containing the event data.</param>
        protected void PlaylistControllerPlaylistEntryAction(object sender, PlaylistEntryActionEventArgs args)
        {
            // Actions other than Opened and Selected are ignored.
            switch (args.Action)
            {
                case PlaylistAction.Opened:
                    this.PlaylistEntryOpened(args);
                    break;

                case PlaylistAction.Selected:
                    this.PlaylistEntrySelected(args);
                    break;
            }
        }

        /// <summary>
        /// Disconnects this instance from playlist controller view model.
        /// </summary>
        protected void Disconnect()
        {
            if (this.ViewModel == null)
            {
                return;
            }

            this.ViewModel.PlaylistContextChanged -= this.PlaylistContextChanged;
            this.ViewModel.PlaylistEntryContextChanged -= this.PlaylistEntryContextChanged;
            this.ViewModel.PlaylistDeleted -= this.PlaylistControllerViewModelPlaylistDeleted;
            this.ViewModel.VdcpConfigurationDialogRequested -= this.OnVdcpConfigurationDialogRequested;

            //delegating bitmap providers must be removed
            this.ViewModel.VizThumbnailProvider = null;

            // The playlist is disposed before the view model is dropped. UpdateDataContext then
            // runs with ViewModel null, so derived classes must accept a null view model there.
            if (this.ViewModel.Playlist != null)
            {
                this.ViewModel.Playlist.Dispose();
            }

            this.ViewModel = null;
            this.UpdateDataContext();
        }

        /// <summary>
        /// Playlist context has been changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void PlaylistContextChanged(object sender, EventArgs e)
        {
            // The context is reported only once the playlist is complete, so the host never
            // receives a partially loaded concept.
            if (this.Callback == null || this.ViewModel.Playlist == null || !this.ViewModel.Playlist.IsComplete)
            {
                return;
            }

            var context = this.GetPlaylistContext();

            // We can't check for null at the call side like Callback != null, because
            // the Callback could be disposed at the time we marshall it back on the dispatcher
            // thread.
            if (context != null)
            {
                // The context dictionary is built on the calling thread and passed to the
                // dispatcher; Callback is checked again inside the delegate because SetCallback or
                // UnInit may have replaced or cleared it before the dispatcher runs the action.
                this.Dispatcher.BeginInvoke((Action<IInteropDictionary>)((ctx) =>
                {
                    if (this.Callback != null)
                    {
                        this.Callback.PlaylistContextChanged(ctx);
                    }
                }), context);
            }
        }

        /// <summary>
        /// Sets the attribute on selected.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        private void SetAttributeOnSelected(string name, string value)
        {
            foreach (PlaylistEntry entry in this.ViewModel.Playlist.SelectedItems)
            {
                this.Mse.SetAttribute(entry.Path, name, value);
            }
        }

        /// <summary>
        /// Checks the selections for playout.
        /// </summary>
        /// <returns>Returns true if a playlist with a current profile is available.</returns>
        private bool CheckSelectionsForPlayout()
        {
           // Playout commands run only when a playlist with a current profile exists. Otherwise
           // the call silently does nothing.
           return (this.ViewModel != null && this.ViewModel.Playlist != null && this.ViewModel.Playlist.CurrentProfile != null);
        }

        /// <summary>
        /// Playlists the entry opened.
        /// </summary>
        /// <param name="args">The <see cref="PlaylistEntryActionEventArgs" /> instance containing the event data.</param>
        private void PlaylistEntryOpened(PlaylistEntryActionEventArgs args)
        {
            // Composite groups count as timeline only when they contain a composite video. Plain
            // videos are timeline and other non-group entries are not. Groups and null entries are
            // never reported.
            var entry = args.SelectedEntry;
            var compositeGroup = entry as PlaylistVideoCompositeGroup;
            if (compositeGroup != null && this.Callback != null && compositeGroup.GetCompositeVideo() != null)
            {
                this.OnElementOpened(compositeGroup.Path, true);
            }
            else
            {
                if (entry != null && this.Callback != null && entry is PlaylistVideo)
                {
                    this.OnElementOpened(entry.Path, true);
                }
                else if (entry != null && this.Callback != null && !(entry is PlaylistGroup))
                {
                    this.OnElementOpened(entry.Path, false);
                }
            }
        }

        /// <summary>
        /// On element opened.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="isTimeline">Is Playing the timeline.</param>
        private void OnElementOpened(string path, bool isTimeline)
        {
            if (this.Callback != null)
            {
                this.Callback.ElementOpened(path, isTimeline);
            }
        }

        /// <summary>
        /// Handles the SelectedPlaylistEntryChanged event of the ViewModel control.
        /// </summary>
        /// <param name="entry">The entry.</param>
        private void PlaylistEntryContextChanged(PlaylistEntry entry)
        {
           // Entry context is reported only for complete playlists. The second Callback check
           // below repeats this one while GetPlayoutContext runs in between.
           if (entry == null || this.Callback == null || !entry.Playlist.IsComplete)
           {
               return;
           }

            var context = new IndexableDictionary(entry.GetPlayoutContext());

            if (this.Callback != null)
            {
                this.Callback.ElementContextChanged(entry.Path, context);
            }
        }

        /// <summary>
        /// Playlists the entry selected.
        /// </summary>
        /// <param name="args">The <see cref="PlaylistEntryActionEventArgs" /> instance containing the event data.</param>
        private void PlaylistEntrySelected(PlaylistEntryActionEventArgs args)
        {
            var entry = args.SelectedEntry;
            var compositeGroup = entry as PlaylistVideoCompositeGroup;
            if (compositeGroup != null && this.Callback != null && compositeGroup.GetCompositeVideo() != null)
            {
                this.OnElementSelected(compositeGroup.Path, true);
            }
            else
            {
                if (entry != null && this.Callback != null && entry is PlaylistVideo)
                {
                    this.OnElementSelected(entry.Path, true);
                }
                else if (entry != null && this.Callback != null && !(entry is PlaylistGroup))
                {
                    this.OnElementSelected(entry.Path, false);
                }
            }
        }

        /// <summary>
        /// On element selected.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="isTimeline">Is Selection a timeline.</param>
        private void OnElementSelected(string path, bool isTimeline)
        {
            if (this.Callback != null)
            {
                this.Callback.ElementSelected(path, isTimeline);
            }
        }

        /// <summary>
        /// Requests the scene icon.
        /// </summary>
        /// <param name="resourceId">The resource id.</param>
        private void RequestIcon(string resourceId)
        {
            Action<string> command = (scenePath => 
                { 
                    if (this.Callback != null)
                    {
                        this.Callback.RequestSceneIcon(scenePath);
                    }
                    
                });

            // The icon request is queued on the dispatcher, and the callback is checked when it
            // runs, not when it is queued.
            this.Dispatcher.BeginInvoke(command, resourceId);
        }

        /// <summary>
        /// Handles the PlaylistDeleted event of the ViewModel control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void PlaylistControllerViewModelPlaylistDeleted(object sender, EventArgs e)
        {
            if (this.Callback != null)
            {
                this.Callback.PlaylistDeleted();
            }
        }

        /// <summary>
        /// Called when [vdcp configuration dialog requested].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="VdcpConfigurationDialogRequestedEventArgs"/> instance containing the event data.</param>
        private void OnVdcpConfigurationDialogRequested(object sender, VdcpConfigurationDialogRequestedEventArgs e)
        {
            // A request already handled by another listener is left alone. It is marked handled
            // only after the host dialog was asked to open.
            if (e.Handled || this.VdcpCallback == null)
            {
                return;
            }

            this.VdcpCallback.OpenVdcpConfiguration(e.HandlerNameHint);
            e.Handled = true;
        }

        /// <summary>
        /// Handles the TriOSettingsPropertyChanged event of the TriOSettings Object containing the settings.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void TrioSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.ViewModel == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                // When loading completes, all settings are applied at once. The other cases copy
                // single values as they change.
                case "IsComplete":
                  UpdateAllFromTrioSettings();
                  break;
                case "AutoFollowEnabled":
                    this.ViewModel.LockSelectedItemPosition = this.trioSettings.AutoFollowEnabled;
                    break;
                case "AutoFollowSize":
                    this.ViewModel.SelectedItemPosition = this.trioSettings.AutoFollowSize;
                    break;
            }
        }

        /// <summary>
        /// Updates the view model with properties from trio setting.
        /// </summary>
        private void UpdateAllFromTrioSettings()
        {
            // Nothing is applied until the settings are complete, so partially loaded values never
            // reach the view model.
            if (this.trioSettings != null && this.trioSettings.IsComplete)
            {
                this.ViewModel.LockSelectedItemPosition = this.trioSettings.AutoFollowEnabled;
                this.ViewModel.SelectedItemPosition = this.trioSettings.AutoFollowSize;
                // The view model stores the inverse flag, so EnablePreviewServer true means
                // fetching is enabled.
                this.ViewModel.DisableFetchingFromAtomThumbnailUri = !this.trioSettings.EnablePreviewServer;

                if (this.ViewModel.Playlist.EntryOperationTracer != null)
                {
                    this.trioSettings.TraceSettings.SetEnabledOnTraceSource(this.ViewModel.Playlist.EntryOperationTracer);
                }
            }
        }

        /// <summary>
        /// Gets the playlist commands.
        /// </summary>
        /// <returns></returns>
        private PlaylistCommands GetPlaylistCommands()
        {
            return ((PlaylistCommands)this.ViewModel.Playlist.Commands);
        }

        /// <summary>
        /// Handles the CollectionChanged event of the Parent.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void ParentOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // we are only interested in new
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first new item is checked. A batch Add that carries several items can
                // miss the awaited path if it is not first.
                var entry = (PlaylistEntry)args.NewItems[0];
                if (entry.Path == this.tmpPath)
                {
                    this.ViewModel.Playlist.DoSelectEntry(entry, false);
                    entry.Parent.CollectionChanged -= this.ParentOnCollectionChanged;
                    this.tmpPath = string.Empty;
                }
            }
        }

        /// <summary>
        /// Errors the messages on collection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void ErrorMessagesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only added error messages are forwarded. Empty messages and items of other types are
            // skipped.
            if (args.Action != NotifyCollectionChangedAction.Add || this.Callback == null)
            {
                return;
            }

            foreach (var model in args.NewItems)
            {
                var errorMessagesModel = model as ErrorMessagesModel;
                if (errorMessagesModel != null && !string.IsNullOrEmpty(errorMessagesModel.ErrorMessage))
                {
                    this.Callback.PlaylistError(errorMessagesModel.ErrorMessage);
                }
            }
        }

        /// <summary>
        /// Executes the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="parameter">The parameter.</param>
        private void Execute(ICommand command, object parameter = null)
        {
            // Commands whose CanExecute is false are skipped silently. The caller gets no error
            // and no result.
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        /// <summary>
        /// Called when [show playlist on property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ShowPlaylistOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Concept")
            {
                SetConceptFromShowPlaylist();
            }
        }

        /// <summary>
        /// Sets the concept from show playlist.
        /// </summary>
        private void SetConceptFromShowPlaylist()
        {
            // The concept is copied only for external playlists. Other playlists keep their own
            // concept even when a show playlist is set.
            if (this.ViewModel.Playlist.IsExternalPlaylist && this.ViewModel.Playlist.ShowPlaylist != null)
            {
                this.ViewModel.Playlist.Concept = this.ViewModel.Playlist.ShowPlaylist.Concept;
            }
        }

        /// <summary>
        /// Gets the IsComplete from playlist instance. If true, we can set the concept.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void PlaylistOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsComplete")
            {
                SetConceptFromShowPlaylist();
            }
        }
    }
}
