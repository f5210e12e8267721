/*
 * COM-visible guest module that shows an MVCP handlers clip list view bound to the module's MSE
 * connection. CreateVisual builds the view, SetMseHost repoints an existing view at the new
 * connection, and CreateWpfGuest exposes this module as the guest-specific API.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Selroto.Interop.Wpf;
using Selroto.Mse.Controls.Wpf.Clip.Views;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Interop.Wpf
{
  /// <summary>
  /// This component opens a Clip List View from MSE Core.
  /// </summary>
  [ComVisible(true)]
  [Guid("A498DFB0-5D34-4156-94F4-A5B84C9D335C")]
  public class CliplistGuestModule : MseGuestModuleBase, ICliplist, IMseGuestModule
  {
    private MvcpHandlersClipListView view;

    public override void SetMseHost(string host)
    {
      // Runs before the try block so that Mse already refers to the new host when the view is
      // repointed; its exceptions are not traced here.
      base.SetMseHost(host);
      try
      {
        // Before CreateVisual has run there is no view, and only the base connection changes.
        if (view != null)
        {
          view.Connection = Mse;
        }
      }
      catch (Exception e)
      {
        Trace.TraceError(Logger.ExceptionToMessage(e));
        throw;
      }
    }
    protected override Visual CreateVisual()
    {
      try
      {
        view = new MvcpHandlersClipListView { Connection = Mse };
        return view;
      }
      catch (Exception e)
      {
        Trace.TraceError(Logger.ExceptionToMessage(e));
        throw;
      }
    }

    protected override IGuestUI CreateWpfGuest(IGuestUIParameters parameters, Visual visual)
    {
      try
      {
        var wpfGuest = base.CreateWpfGuest(parameters, visual);
        var wpfHost = wpfGuest as GuestUI;
        // Only GuestUI instances receive the API; any other IGuestUI is returned unchanged.
        if (wpfHost != null)
        {
          wpfHost.GuestSpecificApi = this;
        }
        return wpfGuest;
      }
      catch (Exception e)
      {
        Trace.TraceError(Logger.ExceptionToMessage(e));
        throw;
      }
    }
  }
}
