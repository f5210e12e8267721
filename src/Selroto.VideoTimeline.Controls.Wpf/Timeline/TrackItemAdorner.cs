/*
 * Draws a time-range label above a track item and redraws it whenever the item reports an update.
 * The constructor subscribes to that update event and unsubscribes on unload. OnRender formats the
 * start and end times, then shifts the label left if it would overflow the items panel's right
 * edge.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    /// <summary>
    /// Shown while a track item is dragged: its start and end time above it. The label is kept
    /// inside the items panel so it stays readable at the right edge.
    /// </summary>
    public class TrackItemAdorner : Adorner
    {
        private readonly TrackItem trackItem;
        private readonly Canvas itemsPanel;

        public TrackItemAdorner(TrackItem trackItem, Canvas itemsPanel)
            : base(trackItem)
        {
            this.trackItem = trackItem;
            this.itemsPanel = itemsPanel;
            // The label takes no mouse input, so it never blocks hits meant for the item.
            IsHitTestVisible = false;
            trackItem.TimelineBarItemUpdatedEvent += OnTrackItemUpdated;
            // Unsubscribing on unload stops the item's event from keeping this adorner referenced.
            Unloaded += (sender, e) => trackItem.TimelineBarItemUpdatedEvent -= OnTrackItemUpdated;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var text = new FormattedText(
                string.Format(CultureInfo.InvariantCulture, "{0:hh\\:mm\\:ss\\.ff} - {1:hh\\:mm\\:ss\\.ff}",
                              trackItem.StartTime, trackItem.StartTime + trackItem.Duration),
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface("Segoe UI"),
                11,
                Brushes.White);

            double x = 0;
            if (itemsPanel != null)
            {
                var left = Canvas.GetLeft(trackItem);
                // A NaN left means no Canvas.Left is set, so the label stays at x = 0.
                if (!double.IsNaN(left) && left + text.Width > itemsPanel.ActualWidth)
                {
                    // For example, with panel width 500, left 450 and text width 100, x =
                    // max(-450, -50) = -50, which ends the label at the panel edge. Math.Max stops
                    // it from passing the panel's left edge.
                    x = Math.Max(-left, itemsPanel.ActualWidth - left - text.Width);
                }
            }

            // The negative y places the box above the item, with 2 px of padding around the text.
            var background = new Rect(x, -text.Height - 2, text.Width + 4, text.Height + 2);
            drawingContext.DrawRectangle(Brushes.Black, null, background);
            drawingContext.DrawText(text, new Point(x + 2, -text.Height - 1));
        }

        private void OnTrackItemUpdated(object sender, EventArgs e)
        {
            InvalidateVisual();
        }
    }
}
