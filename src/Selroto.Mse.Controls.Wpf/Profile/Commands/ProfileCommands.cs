/*
 * Holds one shared instance of each profile command in a static field exposed through a read-only
 * property, so every user of a property gets the same object. SetProfileViewModelForCommands
 * points those instances at a single ProfileConfigViewModel. Because the instances are static,
 * that view model is shared across the whole process, and a later call replaces it for every
 * command at once. Commands that read ViewModel, such as CreateOutput's CanExecute, depend on this
 * call having been made first.
 */
using Selroto.Mse.Controls.Wpf.Profile.ViewModel;

namespace Selroto.Mse.Controls.Wpf.Profile.Commands
{
	public static class ProfileCommands
	{
		#region commands

		/// <summary>
		/// Each instance is created once, when the class is first used, and is not reassigned
		/// anywhere in this class. Only its ViewModel changes.
		/// </summary>
		private static CreateProfileCommand createProfile = new CreateProfileCommand();
		public static CreateProfileCommand CreateProfile { get { return createProfile; } }

		private static DeleteProfileCommand deleteProfile = new DeleteProfileCommand();
		public static DeleteProfileCommand DeleteProfile { get { return deleteProfile; } }

		private static CreateChannelCommand createChannel = new CreateChannelCommand();
		public static CreateChannelCommand CreateChannel { get { return createChannel; } }

		private static DeleteChannelCommand deleteChannel = new DeleteChannelCommand();
		public static DeleteChannelCommand DeleteChannel { get { return deleteChannel; } }

		private static CreateOutputCommand createOutput = new CreateOutputCommand();
		public static CreateOutputCommand CreateOutput { get { return createOutput; } }

		private static DeleteOutputCommand deleteOutput = new DeleteOutputCommand();
		public static DeleteOutputCommand DeleteOutput { get { return deleteOutput; } }

		private static AddContextCommand addContext = new AddContextCommand();
		public static AddContextCommand AddContext { get { return addContext; } }

		private static CreateHandlerCommand addHandler = new CreateHandlerCommand();
		public static CreateHandlerCommand AddHandler { get { return addHandler; } }

		private static DeleteHandlerCommand deleteHandler = new DeleteHandlerCommand();
		public static DeleteHandlerCommand DeleteHandler { get { return deleteHandler; } }

		private static EditHandlerCommand editHandler = new EditHandlerCommand();
		public static EditHandlerCommand EditHandler { get { return editHandler; } }

		/// <summary>
		/// Rename is not given the view model in SetProfileViewModelForCommands. Its shown logic
		/// works from the command parameter alone.
		/// </summary>
		private static RenameCommand rename = new RenameCommand();
		public static RenameCommand Rename { get { return rename; } }

		private static AddHandlerToChannelOrProfileCommand addHandlerToChannelOrProfile = new AddHandlerToChannelOrProfileCommand();
		public static AddHandlerToChannelOrProfileCommand AddHandlerToChannelOrProfile
		{
			get { return addHandlerToChannelOrProfile; }
		}

		private static AddHandlerToProfileCommand addHandlerToProfileCommand = new AddHandlerToProfileCommand();
		public static AddHandlerToProfileCommand AddHandlerToProfileCommand
		{
			get { return addHandlerToProfileCommand; }
		}

		private static AddHandlerToSelectedChannelCommand addHandlerToSelectedChannelCommand = new AddHandlerToSelectedChannelCommand();
		public static AddHandlerToSelectedChannelCommand AddHandlerToSelectedChannelCommand
		{
			get { return addHandlerToSelectedChannelCommand; }
		}

		private static ClearConceptOverrideCommand clearConceptOverrideCommand = new ClearConceptOverrideCommand();
		public static ClearConceptOverrideCommand ClearConceptOverride
		{
			get { return clearConceptOverrideCommand; }
		}

		private static AddOrEditConceptOverrideCommand addOrEditConceptOverrideCommand = new AddOrEditConceptOverrideCommand();
		public static AddOrEditConceptOverrideCommand AddOrEditConceptOverride
		{
			get { return addOrEditConceptOverrideCommand; }
		}

		private static SetPasswordCommand setPassword = new SetPasswordCommand();
		public static SetPasswordCommand SetPassword { get { return setPassword; } }

		#endregion commands

		#region static methods

		/// <summary>
		/// Assigns the same view model to sixteen of the seventeen commands, skipping Rename.
		/// Calling it again with another view model retargets all of them, including bindings
		/// already made to these instances.
		/// </summary>
		public static void SetProfileViewModelForCommands(ProfileConfigViewModel vm)
		{
			createProfile.ViewModel = vm;
			deleteProfile.ViewModel = vm;
			createChannel.ViewModel = vm;
			deleteChannel.ViewModel = vm;
			createOutput.ViewModel = vm;
			deleteOutput.ViewModel = vm;
			addContext.ViewModel = vm;
			addHandler.ViewModel = vm;
			deleteHandler.ViewModel = vm;
			editHandler.ViewModel = vm;
			addHandlerToChannelOrProfile.ViewModel = vm;
			addHandlerToProfileCommand.ViewModel = vm;
			addHandlerToSelectedChannelCommand.ViewModel = vm;
			setPassword.ViewModel = vm;
			clearConceptOverrideCommand.ViewModel = vm;
			addOrEditConceptOverrideCommand.ViewModel = vm;
		}

		#endregion static methods
	}
}
