using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Selroto.Collections;
using Selroto.Mse.Controls.Wpf.Profile.EventArgs;
using Selroto.Mse.MseClient;
using Selroto.Mse.Profile;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
	/// <summary>
	/// A simple management view model wrapping a <see cref="Profiles"/>.
	/// Keeps track of which <see cref="Channel"/>s that are assigned to a 
	/// specific <see cref="Profile"/>, and offers methods to control channel status.
	/// </summary>
	public class ChannelStatusViewModel : NotifyPropertyChangedBase, IChannelStatusViewModel
	{
		#region Fields

		private readonly Selroto.Mse.Profile.Profiles profiles;
		private readonly ObservableCollection<Selroto.Mse.Controls.Wpf.Profile.ViewModel.ProfileViewModel> profileViewModels;
		private ProfileViewModel activeProfile;
		private string activeProfileNameForDelayedLoading;
		private bool showProfileChooser;

		#endregion Fields

		/// <summary>
		/// Initializes a new instance of the <see cref="ChannelStatusViewModel"/> class.
		/// Based around a <see cref="MseConnection"/>.
		/// </summary>
		/// <param name="mseConnection">The enclosing mse connection.</param>
		public ChannelStatusViewModel(MseConnection mseConnection)
		{
			profiles = Selroto.Mse.Profile.Profiles.Create(mseConnection);
			profileViewModels = new ObservableCollection<ProfileViewModel>();
			// Mirrors the model's profile list into view models, so the two collections stay in
			// step as profiles are added or removed.
			CollectionWrapper<ProfileViewModel, Selroto.Mse.Profile.Profile>.WrapCollection(profiles.ProfilesList, profileViewModels);
			// Subscribe before checking IsComplete below, so a completion that arrives in between
			// is still seen.
			profiles.PropertyChanged += ProfilesPropertyChanged;
			if (profiles.IsComplete) {
				// Model was loaded before we got a change to register to the PropertyChanged event.
				ProfilesPropertyChanged(profiles, new PropertyChangedEventArgs("IsComplete"));
			}
		}

		#region Events

		/// <summary>
		/// Occurs when [forked execution has been turned on or off,
		/// because more than one channel has been associated with a profile].
		/// </summary>
		public event EventHandler<ForkedExecutionChangedEventArgs> ForkedExecutionChanged;

		/// <summary>
		/// Occurs when [refresh needed].
		/// </summary>
		public event EventHandler<System.EventArgs> RefreshNeeded;

		#endregion

		#region Properties 

		/// <summary>
		/// Whether or not the currently enclosed profile is
		/// being executed as forked execution.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is forked execution; otherwise, <c>false</c>.
		/// </value>
		public bool IsForkedExecution { get; private set; }

		/// <summary>
		/// Gets or sets the active profile.
		/// </summary>
		/// <value>The active profile.</value> 
		public ProfileViewModel ActiveProfile {
			get { return activeProfile; }
			set {
				// Reassigning the same profile returns early, so no events fire and no handlers
				// are subscribed twice.
				if (activeProfile == value) {
					return;
				}
				// Unhook the previous profile first; otherwise it would keep raising refresh and
				// forked-execution events after being replaced.
				if (activeProfile != null) {
					activeProfile.Channels.CollectionChanged -= ChannelsCollectionChanged;
					activeProfile.VisibleChannelPropertyChanged -= ActiveProfileVisibleChannelPropertyChanged;
				}
				activeProfile = value;
				if (activeProfile != null) {
					CheckIfProfileIsForkedExecution();
					activeProfile.Channels.CollectionChanged += ChannelsCollectionChanged;
					activeProfile.VisibleChannelPropertyChanged += ActiveProfileVisibleChannelPropertyChanged;
					// Pushing the choice down to the model raises its ActiveProfile change, which
					// ProfilesPropertyChanged finds already in step and does not rewrap.
					profiles.ActiveProfile = activeProfile.Profile;
				}
				else {
					profiles.ActiveProfile = null;
				}
				FirePropertyChanged("ActiveProfile");
				InvokeRefreshNeeded(new PropertyChangedEventArgs("ActiveProfile"));
				if (activeProfile != null) {
					// Only runs with a profile set, since the refresh walks
					// activeProfile.Channels.
					RefreshHandlerStatusIfNeeded();
				}
			}
		}

		/// <summary>
		/// Gets or sets the show profile chooser.
		/// </summary>
		/// <value>The show profile chooser.</value>
		public bool ShowProfileChooser {
			get { return showProfileChooser; }
			set {
				// Raises the change even when the value is unchanged.
				showProfileChooser = value;
				FirePropertyChanged("ShowProfileChooser");
			}
		}

		/// <summary>
		/// Gets the profiles.
		/// </summary>
		/// <value>The profiles.</value>
		public ObservableCollection<ProfileViewModel> Profiles {
			get { return profileViewModels; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// An easy way to change the currently enclosed profile,
		/// simply by providing the profile's name.
		/// </summary>
		/// <param name="name">The name of the profile to change to.</param>
		public void SetActiveProfileByName(string name) {
			// In case we have asked for a name-change multiple times before the 
			// model is complete.
			activeProfileNameForDelayedLoading = String.Empty;
			// Matching is exact and case-sensitive; the first profile with that name wins.
			foreach (var viewModel in profileViewModels) {
				if (viewModel.Name.Equals(name)) {
					ActiveProfile = viewModel;
					return;
				}
			}
			// Backstop: 
			// In case this was called before MSE Server has had time to respond,
			// this will delay all name-lookups until we get a response from MSE 
			// Server and check against it also.
			if (!profiles.IsComplete) {
				activeProfileNameForDelayedLoading = name;
			}
		}

		#endregion Public methods

		private void ProfilesPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName.Equals("IsComplete") && profiles.IsComplete) {
				// Profile model is complete...
				// Check if we should do a delayed (first-time) load of the profiles defined in the model.
				if (activeProfile == null && !string.IsNullOrEmpty(activeProfileNameForDelayedLoading)) {
					// Clears the pending name before looking it up again, so this delayed lookup
					// runs at most once.
					SetActiveProfileByName(activeProfileNameForDelayedLoading);
				}
				// Adjust the currently selected profile based on MSE Server configuration.
				var currentProfile = profiles.ActiveProfile;
				// Goes through the setter, so channel subscriptions move to the new wrapper and
				// an ActiveProfile change is raised.
				ActiveProfile = currentProfile == null ? null : new ProfileViewModel(currentProfile);
			}
			if (e.PropertyName.Equals("ActiveProfile") && profiles.IsComplete) {
				if (profiles.ActiveProfile == null && activeProfile == null) {
					return;
				}
				if (profiles.ActiveProfile == null) {
					activeProfile = null;
					FirePropertyChanged("ActiveProfile");
				}
                else if (activeProfile == null || profiles.ActiveProfile != activeProfile.Profile) {
					// Assigns the field, not the property, so the new wrapper's channel events are
					// not subscribed here.
					activeProfile = new ProfileViewModel(profiles.ActiveProfile);
					FirePropertyChanged("ActiveProfile");
				}
			}
			// Raised for every model property change, including ones before the model is complete.
			InvokeRefreshNeeded(e);
		}

		private void ChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			CheckIfProfileIsForkedExecution();
		}

		private void CheckIfProfileIsForkedExecution() {
			// Any channel count above one counts as forked execution, and the event fires even
			// when the value is unchanged.
			IsForkedExecution = activeProfile.Channels.Count > 1;
			FireForkedExecutionChanged();
		}

		private void FireForkedExecutionChanged() {
			if (ForkedExecutionChanged != null) {
				var forkedExecutionChangedEventArgs = new ForkedExecutionChangedEventArgs {
					IsForkedExecution = IsForkedExecution
				};
				ForkedExecutionChanged(this, forkedExecutionChangedEventArgs);
			}
		}

		private void InvokeRefreshNeeded(System.EventArgs e) {
			if (RefreshNeeded != null) {
				RefreshNeeded(this, e);
			}
		}

		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "No no, we're subscribing.")]
		private void ActiveProfileVisibleChannelPropertyChanged(object sender, System.EventArgs e) {
			InvokeRefreshNeeded(e);
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void RefreshHandlerStatusIfNeeded() {
			// Refresh status on Unkwnon handlers
			foreach (var channel in activeProfile.Channels) {
				if ((channel.IsVideoChannel && channel.VideoStatus == Selroto.Mse.Handler.Model.HandlerStatus.Uninitialized)
				                            || (channel.IsVizChannel && channel.VizStatus == Selroto.Mse.Handler.Model.HandlerStatus.Uninitialized)) {
					foreach (var output in channel.Outputs) {
						if (output.Status == Selroto.Mse.Handler.Model.HandlerStatus.Uninitialized) {
							output.Model.RefreshStatus();
						}
					}
				}
			}
		}
	}
}
