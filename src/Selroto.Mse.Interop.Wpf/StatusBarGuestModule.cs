using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Selroto.Interop.Wpf;
using Selroto.Mse.Controls.Wpf.Profile;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// COM-visible guest that hosts the channel status view; SetMseHost must run before the visual
    /// is created, since the view takes whatever view model exists at that moment.
    /// </summary>
    [ComVisible(true)]
    [Guid("9525AB16-490F-48d8-AD3A-68504D27B6D5")]
    public class StatusBarGuestModule : MseGuestModuleBase, IStatusBar
    {
        #region Private fields and construction

        // View model
        private ChannelStatusViewModel _channelStatusVm;

        private 
            IStatusBarApi _statusBarApi;

        // The actual view
        private ChannelStatusView _statusBar;

        #endregion Private fields and construction

        #region IStatusBar interop implementation

        /// <summary>
        /// Sets the profile that the status bar should display.
        /// </summary>
        /// <param name="profile">The name of the profile that should be displayed.</param>
        public void SetProfile(string profile)
        {
            try
            {
                // A null or empty profile name is ignored, so the current profile stays active.
                if (!string.IsNullOrEmpty(profile))
                {
                    _channelStatusVm.SetActiveProfileByName(profile);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged here and rethrown so the native caller still sees the failure.
                Trace.TraceError(ex.ExceptionToMessage());
                throw;
            }
        }

        /// <summary>
        /// Called when the MSE host name should be set up.
        /// </summary>
        /// <param name="host">The name of the MSE host, could be empty, but never <code>null</code>.</param>
        public override void SetMseHost(string host)
        {
            base.SetMseHost(host);
            
            try
            {
                // Create the view model and set things up
                _channelStatusVm = new ChannelStatusViewModel(Mse);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ExceptionToMessage());
                throw;
            }
        }

        #endregion IStatusBar interop implementation

        #region MseGuestModuleBase overrides

        protected override IGuestUI CreateWpfGuest(IGuestUIParameters parameters, System.Windows.Media.Visual visual)
        {
            // The module-specific parameter may not be an IStatusBarApi; in that case it is null
            // and height changes are not reported.
            _statusBarApi = parameters.ModuleSpecificParameter as IStatusBarApi;
            var baseWpfGuest = base.CreateWpfGuest(parameters, visual);
            var wpfGuest = baseWpfGuest as GuestUI;
            if (wpfGuest != null)
            {
                // Only a GuestUI can carry this module as its guest-specific API; any other guest
                // is returned unchanged.
                wpfGuest.GuestSpecificApi = this;
                return wpfGuest;
            }
            return baseWpfGuest;

        }

        /// <summary>
        /// Create the visual that the module should display.
        /// </summary>
        /// <returns>The visual.</returns>
        protected override System.Windows.Media.Visual CreateVisual()
        {
            try
            {
                // _channelStatusVm is null here if SetMseHost was not called first.
                _statusBar = new ChannelStatusView { ViewModel = _channelStatusVm };
                _statusBar.ChannelStatusViewHeightChanged += StatusBarHeightChanged;
                return _statusBar;

            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ExceptionToMessage());
                throw;
            }
        }

        private void StatusBarHeightChanged(object sender, Int32 height)
        {
            // Height changes are dropped when the host supplied no status bar API.
            if (_statusBarApi != null)
            {
                _statusBarApi.HeightChanged(height);
            }
        }

        #endregion MseGuestModuleBase overrides
    }
}
