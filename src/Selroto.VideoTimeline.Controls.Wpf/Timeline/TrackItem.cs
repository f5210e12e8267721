/*
 * A WPF list box item that stands for one clip on a timeline track and keeps its start, length and
 * state flags in sync with the content object it displays. When Content becomes an ITimelineItem,
 * the item binds its dependency properties to that object. From then on, any change to StartTime
 * or Duration raises TimelineBarItemUpdatedEvent, whether it comes from the bound object or from
 * keyboard nudges. Ctrl plus the arrow keys shift the start or resize the duration by a step
 * derived from the owning TracksItemsControl's total Duration. Moving right needs ItemsControl to
 * be set, because it clamps against that total.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    /// <summary>
    ///     TimelineTrackItem that shows you a single TimelineTrack of a TimelineCanvas.
    /// </summary>
    public class TrackItem : System.Windows.Controls.ListBoxItem
    {
        /// <summary>
        /// Raised with this item as sender and EventArgs.Empty whenever StartTime or Duration
        /// changes.
        /// </summary>
        public event EventHandler TimelineBarItemUpdatedEvent;

        #region Dependency Properties

        /// <summary>
        /// All four flag properties default to false until ContentPropertyChanged binds them to the
        /// displayed item.
        /// </summary>
        public static readonly DependencyProperty HasPreviewErrorProperty = DependencyProperty.Register(
            "HasPreviewError",
            typeof (bool),
            typeof (TrackItem),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsNeighborProperty = DependencyProperty.Register(
            "IsNeighbor",
            typeof (bool),
            typeof (TrackItem),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsIntersectingProperty = DependencyProperty.Register(
            "IsIntersecting",
            typeof(bool),
            typeof(TrackItem),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsExcludedProperty = DependencyProperty.Register(
            "IsExcluded",
            typeof(bool),
            typeof(TrackItem),
            new UIPropertyMetadata(false));

        /// <summary>
        /// StartTime and Duration start at zero and become two-way bound to the item's own
        /// StartTime and Duration once content is set.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register(
            "StartTime",
            typeof(TimeSpan),
            typeof(TrackItem),
            new UIPropertyMetadata(TimeSpan.Zero));

        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
            "Duration",
            typeof(TimeSpan),
            typeof(TrackItem),
            new UIPropertyMetadata(TimeSpan.Zero));

        #endregion

        static TrackItem()
        {
            // Makes the theme style keyed to TrackItem apply instead of the inherited ListBoxItem
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TrackItem), new FrameworkPropertyMetadata(typeof(TrackItem)));
        }

        public TrackItem()
        {
            // Nudging with the keyboard needs the item to have focus, which the handler reclaims
            // after every nudge it handles.
            KeyDown += TimelineTrackItemKeyDown;
            //Requests that this target scrolls itself into view: avoids scrolling items into view that are inside a ListView, ListBox etc
            RequestBringIntoView += TimelineTrackItem_RequestBringIntoView;
        }

        /// <summary>
        /// Reference to the underlying TimelineTrack
        /// </summary>
        public TracksItemsControl ItemsControl { get; set; }

        /// <summary>
        /// Sets or gets whether this item is currently in error. In case the item is in preview, its preview clip is invalid.
        /// </summary>
        public bool HasPreviewError
        {
            get { return (bool)GetValue(HasPreviewErrorProperty); }
            set { SetValue(HasPreviewErrorProperty, value); }
        }

        /// <summary>
        /// Setting or getting whether this TimelineTrackItem is intersecting an other on the same track.
        /// </summary>
        public bool IsIntersecting
        {
            get { return (bool)GetValue(IsIntersectingProperty); }
            set { SetValue(IsIntersectingProperty, value); }
        }

        /// <summary>
        /// Setting or getting whether this TimelineTrackItem shall be exlucded when rendering.
        /// </summary>
        public bool IsExcluded
        {
            get { return (bool)GetValue(IsExcludedProperty); }
            set { SetValue(IsExcludedProperty, value); }
        }

        /// <summary>
        /// Setting or getting whether this TimelineTrackItem is the neighbor to an other.
        /// </summary>
        public bool IsNeighbor
        {
            get { return (bool)GetValue(IsNeighborProperty); }
            set { SetValue(IsNeighborProperty, value); }
        }

        public TimeSpan StartTime
        {
            get { return (TimeSpan)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Called, whenever a property of this item has changed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Properties are matched by name, so a new Content value re-creates all bindings
            // against the new object.
            if (e.Property.Name.Equals("Content"))
            {
                var newContentObject = e.NewValue;
                ContentPropertyChanged(newContentObject);
            }

            // Changes arriving through the two-way bindings also pass through here, so listeners
            // hear about edits made on the model as well as on the control.
            if (e.Property.Name.Equals("StartTime"))
            {
                FireTimelineBarItemUpdated(this);
            }

            if (e.Property.Name.Equals("Duration"))
            {
                FireTimelineBarItemUpdated(this);
            }
        }

        private void TimelineTrackItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the enclosing scroll viewer from jumping when this
            // item gains focus.
            e.Handled = true;
        }


        /// <summary>
        /// The fine nudge step is one hundredth of the timeline's total duration. Above 100 s total
        /// it is rounded to whole seconds, otherwise to tenths. For example, 300 s gives 3 s and 50
        /// s gives 0.5 s. A total of 3 s rounds the step to 0, so the keys then change nothing.
        /// Without an ItemsControl or with a zero total, the step falls back to 1 s.
        /// </summary>
        private TimeSpan GetSmallTimeSpan()
        {
            if (ItemsControl != null && ItemsControl.Duration != TimeSpan.Zero)
            {
                bool majorTicks = ItemsControl.Duration.TotalSeconds / 100 > 1;
                int precision = majorTicks ? 0 : 1;
                return
                    TimeSpan.FromSeconds(Math.Round(ItemsControl.Duration.TotalSeconds/100, precision));
            }
            return new TimeSpan(0, 0, 1);
        }

        private TimeSpan GetBigTimeSpan()
        {
            var smallTimeSpan = GetSmallTimeSpan();
            // The coarse step is ten fine steps, so a 300 s timeline moves by 30 s.
            return new TimeSpan(smallTimeSpan.Ticks*10);
        }

        private void TimelineTrackItemKeyDown(object sender, KeyEventArgs e)
        {
            // Only Left and Right with Ctrl are consumed. Every other key returns before e.Handled
            // is set, so normal list box navigation still receives it.
            switch (e.Key)
            {
                case Key.Left:
                    // Modifiers must match exactly. Shift selects the coarse step, and Alt changes
                    // the duration instead of the start.
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.Control:
                            DecreaseStartTime(GetSmallTimeSpan());
                            break;
                        case ModifierKeys.Control | ModifierKeys.Shift:
                            DecreaseStartTime(GetBigTimeSpan());
                            break;
                        case ModifierKeys.Control | ModifierKeys.Alt:
                            DecreaseDuration(GetSmallTimeSpan());
                            break;
                        case ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift:
                            DecreaseDuration(GetBigTimeSpan());
                            break;
                        default:
                            return;
                    }
                    break;
                case Key.Right:
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.Control:
                            IncreaseStartTime(GetSmallTimeSpan());
                            break;
                        case ModifierKeys.Control | ModifierKeys.Shift:
                            IncreaseStartTime(GetBigTimeSpan());
                            break;
                        case ModifierKeys.Control | ModifierKeys.Alt:
                            IncreaseDuration(GetSmallTimeSpan());
                            break;
                        case ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Shift:
                            IncreaseDuration(GetBigTimeSpan());
                            break;
                        default:
                            return;
                    }
                    break;
                default:
                    return;
            }
            e.Handled = true;
            // Focus is taken back so repeated presses keep reaching this item.
            Focus();
        }

        private void DecreaseStartTime(TimeSpan timeSpan)
        {
            // Clamped at zero. For example, a start of 1 s with a 3 s step becomes 0 rather than
            // going negative.
            var newStartTime = (StartTime - timeSpan).Ticks >= 0 ? StartTime - timeSpan : TimeSpan.Zero;
            StartTime = newStartTime;
        }

        private void DecreaseDuration(TimeSpan timeSpan)
        {
            // Shrinking likewise stops at a zero duration.
            var newDuration = (Duration - timeSpan).Ticks >= 0 ? Duration - timeSpan : TimeSpan.Zero;
            Duration = newDuration;
        }

        private void IncreaseDuration(TimeSpan timeSpan)
        {
            // The clip's end may not pass the timeline total. With a 60 s total, a start of 50 s,
            // a duration of 8 s and a 3 s step, 61 s exceeds the total, so the duration becomes 60
            // − 50 = 10 s.
            var timeLeft = ItemsControl.Duration >= (StartTime + timeSpan + Duration) ? Duration + timeSpan : ItemsControl.Duration - StartTime;
            Duration = timeLeft;
        }

        private void IncreaseStartTime(TimeSpan timeSpan)
        {
            // Moving right keeps the duration and pins the end to the total. With the same
            // numbers, the start becomes 60 − 8 = 52 s instead of 53 s.
            var timeLeft = ItemsControl.Duration >= (StartTime + timeSpan + Duration) ? StartTime + timeSpan : ItemsControl.Duration - Duration ;
            StartTime = timeLeft;
        }

        private void ContentPropertyChanged(object contentObject)
        {
            // Content that is not an ITimelineItem leaves any earlier bindings in place.
            if (contentObject is ITimelineItem)
            {
                var trackItem = contentObject as ITimelineItem;
                var startTimeBinding = new System.Windows.Data.Binding("StartTime") {Source = trackItem, Mode = System.Windows.Data.BindingMode.TwoWay};
                SetBinding(StartTimeProperty, startTimeBinding);

                var durationBinding = new System.Windows.Data.Binding("Duration") { Source = trackItem, Mode = System.Windows.Data.BindingMode.TwoWay };
                SetBinding(DurationProperty, durationBinding);

                var isIntersectingBinding = new System.Windows.Data.Binding("IsIntersecting") { Source = trackItem, Mode = System.Windows.Data.BindingMode.TwoWay };
                SetBinding(IsIntersectingProperty, isIntersectingBinding);

                var isExcludedBinding = new System.Windows.Data.Binding("IsExcluded") { Source = trackItem, Mode = System.Windows.Data.BindingMode.TwoWay };
                SetBinding(IsExcludedProperty, isExcludedBinding);

                var isNeighborBinding = new System.Windows.Data.Binding("IsNeighbor") { Source = trackItem, Mode = System.Windows.Data.BindingMode.TwoWay };
                SetBinding(IsNeighborProperty, isNeighborBinding);

                // One-way only, so the error flag is read from the model and never written back by
                // the control.
                var hasPreviewErrorBinding = new System.Windows.Data.Binding("HasPreviewError") { Source = trackItem, Mode = System.Windows.Data.BindingMode.OneWay };
                SetBinding(HasPreviewErrorProperty, hasPreviewErrorBinding);
            }
        }

        private void FireTimelineBarItemUpdated(TrackItem item)
        {
            // Skips invoking when no handler is attached.
            if (TimelineBarItemUpdatedEvent != null)
            {
                TimelineBarItemUpdatedEvent.Invoke(item, EventArgs.Empty);
            }
        }
    }
}
