/*
 * Converts between a timeline item's absolute start time and the mark-in-relative timecode text
 * stored on a playlist entry's child. UpdateEntryFromItem finds the child whose id matches the
 * item, writes its duration and relative timecode, then reads that text back into the item's start
 * time. TimeCodeCalculations performs both conversions, parsing mark-in and entry timecodes at the
 * given frame rate.
 */
using System;
using Selroto.Mse.Playlist;
using Selroto.VideoTimeline.Controls.Wpf;
using Selroto.Utilities.General;


namespace Selroto.VideoTimeline.PlaylistIntegration
{
    internal class SaveStrategyBase
    {
        protected static void UpdateEntryFromItem(PlaylistEntry entryToOperateOn, SecondaryEventItem item, string markIn, double fps)
        {

            // If no child of the entry carries the item's id, neither entry nor item is changed.
            var child = PlaylistVideoTimelineIntegrator.FindEntry(item.Id, entryToOperateOn);
            if (child == null)
                return;

            var asPlaylistItem = item as PlaylistSecondaryEventItem;
            // Begin is paired with End in the finally block, so End still runs if a conversion
            // throws.
            if (asPlaylistItem != null)
                asPlaylistItem.BeginUpdateEntryFromItem();

            try
            {
                child.Duration = PlaylistSecondaryEventItem.GetDurationText(item.Duration.TotalSeconds);
                var relTimeCode = TimeCodeCalculations.CalculateMarkInRelativeTimeCodeFromTimeline(markIn, item.StartTime, fps);
                child.Timecode = PlaylistSecondaryEventItem.GetTimeCodeText(relTimeCode.TotalSeconds);

                // Reading the start back from the written text makes the item sit exactly where
                // the entry says: mark-in 10s and start 12s give relative 2s, which maps back to
                // 12s.
                item.StartTime = TimeCodeCalculations.CalculateAbsoluteTimeCodeFromPlaylistEntry(markIn, child.Timecode, fps);
            }
            finally
            {
                if (asPlaylistItem != null)
                    asPlaylistItem.EndUpdateEntryFromItem();
            }
        }
    }

    static class TimeCodeCalculations
    {
        internal static TimeSpan CalculateMarkInRelativeTimeCodeFromTimeline(string markIn, TimeSpan start, double fps)
        {
            var tcStart = new TimeCode(start, fps);

            TimeCode tcMarkIn;
            // Unparsable mark-in text counts as a zero timecode.
            if (!TimeCode.TryParse(markIn, out tcMarkIn, fps))
                tcMarkIn = new TimeCode(0, 25.0);

            // Starts at or before mark-in clamp to zero, e.g. mark-in 10s with start 8s gives 0,
            // never a negative offset.
            return tcStart > tcMarkIn ? (tcStart - tcMarkIn).ToTimeSpan() : new TimeSpan(0);
        }

        internal static TimeSpan CalculateAbsoluteTimeCodeFromPlaylistEntry(string markIn, string relStart, double fps)
        {
            TimeCode tcStart;
            // Unparsable relative text also falls back to zero, so the result becomes the mark-in
            // itself.
            if (!TimeCode.TryParse(relStart, out tcStart, fps))
                tcStart = new TimeCode(0, 25.0);

            TimeCode tcMarkIn;
            if (!TimeCode.TryParse(markIn, out tcMarkIn, fps))
                tcMarkIn = new TimeCode(0, 25.0);

            return (tcMarkIn + tcStart).ToTimeSpan();
        }
    }
}
