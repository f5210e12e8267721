using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Selroto.Controls.Wpf
{
  /// <summary>
  /// Overcome the limiations in popup.
  /// </summary>
  public class VizPopup : Popup
  {
    /// <summary>
    /// Handles mouse down.
    /// </summary>
    /// <param name="e">Mouse params.</param>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      base.OnMouseDown(e);
      // Any press inside the popup turns StaysOpen off, so the next click outside closes it.
      StaysOpen = false;
    }

    /// <summary>
    /// Handles preview mouse.
    /// </summary>
    /// <param name="e">Mouse params.</param>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      base.OnPreviewMouseDown(e);
      StaysOpen = false;
    }

    /// <summary>
    /// Handles mouse lost.
    /// </summary>
    /// <param name="e">Mouse params.</param>
    protected override void OnLostMouseCapture(MouseEventArgs e)
    {
      base.OnLostMouseCapture(e);
      StaysOpen = false;
    }

    /// <summary>
    /// Called when mouse capture  has changed.
    /// </summary>
    /// <param name="e">Event params.</param>
    protected override void OnIsMouseCaptureWithinChanged(DependencyPropertyChangedEventArgs e)
    {
      // While mouse capture is inside the popup, it stays open. Once capture leaves, outside
      // clicks close it again.
      base.OnIsMouseCaptureWithinChanged(e);
      if ((bool)e.NewValue)
      {
        StaysOpen = true;
      }
      else
      {
        StaysOpen = false;
      }
    }
  }
}
