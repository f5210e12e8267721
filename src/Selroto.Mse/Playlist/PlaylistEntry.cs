/*
 * Wraps one playlist model entry (IPlaylistModelEntry) as a bindable tree node and serves as the
 * common base for every kind of playlist node. The constructor subscribes to the model's
 * PropertyChanged event and to the master template's SceneInfoAdded event, and Dispose removes
 * both subscriptions. PlaylistEntry_PropertyChanged turns model changes into view notifications,
 * refreshes cached begin date and time, and asks the parent group to re-filter and re-sort. The
 * rest supplies tree walking with wrap-around and hidden-node skipping, drag and drop permission
 * checks, concept and variant resolution from layered contexts, and thumbnail loading cached
 * through a weak reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Mse.Handler;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.Playlist.Filters;
using Selroto.Mse.Playlist.Model;
using Selroto.Mse.Vdf;
using Selroto.Utilities;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;


namespace Selroto.Mse.Playlist
{
    /// <summary>
    /// Abstract base for all playlist nodes. Many virtual members return neutral defaults here
    /// (string.Empty, false, null, TimeSpan.Zero), so a subclass only overrides what its node kind
    /// supports. Members that read the model or the playlist need the three-argument constructor.
    /// </summary>
    public abstract class PlaylistEntry : NotifyPropertyChangedBase, ITreeNode, INotifyCollectionChanged, IDraggableObject, IDataErrorInfo, IViewModel<IPlaylistModelEntry>
    {
        /// <summary>
        /// Shared by all instances. It stays null until the first GetSortKeyAccessor call fills it
        /// through FillKeyAccessorMap, and it is never rebuilt after that.
        /// </summary>
        private static Dictionary<string, Func<PlaylistEntry, string>> keyAccessorMap;
        /// <summary>
        /// Holds the thumbnail weakly, so the image can be collected while the entry lives on.
        /// After collection IsAlive turns false, and the next Thumbnail read starts a new load
        /// through LoadThumbnail.
        /// </summary>
        private readonly WeakReference weakThumbnail = new WeakReference(null);
        /// <summary>
        /// The visibility this entry asks for. It only takes effect when the parent allows child
        /// visibility; CalculateIsVisible combines both.
        /// </summary>
        private bool wantsToBeVisible = true;
        /// <summary>
        /// The effective visibility. It is changed only by ChangeVisibility, and the IsVisible
        /// getter also masks it for hidden section headers.
        /// </summary>
        private bool isVisible = true;
        private bool isEnabled = true;
        private bool isExpanded = true;
        private string concept = string.Empty;
        private string variant = string.Empty;
        /// <summary>
        /// Derived from Loaded plus LoadedErrors by GetProgressState. It is recomputed whenever the
        /// model reports either value changed.
        /// </summary>
        private ProgressState loadedState = ProgressState.Unknown;
        private ProgressState availableState = ProgressState.Unknown;
        private bool isAdjustDurationNeeded = true;

        private readonly Playlist playlistVm;
        private readonly IPlaylistModelEntry entry;
        /// <summary>
        /// Backing field for Parent. Assign it through the Parent setter so Level and visibility
        /// are recomputed.
        /// </summary>
        private PlaylistGroup parentGroup;

        private bool isInEditMode;

        private bool wasSelected;

        /// <summary>
        /// The cursor flags below are driven by model notifications such as "NextCursorTrue"
        /// (through SetCursorProperty) and by SetCursorStates. The properties that expose them are
        /// found by reflection from those names.
        /// </summary>
        private bool nextCursor;
        private bool currentCursor;
        private bool currentHostCursor;
        private bool externalCursor;
        private bool activeCursor;
        private bool globallyLastTakenCursor;
        private bool globallyLastCuedCursor;
        private bool globallyLastReadCursor;

        /// <summary>
        /// True only while ResolveTransition runs. It stops the SelectedTransition setter from
        /// writing the transition it just read back into the model's EffectPath and EffectDuration.
        /// </summary>
        private bool internalEvent;

        private ObservableCollection<string> variants;

        private ChannelInfoController channelInfoController;

        private bool conceptWarning;
        private bool variantWarning;

        private bool isConceptDefault;
        private bool isVariantDefault;

        private bool isThumbnailLoading;
        private bool forceThumbnailUpdate;
        /// <summary>
        /// Set by ReloadThumbnail. LoadThumbnail reads it once, passes it to the loader as the
        /// reload argument, and clears it before starting the load.
        /// </summary>
        private bool forceThumbnailReload;
        private string thumbError;
        private string thumbnailLoadingProgress;
        private bool currentRunningCursor;
        /// <summary>
        /// Cached display strings. An empty value means "recompute on next read", and
        /// UpdateBeginDateAndTime overwrites both when the begin time source changes.
        /// </summary>
        private string beginDate;
        private string beginTime;

        private Transition selectedTransition;
        private Brush backgroundBrush;

        /// <summary>
        /// Leaves playlistVm, entry and Parent unset, so the members that read the model or the
        /// playlist cannot be used on an instance built this way.
        /// </summary>
        internal PlaylistEntry()
        {
        }

        internal ExternalDataProvider ExternalDataProvider { get; set; }

        internal PlaylistEntry(Playlist playlistVm, PlaylistGroup parent, IPlaylistModelEntry entry)
        {
            // Parent is assigned before playlistVm, so if the Parent setter calls
            // ChangeVisibility, its Playlist != null guard skips the deselect step during
            // construction.
            Parent = parent;
            this.playlistVm = playlistVm;
            this.entry = entry;
            // Every model property change flows through this handler. Dispose removes it again.
            entry.PropertyChanged += PlaylistEntry_PropertyChanged;
            // -1 makes Index fall back to searching the parent's Elements until SetTraversalIndex
            // assigns a real position.
            TraversalIndex = -1;
            // Written to the fields directly, so no change notification fires before anyone can be
            // bound.
            loadedState = GetProgressState(Loaded, entry.LoadedErrors);
            availableState = GetProgressState(Available, entry.AvailableErrors);
            // The provider is created before the payload hook below, because the hooked handler
            // forwards field changes to ExternalDataProvider.OnSourceDataChanged.
            ExternalDataProvider = Playlist.ExternalDataProviderFactory.CreateExternalDataProvider(this);
            HookOrUnhookElementExternalDataPayload();
            // Needs playlistVm and entry already assigned, since it reads
            // Playlist.PlaylistTransitions and Model.EffectPath.
            ResolveTransition();

            var masterTemplateModel = GetMasterTemplateModel();

            // Entries without an element model (and so without a master template) skip the
            // subscription. Dispose performs the same lookup before it unsubscribes.
            if (masterTemplateModel != null)
            {
                masterTemplateModel.SceneInfoAdded += MasterTemplateOnSceneInfoAdded;
            }
        }

        /// <summary>
        /// Forwards subscriptions to Elements. On node kinds whose Elements is null, add and remove
        /// do nothing, so such handlers are never called.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                if (Elements != null)
                {
                    Elements.CollectionChanged += value;
                }
            }
            remove
            {
                if (Elements != null)
                {
                    Elements.CollectionChanged -= value;
                }
            }
        }

        /// <summary>
        /// Setting the parent moves the entry one level below it, or to level 0 with no parent; for
        /// example, a parent at Level 2 gives this entry Level 3. Visibility is then recomputed,
        /// because the parent decides whether children may be visible.
        /// </summary>
        public PlaylistGroup Parent
        {
            get { return parentGroup; }
            internal set
            {
                parentGroup = value;

                if (parentGroup == null)
                {
                    Level = 0;
                }
                else
                {
                    Level = parentGroup.Level + 1;
                }

                var newVisibility = CalculateIsVisible();
                if (newVisibility != IsVisible)
                {
                    ChangeVisibility(newVisibility);
                }
            }
        }

        public virtual IEnumerable SubNodes
        {
            get { return Elements; }
        }

        public ITreeNode ParentNode
        {
            get { return Parent; }
        }

        public bool HasParent
        {
            get { return Parent != null; }
        }

        /// <summary>
        /// Returns TraversalIndex when SetTraversalIndex has set it (0 or more) and does not
        /// search. Otherwise it returns -1 without a parent, or the position found by IndexOf in
        /// the parent's Elements.
        /// </summary>
        public int Index
        {
            get
            {
                if (TraversalIndex > -1)
                {
                    return TraversalIndex;
                }

                if (!HasParent)
                {
                    return -1;
                }

                return Parent.Elements.IndexOf(this);
            }
        }

        public virtual int Level { get; set; }

        public virtual bool HasItems
        {
            get { return false; }
        }

        public virtual bool HasVisibleItems
        {
            get { return false; }
        }

        public virtual ITreeNode FirstChild
        {
            get { return null; }
        }

        public virtual ITreeNode LastChild
        {
            get { return null; }
        }

        /// <summary>
        /// Uses Index, so a stale TraversalIndex affects it as well. For example, the entry at
        /// Index 2 of 3 elements gets null, because 3 is not less than Count.
        /// </summary>
        public ITreeNode NextSibling
        {
            get
            {
                if (!HasParent)
                {
                    return null;
                }
                return Index + 1 < Parent.Elements.Count ? Parent.Elements[Index + 1] : null;
            }
        }

        /// <summary>
        /// The first child (Index 0) and any entry with Index -1 get null.
        /// </summary>
        public ITreeNode PreviousSibling
        {
            get
            {
                if (!HasParent)
                {
                    return null;
                }
                return Index < 1 ? null : Parent.Elements[Index - 1];
            }
        }

        /// <summary>
        /// Both this and NextTreeNode wrap around the playlist and skip invisible nodes; see
        /// GetNextTreeNode.
        /// </summary>
        public ITreeNode PreviousTreeNode
        {
            get { return GetPreviousTreeNode(wrap: true); }
        }

        public ITreeNode NextTreeNode
        {
            get { return GetNextTreeNode(wrap: true); }
        }

        public object ExternalData { get; set; }


        public virtual string InstanceId { get; set; }

        /// <summary>
        /// Contains the value of the name attribute of a page element.
        /// </summary>
        public string Name
        {
            get { return entry.Name; }
            set { entry.Name = value; }
        }

        public bool IsAdjustDurationNeeded
        {
            get { return isAdjustDurationNeeded; }
            set { isAdjustDurationNeeded = value; }
        }

        /// <summary>
        /// The page text is the model Name. The setter compares against the current Page, and the
        /// local only gives Set a ref target, so storage still happens through Name.
        /// </summary>
        public virtual string Page
        {
            get
            {
                return Name;
            }
            set
            {
                string tilde = string.Empty;
                if (Set(ref tilde, Page, value, nameof(Page)))
                {
                    // Setting the page property should have the same effect as setting name
                    Name = value;
                }
            }
        }

        /// <summary>
        /// Renaming is allowed when there are no user restrictions or the restrictions do not block
        /// page renames. OnPageRenameIsRestrictedChanged re-notifies this.
        /// </summary>
        public virtual bool CanModifyPageProperty
        {
            get { return Playlist.UserRestrictions == null || !Playlist.UserRestrictions.RenamePages; }
        }

        /// <summary>
        /// The model stores the status as a code: "4" reads as "Finished", "5" as "Unfinished", and
        /// anything else, including empty, reads as empty. The setter maps back the same way, so
        /// any other text clears the code.
        /// </summary>
        public string PageStatus
        {
            get
            {
                switch (entry.PageStatus)
                {
                    case "4":
                        return "Finished";
                    case "5":
                        return "Unfinished";
                    default:
                        return String.Empty;
                }
            }
            set
            {
                switch (value)
                {
                    case "Finished":
                        entry.PageStatus = "4";
                        break;
                    case "Unfinished":
                        entry.PageStatus = "5";
                        break;
                    default:
                        entry.PageStatus = String.Empty;
                        break;
                }
            }
        }

        public virtual string SceneDuration
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Contains the value of the description attribute of a page element. 
        /// </summary>
        public virtual string Description
        {
            get { return entry.Description; }
            set { entry.Description = value; }
        }

        public virtual bool ShowAutoDescription
        {
            get
            {
                // Any stored value other than the exact text "false", including empty, counts as
                // on.
                return entry.ShowAutoDescription != "false";
            }
            set
            {
                entry.ShowAutoDescription = value ? "true" : "false";
                // Turning the flag on regenerates the description right away. The base
                // GenerateDescription does nothing; subclasses supply the text.
                if (value)
                    GenerateDescription();
                FirePropertyChanged(nameof(ShowAutoDescription));
            }
        }
        /// <summary>
        /// Contains the value of the lowresPath attribute of a page element. 
        /// </summary>
        public virtual string LowresPath
        {
            get { return string.Empty; }
        }

        public virtual TimeSpan LowresDuration
        {
            get { return TimeSpan.Zero; }
        }

        public virtual string Modified
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Contains the total amount of time that this page takes.
        /// </summary>
        public virtual string Duration
        {
            get { return entry.Duration; }
            set
            {
                // A non-empty duration is marked fixed by writing "yes" to FixedDuration. Setting
                // an empty duration clears the mark, and the FixedDuration property below reads
                // that mark.
                entry.Duration = value;
                entry.FixedDuration = string.IsNullOrEmpty(value) ? string.Empty : "yes";
            }
        }

        public bool FixedDuration
        {
            get { return !string.IsNullOrEmpty(entry.FixedDuration); }
        }

        public virtual bool IsPlayable
        {
            get { return true; }
        }

        /// <summary>
        /// Contains the value of the markIn attribute of a page element. 
        /// </summary>
        public virtual string MarkIn
        {
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// Contains the value of the markOut attribute of a page element. 
        /// </summary>
        public virtual string MarkOut
        {
            get { return string.Empty; }
            set { }
        }

        public string BeginTime
        {
            get
            {
                // The cache is only refilled when empty. A calculation that itself returns empty
                // is therefore redone on every read.
                if (string.IsNullOrEmpty(beginTime))
                {
                    beginTime = CalculateBeginTime();
                }
                return beginTime;
            }
            set
            {
                // In time-trigger playlists, the time is combined with the current BeginDate into
                // the model's BeginAt. Otherwise the text is stored as-is in the model's
                // BeginTime.
                if (Playlist.PlayoutType == PlayoutTypes.TimeTrigger)
                {
                    RecalculateBeginAt(BeginDate, value);
                }
                else
                {
                    entry.BeginTime = value;
                }
            }
        }

        public string BeginDate
        {
            get
            {
                if (string.IsNullOrEmpty(beginDate))
                {
                    beginDate = CalculateBeginDate();
                }
                return beginDate;
            }
            set
            {
                // Only time-trigger playlists store a date. In other playout types, assigning
                // BeginDate is ignored.
                if (Playlist.PlayoutType == PlayoutTypes.TimeTrigger)
                {
                    RecalculateBeginAt(value, BeginTime);
                }
            }
        }

        public string EndTime
        {
            get
            {
                DateTime beginAt;
                TimeCode duration;
                // Computes the end only for time-trigger playlists whose BeginAt parses as a date
                // and whose Duration parses as a timecode at the playlist frame rate. In every
                // other case, the model's EndTime text is shown.
                if (Playlist.PlayoutType == PlayoutTypes.TimeTrigger && DateTime.TryParse(entry.BeginAt, out beginAt) && TimeCode.TryParse(Duration, out duration, Playlist.FrameRate))
                {
                    var endTime = beginAt.Add(duration.ToTimeSpan());
                    // A duration without a length yields an empty end time rather than repeating
                    // the begin time.
                    if (!duration.HasDuration)
                    {
                        return string.Empty;
                    }
                    // The end instant is formatted as a short date plus a timecode built from its
                    // time of day. For example, a BeginAt at 10:00:00 with a 30-second duration
                    // gives that date plus a timecode for 10:00:30.
                    return endTime.ToShortDateString() + " " + TimeCode.Parse(endTime.ToString("HH:mm:ss.ff", CultureInfo.InvariantCulture), Playlist.FrameRate);
                }

                return entry.EndTime;
            }
            set
            {
                entry.EndTime = value;
            }
        }

        public string Timecode
        {
            get { return entry.Timecode; }
            set { entry.Timecode = value; }
        }

        public string GuiColor
        {
            get { return entry.GuiColor; }
            set { entry.GuiColor = value; }
        }

        /// <summary>
        /// Contains the value of the effect attribute of a page element. 
        /// </summary>
        public virtual string Effect
        {
            get
            {
                // An explicit model effect is shown by its last path level only. Without one, the
                // playlist's default scene effect is shown in square brackets to mark it as the
                // default.
                if (!string.IsNullOrEmpty(entry.Effect))
                {
                    return entry.Effect.GetLastPathLevel();
                }
                if (Playlist.PlaylistTransitions == null)
                {
                    return string.Empty;
                }
                var defaultEffect = Playlist.PlaylistTransitions.GetDefaultSceneEffectPath().GetLastPathLevel();
                if (string.IsNullOrEmpty(defaultEffect))
                {
                    return string.Empty;
                }
                return "[" + defaultEffect + "]";
            }
            set
            {
                // Empty input, or text that PlaylistTransitions.IsDefaultDescription accepts,
                // clears the model effect so the default applies again. Any other name is stored
                // under the playlist's SceneTransitionPath.
                entry.Effect = string.IsNullOrEmpty(value) || PlaylistTransitions.IsDefaultDescription(value)
                    ? string.Empty
                    : Playlist.SceneTransitionPath.AddPath(value);
            }
        }

        public Transition SelectedTransition
        {
            get { return selectedTransition; }
            // A null transition clears both the model's EffectPath and EffectDuration. The
            // write-back is skipped while ResolveTransition is filling this property from the
            // model.
            set
            {
                Set(ref selectedTransition, value, nameof(SelectedTransition));
                if (!internalEvent)
                {
                    entry.EffectPath = selectedTransition != null ? selectedTransition.Path : string.Empty;
                    entry.EffectDuration = selectedTransition != null ? selectedTransition.Duration : string.Empty;
                }
            }
        }

        public virtual ObservableCollection<string> SceneTransitions
        {
            get { return Playlist.SceneTransitions; }
        }

        public virtual string StoryNum
        {
            get { return string.Empty; }
        }

        public string Path
        {
            get { return entry.Path; }
        }

        public virtual string ThumbnailUri
        {
            get { return entry.ThumbnailUri; }
        }

        public ExtObjAir ObjAir
        {
            get { return entry.ObjAir; }
        }

        public Playlist Playlist
        {
            get { return playlistVm; }
        }

        public virtual LayerVariantSelector LayerVariantSelector
        {
            get { return null; }
        }

        public virtual bool IsEnabled
        {
            get { return isEnabled; }
            set { Set(ref isEnabled, value, nameof(IsEnabled)); }
        }

        /// <summary>
        /// The wish is always stored. It becomes visible state only when it changed, the entry has
        /// a parent, and that parent allows child visibility; otherwise the Parent setter applies
        /// it later through CalculateIsVisible.
        /// </summary>
        public bool WantsToBeVisible
        {
            get { return wantsToBeVisible; }
            set
            {
                if (Set(ref wantsToBeVisible, value, nameof(WantsToBeVisible)) &&
                    HasParent &&
                    Parent.AllowsChildVisibility)
                {
                    ChangeVisibility(value);
                }
            }
        }

        /// <summary>
        /// Hidden section headers always read as invisible, whatever the stored flag says. Setting
        /// true also forces the parent to allow child visibility, so the wish can take effect.
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible && !IsHiddenSectionHeader; }
            set
            {
                WantsToBeVisible = value;
                if (value && HasParent)
                {
                    Parent.AllowsChildVisibility = true;
                }
            }
        }

        public virtual SortedObservableCollection<PlaylistEntry> Elements
        {
            get { return null; }
        }

        public virtual string DraggableType
        {
            get { return "unknown"; }
        }

        public virtual bool IsReadOnly
        {
            get { return Playlist.IsReadOnly; }
        }

        public virtual bool IsPilotDataElement
        {
            get { return false; }
        }

        /// <summary>
        /// The controller is created on first access from the model and reused afterwards.
        /// </summary>
        public IDictionary<string, ChannelInfo> ChannelInfoMap
        {
            get
            {
                if (channelInfoController == null)
                {
                    channelInfoController = new ChannelInfoController(entry);
                }
                return channelInfoController.ChannelInfoMap;
            }
        }

        public virtual bool IsThumbnailLoading
        {
            get { return isThumbnailLoading; }
            set { Set(ref isThumbnailLoading, value, nameof(IsThumbnailLoading)); }
        }

        public virtual string ThumbnailErrorHint
        {
            get { return thumbError; }
            set { Set(ref thumbError,  value,  nameof(ThumbnailErrorHint)); }
        }

        public virtual string ThumbnailLoadingProgress
        {
            // Progress text is shown only while a load is running, with "Loading..." when the
            // loader has reported nothing yet. When not loading, it is always empty.
            get
            {
                if (isThumbnailLoading)
                {
                    if (!string.IsNullOrEmpty(thumbnailLoadingProgress))
                        return thumbnailLoadingProgress;
                    return "Loading...";
                }
                return string.Empty;
            }
            internal set { Set(ref thumbnailLoadingProgress, value, nameof(ThumbnailLoadingProgress)); }
        }

        /// <summary>
        /// Contains the value of the keywords attribute of a page element.
        /// </summary>
        public virtual string Keywords
        {
            get { return string.Empty; }
            set {}
        }

        public virtual bool CanHaveThumbnail
        {
            get { return true; }
        }

        public virtual ImageSource Thumbnail
        {
            get
            {
                // A video composite group shows its composite video's thumbnail. Entries that are
                // neither a master template, an element nor a video have no thumbnail, and reading
                // clears their loading flag.
                try
                {
                    var me = this as PlaylistVideoCompositeGroup;
                    if (me != null && me.GetCompositeVideo() != null)
                    {
                        return me.GetCompositeVideo().Thumbnail;
                    }
                    var playlistMasterTemplate = this as PlaylistMasterTemplate;
                    if ((playlistMasterTemplate == null && !IsElement && !IsVideo))
                    {
                        IsThumbnailLoading = false;
                        return null;
                    }
                    // May start an asynchronous load. The value returned now is whatever the weak
                    // reference holds, possibly null, and the setter raises Thumbnail again when
                    // the load completes.
                    LoadThumbnail();
                    return (ImageSource) weakThumbnail.Target;
                }
                catch (Exception ex)
                {
                    AppLog.Exception(ex);
                }
                return null;
            }
            set
            {
                IsThumbnailLoading = false;
                // Notifies only when a different image object is stored. A video inside a video
                // composite group also notifies its parent, whose thumbnail is taken from the
                // composite video.
                if (weakThumbnail.Target != value)
                {
                    weakThumbnail.Target = value;
                    FirePropertyChanged(nameof(Thumbnail));

                    if (IsVideo && Parent.IsVideoComposite)
                    {
                        Parent.FirePropertyChanged(nameof(Thumbnail));
                    }
                }
            }
        }

        public virtual Brush BackgroundBrush
        {
            get { return backgroundBrush; }
            set
            {
                Set(ref backgroundBrush, value, nameof(BackgroundBrush));
                // The foreground is derived from the background, so it must be re-read whenever
                // the background changes.
                FirePropertyChanged(nameof(AutoForegroundBrush));
            }
        }

        public Brush AutoForegroundBrush
        {
            get
            {
                // Solid backgrounds whose luminance from the linear ScR/ScG/ScB channels reaches
                // 0.35 get black text, and darker ones get white. Gradients, other brushes and
                // null get black.
                if (BackgroundBrush is SolidColorBrush)
                {
                    var backgroundColor = (BackgroundBrush as SolidColorBrush).Color;
                    return ColorUtilities.Luminance(backgroundColor.ScR, backgroundColor.ScG, backgroundColor.ScB) >= 0.35f ? Brushes.Black : Brushes.White;
                }
                return Brushes.Black;
            }
        }

        public virtual bool IsSection
        {
            get { return false; }
        }

        public virtual bool IsElement
        {
            get { return false; }
        }

        public virtual bool IsImage
        {
            get { return false; }
        }

        public virtual bool IsScene
        {
            get { return false; }
        }

        public virtual bool IsGroup
        {
            get { return false; }
        }

        public virtual bool IsRelative
        {
            get { return false; }
            set { }
        }

        public virtual bool IsVideoComposite
        {
            get { return false; }
        }

        public virtual bool IsCarousel
        {
            get { return false; }
        }

        public virtual bool Loop
        {
            get { return false; }
            set { }
        }

        public virtual bool CanBeLooped
        {
            get { return false; }
        }

        public virtual bool IsRef
        {
            get { return false; }
        }

        public virtual bool IsVideo
        {
            get { return false; }
        }

        public virtual bool IsVizCommand
        {
            get { return false; }
        }

        public virtual bool IsUnknown
        {
            get { return false; }
        }

        public virtual string TypeDescription
        {
            get { return "Unknown"; }
        }

        public virtual string Category
        {
            get { return string.Empty; }
            set { }
        }

        public virtual string SubCategory
        {
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// The names of these cursor properties must match the prefix of the model notifications
        /// (for example "NextCursor" in "NextCursorTrue"), because SetCursorProperty looks them up
        /// by reflection.
        /// </summary>
        public bool NextCursor
        {
            get { return nextCursor; }
            set { Set(ref nextCursor, value, nameof(NextCursor)); }
        }

        public bool CurrentCursor
        {
            get
            {
                return currentCursor;
            }
            set
            {
                Set(ref currentCursor, value, nameof(CurrentCursor));
            }
        }

        public bool CurrentHostCursor
        {
            get
            {
                return currentHostCursor;
            }
            set
            {
                Set(ref currentHostCursor, value, nameof(CurrentHostCursor));
            }
        }

        public bool ExternalCursor
        {
            get
            {
                return externalCursor;
            }
            set
            {
                Set(ref externalCursor, value, nameof(ExternalCursor));
            }
        }

        public bool ActiveCursor
        {
            get { return activeCursor; }
            set { Set(ref activeCursor, value, nameof(ActiveCursor)); }
        }

        public bool GloballyLastTakenCursor
        {
            get { return globallyLastTakenCursor; }
            set { Set(ref globallyLastTakenCursor, value, nameof(GloballyLastTakenCursor)); }
        }

        public bool GloballyLastCuedCursor
        {
            get { return globallyLastCuedCursor; }
            set { Set(ref globallyLastCuedCursor, value, nameof(GloballyLastCuedCursor)); }
        }

        public bool GloballyLastReadCursor
        {
            get { return globallyLastReadCursor; }
            set { Set(ref globallyLastReadCursor, value, nameof(GloballyLastReadCursor)); }
        }

        public bool IsLastElementOnVizPreviewChannel
        {
            get { return Playlist.LastElementOnVizPreviewChannel == this; }
        }

        public virtual string Channel
        {
            get
            {
                return string.Empty;
            }
            set { }
        }

        /// <summary>
        /// A channel wrapped in square brackets is a default channel. An empty channel does not
        /// count as default.
        /// </summary>
        public bool IsChannelDefault
        {
            get { return Channel.StartsWith("["); }
        }

        public CompositeChannelState CompositeChannelState
        {
            get
            {
                // Stays Normal unless the playlist allocates channels. An override then wins over
                // the status, and status texts other than the three recognised ones leave the
                // state Normal.
                CompositeChannelState state = CompositeChannelState.Normal;

                if (Playlist.HasChannelAllocation)
                {
                    if (!string.IsNullOrEmpty(entry.ChannelOverride))
                    {
                        state = CompositeChannelState.Override;
                    }
                    else
                    {
                        switch (entry.ChannelStatus)
                        {
                            case "assigned":
                                state = CompositeChannelState.Assigned;
                                break;
                            case "unassigned":
                                state = CompositeChannelState.Unassigned;
                                break;
                            case "conflict":
                                state = CompositeChannelState.Conflict;
                                break;
                        }
                    }
                }

                return state;
            }
        }

        public virtual ObservableCollection<string> Channels
        {
            get
            {
                return playlistVm.AllChannels;
            }
        }

        public ObservableCollection<VizLayer> VizLayers
        {
            get { return playlistVm.VizLayers; }
        }

        public virtual bool ChannelWarning
        {
            get
            {
                //When the Profile is not set we have to assume that the channels are in an arbitrary state
                if (Playlist.CurrentProfile == null) return true;
                else if (Channel == Playlist.PROGRAM)
                {
                    // For PROGRAM, an element warns when the profile has no Viz program channel,
                    // and a video or video composite warns when it has no video program channel.
                    return IsElement && string.IsNullOrEmpty(Playlist.CurrentProfile.VizProgram) ||
                           ((IsVideo || IsVideoComposite) && string.IsNullOrEmpty(Playlist.CurrentProfile.VideoProgram));
                }
                else
                {
                    // For other channels, a warning appears when a non-empty channel resolves,
                    // through PlayoutChannel, to a name missing from Channels.
                    return !string.IsNullOrEmpty(Channel) && !Channels.Contains(PlayoutChannel);
                }
            }
        }

        public virtual string TemplateName
        {
            get { return string.Empty; }
        }

        public virtual string TemplateDescription
        {
            get { return string.Empty; }
            set { }
        }

        public virtual bool TemplateExists
        {
            get { return true; }
        }

        public virtual ObservableCollection<string> Concepts
        {
            get { return null; }
        }

        public virtual string Layer
        {
            get { return string.Empty; }
        }

        public virtual ObservableCollection<string> Layers
        {
            get { return null; }
        }

        public virtual bool IsVizLayerDefault
        {
            get { return VizLayer == Mse.VizLayer.Default; }
        }

        public virtual VizLayer VizLayer
        {
            get { return entry.VizLayer; }
            set { entry.VizLayer = value; }
        }

        public virtual VizLayer DefaultVizLayer
        {
            get { return Mse.VizLayer.Default; }
        }

        public virtual bool HasTransitionLogic
        {
            get { return false; }
        }

        public virtual string Instance
        {
            get { return string.Empty; }
            set { }
        }

        public ObservableCollection<string> Variants
        {
            get { return variants; }
            protected set { Set(ref variants, value, nameof(Variants)); }
        }

        public virtual string Concept
        {
            get { return concept; }
            set
            {
                // The playlist is told about a context change only when the value actually
                // changed.
                if (Set(ref concept, value, nameof(Concept)))
                    playlistVm.FireEntryContextChanged(this);
            }
        }

        public virtual string Variant
        {
            get { return variant; }
            set
            {
                if (Set(ref variant, value, nameof(Variant)))
                    playlistVm.FireEntryContextChanged(this);
            }
        }

        public bool ConceptWarning
        {
            get { return conceptWarning; }
            set { Set(ref conceptWarning, value, nameof(ConceptWarning)); }
        }

        public bool VariantWarning
        {
            get { return variantWarning; }
            protected set { Set(ref variantWarning, value, nameof(VariantWarning)); }
        }

        
        public bool IsConceptDefault 
        {
            get { return isConceptDefault; }
            set { Set(ref isConceptDefault, value, nameof(IsConceptDefault)); } 
        }

        public bool IsVariantDefault
        {
            get { return isVariantDefault; }
            set { Set(ref isVariantDefault, value, nameof(IsVariantDefault)); }
        }

        public double? Loaded
        {
            // Parsed with the invariant culture, so "0.5" reads as 0.5 on every locale. An empty
            // value gives null, and text that is not a number makes double.Parse throw.
            get { return string.IsNullOrEmpty(entry.Loaded) ? (double?) null : double.Parse(entry.Loaded, CultureInfo.InvariantCulture); }
        }

        public virtual double? Available
        {
            get { return string.IsNullOrEmpty(entry.Available) ? (double?) null : double.Parse(entry.Available, CultureInfo.InvariantCulture); }
        }

        public ProgressState LoadedState
        {
            get { return loadedState; }
            private set { Set(ref loadedState, value, nameof(LoadedState)); }
        }

        public virtual ProgressState AvailableState
        {
            get { return availableState; }
            private set { Set(ref availableState, value, nameof(AvailableState)); }
        }

        public string LoadedErrors
        {
            get { return entry.LoadedErrors; }
        }

        public virtual string AvailableErrors
        {
            get { return entry.AvailableErrors; }
        }

        public virtual PlayoutState PlayoutState
        {
            get
            {
                return PlayoutState.Unavailable;
            }
        }

        public bool IsEditable
        {
            // An entry can be edited only while it is selected and the playlist is writable.
            get { return IsSelected && !Playlist.IsReadOnly; }
        }

        public bool IsInEditMode
        {
            get { return isInEditMode; }
            set { Set(ref isInEditMode, value, nameof(IsInEditMode)); }
        }

        public bool IsSelected
        {
            // Selection is held by the playlist, not by this entry, so the getter asks the
            // playlist every time.
            get { return Playlist.IsSelected(this); }
            set
            {
                // Assigning the current state does nothing and raises no notification.
                if (value == IsSelected)
                {
                    return;
                }
                if (value)
                {
                    // Selecting makes this entry the last and the current selected item. A
                    // remembered selection from a delete is dropped, together with the deleted
                    // path, when it points to a different entry.
                    WasSelected = false;
                    Playlist.LastSelectedItem = this;
                    Playlist.CurrentSelectedEntry = this;

                    if (Playlist.SelectedEntryThatWasSelectedOnDelete != null && this != Playlist.SelectedEntryThatWasSelectedOnDelete)
                    {
                        Playlist.SelectedEntryThatWasSelectedOnDelete = null;
                        Playlist.SelectedPathThatWasDeleted = null;
                    }
                    FirePropertyChanged(nameof(IsSelected));
                }
                else
                {
                    // Deselecting removes the entry from the playlist's selection before
                    // notifying.
                    Playlist.RemoveSelectedItem(this);
                    FirePropertyChanged(nameof(IsSelected));
                }
            }
        }

        public bool CanBeFocused
        {
            get { return Parent != null; }
        }

        public bool WantFocus { get; set; }

        public virtual bool IsExpandable
        {
            get { return false; }
        }

        public virtual bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                // Expanding also expands the parent, whose own setter does the same, so every
                // ancestor up to the top ends up expanded. Collapsing leaves the ancestors
                // untouched.
                if (value && HasParent)
                {
                    Parent.IsExpanded = true;
                }
                Set(ref isExpanded, value, nameof(IsExpanded));
            }
        }

        public bool HasCollapsedAncestor
        {
            get
            {
                // Walks up while ancestors are expanded and stops at the first collapsed one or at
                // the topmost ancestor, then reports whether that node is collapsed. For example,
                // an expanded parent under a collapsed top group gives true. The entry must have a
                // parent.
                var current = Parent;
                while (current.HasParent && current.IsExpanded)
                {
                    current = current.Parent;
                }
                return !current.IsExpanded;
            }
        }

        public bool HasSelectedAncestor
        {
            get
            {
                // Walks up from the parent until it finds a selected ancestor or reaches the
                // topmost one, so the topmost ancestor is checked too. The entry must have a
                // parent.
                var current = Parent;
                while (current.HasParent && !current.IsSelected)
                {
                    current = current.Parent;
                }
                return current.IsSelected;
            }
        }

        public virtual string MediaId
        {
            get { return entry.MediaId; }
            set
            {
                entry.MediaId = value;
            }
        }

        public virtual string CommandType
        {
            get { return string.Empty; }
            set { }
        }

        public virtual string Error
        {
            get { return string.Empty; }
        }

        public virtual string TimelineError
        {
            get { return entry.TimelineError; }
            set { entry.TimelineError = value; }
        }

        public bool HasTimelineError
        {
            get { return !string.IsNullOrEmpty(TimelineError); }
        }

        public virtual string EventId
        {
            get { return string.Empty; }
            set { }
        }

        public virtual bool Locked
        {
            get { return false; }
            set { }
        }

        public virtual bool Marked
        {
            get { return false; }
            set { }
        }

        public virtual string Errors
        {
            get { return entry.Errors; }
            set { }
        }

        public virtual string SourcePage
        {
            get { return string.Empty; }
            set { }
        }

        public virtual string CollectionPath
        {
            get { return "element_collection"; }
        }

        public int TakeCount
        {
            get
            {
                int result;
                // A missing or non-numeric take count counts as 0, which PlayingStatus treats as
                // never played.
                return int.TryParse(Model.TakeCount, out result) ? result : 0;
            }
        }

        public virtual bool CurrentRunningCursor
        {
            get { return currentRunningCursor; }
            set
            {
                // PlayingStatus depends on this flag, and the parent's status is re-read as well,
                // so both are notified.
                Set(ref currentRunningCursor, value, nameof(CurrentRunningCursor));
                FirePropertyChanged(nameof(PlayingStatus));
                if (Parent != null)
                {
                    Parent.FirePropertyChanged(nameof(PlayingStatus));
                }
            }
        }

        public virtual PlayingState PlayingStatus
        {
            get
            {
                // Only time-trigger playlists report a playing state; all other playout types are
                // always Idle. The checks run in priority order: a timeline error on this entry or
                // its parent, then running, then status "pre", then "prequeue", then a take count
                // above zero.
                if (Playlist.PlayoutType == PlayoutTypes.TimeTrigger)
                {
                    if (HasTimelineError || Parent.HasTimelineError)
                    {
                        return PlayingState.NotScheduled;
                    }
                    if (CurrentRunningCursor)
                    {
                        return PlayingState.Playing;
                    }
                    if (Status == "pre")
                    {
                        return PlayingState.PreQueue;
                    }
                    if (Status == "prequeue")
                    {
                        return PlayingState.Scheduled;
                    }
                    if (TakeCount > 0)
                    {
                        return PlayingState.Played;
                    }
                }
                return PlayingState.Idle;
            }
        }

        public string Status
        {
            get { return entry.Status; }
        }

        public string AtomUri { get; set; }

        public virtual bool PreviewEnabled
        {
            get { return true; }
        }

        public string PlayoutChannel
        {
            get
            {
                var result = Channel;

                // PROGRAM resolves through the current profile: videos and video composites use
                // its video program channel, and everything else uses its Viz program channel. A
                // bracketed default such as "[A]" becomes "A".
                if (result == Playlist.PROGRAM)
                {
                    return !IsVideo && !IsVideoComposite
                        ? Playlist.CurrentProfile.VizProgram
                        : Playlist.CurrentProfile.VideoProgram;
                }
                else if (IsChannelDefault)
                {
                    return result.Trim('[', ']');
                }
                else
                {
                    return result;
                }
            }
        }

        /// <summary>
        /// Exposes the wrapped data model.
        /// </summary>
        public IPlaylistModelEntry Model
        {
            get
            {
                return entry;
            }
        }

        /// <summary>
        /// Returns true if the WasSelected flag was set. The flag is reset when it has been read once. This function is used by the
        /// view code to select previously selected page after a playlist takes.
        /// </summary>
        public bool WasSelected
        {
            get
            {
                if (wasSelected)
                {
                    wasSelected = false;
                    return true;
                }
                return false;
            }
            set { wasSelected = value; }
        }

        /// <summary>
        /// Set at the end of ResolvePlayoutContextCore. Until then, LoadThumbnail refuses to load
        /// thumbnails for non-image elements.
        /// </summary>
        public bool HasResolvedPlayoutContext { get; protected set; }

        internal string AtomThumbnailUri { get; set; }

        /// <summary>
        /// -1 until SetTraversalIndex runs. While it is 0 or more, Index returns it directly, so it
        /// reflects the child order at the moment it was assigned.
        /// </summary>
        internal int TraversalIndex { get; set; }

        internal virtual ObservableDictionary<string, string> DefaultVariables
        {
            get { return null; }
        }

        internal virtual int SubtreeSize
        {
            get { return 0; }
        } // sum of Children[].Count

        internal virtual int VisualSubtreeSize
        {
            get { return 0; }
        } // sum of Children[].Count for visible entries only

        internal virtual bool IsHiddenSectionHeader
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// True only while ResolvePlayoutContextCore assigns Concept and Variant.
        /// </summary>
        protected bool PreventWriteBack { get; set; }

        public virtual string this[string propertyName]
        {
            get
            {
                // Only "Timecode" is validated; every other property reports no error. The
                // timecode must parse at the playlist frame rate and lie strictly inside the
                // parent's duration. For example, with a parent duration of 0:10, a child at 0:10
                // is rejected and one at 0:09 passes.
                if (propertyName == "Timecode")
                {
                    TimeCode timeCode;
                    TimeCode.TryParse(Timecode, out timeCode, Playlist.FrameRate);
                    TimeCode parentDuration;
                    TimeCode.TryParse(Parent.Duration, out parentDuration, Playlist.FrameRate);
                    if (ReferenceEquals(timeCode, null))
                    {
                        return "Invalid input format.";
                    }
                    // A parent without a parsable, non-zero duration sets no limit, so any
                    // parsable timecode is accepted.
                    if (ReferenceEquals(parentDuration, null) || !parentDuration.HasDuration)
                    {
                        return null;
                    }
                    if (timeCode.Equals(parentDuration) || timeCode > parentDuration)
                    {
                        return "Timecode of child must be within the duration of its parent.";
                    }
                    return null;
                }
                return null;
            }
        }

        public static Func<PlaylistEntry, string> GetSortKeyAccessor(string property)
        {
            // Builds the shared map on first use.
            FillKeyAccessorMap();

            Func<PlaylistEntry, string> keyAccessor;
            keyAccessorMap.TryGetValue(property, out keyAccessor);
            if (keyAccessor != null)
                return keyAccessor;

            // Unknown column names still sort, by Name, and log a warning instead of failing.
            AppLog.Warning($"Someone is trying to access an unknown property on PlaylistEntry: {property}. This property is not found in the KeyAccessorMap. Using Name instead.");
            return k => k.Name;
        }

        public static bool AllowedToMove(IDraggableObject source, Where insertionPoint, PlaylistEntry target)
        {
            // An entry cannot be dropped on itself or into its own subtree.
            if (source == target || source.IsAncestorOf(target))
            {
                return false;
            }
            // Groups placed directly inside a section cannot be moved.
            if (source is PlaylistGroup && (((PlaylistGroup) source).Parent is PlaylistSection))
            {
                return false;
            }
            // These three checks refuse drops that would leave the source where it already is:
            // just before the target it already precedes, at the end of the group it already ends,
            // or just after the target it already follows.
            if (insertionPoint == Where.Before && target.PreviousSibling == source)
            {
                return false;
            }
            if (insertionPoint == Where.AtEnd && source == target.LastChild)
            {
                return false;
            }
            if (insertionPoint == Where.After && target.NextSibling == source)
            {
                return false;
            }

            // For AtStart and AtEnd, and for top-level targets, the playlist's sorting decides.
            // For Before and After inside a group, the sorting of the collection that holds the
            // target decides.
            bool explicitInsertionTypeSpecified = insertionPoint == Where.AtEnd || insertionPoint == Where.AtStart;

            var sorting = explicitInsertionTypeSpecified || target.Parent == null ? target.Playlist.Sorting : target.Parent.Elements.Sorting;

            // From here on the source must be a PlaylistEntry, since the cast is not checked.
            PlaylistEntry src = (PlaylistEntry)source;
            // When the destination is sorted, moving within the same container cannot change the
            // order, so it is refused. For AtStart and AtEnd, that means the source is already a
            // child of the target; otherwise, the source is a sibling of the target.
            if (sorting.Order != SortOrder.Unordered)
            {
                if (explicitInsertionTypeSpecified ? src.Parent == target : source.IsSiblingOf(target))
                {
                    return false;
                }
            }

            // Video composite groups accept only elements. This is checked both when dropping next
            // to one of their children and when dropping into the group at its start or end.
            if (target.Parent is PlaylistVideoCompositeGroup && !src.IsElement)
            {
                return false;
            }

            var compositeGroup = target as PlaylistVideoCompositeGroup;
            if (compositeGroup != null)
            {
                if (insertionPoint == Where.AtStart || insertionPoint == Where.AtEnd)
                {
                    if (!src.IsElement)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static bool AllowedToMove(string sourcePath, Where insertionPoint, PlaylistEntry target)
        {
            // Path-based variant. It refuses targets whose path equals the source path or starts
            // with it; for example, source "/a/b" refuses target "/a/b/c".
            return !(target.Path.Equals(sourcePath) || target.Path.StartsWith(sourcePath));
        }

        public static bool AllowedToCopy(IDraggableObject source, Where insertionPoint, PlaylistEntry target)
        {
            // Unlike a move, a copy may be dropped on the source itself, but never inside the
            // source's subtree.
            if (source.IsAncestorOf(target))
            {
                return false;
            }
            // Within a sorted container, a copy placed on itself or beside a sibling is refused,
            // because the copy would just be sorted into place.
            if (((target.Parent == null ? target.Playlist.Sorting : target.Parent.Elements.Sorting).Order != SortOrder.Unordered))
            {
                if (target == source || source.IsSiblingOf(target))
                {
                    return false;
                }
            }

            // A group cannot be copied into its own start or end.
            if (source == target && (source is PlaylistGroup))
            {
                if (insertionPoint == Where.AtStart || insertionPoint == Where.AtEnd)
                {
                    return false;
                }
            }

            PlaylistEntry src = (PlaylistEntry) source;

            if (target.Parent is PlaylistVideoCompositeGroup && !src.IsElement)
            {
                return false;
            }

            var compositeGroup = target as PlaylistVideoCompositeGroup;
            if (compositeGroup != null)
            {
                if (insertionPoint == Where.AtStart || insertionPoint == Where.AtEnd)
                {
                    if (!src.IsElement)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static bool AllowedToCopy(string sourcePath, Where insertionPoint, PlaylistEntry target)
        {
            string targetPath = target.Path;
            // A copy on its own path is allowed only before or after itself, which places a
            // duplicate next to it. Any path below the source is refused.
            if (targetPath.Equals(sourcePath))
            {
                if (insertionPoint == Where.AtEnd || insertionPoint == Where.AtStart)
                {
                    return false;
                }
            }
            else if (targetPath.StartsWith(sourcePath))
            {
                return false;
            }

            return true; 
        }

        /// <summary>
        /// Changes the duration attribute of a page element. This attribute is set when taking a page
        /// </summary>
        /// <param name="time">The new duration time</param>
        public void SetTakeDuration(string time)
        {
            // A null time converts to 0, and a plain number is stored again with the invariant
            // culture.
            try
            {
                // Ex: "0.45616"
                entry.TakeDuration = Convert.ToDouble(time, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Ex: "0:12.25"
                TimeCode duration;
                // Text that is not a number is read as a timecode at a fixed 25 frames per second.
                // Its length is stored in seconds with at most three decimals, so 12.5 seconds
                // becomes "12.5" and zero becomes empty text under the "#.###" pattern. If the
                // timecode cannot be parsed either, TakeDuration keeps its old value.
                if (TimeCode.TryParse(time, out duration, 25 /* PAL */))
                {
                    entry.TakeDuration = duration.ToTimeSpan().TotalSeconds.ToString("#.###", CultureInfo.InvariantCulture);
                }
            }
        }

        public bool IsAncestorOf(object playlistEntry)
        {
            // Recurses up the target's parent chain. Non-entries and entries without a parent are
            // never descendants, so the result is false for them.
            var x = playlistEntry as PlaylistEntry;
            if (x == null || x.Parent == null)
            {
                return false;
            }
            return this == x.Parent || IsAncestorOf(x.Parent);
        }

        public bool IsSiblingOf(object playlistEntry)
        {
            // Siblings share the same Parent reference, so two top-level entries whose Parent is
            // null also count as siblings. An entry is never its own sibling.
            var x = playlistEntry as PlaylistEntry;
            if (x == null || x == this)
            {
                return false;
            }
            return x.Parent == Parent;
        }

        public virtual void Dispose()
        {
            // Undoes the constructor's model and master template subscriptions and disposes the
            // external data provider.
            entry.PropertyChanged -= PlaylistEntry_PropertyChanged;

            var masterTemplateModel = GetMasterTemplateModel();

            if (masterTemplateModel != null)
            {
                masterTemplateModel.SceneInfoAdded -= MasterTemplateOnSceneInfoAdded;
            }

            if (ExternalDataProvider != null)
            {
                ExternalDataProvider.Dispose();
            }
        }

        public ITreeNode GetNextTreeNode(bool wrap)
        {
            return GetNextTreeNode(wrap, false, false);
        }

        public ITreeNode GetNextTreeNode(bool wrap, bool treatRunnableGroupsAsElements, bool allowHidden = false)
        {
            // Keeps stepping while the candidate is hidden, unless allowHidden is set. If the walk
            // comes back around to this entry, it returns this entry even when it is hidden, so a
            // playlist with nothing visible cannot loop forever.
            var next = InternalGetNextTreeNode(wrap, treatRunnableGroupsAsElements);
            while (allowHidden == false && next != null && !next.IsVisible)
            {
                if (next == this)
                {
                    return next;
                }
                next = ((PlaylistEntry)next).InternalGetNextTreeNode(wrap, treatRunnableGroupsAsElements);
            }
            return next;
        }

        public ITreeNode GetPreviousTreeNode(bool wrap)
        {
            return GetPreviousTreeNode(wrap, false, false);
        }

        public ITreeNode GetPreviousTreeNode(bool wrap, bool treatRunnableGroupsAsElements, bool allowHidden = false)
        {
            // Mirrors GetNextTreeNode in the backward direction, with the same stop at this entry.
            var prev = InternalGetPreviousTreeNode(wrap, treatRunnableGroupsAsElements);
            while (allowHidden == false && prev != null && !prev.IsVisible)
            {
                if (prev == this)
                {
                    return prev;
                }
                prev = ((PlaylistEntry)prev).InternalGetPreviousTreeNode(wrap, treatRunnableGroupsAsElements);
            }
            return prev;
        }

        public ITreeNode GetLastTreeNode()
        {
            return GetLastTreeNode(treatRunnableGroupsAsElements: false);
        }

        public ITreeNode GetLastTreeNode(bool treatRunnableGroupsAsElements)
        {
            // Repeatedly descends into the last child and returns the first one that is not a
            // group, or that is a runnable group when treatRunnableGroupsAsElements is set. If the
            // descent ends at an empty group, that group is returned; entries without children
            // return themselves.
            PlaylistEntry entry = this;
            if (entry.Elements != null)
            {
                while (entry.Elements.Count > 0)
                {
                    entry = entry.Elements[entry.Elements.Count - 1];
                    if (!(entry is PlaylistGroup) || (treatRunnableGroupsAsElements && ((PlaylistGroup)entry).IsRunnable))
                    {
                        return entry;
                    }
                }
            }
            return entry;
        }

        public override string ToString()
        {
            return Name + " - " + Description;
        }

        public virtual string ResolveScenePath()
        {
            return string.Empty;
        }

        public void ReloadThumbnail()
        {
            // Setting the flag and notifying makes bound views re-read Thumbnail, whose getter
            // calls LoadThumbnail with reload requested.
            forceThumbnailReload = true;
            FirePropertyChanged("Thumbnail");
        }

        public virtual IDictionary<string, string> GetPlayoutContext()
        {
            return new Dictionary<string, string>();
        }

        public virtual bool SupportsScheduleCommand(string command)
        {
            return Model.SupportsScheduleCommand(command);
        }

        public virtual void GenerateDescription()
        {
        }

        internal virtual void ResolvePlayoutContext()
        {
        }

        internal void SetTraversalIndex()
        {
            // Numbers children 0, 1, 2 within each container, recursing into nested ones, so
            // indices restart at 0 in every group. The node it is called on must have Elements.
            var index = 0;
            foreach (var child in Elements)
            {
                child.TraversalIndex = index++;

                if (child.Elements != null)
                {
                    child.SetTraversalIndex();
                }
            }
        }

        internal string ToVdomRepresentation()
        {
            // Looks up the listener-tree dispatcher registered for this entry's Path. When none is
            // found, it logs an error and returns empty text.
            ElementDispatcher dispatcher = playlistVm.PlaylistModel.MseConnection.ListenerTree.GetDispatcherAt(Path);

            if (dispatcher == null)
            {
                Selroto.Utilities.Logging.AppLog.Error("The dispatcher returned from GetDispatcherAt in the PlaylistEntry.ToVdomRepresentation is null. This means it is collected, and this hould not happen, as the PlaylistEntry is alive.");
            }
            return dispatcher != null ? dispatcher.ToXml(): string.Empty;
        }

        internal virtual void UpdateChannels()
        {
        }

        internal virtual void OnPageRenameIsRestrictedChanged()
        {
            FirePropertyChanged(nameof(CanModifyPageProperty));
        }

        internal virtual MasterTemplateModel GetMasterTemplateModel()
        {
            // Reference entries report the master template of the element they point to, and
            // entries without an element model report null.
            var elementModel = GetElementModel();
            return elementModel == null ? null : elementModel.MasterTemplate;
        }

        internal void ClearThumbnail()
        {
            weakThumbnail.Target = null;
        }

        internal void ResolveTransition()
        {
            // The flag is raised around the assignments so SelectedTransition does not write them
            // back. If the playlist has no transitions, the current selection stays as it is.
            internalEvent = true;
            if (Playlist.PlaylistTransitions != null)
            {
                if (!string.IsNullOrEmpty(Model.EffectPath))
                {
                    // A model EffectPath that matches no known video transition selects null. With
                    // no EffectPath, the playlist's default for entries is selected.
                    SelectedTransition = Playlist.PlaylistTransitions.VideoTransitions.FirstOrDefault(e => e.Path == Model.EffectPath);
                }
                else
                {
                    SelectedTransition = Playlist.PlaylistTransitions.SelectedDefaultForEntries;
                }
            }
            internalEvent = false;
            // Effect is derived from the same settings, so it is refreshed after every resolution.
            FirePropertyChanged(nameof(Effect));
        }

        internal void DirectSetIsExpanded(bool value)
        {
            // Changes the flag without notifying and without expanding ancestors, unlike the
            // IsExpanded setter.
            isExpanded = value;
        }

        internal virtual ObservableCollection<string> GetVariants(string layer)
        {
            return null;
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1024:UsePropertiesWhereAppropriate",
            Justification = "The operation might throw, so a function is required. Converting it to a property makes no sense.")]
        internal virtual string GetVariant(string layer)
        {
            return string.Empty;
        }

        internal virtual void SetVariant(string layer, string tlVariant)
        {
        }

        internal ElementModel GetElementModel()
        {
            // A reference entry yields the element it points to, an element model yields itself,
            // and any other model yields null.
            var refModel = entry as PlaylistRefModel;
            if (refModel != null) return refModel.Element;

            return entry as ElementModel;
        }

        internal void IsLastElementOnVizPreviewChannelChanged()
        {
            FirePropertyChanged(nameof(IsLastElementOnVizPreviewChannel));
        }

        internal virtual void ChangeVisibility(bool becomesVisible)
        {
            // Hidden section headers do not notify, since their IsVisible reads false regardless.
            isVisible = becomesVisible;
            if (!IsHiddenSectionHeader)
            {
                FirePropertyChanged("IsVisible");
            }

            // Hiding an entry also deselects it, so selection never rests on an invisible row.
            if (!becomesVisible && Playlist != null && IsSelected)
            {
                IsSelected = false;
            }
        }

        protected void ResolvePlayoutContextCore(ElementModel elementModel, PlaylistRefModel entryRef = null)
        {
            // Does nothing without an element model, a master template or a playlist. In that case
            // HasResolvedPlayoutContext is not set, and thumbnails for such elements stay blocked.
            if (elementModel == null || elementModel.MasterTemplate == null || Playlist == null)
            {
                return;
            }
            PreventWriteBack = true;

            var refContext =
                entryRef != null
                    ? entryRef.RefContext
                    : null;

            // Use the show context on the playlist
            var showContext = 
                (Playlist.ShowPlaylist != null && !string.IsNullOrEmpty(Playlist.ShowPlaylist.Concept)) 
                    ? new Dictionary<string, string> { { "concept", Playlist.ShowPlaylist.Concept } }
                    : null;           

            var playlistContext = new Dictionary<string, string> { { "concept", Playlist.Concept } };

            // The concept is looked up in order: the reference's own context, the playlist, the
            // show playlist, then the element's default variables.
            var resolvedConcept =
                ResolveContextVariable(
                    "concept",
                    refContext,
                    playlistContext,
                    showContext,
                    elementModel.DefaultVariables);

            // With more than one concept available, an empty or unknown result is replaced by the
            // entry at index 1.
            if (Concepts.Count > 1)
            {
                if (string.IsNullOrEmpty(resolvedConcept) || !Concepts.Contains(resolvedConcept))
                {
                    resolvedConcept = Concepts[1];
                }
            }
            Concept = resolvedConcept;

            bool conceptWarning, conceptIsDefault;
            // The warning compares the result with the playlist's concept, after checking the
            // reference context. The default flag is set whenever the reference context does not
            // already hold exactly this concept.
            CheckContextValidity(
                "concept",
                resolvedConcept,
                refContext,
                playlistContext, out conceptWarning, out conceptIsDefault);
            ConceptWarning = conceptWarning;
            IsConceptDefault = conceptIsDefault;

            // Variants depend on the concept, so the concept has to be resolved first.
            Variants = elementModel.MasterTemplate.GetVariants(Concept);

            // Resolved through the same layers, but only values present in Variants are accepted
            // at each layer except the element defaults.
            var resolvedVariant =
                ResolveContextVariable(
                    "variant",
                    refContext,
                    playlistContext,
                    showContext,
                    elementModel.DefaultVariables,
                    Variants);
            // The same index-1 fallback applies to the variant when more than one variant exists.
            if (Variants.Count > 1)
            {
                if (string.IsNullOrEmpty(resolvedVariant) || !Variants.Contains(resolvedVariant))
                {
                    resolvedVariant = Variants[1];
                }
            }
            Variant = resolvedVariant;

            bool variantWarning, variantIsDefault;
            // Unlike the concept check, the variant warning compares against the reference context
            // when there is one, and otherwise against the element's default variables.
            CheckContextValidity(
                "variant",
                resolvedVariant,
                refContext,
                refContext ?? elementModel.DefaultVariables, out variantWarning, out variantIsDefault);
            VariantWarning = variantWarning;

            var playlistElement = this as PlaylistElement;

            // For non-PilotData elements it is needed to set the isVariantDefault to false, otherwise when the
            // Variants list gets repopulates via a refresh from MAM, the isVariantDefault = true triggers the
            // WriteBackContext to correct the variant value in the playlist to the new default on the server.
            // This leads to a MAM Refresh loose the edited content as the new default will be sent in playlist
            // and instances of this playlist is refreshed.
            if (playlistElement != null && playlistElement.IsPilotDataElement == false)
                IsVariantDefault = false;
            else
                IsVariantDefault = variantIsDefault;

            HasResolvedPlayoutContext = true;

            // The correct thumbnail depends on the resolved concept and variant, and LoadThumbnail
            // waits for HasResolvedPlayoutContext, so the load is triggered here.
            ReloadThumbnail();

            PreventWriteBack = false;
        }

        protected void SetCursorStates(PlaylistEntry entryVm)
        {
            // Without a profile there are no cursor paths to compare. This method only ever sets
            // flags to true and never clears them.
            if (entryVm.Playlist.CurrentProfile == null)
            {
                return;
            }
            if (entryVm.Path == entryVm.Playlist.CurrentProfile.Model.NextCursor)
            {
                entryVm.NextCursor = true;
            }

            if (entryVm.Path == entryVm.Playlist.CurrentProfile.Model.CurrentCursor)
            {
                entryVm.CurrentCursor = true;
            }

            if (entryVm.Path == entryVm.Playlist.CurrentProfile.Model.ExternalCursor)
            {
                entryVm.ExternalCursor = true;
            }

            // The last taken entry is not flagged directly. The playlist model is asked to update
            // the "CurrentRunningCursor" cursor for this path.
            if (entryVm.Path == entryVm.Playlist.PlaylistModel.LastTaken)
            {
                playlistVm.PlaylistModel.UpdateCursor(entryVm.Path, "CurrentRunningCursor");
            }
        }

        protected void SceneInfoUpdated()
        {
            // New scene information can change the thumbnail, the transition logic, the
            // description and the layer, so all four are refreshed.
            ReloadThumbnail();
            FirePropertyChanged(nameof(HasTransitionLogic));
            FirePropertyChanged(nameof(Description));
            FirePropertyChanged(nameof(VizLayer));
        }

        private static string ResolveContextVariable(
            string variableName,
            IDictionary<string, string> refContext,
            IDictionary<string, string> playlistContext,
            IDictionary<string, string> showContext,
            IDictionary<string, string> defaultContext,
            ICollection<string> legalValues = null)
        {
            // Each layer is used only if it gives a non-empty value that passes the optional
            // legalValues check. For example, if the reference holds an illegal "A" and the
            // playlist holds a legal "B", the result is "B". The element defaults are taken
            // without the legal-values check, and a final null becomes empty text.
            string result = null;

            if (refContext != null)
            {
                refContext.TryGetValue(variableName, out result);
            }

            if (string.IsNullOrEmpty(result) || (legalValues != null && ! legalValues.Contains(result)) )
            {
                playlistContext.TryGetValue(variableName, out result);

                if (string.IsNullOrEmpty(result) || (legalValues != null && ! legalValues.Contains(result)))
                {
                    result = string.Empty;

                    if (showContext != null)
                    {
                        showContext.TryGetValue(variableName, out result);
                    }

                    if (string.IsNullOrEmpty(result) || (legalValues != null && !legalValues.Contains(result)))
                    {
                        defaultContext.TryGetValue(variableName, out result);
                    }
                }
            }
            return result ?? string.Empty;
        }

        private static void CheckContextValidity(
            string key, string value,
            IDictionary<string, string> refContext,
            IDictionary<string, string> fallbackContext,
            out bool warning,
            out bool isDefault)
        {
            // If the reference context holds exactly this value, there is no warning and it is not
            // a default. Otherwise it is a default, and it gets a warning when the fallback holds
            // a different non-empty value. For example, with no reference, a playlist concept "X"
            // and a resolved "Y", both flags end up true.
            warning = false;
            isDefault = false;

            string originalValue;
            if (refContext != null && refContext.TryGetValue(key, out originalValue))
            {
                if (originalValue.Equals(value))
                {
                    return;
                }
            }
            if (fallbackContext != null && fallbackContext.TryGetValue(key, out originalValue))
            {
                warning = !string.IsNullOrEmpty(originalValue) && !value.Equals(originalValue);
            }

            isDefault = true;
        }

        private static ProgressState GetProgressState(double? p, string errors)
        {
            // When errors are present, any progress above 0 means Error. Zero, negative or null
            // progress means ErrorOnInit.
            if (!string.IsNullOrEmpty(errors))
            {
                return p > 0 ? ProgressState.Error : ProgressState.ErrorOnInit;
            }
            // Without errors: 1 or more is Finished, above 0 is Loading, exactly 0 is Pending, and
            // null or negative is Unknown, since comparisons with a null double? are false.
            if (p >= 1)
            {
                return ProgressState.Finished;
            }
            if (p > 0)
            {
                return ProgressState.Loading;
            }
            if (p == 0)
            {
                return ProgressState.Pending;
            }
            return ProgressState.Unknown;
        }

        private static void FillKeyAccessorMap()
        {
            // Filled only once; later calls return immediately.
            if (keyAccessorMap != null)
                return;
            keyAccessorMap = new Dictionary<string, Func<PlaylistEntry, string>>();

            keyAccessorMap[VisualConsts.Description] = k => k.Description;
            keyAccessorMap[VisualConsts.TemplateName] = k => k.TemplateName;
            keyAccessorMap[VisualConsts.TemplateDescription] = k => k.TemplateDescription;
            keyAccessorMap[VisualConsts.Page] = k => k.Page;
            // The Layer column sorts by Layer for entries with transition logic, and by the
            // VizLayer value's text for all others.
            keyAccessorMap[VisualConsts.Layer] = k => k.HasTransitionLogic ? k.Layer : k.VizLayer.ToString();
            keyAccessorMap["Channel"] = k => k.Channel;
            keyAccessorMap["Concept"] = k => k.Concept;
            keyAccessorMap["Variant"] = k => k.Variant;
            keyAccessorMap["Category"] = k => k.Category;
            keyAccessorMap["SubCategory"] = k => k.SubCategory;
            keyAccessorMap["Available"] = k => k.AvailableState.ToString();
            keyAccessorMap["Loaded"] = k => k.LoadedState.ToString();
            keyAccessorMap["TypeDescription"] = k => k.TypeDescription;
            keyAccessorMap[VisualConsts.Duration] = k => k.Duration;
            keyAccessorMap["TimeCode"] = k => k.Timecode;
            keyAccessorMap["MarkIn"] = k => k.MarkIn;
            keyAccessorMap["MarkOut"] = k => k.MarkOut;
            keyAccessorMap[VisualConsts.BeginTime] = k => k.BeginTime;
            keyAccessorMap[VisualConsts.EndTime] = k => k.EndTime;
            keyAccessorMap[VisualConsts.Effect] = k => k.Effect;
            keyAccessorMap["StoryNum"] = k => k.StoryNum;
            keyAccessorMap[VisualConsts.Instance] = k => k.Instance;
            keyAccessorMap[VisualConsts.PageStatus] = k => k.PageStatus;
            keyAccessorMap[VisualConsts.Modified] = k => k.Modified;
            keyAccessorMap[VisualConsts.ObjAir] = k => k.ObjAir.ToString();
            keyAccessorMap[VisualConsts.MediaId] = k => k.MediaId;
            keyAccessorMap[VisualConsts.EventId] = k => k.EventId;
            keyAccessorMap["CommandType"] = k => k.CommandType;
            keyAccessorMap["Error"] = k => k.Error;
            keyAccessorMap["Locked"] = k => k.Locked.ToString();
            keyAccessorMap["Marked"] = k => k.Marked.ToString();
            keyAccessorMap[VisualConsts.Name] = k => k.Name;

            keyAccessorMap["Keywords"] = k => k.Keywords;
            keyAccessorMap["SourcePage"] = k => k.SourcePage;
        }

        private ITreeNode InternalGetNextTreeNode(bool wrap, bool treatRunnableGroupsAsElements)
        {
            // Walks the tree in depth-first pre-order. A group with children steps into its first
            // child, unless runnable groups are treated as single elements. Otherwise it moves to
            // the next sibling, then to the next sibling of the nearest ancestor that has one.
            if (this is PlaylistGroup && Elements.Count > 0)
            {
                if (!treatRunnableGroupsAsElements || !((PlaylistGroup) this).IsRunnable)
                {
                    return Elements[0];
                }
            }
            if (NextSibling != null)
            {
                return NextSibling;
            }
            // The climb stops below the topmost ancestor, so the top-level container's own
            // siblings are never returned.
            for (var current = Parent; current.HasParent; current = current.Parent)
            {
                if (current.NextSibling != null)
                {
                    return current.NextSibling;
                }
            }
            // After the last node, wrapping restarts at the first top-level element. Without wrap,
            // the result is null.
            if (wrap && playlistVm.Elements.Count > 0)
            {
                return playlistVm.Elements[0];
            }
            return null;
        }

        private ITreeNode InternalGetPreviousTreeNode(bool wrap, bool treatRunnableGroupsAsElements)
        {
            // A leaf, or a runnable group treated as an element, is returned directly. A group
            // steps to its deepest last node, which is the node just before this one in pre-order.
            if (PreviousSibling != null)
            {
                if (!(PreviousSibling is PlaylistGroup) || (treatRunnableGroupsAsElements && ((PlaylistGroup) PreviousSibling).IsRunnable))
                {
                    return PreviousSibling;
                }
                return ((PlaylistEntry) PreviousSibling).GetLastTreeNode(treatRunnableGroupsAsElements);
            }
            // The first child steps back to its parent, unless that parent is the top container.
            // At the top, wrapping continues from the last node of the whole playlist, and without
            // wrap the result is null.
            if (HasParent)
            {
                if (Parent.HasParent)
                {
                    return Parent;
                }
                return wrap ? playlistVm.InvisibleRoot.GetLastTreeNode(treatRunnableGroupsAsElements) : null;
            }
            return null;
        }

        private void PlaylistEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The local variable is the model that raised the event; it hides the field of the
            // same name.
            var entry = (IPlaylistModelEntry)sender;

            switch (e.PropertyName)
            {
                case "ExternalDataPayload":
                    HookOrUnhookElementExternalDataPayload();
                    FirePropertyChanged(nameof(ExternalData));
                    break;
                case "Type":
                    FirePropertyChanged("IsImage");
                    break;
                case "ThumbnailData":
                case "ThumbnailUri":
                    ReloadThumbnail();
                    break;
                case "Channel":
                    FirePropertyChanged("Channel");
                    FirePropertyChanged("ChannelWarning");
                    FirePropertyChanged("CompositeChannelState");
                    break;
                case "ChannelStatus":
                case "ChannelOverride":
                    FirePropertyChanged("CompositeChannelState");
                    break;
                case "VizLayer":
                case "DefaultVizLayer":
                case "IsVizLayerDefault":
                    FirePropertyChanged("VizLayer");
                    FirePropertyChanged("DefaultVizLayer");
                    FirePropertyChanged("IsVizLayerDefault");
                    break;
                case "NextCursorTrue":
                case "NextCursorFalse":
                case "CurrentCursorTrue":
                case "CurrentCursorFalse":
                case "CurrentHostCursorTrue":
                case "CurrentHostCursorFalse":
                case "ExternalCursorTrue":
                case "ExternalCursorFalse":
                case "ActiveCursorTrue":
                case "ActiveCursorFalse":
                case "GloballyLastCuedCursorTrue":
                case "GloballyLastCuedCursorFalse":
                case "GloballyLastReadCursorTrue":
                case "GloballyLastReadCursorFalse":
                case "GloballyLastTakenCursorTrue":
                case "GloballyLastTakenCursorFalse":
                case "CurrentRunningCursorTrue":
                case "CurrentRunningCursorFalse":
                    // Names such as "CurrentCursorFalse" carry both the property name and the new
                    // value.
                    SetCursorProperty(e.PropertyName);
                    break;
                case "Loaded":
                case "LoadedErrors":
                    // The state is recomputed from the latest value and errors, and the raw
                    // property is re-announced so bound progress values update.
                    LoadedState = GetProgressState(Loaded, entry.LoadedErrors);
                    FirePropertyChanged(e.PropertyName);
                    break;
                case "Available":
                case "AvailableErrors":
                    AvailableState = GetProgressState(Available, entry.AvailableErrors);
                    FirePropertyChanged(e.PropertyName);
                    break;
                case VisualConsts.Duration:
                    // A changed duration changes the parent's total carousel duration, so the
                    // total is recomputed before notifying.
                    Parent.CalculateTotalCarouselDuration();
                    FirePropertyChanged(e.PropertyName);
                    break;
                case "TakeDuration":
                    // The displayed Duration also depends on the take duration.
                    FirePropertyChanged(VisualConsts.Duration);
                    break;
                case "Instance":
                    FirePropertyChanged(VisualConsts.Instance);
                    FirePropertyChanged(nameof(IsPlayable));
                    FirePropertyChanged(nameof(IsRelative));
                    FirePropertyChanged(nameof(IsCarousel));
                    // Changing the instance can change the entry's playability and grouping kind,
                    // so every dependent property is refreshed.
                    FirePropertyChanged(nameof(IsVideoComposite));

                    FirePropertyChanged(VisualConsts.Description);
                    FirePropertyChanged(nameof(Thumbnail));
                    FirePropertyChanged(nameof(Duration));
                    break;
                case "Timecode":
                    FirePropertyChanged(VisualConsts.Timecode);
                    // Calling beginTime = ... which in stead of FirePropertyChanged on beginTime is done for BeginTime to avoid 
                    // recalculating BeginTime since both the Timecode and BeginTime has changed.
                    beginTime = CalculateBeginTime();
                    FirePropertyChanged(VisualConsts.BeginTime);

                    // Update sorting to make sure that elements are sorted correctly in composite groups as a timecode is dragged
                    if (Parent.IsVideoComposite)
                        Parent.Elements.Sort();
                    break;
                case "TakeCount":
                    if (Parent != null)
                    {
                        Parent.FirePropertyChanged(nameof(PlayingStatus));
                    }
                    FirePropertyChanged(nameof(PlayingStatus));
                    break;
                case "TimelineError":
                    FirePropertyChanged(nameof(PlayingStatus));
                    FirePropertyChanged(nameof(TimelineError));
                    FirePropertyChanged(nameof(HasTimelineError));
                    break;
                case "BeginAt":
                case VisualConsts.BeginTime:
                    // Begin values of direct children are derived from this entry's begin values,
                    // so their caches are refreshed too. Deeper descendants are refreshed only
                    // through their own notifications.
                    UpdateBeginDateAndTime();

                    //Update all childs since a change in the parent will affect this
                    if (Elements != null)
                    {
                        foreach (var item in Elements)
                        {
                            item.UpdateBeginDateAndTime();
                        }
                    }

                    if (Parent != null)
                    {
                        // The parent is asked to re-sort by begin date, which depends on both
                        // BeginAt and BeginTime.
                        Parent.SortIfPropertyChangeAffectsSorting(VisualConsts.BeginDate, IsGroup);
                    }
                    break;
                case "EffectPath":
                case VisualConsts.Effect:
                    // Both properties feed the selected transition, so it is resolved again.
                    ResolveTransition();
                    break;

                case VisualConsts.Status:
                    FirePropertyChanged(nameof(Status));
                    FirePropertyChanged(nameof(PlayingStatus));
                    break;
                case VisualConsts.Name:
                    FirePropertyChanged(e.PropertyName);
                    FirePropertyChanged(VisualConsts.Page);
                    break;
                case VisualConsts.ShowAutoDescription:
                    FirePropertyChanged(e.PropertyName);
                    FirePropertyChanged(VisualConsts.Description);
                    break;

                case VisualConsts.Description:
                    FirePropertyChanged(e.PropertyName);

                    // A group's Page follows its description, so a description change also
                    // re-announces Page for groups.
                    if (IsGroup)
                        FirePropertyChanged(VisualConsts.Page);
                    break;
                case VisualConsts.HasTransitionLogic:
                case VisualConsts.Layers:
                case VisualConsts.Layer:
                case VisualConsts.TemplateName:
                case VisualConsts.TemplateDescription:
                // Derived non-feature properties that also notify others
                case VisualConsts.Errors:
                case VisualConsts.EventId:
                case VisualConsts.MediaId:
                case VisualConsts.EndTime:
                case VisualConsts.PageStatus:
                case VisualConsts.FixedDuration:
                case VisualConsts.Path:
                case VisualConsts.Modified: // For news
                case VisualConsts.ObjAir: // For news
                case VisualConsts.Loop:
                    FirePropertyChanged(e.PropertyName);
                    break;
            }

            if (Parent != null)
            {
                // Page is passed along as an alias when Name changes on an entry or Description
                // changes on a group, so filters and sorts on the Page column react too.
                Parent.FilterIfPropertyChangeAffectsFiltering(this, e.PropertyName, (e.PropertyName == (IsGroup ? VisualConsts.Description : VisualConsts.Name)) ? VisualConsts.Page : null);
                Parent.SortIfPropertyChangeAffectsSorting(e.PropertyName, IsGroup);
            }

            // Filters that depend on the changed property run immediately for this entry.
            if (Playlist.Filters != null && Playlist.Filters.Any(f => f.DependsOnProperty(e.PropertyName)))
            {
                Playlist.ExecuteDirectFilters(this);
            }
        }

        private void SetCursorProperty(string specialPropertyName)
        {
            // Splits at the end of "Cursor". For "NextCursorTrue", IndexOf returns 4, plus 6 gives
            // 10, so the property is "NextCursor" and the value is "True", which Convert.ToBoolean
            // turns into true. The named public property must exist and have a setter.
            int length = specialPropertyName.IndexOf("Cursor") + 6;
            string property = specialPropertyName.Substring(0, length);
            string value = specialPropertyName.Substring(length);
            GetType().GetProperty(property).SetValue(this, Convert.ToBoolean(value), null);
        }

        private void HookOrUnhookElementExternalDataPayload()
        {
            // With no element model, nothing happens. A null payload clears ExternalData;
            // otherwise payload field changes are forwarded to ExternalDataProvider.
            var elementModel = GetElementModel();
            if (elementModel == null)
            {
                return;
            }
            if (elementModel.ExternalDataPayload == null)
            {
                ExternalData = null;
            }
            else
            {
                elementModel.ExternalDataPayload.FieldValueChanged += ExternalDataPayload_FieldValueChanged;
            }
        }

        private void ExternalDataPayload_FieldValueChanged(string name, string newValue)
        {
            ExternalDataProvider.OnSourceDataChanged(name, newValue);
        }

        private void LoadThumbnail()
        {
            //We have to ensure that PlaylistElements are completely resolved before loading a thumbnail.
            // 1. Elements that do not resolve the e.Concept are not schedulable via MSE
            // 2. There can be cases where there is no master template to be found
            if (IsElement && !IsImage && !HasResolvedPlayoutContext)
            {
                ThumbnailErrorHint = "Not able to resolve the playout context. Cannot load the correct thumbnail.";
                return;
            }

            // No thumbnail, shouldn't load thumbnails or playlist group (except master template and video comp group)
            if (!this.Playlist.ShouldLoadThumbnails || IsThumbnailLoading && !forceThumbnailUpdate)
            {
                return;
            }
            // A thumbnail still alive in the weak reference is kept unless a reload or update is
            // forced. Nothing loads without a loader.
            if ((!forceThumbnailReload && !forceThumbnailUpdate && weakThumbnail.IsAlive) || Playlist.ThumbnailLoader == null)
            {
                return;
            }
            // The reload request is taken and both flags are cleared before loading, so one
            // ReloadThumbnail causes one forced load.
            var reload = forceThumbnailReload;
            forceThumbnailReload = false;
            forceThumbnailUpdate = false;

            ImageSource thumb;
            //Load thumbnail (first test whether we should override the loaded thumbnail with an alternative)
            if ((thumb = Playlist.ThumbnailLoader.TryGetThumbnailFromEntry(this)) != null)
            {
                IsThumbnailLoading = false;
                Thumbnail = thumb;
                return;
            }
            IsThumbnailLoading = true;
            var task = Playlist.ThumbnailLoader.LoadThumbnailForEntry(this, reload);
            // The continuations store the image on success, log and clear it on failure, and the
            // last one clears the loading flag after any outcome.
            task.ContinueWith(
                loadTask =>
                {
                    Thumbnail = loadTask.Result;
                },
                TaskContinuationOptions.OnlyOnRanToCompletion
            );
            task.ContinueWith(
                failedTask =>
                {
                    AppLog.Exception(failedTask.Exception);
                    Thumbnail = null;
                },
                TaskContinuationOptions.OnlyOnFaulted
            );
            task.ContinueWith(p =>
            {
                IsThumbnailLoading = false;
                return p.IsCompleted ? p.Result : null;
            });
        }

        private string CalculateBeginDate()
        {
            // Only time-trigger playlists have begin dates. The entry's own BeginAt wins and is
            // shown as a short date.
            if (Playlist.PlayoutType != PlayoutTypes.TimeTrigger)
            {
                return string.Empty;
            }

            DateTime targetDateTime;

            if (DateTime.TryParse(entry.BeginAt, out targetDateTime))
            {
                return targetDateTime.ToShortDateString();
            }

            // An entry in a relative parent takes the parent's date, parsed with the current
            // culture's short date pattern. It adds the days that TimeCode.GetNumberOfDays finds
            // in the parent's begin time plus this entry's timecode, so an offset past midnight
            // moves to a later date. If either timecode fails to parse, the parent's date is used
            // unchanged.
            if (Parent != null && Parent.IsRelative && DateTime.TryParseExact(Parent.BeginDate, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out targetDateTime))
            {
                TimeCode parentBeginTimeCode, timeCode;
                int days = 0;
                if (TimeCode.TryParse(Parent.BeginTime, out parentBeginTimeCode, Playlist.FrameRate) && TimeCode.TryParse(Timecode, out timeCode, Playlist.FrameRate))
                {
                    days = TimeCode.GetNumberOfDays(parentBeginTimeCode + timeCode);
                }
                return targetDateTime.AddDays(days).ToShortDateString();
            }

            return string.Empty;
        }

        private string CalculateBeginTime()
        {
            // Inside a relative parent, the begin time is the parent's begin time plus this
            // entry's timecode, reduced to a time of day. An unparsable parent time falls back to
            // the model's own BeginTime, and an unparsable offset falls back to the parent's time.
            if (Parent != null && Parent.IsRelative)
            {
                if (string.IsNullOrEmpty(Parent.BeginTime))
                {
                    return string.Empty;
                }
                TimeCode parentBeginTimeCode;
                if (!TimeCode.TryParse(Parent.BeginTime, out parentBeginTimeCode, Playlist.FrameRate))
                {
                    return entry.BeginTime;
                }
                TimeCode timeCode;
                if (!TimeCode.TryParse(Timecode, out timeCode, Playlist.FrameRate))
                {
                    return Parent.BeginTime;
                }
                return TimeCode.GetTimeOfDay(parentBeginTimeCode + timeCode).ToString();
            }

            DateTime targetDateTime;
            // Otherwise, in time-trigger playlists, the time of day of BeginAt is shown as a
            // timecode. Every remaining case shows the model's BeginTime.
            if (Playlist.PlayoutType == PlayoutTypes.TimeTrigger && DateTime.TryParse(entry.BeginAt, out targetDateTime))
            {
                TimeCode targetTime;
                if (TimeCode.TryParse(targetDateTime.ToString("HH:mm:ss.ff", CultureInfo.InvariantCulture), out targetTime, Playlist.FrameRate))
                {
                    return targetTime.ToString();
                }
            }

            return entry.BeginTime;
        }

        private void RecalculateBeginAt(string newDate, string newTime)
        {
            DateTime dateTime;
            // Both parts must parse: the date with the current culture and the time as a timecode.
            // If either fails, BeginAt is left unchanged.
            if (!DateTime.TryParse(newDate, CultureInfo.CurrentCulture, DateTimeStyles.None, out dateTime))
            {
                return;
            }
            TimeCode timeCode;
            if (!TimeCode.TryParse(newTime, out timeCode, Playlist.FrameRate))
            {
                return;
            }
            // The local date plus the time is converted to UTC and stored as an ISO timestamp
            // ending in Z. The cached display strings are refreshed once the model reports BeginAt
            // changed.
            Model.BeginAt = dateTime.Add(timeCode.ToTimeSpan()).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }

        private void UpdateBeginDateAndTime()
        {
            // The date is recomputed before the time, and each is re-announced as soon as its
            // cache is filled.
            beginDate = CalculateBeginDate();
            FirePropertyChanged(VisualConsts.BeginDate);

            beginTime = CalculateBeginTime();
            FirePropertyChanged(VisualConsts.BeginTime);
        }

        private void MasterTemplateOnSceneInfoAdded(SceneSelectorAlternative sceneSelectorAlternative)
        {
            // Master template scene updates are routed to the same refresh that subclasses can
            // call.
            SceneInfoUpdated();
        }

        private bool CalculateIsVisible()
        {
            // An entry without a parent is always visible. Otherwise both its own wish and the
            // parent's permission are required.
            return !HasParent || (wantsToBeVisible && Parent.AllowsChildVisibility);
        }
    }
}
