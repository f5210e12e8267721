// Verbs of Selroto.Media.Controls.Wpf.Imaging: the crop overlay's handle arithmetic.
using System;
using System.Globalization;
using System.Windows;
using Selroto.Media.Controls.Wpf.Imaging;

namespace Host
{
  internal static class MediaControlsImagingVerbs
  {
    /// <summary>
    /// Drags one handle of the crop frame as the overlay does (bounds = canvas size, Ratio 1) and
    /// prints the new selection.
    /// </summary>
    [Verb("crop-drag", "<handle: Center|NorthWest|NorthEast|SouthEast|SouthWest|CenterNorth|CenterSouth|CenterWest|CenterEast> <canvas w,h> <selection x,y,w,h> <dx,dy> [aspect w:h]")]
    static int CropDrag(string[] args)
    {
      var canvas = Numbers(args[1]);
      var selection = Numbers(args[2]);
      var delta = Numbers(args[3]);
      var aspect = args.Length > 4 ? args[4].Split(':') : new[] { "0", "0" };
      var handler = new ThumbHandler
      {
        CropInfo = new CropInfo("crop", double.Parse(aspect[0], CultureInfo.InvariantCulture), double.Parse(aspect[1], CultureInfo.InvariantCulture), 0, 0),
        Bounds = new Rect(0, 0, canvas[0], canvas[1]),
        Ratio = 1
      };
      var rect = new Rect(selection[0], selection[1], selection[2], selection[3]);
      switch (args[0])
      {
        case "Center": handler.HandleCenter(ref rect, delta[0], delta[1]); break;
        case "NorthWest": handler.HandleNorthWest(ref rect, delta[0], delta[1]); break;
        case "NorthEast": handler.HandleNorthEast(ref rect, delta[0], delta[1]); break;
        case "SouthEast": handler.HandleSouthEast(ref rect, delta[0], delta[1]); break;
        case "SouthWest": handler.HandleSouthWest(ref rect, delta[0], delta[1]); break;
        case "CenterNorth": handler.HandleCenterNorth(ref rect, delta[0], delta[1]); break;
        case "CenterSouth": handler.HandleCenterSouth(ref rect, delta[0], delta[1]); break;
        case "CenterWest": handler.HandleCenterWest(ref rect, delta[0], delta[1]); break;
        case "CenterEast": handler.HandleCenterEast(ref rect, delta[0], delta[1]); break;
        default:
          Console.Error.WriteLine("unknown handle " + args[0]);
          return 2;
      }
      Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "selection {0},{1},{2},{3}", rect.X, rect.Y, rect.Width, rect.Height));
      return 0;
    }

    private static double[] Numbers(string text)
    {
      return Array.ConvertAll(text.Split(','), s => double.Parse(s, CultureInfo.InvariantCulture));
    }
  }
}
