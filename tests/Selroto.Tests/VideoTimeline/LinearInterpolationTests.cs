/*
 * Checks the piecewise linear curve: values between points are interpolated, values outside are
 * clamped to the nearest end, and an empty curve gives zero.
 */
using System;
using Selroto.VideoTimeline.Controls.Wpf.MediaPlayer;
using Xunit;

namespace Selroto.Tests.VideoTimeline
{
  /// <summary>The buffer correction curve of the player.</summary>
  public class LinearInterpolationTests
  {
    [Fact]
    public void InterpolatesBetweenPointsAndClampsOutside()
    {
      var curve = new LinearInterpolation();
      curve.AddDataPoint(4, 30);
      curve.AddDataPoint(0, 10);

      // Between (0, 10) and (4, 30), although the points were added in reverse order: at 1, 10 +
      // 20 × 1 / 4 = 15.
      Assert.Equal(15.0, curve.GetValueAt(1));
      Assert.Equal(10.0, curve.GetValueAt(-3));
      Assert.Equal(30.0, curve.GetValueAt(4));
      Assert.Equal(30.0, curve.GetValueAt(9));
    }

    [Fact]
    public void IsZeroWithoutPointsAndRefusesADuplicateX()
    {
      var curve = new LinearInterpolation();
      Assert.Equal(0.0, curve.GetValueAt(2));
      curve.AddDataPoint(1, 1);
      // A second point at the same x is refused; Clear then makes the curve empty again.
      Assert.Throws<ArgumentException>(() => curve.AddDataPoint(1, 2));
      curve.Clear();
      Assert.Equal(0.0, curve.GetValueAt(1));
    }
  }
}
