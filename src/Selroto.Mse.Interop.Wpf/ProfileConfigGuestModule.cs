/*
 * Exposes profile configuration to COM callers as a WPF guest module. SetMseHost must run first:
 * it builds the profile view model, the profile logic and the playout slots from the host's Mse
 * object, then upgrades legacy profiles, and most other members throw InvalidOperationException or
 * fail before that. Profiles are found by exact name in the view model and handed out wrapped in
 * new ProfileGuestModule objects. The registered callback is told when profiles finish loading,
 * either in SetCallback if loading is already complete or when IsComplete changes, and it decides
 * whether view-model errors count as handled. Most public members trace an exception before
 * rethrowing it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Xml;
using Selroto.Interop.Wpf;
using Selroto.Mse.Controls.Wpf.Profile.Commands;
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;
using Selroto.Mse.Controls.Wpf.Profile.Views;
using Selroto.Mse.Profile;
using Selroto.Mse.Profile.PlayoutSlots;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Interop.Wpf
{
    [ComVisible(true), Guid("86E673D3-8450-431a-AA7F-96B4B2381C4C")]
    public class ProfileConfigGuestModule : MseGuestModuleBase, IProfileConfig, IMseGuestModule
    {
        private PlayoutSlots playoutSlots;
        private ProfileConfigViewModel profileConfigVm;
        private ProfileMseLogic profileMseLogic;
        private IProfileConfigCallback profileConfigCallback;
        private ProfileConfigView profileConfigView;
        /// <summary>
        /// Remembered so that a value set before SetMseHost is applied to the view model created
        /// there.
        /// </summary>
        private bool hideAllocatedColumn;


        public bool HasProfile(string name)
        {
            // Names are compared with ==, so the match is ordinal and case-sensitive.
            return profileConfigVm.Profiles.FirstOrDefault(pvm => pvm.Name == name) != null;
        }


        public void SetHideAllocatedColumn(bool hide)
        {
            try
            {
                if (profileConfigVm != null)
                {
                    profileConfigVm.HideAllocatedColumn = hide;
                }
                // Stored even when the view model exists, so a view model created by a later
                // SetMseHost gets the same setting.
                hideAllocatedColumn = hide;
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }


        public void SetProfile(string profile)
        {
            try
            {
                // A null or empty name leaves the current selection unchanged.
                if (!string.IsNullOrEmpty(profile))
                {
                    profileConfigVm.SetSelectedProfile(profile);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

    	public void Refresh()
        {
			if (profileConfigVm == null)
			{
				return;
			}
			// Queued asynchronously on the module's dispatcher, so the call returns before the
			// refresh runs. An exception raised there is traced and rethrown on the dispatcher
			// thread, not to this caller.
			Dispatcher.BeginInvoke((Action) (() =>
			{
				try
				{
					profileConfigVm.RefreshPublishingPoints();
				}
				catch (Exception e)
				{
					Trace.TraceError(Logger.ExceptionToMessage(e));
					throw;
				}
			}));
        }

    	public void ConsiderPasswordVerified(string profile)
        {
            try
            {
                if (profile == null)
                {
                    throw new ArgumentNullException("profile");
                }
                // Null is rejected above, so only an exact name match can be found here.
                var pvm = profileConfigVm.Profiles.FirstOrDefault(x => x.Name == profile);
                if (pvm == null)
                {
                    throw new ArgumentException(string.Format("Profile with name '{0}' doesn't exist.", profile), "profile");
                }
                pvm.IsPasswordVerified = true;
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }
 

        public void SetCallback(IProfileConfigCallback callback)
        {
            try
            {
                // The previous callback's COM wrapper is released before it is replaced. Managed
                // callbacks are simply dropped.
                if (profileConfigCallback != null && Marshal.IsComObject(profileConfigCallback))
                {
                    Marshal.ReleaseComObject(profileConfigCallback);
                }
                profileConfigCallback = callback;

                // If profiles finished loading before the callback was set, the IsComplete
                // notification has already passed, so the callback is told here instead.
                if (profileConfigCallback != null && profileConfigVm != null && profileConfigVm.IsComplete)
                {
                    profileConfigCallback.ProfilesLoaded();
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public IProfile GetProfile(string profile)
        {
            try
            {
                if (profileConfigVm == null)
                {
                    throw new InvalidOperationException("Cannot access profiles before the MSE host is set.");
                }
                var p = profileConfigVm.Profiles.FirstOrDefault(x => x.Name == profile);
                if (p == null)
                {
                    throw new ArgumentException(string.Format("Profile with name '{0}' doesn't exist.", profile), "profile");
                }
                // Each call builds a new wrapper around the profile's model, sharing this module's
                // profile logic and playout slots.
                return new ProfileGuestModule(p.Model, profileMseLogic, playoutSlots);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public override void SetMseHost(string host)
        {
            // The base call sits outside the try, so its exceptions are not traced here.
            base.SetMseHost(host);
            try
            {
                profileConfigVm = new ProfileConfigViewModel(Mse);
                profileConfigVm.PropertyChanged += ViewModelPropertyChanged;
                profileConfigVm.Error += ProfileConfigVmError;
                // Applies a value that SetHideAllocatedColumn may have stored before this view
                // model existed.
                profileConfigVm.HideAllocatedColumn = hideAllocatedColumn;
                profileMseLogic = new ProfileMseLogic(Mse);
                playoutSlots = new PlayoutSlots(Mse);
                // Runs last because it works on the model of the view model just created.
                LegacyProfile.UpgradeAll(profileConfigVm.Model);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void SetShowProfileList(bool show)
        {
            try
            {
                profileConfigView.ShowProfileList = show;
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void SelectProfile(string name)
        {
            try
            {
                if (profileConfigVm == null)
                {
                    throw new InvalidOperationException("Cannot access profiles before the MSE host is set.");
                }
                // An unknown name makes FirstOrDefault return null, which clears the selection.
                profileConfigVm.SelectedProfile = profileConfigVm.Profiles.FirstOrDefault(p => p.Name == name);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void CreateProfile(string name)
        {
            try
            {
                if (profileConfigVm == null)
                {
                    throw new InvalidOperationException("Cannot access profiles before the MSE host is set.");
                }
                profileConfigVm.CreateProfile(name);
                // The new profile is selected by name right after it is created.
                profileConfigVm.SetSelectedProfile(name);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public void DeleteProfile(string name)
        {
            try
            {
                if (profileConfigVm == null)
                {
                    throw new InvalidOperationException("Cannot access profiles before the MSE host is set.");
                }
                profileConfigVm.RemoveProfile(name);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public IProfile GetActiveProfile()
        {
            try
            {
                // Returns null when no profile is active. Otherwise the result goes through
                // GetProfile, so the caller gets a fresh wrapper each time.
                return profileConfigVm.ActiveProfile == null ? null : GetProfile(profileConfigVm.ActiveProfile.Name);
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        public string SetMamServiceDocumentUriAndWaitForPublishingPoints(string serviceDocumentUri, int timeout)
        {
            // This check sits outside the try, so calling before SetMseHost always throws instead
            // of returning a message.
            if (profileConfigVm == null)
            {
                throw new InvalidOperationException("Cannot access profiles before the MSE host is set.");
            }
            try
            {
                profileConfigVm.SetMamServiceDocumentUriAndWaitForPublishingPoints(serviceDocumentUri, timeout);
                return string.Empty;
            }
            catch (Exception e)
            {
                // Network, URI-format and XML failures come back as their message text, and an
                // empty string means success. Any other exception propagates untraced.
                if (e is System.Net.WebException || e is UriFormatException || e is XmlException)
                {
                    return e.Message;
                }
                throw;
            }
        }

        public int SetAssetStorageForHandlers(string hostName, string publishingPointTitle)
        {
            if (profileConfigVm == null)
            {
                throw new InvalidOperationException("Cannot access handlers before the MSE host is set.");
            }
            // No try/catch here, so exceptions reach the caller without being traced.
            return profileConfigVm.SetAssetStorageForHandlers(hostName, publishingPointTitle);
        }

        protected override Visual CreateVisual()
        {
            try
            {
                // The view is created once and reused on later calls, keeping its DataContext on
                // the view model that existed at that time.
                if (profileConfigView == null)
                {
                    profileConfigView = new ProfileConfigView { DataContext = profileConfigVm };
                }
                // Rebinds the static profile commands to this module's view model on every call.
                ProfileCommands.SetProfileViewModelForCommands(profileConfigVm);
                return profileConfigView;
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        protected override IGuestUI CreateWpfGuest(IGuestUIParameters parameters, Visual visual)
        {
            var guestUi = base.CreateWpfGuest(parameters, visual);
            // The guest-specific API is attached only when the base returns the concrete GuestUI
            // type. Any other IGuestUI is returned unchanged.
            var guestUIInternal = guestUi as Selroto.Interop.Wpf.GuestUI;
            if (guestUIInternal != null)
            {
                guestUIInternal.GuestSpecificApi = this;
            }
            return guestUi;
        }

        private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            try
            {
                // Reacts to every change of IsComplete, whatever its new value: it applies default
                // transition scenes first, then notifies the callback.
                if (args.PropertyName.Equals("IsComplete"))
                {
                    SetDefaultVideoTransitionsScene();
                    if (profileConfigCallback != null)
                    {
                        profileConfigCallback.ProfilesLoaded();
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(Logger.ExceptionToMessage(e));
                throw;
            }
        }

        private void ProfileConfigVmError(object sender, ErrorHandledEventArgs args)
        {
            // Invoke runs the callback on the dispatcher thread and waits, so args.Handled is set
            // before this handler returns to the code that raised the error.
            Dispatcher.Invoke(new Action<string>(msg =>
            {
                try
                {
                    // With no callback registered, the error is reported as not handled.
                    args.Handled = profileConfigCallback != null && profileConfigCallback.OnError(msg);
                }
                catch (Exception e)
                {
                    Trace.TraceError(Logger.ExceptionToMessage(e));
                    throw;
                }
            }), args.ErrorMessage);
        }

        private void SetDefaultVideoTransitionsScene()
        {
            // When the MSE supports video image transitions, outputs are left as they are.
            if (Mse.Capabilities.VideoImageTransitions)
            {
                return;
            }
            foreach (var o in profileConfigVm.Handlers.VideoOutputs)
            {
                var vh = o.Model as Selroto.Mse.Handler.VizVideoHandler;
                // Only fullscreen Viz video outputs that use transitions and have no scene get the
                // default. Outputs that already name a scene keep it.
                if (vh != null && vh.Fullscreen && vh.UseTransitions && string.IsNullOrEmpty(vh.FullscreenScene))
                {
                    vh.FullscreenScene = "Selroto/System/transitions";
                }
            }
        }
    }
}
