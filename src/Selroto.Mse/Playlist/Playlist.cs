/*
 * Wraps a playlist model loaded from an MSE connection in a view model that a tree view binds to,
 * and turns user actions into commands scheduled on the MSE. It keeps the entry tree under an
 * invisible root group, along with the selection set, the visibility and direct filters, the
 * sorting, the channel lists and the current profile. The constructor loads the model and hooks
 * profile, VDCP-target and transition events, and those handlers later raise property changes and
 * re-resolve entries. Most navigation, the search and the choice of what to select after a
 * deletion move a shared traversal cursor through StepUntil, so callers set that cursor before
 * they traverse. Drag and drop runs CanDropRelativeToEntry first and then DropRelativeToEntry,
 * which moves, copies, links or inserts XML through the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.ServiceModel.Syndication;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Mse.Config;
using Selroto.Mse.Handler;
using Selroto.Mse.History;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.ElementScheduler;
using Selroto.Mse.Playlist.Comparer;
using Selroto.Mse.Playlist.DragDrop;
using Selroto.Mse.Playlist.Filters;
using Selroto.Mse.Playlist.HistoryActions;
using Selroto.Mse.Playlist.Model;
using Selroto.Mse.Preview;
using Selroto.Mse.Profile;
using Selroto.Mse.ShowStructure;
using Selroto.Utilities;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;
using Selroto.Web;
using Selroto.Web.OpenSearch;
using Selroto.XmlWrappers;
using XmlException = System.Xml.XmlException;

namespace Selroto.Mse.Playlist
{
	public class Playlist : NotifyPropertyChangedBase, IDropTarget, ISortableTree, IDisposable, ICompletable
	{
		/// <summary>
		/// Assigned in the static constructor; UpdateChannels puts it first in each of the four
		/// channel lists whenever a profile is current.
		/// </summary>
		public static readonly string PROGRAM;
		/// <summary>
		/// Offered only in VideoChannels, and only while the model's channel allocation is
		/// "allocate".
		/// </summary>
		public static readonly string VIDEOAUTO;

		/// <summary>
		/// Shared default for VisibilityFilter, so assigning null to that property leaves it on
		/// this filter and never on null.
		/// </summary>
		private static readonly VisibilityFilter NoVisibilityFilter = new VisibilityFilter(VisibilityFilter.VisibilityPolicy.EverythingVisible);
		/// <summary>
		/// Set once from the connection's capabilities in the MSE constructor; the parameterless
		/// constructor leaves it false.
		/// </summary>
		private readonly bool allowVideoCompositeGroupLooping;
		private readonly bool forceSyncPreviewWithProgramChannel;
		private readonly FallbackPreviewServer previewServerConfig;
		private readonly ObservableCollection<string> vizChannels = new ObservableCollection<string>();
		private readonly ObservableCollection<string> videoChannels = new ObservableCollection<string>();
		private readonly ObservableCollection<string> compositeChannels = new ObservableCollection<string>();
		private readonly ObservableCollection<string> allChannels = new ObservableCollection<string>();
		private readonly ObservableCollection<VizLayer> vizLayers = new ObservableCollection<VizLayer>(
			new[] { VizLayer.Default, VizLayer.Front, VizLayer.Main, VizLayer.Back });
		/// <summary>
		/// Every currently selected tree node; AddSelectedItem and RemoveSelectedItem keep
		/// lastSelectedItem in step with this set.
		/// </summary>
		private readonly HashSet<ITreeNode> selectedItems = new HashSet<ITreeNode>();
		private readonly PlaylistPlayout carouselLogic;
		private readonly Profiles profiles;
		/// <summary>
		/// Orders Filters by ascending Priority, so a filter with a lower number runs earlier in
		/// ExecuteDirectFilters.
		/// </summary>
		private readonly IComparer<IPlaylistFilter> filterPriorityComparison = new NumericComparison<IPlaylistFilter>(k => k.Priority);
		private readonly IExternalDataProviderFactory extProviderFactory = new ExternalDataProviderFactory();
		private readonly ObservableCollection<VdcpHandler> targetingVdcpHandlers = new ObservableCollection<VdcpHandler>();
		private readonly ReadOnlyObservableCollection<VdcpHandler> readOnlyTargetingVdcpHandlers;
		private readonly VdcpTargetMonitor vdcpTargetMonitor;
		private MseConnection mse;
		private PlaylistGroup invisibleRootVM;
		private ITreeNode lastSelectedItem;
		private UserRestrictions userRestrictions;
		/// <summary>
		/// The initial sort has order None with a Description comparer; SortByProperty replaces it
		/// with a chain of comparers.
		/// </summary>
		private SortingCriteria<PlaylistEntry> sorting = new SortingCriteria<PlaylistEntry>(SortOrder.None, new EntryComparison<PlaylistEntry>(k => k.Description));
		/// <summary>
		/// Holds a sort requested before the playlist was complete; PlaylistPropertyChanged applies
		/// it and clears it once IsComplete is raised.
		/// </summary>
		private SortingCriteria<PlaylistEntry> pendingSorting;
		private bool autoPreview;
		private bool shouldLoadThumbs = true;
		private bool syncPreviewWithProgramChannel = true;
		private bool validSearchResult = true;
		/// <summary>
		/// Shared position for StepUntil and everything that calls it: each traversal starts here
		/// and leaves its result here, so methods set it before calling TraverseForwardUntil or
		/// TraverseBackwardsUntil.
		/// </summary>
		private PlaylistEntry currentTraversalCursor;
		private Profile.Profile currentProfileVM;
		private VisibilityFilter visibilityFilter = NoVisibilityFilter;
		private bool autoReactivate = true;
		private SortedObservableCollection<IPlaylistFilter> filters;
		private bool hideEmptyGroups;
		private bool hideSectionHeads;
		private bool preferCompositeGroupsOnDrop;
		private object commands;
		private IUriGetter uriGetter;
		private ObservableCollection<string> sceneTransitions;
		private string sceneTransitionPath = "transitions";
		private Selroto.Vdf.Modeling.Model externalDataDefinition;
		/// <summary>
		/// Another playlist whose Concept and default-effect changes are forwarded here;
		/// PrepareXmlForDrop also looks entries up in it when turning pagelist elements into
		/// references.
		/// </summary>
		private Playlist showPlaylist;
		private bool isVdcpTarget;
		private string lastSetConcept;
		private double frameRate = 25.0;
		/// <summary>
		/// Path falls back to this value while the model's own path is empty.
		/// </summary>
		private string lastLoadedPath = string.Empty;

		/// <summary>
		/// Registers the playlist drag object type with its factory once, before any instance is
		/// built.
		/// </summary>
		static Playlist()
		{
			PROGRAM = "[PROGRAM]";
			VIDEOAUTO = "[AUTO]";
			PlaylistDragObject.RegisterInFactory();
		}

		/// <summary>
		/// Builds an empty playlist with no MSE connection; profiles, transitions, the element
		/// scheduler and the VDCP monitor are not set up here.
		/// </summary>
		public Playlist()
		{
			Filters = new SortedObservableCollection<IPlaylistFilter>(new SortingCriteria<IPlaylistFilter>(SortOrder.Ascending, filterPriorityComparison));
			PlaylistModel = new PlaylistModel();
			invisibleRootVM = new PlaylistGroup(this, null, PlaylistModel.InvisibleRoot);
			vdcpTargetMonitor = null;
			readOnlyTargetingVdcpHandlers = new ReadOnlyObservableCollection<VdcpHandler>(targetingVdcpHandlers);
		}

		/// <summary>
		/// Order matters: Transitions must exist before CurrentProfile is assigned, because that
		/// setter reads IsComplete, and LoadPlaylist must run before it, because the setter writes
		/// to PlaylistModel.
		/// </summary>
		public Playlist(MseConnection mse, string path, bool isMasterTemplateList = false, IExternalDataProviderFactory externalDataProviderFactory = null)
		{
			if (externalDataProviderFactory != null)
			{
				extProviderFactory = externalDataProviderFactory;
			}

			MseConnection = mse;

			// To be backwards compatible we need to force sync for old MSEs, since they do not have separate read target for the Vizchannel and the Previes Window.
			forceSyncPreviewWithProgramChannel = !MseConnection.Capabilities.ClearRead;

			// To be backwards compatible we need to not allow looping of video composite group as well for old instuments. 
			allowVideoCompositeGroupLooping = MseConnection.Capabilities.CompositeLoop;
			previewServerConfig = new FallbackPreviewServer(MseConnection);

			// Profiles are created from the connection for this playlist; later ActiveProfile
			// changes re-run the CurrentProfile setter through ProfilesPropertyChanged.
			profiles = Profiles.Create(mse);
			profiles.PropertyChanged += ProfilesPropertyChanged;

			// The monitor reports the storage paths targeted by VDCP handlers; every change to
			// that collection re-runs UpdateVdcpTargetStatus for this playlist's path.
			vdcpTargetMonitor = new VdcpTargetMonitor(profiles.Handlers);
			((INotifyCollectionChanged)vdcpTargetMonitor.TargetedCollectionStoragePaths).CollectionChanged += OnVdcpTargetsChanged;
			readOnlyTargetingVdcpHandlers = new ReadOnlyObservableCollection<VdcpHandler>(targetingVdcpHandlers);

			Filters = new SortedObservableCollection<IPlaylistFilter>(new SortingCriteria<IPlaylistFilter>(SortOrder.Ascending, filterPriorityComparison));
			Transitions = new Transitions(MseConnection);

			// Sets PlaylistModel and the root view, which almost every member below reads.
			LoadPlaylist(path, isMasterTemplateList);
			carouselLogic = new PlaylistPlayout(this);
			ElementScheduler = new ElementScheduler(mse);

			// Without an active profile, CurrentProfile stays null until Profiles raises
			// ActiveProfile.
			if (profiles.ActiveProfile != null)
			{
				CurrentProfile = profiles.ActiveProfile;
			}

			// Do custom loading of transitions. 
			if (Transitions.IsComplete)
			{
				PlaylistTransitions = new PlaylistTransitions(Transitions, this);
			}
			else
			{
				// The handler stays attached; each IsComplete change that finds the transitions
				// complete rebuilds PlaylistTransitions and re-resolves every entry's transition,
				// and IsComplete is raised again only when the model is complete as well.
				Transitions.PropertyChanged += (sender, args) =>
					{
						if (args.PropertyName == "IsComplete")
						{
							if (Transitions.IsComplete)
							{
								PlaylistTransitions = new PlaylistTransitions(Transitions, this);
								EntryAction(InvisibleRoot, entry => entry.ResolveTransition());
								if (IsComplete) FirePropertyChanged("IsComplete");
							}
						}
					};
			}

			// Sets the initial VDCP state, since the collection handler only reacts to later
			// changes.
			UpdateVdcpTargetStatus();
		}

		/// <summary>
		/// Raised by FireEntryContextChanged, and only for entries whose playout context is
		/// resolved.
		/// </summary>
		public event Action<PlaylistEntry> EntryContextChanged;
		public event Action<PlaylistEntry> FocusOnEntry;
		/// <summary>
		/// Raised by DeleteItems before anything is deleted, even when the list is empty.
		/// </summary>
		public event Action<IList<PlaylistEntry>> AboutToDeleteEntries;
		/// <summary>
		/// Lets a handler rewrite dropped XML, or set it to null so DropRelativeToEntry inserts
		/// nothing for that item.
		/// </summary>
		public event EventHandler<ModifyDropContentEventArgs> XmlEntryDropped;
		/// <summary>
		/// A handler can set Handled on the arguments to stop Copy from calling the model.
		/// </summary>
		public event EventHandler<CopyEntryEventArgs> CopyEntry;
		/// <summary>
		/// When set and returning false for MosMetaData, MosRequest sends nothing.
		/// </summary>
		public event Func<PlaylistMosMetaDataModel, bool> CanRequestMosPlaylistControl;

		public ElementScheduler ElementScheduler { get; set; }

		/// <summary>
		/// The setter moves the property-change subscription from the old show playlist to the new
		/// one, and re-resolves every entry's playout context when both playlists are complete;
		/// assigning null only unsubscribes.
		/// </summary>
		public Playlist ShowPlaylist
		{
			get
			{
				return showPlaylist;
			}
			set
			{
				if (showPlaylist != null)
				{
					showPlaylist.PropertyChanged -= ShowPlaylistPropertyChanged;
				}

				showPlaylist = value;
				if (showPlaylist != null)
				{
					showPlaylist.PropertyChanged += ShowPlaylistPropertyChanged;
				}

				if (IsComplete && value != null)
				{
					if (value.IsComplete) ResolvePlayoutContextFor(InvisibleRoot);
				}
			}
		}

		public bool IsLocal
		{
			get
			{
				// True without a model or without a model dispatcher; IsNotLocal gates the
				// profile-related work in the CurrentProfile setter.
				return PlaylistModel == null || PlaylistModel.Dispatcher == null;
			}
		}

		public bool IsNotLocal
		{
			get
			{
				return !IsLocal;
			}
		}

		public string Path
		{
			get
			{
				return string.IsNullOrEmpty(PlaylistModel.Path) ? lastLoadedPath : PlaylistModel.Path;
			}
		}

		public string Description
		{
			get
			{
				return PlaylistModel.Description;
			}
		}

		public string PilotDatabaseId
		{
			get { return PlaylistModel.PilotDatabaseId; }
			set { PlaylistModel.PilotDatabaseId = value; }
		}

		public string PilotDatabaseDescription
		{
			get { return PlaylistModel.PilotDatabaseDescription; }
			set { PlaylistModel.PilotDatabaseDescription = value; }
		}

		public double Available
		{
			get
			{
				return PlaylistModel.Available;
			}
		}

		public double Loaded
		{
			get
			{
				return PlaylistModel.Loaded;
			}
		}

		public string LastUpdated
		{
			get
			{
				return PlaylistModel.Updated;
			}
		}

		public Selroto.Vdf.Modeling.Model ExternalDataDefinition
		{
			get
			{
				return externalDataDefinition;
			}
			set
			{
				Set(ref externalDataDefinition, value, "ExternalDataDefinition");
			}
		}

		public SortingCriteria<PlaylistEntry> Sorting
		{
			get
			{
				return sorting;
			}
			set
			{
				// Null is ignored. Sort events on the root's Elements are muted while the tree is
				// re-sorted, then InvisibleRoot (and ResetSorting for order None) are raised, and
				// the last selected entry is selected and focused again.
				if (value == null)
				{
					return;
				}

				// Keep track of the last selected entry (note: not a list of selected entries, this is on purpose).
				ITreeNode wasSelected = LastSelectedItem;

				InvisibleRoot.Elements.DisableSortEvents = true;
				FirePropertyChanged("Sorting");

				sorting = value;
				var watch = new HighResolutionTimer();
				invisibleRootVM.EnsureSortedElements();
				FirePropertyChanged("InvisibleRoot");
				if (sorting.Order == SortOrder.None)
				{
					FirePropertyChanged("ResetSorting");
				}

				AppLog.Info("Sorting took: " + watch);
				InvisibleRoot.Elements.DisableSortEvents = false;

				// Reselect the last selected entry, so it remains visible on the screen.
				if (wasSelected != null)
				{
					DoSelectAndFocusOnEntry((PlaylistEntry)wasSelected);
				}
			}
		}

		public SortOrder SortDirection
		{
			get
			{
				return sorting.Order;
			}
		}

		public PlaylistProfileStatus PlaylistProfileStatus
		{
			get
			{
				// Checked in order: no current profile gives NoCurrent, a model with no active
				// profile gives Inactive, matching paths give ActiveInCurrent, anything else
				// ActiveInOther.
				if (CurrentProfile == null)
				{
					return PlaylistProfileStatus.NoCurrent;
				}

				if (string.IsNullOrEmpty(PlaylistModel.ActiveProfilePath))
				{
					return PlaylistProfileStatus.Inactive;
				}

				if (CurrentProfile.Path == PlaylistModel.ActiveProfilePath)
				{
					return PlaylistProfileStatus.ActiveInCurrent;
				}

				return PlaylistProfileStatus.ActiveInOther;
			}
		}

		public bool IsActive
		{
			get
			{
				return !string.IsNullOrEmpty(PlaylistModel.ActiveProfilePath);
			}
		}

		public double FrameRate
		{
			get
			{
				return frameRate;
			}
			set
			{
				Set(ref frameRate, value, "FrameRate");
			}
		}

		public bool AutoReactivate
		{
			get
			{
				return autoReactivate;
			}
			set
			{
				Set(ref autoReactivate, value, "AutoReactivate");
			}
		}

		public PlaylistEntry LastSearchResult { get; private set; }

		public PlaylistMosMetaDataModel MosMetaData
		{
			get { return PlaylistModel.MosMetaData; }
		}

		public PlaylistType PlaylistType
		{
			get
			{
				// Tested in priority order, so a master template list is MasterTemplate even if
				// its path also looks like a template instance, and a MOS playlist outranks Show.
				if (PlaylistModel is MasterTemplatePlaylistModel)
				{
					return PlaylistType.MasterTemplate;
				}

				if (IsTemplateInstancePath(Path))
				{
					return PlaylistType.TemplateInstance;
				}
					
				if (PlaylistModel.IsMosPlaylist)
				{
					return PlaylistType.Mos;
				}

				return PlaylistModel.IsShow ? PlaylistType.Show : PlaylistType.None;
			}
		}

		public bool IsExternalPlaylist
		{
			get
			{
				var type = PlaylistType;
				return type == PlaylistType.Mos || type == PlaylistType.Pilot;
			}
		}

		public bool IsCarousel
		{
			get
			{
				return PlayoutType == PlayoutTypes.Carousel;
			}
		}

		public bool CanStart
		{
			get
			{
				// Normal playout can start when paused or stopped; Scheduled and TimeMatch can
				// start when the profile's current playlist is a different one; any other type, or
				// no profile, gives false.
				if (CurrentProfile == null) return false;

				switch (PlayoutType)
				{
					case PlayoutTypes.Normal:
						var state = CarouselState;
						return state == PlayoutState.Paused || state == PlayoutState.Stopped;
					case PlayoutTypes.Scheduled:
					case PlayoutTypes.TimeMatch:
						return CurrentProfile.CurrentPlaylist != Path;
				}

				return false;
			}
		}

		public bool CanStop
		{
			get
			{
				// Normal playout can stop when paused or playing; Scheduled and TimeMatch can stop
				// only when this is the profile's current playlist.
				if (CurrentProfile == null) return false;

				switch (PlayoutType)
				{
					case PlayoutTypes.Normal:
						var state = CarouselState;
						return state == PlayoutState.Paused || state == PlayoutState.Playing;
					case PlayoutTypes.Scheduled:
					case  PlayoutTypes.TimeMatch:
						return CurrentProfile.CurrentPlaylist == Path;
				}

				return false;
			}
		}

		public bool CanPause
		{
			get { return IsCarousel && CarouselState == PlayoutState.Playing; }
		}

		public bool IsReadOnly
		{
			get
			{
				return PlaylistType == PlaylistType.Mos;
			}
		}

		public bool HasCurrentProfile
		{
			get
			{
				return CurrentProfile != null;
			}
		}

		public bool Loop
		{
			get
			{
				// Stored inverted: setting Loop to true writes DeactivateOnEnd as false.
				return !PlaylistModel.DeactivateOnEnd;
			}
			set
			{
				PlaylistModel.DeactivateOnEnd = !value;
			}
		}

		public bool IsDisposed { get; private set; }

		public bool HasChannelAllocation
		{
			get
			{
				return PlaylistModel.ChannelAllocation == "allocate";
			}
		}

		public MseConnection MseConnection
		{
			get
			{
				return mse;
			}
			set
			{
				Set(ref mse, value, "MseConnection");
			}
		}

		internal PlaylistEntry LastElementOnVizPreviewChannel { get; private set; }

		public ObservableCollection<PlaylistEntry> Elements
		{
			get
			{
				return InvisibleRoot == null ? null : InvisibleRoot.Elements;
			}
		}

		public PlaylistGroup InvisibleRoot
		{
			get
			{
				return invisibleRootVM;
			}
		}

		internal PlaylistEntry CurrentSelectedEntry { get; set; } 

		public object Commands
		{
			get
			{
				return commands;
			}
			set
			{
				Set(ref commands, value, "Commands");
			}
		}

		public ICommandHandlerFactory CommandFactory { get; set; }

		internal int InternalRemoveOperationsCount { get; set; }

		internal bool InternalEvent { get; set; }

		public bool ValidSearchResult
		{
			get
			{
				return validSearchResult;
			}
			set
			{
				Set(ref validSearchResult, value, "ValidSearchResult");
			}
		}

		public bool IsComplete
		{
			// We are complete if both the Playlist and Show structures are complete
			get { return PlaylistModel.IsComplete && Transitions.IsComplete; }
			// Any assignment throws; the value is derived from the model and the transitions.
			set { throw new NotSupportedException("Changing of the value of the IsComplete property is not allowed externally, as this object manages its own state."); }
		}

		public bool ExpandGroups
		{
			get
			{
				return PlaylistModel.ExpandGroups;
			}
			set
			{
				PlaylistModel.ExpandGroups = value;
			}
		}

		public PlaylistEntry SelectedEntry
		{
			get
			{
				// Non-null only when exactly one node is selected; with two or more it returns
				// null even though LastSelectedItem is set.
				return SelectedItems.Count == 1 ? (PlaylistEntry)SelectedItems.ToList()[0] : null;
			}
		}

		public ITreeNode LastSelectedItem
		{
			get
			{
				return lastSelectedItem;
			}
			set
			{
				// Assigning a node adds it to the selection without clearing others and makes it
				// the last one; assigning null removes the current last node, whose place goes to
				// another selected node if any. The traversal cursor follows the value, or becomes
				// null when it is not a PlaylistEntry.
				if (!ReferenceEquals(value, LastSelectedItem))
				{
					if (value != null)
					{
						AddSelectedItem(value);
					}
					else
					{
						RemoveSelectedItem(LastSelectedItem);
					}
				}

				currentTraversalCursor = value as PlaylistEntry;
			}
		}

		public string ActiveProfilePath
		{
			get
			{
				return PlaylistModel.ActiveProfilePath;
			}
		}

		public PlayoutState CarouselState
		{
			get
			{
				// This playlist's carousel is found in the current profile by path. A "running"
				// carousel reads as Playing only while the model's exposure is "carousel", else
				// Paused; no carousel or any other state is Stopped.
				if (CurrentProfile == null) return PlayoutState.Unavailable;

				var carousel = CurrentProfile.Carousels.FirstOrDefault(state => state.PlaylistPath == Path);
				if (carousel != null && carousel.Current == "running")
				{
					if (PlaylistModel.ElementsExposure != "carousel")
					{
						return PlayoutState.Paused;
					}

					return PlayoutState.Playing;
				}

				return PlayoutState.Stopped;
			}
		}

		public Profiles Profiles
		{
			get
			{
				return profiles;
			}
		}

		public Profile.Profile CurrentProfile
		{
			get
			{
				return currentProfileVM;
			}
			private set
			{
				// Computed before anything changes, since PlaylistProfileStatus reads the current
				// profile: reactivation is wanted when AutoReactivate is on, the new profile is
				// not the active one, and the playlist is active in some profile.
				bool activateAgain = AutoReactivate && value != null && value.Path != ActiveProfilePath
				                     && (PlaylistProfileStatus == PlaylistProfileStatus.ActiveInCurrent || PlaylistProfileStatus == PlaylistProfileStatus.ActiveInOther);

				// Only unhooks the old profile's events; the field itself is replaced by Set
				// below.
				ClearCurrentProfile();
				if (value != null)
				{
					AppLog.Debug("Current Profile set to: " + value.Name);
					PlaylistModel.CurrentProfile = value.Model;
					value.Channels.CollectionChanged += ChannelsCollectionChanged;
					value.ProfileHandlers.CollectionChanged += Handlers_CollectionChanged;
					value.Carousels.CollectionChanged += CarouselsCollectionChanged;
					value.PropertyChanged += CurrentProfilePropertyChanged;
					foreach (var carousel in value.Carousels)
					{
						carousel.PropertyChanged += CarouselStateItemPropertyChanged;
					}
				}
				else
				{
					PlaylistModel.CurrentProfile = null;
				}

				Set(ref currentProfileVM, value, "CurrentProfile");

				FirePropertyChanged("CarouselState");
				if (IsComplete)
				{
					UpdateLastElementOnVizPreviewChannel();
				}

				// With a dispatcher present, the playlist is deactivated and activated again under
				// the new profile when wanted, the channel lists are rebuilt, and video entries
				// are told to re-read their layer properties.
				if (IsNotLocal)
				{
					if (activateAgain)
					{
						Deactivate();
						Activate();
					}

					FirePropertyChanged("PlaylistProfileStatus");

					// Update channel selections which are left to the name of the playlist.
					UpdateChannels();
					UpdateChannelWarningFor(invisibleRootVM);

					// cause a new evaluation of playout context
					EntryAction(invisibleRootVM, entry =>
						{
							if (entry.IsVideo || entry.IsVideoComposite)
							{
								entry.FirePropertyChanged("VizLayer");
								entry.FirePropertyChanged("DefaultVizLayer");
								entry.FirePropertyChanged("IsVizLayerDefault");
							}
						});
				}

				FirePlayoutPropertiesChanged();
				FirePropertyChanged("HasCurrentProfile");
			}
		}

		public ObservableCollection<string> AllChannels
		{
			get
			{
				return allChannels;
			}
		}

		public ObservableCollection<string> VizChannels
		{
			get
			{
				return vizChannels;
			}
		}

		public ObservableCollection<string> VideoChannels
		{
			get
			{
				return videoChannels;
			}
		}

		public ObservableCollection<string> CompositeChannels
		{
			get
			{
				return compositeChannels;
			}
		}

		public ObservableCollection<VizLayer> VizLayers
		{
			get
			{
				return vizLayers;
			}
		}

		public ObservableCollection<string> Concepts
		{
			get { return PlaylistModel.Concepts; }
		}

		public Dictionary<string, Dictionary<string, string>> AdditionalContextVariableForSchedule { get; set; }

		public string Concept
		{
			get { return PlaylistModel.Concept; }
			set
			{
				// A value missing from Concepts is not written to the model, but a non-empty one
				// is still remembered so ConceptsCollectionChanged can apply it once it is added.
				if (Concepts.Contains(value))
				{
					PlaylistModel.Concept = value;
				}
				
				if (!string.IsNullOrEmpty(value))
				{
					lastSetConcept = value;
				}
			}
		}

		public bool ShouldLoadThumbnails
		{
			get
			{
				return shouldLoadThumbs;
			}
			set
			{
				Set(ref shouldLoadThumbs, value, "ShouldLoadThumbnails");
			}
		}

		public bool AutoPreview
		{
			get
			{
				return autoPreview;
			}
			set
			{
				Set(ref autoPreview, value, "AutoPreview");
			}
		}

		public bool SyncPreviewWithProgramChannel
		{
			get
			{
				return syncPreviewWithProgramChannel;
			}
			set
			{
				Set(ref syncPreviewWithProgramChannel, value, "SyncPreviewWithProgramChannel");
			}
		}

		public bool ForceSyncPreviewWithProgramChannel
		{
			get { return forceSyncPreviewWithProgramChannel; }
		}

		public bool AllowVideoCompositeGroupLooping
		{
			get { return allowVideoCompositeGroupLooping; }
		}

		public VisibilityFilter VisibilityFilter
		{
			get
			{
				return visibilityFilter;
			}
			set
			{
				// Null becomes NoVisibilityFilter. The change handler moves only when the filter
				// really changes, but filters run over the whole tree on every assignment.
				if (value == null)
				{
					value = NoVisibilityFilter;
				}

				VisibilityFilter oldFilter = visibilityFilter;
				if (Set(ref visibilityFilter, value, "VisibilityFilter"))
				{
					if (oldFilter != null)
					{
						oldFilter.PropertyChanged -= VisibilityFilterPropertyChanged;
					}

					if (visibilityFilter != null)
					{
						AppLog.Debug("Set VisibilityFilter: " + visibilityFilter.Description + " with policy: " + visibilityFilter.Policy);
						visibilityFilter.PropertyChanged += VisibilityFilterPropertyChanged;
					}
				}

				ExecuteFilters(invisibleRootVM);
			}
		}

		public SortedObservableCollection<IPlaylistFilter> Filters
		{
			get
			{
				// Created on first use; the getter and setter keep FiltersCollectionChanged
				// attached to the current collection only, so adding or removing a filter reruns
				// all filtering.
				if (filters == null)
				{
					filters = new SortedObservableCollection<IPlaylistFilter>(new SortingCriteria<IPlaylistFilter>(SortOrder.Ascending, filterPriorityComparison));
					filters.CollectionChanged += FiltersCollectionChanged;
				}

				return filters;
			}
			set
			{
				if (ReferenceEquals(value, filters))
				{
					return;
				}

				if (filters != null)
				{
					filters.CollectionChanged -= FiltersCollectionChanged;
				}

				filters = value;
				if (filters != null)
				{
					filters.CollectionChanged += FiltersCollectionChanged;
				}
			}
		}

		public bool HideEmptyGroups
		{
			get
			{
				return hideEmptyGroups;
			}
			set
			{
				// If the value changes, we need to reset the visibility filter.
				if (Set(ref hideEmptyGroups, value, "HideEmptyGroups"))
				{
					// Assigning the same filter changes nothing in the field but reruns every
					// filter over the tree.
					VisibilityFilter = visibilityFilter;
				}
			}
		}

		public bool PreferCompositeGroupsOnDrop
		{
			get
			{
				return preferCompositeGroupsOnDrop;
			}

			set
			{
				Set(ref preferCompositeGroupsOnDrop, value, "PreferCompositeGroupsOnDrop");
			}
		}

		public bool HideSectionHeads
		{
			get
			{
				return hideSectionHeads;
			}
			set
			{
				// Turning heads back on makes section children visible and expanded; in both
				// directions levels are recomputed and then all filters rerun.
				if (hideSectionHeads == value)
				{
					return;
				}

				Set(ref hideSectionHeads, value, "HideSectionHeads");
				if (value == false)
				{
					ExpandSectionSubgroups(invisibleRootVM);
				}

				ResetFilterState("Level");
				ExecuteFilters(invisibleRootVM);
			}
		}

		public ICollection<ITreeNode> SelectedItems
		{
			get
			{
				return selectedItems;
			}
		}

		public string SceneTransitionPath
		{
			get
			{
				return sceneTransitionPath;
			}
			set
			{
				Set(ref sceneTransitionPath, value, "SceneTransitionPath");
			}
		}

		// Populated by the stylelib inside the viz engine.
		public ObservableCollection<string> SceneTransitions
		{
			get
			{
				return sceneTransitions ?? (sceneTransitions = new ObservableCollection<string>());
			}
			set
			{
				Set(ref sceneTransitions, value, "SceneTransitions");
				// Some playlists/shows may have already been loaded, as the async loading of the playlist doesn't block the drawing of the application,
				// so we need to mimick the loading code a bit when we get these values.
				if (Transitions != null && Transitions.IsComplete)
				{
					PlaylistTransitions = new PlaylistTransitions(Transitions, this);
				}
			}
		}

		public Transitions Transitions { get; private set; }

		public PlaylistTransitions PlaylistTransitions { get; private set; }

		public string DefaultSceneEffect
		{
			get { return PlaylistModel.DefaultSceneEffect; }
			set { PlaylistModel.DefaultSceneEffect = value; }
		}

		public string DefaultVideoEffect
		{
			get { return PlaylistModel.DefaultVideoEffect; }
			set { PlaylistModel.DefaultVideoEffect = value; }
		}

		public PlaylistDropActionCallbackHandler PlaylistDropActionCallback { get; set; }

		public PlaylistCanDropCallbackHandler PlaylistCanDropCallback { get; set; }

		public IUriGetter UriGetter
		{
			get
			{
				// Created lazily on first read, so the getter does not return null.
				return uriGetter ?? (uriGetter = new UriGetter(false));
			}

			set
			{
				uriGetter = value;
			}
		}

		public bool Exists
		{
			get { return PlaylistModel.Exists; }
		}

		public PlayoutTypes PlayoutType
		{
			get
			{
				// "carousel" maps directly to Carousel; no profiles or an empty value means
				// Normal; any other value is resolved by the profile handlers.
				if (PlaylistModel.ElementsInstance == "carousel")
					return PlayoutTypes.Carousel;

				if (Profiles == null || string.IsNullOrEmpty(PlaylistModel.ElementsInstance))
					return PlayoutTypes.Normal;

				return Profiles.Handlers.ResolvePlayoutType(PlaylistModel.ElementsInstance);
			}
			// Normal is stored as an empty string and other values as the lower-case enum name,
			// e.g. TimeMatch is stored as "timematch".
			set { PlaylistModel.ElementsInstance = value == PlayoutTypes.Normal ? string.Empty : value.ToString().ToLower(); }
		}

		public FallbackPreviewServer PreviewServerConfig
		{
			get { return previewServerConfig; }
		}

		public bool IsVdcpTarget
		{
			get
			{
				return isVdcpTarget;
			}
			private set
			{
				Set(ref isVdcpTarget, value, "IsVdcpTarget");
			}
		}

		public ReadOnlyObservableCollection<VdcpHandler> TargetingVdcpHandlers
		{
			get
			{
				return readOnlyTargetingVdcpHandlers;
			}
		}

		public ObservableCollection<ErrorMessagesModel> ErrorMessages
		{
			get
			{
				return PlaylistModel.ErrorMessages;
			}
		}

		public bool IsPagelist { get; set; }

		public UserRestrictions UserRestrictions
		{
			get
			{
				return userRestrictions;
			}

			set
			{
				// Entries are told to refresh only for a pagelist, and only when the RenamePages
				// restriction differs between the old and new objects; a null object counts as
				// unrestricted.
				if (userRestrictions == value)
				{
					return;
				}

				var wasRenamePagesRestricted = userRestrictions != null && userRestrictions.RenamePages;

				if (userRestrictions != null)
				{
					userRestrictions.PropertyChanged -= OnUserRestrictionsPropertyChanged;
				}

				userRestrictions = value;
				if (userRestrictions != null)
				{
					userRestrictions.PropertyChanged += OnUserRestrictionsPropertyChanged;
				}

				var isRenamePagesRestricted = userRestrictions != null && userRestrictions.RenamePages;

				if (IsPagelist && wasRenamePagesRestricted != isRenamePagesRestricted)
				{
					EntryAction(InvisibleRoot, entry => entry.OnPageRenameIsRestrictedChanged());
				}
			}
		}

		public bool DisablePlayout { get; set; }

		internal string Exposure
		{
			get { return PlaylistModel.ElementsExposure; }
			set { PlaylistModel.ElementsExposure = value; }
		}

		internal string SelectedPathThatWasDeleted { get; set; }

		internal PlaylistEntry SelectedEntryThatWasSelectedOnDelete { get; set; }

		internal PlaylistModel PlaylistModel { get; private set; }

		internal IExternalDataProviderFactory ExternalDataProviderFactory
		{
			get { return extProviderFactory; }
		}

		internal string SortPropertyName { get; set; }

		internal IThumbnailLoader ThumbnailLoader { get; set; }

		internal TraceSource EntryOperationTracer { get; set; }

		public static bool IsShowPath(string path)
		{
			return PlaylistModel.IsShowPath(path);
		}

		public static bool IsTemplateInstancePath(string path)
		{
			return PlaylistModel.IsTemplateInstancePath(path);
		}

		public static IList<PlaylistEntry> SmallestCompatibleSubTree(IEnumerable<PlaylistEntry> entries)
		{
			// Keeps only entries with no ancestor in the same set, i.e. the roots of the
			// selection. Example: with group A and its child B both passed in, only A is returned;
			// duplicates collapse in the HashSet, whose order the result follows.
			var uniqueEntries = new HashSet<PlaylistEntry>(entries);
			Func<PlaylistEntry, bool> isSmallest = entry =>
				{
					for (var parent = entry.Parent; parent != null; parent = parent.Parent)
					{
						if (uniqueEntries.Contains(parent))
						{
							return false;
						}
					}

					return true;
				};

			var smallest = new Collection<PlaylistEntry>();
			foreach (PlaylistEntry entry in uniqueEntries)
			{
				if (isSmallest(entry))
				{
					smallest.Add(entry);
				}
			}

			return smallest;
		}

		public PlaylistEntry GetEntry(string fullPath)
		{
			// Returns null when the path is outside this playlist or a name is missing. The text
			// past the playlist path plus ten more characters is split into names, each looked up
			// among the children of the entry found so far, starting at InvisibleRoot; an
			// exception is logged and the entry reached so far is returned.
			PlaylistEntry entry = InvisibleRoot;

			try
			{
				if (!fullPath.StartsWith(Path))
				{
					return null;
				}

				foreach (string nameToFind in fullPath.Substring(Path.Length + 10).GetPathElements())
				{
					entry = entry.Elements.FirstOrDefault(e => e.Name == nameToFind);
					if (entry == null)
					{
						return null;
					}
				}
			}
			catch (Exception ex)
			{
				AppLog.Exception(ex);
			}

			return entry;
		}

		public void ReloadThumbnails(IEnumerable<string> templateList = null)
		{
			ReloadThumbnails(InvisibleRoot, templateList);
		}

		public void Initialize()
		{
			// Needs a current profile; the model's profile path is sent with the playlist path.
			if (CurrentProfile == null)
			{
				AppLog.Warning("Trying to initialize a playlist when no current profile is set. Nothing will be done.");
				return;
			}

			var map = new Dictionary<string, string> { { "playlist", Path }, { "profile", PlaylistModel.CurrentProfile.Path } };
			mse.Schedule("/logic/playlist/initialize", string.Empty, map);
		}

		public void ReloadThumbnails()
		{
			ReloadThumbnails(InvisibleRoot);
		}

		public void ReloadThumbnails(PlaylistEntry entry)
		{
			// Recurses into groups and reloads only the non-group entries.
			if (entry is PlaylistGroup)
			{
				foreach (PlaylistEntry child in entry.Elements)
				{
					ReloadThumbnails(child);
				}
			}
			else
			{
				entry.ReloadThumbnail();
			}
		}

		public void InitializeElement(PlaylistEntry playlistEntry)
		{
			if (CurrentProfile == null)
			{
				AppLog.Warning("Trying to initialize a element when no current profile is set. Nothing will be done.");
				return;
			}

			var map = new Dictionary<string, string> { { "path", playlistEntry.Path }, { "profile", PlaylistModel.CurrentProfile.Path }, { "alternative_concept", playlistEntry.Concept } };
			mse.Schedule("/logic/playlist/initialize_element", string.Empty, map);
		}

		public void InitializeSelected()
		{
			// Sends one initialize request per selected element; selected groups are skipped.
			foreach (ITreeNode entry in SelectedItems)
			{
				var entryVm = entry as PlaylistEntry;
				if (entryVm != null && entryVm.IsElement)
				{
					InitializeElement(entry as PlaylistEntry);
				}
			}
		}

		public void InitializeOnChannel(string channel)
		{
			if (CurrentProfile == null)
			{
				AppLog.Warning("Trying to initialize a element when no current profile is set. Nothing will be done.");
				return;
			}

			var map = new Dictionary<string, string> { { "profile", CurrentProfile.Path }, { "playlist", Path }, { "channel", channel }, { "alternative_concept", Concept } };
			mse.Schedule("/logic/playlist/initialize_on_specific_channel", string.Empty, map);
		}

		public bool CanDropRelativeToEntry(DragObject dragObjectArg, object destinationEntry,
			Where insertionPoint, DragDropOperation dropOperation)
		{
			// Refuses drops for operation None, into a master template list, onto non-entry
			// objects, while disconnected, across MSE hosts, or a Move from a read-only source.
			// After the static CanDrop rules run, PlaylistCanDropCallback can replace their answer
			// by returning a value.
			if (dropOperation == DragDropOperation.None || PlaylistType == PlaylistType.MasterTemplate)
			{
				return false;
			}

			PlaylistEntry dropEntry = null;
			if (destinationEntry == null)
			{
				// Dropping on nothing means dropping inside the invisible root.
				dropEntry = InvisibleRoot;
				insertionPoint = Where.Inside;
			}
			else if (destinationEntry is PlaylistEntry)
			{
				dropEntry = destinationEntry as PlaylistEntry;
			}

			if (dropEntry == null)
			{
				return false;
			}

			if (dropEntry.Playlist.MseConnection.ConnectionState != ConnectionState.Connected)
			{
				return false;
			}

			var dragObject = dragObjectArg as PlaylistDragObject;
			if (dragObject == null)
			{
				AppLog.Warning("Was passed a dragobject which is not a playlistdragobject");
				return false;
			}

			// Check if the drop should happen within the same MSE host (they can be distinguished by there host address)
			var dragSource = dragObject.Source as PlaylistDragSource;
			if (dragSource != null && !string.IsNullOrEmpty(dragSource.MseHost))
			{
				// Get the drop target
				var dropTargetMseHost = dropEntry.Playlist.MseConnection.ConnectedHost;
				if (!dragSource.MseHost.Equals(dropTargetMseHost))
				{
					return false;
				}
			}

			// Prevent internal playlist drag/drop from Show/pagelist to go readonly playlists.
			if (dropOperation == DragDropOperation.Move && dragObject.Source.IsReadonly)
			{
				return false;
			}

			if (dropEntry is PlaylistSection)
			{
				if (insertionPoint == Where.Before || insertionPoint == Where.Inside)
				{
					// Before and Inside on a section target its element group; the null check
					// below covers a section without one.
					dropEntry = ((PlaylistSection)dropEntry).SectionElements;
				}
			}

			if (dropEntry == null)
			{
				return false;
			}

			if (dropEntry.Parent is PlaylistSection)
			{
				if (insertionPoint == Where.SameHierarchyAfter || insertionPoint == Where.SameHierarchyBefore)
				{
					//	When droping on a "left over" group, don't allow drop on/before the section head
					return false;
				}
			}

			var playlistDropEventArgs = new PlaylistDropEventArgs(this, dragObject, dropEntry,  insertionPoint, dropOperation, false);
			var canDrop = CanDrop(playlistDropEventArgs);

			if (PlaylistCanDropCallback != null)
			{
				var canDropOverride = PlaylistCanDropCallback(playlistDropEventArgs);
				if (canDropOverride.HasValue)
				{
					return canDropOverride.Value;
				}
			}

			return canDrop;
		}

		/// <summary>
		/// Carries out a drop approved by CanDropRelativeToEntry. Dragged entries are moved, copied
		/// or linked, dragged XML is parsed, prepared and inserted when Copy or Insert is allowed,
		/// and dragged paths are moved, copied or referenced; the result tells the caller what
		/// happened.
		/// </summary>
		public DragDropOperation DropRelativeToEntry(DragObject dragObjectArg, object destinationEntry, Where insertionPoint, DragDropOperation adjustedOperation)
		{
			PlaylistEntry dropEntry = null;
			if (destinationEntry == null)
			{
				dropEntry = InvisibleRoot;
				insertionPoint = Where.Inside;
			}
			else if (destinationEntry is PlaylistEntry)
			{
				dropEntry = destinationEntry as PlaylistEntry;
			}

			DragDropOperation dropAccepted = DragDropOperation.None;

			// Changing the drop target to points within a section.
			if (dropEntry is PlaylistSection)
			{
				if (insertionPoint == Where.Before || insertionPoint == Where.Inside)
				{
					dropEntry = ((PlaylistSection)dropEntry).SectionElements;
				}
			}

			if (dropEntry == null) return dropAccepted;
			var dragObject = dragObjectArg as PlaylistDragObject;
			if (dragObject == null)
			{
				AppLog.Warning("Was passed a dragobject which is not a playlistdragobject");
				return dropAccepted;
			}

			// If we drop at the edge of a closed or collapsed group we want to place the element as a sibling.
			if (!dropEntry.IsGroup && insertionPoint == Where.Inside)
			{
				insertionPoint = Where.SameHierarchyBefore;
			}

			// Before and SameHierarchyBefore both count as dropping before, and then each source
			// list below is walked from last to first.
			var dropBefore = insertionPoint == Where.Before || insertionPoint == Where.SameHierarchyBefore;

			// The callback sees the final target and insertion point before anything is changed.
			if (PlaylistDropActionCallback != null) { PlaylistDropActionCallback(new PlaylistDropEventArgs(this, dragObject, dropEntry, insertionPoint, adjustedOperation, dropBefore)); }

			if (dragObject.HasEntries)
			{
				var entries = dropBefore ? dragObject.Entries.Reverse() : dragObject.Entries;
				foreach (PlaylistEntry dragEntry in entries)
				{
					// Each entry gets its own operation from the allowed set, tried in the order
					// Move, Copy, Link.
					var operation = DetermineDropOperation(dragEntry, dropEntry, insertionPoint, adjustedOperation);
					switch (operation)
					{
						case DragDropOperation.Move:
							Move(dragEntry, dropEntry, insertionPoint);
							dropAccepted = operation;
							break;

						case DragDropOperation.Copy:
							Copy(dragEntry.Path, dropEntry, insertionPoint);
							dropAccepted = operation;
							break;

						case DragDropOperation.Link:
							// Link inserts reference XML built from the entry, with carousel-style
							// durations when the target playlist is a carousel.
							var refXml = ReferenceXml(dragEntry, dropEntry.Playlist.IsCarousel);
							dropEntry.Playlist.Insert(refXml, dropEntry, insertionPoint);
							dropAccepted = operation;
							break;

						case DragDropOperation.Insert:
							AppLog.Warning("Unable to perform Insert dragdrop on a live object.");
							break;

						default:
							AppLog.Warning("Unable to drop. Unknown operation.");
							break;
					}
				}
			}
			else if (dragObject.HasXmlEntries && (adjustedOperation & (DragDropOperation.Copy | DragDropOperation.Insert)) != DragDropOperation.None)
			{	
				// Check if the xml entries are a complete match with the paths in Paths.
				bool xml2PathsMatch = dragObject.HasPaths && dragObject.Paths.Count == dragObject.XmlEntries.Count;

				for (int i = 0; i != dragObject.XmlEntries.Count; i++)
				{
					// We walk in reversed order if the items are dropped before the taget "drop entry"
					int sourceIndex = dropBefore ? dragObject.XmlEntries.Count - 1 - i : i;
					string xml = dragObject.XmlEntries[sourceIndex].Data;

					// Video XML gets its duration filled and may be wrapped in a composite group;
					// other roots are adjusted by the target playlist, given the matching source
					// path only when every XML item has one.
					var newXml = XDocument.Parse(xml);

					if (newXml.Root != null)
					{
						if (newXml.Root.Name.LocalName == "video")
						{
							FillContentForVideo(ref newXml);
						}
						else
						{
							// Try to link entries.
							dropEntry.Playlist.PrepareXmlForDrop(newXml.Root, xml2PathsMatch ? dragObject.Paths[sourceIndex].Data : null);
						}

						newXml = PrepareNewEntryXml(newXml); // Run through XML preprocessing, translate among others video to composite group
						xml = newXml == null ? null : newXml.ToString();
					} 
					
					// In case client doesn't want the drop, newXml will be set to null.
					if (xml != null)
					{
						dropEntry.Playlist.Insert(xml, dropEntry, insertionPoint);
					}
				}

				// Reports whichever of Copy and Insert were allowed, even if a handler refused
				// every item.
				dropAccepted = adjustedOperation & (DragDropOperation.Copy | DragDropOperation.Insert);
			}
			else if (dragObject.HasPaths)
			{
				var entries = dropBefore ? dragObject.Paths.Reverse() : dragObject.Paths;
				foreach (DragEntry entry in entries)
				{
					// Move is tried first, then Copy, then Link; a path that wants none of them is
					// skipped.
					if (DragObjectPredicates.WantOperation(DragDropOperation.Move, adjustedOperation, entry, dropEntry, insertionPoint))
					{
						dropEntry.Playlist.Move(entry.Data, dropEntry, insertionPoint);
					}
					else if (DragObjectPredicates.WantOperation(DragDropOperation.Copy, adjustedOperation, entry, dropEntry, insertionPoint))
					{
						dropEntry.Playlist.Copy(entry.Data, dropEntry, insertionPoint);
					}
					else if (DragObjectPredicates.WantOperation(DragDropOperation.Link, adjustedOperation, entry, dropEntry, insertionPoint))
					{
						string xml = "<ref>" + SecurityElement.Escape(entry.Data) + "</ref>";
						dropEntry.Playlist.Insert(xml, dropEntry, insertionPoint);
					}

					// Path drops report Copy to the caller.
					dropAccepted = DragDropOperation.Copy;
				}
			}
			else if (dragObject.HasXmlEntries)
			{
				AppLog.Warning("We do not support " + adjustedOperation + " for drag and drop xml");
			}

			if (dropEntry.IsExpandable && dropAccepted != DragDropOperation.None)
			{
				// Opens an expandable target after Before or Inside drops, so the new children
				// show.
				if (insertionPoint == Where.Before || insertionPoint == Where.Inside)
				{
					dropEntry.IsExpanded = true;
				}
			}

			return dropAccepted;
		}

		public DragDropOperation DetermineDropOperation(DragObject dragObject, object dropEntry, Where insertionPoint, DragDropOperation adjustedOperation)
		{
			// Only the first dragged entry or path decides the operation for the whole drag;
			// template-instance playlists accept nothing, and XML-only drags get Insert when the
			// drag object allows it.
			if (dragObject == null || PlaylistType == PlaylistType.TemplateInstance) return DragDropOperation.None;

			if (dragObject.HasEntries) return DetermineDropOperation(dragObject.Entries[0], dropEntry, insertionPoint, adjustedOperation);

			var playlistDragObject = dragObject as PlaylistDragObject;
			if (playlistDragObject == null) return DragDropOperation.None;
			
			if (playlistDragObject.HasPaths) return DetermineDropOperation(playlistDragObject.Paths[0], dropEntry, insertionPoint, adjustedOperation);

			return playlistDragObject.AllowedOperation.HasFlag(DragDropOperation.Insert) ? DragDropOperation.Insert : DragDropOperation.None;
		}

		public void FillContentForVideo(ref XDocument xml)
		{
			XElement root = xml.Root;
			string duration = FillContentForVideo(root);

			// With composite groups preferred, the video becomes the only child of a new relative
			// composite group carrying its duration and description, and gets a zero timecode when
			// it had none.
			if (PreferCompositeGroupsOnDrop)
			{
				if (root.Attribute("timecode") == null)
				{
					root.SetAttributeValue("timecode", "00:00:00:00");
				}

				string description = root.AttrIfExists("description");

				xml = new XDocument(
					new XElement("group",
						new XAttribute("duration", duration),
						new XAttribute("instance", "relative"),
						new XAttribute("name", "composite group"),
						new XAttribute("presentation", "composite"),
						new XAttribute("description", description ?? string.Empty),
						root));
			}
		}

		public void MosRelease()
		{
			AppLog.Debug("Releasing the MOS playlist." + Path.GetLastPathLevel());

			// The last level of the playlist path is sent as the MOS id, both here and in
			// MosRequest.
			var map = new Dictionary<string, string>
				{
					{"playlist", Path},
					{"id", Path.GetLastPathLevel()}
				};
			mse.Schedule("/logic/gateway/mos/release_playlist", string.Empty, map);
		}

		public void MosRequest()
		{
			var function = CanRequestMosPlaylistControl;
			if (function != null && !function(MosMetaData))
			{
				return;
			}

			AppLog.Debug("Requesting the MOS playlist: " + Path.GetLastPathLevel());

			var map = new Dictionary<string, string>
				{
					{"playlist", Path},
					{"id", Path.GetLastPathLevel()}
				};
			mse.Schedule("/logic/gateway/mos/request_playlist", string.Empty, map);
		}

		public void Move(PlaylistEntry source, PlaylistEntry target, Where insertionPoint)
		{
			PlaylistModel.Move(source.Model, target.Model, insertionPoint);
		}

		public void Move(string sourcePath, PlaylistEntry target, Where insertionPoint)
		{
			PlaylistModel.Move(sourcePath, target.Model, insertionPoint);
		}

		public void MoveSelectedEntriesToPreviousGroup()
		{
			// Each selected non-group entry whose parent has a previous sibling is placed after
			// that sibling; the loop runs over a copy of the selection because moving can change
			// it.
			foreach (var entry in selectedItems.ToList().OfType<PlaylistEntry>())
			{
				if (entry == null || entry is PlaylistGroup || entry.Parent == null || entry.Parent.PreviousSibling == null)
				{
					continue;
				}

				Move(entry, entry.Parent.PreviousSibling as PlaylistEntry, Where.After);
			}
		}

		public void MoveSelectedEntriesToNextGroup()
		{
			foreach (var entry in selectedItems.ToList().OfType<PlaylistEntry>())
			{
				if (entry == null || entry is PlaylistGroup || entry.Parent == null || entry.Parent.NextSibling == null)
				{
					continue;
				}

				Move(entry, entry.Parent.NextSibling as PlaylistEntry, Where.After);
			}
		}

		public void Copy(string sourcePath, PlaylistEntry target, Where insertionPoint)
		{
			// The model copy runs only when no CopyEntry handler marked the request handled.
			var handled = false;
			if (CopyEntry != null)
			{
				var args = new CopyEntryEventArgs(sourcePath, target, insertionPoint);
				CopyEntry(this, args);
				handled = args.Handled;
			}

			if (!handled)
			{
				PlaylistModel.Copy(sourcePath, target.Model, insertionPoint);
			}
		}

		public void Insert(string vdomElm, PlaylistEntry target, Where insertionPoint)
		{
			PlaylistModel.Insert(vdomElm, target.Model, insertionPoint);
		}

		public void Continue(PlaylistEntry entry)
		{
			SchedulePlayoutCommand(entry, "continue");
		}

		public void Read(PlaylistEntry entry)
		{
			// "read" is sent while preview is synced, which is forced for MSEs without separate
			// read targets; otherwise "clear_read".
			if (ForceSyncPreviewWithProgramChannel || SyncPreviewWithProgramChannel)
			{
				SchedulePlayoutCommand(entry, "read");
			}
			else
			{
				SchedulePlayoutCommand(entry, "clear_read");
			}
		}

		public void Out(PlaylistEntry entry)
		{
			SchedulePlayoutCommand(entry, "out");
		}

		public void Take(PlaylistEntry entry)
		{
			// The entry is recorded as last taken on the profile after scheduling; a null entry is
			// only logged by SchedulePlayoutCommand.
			SchedulePlayoutCommand(entry, "take");
			if (entry != null)
			{
				CurrentProfile.SetLastTaken(entry.Path);
			}
		}

		public void Cut(PlaylistEntry entry)
		{
			SchedulePlayoutCommand(entry, "cut");
		}

		public void CueB2B(PlaylistEntry entry)
		{
			SchedulePlayoutCommand(entry, "cue_append");
		}

		public void Update(PlaylistEntry entry)
		{
			SchedulePlayoutCommand(entry, "update");
		}

		public void SetExternalCursor(PlaylistEntry entry)
		{
			if (CurrentProfile != null)
			{
				CurrentProfile.ExternalCursor = entry.Path;
			}
		}

		public void ClearExternalCursor()
		{
			if (CurrentProfile != null)
			{
				CurrentProfile.ExternalCursor = string.Empty;
			}
		}

		public void CleanChannels()
		{
			if (CurrentProfile == null)
			{
				AppLog.Warning("Trying to clean channels when no current profile is set. Nothing will be done.");
				return;
			}

			AppLog.Info(string.Format("CleanupChannels for: {0} with profile: {1}", Path, CurrentProfile.Path));

			// Needs a current profile; the cleanup is scheduled through the model's own
			// connection.
			var map = new Dictionary<string, string> { { "playlist", Path }, { "profile", CurrentProfile.Path } };
			PlaylistModel.MseConnection.Schedule("/logic/playlist/viz_cleanup", string.Empty, map);
		}

		public void Activate()
		{
			if (CurrentProfile == null)
			{
				AppLog.Warning(string.Format("Trying to activate playlist '{0}' when current profile is null. Nothing will be done.", Path));
				return;
			}

			var map = new Dictionary<string, string> { { "playlist", Path }, { "profile", CurrentProfile.Path } };
			AppLog.Debug("Activating the playlist in profile: " + CurrentProfile.Name);
			mse.Schedule("/logic/playlist/activate", string.Empty, map);
		}

		public void Deactivate()
		{
			if (CurrentProfile == null)
			{
				AppLog.Warning(string.Format("Trying to deactivate playlist '{0}' when current profile is null. Nothing will be done.", Path));
				return;
			}

			// We can't just look at the property "IsActive" because it wont be set correctly for playlists not on the current profile.
			AppLog.Debug("Deactivating the playlist.");
			// Unlike Activate, only the playlist path is sent, with no profile.
			var map = new Dictionary<string, string> { { "playlist", Path } };
			PlaylistModel.MseConnection.Schedule("/logic/playlist/deactivate", string.Empty, map);
		}

		// Can be used to find the realtime count of entry. This starts from InvisibleRoot and traverses its elements collection, if this is heavy, then use SearchPath
		public PlaylistEntry FindEntry(string fullPath, out PlaylistGroup parent)
		{
			// Names below the elements path are walked from InvisibleRoot, and parent ends as the
			// last group passed through. Example: for a path naming a then b, with a a group, it
			// returns b with parent a; a missing name gives null, and a path outside this playlist
			// gives null with parent null.
			if (fullPath == null)
			{
				throw new ArgumentNullException("fullPath");
			}

			parent = null;
			if (!fullPath.StartsWith(Path))
			{
				return null;
			}

			PlaylistEntry entry = InvisibleRoot;
			foreach (var nameToFind in fullPath.Substring(Path.AddPath("elements").Length).GetPathElements())
			{
				if (entry == null)
				{
					break;
				}

				if (entry is PlaylistGroup)
				{
					parent = entry as PlaylistGroup;
				}

				entry = entry.Elements.FirstOrDefault(e => e.Name == nameToFind);
			}

			return entry;
		}

		public void DoFindNext(string text, bool includeSelectedEntry, bool wantFocus)
		{
			Search(new SearchCriteria(text) { IncludeSelectedEntry = includeSelectedEntry, WantFocus = wantFocus });
		}

		public void DoFindPrevious(string text, bool wantFocus)
		{
			Search(new SearchCriteria(text) { Direction = SearchDirection.Backward, WantFocus = wantFocus });
		}

		public void Search(SearchCriteria criteria)
		{
			// Forward searches may include the selected entry; backward searches never start on
			// it.
			if (criteria.Direction == SearchDirection.Forward)
				DoFindNext(criteria.MatchingFunction, criteria.SearchText, criteria.IncludeSelectedEntry, criteria.WantFocus, criteria.UpdateValidSearchResult);
			else
				DoFindPrevious(criteria.MatchingFunction, criteria.SearchText, criteria.WantFocus, criteria.UpdateValidSearchResult);
		}

		public void SelectEntries(Func<PlaylistEntry, bool> selectionStatus, PlaylistEntry root)
		{
			// Sets IsSelected on every descendant of root from the predicate, recursing into
			// groups; root itself is untouched and an empty root does nothing.
			if (root == null || root.Elements == null || root.Elements.Count < 1)
			{
				return;
			}

			foreach (var child in root.Elements)
			{
				child.IsSelected = selectionStatus(child);
				if (child.IsGroup)
				{
					SelectEntries(selectionStatus, child);
				}
			}
		}

		public delegate bool IncludeCriterion(PlaylistEntry elm);

		private delegate PlaylistEntry StepFunction(PlaylistEntry elm);

		public void DoExpandAll()
		{
			// Uses the traversal with a criterion that never matches, so every node from the first
			// on is visited once and expanded.
			ExecuteFromBeginning(Expander);
		}

		public void DoCollapseAll()
		{
			ExecuteFromBeginning(Collapser);
		}

		// Note: Only called with wantFocus = true from the adorner, otherwise only called for user operations (hotkeys and menu operations) S.B.
		public void SelectFirst(bool wantFocus = false)
		{
			// Visible entries only; SelectFirstGroup below does not check visibility.
			SelectFirstItem(elm => elm.IsVisible, wantFocus);
		}

		public void SelectFirstElement(bool wantFocus = false)
		{
			SelectFirstItem(elm => !elm.IsGroup && elm.IsVisible, wantFocus);
		}

		public void SelectFirstGroup(bool wantFocus = false)
		{
			SelectFirstItem(elm => elm.IsGroup, wantFocus);
		}

		public void SelectFirstRunnable(bool wantFocus = false)
		{
			SelectFirstItem(elm => (!elm.IsGroup || ((PlaylistGroup)elm).IsRunnable) && elm.IsVisible, wantFocus);
		}

		public void SelectNext(bool wantFocus = false)
		{
			// Does nothing without a selection, with an empty tree, or on the last node. From a
			// group it goes to its first child when expanded and non-empty, else to its next
			// sibling past its contents; from any other node it takes the next tree node.
			if (LastSelectedItem == null || !invisibleRootVM.HasItems || ReferenceEquals(LastSelectedItem, invisibleRootVM.GetLastTreeNode()))
			{
				return;
			}

			ITreeNode node = LastSelectedItem is PlaylistGroup ? LastSelectedItem.IsExpanded && LastSelectedItem.HasItems ? LastSelectedItem.FirstChild : LastSelectedItem.NextSibling : LastSelectedItem.GetNextTreeNode(false);
			DoSelectEntry(node, wantFocus);
		}

		public void SelectPrevious(bool wantFocus = false)
		{
			if (LastSelectedItem == null || !invisibleRootVM.HasItems || ReferenceEquals(LastSelectedItem, invisibleRootVM.FirstChild))
			{
				return;
			}

			// When the previous sibling is an expanded non-empty group, the previous tree node
			// inside it is taken; a collapsed or empty previous group is taken itself; otherwise
			// the plain previous tree node.
			var node = LastSelectedItem.PreviousSibling is PlaylistGroup ? LastSelectedItem.PreviousSibling.IsExpanded && LastSelectedItem.PreviousSibling.HasItems ? LastSelectedItem.GetPreviousTreeNode(false) : LastSelectedItem.PreviousSibling : LastSelectedItem.GetPreviousTreeNode(false);
			DoSelectEntry(node, false);
		}

		public void SelectNextElement(bool wantFocus = false)
		{
			// Starts at the last selected node and looks forward without wrapping for the first
			// non-group; when none follows, the selection is left as it is.
			currentTraversalCursor = LastSelectedItem as PlaylistEntry;
			var newSelection = TraverseForwardUntil(elm => !elm.IsGroup, false, false);
			if (newSelection != null)
			{
				DoSelectEntry(newSelection, wantFocus);
			}
		}

		public void SelectPreviousElement(bool wantFocus = false)
		{
			currentTraversalCursor = LastSelectedItem as PlaylistEntry;
			var newSelection = TraverseBackwardsUntil(elm => !elm.IsGroup, false);
			if (newSelection != null)
			{
				DoSelectEntry(newSelection, false);
			}
		}

		public void SelectNextGroup(bool wantFocus = false)
		{
			currentTraversalCursor = LastSelectedItem as PlaylistEntry;
			var newSelection = TraverseForwardUntil(elm => elm.IsGroup, false, false);
			if (newSelection != null)
			{
				DoSelectEntry(newSelection, false);
			}
		}

		public void SelectPreviousGroup(bool wantFocus = false)
		{
			currentTraversalCursor = LastSelectedItem as PlaylistEntry;
			var newSelection = TraverseBackwardsUntil(elm => elm.IsGroup, false);
			if (newSelection != null)
			{
				DoSelectEntry(newSelection, wantFocus);
			}
		}

		public void SelectNextRunnable(bool wantFocus = false)
		{
			currentTraversalCursor = LastSelectedItem as PlaylistEntry;
			bool includeCurrent = false;
			// On a runnable group the cursor first moves one step with GetNextTreeNode(false,
			// true), and that node is tested too, so the search does not stop on the group it
			// began from.
			if (currentTraversalCursor != null && currentTraversalCursor.IsGroup && ((PlaylistGroup)currentTraversalCursor).IsRunnable)
			{
				currentTraversalCursor = currentTraversalCursor.GetNextTreeNode(false, true) as PlaylistEntry;
				includeCurrent = true;
			}

			var newSelection = TraverseForwardUntil(elm => !elm.IsGroup || ((PlaylistGroup)elm).IsRunnable, includeCurrent, false);
			if (newSelection != null)
			{
				DoSelectEntry(newSelection, wantFocus);
			}
		}

		public void SelectPreviousRunnable(bool wantFocus = false)
		{
			currentTraversalCursor = LastSelectedItem as PlaylistEntry;
			// Steps back without wrapping to the nearest element or runnable group, using
			// StepUntil directly.
			StepFunction stepper = elm => elm.GetPreviousTreeNode(false, true) as PlaylistEntry;
			var newSelection = StepUntil(stepper, elm => !elm.IsGroup || ((PlaylistGroup)elm).IsRunnable, false);
			if (newSelection != null)
			{
				DoSelectEntry(newSelection, wantFocus);
			}
		}

		/// <summary>
		/// Selects and, optionally, gives focus to the specified entry.
		/// </summary>
		/// <param name="entry">An object implementing ITreeNode.</param>
		/// <param name="wantFocus">If true the item also get focus.</param>
		public void DoSelectEntry(ITreeNode entry, bool wantFocus)
		{
			try
			{
				if (entry == null || entry.ParentNode == null)
				{
					return;
				}

				// Make sure we are not hidden inside a collapsed group
				entry.ParentNode.IsExpanded = true;

				// Note the order, the focus and the keyboard focus is set in the item code behind.
				entry.WantFocus = wantFocus;
				entry.IsSelected = true;
			}
			finally
			{
				// Runs even on early return, so a null entry or a node without a parent clears the
				// whole selection except that node.
				ClearSelections(entry);
			}
		}

		/// <summary>
		/// Will give focus to the selected entry, if any.
		/// </summary>
		public void FocusOnSelectedEntry()
		{
			if (FocusOnEntry != null && LastSelectedItem != null)
			{
				FocusOnEntry((PlaylistEntry)LastSelectedItem);
			}
		}

		public void CreateAndAddGroup(PlaylistEntry relative, string name, string description, string instance, string presentation)
		{
			PlaylistGroup g;
			// With no relative, or one at top level, the group is appended to the root; otherwise
			// it is inserted into the relative's parent at the relative's index.
			if (relative == null || !relative.HasParent)
			{
				g = new PlaylistGroup(this, invisibleRootVM, description) { Name = name, Instance = instance, Presentation = presentation };
				invisibleRootVM.AddChild(g);
			}
			else
			{
				g = new PlaylistGroup(this, relative.Parent, description) { Name = name, Instance = instance, Presentation = presentation };
				relative.Parent.InsertChild(g, relative.Index);
			}

			DoSelectEntry(g, true);

			// name could be empty, but the external data should be build (this happens now after an "Enclose" command.
			g.IsInEditMode = true;
			g.ExternalDataProvider.BuildExternalDataFromSourceData();
		}

		public void SortByProperty(string property, SortOrder direction)
		{
			SortPropertyName = property;

			// Builds a comparer chain: the chosen property first, then Page for shows or
			// Description for other playlists, then Name, skipping any tiebreaker equal to the
			// chosen property. Example: sorting a show by TimeCode compares TimeCode, then Page,
			// then Name.
			var sortCriteria = new List<IComparer<PlaylistEntry>>(3);

			switch (property)
			{
				case "TimeCode":
					sortCriteria.Add(new TimeCodeComparer<PlaylistEntry>());
					break;
				case "BeginDate":
					sortCriteria.Add(new StringDateComparer<PlaylistEntry>());
					break;
				case "Page":
				case "TemplateName":
				case "Duration":
					sortCriteria.Add(new EntryComparison<PlaylistEntry>(PlaylistEntry.GetSortKeyAccessor(property)));
					break;
				case "Modified":
					sortCriteria.Add(new BasicStringComparer<PlaylistEntry>(PlaylistEntry.GetSortKeyAccessor(property), StringComparison.Ordinal, true));
					break;
				default:
					// Names without a dedicated comparer compare as current-culture,
					// case-insensitive text.
					sortCriteria.Add(new BasicStringComparer<PlaylistEntry>(PlaylistEntry.GetSortKeyAccessor(property), StringComparison.CurrentCultureIgnoreCase, false));
					break;
			}

			if (PlaylistType == PlaylistType.Show && SortPropertyName != "Page")
			{
				sortCriteria.Add(new EntryComparison<PlaylistEntry>(PlaylistEntry.GetSortKeyAccessor("Page")));
			}
			else if (PlaylistType != PlaylistType.Show && SortPropertyName != "Description")
			{
				sortCriteria.Add(new EntryComparison<PlaylistEntry>(PlaylistEntry.GetSortKeyAccessor("Description")));
			}

			if (SortPropertyName != "Name")
			{
				sortCriteria.Add(new BasicStringComparer<PlaylistEntry>(PlaylistEntry.GetSortKeyAccessor("Name"), StringComparison.CurrentCultureIgnoreCase, false));
			}

			var comparer = new SortingCriteria<PlaylistEntry>(direction, new MultiComparer<PlaylistEntry>(sortCriteria));
			// Before loading completes, the sort is parked in pendingSorting and applied when
			// IsComplete is raised.
			if (IsComplete)
			{
				Sorting = comparer;
			}
			else
			{
				pendingSorting = comparer;
			}
		}

		public bool CanDelete(IEnumerable<PlaylistEntry> entries)
		{
			// Only the selection roots are checked, so a read-only child under a writable selected
			// group does not block the delete.
			return SmallestCompatibleSubTree(entries).All(k => !k.IsReadOnly);
		}

		public void DeleteSelectedItems()
		{
			if (SelectedItems.Count == 0)
			{
				return;
			}

			var itemsToDelete = SmallestCompatibleSubTree(SelectedItems.OfType<PlaylistEntry>());
			DeleteItems(itemsToDelete);
		}

		public int DeleteItems(IList<PlaylistEntry> itemsToDelete)
		{
			if (AboutToDeleteEntries != null)
			{
				AboutToDeleteEntries(itemsToDelete);
			}

			if (itemsToDelete.Count == 0) return 0;

			// Only the first item picks the next selection; if that choice is itself being
			// deleted, nothing is selected afterwards.
			var selectAfterwards = FindWhatToSelectAfterDeletion(itemsToDelete.First());
			foreach (var entry in itemsToDelete)
			{
				if (ReferenceEquals(entry, selectAfterwards))
				{
					selectAfterwards = null;
				}
			}

			DoSelectAndFocusOnEntry(selectAfterwards);
			// The deletion runs through the history manager, and the count returned covers the
			// given items, not their descendants.
			HistoryManager.GetInstance().Do(new HistoryActionDeleteItems(itemsToDelete));
			return itemsToDelete.Count;
		}

		public int CountSelectedForDeletion()
		{
			return CountTotal(SelectedItems);
		}

		public void SetChannelAllocatorState(bool active)
		{
			PlaylistModel.SetChannelAllocatorState(active);
		}

		public void SchedulePlayoutCommand(PlaylistEntry entry, string command)
		{
			if (entry == null)
			{
				AppLog.Warning("Cannot do a " + command + ". No element given.");
				return;
			}

			if (string.IsNullOrEmpty(command))
			{
				AppLog.Warning("Someone is trying to schedule an empty command on " + entry.Path);
				return;
			}

			// The element scheduler sends the command; null entries and empty commands are only
			// logged.
			ElementScheduler.SchedulePlaylistEntry(entry, command);
		}

		public void StartCarousel()
		{
			carouselLogic.Start();
		}

		public void StopCarousel()
		{
			carouselLogic.Stop();
		}

		public void PauseCarousel()
		{
			carouselLogic.Pause();
		}

		public void SchedulePlaylist()
		{
			// A Normal playlist is switched to TimeMatch first; then a take for this playlist and
			// the current profile is scheduled on the root's path.
			if (PlayoutType == PlayoutTypes.Normal)
			{
				PlayoutType = PlayoutTypes.TimeMatch;
			}

			var map = new Dictionary<string, string> { { "command", "take" }, { "playlist", Path }, { "profile", CurrentProfile.Path } };
			mse.Schedule(InvisibleRoot.Path, string.Empty, map);
		}

		public void StopPlaylist()
		{
			// Sends a deactivate element whose text is the root path, directly as XML.
			var root = new XElement("deactivate", InvisibleRoot.Path);
			mse.ScheduleXml(root);
		}

		public void SelectFirstItem(IncludeCriterion condition, bool wantFocus = false)
		{
			if (Elements.Count == 0)
			{
				return;
			}

			// Tests the first top-level entry and then searches forward without wrapping; if
			// nothing matches, DoSelectEntry gets null and clears the selection.
			var newSelection = Elements[0];
			if (!condition(newSelection))
			{
				currentTraversalCursor = newSelection;
				newSelection = TraverseForwardUntil(condition, false, false) as PlaylistEntry;
			}

			if (newSelection != null && !condition(newSelection))
			{
				newSelection = null;
			}

			DoSelectEntry(newSelection, wantFocus);
		}

		// This marks an element when a taking out operation has occured. It checks the last taken element, and then get the next element
		// which can be taken out.  
		public void SelectElementAfterLastLocallyTaken(bool wantFocus = false)
		{
			var lastLocallyTakenEntry = GetLastLocallyTakenEntry();
			if (lastLocallyTakenEntry == null)
			{
				return;
			}

			// Elements and video composite groups qualify; nothing is done when the match is
			// already the last selected node.
			IncludeCriterion condition = e => !e.IsGroup || e.IsVideoComposite;
			currentTraversalCursor = lastLocallyTakenEntry;
			var elementToSelect = TraverseForwardUntil(condition, false, false) as PlaylistEntry;
			if (elementToSelect != null && elementToSelect != LastSelectedItem)
			{
				DoSelectEntry(elementToSelect, wantFocus);
			}
		}

		public void SelectNextReady(bool wantFocus = false)
		{
			SelectNextReadyEntry(false, wantFocus);
		}

		public void SelectPreviousReady(bool wantFocus = false)
		{
			SelectNextReadyEntry(true, wantFocus);
		}

		public void Dispose()
		{
			// Clears the selection and unhooks the handlers on the profile, concepts, show
			// playlist, profiles, model and user restrictions before disposing the monitor and the
			// root.
			ClearSelections();
			ClearCurrentProfile();
			if (vdcpTargetMonitor != null)
			{
				vdcpTargetMonitor.Dispose();
			}

			if (Concepts != null)
			{
				Concepts.CollectionChanged -= ConceptsCollectionChanged;
			}

			if (ShowPlaylist != null)
			{
				ShowPlaylist.PropertyChanged -= ShowPlaylistPropertyChanged;
			}

			if (Profiles != null)
			{
				Profiles.PropertyChanged -= ProfilesPropertyChanged;
			}

			PlaylistModel.PropertyChanged -= PlaylistPropertyChanged;

			if (userRestrictions != null)
			{
				userRestrictions.PropertyChanged -= OnUserRestrictionsPropertyChanged;
			}

			if (invisibleRootVM != null)
			{
				invisibleRootVM.Dispose();
			}

			IsDisposed = true;
		}

		internal static bool StrToBool(string str)
		{
			bool result;
			// Only text that bool.TryParse reads as true gives true; null, "1" or "yes" give
			// false.
			return bool.TryParse(str, out result) && result;
		}

		internal static int CountTotal(IEnumerable<ITreeNode> nodes)
		{
			// Each selected entry without a selected ancestor counts as itself plus its
			// SubtreeSize, so a group with SubtreeSize 3 counts 4; the loop below then subtracts
			// one per composite group holding a composite video.
			var grand = nodes.Cast<PlaylistEntry>().Where(entry => !entry.HasSelectedAncestor).Sum(entry => entry.SubtreeSize + 1);
			foreach (var node in nodes)
			{
				if (node is PlaylistVideoCompositeGroup && ((PlaylistVideoCompositeGroup)node).GetCompositeVideo() != null)
				{
					// If the group contains a video, then we subtract 1 from the grand total, as the video will be a part of the composite,
					// but it will not appear in the composite group.
					grand--;
				}
			}

			return grand;
		}

		internal static void EntryAction(PlaylistEntry entry, Action<PlaylistEntry> action)
		{
			// Pre-order: the action runs on a node before its children, which the level
			// calculation in ResetFilterState relies on.
			action(entry);

			if (entry.Elements != null)
			{
				foreach (var child in entry.Elements)
				{
					EntryAction(child, action);
				}
			}
		}

		internal static string ReferenceXml(PlaylistEntry entry, bool isCarousel)
		{
			// Groups become a group element whose name and description are both the escaped
			// description, or the name when that is empty, with references to every child inside.
			if (entry is PlaylistGroup)
			{
				var xml = new StringBuilder();
				var name = entry.Description;
				if (string.IsNullOrEmpty(name))
				{
					name = entry.Name;
				}

				name = SecurityElement.Escape(name);

				xml.Append("<group name=\"");
				xml.Append(name);
				xml.Append("\" description=\"");
				xml.Append(name);
				xml.Append("\">");
				foreach (var child in entry.Elements)
				{
					xml.Append(ReferenceXml(child, isCarousel));
				}

				xml.Append("</group>");
				return xml.ToString();
			}
			else if (entry.IsElement)
			{
				// The scene duration is used only when Duration is empty and adjustment is needed.
				// Example: a carousel element needing adjustment with empty Duration and scene
				// duration "7" gives <ref duration='7'>path</ref>; outside a carousel the
				// attribute is take_duration.
				var scheduleSeconds = string.IsNullOrEmpty(entry.Duration) && entry.IsAdjustDurationNeeded ? entry.SceneDuration : entry.Duration;
				string contextDuration = isCarousel
				                         	? string.Format("duration='{0}'", entry.IsAdjustDurationNeeded ? AdjustDuration(scheduleSeconds) : scheduleSeconds)
				                         	: string.Format("take_duration='{0}'", entry.IsAdjustDurationNeeded ? AdjustDuration(scheduleSeconds) : scheduleSeconds);
				return string.Format("<ref {0}>{1}</ref>", contextDuration, SecurityElement.Escape(entry.Path));
			}

			// Entries that are neither groups nor elements become a bare reference to their path.
			return "<ref>" + SecurityElement.Escape(entry.Path) + "</ref>";
		}

		public interface IClipboardAccess
		{
			void CopyDragObjectToClipboard(PlaylistDragObject dragObject);
		}

		public class CopyEntryEventArgs : EventArgs
		{
			/// <summary>
			/// Carries a copy request to CopyEntry handlers; setting Handled keeps Copy from
			/// calling the model.
			/// </summary>
			public CopyEntryEventArgs(string sourcePath, PlaylistEntry target, Where insertionPoint)
			{
				SourcePath = sourcePath;
				Target = target;
				InsertionPoint = insertionPoint;
			}

			public string SourcePath { get; private set; }

			public PlaylistEntry Target { get; private set; }

			public Where InsertionPoint { get; private set; }

			public bool Handled { get; set; }
		}

		public class ModifyDropContentEventArgs : EventArgs
		{
			/// <summary>
			/// Handlers may replace Xml; RenamedEntries comes from the caller of PrepareNewEntryXml
			/// and may be null.
			/// </summary>
			public ModifyDropContentEventArgs(XDocument xml)
			{
				Xml = xml;
			}

			public XDocument Xml { get; set; }

			public Collection<RenameInfo> RenamedEntries { get; set; }
		}

		public struct RenameInfo
		{
			public string OldName;
			public string NewName;
		}

		internal void DoSelectAndFocusOnEntry(PlaylistEntry entry)
		{
			// A null entry clears LastSelectedItem, which drops the last node from the selection,
			// instead of selecting anything.
			if (entry != null)
			{
				DoSelectEntry(entry, true);
				if (FocusOnEntry != null)
				{
					FocusOnEntry(entry);
				}
			}
			else
			{
				LastSelectedItem = null;
			}
		}

		internal void FireEntryContextChanged(PlaylistEntry entry)
		{
			// Updates the preview window to show a new context
			if (EntryContextChanged != null)
			{
				// Entries without a resolved playout context are not reported.
				if (entry.HasResolvedPlayoutContext)
				{
					EntryContextChanged(entry);
				}
			}
		}

		internal PlaylistEntry FindWhatToSelectAfterDeletion(PlaylistEntry entryToBeDeleted)
		{
			// Some heuristics to "predict" the right thing to select after deletion. 
			if (entryToBeDeleted == null)
			{
				return null;
			}

			// The trailing slash keeps a sibling with a longer name, such as .../a2 when deleting
			// .../a, from counting as inside the deleted subtree.
			string entryPathWithTrailingSlash = entryToBeDeleted.Path.EndsWith("/") ? entryToBeDeleted.Path : entryToBeDeleted.Path + "/";

			// An include criterion to find the next available item in the tree.
			IncludeCriterion condition = e =>
				e.IsSelected == false &&
				e.HasSelectedAncestor == false
				&& (e.IsGroup == false || e.IsVideoComposite == true)
				&& e.Path.StartsWith(entryPathWithTrailingSlash) == false;

			// First choice: the next unselected element or video composite group, searched forward
			// without wrapping, outside the deleted subtree and outside any selected subtree.
			currentTraversalCursor = entryToBeDeleted;
			PlaylistEntry elementToSelect = TraverseForwardUntil(condition, false, false) as PlaylistEntry;
			if (elementToSelect == null)
			{
				// Fallback: the nearest visible previous sibling, then the parent unless that
				// parent is the invisible root.
				currentTraversalCursor = entryToBeDeleted;
				elementToSelect = (PlaylistEntry)currentTraversalCursor.PreviousSibling;
				while (elementToSelect != null && !elementToSelect.IsVisible)
				{
					elementToSelect = (PlaylistEntry)elementToSelect.PreviousSibling;
				}

				if (elementToSelect == null && currentTraversalCursor.Parent != null && currentTraversalCursor.Parent.Parent != null)
				{
					elementToSelect = currentTraversalCursor.Parent;
				}
			}

			return elementToSelect;
		}

		internal void ExecuteFilters(PlaylistEntry entry, bool updateAncestorVisibility = false)
		{
			if (entry == null)
			{
				return;
			}

			// With updateAncestorVisibility, a change in the entry's wish to be visible is passed
			// up its ancestors before the direct filters run.
			bool previouslyVisible = entry.WantsToBeVisible;
			VisibilityFilter.ExecuteFilter(entry);
			if (updateAncestorVisibility && previouslyVisible != entry.WantsToBeVisible)
			{
				HandleVisibleChildAddedOrRemoved(entry.Parent, entry.WantsToBeVisible);
			}

			ExecuteDirectFilters(entry);
		}

		internal void HandleVisibleChildAddedOrRemoved(PlaylistGroup group, bool childAdded)
		{
			// Walks up, raising HasVisibleItems at each level. It stops at a group already in the
			// wanted state, one whose visibility the filter says does not depend on children, or,
			// on removal, one that still has a visible child; otherwise that group's visibility
			// flips and its parent is examined.
			for (; group != null; group = group.Parent)
			{
				group.FirePropertyChanged("HasVisibleItems");
				if (group.WantsToBeVisible == childAdded || !VisibilityFilter.ExistenceOfVisibleChildrenAffectsParentVisibility(group))
				{
					break;
				}

				if (!childAdded)
				{
					// look to see if there are other visible children
					if (group.Elements.Any(e => e.WantsToBeVisible))
					{
						break;
					}
				}

				group.WantsToBeVisible = childAdded;
			}
		}

		internal void ExecuteDirectFilters(PlaylistEntry entry)
		{
			if (Filters != null)
			{
				foreach (var filter in Filters)
				{
					filter.ExecuteFilter(entry);
				}
			}
		}

		internal void RemoveSelectedItem(ITreeNode entry)
		{
			if (SelectedItems.Contains(entry))
			{
				SelectedItems.Remove(entry);
				if (ReferenceEquals(entry, lastSelectedItem))
				{
					// The replacement is whichever selected node the HashSet yields first, or
					// null.
					lastSelectedItem = SelectedItems.FirstOrDefault();
				}

				FirePropertyChanged("SelectedEntry");
			}
		}

		internal void AddSelectedItem(ITreeNode entry)
		{
			if (!SelectedItems.Contains(entry))
			{
				SelectedItems.Add(entry);
				lastSelectedItem = entry;
				FirePropertyChanged("SelectedEntry");
			}
			else if (!ReferenceEquals(lastSelectedItem, entry))
			{
				lastSelectedItem = entry;
				FirePropertyChanged("SelectedEntry");
			}
		}

		internal bool IsSelected(ITreeNode entry)
		{
			return SelectedItems.Contains(entry);
		}

		internal void SelectOne(ITreeNode entry)
		{
			// Makes the entry last selected, then deselects every other node.
			LastSelectedItem = entry;
			ClearSelections(entry);
		}

		internal void ClearSelections(ITreeNode exceptThisNode = null)
		{
			// Iterates a copy, since deselecting an entry may change the set.
			foreach (var entry in selectedItems.ToList())
			{
				if (!ReferenceEquals(entry, exceptThisNode))
				{
					entry.IsSelected = false;
				}
			}
		}

		// Parses the "playlist_path" found in the last_taken xml element.
		internal PlaylistEntry GetLastLocallyTakenEntry()
		{
			PlaylistEntry lastTaken = null;
			var lastTakenPath = PlaylistModel.LastTaken;
			if (!string.IsNullOrEmpty(lastTakenPath))
			{
				// GetEntry resolves the path, so a path outside this playlist gives null.
				lastTaken = GetEntry(lastTakenPath);
			}

			return lastTaken;
		}

		internal string PrepareNewEntryXml(string xml, Collection<RenameInfo> renamedItems)
		{
			// Without an XmlEntryDropped handler the text is returned without being parsed.
			if (XmlEntryDropped == null)
			{
				return xml;
			}

			XDocument newXml = XDocument.Parse(xml);
			return PrepareNewEntryXml(newXml, renamedItems).ToString();
		}

		private static bool CanDrop(PlaylistDropEventArgs playlistDropEventArgs)
		{
			var dragObject = playlistDropEventArgs.DragObject;
			var dropOperation = playlistDropEventArgs.DragOperation;
			var dropEntry = playlistDropEventArgs.PlaylistEntry;
			var insertionPoint = playlistDropEventArgs.InsertionPoint;

			// A drag source that is not a playlist source skips the composite-group rules below.
			var dragSource = dragObject.Source as PlaylistDragSource;

			// Prevent insert a "references" or drop other group objects inside a composite Group, and avoid drop inside group/video composite to a master template instance. 
			if (dropEntry is PlaylistVideoCompositeGroup)
			{
				if (insertionPoint == Where.Before || insertionPoint == Where.Inside)
				{
					// Playlist sources whose path is not a template instance cannot go before or
					// inside a video composite group, nor anywhere within one.
					if (dragSource != null && IsTemplateInstancePath(dragSource.PlaylistPath) == false)
					{
						return false;
					}
				}
			}

			if (dropEntry.Parent is PlaylistVideoCompositeGroup)
			{
				if (dragSource != null && IsTemplateInstancePath(dragSource.PlaylistPath) == false)
				{
					return false;
				}
			}

			// First check all entries (Rules? Direct Manipulation)
			if (dragObject.HasEntries)
			{
				switch (dropOperation)
				{
					case DragDropOperation.Move:
						if (!dragObject.Entries.All(entry => PlaylistEntry.AllowedToMove(entry, insertionPoint, dropEntry)))
						{
							return false;
						}

						break;

					case DragDropOperation.Copy:
						if (!dragObject.Entries.All(entry => PlaylistEntry.AllowedToCopy(entry, insertionPoint, dropEntry)))
						{
							return false;
						}

						break;

					case DragDropOperation.Insert:
						return false;
				}

				// Then check the differnt operations
				if (!dragObject.Entries.All(entry => DragObjectPredicates.CanDropWithOperation(entry, dropEntry, insertionPoint, dropOperation)))
				{
					return false;
				}

				return true;
			}

			// XML items dropped with Insert only need the operation predicate.
			if (dragObject.HasXmlEntries && dropOperation == DragDropOperation.Insert)
			{
				if (!dragObject.XmlEntries.All(xmlEntry => DragObjectPredicates.CanDropWithOperation(xmlEntry, dropEntry, insertionPoint, dropOperation)))
				{
					return false;
				}

				return true;
			}

			// check the different installations.
			if (dragObject.HasPaths)
			{
				// Paths follow the same checks as entries, reading each path from its Data.
				switch (dropOperation)
				{
					case DragDropOperation.Move:
						if (!dragObject.Paths.All(path => PlaylistEntry.AllowedToMove(path.Data, insertionPoint, dropEntry)))
						{
							return false;
						}

						break;

					case DragDropOperation.Copy:
						if (!dragObject.Paths.All(path => PlaylistEntry.AllowedToCopy(path.Data, insertionPoint, dropEntry)))
						{
							return false;
						}

						break;

					case DragDropOperation.Insert:
						return false;
				}

				if (!dragObject.Paths.All(path => DragObjectPredicates.CanDropWithOperation(path, dropEntry, insertionPoint, dropOperation)))
				{
					return false;
				}

				return true;
			}

			if (dragObject.HasXmlEntries)
			{
				if (dropOperation == DragDropOperation.Move)
				{
					if (!dragObject.XmlEntries.All(path => PlaylistEntry.AllowedToMove(path.Data, insertionPoint, dropEntry)))
					{
						return false;
					}
				}
				else if (dropOperation == DragDropOperation.Copy)
				{
					if (!dragObject.XmlEntries.All(path => PlaylistEntry.AllowedToCopy(path.Data, insertionPoint, dropEntry)))
					{
						return false;
					}
				}

				if (!dragObject.XmlEntries.All(xmlEntry => DragObjectPredicates.CanDropWithOperation(xmlEntry, dropEntry, insertionPoint, dropOperation)))
				{
					return false;
				}

				return true;
			}

			// A drag with none of entries, paths or XML is refused.
			return false;
		}

		private static string FillContentForVideo(XElement root)
		{
			string assetData = string.Empty;
			// Duration comes from the root's duration attribute, else from an asset_xml child read
			// as a syndication item, else from an end child; children match by element name or by
			// name attribute.
			string rootDuration = root.AttrIfExists("duration");
			string assetDuration = string.Empty;
			string endDuration = string.Empty;

			foreach (XElement child in root.Elements())
			{
				if (child.Name == "asset_xml" || child.NameAttribute() == "asset_xml")
				{
					assetData = child.Value;
				}
				else if (child.Name == "end" || child.NameAttribute() == "end")
				{
					endDuration = child.Value;
				}
			}

			if (!string.IsNullOrEmpty(assetData))
			{
				// Seconds are formatted with at most three decimals, e.g. 12.5 gives "12.5" and
				// 3.14159 gives "3.142".
				assetDuration =
					new AssetItem(SyndicationItem.Load(XmlReader.Create(new StringReader(assetData)))).Duration.TotalSeconds.ToString("#.###", CultureInfo.InvariantCulture);
			}

			var duration = !string.IsNullOrEmpty(rootDuration)
			               	? rootDuration
			               	: !string.IsNullOrEmpty(assetDuration)
			               	  	? assetDuration
			               	  	: endDuration;

			// Written back only when the root had no duration; the chosen value is returned either
			// way.
			if (string.IsNullOrEmpty(rootDuration))
			{
				root.SetAttributeValue("duration", duration);
			}

			return duration;
		}

		private static void ReloadThumbnails(PlaylistEntry entry, IEnumerable<string> templateList)
		{
			if (entry is PlaylistGroup)
			{
				foreach (PlaylistEntry children in entry.Elements)
				{
					ReloadThumbnails(children, templateList);
				}
			}
			else
			{
				// A null template list reloads every non-group entry; otherwise only entries whose
				// template name is listed are cleared and reloaded.
				if (templateList == null || templateList.Contains(entry.TemplateName))
				{
					entry.ClearThumbnail();
					entry.ReloadThumbnail();
				}
			}
		}

		// Returns the duration if it is a positive number within range, otherwise a default of 5.
		private static string AdjustDuration(string duration)
		{
			double timeValue;
			// Only digits and a decimal point parse, in invariant culture, so "-3" or "1,5" fall
			// back to 5, as do "0" and values above 99999999; "12.5" is returned unchanged as
			// text.
			var ok = double.TryParse(duration, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out timeValue);
			if (!ok)
			{
				return "5";
			}

			if (timeValue > 99999999 || timeValue <= 0)
			{
				return "5";
			}

			return duration;
		}

		private static bool Collapser(PlaylistEntry entry)
		{
			// Returns false on every path, so a traversal never stops early and every node is
			// visited.
			if (entry is PlaylistGroup)
			{
				entry.IsExpanded = false;
			}

			return false;
		}

		private static void ExpandSectionSubgroups(PlaylistEntry entry)
		{
			if (!(entry is PlaylistGroup))
			{
				return;
			}

			var group = entry as PlaylistGroup;
			// Children of a section become visible (or lose the hidden-header flag) and expanded;
			// the group's own IsExpanded is put back afterwards to what it was before its children
			// were handled.
			bool expanded = group.IsExpanded;
			foreach (var child in group.Elements)
			{
				if (group.IsSection)
				{
					if (child.IsHiddenSectionHeader)
					{
						child.IsHiddenSectionHeader = false;
					}
					else
					{
						child.IsVisible = true;
					}

					child.IsExpanded = true;
				}

				ExpandSectionSubgroups(child);
			}

			group.IsExpanded = expanded;
		}

		private static void UpdateChannelWarningFor(PlaylistEntry entryVm)
		{
			// Only groups update their channels, and recursion stops at non-groups.
			if (entryVm.IsGroup)
			{
				entryVm.UpdateChannels();
				foreach (PlaylistEntry child in entryVm.Elements)
				{
					UpdateChannelWarningFor(child);
				}
			}
		}

		private static void ResolvePlayoutContextFor(PlaylistEntry entryVm)
		{
			// ResolvePlayoutContext could be called in places that do not have complete data, I have no idea why, so this is why this is here..
			entryVm.ResolvePlayoutContext();

			// Pre-order, so each group is resolved before its children.
			if (entryVm.IsGroup)
			{
				foreach (PlaylistEntry child in entryVm.Elements)
				{
					ResolvePlayoutContextFor(child);
				}
			}
		}

		private static DragDropOperation DetermineDropOperation(IDraggableObject dragEntry, object dropEntry, Where insertionPoint, DragDropOperation adjustedOperation)
		{
			// Move is preferred over Copy, and Copy over Link, each only when the predicate wants
			// it for the allowed operations.
			if (DragObjectPredicates.WantOperation(DragDropOperation.Move, adjustedOperation, dragEntry, dropEntry, insertionPoint))
			{
				return DragDropOperation.Move;
			}

			if (DragObjectPredicates.WantOperation(DragDropOperation.Copy, adjustedOperation, dragEntry, dropEntry, insertionPoint))
			{
				return DragDropOperation.Copy;
			}

			if (DragObjectPredicates.WantOperation(DragDropOperation.Link, adjustedOperation, dragEntry, dropEntry, insertionPoint))
			{
				return DragDropOperation.Link;
			}

			return DragDropOperation.None;
		}

		private static DragDropOperation DetermineDropOperation(DragEntry dragEntry, object dropEntry, Where insertionPoint, DragDropOperation adjustedOperation)
		{
			// Same priority as the overload above, for path entries.
			if (DragObjectPredicates.WantOperation(DragDropOperation.Move, adjustedOperation, dragEntry, dropEntry, insertionPoint))
			{
				return DragDropOperation.Move;
			}

			if (DragObjectPredicates.WantOperation(DragDropOperation.Copy, adjustedOperation, dragEntry, dropEntry, insertionPoint))
			{
				return DragDropOperation.Copy;
			}

			if (DragObjectPredicates.WantOperation(DragDropOperation.Link, adjustedOperation, dragEntry, dropEntry, insertionPoint))
			{
				return DragDropOperation.Link;
			}

			return DragDropOperation.None;
		}

		private static string GetShowPath(string path)
		{
			if (!path.StartsWith("/storage/shows/"))
			{
				return null;
			}

			// The search starts at index 15, the length of "/storage/shows/". Example:
			// /storage/shows/news/elements/x gives /storage/shows/news.
			int firstElements = path.IndexOf("/", 15, StringComparison.InvariantCulture);
			return firstElements < 0 ? path : path.Substring(0, firstElements);
		}

		private static bool IsPagelistEntryPath(string path)
		{
			if (!path.StartsWith("/storage/shows/"))
			{
				return false;
			}

			// True when the first slash after the show name starts "/elements/", as in
			// /storage/shows/news/elements/x; /storage/shows/news/other gives false.
			return path.IndexOf("/", 15, StringComparison.InvariantCulture) == path.IndexOf("/elements/", 15, StringComparison.InvariantCulture);
		}


		// This function replaces the show base path with this show base path (only when refPath is in the show)
		private string ReferenceTransferredToThisShow(string refPath)
		{
			if (!refPath.StartsWith("/storage/shows/") || !Path.StartsWith("/storage/shows/"))
			{
				return refPath;
			}

			// Example: in show /storage/shows/b, /storage/shows/a/elements/x becomes
			// /storage/shows/b/elements/x; paths outside shows, or with no slash after the show
			// name, come back as they were.
			int firstElements = Path.IndexOf("/", 15, StringComparison.InvariantCulture);
			var thisShowPath = firstElements >= 0 ? Path.Substring(0, firstElements) : Path;

			int oldElementsLocation = refPath.IndexOf("/", 15, StringComparison.InvariantCulture);
			if (oldElementsLocation < 0)
			{
				return refPath;
			}

			return thisShowPath + refPath.Substring(oldElementsLocation);
		}

		private void PrepareXmlForDrop(XElement entry, string sourcePath)
		{
			// Rewrites dropped XML in place for this playlist; elements with other names are left
			// as they are.
			switch (entry.Name.LocalName)
			{
				case "group":
					// Child source paths are built from name attributes only when a source path is
					// known and the group is not a video composite group.
					bool first = (sourcePath != null && !PlaylistGroup.IsVideoCompositeGroup(entry, Profiles.Handlers));

					foreach (XElement child in entry.Elements().ToArray())
					{
						PrepareXmlForDrop(child, first ? sourcePath + '/' + child.AttrIfExists("name") : null);
					}

					return;

				case "video":
					FillContentForVideo(entry);
					return;

				case "element":
					// A pagelist element dropped into a non-show playlist becomes a reference to
					// the matching entry in ShowPlaylist, or, when none is found, a reference to
					// the moved path with an adjusted duration.
					if (sourcePath != null && IsPagelistEntryPath(sourcePath) && PlaylistType != PlaylistType.Show)
					{
						var refPath = ReferenceTransferredToThisShow(sourcePath);
						var oldEntry = ShowPlaylist != null ? ShowPlaylist.GetEntry(refPath) : null;
						if (oldEntry != null)
						{
							entry.ReplaceWith(XDocument.Parse(ReferenceXml(oldEntry, IsCarousel)).Root);
						}
						else
						{
							// We did not have an entry here, then we try to create a ref element with the duration.
							entry.ReplaceWith(new XElement("ref", 
								new XAttribute(IsCarousel ? "duration" : "take_duration", AdjustDuration(entry.AttrIfExists("duration", string.Empty))), refPath));
						}
					}
					else
					{
						// Skip a potential master_template subelement in this master template list entry, so that a ref to a template will not be lost.
						var subXmlEntry = entry.Elements().FirstOrDefault(elm => elm.Name.LocalName == "ref" && "master_template" == elm.AttrIfExists("name"));
						if (subXmlEntry != null)
						{
							subXmlEntry.Value = ReferenceTransferredToThisShow(subXmlEntry.Value);
						}
					}

					return;

				case "ref":
					// targets are physical references, and those may need transformation
					entry.Value = ReferenceTransferredToThisShow(entry.Value);
					return;
			}
		}

		private void LoadPlaylist(string path, bool isMasterTemplateList)
		{
			// An empty path throws before any state changes.
			if (string.IsNullOrEmpty(path))
			{
				throw new InvalidOperationException("Path cannot be empty when trying to load a playlist.");
			}

			// Everything that happens when loading a playlist should be traced by default, we dont want the silly "can't open remote model" messages
			// so traceswitch is set to OFF in app.config
			var entryOpTracer = EntryOperationTracer;
			// The tracer is switched off during the load and restored once the root view is built.
			EntryOperationTracer = null;

			if (isMasterTemplateList)
			{
				// Reuses a model the connection already holds at the path, otherwise creates one.
				PlaylistModel = mse.GetObjectAt(path) as MasterTemplatePlaylistModel ?? new MasterTemplatePlaylistModel(MseConnection.MseConnectionModel, path);
			}
			else
			{
				PlaylistModel = mse.GetObjectAt(path) as PlaylistModel ?? new PlaylistModel(MseConnection.MseConnectionModel, path);
			}

			invisibleRootVM = new PlaylistGroup(this, null, PlaylistModel.InvisibleRoot);
			lastLoadedPath = path;
			EntryOperationTracer = entryOpTracer;

			// Handlers are hooked before context, channel and external-data resolution, and the
			// loaded properties are raised last.
			PlaylistModel.PropertyChanged += PlaylistPropertyChanged;
			Concepts.CollectionChanged += ConceptsCollectionChanged;

			ResolvePlayoutContextFor(invisibleRootVM);
			UpdateChannels();
			UpdateChannelWarningFor(invisibleRootVM);
			BuildExternalDataModel();

			// Raise properties on key elements to notify that we have loaded some fundamental things.
			FirePropertyChanged("Concepts");
			FirePropertyChanged("Elements");
			FirePropertyChanged("Environment");
			FirePropertyChanged("MosMetaData");

			FirePropertyChanged("InvisibleRoot");
			FirePropertyChanged("ResetSorting");
			FirePropertyChanged("IsLocal");
		}

		private void VisibilityFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A description change alone does not rerun the filters.
			if (e.PropertyName == "Description")
			{
				return;
			}

			ExecuteFilters(invisibleRootVM);
		}

		private void OnUserRestrictionsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (IsPagelist && e.PropertyName == "RenamePages")
			{
				EntryAction(InvisibleRoot, entry => entry.OnPageRenameIsRestrictedChanged());
			}
		}

		private bool Expander(PlaylistEntry entry)
		{
			// With section heads hidden, nodes under a collapsed ancestor and a section's head are
			// left alone; every path returns false so the traversal continues.
			if (HideSectionHeads)
			{
				if (entry.HasCollapsedAncestor)
				{
					return false;
				}

				if (entry.Parent.IsSection)
				{
					var section = (PlaylistSection)entry.Parent;
					if (ReferenceEquals(entry, section.SectionHeads))
					{
						return false;
					}
				}
			}

			if (entry is PlaylistGroup)
			{
				entry.IsExpanded = true;
			}

			return false;
		}

		private void ExecuteFromBeginning(IncludeCriterion criterion)
		{
			if (invisibleRootVM.Elements.Count < 1)
			{
				return;
			}

			// Walks the whole tree with wrapping from the first top-level entry, including it, and
			// restores the caller's cursor afterwards even on failure.
			var original = currentTraversalCursor;
			try
			{
				currentTraversalCursor = invisibleRootVM.Elements[0];
				TraverseForwardUntil(criterion, true, true);
			}
			finally
			{
				currentTraversalCursor = original;
			}
		}

		private bool SetupSearch(string text)
		{
			// Empty text or an empty tree clears the selection and the cursor and reports false;
			// otherwise a missing or root cursor is moved to the first entry.
			if (string.IsNullOrEmpty(text) || invisibleRootVM == null || !invisibleRootVM.HasItems)
			{
				ClearSelections();
				currentTraversalCursor = null;
				return false;
			}

			if (currentTraversalCursor == null || ReferenceEquals(currentTraversalCursor, invisibleRootVM))
			{
				currentTraversalCursor = invisibleRootVM.Elements[0];
			}

			return true;
		}

		private ITreeNode TraverseBackwardsUntil(IncludeCriterion condition, bool wrap)
		{
			// Traversal indexes are set over the tree before stepping and reset to -1 on every
			// entry afterwards.
			InvisibleRoot.SetTraversalIndex();

			StepFunction singleStep = elm => elm.GetPreviousTreeNode(wrap) as PlaylistEntry;
			var result = StepUntil(singleStep, condition, false);

			EntryAction(InvisibleRoot, e => { e.TraversalIndex = -1; });

			return result;
		}

		private ITreeNode TraverseForwardUntil(IncludeCriterion condition, bool includeStartNode, bool wrap)
		{
			// Without wrap the step returns null past the last node, which ends the walk.
			InvisibleRoot.SetTraversalIndex();

			StepFunction singleStep = elm => elm.GetNextTreeNode(wrap) as PlaylistEntry;
			var result = StepUntil(singleStep, condition, includeStartNode);

			EntryAction(InvisibleRoot, e => { e.TraversalIndex = -1; });

			return result;
		}

		private ITreeNode StepUntil(StepFunction stepper, IncludeCriterion condition, bool includeStartNode)
		{
			if (currentTraversalCursor == null)
			{
				// This will happen when there is no entry in the palylist.
				return null;
			}

			// Steps from the cursor until the condition holds, leaving the cursor on the result.
			// The walk ends when the stepper returns null or comes back to the start node, and the
			// start node is tested last.
			var originalNode = currentTraversalCursor;
			if (!includeStartNode)
			{
				currentTraversalCursor = stepper(currentTraversalCursor);
				if (currentTraversalCursor == null)
				{
					return null;
				}

				// Igore nodes inside invisible parent in search. 
				if (!originalNode.IsVisible)
				{
					// An invisible start node moves the stop point to the first node actually
					// reached.
					originalNode = currentTraversalCursor;
				}
			}
			else if (!originalNode.IsVisible)
			{
				// If the start node is invisible, we still want to be able to select it.
				if (condition(currentTraversalCursor))
				{
					return currentTraversalCursor;
				}
				else
				{
					currentTraversalCursor = stepper(currentTraversalCursor);
					originalNode = currentTraversalCursor;
				}
			}

			do
			{
				if (condition(currentTraversalCursor))
				{
					return currentTraversalCursor;
				}

				currentTraversalCursor = stepper(currentTraversalCursor);
			} while (currentTraversalCursor != null && ReferenceEquals(originalNode, currentTraversalCursor) == false);

			return condition(originalNode) ? originalNode : null;
		}

		private void UpdateChannels()
		{
			InternalEvent = true;
			VizChannels.Clear();
			VideoChannels.Clear();
			CompositeChannels.Clear();
			AllChannels.Clear();

			// Lists stay empty without a profile; otherwise PROGRAM comes first, VIDEOAUTO second
			// in the video list when allocation is on, then the profile's channels by kind.
			if (CurrentProfile != null)
			{
				VizChannels.Add(PROGRAM);
				VideoChannels.Add(PROGRAM);
				if (HasChannelAllocation)
				{
					VideoChannels.Add(VIDEOAUTO);
				}

				CompositeChannels.Add(PROGRAM);
				AllChannels.Add(PROGRAM);
				CopyChannelNames();
				UpdateChannelWarningFor(invisibleRootVM);
			}

			InternalEvent = false;
		}

		private void CopyChannelNames()
		{
			foreach (var channel in CurrentProfile.Channels)
			{
				allChannels.Add(channel.Name);
				if (channel.IsVizChannel)
				{
					vizChannels.Add(channel.Name);
				}

				if (channel.IsVideoChannel)
				{
					videoChannels.Add(channel.Name);
				}

				if (channel.IsCompositeChannel)
				{
					compositeChannels.Add(channel.Name);
				}
			}
		}

		private void DoFindNext(Func<string, string, bool> matchFunction, string text, bool includeSelectedEntry, bool wantFocus, bool updateValidSearchResult)
		{
			// An unset, root or hidden cursor restarts the search at the first entry and includes
			// it.
			if (currentTraversalCursor == null || ReferenceEquals(currentTraversalCursor, invisibleRootVM) || !currentTraversalCursor.IsVisible)
			{
				if (invisibleRootVM.Elements.Count > 0)
				{
					currentTraversalCursor = invisibleRootVM.Elements[0];
					includeSelectedEntry = true;
				}
			}

			if (!SetupSearch(text))
			{
				if (updateValidSearchResult)
				{
					// Empty text counts as a valid search, so any earlier not-found state is
					// cleared.
					ValidSearchResult = true;
				}

				return;
			}

			IncludeCriterion criterion = elm => matchFunction(elm.Description, text);
			// The forward search wraps around and matches the match function against each entry's
			// description.
			LastSearchResult = TraverseForwardUntil(criterion, includeSelectedEntry, true) as PlaylistEntry;
			if (LastSearchResult != null)
			{
				DoSelectEntry(LastSearchResult, wantFocus);
				if (updateValidSearchResult)
				{
					ValidSearchResult = true;
				}
			}
			else if (updateValidSearchResult)
			{
				ValidSearchResult = false;
			}
		}

		private void DoFindPrevious(Func<string, string, bool> matchFunction, string text, bool wantFocus, bool updateValidSearchResult)
		{
			// Same as the forward search but stepping back with wrapping; a reset cursor is not
			// itself tested, and empty text leaves ValidSearchResult as it was.
			if (currentTraversalCursor == null || ReferenceEquals(currentTraversalCursor, invisibleRootVM) || !currentTraversalCursor.IsVisible)
			{
				if (invisibleRootVM.Elements.Count > 0)
				{
					currentTraversalCursor = invisibleRootVM.Elements[0];
				}
			}

			if (!SetupSearch(text))
			{
				return;
			}

			IncludeCriterion criterion = elm => matchFunction(elm.Description, text);
			LastSearchResult = TraverseBackwardsUntil(criterion, true) as PlaylistEntry;
			if (LastSearchResult != null)
			{
				DoSelectEntry(LastSearchResult, wantFocus);
				if (updateValidSearchResult)
				{
					ValidSearchResult = true;
				}
			}
			else if (updateValidSearchResult)
			{
				ValidSearchResult = false;
			}
		}

		private void ConceptsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// On bad calibration(ref is invalid?), the concepts do not chooses their default concept
			if (!string.IsNullOrEmpty(lastSetConcept) && string.IsNullOrEmpty(Concept) && e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Contains(lastSetConcept))
			{
				Concept = lastSetConcept;
				FirePropertyChanged("Concept");
			}

			// When the remembered concept is removed, Concept is raised again so bindings read it
			// anew.
			if (!string.IsNullOrEmpty(lastSetConcept) && !Concepts.Contains(lastSetConcept) && e.Action == NotifyCollectionChangedAction.Remove && e.OldItems.Contains(lastSetConcept))
			{
				FirePropertyChanged("Concept");
			}
		}

		private void Handlers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Update channel selections which are left to the name of the playlist when some handler has been renamed.
			UpdateChannels();
			UpdateChannelWarningFor(invisibleRootVM);
		}

		private void CarouselsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// New carousel states are hooked and removed ones unhooked, so carousel changes keep
			// refreshing the playout properties.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (CarouselState state in e.NewItems)
					{
						state.PropertyChanged += CarouselStateItemPropertyChanged;
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					foreach (CarouselState state in e.OldItems)
					{
						state.PropertyChanged -= CarouselStateItemPropertyChanged;
					}
					break;
			}
		}

		private void CarouselStateItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			FirePlayoutPropertiesChanged();
		}

		private void FirePlayoutPropertiesChanged()
		{
			FirePropertyChanged("CarouselState");
			FirePropertyChanged("CanStart");
			FirePropertyChanged("CanPause");
			FirePropertyChanged("CanStop");
		}

		private void ChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateChannels();
		}

		private void PlaylistPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			string eventPropertyName = e.PropertyName;
			// Translates model property names into this object's notifications.
			switch (eventPropertyName)
			{
				case "IsComplete":
					if (IsComplete)
					{
						// The pending sort is applied before IsComplete is raised; playout
						// properties and the preview-channel entry are refreshed whether or not
						// the model is complete.
						if (pendingSorting != null)
						{
							Sorting = pendingSorting;
							pendingSorting = null;
						}

						FirePropertyChanged(e.PropertyName);
					}

					FirePropertyChanged("PlaylistType");
					FirePropertyChanged("IsCarousel");
					FirePlayoutPropertiesChanged();
					UpdateLastElementOnVizPreviewChannel();
					break;
				case "ChannelAllocation":
					UpdateChannels();
					break;
				case "IsMosPlaylist":
					FirePropertyChanged("PlaylistType");
					FirePropertyChanged("IsCarousel");
					break;
				case "Exists":
				case "Description":
				case "ErrorMessages":
				case "PilotDatabaseId":
				case "PilotDatabaseDescription":
					FirePropertyChanged(e.PropertyName);
					break;
				case "ActiveProfilePath":
					AppLog.Debug("Active profile has changed to: " + PlaylistModel.ActiveProfilePath);
					FirePropertyChanged(e.PropertyName);
					FirePropertyChanged("PlaylistProfileStatus");
					break;
				case "ElementsInstance":
					FirePropertyChanged("IsCarousel");
					FirePropertyChanged("PlayoutType");
					FirePlayoutPropertiesChanged();
					break;
				case "DeactivateOnEnd":
					FirePropertyChanged("Loop");
					break;
				case "ElementsExposure":
					FirePropertyChanged("CarouselState");
					FirePlayoutPropertiesChanged();
					break;
				case "Loaded":
				case "Available":
					FirePropertyChanged(e.PropertyName);
					break;
				case "ExternalDataModelXml":
					BuildExternalDataModel();
					break;
				case "Updated":
					FirePropertyChanged("LastUpdated");
					break;
				case "Concept":
					ResolvePlayoutContextFor(invisibleRootVM);
					FirePropertyChanged("Concept");
					break;
				case "DefaultSceneEffect":
				case "DefaultVideoEffect":
					FirePropertyChanged(e.PropertyName);
					EntryAction(invisibleRootVM, entry => entry.ResolveTransition());
					break;
			}
		}

		private void BuildExternalDataModel()
		{
			// Missing or empty XML leaves the previous definition in place, and so does invalid
			// XML, which is only logged.
			if (PlaylistModel.ExternalDataModelXml == null || string.IsNullOrEmpty(PlaylistModel.ExternalDataModelXml.InnerXml))
			{
				return;
			}

			try
			{
				ExternalDataDefinition = VdfSerializer.ReadModel(XmlReader.Create(new StringReader(PlaylistModel.ExternalDataModelXml.InnerXml)));
				// A new definition makes every entry rebuild its external data.
				EntryAction(invisibleRootVM, x =>
					{
						if (x.ExternalDataProvider != null)
						{
							x.ExternalDataProvider.BuildExternalDataFromSourceData();
						}
					});
			}
			catch (XmlException)
			{
				AppLog.Warning("This external data definition is invalid: " + PlaylistModel.ExternalDataModelXml.InnerXml);
			}
		}

		private void ResetFilterState(string propertyName)
		{
			if (propertyName == "Level")
			{
				// The root gets 0 and each child one more than its parent, so an entry inside a
				// top-level group gets 2.
				EntryAction(invisibleRootVM, y => { y.Level = y.Parent == null ? 0 : y.Parent.Level + 1; });
			}
		}

		private void FiltersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Levels are recomputed before the visibility filter runs, then each direct filter
			// runs over the whole subtree.
			ResetFilterState("Level");
			VisibilityFilter.ExecuteFilter(invisibleRootVM);
			invisibleRootVM.FirePropertyChanged("HasVisibleItems");

			// execute other filters
			ExecuteFiltersForSubtree(invisibleRootVM);
		}

		private void ExecuteFiltersForSubtree(PlaylistEntry entry)
		{
			if (entry == null || Filters == null)
			{
				return;
			}

			ExecuteDirectFilters(entry);
			if (entry.Elements != null)
			{
				foreach (var child in entry.Elements)
				{
					ExecuteFiltersForSubtree(child);
				}
			}
		}

		private void ProfilesPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ActiveProfile")
			{
				CurrentProfile = profiles.ActiveProfile;
			}
		}

		private void UpdateLastElementOnVizPreviewChannel()
		{
			var profile = CurrentProfile;

			PlaylistGroup parent;
			// With no profile the preview-channel entry becomes null.
			PlaylistEntry lastElement = profile == null ? null : FindEntry(profile.LastElementPathOnVizPreviewChannel, out parent);

			// If we didn't change, return
			if (ReferenceEquals(LastElementOnVizPreviewChannel, lastElement)) return;

			var old = LastElementOnVizPreviewChannel;
			// The old and new entries are both told, so each can refresh its marker.
			LastElementOnVizPreviewChannel = lastElement;
			if (old != null) old.IsLastElementOnVizPreviewChannelChanged();
			if (lastElement != null) lastElement.IsLastElementOnVizPreviewChannelChanged();
		}

		private void CurrentProfilePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "VideoProgram":
				case "VizProgram":
					UpdateChannelWarningFor(InvisibleRoot);
					break;
				case "CurrentPlaylist":
					FirePropertyChanged("CanStart");
					FirePropertyChanged("CanStop");
					break;
				case "LastElementPathOnVizPreviewChannel":
					UpdateLastElementOnVizPreviewChannel();
					break;
			}
		}

		private void ClearCurrentProfile()
		{
			if (currentProfileVM == null) return;

			// Unhooks what the CurrentProfile setter hooked; the field is left for Set to replace.
			currentProfileVM.Channels.CollectionChanged -= ChannelsCollectionChanged;
			currentProfileVM.ProfileHandlers.CollectionChanged -= Handlers_CollectionChanged;
			currentProfileVM.Carousels.CollectionChanged -= CarouselsCollectionChanged;
			currentProfileVM.PropertyChanged -= CurrentProfilePropertyChanged;
			foreach (var carousel in currentProfileVM.Carousels)
			{
				carousel.PropertyChanged -= CarouselStateItemPropertyChanged;
			}
		}

		private void ShowPlaylistPropertyChanged(object o, PropertyChangedEventArgs args)
		{
			switch(args.PropertyName)
			{
				case "Concept":
					ResolvePlayoutContextFor(invisibleRootVM);
					break;
				case "DefaultVideoEffect":
				case "DefaultSceneEffect":
					FirePropertyChanged(args.PropertyName);
					EntryAction(invisibleRootVM, entry => entry.ResolveTransition());
					break;
			}	
		}

		void OnVdcpTargetsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateVdcpTargetStatus();
		}

		private void UpdateVdcpTargetStatus()
		{
			// Diffs the monitor's handlers for this path against the bound collection and applies
			// only removals and additions; with both empty it returns at once and IsVdcpTarget
			// stays as it was.
			var viewTargetingVdcpHandlers = targetingVdcpHandlers;
			var currentTargetingVdcpHandlers = vdcpTargetMonitor.GetTargetingHandlers(Path);
			if (currentTargetingVdcpHandlers.Count == 0 && viewTargetingVdcpHandlers.Count == 0)
			{
				return;
			}

			VdcpHandler[] addedHandlers = currentTargetingVdcpHandlers.Except(viewTargetingVdcpHandlers).ToArray();
			foreach (VdcpHandler handler in viewTargetingVdcpHandlers.Except(currentTargetingVdcpHandlers).ToArray())
			{
				targetingVdcpHandlers.Remove(handler);
			}

			foreach (VdcpHandler handler in addedHandlers)
			{
				targetingVdcpHandlers.Add(handler);
			}

			IsVdcpTarget = targetingVdcpHandlers.Count > 0;
		}

		private PlaylistEntry NextReadyEntry(PlaylistEntry entry, bool reverse = false)
		{
			// Forward: returns the first ready playable element or ready runnable group, jumping
			// over the contents of groups not ready for air. Reverse: before each test it climbs
			// to the outermost not-ready ancestor and to a runnable parent, so a group is offered
			// instead of its children.
			currentTraversalCursor = entry;

			while (entry != null)
			{
				if (reverse)
				{
					// Walk up as long as there is an ancestor which is not ready for air
					var topNotReadyParent = GetTopLevelParentNotReadyForAir(entry);
					if (topNotReadyParent != null)
					{
						entry = topNotReadyParent;
					}

					if (entry.HasParent && entry.Parent.IsRunnable)
					{
						entry = entry.Parent;
					}
				}

				if (IsEntryReadyForAir(entry))
				{
					// You can only select elements or runnable groups
					if (entry.IsPlayable || (entry.IsGroup && ((PlaylistGroup)entry).IsRunnable))
					{
						return entry; // found
					}
				}
				else if (entry.IsGroup)
				{
					// if current is group and group is not ready for air, avoid stepping into this
					entry = (reverse ? entry.PreviousSibling : entry.NextSibling) as PlaylistEntry;
					continue;
				}

				// Steps without wrapping, so null ends the search.
				entry = (reverse ? entry.GetPreviousTreeNode(false) : entry.GetNextTreeNode(false)) as PlaylistEntry;
			}

			return null;
		}

		private bool IsEntryReadyForAir(PlaylistEntry entry)
		{
			// Is it a root?
			return entry.HasParent == false || entry.ObjAir == ExtObjAir.Ready;
		}

		private PlaylistEntry GetTopLevelParentNotReadyForAir(PlaylistEntry entry)
		{
			// Returns the outermost ancestor-or-self that is not ready, or null. Example: root,
			// then not-ready G1, then not-ready G2, then ready E: the call on E returns G1.
			PlaylistEntry topLevel = entry;
			if (topLevel != null && topLevel.HasParent)
			{
				var topLevelNotReadyParent = GetTopLevelParentNotReadyForAir(topLevel.Parent);
				if (topLevelNotReadyParent != null && IsEntryReadyForAir(topLevelNotReadyParent) == false)
				{
					topLevel = topLevelNotReadyParent;
				}
			}

			return (topLevel != null && IsEntryReadyForAir(topLevel) == false) ? topLevel : null;
		}

		private void SelectNextReadyEntry(bool reverse = false, bool wantFocus = false)
		{
			if (Elements.Count == 0)
			{
				return;
			}

			// Without a single selection the search starts at the first or last top-level entry;
			// from a playable entry it steps one tree node, from a runnable group to its sibling;
			// any other selection is used as it is.
			var selEntry = SelectedEntry;
			if (selEntry == null)
			{
				// If we are not selecting anything, select the first item which is ready for air
				selEntry = reverse ? Elements.Last() : Elements.First();
			}
			else
			{
				if (selEntry.IsPlayable)
				{
					selEntry = (reverse ? selEntry.GetPreviousTreeNode(false) : selEntry.GetNextTreeNode(false)) as PlaylistEntry;
				}
				else if (selEntry.IsGroup && ((PlaylistGroup)selEntry).IsRunnable)
				{
					selEntry = (reverse ? selEntry.PreviousSibling : selEntry.NextSibling) as PlaylistEntry;
				}
			}

			if (selEntry != null)
			{
				// Make sure we are not inside a group which is not ready for air, select the top group
				var topLevelNotReadyParent = GetTopLevelParentNotReadyForAir(selEntry.Parent);
				// Lifts the start out of any not-ready group, so NextReadyEntry skips that group's
				// contents.
				if (topLevelNotReadyParent != null)
				{
					selEntry = topLevelNotReadyParent;
				}
			}

			selEntry = NextReadyEntry(selEntry, reverse);
			if (selEntry != null)
			{
				DoSelectEntry(selEntry, wantFocus);
			}
		}

		private XDocument PrepareNewEntryXml(XDocument xml, Collection<RenameInfo> renamedItems = null)
		{
			if (XmlEntryDropped == null)
			{
				return xml;
			}

			// The handler may replace or null the document; the rename list is passed through.
			var eventArgs = new ModifyDropContentEventArgs(xml) { RenamedEntries = renamedItems };
			XmlEntryDropped(this, eventArgs);
			xml = eventArgs.Xml;
			return xml;
		}

		private class MultiComparer<T> : IComparer<T>
		{
			private readonly List<IComparer<T>> comparers;

			public MultiComparer(List<IComparer<T>> comparers)
			{
				this.comparers = comparers;
			}

			public int Compare(T x, T y)
			{
				// Returns the first non-zero result in chain order; if every comparer gives 0,
				// FirstOrDefault yields 0 and the entries compare equal.
				return comparers.Select(comparer => comparer.Compare(x, y)).FirstOrDefault(result => { return result != 0; });
			}
		}
	}
}
