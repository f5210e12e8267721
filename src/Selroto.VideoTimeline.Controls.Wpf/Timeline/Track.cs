/*
 * A WPF ListBox that places timeline items on a Canvas items panel, sizing and positioning each
 * container from its start time and duration at the parent editor's ticks-per-pixel scale, and
 * lets the user move or resize items by dragging. On Loaded it finds the parent TimelineEditor and
 * the Canvas, hooks the editor's preview mouse move and mouse up, and reports selection changes to
 * the editor. A left press on an item records its original start and duration, captures the mouse,
 * picks a drag mode from where the press landed and adds an adorner. Parent mouse moves then
 * resize or move the item, snapping to mark in/out and to other items' edges, until mouse up
 * commits the drag, or Escape or a double click cancels it. After each layout change the
 * intersecting, neighbour and excluded flags are recomputed for every item on the track.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    public class Track : ListBox
    {
        /// <summary>
        /// Only one value is ever assigned at a time by DetermineDragOperation;
        /// ParentPreviewMouseMove tests the bits in the order ResizeEast, ResizeWest, Move.
        /// </summary>
        [Flags]
        private enum DragOperation
        {
            None = 0,
            ResizeEast = 1,
            ResizeWest = 2,
            Move = 4
        }

        /// <summary>
        /// Width in pixels of the strip at each edge of an item where a hover or press selects a
        /// resize instead of a move.
        /// </summary>
        private const double MouseMargin = 5;

        public Track()
        {
            // Editor and the items panel are resolved only in the Loaded handler, so before Loaded
            // every item update collapses its container.
            Loaded += TimelineTrackLoaded;
            SelectionChanged += TimelineTrackSelectionChanged;
        }

        static Track()
        {
            // Makes WPF look up the default theme style keyed on Track instead of the ListBox
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Track), new FrameworkPropertyMetadata(typeof(Track)));
        }

        /// <summary>
        /// Null until the Loaded handler finds a parent TimelineEditor; UpdateTimelineTrackItem and
        /// the selection handler check for null before using it.
        /// </summary>
        TimelineEditor Editor { get; set; }

        /// <summary>
        /// Checks if any timeline track item is intersecting with other timeline track items and sets the IsIntersecting flag.
        /// </summary>
        /// <param name="itemsToCheck">Timeline track items to check</param>
        public static void CheckIsIntersecting(List<ITimelineItem> itemsToCheck)
        {
            foreach (var item in itemsToCheck)
            {
                // Each item is compared with every other item, so the cost is quadratic; the
                // reference check keeps an item from matching itself.
                item.IsIntersecting = itemsToCheck.Exists(trackItem => item != trackItem && AreIntersecting(item, trackItem));
            }
        }

        /// <summary>
        /// Check if any timeline track item is neighbor with another one
        /// </summary>
        /// <param name="itemsToCheck">Timeline track items to check.</param>
        /// <param name="ticksPerPixel">How many ticks per pixel</param>
        public static void CheckIsNeighbor(List<ITimelineItem> itemsToCheck, double ticksPerPixel = 1)
        {
            foreach (var item in itemsToCheck)
            {
                // The casted tolerance truncates: with ticksPerPixel 1000.7 an item starting 999
                // ticks after another ends is a neighbour, but one starting 1000 ticks after is
                // not; a scale below 1 gives a delta of 0, leaving only exact equality.
                item.IsNeighbor = itemsToCheck.Exists(trackItem => item != trackItem &&
                                                                   (IsWithin(item.StartTime.Ticks, trackItem.EndTime.Ticks, (long)ticksPerPixel) ||
                                                                    IsWithin(item.EndTime.Ticks, trackItem.StartTime.Ticks, (long)ticksPerPixel)));
            }
        }

        /// <summary>
        /// Check if two timeline track items are intersecting
        /// </summary>
        /// <param name="item1">First timeline track item to check</param>
        /// <param name="item2">Second timeline track item to check</param>
        /// <returns>
        /// true if two timeline items are intersecting
        /// </returns>
        public static bool AreIntersecting(ITimelineItem item1, ITimelineItem item2)
        {
            // Up to TickEpsilon ticks of overlap are tolerated: with item1 spanning 0–100 and
            // item2 starting at 99, 99 + 2 < 100 fails and they don't intersect, while item2
            // starting at 97 gives 99 < 100 and they do.
            if ((item1.StartTime >= item2.StartTime && item1.StartTime.Ticks + TickEpsilon < item2.EndTime.Ticks) ||
                (item2.StartTime >= item1.StartTime && item2.StartTime.Ticks + TickEpsilon < item1.EndTime.Ticks))
                return true;

            return false;
        }

        /// <summary>
        /// Recomputes IsExcluded for every item using the given marks instead of the editor's
        /// current MarkIn and MarkOut.
        /// </summary>
        public void UpdateTimelineTrackItemsExcludedState(TimeSpan markIn, TimeSpan markOut)
        {
            CheckShouldBeExcluded(markIn, markOut);
        }

        public void UpdateTimelineTrackItems()
        {
            foreach (var item in Items)
            {
                ItemContainerGenerator.ContainerFromIndex(0);
                // Items whose container has not been generated yet return null and are skipped;
                // each update also reruns the whole-track flag checks, so n items cause n full
                // passes.
                var tti = ItemContainerGenerator.ContainerFromItem(item) as TrackItem;
                if (tti != null)
                    UpdateTimelineTrackItem(tti);
            }
        }

        /// <summary>
        /// While this flag is set, selection changes are still forwarded to the editor but with the
        /// fire flag false.
        /// </summary>
        internal void BeginUpdateUnSelectAll()
        {
            isUpdatingUnSelectAll = true;
        }

        internal void EndUpdateUnSelectAll()
        {
            isUpdatingUnSelectAll = false;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            var tti = element as TrackItem;
            if (tti != null)
            {
                // remove event handler when preparing container in case it has been added
                // (trying to avoid having the same event handler more than one time)
                tti.MouseMove -= ItemMouseMove;
                tti.MouseMove += ItemMouseMove;
                tti.KeyDown -= ItemKeyDown;
                tti.KeyDown += ItemKeyDown;
                tti.PreviewMouseLeftButtonDown -= ItemPreviewMouseLeftButtonDown;
                tti.PreviewMouseLeftButtonDown += ItemPreviewMouseLeftButtonDown;
                // The container keeps a reference to the enclosing TracksItemsControl found by
                // walking up from this track.
                tti.ItemsControl = Utils.TryFindParent<TracksItemsControl>(this);
                tti.TimelineBarItemUpdatedEvent -= TimelineTrackItemUpdated;
                tti.TimelineBarItemUpdatedEvent += TimelineTrackItemUpdated;
                tti.MouseDoubleClick -= ItemMouseDoubleClick;
                tti.MouseDoubleClick += ItemMouseDoubleClick;

                // Applies the container style explicitly, so items that are their own container
                // also pick it up.
                if (ItemContainerStyle != null)
                {
                    tti.Style = ItemContainerStyle;
                }

                // Positions the new container at once rather than waiting for the next collection
                // change.
                UpdateTimelineTrackItem(tti);
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // A TrackItem placed directly in Items is used as its own container; any other item
            // gets a new TrackItem from GetContainerForItemOverride.
            return item is TrackItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TrackItem();
        }

        private static bool IsWithin(long ticks1, long ticks2, long delta)
        {
            // The comparison is strict, so the equality test is what makes two identical tick
            // values match when delta is 0.
            return ((ticks1 == ticks2) || (Math.Abs(ticks2 - ticks1) < delta));
        }

        private void CheckIsOutsidePlayoutArea(IEnumerable<ITimelineItem> itemsToCheck, TimeSpan markIn, TimeSpan markOut)
        {
            var markInTicks = markIn.Ticks;
            var markOutTicks = markOut.Ticks;
            // When mark out lies within one pixel of the editor's total duration, the end check is
            // skipped and no item is excluded for running past mark out.
            var playOutDoesNotEqualTotalDuration = !IsWithin(Editor.Duration.Ticks, markOutTicks, (long)Editor.TicksPerPixel);
            foreach (ITimelineItem item in itemsToCheck)
            {
                // Only the mark-in test depends on MarkInOutEnabled. With mark in at 1000 ticks,
                // an item starting at 998 stays included (998 < 998 is false), while one starting
                // at 997 is excluded.
                bool startsBeforeMarkIn = Editor.MarkInOutEnabled && item.StartTime.Ticks < (markInTicks - TickEpsilon);
                bool endsAfterMarkOut = false;
                if (playOutDoesNotEqualTotalDuration)
                {
                    endsAfterMarkOut = item.EndTime.Ticks > (markOutTicks + TickEpsilon);
                }
                item.IsExcluded = startsBeforeMarkIn || endsAfterMarkOut;
            }
        }

        void ItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Cancels any drag in progress, so no snapping or manipulation callback runs, before
            // routing the Open command with the clicked container as parameter and target.
            StopDrag(true);
            if (ApplicationCommands.Open.CanExecute(sender, sender as IInputElement))
            {
                ApplicationCommands.Open.Execute(sender, sender as IInputElement);
            }
        }

        void TimelineTrackSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Editor != null)
            {
                // Modifiers are compared for equality, so only Shift alone or Control alone
                // suppresses firing; Shift+Control together still fires.
                var tryFireTimelineItemsSelectionChanged =
                    !(Keyboard.Modifiers == ModifierKeys.Shift ||
                      Keyboard.Modifiers == ModifierKeys.Control ||
                      isUpdatingUnSelectAll);

                Editor.UpdateTrackItemsSelection(this, e.AddedItems, e.RemovedItems, tryFireTimelineItemsSelectionChanged);
            }
        }

        void TimelineTrackLoaded(object sender, RoutedEventArgs e)
        {
            // Cached for the drag code; ParentPreviewMouseMove tries the lookup again if it is
            // still null.
            itemsPanel = Utils.FindItemsPanel<Canvas>(this);

            var timeline = Utils.TryFindParent<TimelineEditor>(this);
            if (timeline != null)
            {
                // Removing before adding keeps a single handler if Loaded is raised more than
                // once, as when the track is reattached to the tree.
                timeline.PreviewMouseMove -= ParentPreviewMouseMove;
                timeline.PreviewMouseUp -= ParentPreviewMouseUp;
                timeline.PreviewMouseMove += ParentPreviewMouseMove;
                timeline.PreviewMouseUp += ParentPreviewMouseUp;
                Editor = timeline;
                ((INotifyCollectionChanged)Items).CollectionChanged -= TimelineTrackCollectionChanged;
                ((INotifyCollectionChanged)Items).CollectionChanged += TimelineTrackCollectionChanged; // Update timeline track items when the items collection has changed.
                // Positions any containers that were generated before the editor was known.
                UpdateTimelineTrackItems();
            }
        }

        private void TimelineTrackCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateTimelineTrackItems();
        }

        // Occurs when TimelineTrackItem has changed something in it's state, so we need to update the others
        private void TimelineTrackItemUpdated(object sender, EventArgs e)
        {
            // Containers raise this when their state changes; updating one item also refreshes the
            // flags of all the others.
            var tti = sender as TrackItem;
            if (tti != null)
                UpdateTimelineTrackItem(tti);
        }

        // Updates the timeline track items, so it knows where to be placed on the editor
        private void UpdateTimelineTrackItem(TrackItem item)
        {
            // The container stays collapsed while there is no editor or the scale is not positive,
            // and is made visible again on a later update once both are valid.
            if (Editor == null || Editor.TicksPerPixel <= 0.0f)
            {
                item.Visibility = Visibility.Collapsed;
                return;
            }

            if (item.Visibility == Visibility.Collapsed)
                item.Visibility = Visibility.Visible;

            TimeSpan endTime = item.StartTime.Add(item.Duration);

            double editorWidth = Utils.GetPositionFromTimeSpan(Editor.Duration, Editor.TicksPerPixel);
            double left = Utils.GetPositionFromTimeSpan(item.StartTime, Editor.TicksPerPixel);
            double right = Utils.GetPositionFromTimeSpan(endTime, Editor.TicksPerPixel);

            // Only the right edge is clamped to the editor width; the left edge is not.
            if (right > editorWidth)
                right = editorWidth;

            // Rounding can shrink an item to nothing: left 10.4 and right 10.6 give 10 and 11,
            // width 1, but left 10.6 and right 10.9 both give 11, so the width of 0 is raised to 1
            // to keep the item visible.
            left = Math.Round(left);
            right = Math.Round(right);
            double width = right - left;
            if (width < 1)
                width = 1;
            Canvas.SetLeft(item, left);
            item.Width = width;
            item.Height = 20; // Fixed height (to fix rendering when child is dragging and 100% height)

            // Flags are recomputed across the whole track, because moving one item can change the
            // flags of the others.
            CheckIsIntersecting();
            CheckIsNeighbor();
            CheckShouldBeExcluded();
        }

        /// <summary>
        /// Check if the graphical item should be flagged as excluded.
        /// False if it's within the mark in and out area
        /// </summary>
        private void CheckShouldBeExcluded()
        {
            CheckShouldBeExcluded(Editor.MarkIn, Editor.MarkOut);
        }

        private void ItemKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape only acts during a drag: it restores the start and duration saved at the
                // press, then stops without committing.
                if (dragOperation != DragOperation.None)
                {
                    if (draggingItem != null)
                    {
                        draggingItem.StartTime = dragItemOriginalStartTime;
                        draggingItem.Duration = dragItemOriginalDuration;
                    }
                    StopDrag(true);
                }
            }
        }

        void ItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press while a drag is already in progress is ignored.
            if (draggingItem == null)
            {
                var trackItem = sender as TrackItem;
                if (trackItem != null)
                {
                    // The press offset inside the item is kept so the grab point stays under the
                    // cursor while moving or resizing west.
                    itemStartDragPoint = e.GetPosition(trackItem);
                    draggingItem = trackItem;
                    dragItemOriginalStartTime = trackItem.StartTime;
                    dragItemOriginalDuration = trackItem.Duration;
                    // Capture keeps mouse events coming to this item even when the pointer leaves
                    // it during the drag.
                    Mouse.Capture(trackItem);
                    DetermineDragOperation(trackItem, e.GetPosition(trackItem));
                    // The previous override cursor is saved here and restored by StopDrag.
                    previousCursorOverride = Mouse.OverrideCursor;
                    Mouse.OverrideCursor = currentCursor;
                    // The counter only grows, so the most recently dragged item is drawn above the
                    // others.
                    Panel.SetZIndex(draggingItem, zIndex);
                    zIndex++;
                    // The other items stop taking hit tests so they cannot catch mouse input while
                    // the drag passes over them.
                    SetHitTestVisibilityOnAllButDraggingItem(false);
                    AddTrackItemAdorner();
                }
            }
        }

        void ParentPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any mouse up inside the editor commits the current drag.
            StopDrag(false);
        }

        void StopDrag(bool cancel)
        {
            if (draggingItem != null)
            {
                RemoveAdorners();

                if (!cancel)
                {
                    // Nothing is reported or snapped when the drag left start and duration
                    // unchanged.
                    if (draggingItem.Duration != dragItemOriginalDuration || draggingItem.StartTime != dragItemOriginalStartTime)
                    {
                        var item = draggingItem.Content as ITimelineItem;
                        if (item != null)
                            item.OnManipulationEnded(dragItemOriginalStartTime, dragItemOriginalDuration);

                        // Neighbour flags are refreshed first, because the snap below runs only
                        // when they show the item near another.
                        CheckIsNeighbor();
                        var currentTracks = Items.Cast<ITimelineItem>().ToList();
                        if (draggingItem.IsNeighbor)
                        {
                            foreach (var timelineTrackItem in currentTracks)
                            {
                                // A start within one pixel of another item's end is moved onto
                                // that end.
                                if (IsWithin(timelineTrackItem.EndTime.Ticks, draggingItem.StartTime.Ticks, (long)Editor.TicksPerPixel))
                                    draggingItem.StartTime = timelineTrackItem.EndTime;
                                // An end within one pixel of another item's start is pulled onto
                                // it by changing the duration, which leaves the start in place.
                                if (IsWithin(timelineTrackItem.StartTime.Ticks, (draggingItem.StartTime + draggingItem.Duration).Ticks,
                                             (long)Editor.TicksPerPixel))
                                    draggingItem.Duration = timelineTrackItem.StartTime - draggingItem.StartTime;
                            }
                        }
                    }
                }
                // Drag state, mouse capture, cursor and hit testing are reset on both commit and
                // cancel.
                draggingItem = null;
                dragOperation = DragOperation.None;
                Mouse.Capture(null);
                Mouse.OverrideCursor = previousCursorOverride;
                SetHitTestVisibilityOnAllButDraggingItem(true);
            }
        }

        void ParentPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves only act while the dragged container is still selected.
            if (draggingItem != null && draggingItem.IsSelected)
            {
                if (itemsPanel == null)
                {
                    itemsPanel = Utils.FindItemsPanel<Canvas>(this);
                }

                if (itemsPanel != null)
                {
                    Mouse.SetCursor(currentCursor);
                    var mousePosition = e.GetPosition(itemsPanel);
                    // Pointer X in the panel minus the press offset inside the item gives where
                    // the item's left edge should be.
                    var leftValue = mousePosition.X - itemStartDragPoint.X;

                    if ((dragOperation & DragOperation.ResizeEast) == DragOperation.ResizeEast)
                    {
                        // East resize uses the raw pointer X, because it places the right edge
                        // rather than the left.
                        ResizeEast(itemsPanel.ActualWidth, mousePosition.X);
                    }
                    else if ((dragOperation & DragOperation.ResizeWest) == DragOperation.ResizeWest)
                    {
                        ResizeWest(leftValue);
                    }
                    else if ((dragOperation & DragOperation.Move) == DragOperation.Move)
                    {
                        MoveItem(itemsPanel.ActualWidth, leftValue);
                    }

                    e.Handled = true;
                }
            }
        }

        private void DetermineDragOperation(TrackItem trackItem, Point relativeMousePosition)
        {
            // East is tested first, so on items narrower than two margins it wins: with width 8, X
            // above 3 resizes east and only X below 3 resizes west.
            if (relativeMousePosition.X > trackItem.ActualWidth - MouseMargin)
            {
                currentCursor = Cursors.SizeWE;
                dragOperation = DragOperation.ResizeEast;
                return;
            }

            if (relativeMousePosition.X < MouseMargin)
            {
                currentCursor = Cursors.SizeWE;
                dragOperation = DragOperation.ResizeWest;
                return;
            }

            currentCursor = Cursors.Arrow;
            dragOperation = DragOperation.Move;
        }

        void ItemMouseMove(object sender, MouseEventArgs e)
        {
            // The cursor is only updated while hovering, so it cannot change mode in the middle of
            // a drag.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            var trackItem = sender as TrackItem;

            if (trackItem != null)
            {
                DetermineDragOperation(trackItem, e.GetPosition(trackItem));
                Mouse.SetCursor(currentCursor);
            }
        }

        bool ShouldSnapWest(TimeSpan current, out TimeSpan snapToPoint)
        {
            // Mark in has priority; after it, the first other item whose end is in range wins.
            // With no snap, the input value is returned unchanged.
            if (ShouldSnap(current, Editor.MarkIn))
            {
                snapToPoint = Editor.MarkIn;
                return true;
            }

            foreach (var item in Items)
            {
                if (!item.Equals(draggingItem) && (ShouldSnap(current, ((ITimelineItem)item).EndTime)))
                {
                    snapToPoint = ((ITimelineItem)item).EndTime;
                    return true;
                }
            }

            snapToPoint = current;
            return false;
        }

        bool ShouldSnapEast(TimeSpan current, out TimeSpan snapToPoint)
        {
            // Mirror of ShouldSnapWest, using mark out and the other items' start times.
            if (ShouldSnap(current, Editor.MarkOut))
            {
                snapToPoint = Editor.MarkOut;
                return true;
            }

            foreach (var item in Items)
            {
                if (!item.Equals(draggingItem) &&
                    (ShouldSnap(current, ((ITimelineItem)item).StartTime)))
                {
                    snapToPoint = ((ITimelineItem)item).StartTime;
                    return true;
                }
            }

            snapToPoint = current;
            return false;
        }

        bool ShouldSnap(TimeSpan current, TimeSpan snapPoint)
        {
            // Holding either Ctrl key turns snapping off.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                return false;

            // The snap range is six pixels converted to ticks: at 1000 ticks per pixel, points
            // less than 6000 ticks apart snap.
            return Math.Abs(current.Ticks - snapPoint.Ticks) < (Editor.TicksPerPixel * 6);
        }

        void ResizeWest(double leftValue)
        {
            // Pixels are clamped at 0 and converted to ticks: at 1000 ticks per pixel, leftValue
            // 50.5 becomes 50500 ticks.
            if (leftValue < 0)
            {
                leftValue = 0;
            }

            TimeSpan current;
            var originalEndTime = draggingItem.StartTime + draggingItem.Duration;

            var oppositeTicks = (long)(leftValue * Editor.TicksPerPixel);
            current = new TimeSpan(oppositeTicks);

            TimeSpan snapToPoint;
            if (ShouldSnapWest(current, out snapToPoint))
            {
                current = snapToPoint;
            }

            // The end stays fixed; the new start is applied only if it is still before that end,
            // so the item cannot be turned inside out.
            if (current.CompareTo(originalEndTime) == -1)
            {
                draggingItem.StartTime = current;
                draggingItem.Duration = originalEndTime.Subtract(draggingItem.StartTime);
            }
        }

        void ResizeEast(double panelWidth, double leftValue)
        {
            double left = Canvas.GetLeft(draggingItem);

            // Canvas.GetLeft returns NaN when no left was set, which is treated as 0.
            if (double.IsNaN(left))
            {
                left = 0;
            }

            // offset plus the current width reduces newWidth to pointer X minus left; the result
            // is clamped to the panel's right edge.
            var offset = leftValue - (left + draggingItem.ActualWidth);
            double newWidth = draggingItem.ActualWidth + offset;

            if (left + newWidth > panelWidth)
            {
                newWidth = panelWidth - left;
            }

            // Dragging left of the item's own left edge gives a negative width, which becomes 1:
            // left 100 with the pointer at 40 gives -60, then 1.
            if (newWidth < 0)
            {
                newWidth = 1;
            }

            var position = new TimeSpan((long)((left + newWidth) * Editor.TicksPerPixel));
            TimeSpan snapToPoint;
            // A snap point at or before the start is ignored, so the duration cannot become zero
            // or negative through snapping.
            if (ShouldSnapEast(position, out snapToPoint) && snapToPoint > draggingItem.StartTime)
            {
                position = snapToPoint;
            }
            draggingItem.Duration = position.Subtract(draggingItem.StartTime);
        }

        void MoveItem(double panelWidth, double leftValue)
        {
            // The right edge is clamped to the panel first; the left-at-zero clamp applies only
            // when the right edge is inside the panel.
            if (leftValue + draggingItem.ActualWidth >= panelWidth)
            {
                leftValue = panelWidth - draggingItem.ActualWidth;
            }
            else if (leftValue < 0)
            {
                leftValue = 0;
            }

            var position = new TimeSpan((long)(leftValue * Editor.TicksPerPixel));

            TimeSpan snapToPoint;
            // Snapping the start has priority; otherwise the end is snapped and the start is
            // worked back from it, so the duration stays the same either way.
            if (ShouldSnapWest(position, out snapToPoint))
            {
                position = snapToPoint;
            }
            else if (ShouldSnapEast(position + draggingItem.Duration, out snapToPoint))
            {
                position = draggingItem.StartTime = (snapToPoint - draggingItem.Duration);
            }

            draggingItem.StartTime = position;
        }

        private void CheckIsIntersecting()
        {
            CheckIsIntersecting(Items.Cast<ITimelineItem>().ToList());
        }

        private void CheckIsNeighbor()
        {
            CheckIsNeighbor(Items.Cast<ITimelineItem>().ToList(), Editor.TicksPerPixel);
        }

        /// <summary>
        /// When playout durations has been adjusted, the excluded flag of items on the timeline has to be checked again
        /// </summary>
        /// <param name="markIn">timeline's Mark In </param>
        /// <param name="markOut">timeline's Mark Out</param>
        private void CheckShouldBeExcluded(TimeSpan markIn, TimeSpan markOut)
        {
            var itemsToCheck = Items.Cast<ITimelineItem>().ToList();
            CheckIsOutsidePlayoutArea(itemsToCheck, markIn, markOut);
        }

        void SetHitTestVisibilityOnAllButDraggingItem(bool hitTestVisible)
        {
            foreach (var item in this.Items)
            {
                var trackItem = this.ItemContainerGenerator.ContainerFromItem(item) as TrackItem;
                if (trackItem != null)
                {
                    // With no drag in progress every container is changed; during a drag the
                    // dragged one is left alone.
                    if (draggingItem == null || !trackItem.Equals(draggingItem))
                    {
                        trackItem.IsHitTestVisible = hitTestVisible;
                    }
                }
            }
        }

        void AddTrackItemAdorner()
        {
            var parentWithTopLevel = Utils.TryFindParent<TimelineEditor>(this);
            // Adorners go on the adorner layer above the enclosing editor; when none is found the
            // drag goes on without an adorner.
            adornerLayer = AdornerLayer.GetAdornerLayer(parentWithTopLevel);

            if (adornerLayer == null)
            {
                return;
            }

            var adorner = new TrackItemAdorner(draggingItem, itemsPanel);
            adornerLayer.Add(adorner);
        }

        private void RemoveAdorners()
        {
            if (adornerLayer == null)
            {
                return;
            }
            // All adorners on the dragged container are removed, not only the one added at the
            // press.
            var adorners = adornerLayer.GetAdorners(draggingItem);
            if (adorners != null)
            {
                foreach (Adorner adorner in adorners)
                {
                    adornerLayer.Remove(adorner);
                }
            }
        }

        /// <summary>
        /// Tolerance in ticks shared by the intersection test and the mark in/out exclusion test.
        /// </summary>
        public const long TickEpsilon = 2;
        private TrackItem draggingItem;
        private TimeSpan dragItemOriginalStartTime;
        private TimeSpan dragItemOriginalDuration;
        private Point itemStartDragPoint;
        private DragOperation dragOperation;
        private Canvas itemsPanel;
        /// <summary>
        /// Next z-index for a dragged item; it starts above the default of 0.
        /// </summary>
        private int zIndex = 1;
        private Cursor currentCursor = System.Windows.Input.Cursors.Arrow;
        /// <summary>
        /// Cursor override saved at a press and restored when the drag stops.
        /// </summary>
        private Cursor previousCursorOverride = null;
        private bool isUpdatingUnSelectAll;
        private AdornerLayer adornerLayer;
    }
}
