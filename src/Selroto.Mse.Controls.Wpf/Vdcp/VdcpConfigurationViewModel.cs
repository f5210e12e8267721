using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Selroto.Collections;
using Selroto.Mse.Directory;
using Selroto.Mse.Handler;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.Profile;
using Selroto.Utilities;
using Selroto.Utilities.Wpf;

namespace Selroto.Mse.Controls.Wpf.Vdcp
{
	/// <summary>
	/// View model for the VDCP handler settings screen. It becomes complete only after the profiles
	/// complete, and it auto-selects a handler once they load unless a client has already set
	/// Handler.
	/// </summary>
	public sealed class VdcpConfigurationViewModel : INotifyPropertyChanged, ICompletable
	{
		private readonly MseConnection mseConnection;
		private readonly VdcpTargetCandidateListViewModel targetCandidates;

		private readonly Profiles profiles;
		private readonly ReadOnlyObservableCollection<Selroto.Mse.Profile.Profile> allProfilesReadOnly;
		private readonly ICollectionView allVdcpHandlersCollectionView;
		private readonly PlaylistDirectory playlistDirectory;
		private readonly ShowDirectory showDirectory;

		private readonly ObservableCollectionItemTracker<VdcpHandler> handlerCollectionTracker;
		private readonly DelegateCommand<ResolvedCompositeEntity> setPrimaryTargetCommand;
		private readonly DelegateCommand<ResolvedCompositeEntity> setFallbackTargetCommand;
		private readonly DelegateCommand<object> clearPrimaryTargetCommand;
		private readonly DelegateCommand<object> clearFallbackTargetCommand;
		private readonly DelegateCommand<object> toggleHandlerStatusCommand;
		private readonly DelegateCommand<VdcpHandler> deleteHandlerCommand;
		private readonly DelegateCommand<string> createHandlerCommand;

		private bool isComplete;
		private VdcpHandler handler;
		private bool isHandlerSetExplicitly;
		private bool isHandlerDisabledManually;

		public VdcpConfigurationViewModel(MseConnection mseConnection)
		{
			if (mseConnection == null)
			{
				throw new ArgumentNullException("mseConnection");
			}

			this.mseConnection = mseConnection;

			// This instance is passed in before the profiles, directories and commands are
			// assigned, so anything read from it during this call would still be null.
			this.targetCandidates = new VdcpTargetCandidateListViewModel(this);

			this.profiles = Profiles.Create(this.mseConnection);

			// The read-only wrapper stops the collection view from adding or removing handlers;
			// changes go through AllHandlers.
			var allVdcpHandlers = new ReadOnlyObservableCollection<VdcpHandler>(
				this.profiles.Handlers.VdcpHandlers);

			this.allVdcpHandlersCollectionView = CollectionViewSource.GetDefaultView(allVdcpHandlers);
			this.allProfilesReadOnly = new ReadOnlyObservableCollection<Selroto.Mse.Profile.Profile>(profiles.ProfilesList);
			this.playlistDirectory = new PlaylistDirectory(mseConnection);
			this.showDirectory = new ShowDirectory(mseConnection);

			this.setPrimaryTargetCommand = new DelegateCommand<ResolvedCompositeEntity>(
				target => this.SetTarget(ElementCollectionTargetKind.Primary, target),
				target => this.CanSetTarget(ElementCollectionTargetKind.Primary, target));
			this.setFallbackTargetCommand = new DelegateCommand<ResolvedCompositeEntity>(
				target => this.SetTarget(ElementCollectionTargetKind.Fallback, target),
				target => this.CanSetTarget(ElementCollectionTargetKind.Fallback, target));
			this.clearPrimaryTargetCommand = new DelegateCommand<object>(
				_ => this.ClearTarget(ElementCollectionTargetKind.Primary),
				_ => this.CanClearTarget(ElementCollectionTargetKind.Primary));
			this.clearFallbackTargetCommand = new DelegateCommand<object>(
				_ => this.ClearTarget(ElementCollectionTargetKind.Fallback),
				_ => this.CanClearTarget(ElementCollectionTargetKind.Fallback));

			this.toggleHandlerStatusCommand = new DelegateCommand<object>(
				_ => this.ToggleHandlerStatus(),
				_ => this.CanToggleHandlerStatus());

			this.deleteHandlerCommand = new DelegateCommand<VdcpHandler>(this.DeleteHandler, this.CanDeleteHandler);

			this.createHandlerCommand = new DelegateCommand<string>(this.CreateHandler, this.CanCreateHandler);

			// Use object completion tokens to ensure that only one set of loaded actions are created for each
			// source of completion. 
			CompletionTrigger.CreateFor(this.profiles).CompletionTask.ContinueWith(
				_ => this.OnProfilesLoaded(), TaskContinuationOptions.ExecuteSynchronously);

			// Important note:
			// It is not easy to relax the constraint that all objects that this object depends on must complete
			// loading prior to this object becoming complete. This implies* that any object graph built
			// without using MSE data should use IsComplete.
			// 
			// *Strictly, completion of a (chained) collection of nodes is not a sufficient condition for completion of
			// a node. This issue will need addressing (as part of any business rule checks), eventually.
			Task.Factory.ContinueWhenAll(
				new[] { CompletionTrigger.CreateFor(profiles).CompletionTask },
				_ => this.OnCompletionDependenciesCompleted(),
				TaskContinuationOptions.ExecuteSynchronously);

			// Both continuations use ExecuteSynchronously. If the profiles are already complete,
			// OnProfilesLoaded can run inline before this tracker exists.
			ObservableCollectionItemTrackerActionPlan<VdcpHandler> plan =
				new ObservableCollectionItemTrackerActionPlan<VdcpHandler>
				{
					OnTrackingStopped = this.OnVdcpHandlerDeleted
				};

			// When a tracked handler leaves VdcpHandlers, OnVdcpHandlerDeleted drops it from
			// Handler.
			this.handlerCollectionTracker = new ObservableCollectionItemTracker<VdcpHandler>(
				plan, this.AllHandlers.VdcpHandlers);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		// We are not using a disposable pattern here even though we're exposing an event
		// handler. This is because we don't have to support garbage collection, and the
		// client is not forced to dispose us or track our lifespan in any way.
		public event EventHandler<AbandoningDisabledHandlerEventArgs> AbandoningDisabledHandler;

		/// <summary>
		/// Gets a value indicating whether all of the objects referenced by this instance have been loaded.
		/// </summary>
		public bool IsComplete
		{
			get
			{
				return this.isComplete;
			}

			set
			{
				// Any assignment throws, including one from a binding. The value only changes in
				// OnCompletionDependenciesCompleted.
				throw new NotSupportedException(
					"Changing of the value of the IsComplete property is not allowed externally," +
					" as this object manages its own state.");
			}
		}

		/// <summary>
		/// Gets or sets the element configuration of the target that will have its configuration edited.
		/// If a value is selected that is not equal to the current configuration, this view model suppresses
		/// the user action if said user is not allowed to edit the element configuration.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This is a convenience property intended for use in XAML data-binding scenarios. This property is not
		/// intended for use outside the XAML client; instead the client should invoke the methods prefixed
		/// with "Get..." to obtain the ICommand instance corresponding to any currently existing target.
		/// </para>
		/// <para>
		/// The value of this property can change at any time in response to user action. To determine if the
		/// property will have effect when set, see the documentation for the <see cref="CanChangeConfiguration"/>
		/// property.
		/// </para>
		/// <para>
		/// Changing this property will also change the value of the <see cref="CanChangeConfiguration"/>
		/// property.
		/// </para>
		/// </remarks>
		/// <value>
		/// The value of this property must be a reference that is equal to one of the references in
		/// <see cref="Selroto.Mse.Handler.Handlers.VdcpHandlers"/> provided by the <see cref="AllHandlers"/>
		/// property, or null; otherwise an ArgumentException is raised.
		/// </value>
		public VdcpHandler Handler
		{
			get
			{
				return this.handler;
			}

			set
			{
				// Membership is checked before the navigation check, so an unknown handler throws
				// even when navigation would be refused.
				if ((value != null) && !this.AllHandlers.VdcpHandlers.Contains(value))
				{
					throw new ArgumentException("Setting a handler that is not present in the register"
						+ " returned by the AllHandlers property is not allowed.", "value");
				}

				// A refusal returns without raising any event and leaves both the handler and
				// isHandlerSetExplicitly as they were.
				if ((this.handler != value) && !this.CanNavigateAwayFromCurrentHandler())
				{
					return;
				}

				// By setting the handler explicitly, we are no longer so lazy that we will not notice
				// when the client is not setting the handler, but will default to laziness as a way 
				// of saying "we don't know". After the client have set the handler, they know how 
				// what determines the "default" value of said handler, and will be notified of future
				// changes.
				// The reason we want to know when handler is not set is that we want to automatically
				// select whichever reasonable handler becomes available for a reasonable editing experience,
				// while taking care not to wreck a client that sets the handler explicitly.
				this.isHandlerSetExplicitly = true;

				// This runs after the flag is set, so assigning the current handler again still
				// turns off auto-selection in OnProfilesLoaded.
				if (this.handler == value)
				{
					return;
				}

				// Only the selected handler stays subscribed, so Enabled changes on other handlers
				// never raise CanChangeConfiguration.
				if (this.handler != null)
				{
					this.handler.PropertyChanged -= this.OnHandlerPropertyChanged;
				}

				this.handler = value;

				if (this.handler != null)
				{
					this.handler.PropertyChanged += this.OnHandlerPropertyChanged;
				}

				// The manual-disable flag belongs to the previous handler. A newly selected
				// handler that is already disabled does not prompt on leaving.
				this.isHandlerDisabledManually = false;

				this.OnPropertyChanged(new PropertyChangedEventArgs("Handler"));
				this.OnPropertyChanged(new PropertyChangedEventArgs("CanChangeConfiguration"));
			}
		}

		/// <summary>
		/// Gets an object that provides a list of elements that can be selected as targets.
		/// </summary>
		public VdcpTargetCandidateListViewModel TargetCandidates
		{
			get
			{
				return this.targetCandidates;
			}
		}

		/// <summary>
		/// Gets the container providing access to all registered handlers.
		/// </summary>
		public Handlers AllHandlers
		{
			get
			{
				return this.profiles.Handlers;
			}
		}

		/// <summary>
		/// Gets the object that provides services for tracking and modifying the set of VDCP handlers
		/// registered in the connected representative.
		/// </summary>
		public ICollectionView AllVdcpHandlersCollectionView
		{
			get
			{
				return this.allVdcpHandlersCollectionView;
			}
		}

		public ReadOnlyObservableCollection<Selroto.Mse.Profile.Profile> ExistingProfiles
		{
			get
			{
				return this.allProfilesReadOnly;
			}
		}

		/// <summary>
		/// Gets the object that provides services for obtaining directory entries for playlists in the
		/// active profile with respect to the currently connected representative.
		/// </summary>
		public PlaylistDirectory PlaylistDirectory
		{
			get
			{
				return this.playlistDirectory;
			}
		}

		/// <summary>
		/// Gets the object that that provides services for obtaining directory entries for shows in the
		/// active profile with respect to the currently connected representative.
		/// </summary>
		public ShowDirectory ShowDirectory
		{
			get
			{
				return this.showDirectory;
			}
		}

		/// <summary>
		/// Gets a command that sets the primary target, or does nothing if this instance is not in a state that
		/// currently supports said functionality.
		/// </summary>
		public ICommand SetPrimaryTargetCommand
		{
			get
			{
				return this.setPrimaryTargetCommand;
			}
		}

		/// <summary>
		/// Gets a command that sets the fallback target, or does nothing if this instance is not in a state that
		/// currently supports said functionality.
		/// </summary>
		public ICommand SetFallbackTargetCommand
		{
			get
			{
				return this.setFallbackTargetCommand;
			}
		}

		/// <summary>
		/// Gets a command that clears the primary target, or does nothing if this instance is not in a state that
		/// currently supports said functionality.
		/// </summary>
		public ICommand ClearPrimaryTargetCommand
		{
			get
			{
				return this.clearPrimaryTargetCommand;
			}
		}

		/// <summary>
		/// Gets a command that clears the fallback target, or does nothing if this instance is not in a state that
		/// currently supports said functionality.
		/// </summary>
		public ICommand ClearFallbackTargetCommand
		{
			get
			{
				return this.clearFallbackTargetCommand;
			}
		}

		/// <summary>
		/// Gets a command that toggles the <see cref="VdcpHandler.Enabled"/> property of
		/// the current handler, 
		/// or does nothing if this instance is not in a state that
		/// currently supports said functionality.
		/// </summary>
		public ICommand ToggleHandlerStatusCommand
		{
			get
			{
				return this.toggleHandlerStatusCommand;
			}
		}

		/// <summary>
		/// Gets a command that deletes a VDCP handler from the <see cref="AllHandlers"/> object, or does nothing
		/// if this instance is not in a state that currently supports said functionality.
		/// </summary>
		public ICommand DeleteHandlerCommand
		{
			get
			{
				return this.deleteHandlerCommand;
			}
		}

		public ICommand CreateHandlerCommand
		{
			get
			{
				return this.createHandlerCommand;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the value of the <see cref="Handler"/> property 
		/// can be successfully changed.
		/// </summary>
		public bool CanChangeConfiguration
		{
			get
			{
				// Targets can only be edited while the handler is disabled. A null Handler also
				// yields false, which lets callers dereference Handler after this check.
				return (this.Handler != null) && !this.Handler.Enabled;
			}
		}

		/// <summary>
		/// Returns an object that suppresses any user action that is initiated on a set target command
		/// that is associated with the provided ElementCollectionTargetKind enumeration value.
		/// </summary>
		/// <param name="targetKind">Specifies the element collection target kind.</param>
		/// <returns>See summary.</returns>
		/// <exception cref="ArgumentException">Argument is not defined by the ElementCollectionTargetKind enumeration.
		/// </exception>
		public ICommand GetSetTargetCommand(ElementCollectionTargetKind targetKind)
		{
			// Values outside the two defined kinds throw rather than returning null.
			switch (targetKind)
			{
				case ElementCollectionTargetKind.Primary:
					return this.SetPrimaryTargetCommand;
				case ElementCollectionTargetKind.Fallback:
					return this.SetFallbackTargetCommand;
				default:
					throw new ArgumentException(
						"An invalid ElementCollectionTargetKind enumeration value was specified.", "targetKind");
			}
		}

		/// <summary>
		/// Returns an object that suppresses any user action that is initiated on a clear target command
		/// that is associated with the provided ElementCollectionTargetKind enumeration value.
		/// </summary>
		/// <param name="targetKind">Specifies the element collection target kind.</param>
		/// <returns>See summary.</returns>
		/// <exception cref="ArgumentException">Argument is not defined by the ElementCollectionTargetKind enumeration.
		/// </exception>
		public ICommand GetClearTargetCommand(ElementCollectionTargetKind targetKind)
		{
			switch (targetKind)
			{
				case ElementCollectionTargetKind.Primary:
					return this.ClearPrimaryTargetCommand;
				case ElementCollectionTargetKind.Fallback:
					return this.ClearFallbackTargetCommand;
				default:
					throw new ArgumentException(
						"An invalid ElementCollectionTargetKind enumeration value was specified.", "targetKind");
			}
		}

		/// <summary>
		/// Returns a value indicating whether another <see cref="VdcpHandler"/> object can be assigned to the
		/// current value of the <see cref="Handler"/> property.
		/// </summary>
		/// <remarks>
		/// This method should be called before setting the <see cref="Handler"/> property to another value.
		/// </remarks>
		public bool CanNavigateAway()
		{
			// This is not a pure query. It can raise AbandoningDisabledHandler, and on approval it
			// clears the manual-disable flag.
			return this.CanNavigateAwayFromCurrentHandler();
		}

		/// <summary>
		/// A null target passes the move check, and SetTarget then just clears the current target.
		/// </summary>
		private bool CanSetTarget(ElementCollectionTargetKind targetKind, ResolvedCompositeEntity target)
		{
			// The value of this predicate is not tested fully by the view, that will only call our command 
			// when the user requests* a load and the UX provides an active command. Thus this function must never
			// under any circumstances throw an exception when the value of the preconditions are not fulfilled,
			// and must return false instead.
			// (* software user or human user)

			return this.CanChangeConfiguration
				// Check if the loaded element collection already points to target and we are requested to not do
				// anything about it.
				&& (this.Handler.Target.GetCollectionTarget(targetKind) != target)
				// Check if the requested move is permitted.
				&& ((target == null)
				|| (target.DirectoryItem != null)
				|| (target.PivotInformation.PivotKind == CompositeEntityPivotInformationKind.CollectionPath));
			// Note that we can refer to a group by its name only if it is declared in a profile.
			// Thus we don't have to test if the target is a group: if it is, we will have found
			// a resolved entity with its DirectoryItem property set.
		}

		private void SetTarget(ElementCollectionTargetKind targetKind, ResolvedCompositeEntity target)
		{
			if (this.CanSetTarget(targetKind, target) == false)
			{
				throw new InvalidOperationException("The preconditions for this command are not met.");
			}

			// Any existing target is cleared first. CanClearTarget is false when nothing is set,
			// which avoids the throw in ClearTarget.
			if (this.CanClearTarget(targetKind))
			{
				this.ClearTarget(targetKind);
			}

			if (target == null)
			{
				return;
			}

			// CanSetTarget guarantees one of the two sources: a directory entry's RefPath, or else
			// a playlist pivot's CollectionPath.
			string refPath = (target.DirectoryItem != null)
				? target.DirectoryItem.RefPath
				: target.PivotInformation.CollectionPath;

			this.Handler.Target.SetCollectionTarget(targetKind, refPath);
		}

		private bool CanClearTarget(ElementCollectionTargetKind targetKind)
		{
			return this.CanChangeConfiguration && (this.Handler.Target.GetCollectionTarget(targetKind) != null);
		}

		private void ClearTarget(ElementCollectionTargetKind targetKind)
		{
			if (this.CanClearTarget(targetKind) == false)
			{
				throw new InvalidOperationException("The preconditions for this command are not met.");
			}

			this.Handler.Target.SetCollectionTarget(targetKind, null);
		}

		private bool CanToggleHandlerStatus()
		{
			return this.Handler != null;
		}

		private void ToggleHandlerStatus()
		{
			if (this.CanToggleHandlerStatus() == false)
			{
				throw new InvalidOperationException("The preconditions for this command are not met.");
			}

			// Changing Enabled comes back through OnHandlerPropertyChanged and raises
			// CanChangeConfiguration.
			this.Handler.Enabled = !this.Handler.Enabled;
			// Only a disable done through this command marks the handler. Re-enabling clears the
			// mark, so leaving no longer prompts.
			this.isHandlerDisabledManually = !this.Handler.Enabled;
		}

		private bool CanDeleteHandler(VdcpHandler handlerToDelete)
		{
			// Deleting is refused until the handler set has loaded, and for handlers it does not
			// contain.
			return (handlerToDelete != null)
				&& this.AllHandlers.IsComplete
				&& this.AllHandlers.VdcpHandlers.Contains(handlerToDelete);
		}

		private void DeleteHandler(VdcpHandler handlerToDelete)
		{
			if (this.CanDeleteHandler(handlerToDelete) == false)
			{
				throw new InvalidOperationException("The preconditions for this command are not met.");
			}

			this.AllHandlers.DeleteHandler(handlerToDelete);
		}

		private bool CanCreateHandler(string requestedName)
		{
			// Evaluating this never raises AbandoningDisabledHandler. CreateHandler asks for
			// navigation before creating.
			return !String.IsNullOrEmpty(requestedName)
				&& this.AllHandlers.IsComplete;
		}

		/// <summary>
		/// The navigation check runs here and again in the Handler setter. Once a listener allows
		/// leaving, the manual-disable flag is cleared, so the second check passes without raising
		/// the event.
		/// </summary>
		private void CreateHandler(string requestedName)
		{
			if (this.CanCreateHandler(requestedName) == false)
			{
				throw new InvalidOperationException("The preconditions for this command are not met.");
			}

			if (!this.CanNavigateAwayFromCurrentHandler())
			{
				return;
			}

			// If the requested name isn't unique, the returned handler will have another name.
			this.Handler = this.AllHandlers.CreateVdcpHandler(requestedName);
		}

		/// <summary>
		/// Preference order is the handler named DefaultHandlerName, then the first handler, then
		/// null. Each assignment goes through the setter, which sets isHandlerSetExplicitly, so
		/// this selection happens at most once.
		/// </summary>
		private void OnProfilesLoaded()
		{
			if (this.isHandlerSetExplicitly == false)
			{
				// For lazy clients that don't care which handler they get, 
				// auto-select something reasonable.
				this.Handler = this.AllHandlers.VdcpHandlers
					.FirstOrDefault((handlerCandidate) => (handlerCandidate.Name == VdcpHandler.DefaultHandlerName));
				this.Handler = this.Handler ?? this.AllHandlers.VdcpHandlers.FirstOrDefault();
			}
		}

		/// <summary>
		/// Clearing Handler does not prompt here, because CanNavigateAwayFromCurrentHandler allows
		/// leaving a handler that is no longer in VdcpHandlers.
		/// </summary>
		private void OnVdcpHandlerDeleted(VdcpHandler deletedHandler)
		{
			if (this.Handler == deletedHandler)
			{
				this.Handler = null;
			}
		}

		/// <summary>
		/// This is the only place isComplete is set, and it never goes back to false.
		/// </summary>
		private void OnCompletionDependenciesCompleted()
		{
			this.isComplete = true;
			this.OnPropertyChanged(new PropertyChangedEventArgs("IsComplete"));
		}

		private void OnHandlerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Enabled is relayed, since CanChangeConfiguration depends on no other handler
			// property.
			if (e.PropertyName == "Enabled")
			{
				// Raise a proxy property change event so that data-bound clients will receive notifications in
				// iterations that are intended for this view model, so that delayed cross-viewmodel updates
				// are prevented.
				this.OnPropertyChanged(new PropertyChangedEventArgs("CanChangeConfiguration"));
			}
		}

		private void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, e);
			}
		}

		/// <summary>
		/// Returns true without raising the event if there is no handler, the handler is enabled,
		/// or it was not disabled through ToggleHandlerStatusCommand. Otherwise the listeners
		/// decide through IsAllowed.
		/// </summary>
		private bool CanNavigateAwayFromCurrentHandler()
		{
			if ((this.Handler == null) || this.Handler.Enabled || !this.isHandlerDisabledManually)
			{
				// We are not currently editing a disabled handler. It is permitted to navigate away.
				return true;
			}

			if (!this.AllHandlers.VdcpHandlers.Contains(this.Handler))
			{
				// The handler has been deleted. It is therefore reasonable to disengage (avoid neurotic clients
				// showing the dialog for each autoreset property change).
				return true;
			}

			var abandoningDisabledHandlerEventArgs = new AbandoningDisabledHandlerEventArgs();
			this.OnAbandoningDisabledHandler(abandoningDisabledHandlerEventArgs);

			if (abandoningDisabledHandlerEventArgs.IsAllowed)
			{
				// Clearing the flag means later checks on the same handler pass without asking
				// again.
				this.isHandlerDisabledManually = false;
			}

			return abandoningDisabledHandlerEventArgs.IsAllowed;
		}

		private void OnAbandoningDisabledHandler(AbandoningDisabledHandlerEventArgs eventArgs)
		{
			if (this.AbandoningDisabledHandler != null)
			{
				this.AbandoningDisabledHandler(this, eventArgs);
			}
		}
	}
}
