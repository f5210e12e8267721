/*
 * Lays out a scrollable timeline whose content width is the visible width times
 * ZoomPercentage/100, and derives TicksPerPixel from it, the one scale that tracks, ruler, markers
 * and mouse handling all read. UpdateScale runs on size, viewport, duration and zoom changes and
 * then relayouts tracks, ruler and markers, while properties that only move markers redraw just
 * the markers. On the ruler, a press, drag and release become a SliderScrubbed sequence, and
 * hovering with the button up becomes PreviewFrameChanged events closed by EndPreview. Mark in/out
 * changes also push the new range to every realized track so it can flag excluded items. Template
 * parts are optional: a missing one leaves its field null and the code that needs it returns
 * early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    /// <summary>
    /// The timeline under the video: a time ruler, one track per layer with the secondary event
    /// items, and markers for the playhead, mark in/out and poster frame. Clicking or dragging on
    /// the ruler raises SliderScrubbed; hovering over it raises PreviewFrameChanged. At 100 percent
    /// zoom the whole duration fits the visible width; zooming in widens the content, which then
    /// scrolls.
    /// </summary>
    [TemplatePart(Name = "PART_ScrollViewer", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "PART_Content", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_BackgroundPanel", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_Ruler", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_Tracks", Type = typeof(TracksItemsControl))]
    [TemplatePart(Name = "PART_MarkerPanel", Type = typeof(Canvas))]
    public class TimelineEditor : Control
    {
        #region Dependency properties and routed events

        /// <summary>
        /// Duration and ZoomPercentage both feed the scale, so changing either recomputes
        /// TicksPerPixel and the whole layout through OnScaleChanged.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
            "Duration", typeof(TimeSpan), typeof(TimelineEditor),
            new FrameworkPropertyMetadata(TimeSpan.Zero, OnScaleChanged));

        /// <summary>
        /// Moving the playhead only repositions markers; the ruler and track items keep their
        /// layout.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(TimeSpan), typeof(TimelineEditor),
            new FrameworkPropertyMetadata(TimeSpan.Zero, OnMarkersChanged));

        /// <summary>
        /// Two-way by default so SetMarkIn and SetMarkOut write back to the bound source; a change
        /// also refreshes the excluded state on each realized track.
        /// </summary>
        public static readonly DependencyProperty MarkInProperty = DependencyProperty.Register(
            "MarkIn", typeof(TimeSpan), typeof(TimelineEditor),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMarkInOutChanged));

        public static readonly DependencyProperty MarkOutProperty = DependencyProperty.Register(
            "MarkOut", typeof(TimeSpan), typeof(TimelineEditor),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMarkInOutChanged));

        /// <summary>
        /// Shares OnMarkInOutChanged with the marks, so switching it also re-runs the tracks'
        /// excluded-state update.
        /// </summary>
        public static readonly DependencyProperty MarkInOutEnabledProperty = DependencyProperty.Register(
            "MarkInOutEnabled", typeof(bool), typeof(TimelineEditor),
            new FrameworkPropertyMetadata(true, OnMarkInOutChanged));

        /// <summary>
        /// Has no change callback; it is read only in CanSetMarkInOut, where it blocks both mark
        /// commands.
        /// </summary>
        public static readonly DependencyProperty MarkInOutReadonlyProperty = DependencyProperty.Register(
            "MarkInOutReadonly", typeof(bool), typeof(TimelineEditor),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ShowMarkInOutIndicatorsProperty = DependencyProperty.Register(
            "ShowMarkInOutIndicators", typeof(bool), typeof(TimelineEditor),
            new FrameworkPropertyMetadata(true, OnMarkersChanged));

        /// <summary>
        /// Two-way by default so the assignment made by SetPosterFrameCommand reaches the bound
        /// source.
        /// </summary>
        public static readonly DependencyProperty PosterFramePositionProperty = DependencyProperty.Register(
            "PosterFramePosition", typeof(TimeSpan), typeof(TimelineEditor),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMarkersChanged));

        public static readonly DependencyProperty IsPosterFrameVisibleProperty = DependencyProperty.Register(
            "IsPosterFrameVisible", typeof(bool), typeof(TimelineEditor),
            new FrameworkPropertyMetadata(true, OnMarkersChanged));

        /// <summary>
        /// The coerce callback clamps every value, the zoom commands' results included, to 100
        /// through 10000 before OnScaleChanged runs.
        /// </summary>
        public static readonly DependencyProperty ZoomPercentageProperty = DependencyProperty.Register(
            "ZoomPercentage", typeof(double), typeof(TimelineEditor),
            new FrameworkPropertyMetadata(100.0, OnScaleChanged, CoerceZoomPercentage));

        /// <summary>
        /// The timeline tracks; each needs a Name and an Items list of timeline items.
        /// </summary>
        public static readonly DependencyProperty TracksProperty = DependencyProperty.Register(
            "Tracks", typeof(IEnumerable), typeof(TimelineEditor),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Both events bubble with a plain RoutedEventHandler signature; handlers cast the
        /// arguments to SliderScrubbedEventArgs or PreviewFrameChangedEventArgs.
        /// </summary>
        public static readonly RoutedEvent SliderScrubbedEvent = EventManager.RegisterRoutedEvent(
            "SliderScrubbed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimelineEditor));

        public static readonly RoutedEvent PreviewFrameChangedEvent = EventManager.RegisterRoutedEvent(
            "PreviewFrameChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimelineEditor));

        #endregion

        /// <summary>
        /// Upper bound used by CoerceZoomPercentage; the lower bound of 100 is written inline
        /// there.
        /// </summary>
        private const double MaximumZoomPercentage = 10000.0;
        /// <summary>
        /// Factor per zoom command: from 100, increase gives 150 then 225; decreasing from 100
        /// gives 66.7, which coercion lifts back to 100.
        /// </summary>
        private const double ZoomStep = 1.5;
        /// <summary>
        /// Minimum gap in pixels between ruler labels, which decides how coarse UpdateRuler's step
        /// in seconds must become.
        /// </summary>
        private const double MinimumRulerLabelDistance = 80.0;

        private ScrollViewer scrollViewer;
        private FrameworkElement content;
        private Canvas ruler;
        private Canvas markerPanel;
        private TracksItemsControl tracksControl;
        private Rectangle beforeMarkInShade;
        private Rectangle afterMarkOutShade;
        private Rectangle posterFrameLine;
        private Rectangle positionLine;
        /// <summary>
        /// True only between a left press on the ruler that captured the mouse and the matching
        /// release.
        /// </summary>
        private bool isScrubbing;
        /// <summary>
        /// True once a hover preview event was raised and until EndPreview raises the closing one,
        /// so each preview is closed exactly once.
        /// </summary>
        private bool isPreviewing;

        static TimelineEditor()
        {
            // Makes WPF look up the default template keyed by this type, which the assembly's
            // ThemeInfo places in its own generic theme dictionary.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimelineEditor), new FrameworkPropertyMetadata(typeof(TimelineEditor)));
            // Focusable so the Focus call on a ruler press succeeds and routed commands can target
            // the editor.
            FocusableProperty.OverrideMetadata(typeof(TimelineEditor), new FrameworkPropertyMetadata(true));

            SetMarkInCommand = new RoutedCommand("SetMarkIn", typeof(TimelineEditor));
            SetMarkOutCommand = new RoutedCommand("SetMarkOut", typeof(TimelineEditor));
            SetPosterFrameCommand = new RoutedCommand("SetPosterFrame", typeof(TimelineEditor));

            // Class-level bindings apply to every instance; mark commands are gated by
            // CanSetMarkInOut, the poster frame by CanSetPosterFrame, and the zoom commands always
            // run.
            CommandManager.RegisterClassCommandBinding(typeof(TimelineEditor),
                new CommandBinding(SetMarkInCommand, (s, e) => ((TimelineEditor)s).SetMarkIn(), CanSetMarkInOut));
            CommandManager.RegisterClassCommandBinding(typeof(TimelineEditor),
                new CommandBinding(SetMarkOutCommand, (s, e) => ((TimelineEditor)s).SetMarkOut(), CanSetMarkInOut));
            CommandManager.RegisterClassCommandBinding(typeof(TimelineEditor),
                new CommandBinding(SetPosterFrameCommand, (s, e) => ((TimelineEditor)s).PosterFramePosition = ((TimelineEditor)s).Position, CanSetPosterFrame));
            // The compound assignment goes through coercion, so repeated increases stop at 10000
            // and repeated decreases at 100.
            CommandManager.RegisterClassCommandBinding(typeof(TimelineEditor),
                new CommandBinding(NavigationCommands.IncreaseZoom, (s, e) => ((TimelineEditor)s).ZoomPercentage *= ZoomStep));
            CommandManager.RegisterClassCommandBinding(typeof(TimelineEditor),
                new CommandBinding(NavigationCommands.DecreaseZoom, (s, e) => ((TimelineEditor)s).ZoomPercentage /= ZoomStep));
            // NavigationCommands.Zoom sets an absolute percentage from the command parameter
            // instead of stepping.
            CommandManager.RegisterClassCommandBinding(typeof(TimelineEditor),
                new CommandBinding(NavigationCommands.Zoom, ExecuteZoom));
        }

        public TimelineEditor()
        {
            // The editor's own resize rescales too, alongside the scroll viewer's size and
            // viewport events hooked in OnApplyTemplate.
            SizeChanged += (sender, e) => UpdateScale();
        }

        /// <summary>
        /// Sets mark in to the current position, as long as that lies before mark out.
        /// </summary>
        public static RoutedCommand SetMarkInCommand { get; private set; }

        /// <summary>
        /// Sets mark out to the current position, as long as that lies after mark in.
        /// </summary>
        public static RoutedCommand SetMarkOutCommand { get; private set; }

        /// <summary>
        /// Sets the poster frame to the current position.
        /// </summary>
        public static RoutedCommand SetPosterFrameCommand { get; private set; }

        public event RoutedEventHandler SliderScrubbed
        {
            add { AddHandler(SliderScrubbedEvent, value); }
            remove { RemoveHandler(SliderScrubbedEvent, value); }
        }

        public event RoutedEventHandler PreviewFrameChanged
        {
            add { AddHandler(PreviewFrameChangedEvent, value); }
            remove { RemoveHandler(PreviewFrameChangedEvent, value); }
        }

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// The playhead: the current position of the video.
        /// </summary>
        public TimeSpan Position
        {
            get { return (TimeSpan)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public TimeSpan MarkIn
        {
            get { return (TimeSpan)GetValue(MarkInProperty); }
            set { SetValue(MarkInProperty, value); }
        }

        public TimeSpan MarkOut
        {
            get { return (TimeSpan)GetValue(MarkOutProperty); }
            set { SetValue(MarkOutProperty, value); }
        }

        /// <summary>
        /// When false, items starting before mark in are not flagged as excluded and the marks
        /// cannot be set.
        /// </summary>
        public bool MarkInOutEnabled
        {
            get { return (bool)GetValue(MarkInOutEnabledProperty); }
            set { SetValue(MarkInOutEnabledProperty, value); }
        }

        public bool MarkInOutReadonly
        {
            get { return (bool)GetValue(MarkInOutReadonlyProperty); }
            set { SetValue(MarkInOutReadonlyProperty, value); }
        }

        public bool ShowMarkInOutIndicators
        {
            get { return (bool)GetValue(ShowMarkInOutIndicatorsProperty); }
            set { SetValue(ShowMarkInOutIndicatorsProperty, value); }
        }

        public TimeSpan PosterFramePosition
        {
            get { return (TimeSpan)GetValue(PosterFramePositionProperty); }
            set { SetValue(PosterFramePositionProperty, value); }
        }

        public bool IsPosterFrameVisible
        {
            get { return (bool)GetValue(IsPosterFrameVisibleProperty); }
            set { SetValue(IsPosterFrameVisibleProperty, value); }
        }

        /// <summary>
        /// 100 shows the whole duration; the value is kept between 100 and 10000.
        /// </summary>
        public double ZoomPercentage
        {
            get { return (double)GetValue(ZoomPercentageProperty); }
            set { SetValue(ZoomPercentageProperty, value); }
        }

        public IEnumerable Tracks
        {
            get { return (IEnumerable)GetValue(TracksProperty); }
            set { SetValue(TracksProperty, value); }
        }

        /// <summary>
        /// Ticks of timeline time per pixel of content width; zero until the duration and the
        /// width are known.
        /// </summary>
        public double TicksPerPixel { get; private set; }

        /// <summary>
        /// The panel behind the ruler and the tracks whose x = 0 is time zero.
        /// </summary>
        public Panel BackgroundPanel { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detach from the parts of a previous template before looking up new ones, so old
            // elements stop driving this editor.
            if (ruler != null)
            {
                ruler.MouseLeftButtonDown -= OnRulerMouseLeftButtonDown;
                ruler.MouseMove -= OnRulerMouseMove;
                ruler.MouseLeftButtonUp -= OnRulerMouseLeftButtonUp;
                ruler.MouseLeave -= OnRulerMouseLeave;
            }
            if (scrollViewer != null)
            {
                scrollViewer.SizeChanged -= OnScrollViewerSizeChanged;
                scrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
            }

            // Parts are fetched with as, so a missing or wrongly typed part leaves its field null
            // and the feature that needs it inactive.
            scrollViewer = GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
            content = GetTemplateChild("PART_Content") as FrameworkElement;
            BackgroundPanel = GetTemplateChild("PART_BackgroundPanel") as Panel;
            ruler = GetTemplateChild("PART_Ruler") as Canvas;
            tracksControl = GetTemplateChild("PART_Tracks") as TracksItemsControl;
            markerPanel = GetTemplateChild("PART_MarkerPanel") as Canvas;

            if (ruler != null)
            {
                ruler.MouseLeftButtonDown += OnRulerMouseLeftButtonDown;
                ruler.MouseMove += OnRulerMouseMove;
                ruler.MouseLeftButtonUp += OnRulerMouseLeftButtonUp;
                ruler.MouseLeave += OnRulerMouseLeave;
            }
            if (scrollViewer != null)
            {
                scrollViewer.SizeChanged += OnScrollViewerSizeChanged;
                scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
            }
            if (markerPanel != null)
            {
                // Marker height is the panel's ActualHeight, so a panel resize must place them
                // again.
                markerPanel.SizeChanged += (sender, e) => UpdateMarkers();
                var shade = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
                // Added in this order so that, at equal z-index, the position line draws above the
                // poster frame line and both above the shades; all start collapsed.
                beforeMarkInShade = AddMarker(shade);
                afterMarkOutShade = AddMarker(shade);
                posterFrameLine = AddMarker(Brushes.Gold);
                positionLine = AddMarker(Brushes.Red);
            }

            // Compute the scale now that the parts exist, since earlier size or property changes
            // returned early in UpdateScale.
            UpdateScale();
        }

        /// <summary>
        /// Called by a track when its selection changed. A plain click (fire is true) that selects
        /// items clears the selection on every other track, so one selection spans the timeline.
        /// </summary>
        public void UpdateTrackItemsSelection(Track track, IList addedItems, IList removedItems, bool tryFireTimelineItemsSelectionChanged)
        {
            // Only a user-driven change that adds items clears the other tracks; removals and
            // non-firing updates leave the rest of the timeline alone.
            if (!tryFireTimelineItemsSelectionChanged || addedItems == null || addedItems.Count == 0)
            {
                return;
            }

            foreach (var otherTrack in GetTracks())
            {
                if (otherTrack == track)
                {
                    continue;
                }
                otherTrack.BeginUpdateUnSelectAll();
                // EndUpdateUnSelectAll sits in finally so the bracket around UnselectAll closes
                // even if the unselect throws.
                try
                {
                    otherTrack.UnselectAll();
                }
                finally
                {
                    otherTrack.EndUpdateUnSelectAll();
                }
            }
        }

        private static object CoerceZoomPercentage(DependencyObject d, object baseValue)
        {
            // Min caps at 10000, then Max lifts to 100; for example 50 becomes 100 and 20000
            // becomes 10000.
            return Math.Max(100.0, Math.Min(MaximumZoomPercentage, (double)baseValue));
        }

        private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineEditor)d).UpdateScale();
        }

        private static void OnMarkersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineEditor)d).UpdateMarkers();
        }

        private static void OnMarkInOutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Markers redraw first, then each realized track gets the new range to refresh which
            // of its items count as excluded.
            var editor = (TimelineEditor)d;
            editor.UpdateMarkers();
            foreach (var track in editor.GetTracks())
            {
                track.UpdateTimelineTrackItemsExcludedState(editor.MarkIn, editor.MarkOut);
            }
        }

        private static void CanSetMarkInOut(object sender, CanExecuteRoutedEventArgs e)
        {
            var editor = (TimelineEditor)sender;
            // A positive Duration is needed as well, so with no duration both mark commands are
            // disabled.
            e.CanExecute = editor.MarkInOutEnabled && !editor.MarkInOutReadonly && editor.Duration > TimeSpan.Zero;
        }

        private static void CanSetPosterFrame(object sender, CanExecuteRoutedEventArgs e)
        {
            var editor = (TimelineEditor)sender;
            e.CanExecute = editor.IsPosterFrameVisible && editor.Duration > TimeSpan.Zero;
        }

        private static void ExecuteZoom(object sender, ExecutedRoutedEventArgs e)
        {
            double zoom;
            // The parameter is turned into an invariant-culture string and parsed, so both the
            // double 250.0 and the string "250" give 250; anything unparsable is ignored, and the
            // result is still clamped by coercion.
            if (e.Parameter != null && double.TryParse(Convert.ToString(e.Parameter, CultureInfo.InvariantCulture),
                                                       NumberStyles.Float, CultureInfo.InvariantCulture, out zoom))
            {
                ((TimelineEditor)sender).ZoomPercentage = zoom;
            }
        }

        private void SetMarkIn()
        {
            // The strict comparison keeps mark in before mark out; a position equal to or after
            // MarkOut leaves MarkIn unchanged rather than swapping the marks.
            if (Position < MarkOut)
            {
                MarkIn = Position;
            }
        }

        private void SetMarkOut()
        {
            // Mirror of SetMarkIn: mark out only moves to a position strictly after mark in.
            if (Position > MarkIn)
            {
                MarkOut = Position;
            }
        }

        private Rectangle AddMarker(Brush fill)
        {
            // Markers take no hits, so clicks pass through to the ruler and tracks below; they
            // stay collapsed until UpdateMarkers has a scale to place them with.
            var marker = new Rectangle { Fill = fill, IsHitTestVisible = false, Visibility = Visibility.Collapsed };
            markerPanel.Children.Add(marker);
            return marker;
        }

        /// <summary>
        /// Yields only containers the tracks control has already generated; ContainerFromIndex
        /// returns null for the rest, which are skipped, so those tracks miss scale and mark
        /// updates. The iterator is lazy and reads the containers when enumerated.
        /// </summary>
        private IEnumerable<Track> GetTracks()
        {
            if (tracksControl == null)
            {
                yield break;
            }
            for (int i = 0; i < tracksControl.Items.Count; i++)
            {
                var track = tracksControl.ItemContainerGenerator.ContainerFromIndex(i) as Track;
                if (track != null)
                {
                    yield return track;
                }
            }
        }

        private void OnScrollViewerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateScale();
        }

        /// <summary>
        /// A vertical scroll bar coming or going changes the visible width.
        /// </summary>
        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scrolling that only changes the offset leaves the scale as it is, so only a viewport
            // width change triggers the relayout.
            if (e.ViewportWidthChange != 0)
            {
                UpdateScale();
            }
        }

        /// <summary>
        /// Recomputes the content width from the visible width and the zoom, and from it the ticks
        /// per pixel; then relayouts the tracks, the ruler and the markers.
        /// </summary>
        private void UpdateScale()
        {
            if (content == null || scrollViewer == null)
            {
                return;
            }

            // Before the first layout ViewportWidth is zero, so the scroll viewer's ActualWidth is
            // used instead.
            double visibleWidth = scrollViewer.ViewportWidth > 0 ? scrollViewer.ViewportWidth : scrollViewer.ActualWidth;
            // Example: a 1200 px viewport at zoom 200 gives 2400 px of content; a 10 minute
            // duration (6,000,000,000 ticks) then yields 2,500,000 ticks, a quarter second, per
            // pixel.
            double contentWidth = visibleWidth * ZoomPercentage / 100.0;
            content.Width = Math.Max(0, contentWidth);

            // Zero means no scale, and the ruler, markers, ToX and mouse handlers all stand down
            // on it; it must be set before the tracks, ruler and markers below read it.
            TicksPerPixel = (Duration.Ticks > 0 && contentWidth > 0) ? Duration.Ticks / contentWidth : 0;

            foreach (var track in GetTracks())
            {
                track.UpdateTimelineTrackItems();
            }
            UpdateRuler(contentWidth);
            UpdateMarkers();
        }

        /// <summary>
        /// Draws a tick with a time label every whole number of seconds (1, 2, 5, 10, ... s) that
        /// keeps the labels at least 80 pixels apart.
        /// </summary>
        private void UpdateRuler(double contentWidth)
        {
            if (ruler == null)
            {
                return;
            }
            // Cleared on every call so old ticks don't pile up; with no scale the ruler stays
            // empty.
            ruler.Children.Clear();
            if (TicksPerPixel <= 0)
            {
                return;
            }

            double secondsPerPixel = TicksPerPixel / TimeSpan.TicksPerSecond;
            double step = 1;
            var factors = new[] { 2.0, 2.5, 2.0 };
            // Cycling the factors grows the step through 1, 2, 5, 10, 20, 50, 100 s. Example: at
            // 0.5 s per pixel, 20 s is only 40 px, so the loop stops at 50 s (100 px).
            for (int i = 0; step / secondsPerPixel < MinimumRulerLabelDistance; i++)
            {
                step *= factors[i % factors.Length];
            }

            // Ticks run from zero while strictly inside the content, so with 1200 px at 0.5 s per
            // pixel and 50 s steps the last label is at 550 s and none falls on the very end.
            for (double seconds = 0; seconds / secondsPerPixel < contentWidth; seconds += step)
            {
                double x = seconds / secondsPerPixel;
                var tick = new Rectangle { Width = 1, Height = 6, Fill = Brushes.Gray, IsHitTestVisible = false };
                Canvas.SetLeft(tick, x);
                ruler.Children.Add(tick);

                var label = new TextBlock
                {
                    Text = TimeSpan.FromSeconds(seconds).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture),
                    FontSize = 10,
                    Foreground = Brushes.Gray,
                    IsHitTestVisible = false
                };
                // The offsets put the text just right of its tick and slightly below the ruler's
                // top edge.
                Canvas.SetLeft(label, x + 2);
                Canvas.SetTop(label, 4);
                ruler.Children.Add(label);
            }
        }

        private void UpdateMarkers()
        {
            if (markerPanel == null)
            {
                return;
            }

            // Without a scale every marker collapses, and ToX would return 0 for every time
            // anyway.
            bool hasScale = TicksPerPixel > 0;
            double height = markerPanel.ActualHeight;
            bool showMarks = hasScale && ShowMarkInOutIndicators;

            // The before shade spans 0 to MarkIn, so a MarkIn of zero gives zero width and
            // collapses it.
            PlaceMarker(beforeMarkInShade, showMarks, 0, ToX(MarkIn), height);
            // The after shade spans MarkOut to Duration; a MarkOut at or past the end gives no
            // positive width and collapses it.
            PlaceMarker(afterMarkOutShade, showMarks, ToX(MarkOut), ToX(Duration) - ToX(MarkOut), height);
            // The poster line is 2 px wide and the playhead 1 px; the playhead has no visibility
            // switch besides the scale.
            PlaceMarker(posterFrameLine, hasScale && IsPosterFrameVisible, ToX(PosterFramePosition), 2, height);
            PlaceMarker(positionLine, hasScale, ToX(Position), 1, height);
        }

        private double ToX(TimeSpan time)
        {
            return TicksPerPixel > 0 ? Utils.GetPositionFromTimeSpan(time, TicksPerPixel) : 0;
        }

        private static void PlaceMarker(Rectangle marker, bool visible, double left, double width, double height)
        {
            if (!visible || width <= 0)
            {
                marker.Visibility = Visibility.Collapsed;
                return;
            }
            marker.Visibility = Visibility.Visible;
            Canvas.SetLeft(marker, left);
            marker.Width = width;
            marker.Height = height;
        }

        private TimeSpan GetTimeAtMouse(MouseEventArgs e)
        {
            // Measured against the background panel, whose x = 0 is time zero; the ruler is used
            // when that part is missing.
            var reference = (IInputElement)BackgroundPanel ?? ruler;
            long ticks = (long)(e.GetPosition(reference).X * TicksPerPixel);
            // Clamped to 0 through Duration, so a captured drag beyond either end of the content
            // seeks to the start or the end.
            ticks = Math.Max(0, Math.Min(Duration.Ticks, ticks));
            return new TimeSpan(ticks);
        }

        private void OnRulerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The ruler ignores presses until the duration and the width give a scale.
            if (TicksPerPixel <= 0)
            {
                return;
            }
            // A hover preview ends before the seek, so the editor does not seek back to the
            // position it had before the preview.
            EndPreview();
            // Capture keeps move and release events coming while the drag leaves the ruler; if
            // capture fails, the press becomes one Single seek with no sequence.
            isScrubbing = ruler.CaptureMouse();
            Focus();
            RaiseEvent(new SliderScrubbedEventArgs(SliderScrubbedEvent, this, GetTimeAtMouse(e),
                                                   isScrubbing ? UserSeekKind.InSequence : UserSeekKind.Single));
            e.Handled = true;
        }

        private void OnRulerMouseMove(object sender, MouseEventArgs e)
        {
            if (TicksPerPixel <= 0)
            {
                return;
            }
            if (isScrubbing)
            {
                RaiseEvent(new SliderScrubbedEventArgs(SliderScrubbedEvent, this, GetTimeAtMouse(e), UserSeekKind.InSequence));
            }
            else if (e.LeftButton == MouseButtonState.Released)
            {
                isPreviewing = true;
                RaiseEvent(new PreviewFrameChangedEventArgs(PreviewFrameChangedEvent, this, GetTimeAtMouse(e), true));
            }
        }

        private void OnRulerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release with no captured press, for example one that began off the ruler, is
            // ignored.
            if (!isScrubbing)
            {
                return;
            }
            isScrubbing = false;
            ruler.ReleaseMouseCapture();
            // The final event carries SequenceFinished, closing the InSequence events raised
            // during the drag.
            RaiseEvent(new SliderScrubbedEventArgs(SliderScrubbedEvent, this, GetTimeAtMouse(e), UserSeekKind.SequenceFinished));
            e.Handled = true;
        }

        private void OnRulerMouseLeave(object sender, MouseEventArgs e)
        {
            // While scrubbing, leaving the ruler doesn't end a preview; the press already ended
            // any preview before the drag.
            if (!isScrubbing)
            {
                EndPreview();
            }
        }

        private void EndPreview()
        {
            if (!isPreviewing)
            {
                return;
            }
            isPreviewing = false;
            // The closing event carries the playhead Position, not the hover time, with
            // IsPreviewFrameNeeded false.
            RaiseEvent(new PreviewFrameChangedEventArgs(PreviewFrameChangedEvent, this, Position, false));
        }
    }
}
