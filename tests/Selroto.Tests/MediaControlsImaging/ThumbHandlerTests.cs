using System.Windows;
using Selroto.Media.Controls.Wpf.Imaging;
using Xunit;

namespace Selroto.Tests.MediaControlsImaging
{
  public class ThumbHandlerTests
  {
    static ThumbHandler Handler(double aspectWidth, double aspectHeight, double ratio = 1)
    {
      // The overlay sets the canvas size as Bounds and Ratio 1 before any drag.
      return new ThumbHandler
      {
        CropInfo = new CropInfo("crop", aspectWidth, aspectHeight, 0, 0),
        Bounds = new Rect(0, 0, 100, 100),
        Ratio = ratio
      };
    }

    [Fact]
    public void DraggingTheSouthEastHandleResizesTheSelectionFromItsTopLeftCorner()
    {
      var rect = new Rect(10, 20, 30, 30);
      Handler(0, 0).HandleSouthEast(ref rect, 15, -5);
      Assert.Equal(new Rect(10, 20, 45, 25), rect);
    }

    [Theory]
    // Moving keeps the size; clamped at 0 on the left and at the bounds at the bottom.
    [InlineData("Center", 0, 0, 10, 10, 20, 20, -50, 200, 0, 80, 20, 20)]
    // A free corner past the top-left edge is cut back to 0, the far edges stay.
    [InlineData("NorthWest", 0, 0, 50, 40, 20, 20, -60, -10, 0, 30, 70, 30)]
    // The documented 2:1 example: the height follows the width, the bottom right stays.
    [InlineData("NorthWest", 2, 1, 50, 40, 200, 100, -20, 99, 30, 30, 220, 110)]
    // 2:1 past the top: height trimmed to the room above, width re-derived, right edge kept.
    [InlineData("NorthWest", 2, 1, 50, 10, 40, 20, -40, 0, 30, 0, 60, 30)]
    [InlineData("NorthEast", 0, 0, 10, 50, 20, 20, 100, -5, 10, 45, 90, 25)]
    [InlineData("SouthEast", 2, 1, 0, 0, 40, 20, 100, 0, 0, 0, 100, 50)]
    [InlineData("SouthWest", 0, 0, 20, 20, 30, 30, -30, 100, 0, 20, 50, 80)]
    // Dragging the top edge below the bottom leaves the minimum height above the bottom edge.
    [InlineData("CenterNorth", 0, 0, 10, 50, 20, 20, 0, 30, 10, 69, 20, 1)]
    [InlineData("CenterSouth", 2, 1, 10, 10, 20, 10, 0, 100, 10, 10, 90, 45)]
    [InlineData("CenterWest", 2, 1, 20, 0, 40, 20, -30, 0, 0, 0, 60, 30)]
    [InlineData("CenterEast", 0, 0, 50, 0, 20, 20, 100, 0, 50, 0, 50, 20)]
    public void HandlesKeepTheSelectionInsideTheBoundsAndTheAspectRatio(string handle, double aspectWidth, double aspectHeight,
      double x, double y, double width, double height, double dx, double dy,
      double ex, double ey, double ewidth, double eheight)
    {
      var handler = Handler(aspectWidth, aspectHeight);
      var rect = new Rect(x, y, width, height);
      switch (handle)
      {
        case "Center": handler.HandleCenter(ref rect, dx, dy); break;
        case "NorthWest": handler.HandleNorthWest(ref rect, dx, dy); break;
        case "NorthEast": handler.HandleNorthEast(ref rect, dx, dy); break;
        case "SouthEast": handler.HandleSouthEast(ref rect, dx, dy); break;
        case "SouthWest": handler.HandleSouthWest(ref rect, dx, dy); break;
        case "CenterNorth": handler.HandleCenterNorth(ref rect, dx, dy); break;
        case "CenterSouth": handler.HandleCenterSouth(ref rect, dx, dy); break;
        case "CenterWest": handler.HandleCenterWest(ref rect, dx, dy); break;
        case "CenterEast": handler.HandleCenterEast(ref rect, dx, dy); break;
      }
      Assert.Equal(new Rect(ex, ey, ewidth, eheight), rect);
    }

    [Theory]
    // Ratio is the unit of the minimum side; 0 counts as 1.
    [InlineData(0, 1)]
    [InlineData(1, 1)]
    [InlineData(2, 2)]
    public void AnEdgeDraggedPastTheOppositeOneLeavesTheMinimumSide(double ratio, double minimum)
    {
      var rect = new Rect(50, 0, 20, 20);
      Handler(0, 0, ratio).HandleCenterEast(ref rect, -30, 0);
      Assert.Equal(new Rect(50, 0, minimum, 20), rect);
    }
  }
}
