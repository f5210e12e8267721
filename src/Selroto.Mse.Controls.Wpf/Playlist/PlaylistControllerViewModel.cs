/*
 * Hosts one playlist for a WPF view and ties it to a pooled MseConnection, a thumbnail loader, a
 * filter manager and a GUI settings manager. The Playlist setter swaps playlists:
 * UnInitializePlaylistState detaches and disposes the old one, and InitialisePlaylistState wires
 * the new one to thumbnails, commands, events, filters and VDCP state. Property-changed events
 * from the playlist, filter manager and GUI settings manager are turned into this view model's own
 * events, a one-way completion flag and a default filter kept in step on both sides. Load methods
 * time the XML fetch, and the next Finished event from the connection logs the result.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Selroto.Collections;
using Selroto.Controls.Wpf;
using Selroto.Mse.Controls.Wpf.Playlist.Commands;
using Selroto.Mse.Controls.Wpf.Playlist.Filter.ViewModel;
using Selroto.Mse.Controls.Wpf.Playlist.ViewModel;
using Selroto.Mse.Controls.Wpf.Vdcp;
using Selroto.Mse.Controls.Wpf.Chromnium;
using Selroto.Mse.Directory;
using Selroto.Mse.Handler;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.Playlist;
using Selroto.Mse.Controls.Wpf.Playlist.DefaultGUI;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Controls.Wpf.Playlist
{
	public class PlaylistControllerViewModel : NotifyPropertyChangedBase
	{
		#region Fields

		/// <summary>
		/// Static, so all instances share one pool and reuse a connection per host; its dispatcher
		/// also creates the thumbnail loader.
		/// </summary>
		private static readonly MseConnectionPool MsePool = new MseConnectionPool(new WpfDispatcher());
		/// <summary>
		/// Set by the load methods and cleared by MseFinished, so timing is logged once per load.
		/// </summary>
		private bool logTimerResult;
		private readonly HighResolutionTimer timerForGetXml = new HighResolutionTimer();
		private IBitmapProvider vizThumbnailProvider;
		private IPlaylistEntryThumbnailProvider thumbnailProvider;
		private bool preferEnableSorting = true;
		private ChromniumWindow webWindow;
		private string hostName;
		private FilterManagerViewModel filterManager;
		private MseConnection mse;
		private Mse.Playlist.Playlist playlist;
		private TextWrapping textWrapping;
		/// <summary>
		/// True while SetDefaultFilter writes FilterManager.DefaultFilter, so the resulting
		/// DefaultFilter event is not copied back into GuiManager.
		/// </summary>
		private bool internalEvent;
		/// <summary>
		/// Kept so that a GuiManager assigned later still receives the overridden defaults.
		/// </summary>
		private GUISettings overriddenGuiSettingsDefaults;
		private GUISettingsManager guiManager;
		private IThumbnailLoader thumbnailLoader;
		private bool lockSelectedItemPosition;
		private int selectedItemPosition;
		private bool isVdcpInUse;
		private Completable modelCompletionReporter;
		private string guiSettingsPath;

		#endregion Fields

		#region Events
		public delegate bool OpenEditFilterDialogDelegate();

		public event EventHandler PlaylistContextChanged;
		public event Action<PlaylistEntry> PlaylistEntryContextChanged;
		public event OpenEditFilterDialogDelegate OpenEditFilterDialog;
		public event EventHandler PlaylistDeleted;
		public event Action<PlaylistVideoCompositeGroup> OpenCompositeVideoEditor;
		public event EventHandler<VdcpConfigurationDialogRequestedEventArgs> VdcpConfigurationDialogRequested;
		internal event EventHandler ShowFontDialogEvent;
		#endregion Events

		#region Properties
		public string GUISettingsPath
		{
			get { return guiSettingsPath; }
			set { Set(ref guiSettingsPath, value, "GUISettingsPath"); }
		}

		public IBitmapProvider VizThumbnailProvider
		{
			get { return vizThumbnailProvider; }
			set
			{
				vizThumbnailProvider = value;
				if (ThumbnailLoader != null)
				{
					// Passes the new provider on only if the loader already exists; otherwise the
					// ThumbnailLoader setter picks it up.
					ThumbnailLoader.VizThumbnailProvider = VizThumbnailProvider;
				}
			}
		}

		public IPlaylistEntryThumbnailProvider ThumbnailProvider
		{
			get { return thumbnailProvider; }
			set
			{
				thumbnailProvider = value;
				if (ThumbnailLoader != null)
				{
					ThumbnailLoader.ThumbnailProvider = ThumbnailProvider;
				}
			}
		}

		public bool LockSelectedItemPosition
		{
			get { return lockSelectedItemPosition; }
			set { Set(ref lockSelectedItemPosition, value, "LockSelectedItemPosition"); }
		}

		public int SelectedItemPosition
		{
			get { return selectedItemPosition; }
			set { Set(ref selectedItemPosition, value, "SelectedItemPosition"); }
		}

		public bool DisableFetchingFromAtomThumbnailUri
		{
			// Reads as false until the asynchronously created thumbnail loader exists; a value set
			// before then is dropped.
			get { return thumbnailLoader != null && thumbnailLoader.DisableFetchingFromAtomThumbnailUri; }
			set
			{
				if (thumbnailLoader != null)
				{
					thumbnailLoader.DisableFetchingFromAtomThumbnailUri = value;
				}
			}
		}

		public FilterManagerViewModel FilterManager
		{
			get { return filterManager; }
			private set { Set(ref filterManager, value, "FilterManager"); }
		}

		public Mse.Playlist.Playlist Playlist
		{
			get
			{
				// Reading the property before any load creates and wires an empty playlist, so
				// callers such as OpenSelectedEntryInVdomConfig never get null.
				if (playlist == null)
				{
					Set(ref playlist, new Mse.Playlist.Playlist(), "Playlist");
					InitialisePlaylistState();
				}
				return playlist;
			}
			private set
			{
				// Assigning the same instance again is ignored, which avoids disposing and
				// rewiring the current playlist.
				if (playlist != value)
				{
					UnInitializePlaylistState();
					Set(ref playlist, value, "Playlist");
					InitialisePlaylistState();
				}
			}
		}

		public MseConnection MseConnection
		{
			get
			{
				return mse;
			}
		}

		public TextWrapping TextWrapping
		{
			get { return textWrapping; }
			set { Set(ref textWrapping, value, "TextWrapping"); }
		}

		public GUISettings DefaultGuiSettings
		{
			set
			{
				// Write-only; the value is stored even without a manager so the GuiManager setter
				// can apply it later.
				overriddenGuiSettingsDefaults = value;
				if (GuiManager != null)
				{
					GuiManager.OverriddenDefaults = value;
				}
			}
		}

		public IExternalDataProviderFactory ExternalDataProviderFactory { get; set; }

		public GUISettingsManager GuiManager
		{
			get
			{
				return guiManager;
			}
			internal set
			{
				// The identity check prevents a second subscription to the same manager's
				// PropertyChanged.
				if (guiManager == value)
				{
					return;
				}
				if (guiManager != null)
				{
					guiManager.PropertyChanged -= GuiManagerPropertyChanged;
				}
				guiManager = value;
				if (guiManager != null)
				{
					guiManager.PreferEnableSorting = PreferEnableSorting;
					guiManager.OverriddenDefaults = overriddenGuiSettingsDefaults;
					guiManager.PropertyChanged += GuiManagerPropertyChanged;
				}
				FirePropertyChanged("GuiManager");
			}
		}

		public bool PreferEnableSorting
		{
			get { return preferEnableSorting; }
			set { Set(ref preferEnableSorting, value, "PreferEnableSorting"); }
		}

		public bool IsVdcpInUse
		{
			get { return isVdcpInUse; }
			private set { Set(ref isVdcpInUse, value, "IsVdcpInUse"); }
		}

		public ICompletable ModelCompletionReporter
		{
			get { return modelCompletionReporter; }
		}

		internal string HostName
		{
			get
			{
				// Falls back to the machine name whenever the stored value is null or empty, so
				// setting an empty string restores the default.
				if (string.IsNullOrEmpty(hostName))
				{
					hostName = Environment.MachineName;
				}
				return hostName;
			}
			set { hostName = value; }
		}

		private IThumbnailLoader ThumbnailLoader
		{
			get
			{
				return thumbnailLoader;
			}
			set
			{
				thumbnailLoader = value;
				// Only fills in providers the loader does not already have, so providers given to
				// the loader directly are kept.
				if (thumbnailLoader != null && thumbnailLoader.VizThumbnailProvider == null && VizThumbnailProvider != null)
				{
					thumbnailLoader.VizThumbnailProvider = vizThumbnailProvider;
				}
				if (thumbnailLoader != null && thumbnailLoader.ThumbnailProvider == null && ThumbnailProvider != null)
				{
					thumbnailLoader.ThumbnailProvider = ThumbnailProvider;
				}
				// The loader can be created after a playlist was loaded, so the current playlist
				// gets it here as well.
				if (playlist != null)
				{
					playlist.ThumbnailLoader = thumbnailLoader;
				}
			}
		}
		#endregion Properties

		#region CTors
		public PlaylistControllerViewModel(string mseHost)
			: this(true)
		{
			// A null host becomes an empty string; ConfigureMse then creates a connection but does
			// not connect.
			ConfigureMse(mseHost ?? string.Empty);
		}

		public PlaylistControllerViewModel(string mseHost, bool loadThumbnails)
			: this(loadThumbnails)
		{
			ConfigureMse(mseHost ?? string.Empty);
		}

		public PlaylistControllerViewModel(MseConnection mse)
			: this(mse, true)
		{
		}

		public PlaylistControllerViewModel(MseConnection mse, bool loadThumbnails)
			: this(loadThumbnails)
		{
			// Assigned after the private constructor queued the loader creation; the queued lambda
			// reads the mse field when it runs, so it sees this value.
			this.mse = mse;
			AddMseEventListeners();
		}

		private PlaylistControllerViewModel(bool loadThumbnails)
		{
			// With false, no loader is created, and thumbnail-related properties stay inactive.
			if (loadThumbnails)
			{
				// The methods invoked within the call to ThumbnailLoader's ctor call the method AddHandler on the current thread.
				// The current thread is the thread that ran the ctor for the MseConnection instance (mse).
				// MseConnection.AddHandler requires that it be run by the thread that created it.
				// To ensure that the thumbnail loader is created on the thread that was used to create the MseConnection, we schedule it to run on that thread.
				// As this method is invoked by the thread that created the MseConnection, this invoking of .BeginInvoke simply causes the code given to BeginInvoke to run before any other code running on this thread. 
				MsePool.Dispatcher.BeginInvoke(new Action(() =>
				{
					// The thumbnail loader is created to run using the GUI TaskScheduler (it also uses the Dispatcher passed in the parameters and it will force the MSE commands to run using the same dispatcher).
					// This is used to provide correct behavior when
					// - Interaction with the thumbnail loader happens when a new continuation is executed.
					// - Asynchronous code in the Thumbnail loader should be synchronized to the GUI thread processing (this could also be achieved by using await _ only)
					ThumbnailLoader = new ThumbnailLoader
					{
						Dispatcher = MsePool.Dispatcher,
						Mse = mse,
						GuiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext()
					};
				}));
			}
		}
		#endregion

		#region Methods
		public void LoadPlaylist(PlaylistDirectoryItem playlistDirItem)
		{
			try
			{
				// A null item is ignored, and any failure while loading is logged rather than
				// thrown to the caller.
				if (playlistDirItem == null)
				{
					return;
				}
				LoadPlaylist(playlistDirItem.RefPath);
			}
			catch (Exception ex)
			{
				AppLog.Exception(ex);
			}
		}

		public void SetPlaylist(Mse.Playlist.Playlist newPlaylist)
		{
			if (newPlaylist == null)
			{
				throw new ArgumentNullException("newPlaylist", "Setting a playlist that is null is not allowed.");
			}
			// The GUI settings session starts before the swap, keyed by GUISettingsPath if set or
			// else by the playlist's path.
			InitializeGUISettings(newPlaylist.Path);
			Playlist = newPlaylist;
		}

		public void LoadPlaylist(String path)
		{
			try
			{
				if (string.IsNullOrEmpty(path))
				{
					// Thrown only to reach the catch below, so an empty path is logged and the
					// current playlist is kept.
					throw new InvalidOperationException("LoadPlaylist is called with empty path.");
				}
				// Arms the one-time timing log in MseFinished and restarts the clock for this
				// fetch.
				logTimerResult = true;
				timerForGetXml.Restart();
				InitializeGUISettings(path);
				AppLog.Info($"Loading playlist: {path}...");
				Playlist = new Mse.Playlist.Playlist(mse, path: path, isMasterTemplateList: false, externalDataProviderFactory: ExternalDataProviderFactory);
			}
			catch (Exception ex)
			{
				AppLog.Exception(ex);
			}
		}

		public void LoadMasterTemplates(String path)
		{
			try
			{
				if (string.IsNullOrEmpty(path))
				{
					throw new InvalidOperationException("LoadMasterTemplates is called with empty path.");
				}
				logTimerResult = true;
				timerForGetXml.Restart();
				AppLog.Info($"Loading master templates: {path}...");
				// Unlike LoadPlaylist, no GUI settings session is started and no external data
				// provider factory is passed.
				Playlist = new Mse.Playlist.Playlist(mse, path: path, isMasterTemplateList: true);
			}
			catch (Exception ex)
			{
				AppLog.Exception(ex);
			}
		}

		public void ShowFontDialog()
		{
			if (ShowFontDialogEvent != null)
			{
				ShowFontDialogEvent(this, EventArgs.Empty);
			}
		}

		public void OpenSelectedEntryInVdomConfig()
		{
			// Acts only when exactly one item is selected; with none or several, nothing happens.
			if (Playlist.SelectedItems.Count == 1)
			{
				string path = ((PlaylistEntry)Playlist.LastSelectedItem).Path;
				string host = MseConnection.HostString;
				
				// One browser window is reused: the first call opens it at the entry's path, later
				// calls navigate the open window by script; the Closed handler clears the field so
				// the next call opens a new one.
				if (webWindow == null)
				{
					webWindow = new ChromniumWindow();
					webWindow.Closed += (o, args) => webWindow = null;
					webWindow.Browser.Address = "http://" + host + ":8580/app/vdomconfig/vdomconfig.html?path=" + Uri.EscapeDataString(path);
					webWindow.Show();
				}
				else
				{
					webWindow.Browser.ExecuteScript(string.Format("window.gotoPath('{0}')", EscapeScriptString(path)));
					webWindow.Activate();
				}
			}
		}

		/// <summary>
		/// Makes the path fit inside the single-quoted script literal in gotoPath; for example a
		/// path a'b becomes a\'b, and backslashes and line breaks are escaped the same way.
		/// </summary>
		private static string EscapeScriptString(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}
			return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		public void EditFilter()
		{
			// A subscriber returns true to suppress the built-in editor; with several subscribers
			// only the last one's return value is used, as with any multicast delegate.
			bool handled = false;
			if (OpenEditFilterDialog != null)
			{
				handled = OpenEditFilterDialog();
			}
			if (!handled)
			{
				FilterManager.EditFilter.Execute(null);
			}
		}

		public void OpenEffectsDialog()
		{
			var viewModel = new DefaultEffectSelectorViewModel(Playlist);
			var dialog = new DefaultEffectDialog
			{
				DataContext = viewModel,
				WindowStyle = WindowStyle.ToolWindow
			};
			bool? result = DialogHelper.ShowDialog(dialog);
			// Changes are saved only when the dialog returns true; cancelling or closing discards
			// them.
			if (result == true)
			{
				viewModel.Save();
			}
		}

		public void OpenVdcpConfiguration()
		{
			// Uses the first handler that targets this playlist, or null if there is none;
			// subscribers get only its name.
			VdcpHandler targetedHandler = Playlist.TargetingVdcpHandlers.FirstOrDefault();
			if (VdcpConfigurationDialogRequested != null)
			{
				VdcpConfigurationDialogRequestedEventArgs args = new VdcpConfigurationDialogRequestedEventArgs(targetedHandler?.Name);
				VdcpConfigurationDialogRequested(this, args);
				// A subscriber that sets Handled replaces the built-in modal VDCP window.
				if (args.Handled)
				{
					return;
				}
			}
			VdcpConfigurationViewModel viewModel = new VdcpConfigurationViewModel(mse);
			if (targetedHandler != null)
			{
				viewModel.Handler = targetedHandler;
			}
			// Deduce that the current playlist is relevant for the selected handler.
			viewModel.TargetCandidates.RegisterCandidate(Playlist.Path, VdcpTargetCandidateEndorsement.Prime);
			
			VdcpConfigurationView view = new VdcpConfigurationView();
			view.DataContext = viewModel;
			

			Window w = new Window
			{
				Title = "VDCP",
				Content = view,
				SizeToContent = SizeToContent.WidthAndHeight,
			};
			w.ShowDialog();
		}

		public void Dispose()
		{
			// Unsubscribes from the pooled connection, which may outlive this view model because
			// other instances can share it.
			if (mse != null)
			{
				mse.Finished -= MseFinished;
			}
			UnInitializePlaylistState();
			// Only the concrete ThumbnailLoader is disposed; other IThumbnailLoader
			// implementations are just cancelled by UnInitializePlaylistState.
			var loader = ThumbnailLoader as ThumbnailLoader;
			if (loader != null)
			{
				loader.Dispose();
			}
			playlist = null;
			mse = null;
		}

		internal void FireOpenEditCompositeVideoEditorEvent(PlaylistVideoCompositeGroup group)
		{
			if (OpenCompositeVideoEditor != null)
			{
				OpenCompositeVideoEditor(group);
			}
		}

		private void InitializeGUISettings(string path)
		{
			if (GuiManager != null)
			{
				GuiManager.InitializeSession(string.IsNullOrEmpty(GUISettingsPath) ? path : GUISettingsPath);
			}
		}

		private void ConfigureMse(String host)
		{
			// A pooled connection is reused without calling Connect again; only a newly created
			// one connects, and only for a non-empty host.
			if (MsePool.TryGetExistingMseConnection(host, out mse))
			{
				AppLog.Info($"Reusing existing Viz Media Sequencer Engine™ connection to host: {host}");
				AddMseEventListeners();
				return;
			}
			AppLog.Info($"Created a new Viz Media Sequencer Engine™ connection to host: {host}");
			mse = MsePool.GetMseConnection(host: host);
			AddMseEventListeners();
			if (string.IsNullOrEmpty(host))
			{
				return;
			}
			mse.Connect(host);
		}

		private void AddMseEventListeners()
		{
			if (mse == null)
			{
				return;
			}
			mse.Finished += MseFinished;
		}

		private void MseFinished(object sender, EventArgs args)
		{
			if (logTimerResult)
			{
				logTimerResult = false;
				// Logs the elapsed time, bytes received and entry count, then resets BytesReceived
				// so the next load is measured from zero.
				AppLog.Info("Xml loaded in: "+timerForGetXml+" Bytes received: "+mse.BytesReceived+" Number of entries: "+Playlist.InvisibleRoot.SubtreeSize);
				mse.BytesReceived = 0;
			}
		}

		private void PlaylistPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the four names below are handled; other playlist property changes are ignored.
			switch (e.PropertyName)
			{
				case "InvisibleRoot":
					FirePropertyChanged("InvisibleRoot");
					break;
				case "Exists":
					// Raised only when Exists turns false, meaning the playlist no longer exists.
					if (!((Mse.Playlist.Playlist)sender).Exists)
					{
						if (PlaylistDeleted != null)
						{
							PlaylistDeleted(this, EventArgs.Empty);
						}
					}
					break;
				case "Concept":
					if (PlaylistContextChanged != null)
					{
						PlaylistContextChanged(this, EventArgs.Empty);
					}
					break;
				case "IsComplete":
					UpdateModelCompletionReporter();
					break;
			}
		}

		private void UpdateModelCompletionReporter()
		{
			// The flag is one-way: once complete it never returns to false for this playlist, and
			// only a new Completable from a playlist swap resets it.
			if (modelCompletionReporter == null || modelCompletionReporter.IsComplete)
			{
				return;
			}
			// A null filter manager, as for local playlists, counts as complete; for example,
			// playlist complete with filters loading gives false, and the filter manager's
			// IsComplete event later sets true.
			modelCompletionReporter.IsComplete = Playlist.IsComplete && (FilterManager == null || FilterManager.IsComplete);
		}

		private void OnPlaylistEntryContextChanged(PlaylistEntry entry)
		{
			PlaylistEntryContextChanged?.Invoke(entry);
		}

		private void InitialisePlaylistState()
		{
			playlist.ThumbnailLoader = ThumbnailLoader;
			playlist.CommandFactory = new CommandFactory();
			playlist.Commands = playlist.CommandFactory.CreateCommandHandler(this);
			playlist.PropertyChanged += PlaylistPropertyChanged;
			playlist.EntryContextChanged += OnPlaylistEntryContextChanged;
			// Filters are loaded only for playlists that are not local, through the connection.
			if (!playlist.IsLocal)
			{
				FilterManager = new FilterManagerViewModel(playlist);
				FilterManager.PropertyChanged += FilterManagerPropertyChanged;
				FilterManager.Load(mse);
				if (FilterManager.IsComplete)
				{
					// Load can finish at once without raising IsComplete, so the handler is called
					// by hand to apply the default filter.
					FilterManagerPropertyChanged(this, new PropertyChangedEventArgs("IsComplete"));
				}
			}
			UpdateVdcpStateOnPlaylistChange();
			// The manual call above ran before this reporter existed, so the update after it
			// evaluates completion for the new playlist.
			SetModelCompletionReporter(new Completable());
			UpdateModelCompletionReporter();
		}

		private void UpdateVdcpStateOnPlaylistChange() {
			// Without profiles VDCP is marked unused right away; otherwise the flag keeps its old
			// value until the handlers complete.
			if (playlist.Profiles == null) {
				IsVdcpInUse = false;
				return;
			}
			Mse.Playlist.Playlist playlistBeingInitialized = playlist;
			// ExecuteSynchronously runs the continuation on the thread that completes the
			// handlers' task.
			CompletionTrigger.CreateFor(playlist.Profiles.Handlers)
				.CompletionTask.ContinueWith(_ =>
				{
					// Check if this playlist is still the one being modified (not swapped out).
					if (playlist == playlistBeingInitialized) {
						IsVdcpInUse = playlist.Profiles.Handlers.VdcpHandlers.Count > 0;
					}
				}, 
					TaskContinuationOptions.ExecuteSynchronously
				);
		}

		private void FilterManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The completion update runs before the GuiManager check, so it happens even without a
			// GUI settings manager.
			if (e.PropertyName == "IsComplete")
			{
				UpdateModelCompletionReporter();
			}
			if (GuiManager == null)
			{
				return;
			}
			switch (e.PropertyName)
			{
				case "IsComplete":
					SetDefaultFilter();
					break;
				case "DefaultFilter":
					if (!internalEvent)
					{
						// A default filter chosen through the filter manager is saved as this
						// host's default, unless SetDefaultFilter made the change itself.
						GuiManager.DefaultFilterForHost = FilterManager.DefaultFilter;
					}
					break;
			}
		}

		private void SetDefaultFilter()
		{
			// Runs only when filters are loaded and the host has a stored default; it is called
			// from both the filter side and the GUI settings side.
			if (FilterManager == null || !FilterManager.IsComplete ||
				GuiManager == null || string.IsNullOrEmpty(GuiManager.DefaultFilterForHost))
			{
				return;
			}
			internalEvent = true;
			// A stored default that matches a known filter description is applied; one that no
			// longer exists is cleared on both sides.
			if (FilterManager.FiltersContainsDescription(GuiManager.DefaultFilterForHost))
			{
				FilterManager.DefaultFilter = GuiManager.DefaultFilterForHost;
				FilterManager.SetFilter(GuiManager.DefaultFilterForHost);
			}
			else
			{
				FilterManager.DefaultFilter = string.Empty;
				GuiManager.DefaultFilterForHost = string.Empty;
			}
			internalEvent = false;
		}

		private void GuiManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "DefaultFilterForHost":
					SetDefaultFilter();
					break;
				case "CurrentGUISettings":
					RefreshSortCriteria();
					break;
			}
		}

		private void RefreshSortCriteria()
		{
			// Sorts only if the current settings are sortable and name a property; otherwise the
			// existing order is kept.
			if (guiManager.CurrentGUISettings.IsSortable && !String.IsNullOrEmpty(guiManager.CurrentGUISettings.SortBy))
			{
				Playlist.SortByProperty(guiManager.CurrentGUISettings.SortBy, guiManager.CurrentGUISettings.SortOrder);
			}
		}

		private void UnInitializePlaylistState()
		{
			// Nothing to undo before the first playlist has been created.
			if (playlist == null)
			{
				return;
			}
			if (ThumbnailLoader != null)
			{
				ThumbnailLoader.Cancel();
			}
			playlist.ThumbnailLoader = null;
			// Handlers are removed before Dispose, so property changes raised while disposing no
			// longer reach this view model.
			playlist.EntryContextChanged -= OnPlaylistEntryContextChanged;
			playlist.PropertyChanged -= PlaylistPropertyChanged;
			playlist.Dispose();
			playlist.CommandFactory = null;
			playlist.Commands = null;
			if (FilterManager != null)
			{
				FilterManager.PropertyChanged -= FilterManagerPropertyChanged;
				FilterManager = null;
			}
			// Clears the completion reporter so ModelCompletionReporter reads null until
			// InitialisePlaylistState sets a new one.
			SetModelCompletionReporter(null);
		}

		private void SetModelCompletionReporter(Completable completable)
		{
			Set(ref modelCompletionReporter, completable, "ModelCompletionReporter");
		}
		#endregion Methods
	}
}
