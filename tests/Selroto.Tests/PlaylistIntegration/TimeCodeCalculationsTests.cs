/*
 * Checks TimeCodeCalculations' conversions between timeline positions and timecodes relative to a
 * mark in. It also checks that storing the relative value as text and converting it back lands
 * within half a frame.
 */
using System;
using System.Globalization;
using Selroto.VideoTimeline.PlaylistIntegration;
using Xunit;

namespace Selroto.Tests.PlaylistIntegration
{
  /// <summary>Overlay timecodes, stored relative to the video's mark in, against positions on the timeline.</summary>
  public class TimeCodeCalculationsTests
  {
    [Fact]
    public void ConvertsBetweenTimelinePositionsAndMarkInRelativeTimecodes()
    {
      // The mark in 00:00:10:00 is 10 s, so a timeline position of 12 s is 2 s after it.
      Assert.Equal(TimeSpan.FromSeconds(2), TimeCodeCalculations.CalculateMarkInRelativeTimeCodeFromTimeline("00:00:10:00", TimeSpan.FromSeconds(12), 25));
      // A position before the mark in is clamped to zero.
      Assert.Equal(TimeSpan.Zero, TimeCodeCalculations.CalculateMarkInRelativeTimeCodeFromTimeline("00:00:10:00", TimeSpan.FromSeconds(9), 25));
      Assert.Equal(TimeSpan.FromSeconds(12.48), TimeCodeCalculations.CalculateAbsoluteTimeCodeFromPlaylistEntry("00:00:10:00", "2.48", 25));
      // An empty mark in counts as zero, so the stored seconds are the absolute time.
      Assert.Equal(TimeSpan.FromSeconds(3), TimeCodeCalculations.CalculateAbsoluteTimeCodeFromPlaylistEntry("", "3", 25));
    }

    [Theory]
    [InlineData(25.0)]
    [InlineData(29.97)]
    public void StoredTimecodeTextLeadsBackToTheSameFrame(double fps)
    {
      var start = TimeSpan.FromSeconds(17.3);
      // At 25 fps, 00:00:05:10 is 5 s plus 10 frames, 5.4 s, so 17.3 s is 11.9 s after the mark
      // in.
      var relative = TimeCodeCalculations.CalculateMarkInRelativeTimeCodeFromTimeline("00:00:05:10", start, fps);
      // The invariant culture keeps the decimal point, and "0.###" rounds to the millisecond as
      // stored text would.
      var text = relative.TotalSeconds.ToString("0.###", CultureInfo.InvariantCulture);
      var back = TimeCodeCalculations.CalculateAbsoluteTimeCodeFromPlaylistEntry("00:00:05:10", text, fps);

      // Half a frame is 0.02 s at 25 fps and about 0.0167 s at 29.97 fps.
      Assert.True(Math.Abs((back - start).TotalSeconds) <= 0.5 / fps, back + " vs " + start);
    }
  }
}
