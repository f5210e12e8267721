/*
 * Extends the HTML video player with a timeline that can be longer than the media and with image
 * overlays previewing secondary event items. TimelinePosition and MediaPosition are kept in step:
 * while playing, the media position is copied into the timeline, and a timeline change seeks the
 * media, clamped to the media end. The part of the timeline past the media end is published as
 * UnavailableRanges. Items asked to be previewed before the HTML player is ready are stored with
 * no overlay group and get one when it becomes ready. After that, each item's property changes
 * update its group, and preview errors from the player are written back to the matching item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

using JetBrains.Annotations;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    public class PilotVideoPlayerWithOverlays : PilotVideoPlayer, ISecondaryEventPreviewPresenter
    {
        /// <summary>
        /// Two-way by default; zero means no timeline length is set, in which case
        /// OnMediaDurationChanged adopts the media duration and CoerceStopPosition applies no cap.
        /// </summary>
        public static readonly DependencyProperty TimelineDurationProperty =
            DependencyProperty.Register(
                "TimelineDuration",
                typeof (TimeSpan),
                typeof (PilotVideoPlayerWithOverlays),
                new FrameworkPropertyMetadata(
                    TimeSpan.Zero,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnTimelineDurationChanged));

        /// <summary>
        /// Two-way by default; changes seek the media through OnTimelinePositionChanged.
        /// </summary>
        public static readonly DependencyProperty TimelinePositionProperty =
            DependencyProperty.Register(
                "TimelinePosition",
                typeof (TimeSpan),
                typeof (PilotVideoPlayerWithOverlays),
                new FrameworkPropertyMetadata(
                    TimeSpan.Zero,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnTimelinePositionChanged));

        /// <summary>
        /// Read-only registration, so only this class can set UnavailableRanges.
        /// </summary>
        private static readonly DependencyPropertyKey UnavailableRangesPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "UnavailableRanges",
                typeof (TimelineRanges),
                typeof (PilotVideoPlayerWithOverlays),
                new PropertyMetadata(TimelineRanges.Empty));

        /// <summary>
        /// A null value marks an item waiting for the HTML player to become ready; a non-null group
        /// means its overlays exist and the item's PropertyChanged is subscribed.
        /// </summary>
        [NotNull] private readonly
            System.Collections.Generic.Dictionary<SecondaryEventItem, HtmlMediaPlayerOverlayGroup>
            previewedSecondaryEventItems;

        /// <summary>
        /// Set in ConfigureAndSaveHtmlMediaPlayer; the code using it runs only once the player is
        /// ready or for items that already have a group.
        /// </summary>
        [CanBeNull] private HtmlMediaPlayerWithOverlays htmlMediaPlayer;
        /// <summary>
        /// Set while this class moves the media position itself (clamping to the media end or
        /// correcting the paused frame), so OnMediaPositionChanged does not copy that position back
        /// into TimelinePosition.
        /// </summary>
        private bool isMediaPositionBeingChangedInternally;

        public PilotVideoPlayerWithOverlays()
        {
            previewedSecondaryEventItems =
                new System.Collections.Generic.Dictionary<SecondaryEventItem, HtmlMediaPlayerOverlayGroup>();
        }

        public TimeSpan TimelineDuration
        {
            get { return (TimeSpan) GetValue(TimelineDurationProperty); }
            set
            {
                ThrowIfDisposed();
                SetValue(TimelineDurationProperty, value);
            }
        }

        public TimeSpan TimelinePosition
        {
            get { return (TimeSpan) GetValue(TimelinePositionProperty); }
            set
            {
                ThrowIfDisposed();
                SetValue(TimelinePositionProperty, value);
            }
        }

        [NotNull]
        public TimelineRanges UnavailableRanges
        {
            get { return (TimelineRanges) GetValue(UnavailableRangesPropertyKey.DependencyProperty); }
            private set { SetValue(UnavailableRangesPropertyKey, value); }
        }

        /// <summary>
        /// Duplicate requests are ignored; before the player is ready the item is kept with a null
        /// group and picked up by OnHtmlMediaPlayerReadyToUse.
        /// </summary>
        public void PreviewSecondaryEventItem([NotNull] SecondaryEventItem item)
        {
            if (item == null) throw new ArgumentNullException("item");

            if (previewedSecondaryEventItems.ContainsKey(item))
                return;

            if (IsReadyToUse)
                CreateOverlayGroupForSecondaryEventItem(item);
            else
                previewedSecondaryEventItems.Add(item, null);
        }

        /// <summary>
        /// The handler is removed only when a group exists, because the subscription is made only
        /// together with group creation.
        /// </summary>
        public void StopPreviewingSecondaryEventItem([NotNull] SecondaryEventItem item)
        {
            HtmlMediaPlayerOverlayGroup overlayGroup;

            if (!previewedSecondaryEventItems.TryGetValue(item, out overlayGroup))
                return;

            previewedSecondaryEventItems.Remove(item);

            if (overlayGroup != null)
            {
                item.PropertyChanged -= OnPreviewedSecondaryEventItemPropertyChanged;
                htmlMediaPlayer.DeleteOverlayGroup(overlayGroup);
            }
        }

        /// <summary>
        /// ToArray is needed because CreateOverlayGroupForSecondaryEventItem writes into the
        /// dictionary, which would break the lazy query while it is being enumerated.
        /// </summary>
        protected override void OnHtmlMediaPlayerReadyToUse(object sender, EventArgs e)
        {
            base.OnHtmlMediaPlayerReadyToUse(sender, e);

            IEnumerable<SecondaryEventItem> itemsToPreview = previewedSecondaryEventItems
                                                           .Where(pair => pair.Value == null)
                                                           .Select(pair => pair.Key);

            foreach (SecondaryEventItem item in itemsToPreview.ToArray())
                CreateOverlayGroupForSecondaryEventItem(item);
        }

        /// <summary>
        /// Only a playing media drives the timeline; when paused, the timeline drives the media
        /// instead.
        /// </summary>
        protected override void OnMediaPositionChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnMediaPositionChanged(e);
            if (isMediaPositionBeingChangedInternally || !IsPlaying)
                return;
            TimelinePosition = MediaPosition;
        }

        /// <summary>
        /// For example, a media of 90 s with a zero timeline duration sets the timeline to 90 s, so
        /// no range is unavailable. The timeline position is then reapplied, unless it lies past
        /// the new media end.
        /// </summary>
        protected override void OnMediaDurationChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnMediaDurationChanged(e);

            if (TimelineDuration == TimeSpan.Zero)
                TimelineDuration = MediaDuration;

            if (MediaPosition != TimelinePosition && TimelinePosition <= MediaDuration)
                MediaPosition = TimelinePosition;

            UpdateUnavailableRanges();
        }

        protected virtual void OnTimelineDurationChanged(DependencyPropertyChangedEventArgs e)
        {
            ThrowIfDisposed();

            if (!IsReadyToUse)
                return;

            UpdateUnavailableRanges();
        }

        /// <summary>
        /// For example, with a 120 s timeline position and 90 s of media, the media is moved to 90
        /// s under the internal flag, so TimelinePosition stays at 120 s instead of being pulled
        /// back.
        /// </summary>
        protected virtual void OnTimelinePositionChanged(DependencyPropertyChangedEventArgs e)
        {
            ThrowIfDisposed();

            if (!IsReadyToUse)
                return;

            // Overlay visibility follows the timeline position even when it lies past the media
            // end.
            htmlMediaPlayer.UpdateOverlayVisibility(TimelinePosition.TotalSeconds);

            if (TimelinePosition <= MediaDuration)
            {
                MediaPosition = TimelinePosition;
            }
            else
            {
                isMediaPositionBeingChangedInternally = true;
                try
                {
                    MediaPosition = MediaDuration;
                }
                finally
                {
                    isMediaPositionBeingChangedInternally = false;
                }
            }
        }

        /// <summary>
        /// Resetting to zero while no media is loaded or loading lets OnMediaDurationChanged adopt
        /// the next media's duration; this runs before the base handler.
        /// </summary>
        protected override void OnMediaStateChanged(DependencyPropertyChangedEventArgs e)
        {
            var mediaState = (PilotVideoPlayerMediaState) e.NewValue;
            if (mediaState == PilotVideoPlayerMediaState.NoMedia || mediaState == PilotVideoPlayerMediaState.Loading)
                TimelineDuration = TimeSpan.Zero;

            base.OnMediaStateChanged(e);
        }

        /// <summary>
        /// The base frame correction moves the media position; the flag keeps that move from being
        /// copied into TimelinePosition.
        /// </summary>
        protected override void CorrectDisplayedFrameOnPause()
        {
            isMediaPositionBeingChangedInternally = true;
            try
            {
                base.CorrectDisplayedFrameOnPause();
            }
            finally
            {
                isMediaPositionBeingChangedInternally = false;
            }
        }

        /// <summary>
        /// Caps the base result at a non-zero timeline duration; for example, a result of 100 s
        /// with an 80 s timeline becomes 80 s.
        /// </summary>
        protected override TimeSpan CoerceStopPosition(TimeSpan raw)
        {
            TimeSpan result = base.CoerceStopPosition(raw);
            if (TimelineDuration != TimeSpan.Zero && result > TimelineDuration)
                return TimelineDuration;
            return result;
        }

        /// <summary>
        /// Supplies the overlay-capable player that ConfigureAndSaveHtmlMediaPlayer requires.
        /// </summary>
        protected override HtmlMediaPlayer CreateHtmlMediaPlayer([NotNull] WebBrowser browser)
        {
            return new HtmlMediaPlayerWithOverlays(browser);
        }

        protected override void ConfigureAndSaveHtmlMediaPlayer([NotNull] HtmlMediaPlayer htmlMediaPlayer)
        {
            base.ConfigureAndSaveHtmlMediaPlayer(htmlMediaPlayer);

            // Any other player type is rejected, since the overlay methods need
            // HtmlMediaPlayerWithOverlays.
            this.htmlMediaPlayer = htmlMediaPlayer as HtmlMediaPlayerWithOverlays;
            if (this.htmlMediaPlayer == null)
                throw new ArgumentException("PilotVideoPlayerWithOverlays needs an " +
                                            "HtmlMediaPlayerWithOverlays to operate.", "htmlMediaPlayer");

            this.htmlMediaPlayer.PreviewError += HtmlMediaPlayerOnPreviewError;
        }

        private static void OnTimelineDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PilotVideoPlayerWithOverlays) d).OnTimelineDurationChanged(e);
        }

        private static void OnTimelinePositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PilotVideoPlayerWithOverlays) d).OnTimelinePositionChanged(e);
        }

        /// <summary>
        /// For example, 90 s of media on a 120 s timeline gives one unavailable range from 90 s to
        /// 120 s; otherwise the ranges are empty.
        /// </summary>
        private void UpdateUnavailableRanges()
        {
            if (MediaDuration < TimelineDuration)
            {
                var range = new TimeRange(MediaDuration, TimelineDuration);
                UnavailableRanges = new TimelineRanges(new[] {range});
            }
            else
            {
                UnavailableRanges = TimelineRanges.Empty;
            }
        }

        /// <summary>
        /// The group gets the item's bounds, error states and images before it is stored and the
        /// item is subscribed, so later property changes always find their group.
        /// </summary>
        private void CreateOverlayGroupForSecondaryEventItem([NotNull] SecondaryEventItem item)
        {
            HtmlMediaPlayerOverlayGroup overlayGroup = htmlMediaPlayer.CreateOverlayGroup(item.StartTime.TotalSeconds,
                                                                                          item.Duration.TotalSeconds);

            htmlMediaPlayer.SetOverlayGroupPreviewErrorMessage(overlayGroup, item.PreviewErrorMessage);
            htmlMediaPlayer.SetOverlayGroupInOutMarkerErrorMessage(overlayGroup, item.IsExcluded);
            htmlMediaPlayer.SetOverlayGroupIntersectingErrorMessage(overlayGroup, item.IsIntersecting);

            SetOverlays(item, overlayGroup);

            previewedSecondaryEventItems[item] = overlayGroup;

            item.PropertyChanged += OnPreviewedSecondaryEventItemPropertyChanged;
        }

        /// <summary>
        /// Each preview image becomes one overlay with its position and duration in seconds; a null
        /// image set clears the group's overlays.
        /// </summary>
        private void SetOverlays([NotNull] SecondaryEventItem item, [NotNull] HtmlMediaPlayerOverlayGroup overlayGroup)
        {
            if (item.PreviewImageSet != null)
            {
                IEnumerable<HtmlMediaPlayerOverlay> overlays =
                    item.PreviewImageSet.PreviewImages.Select(previewImage =>
                                                               new HtmlMediaPlayerOverlay
                                                               {
                                                                   ImageUrl = previewImage.Url,
                                                                   RelativeInTime = previewImage.Position.TotalSeconds,
                                                                   Duration = previewImage.Duration.TotalSeconds
                                                               });

                htmlMediaPlayer.SetOverlaysInGroup(overlayGroup, overlays);
            }
            else
            {
                htmlMediaPlayer.ClearOverlayGroup(overlayGroup);
            }
        }

        /// <summary>
        /// Finds items by the group reference and writes the player's message to them. If an item
        /// then raises PropertyChanged, the equality check in the PreviewErrorMessage case keeps
        /// the same message from being sent back to the group.
        /// </summary>
        private void HtmlMediaPlayerOnPreviewError(object sender,
                                                   HtmlMediaPlayerOverlayGroupPreviewErrorEventArgs eventArgs)
        {
            HtmlMediaPlayerOverlayGroup overlayGroup = eventArgs.Group;
            string message = eventArgs.ImageOverlayErrorMessage;

            if (overlayGroup == null)
                return;

            foreach (KeyValuePair<SecondaryEventItem, HtmlMediaPlayerOverlayGroup> pair in previewedSecondaryEventItems)
            {
                if (pair.Value == overlayGroup)
                    pair.Key.PreviewErrorMessage = message;
            }
        }

        /// <summary>
        /// Only properties of items that have an entry are handled; other property names are
        /// ignored.
        /// </summary>
        private void OnPreviewedSecondaryEventItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as SecondaryEventItem;

            HtmlMediaPlayerOverlayGroup overlayGroup;
            if (!previewedSecondaryEventItems.TryGetValue(item, out overlayGroup))
                return;

            switch (e.PropertyName)
            {
                case "StartTime":
                case "Duration":
                    htmlMediaPlayer.ChangeOverlayGroupBounds(overlayGroup,
                                                             item.StartTime.TotalSeconds,
                                                             item.Duration.TotalSeconds);
                    break;

                case "PreviewImageSet":
                    SetOverlays(item, overlayGroup);
                    break;

                case "PreviewErrorMessage":
                    if (overlayGroup.PreviewErrorMessage != item.PreviewErrorMessage)
                        htmlMediaPlayer.SetOverlayGroupPreviewErrorMessage(overlayGroup, item.PreviewErrorMessage);
                    break;

                case "IsExcluded":
                    htmlMediaPlayer.SetOverlayGroupInOutMarkerErrorMessage(overlayGroup, item.IsExcluded);
                    break;

                case "IsIntersecting":
                    htmlMediaPlayer.SetOverlayGroupIntersectingErrorMessage(overlayGroup, item.IsIntersecting);
                    break;
            }
        }
    }
}
