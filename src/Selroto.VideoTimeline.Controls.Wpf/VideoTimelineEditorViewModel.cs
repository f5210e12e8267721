using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Selroto.VideoTimeline.Controls.Wpf.Timeline;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    /// <summary>
    /// The data behind a <see cref="VideoTimelineEditor"/>: the video to show, the secondary
    /// events grouped into tracks by layer, mark in/out, poster frame and the editing flags. The
    /// host module creates it, attaches the editor as VideoPlayer, adds CommandBindings and
    /// KeyBindings to the editor and makes it the editor's DataContext. Adding and editing items
    /// go through the host service; the host answers with ItemSelected and ItemEdited.
    /// </summary>
    public class VideoTimelineEditorViewModel : INotifyPropertyChanged
    {
        private static readonly TimeSpan DefaultItemDuration = TimeSpan.FromSeconds(5);
        private const string DefaultTrackName = "Overlays";

        private readonly IVideoHostService hostService;
        private readonly ObservableCollection<SecondaryEventTrack> tracks = new ObservableCollection<SecondaryEventTrack>();
        private readonly ObservableCollection<string> errorMessages = new ObservableCollection<string>();
        private readonly CommandBindingCollection commandBindings;
        private readonly List<KeyBinding> keyBindings;

        private Uri videoPreview;
        private TimeSpan duration;
        private TimeSpan markIn;
        private TimeSpan markOut;
        private TimeSpan posterFramePosition;
        private bool markInOutEnabled = true;
        private bool markInOutReadonly;
        private bool isPosterFrameVisible = true;
        private bool isVideoLoaded;
        private bool isTimelineSetup;
        private bool isEnabled = true;
        private bool isTimelineEditingEnabled = true;
        private bool isVideoLoopEnabled;
        private bool loopingAllowed = true;
        private bool showAddButton = true;
        private bool showDeleteButton = true;
        private bool showLoopButton = true;
        private string timelineName;
        private string videoTitle;
        private string loadingStatus;
        private string videoLoadingErrorMessage;
        private int internalChangesCounter;
        private bool isTimelineValid = true;

        public VideoTimelineEditorViewModel(IVideoHostService hostService)
        {
            if (hostService == null)
            {
                throw new ArgumentNullException("hostService");
            }
            this.hostService = hostService;
            hostService.ItemSelected += OnHostItemSelected;
            hostService.ItemEdited += OnHostItemEdited;

            commandBindings = new CommandBindingCollection
            {
                new CommandBinding(ApplicationCommands.New, (s, e) => hostService.SelectItemToAdd(),
                                   (s, e) => e.CanExecute = CanEditTimeline && ShowAddButton),
                new CommandBinding(ApplicationCommands.Delete, ExecuteDelete, CanExecuteDelete),
                new CommandBinding(ApplicationCommands.Open, ExecuteOpen, CanExecuteOpen)
            };
            keyBindings = new List<KeyBinding>
            {
                new KeyBinding(ApplicationCommands.Delete, Key.Delete, ModifierKeys.None),
                new KeyBinding(ApplicationCommands.New, Key.Insert, ModifierKeys.None)
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after an item was added to the timeline.
        /// </summary>
        public event Action<SecondaryEventItem> ItemAdded;

        /// <summary>
        /// Raised after an item was removed from the timeline.
        /// </summary>
        public event Action<SecondaryEventItem> ItemRemoved;

        /// <summary>
        /// Raised after the host reported an edit of the item's data element, so its preview is
        /// out of date.
        /// </summary>
        public event Action<SecondaryEventItem> ItemEdited;

        /// <summary>
        /// Raised whenever the timeline data changes (items, their times, marks, poster frame or
        /// name), except between Begin- and EndInternalTimelineDataChanges.
        /// </summary>
        public event EventHandler LayersChangedEvent;

        #region Collaborators

        public IVideoPlayer VideoPlayer { get; set; }

        /// <summary>
        /// Receives drops of items onto the timeline; null refuses drops.
        /// </summary>
        public IDragDrop DragDropHandler { get; set; }

        /// <summary>
        /// Snaps a time to what the host can store, such as whole frames; null keeps times as
        /// they are.
        /// </summary>
        public Func<TimeSpan, TimeSpan> TimeAdjuster { get; set; }

        public IVdfService VdfService { get; set; }

        public CommandBindingCollection CommandBindings
        {
            get { return commandBindings; }
        }

        public IEnumerable<KeyBinding> KeyBindings
        {
            get { return keyBindings; }
        }

        #endregion

        #region Bound state

        public ObservableCollection<SecondaryEventTrack> Tracks
        {
            get { return tracks; }
        }

        public ObservableCollection<string> ErrorMessages
        {
            get { return errorMessages; }
        }

        /// <summary>
        /// The URL of the video the player shows; about:blank for a timeline without video.
        /// </summary>
        public Uri VideoPreview
        {
            get { return videoPreview; }
            set { Set(ref videoPreview, value); }
        }

        /// <summary>
        /// The timeline length; it may exceed the video's.
        /// </summary>
        public TimeSpan Duration
        {
            get { return duration; }
            set
            {
                if (Set(ref duration, value) && markOut == TimeSpan.Zero)
                {
                    OnPropertyChanged("MarkOut");
                }
            }
        }

        public TimeSpan MarkIn
        {
            get { return markIn; }
            set
            {
                if (Set(ref markIn, value))
                {
                    OnTimelineChanged();
                }
            }
        }

        /// <summary>
        /// Zero means no mark out; the getter then returns the end of the timeline.
        /// </summary>
        public TimeSpan MarkOut
        {
            get { return markOut == TimeSpan.Zero ? duration : markOut; }
            set
            {
                if (Set(ref markOut, value))
                {
                    OnTimelineChanged();
                }
            }
        }

        public TimeSpan PosterFramePosition
        {
            get { return posterFramePosition; }
            set
            {
                if (Set(ref posterFramePosition, value))
                {
                    OnTimelineChanged();
                }
            }
        }

        public bool MarkInOutEnabled
        {
            get { return markInOutEnabled; }
            set { Set(ref markInOutEnabled, value); }
        }

        public bool MarkInOutReadonly
        {
            get { return markInOutReadonly; }
            set { Set(ref markInOutReadonly, value); }
        }

        public bool IsPosterFrameVisible
        {
            get { return isPosterFrameVisible; }
            set { Set(ref isPosterFrameVisible, value); }
        }

        /// <summary>
        /// Set by the editor once the video has loaded and the player is shown.
        /// </summary>
        public bool IsVideoLoaded
        {
            get { return isVideoLoaded; }
            set { Set(ref isVideoLoaded, value); }
        }

        /// <summary>
        /// Set by the editor once the timeline is ready for editing after a load.
        /// </summary>
        public bool IsTimelineSetup
        {
            get { return isTimelineSetup; }
            set { Set(ref isTimelineSetup, value); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { Set(ref isEnabled, value); }
        }

        /// <summary>
        /// When false, items can be neither added, removed nor opened for editing.
        /// </summary>
        public bool IsTimelineEditingEnabled
        {
            get { return isTimelineEditingEnabled; }
            set { Set(ref isTimelineEditingEnabled, value); }
        }

        public bool IsVideoLoopEnabled
        {
            get { return isVideoLoopEnabled; }
            set { Set(ref isVideoLoopEnabled, value); }
        }

        public bool LoopingAllowed
        {
            get { return loopingAllowed; }
            set { Set(ref loopingAllowed, value); }
        }

        public bool ShowAddButton
        {
            get { return showAddButton; }
            set { Set(ref showAddButton, value); }
        }

        public bool ShowDeleteButton
        {
            get { return showDeleteButton; }
            set { Set(ref showDeleteButton, value); }
        }

        public bool ShowLoopButton
        {
            get { return showLoopButton; }
            set { Set(ref showLoopButton, value); }
        }

        public string TimelineName
        {
            get { return timelineName; }
            set
            {
                if (Set(ref timelineName, value))
                {
                    OnTimelineChanged();
                }
            }
        }

        public string VideoTitle
        {
            get { return videoTitle; }
            set { Set(ref videoTitle, value); }
        }

        public double FrameRate { get; set; }

        public string LoadingStatus
        {
            get { return loadingStatus; }
            set { Set(ref loadingStatus, value); }
        }

        /// <summary>
        /// Null or empty while the video loaded, or is loading, without error.
        /// </summary>
        public string VideoLoadingErrorMessage
        {
            get { return videoLoadingErrorMessage; }
            set { Set(ref videoLoadingErrorMessage, value); }
        }

        /// <summary>
        /// What the editor does once the video is shown.
        /// </summary>
        public VideoPlayerLoadedAction LoadedAction { get; set; }

        #endregion

        #region Loading

        /// <summary>
        /// Shows the video at the URI and waits until the player loaded it. A positive duration
        /// makes the timeline that long, even past the end of the video. A failed load sets
        /// VideoLoadingErrorMessage and throws MediaLoadingFailedException. Must be called on the
        /// editor's thread.
        /// </summary>
        public Task LoadVideo(Uri uri, CancellationToken cancellationToken, TimeSpan timelineDuration = default(TimeSpan))
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            return LoadAsync(uri, cancellationToken, timelineDuration);
        }

        /// <summary>
        /// Sets up a timeline of the given length with no video behind it.
        /// </summary>
        public Task InitializeIndependentTimeline(CancellationToken cancellationToken, TimeSpan timelineDuration)
        {
            return LoadAsync(new Uri("about:blank"), cancellationToken, timelineDuration);
        }

        /// <summary>
        /// The load failed for good: the message is kept as the video loading error and shown.
        /// </summary>
        public void AbortTimelineLoading(string errorMessage)
        {
            VideoLoadingErrorMessage = errorMessage;
            LoadingStatus = string.Empty;
            ShowRedErrorMessageBox(errorMessage);
        }

        public void ShowRedErrorMessageBox(string message)
        {
            errorMessages.Add(message);
        }

        public TimeSpan AdjustTime(TimeSpan time)
        {
            return TimeAdjuster != null ? TimeAdjuster(time) : time;
        }

        /// <summary>
        /// Changes made until the matching End call raise no LayersChangedEvent. Calls nest.
        /// </summary>
        public void BeginInternalTimelineDataChanges()
        {
            internalChangesCounter++;
        }

        public void EndInternalTimelineDataChanges()
        {
            internalChangesCounter--;
        }

        #endregion

        #region Items

        public void AddItem(SecondaryEventItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            GetOrCreateTrack(item.TrackName).Items.Add(item);
            item.PropertyChanged += OnItemPropertyChanged;

            var handler = ItemAdded;
            if (handler != null)
            {
                handler(item);
            }
            UpdateTimelineValidity();
            OnTimelineChanged();
        }

        /// <summary>
        /// Removes every item with the given id.
        /// </summary>
        public void RemoveItem(string id)
        {
            foreach (var item in GetAllItems().Where(item => item.Id == id).ToList())
            {
                RemoveItem(item);
            }
        }

        public void RemoveAllItems()
        {
            foreach (var item in GetAllItems().ToList())
            {
                RemoveItem(item);
            }
        }

        public SecondaryEventItem FindItem(string id, string trackName)
        {
            return GetAllItems().FirstOrDefault(item => item.Id == id && item.TrackName == trackName);
        }

        /// <summary>
        /// A snapshot of the items of all tracks.
        /// </summary>
        public IEnumerable<SecondaryEventItem> GetAllItems()
        {
            return tracks.SelectMany(track => track.Items).ToList();
        }

        #endregion

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool CanEditTimeline
        {
            get { return isEnabled && isTimelineEditingEnabled; }
        }

        private async Task LoadAsync(Uri uri, CancellationToken cancellationToken, TimeSpan timelineDuration)
        {
            IsVideoLoaded = false;
            IsTimelineSetup = false;
            VideoLoadingErrorMessage = null;
            // The editor binds the player's source to this; the change resets its loaded signal.
            VideoPreview = uri;

            var player = VideoPlayer;
            try
            {
                // The wait blocks, so it runs off the editor's thread.
                await Task.Run(() => player.WaitUntilVideoIsLoaded(cancellationToken), cancellationToken).ConfigureAwait(true);
            }
            catch (MediaLoadingFailedException ex)
            {
                VideoLoadingErrorMessage = ex.Message;
                throw;
            }

            if (timelineDuration > TimeSpan.Zero)
            {
                player.SetTimelineDuration(timelineDuration);
            }
            Duration = player.VideoDuration;
        }

        private SecondaryEventTrack GetOrCreateTrack(string trackName)
        {
            var track = tracks.FirstOrDefault(t => t.Name == trackName);
            if (track == null)
            {
                track = new SecondaryEventTrack(trackName);
                tracks.Add(track);
            }
            return track;
        }

        private void RemoveItem(SecondaryEventItem item)
        {
            var track = tracks.FirstOrDefault(t => t.Items.Contains(item));
            if (track == null)
            {
                return;
            }
            track.Items.Remove(item);
            if (track.Items.Count == 0)
            {
                tracks.Remove(track);
            }
            item.PropertyChanged -= OnItemPropertyChanged;

            var handler = ItemRemoved;
            if (handler != null)
            {
                handler(item);
            }
            UpdateTimelineValidity();
            OnTimelineChanged();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = (SecondaryEventItem)sender;
            switch (e.PropertyName)
            {
                case "TrackName":
                    // The item moves to the track of its new layer.
                    var oldTrack = tracks.FirstOrDefault(t => t.Items.Contains(item));
                    if (oldTrack != null && oldTrack.Name != item.TrackName)
                    {
                        oldTrack.Items.Remove(item);
                        if (oldTrack.Items.Count == 0)
                        {
                            tracks.Remove(oldTrack);
                        }
                        GetOrCreateTrack(item.TrackName).Items.Add(item);
                    }
                    OnTimelineChanged();
                    break;
                case "Id":
                case "StartTime":
                case "Duration":
                case "Description":
                    OnTimelineChanged();
                    break;
                case "IsIntersecting":
                case "IsExcluded":
                    UpdateTimelineValidity();
                    break;
            }
        }

        private void OnTimelineChanged()
        {
            if (internalChangesCounter > 0)
            {
                return;
            }
            var handler = LayersChangedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A timeline is valid while no item collides with another or lies outside mark in/out;
        /// the host is told each time that changes.
        /// </summary>
        private void UpdateTimelineValidity()
        {
            var isValid = !GetAllItems().Any(item => item.IsIntersecting || item.IsExcluded);
            if (isValid == isTimelineValid)
            {
                return;
            }
            isTimelineValid = isValid;
            hostService.TimelineValidityChanged(isValid);
        }

        /// <summary>
        /// The host picked an item to add: it is placed at the current video position on the
        /// first track, for the default length or what is left of the timeline.
        /// </summary>
        private void OnHostItemSelected(object sender, ItemSelectedEventArgs e)
        {
            var startTime = AdjustTime(VideoPlayer != null ? VideoPlayer.VideoPosition : TimeSpan.Zero);
            var itemDuration = DefaultItemDuration;
            if (duration > startTime && duration - startTime < itemDuration)
            {
                itemDuration = duration - startTime;
            }

            AddItem(new SecondaryEventItem
            {
                Id = e.Uri,
                Description = e.Description,
                TrackName = tracks.Count > 0 ? tracks[0].Name : DefaultTrackName,
                StartTime = startTime,
                Duration = itemDuration
            });
        }

        /// <summary>
        /// Items showing the edited element take its new id and description; a cancelled edit
        /// changes nothing.
        /// </summary>
        private void OnHostItemEdited(object sender, ItemEditedEventArgs e)
        {
            if (e.Cancelled)
            {
                return;
            }
            foreach (var item in GetAllItems().Where(item => item.Id == e.OldUri))
            {
                item.Id = e.NewUri;
                if (e.Description != null)
                {
                    item.Description = e.Description;
                }
                var handler = ItemEdited;
                if (handler != null)
                {
                    handler(item);
                }
            }
        }

        private void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanEditTimeline && ShowDeleteButton && GetAllItems().Any(item => item.IsSelected);
        }

        private void ExecuteDelete(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var item in GetAllItems().Where(item => item.IsSelected).ToList())
            {
                RemoveItem(item);
            }
        }

        /// <summary>
        /// Opening (double-clicking) an item asks the host to edit its data element. The
        /// parameter is the item's container on the timeline, or the item itself.
        /// </summary>
        private void CanExecuteOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanEditTimeline && GetItemFromParameter(e.Parameter) != null;
        }

        private void ExecuteOpen(object sender, ExecutedRoutedEventArgs e)
        {
            var item = GetItemFromParameter(e.Parameter);
            if (item != null && item.Id != null)
            {
                hostService.EditItem(item.Id);
            }
        }

        private static SecondaryEventItem GetItemFromParameter(object parameter)
        {
            var trackItem = parameter as TrackItem;
            return (trackItem != null ? trackItem.Content : parameter) as SecondaryEventItem;
        }

        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
