/*
 * Connects a video timeline editor to a playlist entry, so that a video's mark in, mark out and
 * loop flag, and the overlay graphics placed on it, can be edited on a timeline and written back
 * through a pluggable save strategy. Either a playlist entry or a plain video URI is loaded.
 * InitializeEditor builds a fresh view model, loads the low-res video or an independent timeline,
 * copies the entry's values in, and then subscribes to changes on the entry, its parent
 * collections and its composite elements. Edits on the timeline flow to the save strategy, and
 * changes arriving from the server flow back into the view model unless local edits are dirty. A
 * shared event-protection counter silences the handlers while the class itself is writing.
 * Dropping an overlay on a standalone video first rewrites that video as a composite group that
 * contains it.
 */
namespace Selroto.VideoTimeline.PlaylistIntegration
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Security;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Xml.Linq;
    using Selroto.Mse.MseClient;
    using Selroto.Mse.MseClient.Common;
    using Selroto.Mse.MseClient.Model;
    using Selroto.Mse.Playlist;
    using Selroto.Mse.Playlist.DragDrop;
    using Selroto.Mse.Preview;
    using Selroto.Utilities.DragDrop;
    using Selroto.Utilities.General;
    using Selroto.Utilities.Image;
    using Selroto.Utilities.Logging;
    using Selroto.Utilities.Wpf.DragDrop;
    using Selroto.VideoTimeline.Controls.Wpf;
    using Selroto.FenleRio.PreviewServer.Client;
    using Selroto.XmlWrappers;

    public class PlaylistVideoTimelineIntegrator : PreviewImageSource, IVideoHostService, IDragDrop
    {
        /// <summary>
        /// Fallback length for an overlay, in seconds. It is used when a dropped item gives no
        /// usable duration, and when a drop has neither a mark out nor a known total duration to
        /// bound it.
        /// </summary>
        internal const int DefaultOverlayDurationInSeconds = 7;
        private readonly IVideoPlayer timelineEditor;
        private readonly EntryDispatcherController entryDispatcherController;
        /// <summary>
        /// Names of secondary entries that this class has asked to be created or expects to appear.
        /// AddTimelineItem treats a name found here as the class's own change and consumes it
        /// instead of reloading a dirty view model. Because this is a Collection, a name may appear
        /// more than once, and each removal takes out one occurrence.
        /// </summary>
        private readonly Collection<string> expectedNewEntries = new Collection<string>();
        /// <summary>
        /// Built lazily in GetPreview and rebuilt when the configured host changes. It is null when
        /// no client could be built from the host.
        /// </summary>
        private PreviewServerClient previewServerClient;
        /// <summary>
        /// Taken from the first playlist that provides one and never replaced afterwards; see
        /// SetEntryToOperateOnAsync.
        /// </summary>
        private FallbackPreviewServer previewServerConfig;
        /// <summary>
        /// Always set after construction because the constructor assigns SaveExplicitly, so IsDirty
        /// and the Dirty properties read it without a null check.
        /// </summary>
        private ISaveStrategy saveModule;

        /// <summary>
        /// Nesting depth of event protection. While it is above zero, the change handlers return
        /// early, so writes made by this class do not echo back into the save module or the view
        /// model.
        /// </summary>
        private int eventProtectionCounter;

        private bool loaded;
        private bool markInOutEnabled = true;
        /// <summary>
        /// While true, removals from the view model are not forwarded to the save module. This
        /// keeps the clearing or refreshing of the timeline from being recorded as the user
        /// deleting an overlay.
        /// </summary>
        private bool preventSaveModuleItemRemoval;
        /// <summary>
        /// Set just before a standalone video is replaced by a composite group. The Replace branch
        /// of ParentCollectionChanged consumes it and then refreshes only the overlay items instead
        /// of reloading mark in, mark out and loop.
        /// </summary>
        private bool dontUpdateViewModelVideoPropertiesOnReplace;
        private bool showDeleteButton = true;
        private VideoTimelineEditorViewModel timelineEditorViewModel;
        private PreviewOverlayManager previewOverlayManager;
        private PlaylistEntry entryToOperateOn;
        /// <summary>
        /// Tracks whether entryDispatcherController is registered on the current entry's model, so
        /// UnHookFromVideo removes it only once.
        /// </summary>
        private bool isDispatcherControllerRegistered;
        private Uri videoUri;
        /// <summary>
        /// initializationTokenSource and initializationTask are non-null only while an
        /// InitializeEditor run is in progress. A later run cancels the earlier one and awaits it.
        /// </summary>
        private CancellationTokenSource initializationTokenSource;
        private Task initializationTask;

        public event EditItemEventHandler RequestEditItem;

        /// <summary>
        /// ItemEdited, ItemSelected and SessionEnded start with an empty handler, so they can be
        /// raised without a null check. The other events are checked for null before they are
        /// raised.
        /// </summary>
        public event EventHandler<ItemEditedEventArgs>  ItemEdited = delegate { };

        public event EventHandler<ItemSelectedEventArgs> ItemSelected = delegate { };

        public event Action<bool> IsDirtyChanged;

        public event EventHandler SessionEnded = delegate { };

       public event Action HasBecomeCompositeGroup;

        /// <summary>
        /// The controller is created first because SetEntryToOperateOnAsync registers it on each
        /// entry's model. Nothing is initialized until the editor's Loaded event sets loaded.
        /// </summary>
        public PlaylistVideoTimelineIntegrator(IVideoPlayer videoTimelineEditor, bool saveExplicitly = false)
        {
            entryDispatcherController = new EntryDispatcherController(this);

            timelineEditor = videoTimelineEditor;
            timelineEditor.Loaded += TimelineEditorLoaded;
            timelineEditor.Unloaded += TimelineEditorUnloaded;
            SaveExplicitly = saveExplicitly;
        }

        /// <summary>
        /// Write-only switch between the two save strategies: true selects DirtySaver and false
        /// selects InstantSaver. Each assignment creates a new strategy, so any dirty state held by
        /// the previous one is left behind. The dirty handler moves to the new instance, so only
        /// that instance reports changes.
        /// </summary>
        public bool SaveExplicitly
        {
            set
            {
                if (saveModule != null)
                {
                    saveModule.IsDirtyChanged -= SaveModuleIsDirtyChanged;
                }

                if (value)
                {
                    saveModule = new DirtySaver();
                }
                else
                {
                    saveModule = new InstantSaver();
                }

                saveModule.IsDirtyChanged += SaveModuleIsDirtyChanged;
            }
        }

        /// <summary>
        /// Setting starts SetEntryToOperateOnAsync without awaiting it, so the editor may still be
        /// initializing when the setter returns.
        /// </summary>
        public PlaylistEntry EntryToOperateOn
        {
            get
            {
                return entryToOperateOn;
            }

            set
            {
                SetEntryToOperateOnAsync(value);
            }
        }

        /// <summary>
        /// A video URI and an entry exclude each other: setting the URI drops the entry, and
        /// SetEntryToOperateOnAsync clears the URI. If the editor is not loaded yet, the value is
        /// only stored, and the next InitializeEditor uses it.
        /// </summary>
        public Uri VideoUri
        {
            set
            {
                videoUri = value;

                // videoUri has precedence currently and there is no need to store the previous entry.
                UnHookFromVideo();
                entryToOperateOn = null;

                if (loaded)
                {
                    InitializeEditor();
                }
            }
        }

        public bool IsDirty
        {
            get
            {
                return saveModule.IsDirty;
            }
        }

        /// <summary>
        /// DirtyMarkIn, DirtyMarkOut and DirtyLoop come straight from the save strategy. Null means
        /// that value has not been marked dirty, and MakeEverythingDirty relies on this.
        /// </summary>
        public TimeCode DirtyMarkIn
        {
            get
            {
                return saveModule.DirtyMarkIn;
            }
        }

        public TimeCode DirtyMarkOut
        {
            get
            {
                return saveModule.DirtyMarkOut;
            }
        }

        public bool? DirtyLoop
        {
            get
            {
                return saveModule.DirtyLoop;
            }
        }

        /// <summary>
        /// True only outside event protection, once the view model's timeline is set up, and once
        /// the video is loaded or has no low-res file. TimelineEditorViewModelPropertyChanged
        /// ignores changes until then.
        /// </summary>
        public bool IsReadyToProcessViewModelChanges
        {
            get
            {
                return IsEventProtected() == false
                    && timelineEditorViewModel.IsTimelineSetup
                    && IsVideoLoadedOrNoLowResVideo();
            }
        }

        public bool MarkInOutReadonly { get; set; }

        public bool MarkInOutEnabled 
        {
            get { return markInOutEnabled; }
            set { markInOutEnabled = value; }
        }

        public bool ShowDeleteButton
        {
            get { return showDeleteButton; }
            set { showDeleteButton = value; }
        }

        public bool ReloadPageOnServerChange { get; set; }

        internal VideoTimelineEditorViewModel ViewModel
        {
            get
            {
                return timelineEditorViewModel;
            }
        }

        /// <summary>
        /// Acts only when the edited entry is a composite group. The id is matched against the
        /// group's child names, and the matching child's path is passed to RequestEditItem. An
        /// unknown id or a missing handler does nothing.
        /// </summary>
        public void EditItem(string id)
        {
            var playlistVideoCompositeGroup = EntryToOperateOn as PlaylistVideoCompositeGroup;
            if (playlistVideoCompositeGroup != null)
            {
                var secondaryPlaylistEntry = FindEntry(id, EntryToOperateOn);
                if (secondaryPlaylistEntry != null && RequestEditItem != null)
                {
                    RequestEditItem(secondaryPlaylistEntry.Path);
                }
            }
        }

        public void SelectItemToAdd()
        {
        }

        public void TimelineChanged()
        {
        }

        public void TimelineValidityChanged(bool isTimelineValid)
        {
        }

        /// <summary>
        /// Effects start at None, so every early return refuses the drop together with a zero span.
        /// Otherwise the returned span is the length of the overlay being dragged.
        /// </summary>
        public TimeSpan OnDragOver(ref DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;

            if (OverlaysCanBeAddedNow() == false)
            {
                return new TimeSpan(0);
            }

            var drag = DragObjectHelper.FromDataObject(e.Data) as PlaylistDragObject;
            if (drag == null)
            {
                return new TimeSpan(0);
            }


            DragOverResult dragoverresult = OnDragOverInternal(drag);
            e.Effects = dragoverresult.Effects;
            return dragoverresult.TimeSpan;
        }

        /// <summary>
        /// Pairs a drop length with drag effects. The two-argument constructor rejects a zero span
        /// with any effect other than None, and a positive span with None. For example, (0, Copy)
        /// and (5 s, None) throw ArgumentException, while (5 s, Copy) is accepted.
        /// </summary>
        internal sealed class DragOverResult
        {
            public DragOverResult()
            {
                TimeSpan = new TimeSpan(0);
                Effects = DragDropEffects.None;
            }

            public DragOverResult(TimeSpan timeSpan, DragDropEffects effects = DragDropEffects.None)
            {
                if ((timeSpan.Ticks == 0 && effects != DragDropEffects.None)
                    || (timeSpan.Ticks > 0 && effects == DragDropEffects.None))
                {
                    throw new ArgumentException("Invalid combo.");
                }

                this.TimeSpan = timeSpan;
                this.Effects = effects;
            }

            public TimeSpan TimeSpan { get; private set; }

            public DragDropEffects Effects { get; private set; }
        }

        /// <summary>
        /// Accepts only a single dragged item. A playlist entry that is an image is refused, and an
        /// element yields its Duration. An XML entry is refused when its root has type="image" and
        /// otherwise uses its duration attribute. Anything else, including several items or an XML
        /// entry without a duration, gives the refusing default result.
        /// </summary>
        internal static DragOverResult OnDragOverInternal(DragObject drag)
        {
            if (drag.HasEntries && drag.Entries.Count == 1)
            {
                var entry = (PlaylistEntry)drag.Entries[0];
                if (entry.IsImage)
                {
                    return new DragOverResult();
                }

                // ReSharper disable once InvertIf
                if (entry.IsElement)
                {
                    return ConvertDurationToDragOverResult(entry.Duration);
                }
            }
            else if (drag.HasXmlEntries && drag.XmlEntries.Count == 1)
            {
                var xml = XDocument.Load(new StringReader(drag.XmlEntries[0].Data));
                if (xml.Root != null)
                {
                    if (xml.Root.Attribute("type") != null && (string)xml.Root.Attribute("type") == "image")
                    {
                        return new DragOverResult();
                    }

                    if (xml.Root.Attribute("duration") != null)
                    {
                        return ConvertDurationToDragOverResult(xml.Root.Attribute("duration").Value);
                    }
                }
            }

            return new DragOverResult();
        }

        /// <summary>
        /// Only playlist drag objects are handled; any other dropped data is ignored without a
        /// message.
        /// </summary>
        public void OnDrop(DragEventArgs e, TimeSpan startTime)
        {
            var drag = DragObjectHelper.FromDataObject(e.Data) as PlaylistDragObject;
            if (drag == null)
            {
                return;
            }

            OnDropPlaylistDragObject(drag, startTime);
        }

        /// <summary>
        /// The id is the name of the secondary entry in the edited composite group. One preview
        /// image stands for the whole item.
        /// </summary>
        public override IObservable<PreviewImage> LoadPreviews(string id, int width, int height, TimeSpan duration, bool loadImageStream)
        {
            // GetPreview yields a URI and an optional stream. Duration and ItemDuration are both
            // set to the requested duration, so one image covers the whole item.
            return GetPreview(id, width, height, loadImageStream)
                .Select(preview => new PreviewImage(preview.Item1, preview.Item2) { ItemDuration = duration, Duration = duration });
        }

        public void Save()
        {
            // Protection keeps the entry changes written by the save strategy from re-triggering
            // the handlers that would reload the view model.
            using (var protector = new EventProtection(this))
            {
                saveModule.Save(EntryToOperateOn, timelineEditorViewModel.GetAllItems());
            }
        }

        public void Cancel()
        {
            // Nothing is discarded when no entry is being edited, for example when a plain video
            // URI is loaded.
            if (EntryToOperateOn != null)
            {
                saveModule.Cancel(EntryToOperateOn);
            }
        }

        /// <summary>
        /// Returns the first child whose Name equals name. It returns null when nothing matches or
        /// when the entry has no Elements collection.
        /// </summary>
        internal static PlaylistEntry FindEntry(string name, PlaylistEntry entry)
        {
            if (entry.Elements != null)
            {
                return entry.Elements.FirstOrDefault(child => child.Name == name);
            }

            return null;
        }

        /// <summary>
        /// Resolves the video being edited. A video entry is returned as is, a composite group
        /// gives its composite video, and null input or any other entry type gives null.
        /// </summary>
        internal static PlaylistVideo GetVideo(PlaylistEntry entryToOperateOn)
        {
            if (entryToOperateOn == null)
            {
                return null;
            }

            var video = entryToOperateOn as PlaylistVideo;
            if (video != null)
            {
                return video;
            }

            var group = entryToOperateOn as PlaylistVideoCompositeGroup;
            if (group != null)
            {
                return group.GetCompositeVideo();
            }

            return null;
        }

        /// <summary>
        /// Rewrites a dropped entry's XML for insertion as an overlay, and returns null when the
        /// document has no root. name receives the root's name attribute, or the element name when
        /// that attribute is missing. Example: duration="12.5" with a maxDuration of 8 s gives a
        /// take duration of 8 s. A missing duration, or one such as "-3" or "1,5" that fails the
        /// invariant decimal-point parse, falls back to 7 s before the clamp.
        /// </summary>
        internal static string CreateEntryXmlWithTimecodeAndDuration(
            string entryXml, TimeSpan startTime, TimeSpan maxDuration, string channel, ISaveStrategy saveStrategy, out string name)
        {
            var xml = XDocument.Load(new StringReader(entryXml));

            name = string.Empty;
            if (xml.Root == null)
            {
                return null;
            }

            var xNameAttribute = xml.Root.Attribute("name");
            name = xNameAttribute != null ? xNameAttribute.Value : xml.Root.Name.LocalName;

            xml.Root.SetAttributeValue("timecode", PlaylistSecondaryEventItem.GetTimeCodeText(startTime.TotalSeconds));
            // MarkEntryAsDirty receives the root element, so whatever the strategy sets on it
            // travels with the serialized XML.
            saveStrategy.MarkEntryAsDirty(xml.Root);

            double durationInSeconds;
            var durationAttribute = xml.Root.Attribute("duration");
            if (durationAttribute == null
                || !double.TryParse(
                    durationAttribute.Value,
                    NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture,
                    out durationInSeconds))
            {
                durationInSeconds = DefaultOverlayDurationInSeconds;
            }

            if (durationInSeconds > maxDuration.TotalSeconds)
            {
                durationInSeconds = maxDuration.TotalSeconds;
            }

            // SetAttributeValue with a null value removes the attribute. So when the edited entry
            // uses its default channel, the dropped entry keeps neither channel nor viz_program.
            xml.Root.SetAttributeValue("channel", channel);
            xml.Root.SetAttributeValue("viz_program", channel);
            xml.Root.SetAttributeValue("take_duration", PlaylistSecondaryEventItem.GetDurationText(durationInSeconds));
            // Serialized without formatting, so no whitespace is added between elements.
            return xml.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Overlays need an edited entry outside a carousel playlist, whose video is loaded or has
        /// no low-res file. In an Ncs playlist the entry must also already be a video composite.
        /// OnDragOver uses this to accept or refuse a drag.
        /// </summary>
        internal bool OverlaysCanBeAddedNow()
        {
            return entryToOperateOn != null
                && entryToOperateOn.Playlist.PlaylistType != PlaylistType.Carousel
                && IsVideoLoadedOrNoLowResVideo()
                && (entryToOperateOn.Playlist.PlaylistType != PlaylistType.Ncs || entryToOperateOn.IsVideoComposite);
        }

        internal void OnDropPlaylistDragObject(PlaylistDragObject drag, TimeSpan startTime)
        {
            if (entryToOperateOn == null
                || entryToOperateOn.Playlist.PlaylistType == PlaylistType.Carousel
                || !IsVideoLoadedOrNoLowResVideo())
            {
                return;
            }

            var video = GetVideo(EntryToOperateOn);
            if (video == null)
            {
                return;
            }

            // Only a single XML entry is inserted; drags of playlist entries, or of several XML
            // entries, are ignored here.
            if (!drag.HasXmlEntries || drag.XmlEntries.Count != 1)
            {
                return;
            }

            // Example: with mark in at 2 s and mark out at 10 s, a drop at 1 s starts at 2 s and
            // may last at most 8 s. With no mark out after the start and a 30 s video, a drop at 5
            // s may last 25 s. If the total duration is not positive, the limit is 7 s.
            if (startTime < ViewModel.MarkIn)
            {
                startTime = ViewModel.MarkIn;
            }

            TimeSpan maxDuration;
            if (ViewModel.MarkOut > startTime)
            {
                maxDuration = ViewModel.MarkOut - startTime;
            }
            else if (video.TotalDuration > TimeSpan.Zero)
            {
                maxDuration = video.TotalDuration - startTime;
            }
            else
            {
                maxDuration = TimeSpan.FromSeconds(DefaultOverlayDurationInSeconds);
            }

            // The timeline position is converted using the video's mark in and frame rate before
            // it is written as the overlay's timecode.
            var timecode = TimeCodeCalculations.CalculateMarkInRelativeTimeCodeFromTimeline(video.MarkIn, startTime, video.FrameRate);
            // A null channel makes CreateEntryXmlWithTimecodeAndDuration remove the channel
            // attributes from the dropped XML.
            var channel = EntryToOperateOn.IsChannelDefault ? null : EntryToOperateOn.Channel;

            string name;
            var entryXml = CreateEntryXmlWithTimecodeAndDuration(
                drag.XmlEntries[0].Data, timecode, maxDuration, channel, saveModule, out name);
            if (string.IsNullOrEmpty(entryXml))
            {
                AppLog.Error("For some reason we could not create correct vdom xml for the dropped entry: " + drag.XmlEntries[0].Data);
                return;
            }

            // A composite group takes the overlay directly as a new child. AddExpectedEntry is the
            // completion callback, so the string it reports is recorded as expected, and the
            // resulting add is not treated as an outside change.
            if (entryToOperateOn is PlaylistVideoCompositeGroup)
            {
                entryToOperateOn.Playlist.MseConnection.MseConnectionModel.AddChild(entryToOperateOn.Path, entryXml, AddExpectedEntry);
                return;
            }

            // A standalone video is first wrapped in a composite group that holds both the video
            // and the overlay.
            if (entryToOperateOn is PlaylistVideo)
            {
                CreateCompositeGroupAndReplaceVideo(entryXml);
            }
        }

        /// <summary>
        /// Unhooking happens before the field changes, so the handlers come off the old entry. The
        /// dispatcher is registered on the new entry before initialization starts. If the editor is
        /// not loaded, the method only stores the entry.
        /// </summary>
        internal async Task SetEntryToOperateOnAsync(PlaylistEntry value)
        {
            videoUri = null;

            UnHookFromVideo();
            entryToOperateOn = value;

            RegisterDispatcherForEntryToOperateOnIfPossible();

            // Never update the server once set, several items might own the same config,
            // and even if only one item will operate on a playlist for now, all playlist entries has the same
            // server config.
            if (previewServerConfig == null && EntryToOperateOn != null && EntryToOperateOn.Playlist != null)
            {
                previewServerConfig = EntryToOperateOn.Playlist.PreviewServerConfig;
                previewServerConfig.PropertyChanged += PreviewServerConfigPropertyChanged;
            }

            if (loaded)
            {
                await InitializeEditor();
            }
        }

        /// <summary>
        /// Called from the editor's Loaded event. From then on, setting an entry or a URI
        /// initializes the editor immediately.
        /// </summary>
        internal async Task SetLoadedAsync()
        {
            loaded = true;
            await InitializeEditor();
        }

        /// <summary>
        /// Parses at 25 frames per second rather than at the video's own rate. A string that fails
        /// to parse, or that has no duration, becomes 7 s. Both paths return Copy, so an element,
        /// or an XML entry with a duration attribute, is always accepted.
        /// </summary>
        private static DragOverResult ConvertDurationToDragOverResult(string durationString)
        {
            TimeCode duration;
            if (TimeCode.TryParse(durationString, out duration, 25d) && duration.HasDuration)
            {
                return new DragOverResult(duration.ToTimeSpan(), DragDropEffects.Copy);
            }

            return new DragOverResult(new TimeSpan(0, 0, 0, DefaultOverlayDurationInSeconds), DragDropEffects.Copy);
        }

        /// <summary>
        /// Builds a snapshot request of the given size whose context is the entry's playout
        /// context.
        /// </summary>
        private static SnapshotRequest GetSnapshotRequest(int width, int height, PlaylistEntry entry)
        {
            var request = new SnapshotRequest
            {
                VideoModeRequest = new VideoModeRequest
                {
                    Width = width,
                    Height = height
                }
            };
            request.SetContext(entry.GetPlayoutContext());

            return request;
        }

        /// <summary>
        /// Picks the layer used to match an entry to a timeline item. With transition logic, the
        /// ordinal-first layer name wins: layers "b", "a" and "B" give "B", because uppercase
        /// letters sort before lowercase ones. With no layers the result is the empty string.
        /// Without transition logic, the entry's own layer is used, or its default layer when the
        /// default applies.
        /// </summary>
        private static string GetLayerFromPlaylistEntry(PlaylistEntry entry)
        {
            string layerName = string.Empty;

            if (entry.HasTransitionLogic)
            {
                if (entry.Layers.Count > 0)
                {
                    // Order alphabetically since we want a string sort to determine which layer is used by default
                    layerName = entry.Layers.OrderBy(layerName1 => layerName1, StringComparer.Ordinal).First();
                }
            }
            else
            {
                layerName = entry.IsVizLayerDefault ? entry.DefaultVizLayer.ToString() : entry.VizLayer.ToString();
            }

            return layerName;
        }

        /// <summary>
        /// Sets the flag while action runs and restores the earlier value even if action throws. A
        /// nested call inside an already suppressed region therefore leaves the flag true
        /// afterwards.
        /// </summary>
        private static void DoActionWithBoolSet(ref bool boolToBeSet, Action action)
        {
            var oldValue = boolToBeSet;
            boolToBeSet = true;

            try
            {
                action();
            }
            finally
            {
                boolToBeSet = oldValue;
            }
        }

        /// <summary>
        /// Every failure is delivered as an observable error instead of a thrown exception, with
        /// the preview host appended to the message when it is known. When loadImageStream is
        /// false, only the request URL is produced and no fetch is made.
        /// </summary>
        private IObservable<Tuple<Uri, Stream>> GetPreview(string id, int width, int height, bool loadImageStream)
        {
            try
            {
                var entry = FindEntry(id, EntryToOperateOn);
                if (entry == null)
                {
                    return Observable.Throw<Tuple<Uri, Stream>>(new ArgumentException(string.Format("Cannot find the entry specified: ({0})", id)));
                }

                if (previewServerConfig == null || string.IsNullOrEmpty(previewServerConfig.PreviewServerHost))
                {
                    return Observable.Throw<Tuple<Uri, Stream>>(new Exception("Please configure a PreviewServer to preview overlay graphics."));
                }

                try
                {
                    // The client is created on first use. It is created again after
                    // PreviewServerConfigPropertyChanged left it null because the host was not a
                    // valid URI.
                    if (previewServerClient == null)
                    {
                        previewServerClient = new PreviewServerClient(new Uri(previewServerConfig.PreviewServerHost));
                    }
                }
                catch (Exception e)
                {
                    return Observable.Throw<Tuple<Uri, Stream>>(new Exception(e.Message + " Preview Server URI: " + previewServerConfig.PreviewServerHost));
                }

                var snapshotRequest = GetSnapshotRequest(width, height, entry);
                if (string.IsNullOrEmpty(entry.AtomUri))
                {
                    return Observable.Throw<Tuple<Uri, Stream>>(new Exception("This event has no Atom URI. This should not happen. Please report it."));
                }

                // The payload is the entry's atom URI with a trailing slash. The URL is computed
                // even when the stream is fetched, so both reach the caller.
                var requestToCreate = new PreviewRequest().WithPayload(entry.AtomUri + "/").WithSnapshotDetails(snapshotRequest);
                var requestUrl = previewServerClient.BuildRequestUrl(requestToCreate);
                if (!loadImageStream)
                {
                    return Observable.Return(Tuple.Create<Uri, Stream>(requestUrl, null));
                }

                return previewServerClient.Fetch(requestToCreate)
                    .Select(preview => Tuple.Create(requestUrl, preview.ImageStream))
                    .Catch<Tuple<Uri, Stream>, PreviewException>(exception =>
                    {
                        string message;
                        if (exception.ErrorCode == PreviewErrorCode.ErrorReturnedByServer)
                        {
                            ErrorReport report = exception.ServerErrorReport;
                            string description = string.IsNullOrEmpty(report.ExtendedDescription) ? report.Description : report.ExtendedDescription;
                            message = string.Format("{0} ({1}).", description, report.Code);
                        }
                        else if (exception.ErrorCode == PreviewErrorCode.CommunicationError)
                        {
                            message = "The Preview Server could not be reached and the request timed out.";
                        }
                        else
                        {
                            message = exception.Message + " " + (exception.InnerException != null ? exception.InnerException.Message : string.Empty);
                        }

                        return
                            Observable.Throw<Tuple<Uri, Stream>>(
                                new Exception(message + " Preview Server URI: " + previewServerConfig.PreviewServerHost));
                    });
            }
            catch (Exception e)
            {
                var message = e.Message;
                if (previewServerConfig != null)
                {
                    message += " Preview Server URI: " + previewServerConfig.PreviewServerHost;
                }

                return Observable.Throw<Tuple<Uri, Stream>>(new Exception(message));
            }
        }

        /// <summary>
        /// Wraps the edited standalone video in a composite group that holds the video followed by
        /// the new overlay XML, and replaces the video on the server with it. The work runs in the
        /// GetXmlAt callback, once the video's current XML has arrived.
        /// </summary>
        private void CreateCompositeGroupAndReplaceVideo(string entryXml)
        {
            if (string.IsNullOrEmpty(entryToOperateOn.Timecode))
            {
                // This actually means it starts a playlist, but now it will
                // at least be positioned correctly on the timeline.
                entryToOperateOn.Timecode = "00:00:00:00";
            }

            var playlist = entryToOperateOn.Playlist;
            var mse = playlist.MseConnection;
            mse.GetXmlAt(
                entryToOperateOn.Path,
                delegate(string path, byte[] videoXml)
                {
                    var videoElement = XElement.Parse(Encoding.UTF8.GetString(videoXml));
                    var passesAttribute = videoElement.Attribute("passes");
                    // Loop handling: when passes="0" and composite groups may not loop, the
                    // attribute is removed and the group gets no loop. When looping is allowed,
                    // passes stays on the video and the group gets loop="yes".
                    var needsPassesAttributeRemoval = passesAttribute != null && passesAttribute.Value == "0";
                    if (needsPassesAttributeRemoval)
                    {
                        if (!playlist.AllowVideoCompositeGroupLooping)
                        {
                            needsPassesAttributeRemoval = false;
                            passesAttribute.Remove();
                        }
                    }
                    
                    // Start in paused mode. The editor will take care of the seeking.
                    videoElement.Add(new XAttribute("run_once", "yes"));
                    
                    var videoVdom = videoElement.ToString();

                    var loopAttribute = needsPassesAttributeRemoval ? " loop=\"yes\"" : string.Empty;
                    // Name, channel and description are escaped with SecurityElement.Escape
                    // because the group tag is assembled as a string. The video and overlay XML
                    // are inserted as they are.
                    var channelAttribute = entryToOperateOn.IsChannelDefault ? string.Empty : " channel=\"" + SecurityElement.Escape(entryToOperateOn.Channel) + "\"";
                    var wrapNewXmlInComposite =
                        "<group name=\"" + SecurityElement.Escape(entryToOperateOn.Name)
                        + "\" instance=\"relative\" duration=\"" + entryToOperateOn.Duration + "\""
                        + channelAttribute
                        + loopAttribute
                        + " presentation=\"composite\" description=\"" + SecurityElement.Escape(entryToOperateOn.Description) + "\">"
                        + videoVdom
                        + entryXml
                        + "</group>";

                    // Tell the delegates set to ignore this transition.
                    dontUpdateViewModelVideoPropertiesOnReplace = true;
                    // The flag is set before ReplaceWithXml because the replacement can raise the
                    // parent's Replace change, and that handler reads the flag.
                    mse.ReplaceWithXml(entryToOperateOn.Path, wrapNewXmlInComposite);

                    // The new group's looping permission is pushed to the view model, and the loop
                    // toggle is switched off when looping is not allowed.
                    if (timelineEditorViewModel != null)
                    {
                        timelineEditorViewModel.LoopingAllowed = playlist.AllowVideoCompositeGroupLooping;
                        if (timelineEditorViewModel.LoopingAllowed == false)
                        {
                            timelineEditorViewModel.IsVideoLoopEnabled = false;
                        }
                    }
                    
                    if (HasBecomeCompositeGroup != null)
                    {
                        HasBecomeCompositeGroup();
                    }
                });
        }

        /// <summary>
        /// Watches the collection that holds the edited entry, matching entries by path rather than
        /// by reference. Removing the entry closes the editor. Replacing it with a video or
        /// composite group re-points the editor at the new object and hooks up again; replacing it
        /// with anything else closes the editor.
        /// </summary>
        private void ParentCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (EntryToOperateOn == null)
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (PlaylistEntry entry in e.OldItems)
                    {
                        if (entry.Path == EntryToOperateOn.Path)
                        {
                            CloseEditing();
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Replace:
                    // OldItems and NewItems are paired by index, and the loop stops at the first
                    // match.
                    for (var i = 0; i < e.OldItems.Count; i++)
                    {
                        var oldEntry = e.OldItems[i] as PlaylistEntry;
                        if (oldEntry != null && oldEntry.Path == EntryToOperateOn.Path)
                        {
                            var newEntry = e.NewItems[i] as PlaylistEntry;
                            if (newEntry != null && (newEntry is PlaylistVideoCompositeGroup || newEntry is PlaylistVideo))
                            {
                                // Read before UnHookFromVideo, because that call resets the flag.
                                var shouldUpdateViewModel = dontUpdateViewModelVideoPropertiesOnReplace == false;

                                UnHookFromVideo();

                                entryToOperateOn = newEntry;
                                RegisterDispatcherForEntryToOperateOnIfPossible();

                                // A replace caused by CreateCompositeGroupAndReplaceVideo keeps
                                // the local dirty state and only syncs the overlay items under
                                // protection. Any other replace clears the dirty state and reloads
                                // the view model from the new entry.
                                if (shouldUpdateViewModel)
                                {
                                    ClearDirtyStateAndUpdateViewModel();
                                }
                                else
                                {
                                    using (new EventProtection(this))
                                    {
                                        UpdateViewModelSecondaryItems(entryToOperateOn as PlaylistVideoCompositeGroup);
                                    }

                                    dontUpdateViewModelVideoPropertiesOnReplace = false;
                                }

                                HookUpToVideo();
                            }
                            else
                            {
                                CloseEditing();
                            }

                            break;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Closes the editor when the edited entry's parent is removed from its own parent
        /// collection.
        /// </summary>
        private void GrandParentCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (EntryToOperateOn == null || EntryToOperateOn.Parent == null)
            {
                // The entire playlist was removed and is now null, thus no need to take further action.
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach (PlaylistEntry entry in e.OldItems)
                    {
                        if (entry.Path == EntryToOperateOn.Parent.Path)
                        {
                            CloseEditing();
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Cancel runs first because it needs EntryToOperateOn, which is cleared last. Unsaved
        /// changes are discarded, and the editor shows a deleted message.
        /// </summary>
        private void CloseEditing()
        {
            Cancel();
            UnHookFromVideo();
            timelineEditorViewModel.VideoPreview = null;
            timelineEditor.ShowMessage("This video has been deleted.", false);
            entryToOperateOn = null;
        }

        /// <summary>
        /// Entries that are not elements never get a timeline item. The atom URI is fetched
        /// asynchronously, and the item is added in the callback, because previews need that URI.
        /// </summary>
        private void PrepareEntryAndAddTimelineItem(PlaylistEntry entry)
        {
            if (!entry.IsElement)
            {
                return;
            }

            entry.Playlist.MseConnection.GetUriAt(
                entry.Path, entry.CollectionPath, delegate(string uri) { OnGotEntryUri(entry, uri); });
        }

        /// <summary>
        /// Creates the timeline item for an overlay, and does nothing when no video is being
        /// edited. An unexpected name on a dirty editor with ReloadPageOnServerChange set reloads
        /// the view model first. Any existing item with the same id is removed without informing
        /// the save module, so adding again replaces the item instead of duplicating it.
        /// </summary>
        private void AddTimelineItem(PlaylistEntry entry)
        {
            var video = GetVideo(EntryToOperateOn);
            if (video != null)
            {
                var secondaryEventItem = new PlaylistSecondaryEventItem(entry, video, ShouldUpdateViewModel);

                //expectedNewEntries is used to control the "page" display refresh behaviour when the vdom is changed. 
                //For example if we add item to the timeline, the vdom will be changed and we don't want the item to be removed, 
                //so we check if it's newly added and remove it from expectedNewEntries. 
                //This is also to solve a bug when an "image" timeline item cannot be 
                //added back right after we have deleted it. Because the entry key we used (entry.Name) was the same for image. 
                if (IsExpectingEntry(entry.Name))
                {
                    RemoveExpectedEntry(entry.Name);
                }
                else if (IsDirty && ReloadPageOnServerChange)
                {
                    ClearDirtyStateAndUpdateViewModel();
                }

                RemoveItemWithoutFiringEvents(secondaryEventItem.Id);
                secondaryEventItem.ManipulationEnded += ItemOnManipulationEnded;
                timelineEditorViewModel.AddItem(secondaryEventItem);
            }
        }

        /// <summary>
        /// When a manipulation of an overlay ends, the save strategy records the item together with
        /// the video's mark in. This runs under protection, so the resulting entry changes are not
        /// applied back to the view model.
        /// </summary>
        private void ItemOnManipulationEnded(object sender, ManipulationEndedEventArgs e)
        {
            var playlistVideo = GetVideo(entryToOperateOn);
            if (playlistVideo == null)
            {
                // There is no reason to call save module if the entry to operate on is gone or not a video.
                return;
            }

            var secondaryEventItem = (SecondaryEventItem)sender;
            using (new EventProtection(this))
            {
                saveModule.OnDragEnded(secondaryEventItem, EntryToOperateOn, playlistVideo.MarkIn);
            }
        }

        private void OnGotEntryUri(PlaylistEntry entry, string uri)
        {
            entry.AtomUri = uri;
            AddTimelineItem(entry);
        }

        /// <summary>
        /// The manipulation handler is always detached. The save strategy hears of the removal only
        /// when it was not one of this class's own suppressed removals.
        /// </summary>
        private void TimelineEditorViewModelItemRemoved(SecondaryEventItem item)
        {
            item.ManipulationEnded -= ItemOnManipulationEnded;

            if (preventSaveModuleItemRemoval)
            {
                return;
            }

            using (new EventProtection(this))
            {
                saveModule.OnRemovedItem(item, EntryToOperateOn);
            }
        }

        /// <summary>
        /// Detaches the editor from the current entry and empties the timeline; the entry field
        /// itself is left for the caller to change. Without a parent or a view model, it stops
        /// after unregistering the dispatcher. Items are uninitialized before they are removed, and
        /// the removal is suppressed so the save strategy does not record deletions.
        /// </summary>
        private void UnHookFromVideo()
        {
            dontUpdateViewModelVideoPropertiesOnReplace = false;

            if (entryToOperateOn == null)
            {
                return;
            }

            if (isDispatcherControllerRegistered)
            {
                entryToOperateOn.Model.RemoveRegisteredDispatcherController(entryDispatcherController);
                isDispatcherControllerRegistered = false;
            }

            if (entryToOperateOn.Parent == null || timelineEditorViewModel == null)
            {
                return;
            }
            
            foreach (var item in timelineEditorViewModel.GetAllItems())
            {
                item.UnInit();
            }

            DoActionWithBoolSet(ref preventSaveModuleItemRemoval, timelineEditorViewModel.RemoveAllItems);

            if (entryToOperateOn.Parent.Parent != null)
            {
                entryToOperateOn.Parent.Parent.CollectionChanged -= GrandParentCollectionChanged;
            }

            entryToOperateOn.Parent.CollectionChanged -= ParentCollectionChanged;

            var video = GetVideo(entryToOperateOn);
            if (video != null)
            {
                video.PropertyChanged -= VideoPropertyChanged;
            }

            var group = entryToOperateOn as PlaylistVideoCompositeGroup;
            if (group == null)
            {
                return;
            }

            group.Elements.CollectionChanged -= ElementsCollectionChanged;
            foreach (var element in group.Elements)
            {
                element.PropertyChanged -= EntryPropertyChanged;
            }
        }

        /// <summary>
        /// Keeps the timeline in step with a composite group's children. Added elements get a
        /// timeline item, and every added child is watched. Removed children lose their watch and
        /// their item, and a dirty editor with ReloadPageOnServerChange set reloads unless the
        /// removal came from this class.
        /// </summary>
        private void ElementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (PlaylistEntry item in e.NewItems)
                    {
                        if (item.IsElement)
                        {
                            PrepareEntryAndAddTimelineItem(item);
                        }

                        item.PropertyChanged += EntryPropertyChanged;
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (PlaylistEntry item in e.OldItems)
                    {
                        item.PropertyChanged -= EntryPropertyChanged;
                        RemoveItemWithoutFiringEvents(item.Name);
                        if (IsEventProtected() == false && IsDirty && ReloadPageOnServerChange)
                        {
                            ClearDirtyStateAndUpdateViewModel();
                        }
                    }

                    break;
            }
        }

        private void RemoveItemWithoutFiringEvents(string itemId)
        {
            DoActionWithBoolSet(ref preventSaveModuleItemRemoval, () => { timelineEditorViewModel.RemoveItem(itemId); });
        }

        /// <summary>
        /// Ignored under protection. A change to Variant, Variants or Thumbnail raises ItemEdited
        /// with the entry's name passed twice, but only once the entry has a resolved playout
        /// context and an atom URI. An entry that becomes a referenced element gets its timeline
        /// item at that point.
        /// </summary>
        private void EntryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsEventProtected())
            {
                return;
            }

            var pe = (PlaylistEntry)sender;
            switch (e.PropertyName)
            {
                case "Variant":
                case "Variants":
                case "Thumbnail":
                    if (pe.HasResolvedPlayoutContext && !string.IsNullOrEmpty(pe.AtomUri))
                    {
                        ItemEdited(this, new ItemEditedEventArgs(pe.Name, pe.Name, pe.Description, false));
                    }

                    break;

                case "IsElement":
                    if (pe.IsElement && pe.IsRef)
                    {
                        PrepareEntryAndAddTimelineItem(pe);
                    }

                    break;
            }
        }

        /// <summary>
        /// Starts a new initialization and replaces any run in progress. Example: run A is loading,
        /// and call B cancels A and waits for it. Call C arrives while B is still waiting, sees
        /// that cancellation was already requested, and returns. B then initializes from whatever
        /// entry or URI is current when it resumes.
        /// </summary>
        private async Task InitializeEditor()
        {
            if (initializationTask != null)
            {
                if (initializationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                initializationTokenSource.Cancel();
                try
                {
                    await initializationTask;
                }
                catch (OperationCanceledException)
                {
                }
            }

            // The reset happens even when nothing is loaded, so clearing the entry leaves an empty
            // editor that shows the message.
            saveModule.ClearDirtyState();
            timelineEditor.ResetState();
            expectedNewEntries.Clear();

            if (entryToOperateOn == null && videoUri == null)
            {
                timelineEditor.ShowMessage("No video loaded.", false);
                return;
            }

            // Protection covers the whole load, so view model and entry changes raised while
            // loading are not forwarded. The finally block releases it whether the run completes,
            // is cancelled or throws.
            StartEventProtection();
            initializationTokenSource = new CancellationTokenSource();
            var token = initializationTokenSource.Token;
            // An entry takes precedence over a URI, although the setters normally leave only one
            // of them set.
            initializationTask = entryToOperateOn != null ?
                InitializeWithEntryToOperateOnAsync(token) : InitializeWithVideoUriAsync(token);
            try
            {
                await initializationTask;
            }
            catch (OperationCanceledException)
            {
                // It acutally happens very frequently, it's a normal situation.
                return;
            }
            finally
            {
                EndEventProtection();
                initializationTask = null;
                initializationTokenSource = null;
            }

            // Give focus to timelineEditor if the user wants to use keyboards shortcuts.
            timelineEditor.Focus();
        }

        /// <summary>
        /// A plain URI gets a fresh view model and the video, with mark in and out disabled because
        /// there is no entry to store them in.
        /// </summary>
        private async Task InitializeWithVideoUriAsync(CancellationToken token)
        {
            SetupViewModel();
            token.ThrowIfCancellationRequested();
            await timelineEditorViewModel.LoadVideo(videoUri, token);
            timelineEditorViewModel.MarkInOutEnabled = false;
        }

        /// <summary>
        /// Throws InvalidDataException when the entry resolves to no video; InitializeEditor only
        /// absorbs cancellations, so this exception reaches its caller. Cancellation is checked
        /// after each long step and before hooking up, so a cancelled run never subscribes to the
        /// entry.
        /// </summary>
        private async Task InitializeWithEntryToOperateOnAsync(CancellationToken token)
        {
            var video = GetVideo(EntryToOperateOn);
            if (video == null)
            {
                throw new InvalidDataException("The TimelineEditor is opened without a valid video. " +
                    "The video should either be a standalone video or a video with a timecode inside a composite group.");
            }

            SetupViewModel();
            token.ThrowIfCancellationRequested();
            if (string.IsNullOrEmpty(video.LowresPath))
            {
                // The createip is special since it doesn't have a low res. We can therefor open this editor in
                // an "independent" mode, that doesn't depend on any video file can as a result display the full timeline.
                await timelineEditorViewModel.InitializeIndependentTimeline(token, video.TotalDuration);
            }
            else
            {
                await timelineEditorViewModel.LoadVideo(new Uri(video.LowresPath), token, video.TotalDuration);

                // The player's media length is limited only when LowresDuration is not zero.
                if (video.LowresDuration != TimeSpan.Zero)
                {
                    timelineEditorViewModel.VideoPlayer.LimitMediaDuration(video.LowresDuration);
                }
            }
            
            UpdateViewModel();
            
            token.ThrowIfCancellationRequested();

            HookUpToVideo();

            // The player jumps to mark in only when mark in is not zero and the command can run.
            if (timelineEditorViewModel.MarkIn != new TimeSpan(0) 
                && VideoTimelineEditor.GotoMarkInCommand.CanExecute(null, timelineEditorViewModel.VideoPlayer))
            {
                VideoTimelineEditor.GotoMarkInCommand.Execute(null, timelineEditorViewModel.VideoPlayer);
            }
        }

        /// <summary>
        /// Copies mark in, mark out and loop from the video into the view model, enables mark
        /// editing when allowed, and syncs the overlay items for video composites. It does nothing
        /// until the video is loaded or needs no low-res file.
        /// </summary>
        private void UpdateViewModel()
        {
            if (!IsVideoLoadedOrNoLowResVideo())
            {
                return;
            }

            var video = GetVideo(entryToOperateOn);
            if (video != null)
            {
                UpdateViewModelMarkInIfValid();
                UpdateViewModelMarkOutIfValid();
                timelineEditorViewModel.IsVideoLoopEnabled = video.Loop;

                if (MarkInOutEnabled && !MarkInOutReadonly)
                {
                    timelineEditorViewModel.MarkInOutEnabled = true;
                }
            }

            if (entryToOperateOn.IsVideoComposite)
            {
                UpdateViewModelSecondaryItems(entryToOperateOn as PlaylistVideoCompositeGroup);
            }
        }

        /// <summary>
        /// Existing items, matched by name and layer, are refreshed from their entry. Missing ones
        /// are recorded as expected and then created, so the later add is not taken as an outside
        /// change.
        /// </summary>
        private void UpdateViewModelSecondaryItems(PlaylistVideoCompositeGroup composite)
        {
            foreach (var entry in composite.Elements.Where(elem => elem.IsElement))
            {
                var videoLayerName = GetLayerFromPlaylistEntry(entry);

                // If the event is already added to the timeline then update it's timecode, otherwise
                // add it.
                var foundItem = ViewModel.FindItem(entry.Name, videoLayerName) as PlaylistSecondaryEventItem;
                if (foundItem != null)
                {
                    foundItem.SetPropertiesFromPlaylistEntry();
                }
                else
                {
                    // The observable collection hasn't had time to update with the new name yet..
                    AddExpectedEntry(entry.Name);

                    // Element was added in MediaSequener without having any knowledge of the video or timeline,
                    // thus we need to set up the timeline ourselves by adding the new element.
                    PrepareEntryAndAddTimelineItem(entry);
                }
            }
        }

        /// <summary>
        /// Replaces the view model on every initialization. The old one's handlers, command and key
        /// bindings, time adjuster and items are removed first, so repeated initialization does not
        /// stack bindings on the editor. The overlay manager is stopped and then recreated against
        /// the new view model.
        /// </summary>
        private void SetupViewModel()
        {
            if (timelineEditorViewModel != null)
            {
                timelineEditorViewModel.ItemRemoved -= TimelineEditorViewModelItemRemoved;
                timelineEditorViewModel.PropertyChanged -= TimelineEditorViewModelPropertyChanged;

                foreach (var item in timelineEditorViewModel.CommandBindings)
                {
                    timelineEditor.CommandBindings.Remove(item as CommandBinding);
                }

                foreach (KeyBinding item in timelineEditorViewModel.KeyBindings)
                {
                    timelineEditor.InputBindings.Remove(item);
                }

                timelineEditorViewModel.TimeAdjuster = null;
                timelineEditorViewModel.DragDropHandler = null;
                timelineEditorViewModel.RemoveAllItems();
            }

            if (previewOverlayManager != null)
            {
                previewOverlayManager.Stop();
            }

            // The delete and loop buttons appear only for an entry, not for a plain URI.
            // TimeAdjuster snaps times through AdjustTime.
            timelineEditorViewModel = new VideoTimelineEditorViewModel(this)
            {
                VideoPlayer = timelineEditor,
                ShowAddButton = false,
                ShowDeleteButton = EntryToOperateOn != null && ShowDeleteButton,
                ShowLoopButton = EntryToOperateOn != null,
                LoopingAllowed = EntryToOperateOn != null && EntryToOperateOn.CanBeLooped,
                DragDropHandler = this,
                TimeAdjuster = AdjustTime,
                MarkInOutEnabled = MarkInOutEnabled,
                MarkInOutReadonly = MarkInOutReadonly,
                LoadedAction = VideoPlayerLoadedAction.DoNothing,
                IsPosterFrameVisible = false
            };

            timelineEditorViewModel.ItemRemoved += TimelineEditorViewModelItemRemoved;
            timelineEditorViewModel.PropertyChanged += TimelineEditorViewModelPropertyChanged;

            timelineEditor.CommandBindings.AddRange(timelineEditorViewModel.CommandBindings);
            foreach (KeyBinding item in timelineEditorViewModel.KeyBindings)
            {
                timelineEditor.InputBindings.Add(item);
            }

            timelineEditor.DataContext = timelineEditorViewModel;

            var secondaryEventPreviewPresenter = timelineEditor.GetSecondaryEventPreviewPresenter();

            previewOverlayManager = new HtmlVideoPlayerIntegratedPreviewOverlayManager(
                timelineEditorViewModel, this, secondaryEventPreviewPresenter);
        }

        /// <summary>
        /// Forwards the user's timeline edits to the save strategy, converting mark in and out to
        /// timecodes at the video's frame rate. A freshly loaded video triggers a full
        /// UpdateViewModel and a jump to mark in. This runs under protection, so the strategy's
        /// writes to the entry do not flow back.
        /// </summary>
        private void TimelineEditorViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsReadyToProcessViewModelChanges)
            {
                return;
            }

            using (new EventProtection(this))
            {
                switch (e.PropertyName)
                {
                    case "MarkIn":
                        if (EntryToOperateOn == null || GetVideo(EntryToOperateOn) == null)
                        {
                            break;
                        }

                        var dirtyMarkIn = new TimeCode(timelineEditorViewModel.MarkIn, GetVideo(EntryToOperateOn).FrameRate);
                        saveModule.OnMarkInChanged(dirtyMarkIn, EntryToOperateOn, timelineEditorViewModel.GetAllItems());
                        break;

                    case "MarkOut":
                        if (EntryToOperateOn == null || GetVideo(EntryToOperateOn) == null)
                        {
                            break;
                        }

                        var dirtyMarkOut = new TimeCode(timelineEditorViewModel.MarkOut, GetVideo(EntryToOperateOn).FrameRate);
                        saveModule.OnMarkOutChanged(dirtyMarkOut, EntryToOperateOn);
                        break;

                    case "IsVideoLoopEnabled":
                        if (EntryToOperateOn == null)
                        {
                            break;
                        }

                        saveModule.OnLoopChanged(timelineEditorViewModel.IsVideoLoopEnabled, EntryToOperateOn);
                        break;

                    case "IsVideoLoaded":
                        if (timelineEditorViewModel.IsVideoLoaded)
                        {
                            // Occcurs when the view model does not correctly reflect the
                            // video referenced by the editor.
                            UpdateViewModel();
                            if (timelineEditor is UIElement
                                && VideoTimelineEditor.GotoMarkInCommand.CanExecute(null, timelineEditor))
                            {
                                VideoTimelineEditor.GotoMarkInCommand.Execute(null, timelineEditor);
                            }
                        }

                        break;
                }
            }
        }

        private bool IsVideoLoadedOrNoLowResVideo()
        {
            // This dereferences the video without a null check, so callers must only reach it
            // while the entry resolves to a video or the low-res video is already loaded. Only an
            // empty or null LowresPath counts as having no low-res video.
            return timelineEditorViewModel.IsVideoLoaded || string.IsNullOrEmpty(GetVideo(EntryToOperateOn).LowresPath);
        }

        /// <summary>
        /// Called when properties of <see cref="PreviewServerConfig"/> changes to track changes on the Preview Server URI value.
        /// </summary>
        /// <param name="sender">Instance of sender of the PropertyChanged event.</param>
        /// <param name="e">PropertyChangedEventArgs.</param>
        private void PreviewServerConfigPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a non-empty change of PreviewServerHost rebuilds the client, and an invalid URI
            // leaves it null. Overlays are refreshed in every case, so they pick up the new host
            // or its errors.
            if (e.PropertyName != "PreviewServerHost" || string.IsNullOrEmpty(previewServerConfig.PreviewServerHost))
            {
                return;
            }

            try
            {
                previewServerClient = new PreviewServerClient(new Uri(previewServerConfig.PreviewServerHost));
            }
            catch (Exception)
            {
                previewServerClient = null;
            }
            finally
            {
                // The preview server host changed, make sure it is updated in everywhere.
                if (previewOverlayManager != null)
                {
                    previewOverlayManager.RefreshAll();
                }
            }
        }

        /// <summary>
        /// Mirrors UnHookFromVideo. It subscribes to the parent collection and, when present, the
        /// grandparent collection, to each composite child and the child list, and to the video.
        /// Without a parent nothing is subscribed.
        /// </summary>
        private void HookUpToVideo()
        {
            if (entryToOperateOn.Parent == null)
            {
                return;
            }

            entryToOperateOn.Parent.CollectionChanged += ParentCollectionChanged;
            if (entryToOperateOn.Parent.Parent != null)
            {
                entryToOperateOn.Parent.Parent.CollectionChanged += GrandParentCollectionChanged;
            }

            var group = entryToOperateOn as PlaylistVideoCompositeGroup;
            if (group != null)
            {
                foreach (var item in group.Elements)
                {
                    item.PropertyChanged += EntryPropertyChanged;
                }

                group.Elements.CollectionChanged += ElementsCollectionChanged;
            }

            GetVideo(EntryToOperateOn).PropertyChanged += VideoPropertyChanged;
        }

        /// <summary>
        /// An empty mark in maps to zero. A value that fails to parse at the video's frame rate
        /// leaves the view model unchanged.
        /// </summary>
        private void UpdateViewModelMarkInIfValid()
        {
            var video = GetVideo(EntryToOperateOn);
            if (video == null)
            {
                return;
            }

            var markIn = video.MarkIn;
            if (string.IsNullOrEmpty(markIn))
            {
                timelineEditorViewModel.MarkIn = new TimeSpan(0);
                return;
            }

            TimeCode tcMarkin;
            if (TimeCode.TryParse(markIn, out tcMarkin, video.FrameRate))
            {
                timelineEditorViewModel.MarkIn = tcMarkin.ToTimeSpan();
            }
        }

        /// <summary>
        /// Follows the same rules as UpdateViewModelMarkInIfValid, applied to mark out.
        /// </summary>
        private void UpdateViewModelMarkOutIfValid()
        {
            var video = GetVideo(EntryToOperateOn);
            if (video == null)
            {
                return;
            }

            var markOut = video.MarkOut;
            if (string.IsNullOrEmpty(markOut))
            {
                timelineEditorViewModel.MarkOut = new TimeSpan(0);
                return;
            }

            TimeCode tcMarkout;
            if (TimeCode.TryParse(markOut, out tcMarkout, video.FrameRate))
            {
                timelineEditorViewModel.MarkOut = tcMarkout.ToTimeSpan();
            }
        }

        private void SetViewModelLoop()
        {
            var video = GetVideo(EntryToOperateOn);
            if (video != null)
            {
                timelineEditorViewModel.IsVideoLoopEnabled = video.Loop;
            }
        }

        /// <summary>
        /// Start and End must stay balanced. EventProtection pairs them through using blocks, and
        /// InitializeEditor pairs them through finally.
        /// </summary>
        private void StartEventProtection()
        {
            eventProtectionCounter++;
        }

        private void EndEventProtection()
        {
            eventProtectionCounter--;
        }

        private bool IsEventProtected()
        {
            return eventProtectionCounter > 0;
        }

        /// <summary>
        /// Expected names are added when this class creates an overlay and are consumed in
        /// AddTimelineItem. Remove takes out one occurrence of a name.
        /// </summary>
        private void AddExpectedEntry(string name)
        {
            expectedNewEntries.Add(name);
        }

        private void RemoveExpectedEntry(string name)
        {
            expectedNewEntries.Remove(name);
        }

        private bool IsExpectingEntry(string name)
        {
            return expectedNewEntries.Contains(name);
        }

        /// <summary>
        /// Applies server-side changes to the video's mark in, mark out and loop. It skips them
        /// under protection, before the video is ready, or when ShouldUpdateViewModel reports that
        /// the change must not or need not be applied.
        /// </summary>
        private void VideoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsEventProtected() || !IsVideoLoadedOrNoLowResVideo())
            {
                return;
            }

            using (new EventProtection(this))
            {
                switch (e.PropertyName)
                {
                    case "MarkIn":
                        if (!ShouldUpdateViewModel())
                        {
                            return;
                        }
                        
                        UpdateViewModelMarkInIfValid();
                        break;

                    case "MarkOut":
                        if (!ShouldUpdateViewModel())
                        {
                            return;
                        }

                        UpdateViewModelMarkOutIfValid();
                        break;

                    case "Loop":
                        if (!ShouldUpdateViewModel())
                        {
                            return;
                        }

                        SetViewModelLoop();
                        break;
                }
            }
        }

        private void TimelineEditorLoaded(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited, so the Loaded handler returns while initialization
            // continues.
            SetLoadedAsync();
        }

        /// <summary>
        /// Detaches from the preview config and the entry, and closes the video. The entry and the
        /// loaded flag stay set.
        /// </summary>
        private void TimelineEditorUnloaded(object sender, RoutedEventArgs e)
        {
            if (previewServerConfig != null)
            {
                previewServerConfig.PropertyChanged -= PreviewServerConfigPropertyChanged;
            }

            UnHookFromVideo();
            timelineEditor.CloseVideo();
        }

        /// <summary>
        /// Ignored when no entry is being edited. Becoming dirty first fills every unset dirty
        /// value from the video, and then the listeners are told.
        /// </summary>
        private void SaveModuleIsDirtyChanged(bool newValue)
        {
            if (entryToOperateOn == null)
            {
                // This can happen when we toggle the "SaveExplicitly bool" and the editor is reloaded by the caller.
                // The dirty stuff is then forwarded to the new editor button the old class is still firing the raw
                // events.
                return;
            }

            if (newValue)
            {
                MakeEverythingDirty();
            }

            var handler = IsDirtyChanged;
            if (handler != null)
            {
                handler(newValue);
            }
        }

        /// <summary>
        /// Copies the video's current mark in, mark out and loop into any dirty value that is still
        /// null, so once one value is dirty the save strategy holds all three. A mark string that
        /// does not parse leaves its dirty value null.
        /// </summary>
        private void MakeEverythingDirty()
        {
            var video = GetVideo(entryToOperateOn);
            if (video == null)
            {
                return;
            }

            TimeCode timecode;
            if (DirtyMarkIn == null && TimeCode.TryParse(video.MarkIn, out timecode, video.FrameRate))
            {
                saveModule.DirtyMarkIn = timecode;
            }

            if (DirtyMarkOut == null && TimeCode.TryParse(video.MarkOut, out timecode, video.FrameRate))
            {
                saveModule.DirtyMarkOut = timecode;
            }

            if (DirtyLoop == null)
            {
                saveModule.DirtyLoop = video.Loop;
            }
        }

        /// <summary>
        /// Decides whether a server change may overwrite the view model. When clean, it may. When
        /// dirty without ReloadPageOnServerChange, a warning is logged and the local edits are
        /// kept. When dirty with it, the dirty state is discarded and the whole view model is
        /// reloaded here, so false tells the caller not to apply the single change again.
        /// </summary>
        private bool ShouldUpdateViewModel()
        {
            if (!IsDirty)
            {
                // This is a good place to check this. We don't have to update the viewmodel if IsDirty == true, since
                // IsDirtyChanged then have dealt with that exact problem.
                return true;
            }

            if (!ReloadPageOnServerChange)
            {
                AppLog.Warning("The currently read video was updated on Media Sequencer.");
                return false;
            }

            ClearDirtyStateAndUpdateViewModel();
            return false;
        }

        /// <summary>
        /// Clears the dirty state even when no video is being edited, then reloads under protection
        /// so the writes are not reported back.
        /// </summary>
        private void ClearDirtyStateAndUpdateViewModel()
        {
            saveModule.ClearDirtyState();

            if (GetVideo(entryToOperateOn) == null)
            {
                return;
            }

            using (new EventProtection(this))
            {
                UpdateViewModel();
            }
        }

        /// <summary>
        /// Registration needs a model. An entry without one stays unregistered, and
        /// isDispatcherControllerRegistered stays false.
        /// </summary>
        private void RegisterDispatcherForEntryToOperateOnIfPossible()
        {
            if (entryToOperateOn == null || entryToOperateOn.Model == null)
            {
                return;
            }

            entryToOperateOn.Model.RegisterDispatcherController(entryDispatcherController);
            isDispatcherControllerRegistered = true;
        }

        /// <summary>
        /// Scope guard around the protection counter. Dispose releases the counter once, and later
        /// calls do nothing.
        /// </summary>
        private sealed class EventProtection : IDisposable
        {
            private PlaylistVideoTimelineIntegrator protectedIntegrator;

            public EventProtection(PlaylistVideoTimelineIntegrator protectedIntegrator)
            {
                this.protectedIntegrator = protectedIntegrator;
                this.protectedIntegrator.StartEventProtection();
            }

            public void Dispose()
            {
                if (protectedIntegrator != null)
                {
                    protectedIntegrator.EndEventProtection();
                    protectedIntegrator = null;
                }
            }
        }

        private sealed class EntryDispatcherController : ElementDispatcherController
        {
            private readonly PlaylistVideoTimelineIntegrator parentIntegrator;

            public EntryDispatcherController(PlaylistVideoTimelineIntegrator parentIntegrator)
            {
                this.parentIntegrator = parentIntegrator;
            }

            /// <summary>
            /// Answers false for every node.
            /// </summary>
            public override bool IsReuseAllowed(object node)
            {
                return false;
            }
        }

        /// <summary>
        /// Passes the span through TimeCode at the video's frame rate, so times land on frame
        /// boundaries. With no video, or a frame rate that is zero, negative, NaN or infinite, the
        /// span is returned unchanged.
        /// </summary>
        private TimeSpan AdjustTime(TimeSpan span)
        {
            var video = GetVideo(EntryToOperateOn);
            var frameRate = video != null ? video.FrameRate : 0;
            if (double.IsInfinity(frameRate) || double.IsNaN(frameRate) || frameRate <= 0)
            {
                return span;
            }

            return new TimeCode(span, frameRate).ToTimeSpan();
        }
    }
}
