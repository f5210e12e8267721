/*
 * Models one profile bound to its XML node through attributes: handlers, execution groups,
 * cursors, program and preview entries, and playlist state. Execution groups drive two derived
 * lists, VizChannels and VideoChannels. These are kept in sync by handlers on collection changes
 * and on each group's property changes. A channel rename renames the matching handler. Host
 * cursors are keyed by machine name, and changes to this machine's entry raise CurrentHostCursor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.Predicates;

namespace Selroto.Mse.Profile.Model
{
	public class ProfileModel : NotifyPropertyChangedBase
	{
		/// <summary>
		/// Backs HasExecutionGroupNode; when it is false the profile counts as legacy.
		/// </summary>
		private bool hasExecutionGroupNode;
		private string convertedProfile;

		[BindPath]
		public string Path { get; set; }

		public ProfileModel()
		{
			// The host cursor handler only exists on the default constructor, so a copy made with
			// the other constructor does not raise CurrentHostCursor changes.
			executionGroups.CollectionChanged += ExecutionGroups_CollectionChanged;
			hostCursors.CollectionChanged += HostCursors_CollectionChanged;
		}

		/// <summary>
		/// Copy constructor that keeps p's name when newName is null or empty. Assigning
		/// hostCursors here makes the copy share p's dictionary instance, so cursor edits on either
		/// show in both.
		/// </summary>
		public ProfileModel(ProfileModel p, string newName)
		{
			// ProfileModelRenamed is still null at this point, so setting the name raises no
			// rename event.
			Name = string.IsNullOrEmpty(newName) ? p.Name : newName;

			NextCursor     = p.NextCursor;
			CurrentCursor  = p.CurrentCursor;
			hostCursors    = p.HostCursors;
			ExternalCursor = p.ExternalCursor;
			// Copies p's current subscribers, so they are also told when the copy is renamed.
			ProfileModelRenamed = p.ProfileModelRenamed;

			// Hooked before the groups are added, so each group goes through the Add case and
			// fills VizChannels and VideoChannels.
			executionGroups.CollectionChanged += ExecutionGroups_CollectionChanged;
			foreach (var executionGroup in p.ExecutionGroups)
			{
				ExecutionGroups.Add(executionGroup);
			}
			// Handler models are copied by reference; p and the copy share the same
			// ProfileHandlerModel objects.
			foreach (var handler in p.Handlers.Keys)
			{
				Handlers[handler] = p.Handlers[handler];
			}
		}

		private string name = string.Empty;

		public event ProfileModelRenamedEventHandler ProfileModelRenamed;

		[BindName]
		public string Name
		{
			get { return name; }
			set
			{
				// Subscribers get the old and new names before Set stores the new one; nothing is
				// raised when the value is unchanged.
				if (ProfileModelRenamed != null && value != name)
				{
					ProfileModelRenamed(name, value);
				}
				Set(ref name, value);
			}
		}

		private readonly ObservableDictionary<string, ProfileHandlerModel> handlers = new ObservableDictionary<string, ProfileHandlerModel>();

		[BindChildren(SubPath = "handlers", BindPredicate = typeof(IsEntry))]
		public ObservableDictionary<string, ProfileHandlerModel> Handlers
		{
			get { return handlers; }
		}

		private readonly ObservableCollection<CarouselStateModel> carouselStates = new ObservableCollection<CarouselStateModel>();

		[BindChildren(SubPath = "playlist_state/running_playlists")]
		public ObservableCollection<CarouselStateModel> CarouselStates
		{
			get { return carouselStates; }
		}
		
		private readonly ObservableCollection<ChannelModel> executionGroups = new ObservableCollection<ChannelModel>();

		[BindExists(SubPath = "execution_groups")]
		public bool HasExecutionGroupNode
		{
			get { return hasExecutionGroupNode; }
			set
			{
				// IsLegacyProfile is derived from this flag, so its change is raised only when Set
				// reports that this flag changed.
				if (Set(ref hasExecutionGroupNode, value))
				{
					FirePropertyChanged("IsLegacyProfile");
				}
			}
		}

		public bool IsLegacyProfile
		{
			get { return !HasExecutionGroupNode; }
			// Writes the field directly and raises no change event for either property.
			internal set { hasExecutionGroupNode = !value; }
		}

		[BindChildren(SubPath = "execution_groups")]
		public ObservableCollection<ChannelModel> ExecutionGroups
		{
			get { return executionGroups; }
		}

		/// <summary>
		/// VizChannels and VideoChannels are not bound; they are filled only from ExecutionGroups
		/// by the handlers below.
		/// </summary>
		private readonly ObservableCollection<ChannelModel> vizChannels = new ObservableCollection<ChannelModel>();

		public ObservableCollection<ChannelModel> VizChannels
		{
			get { return vizChannels; }
		}

		private readonly ObservableCollection<ChannelModel> videoChannels = new ObservableCollection<ChannelModel>();

		public ObservableCollection<ChannelModel> VideoChannels
		{
			get { return videoChannels; }
		}

		private string nextCursor = string.Empty;

		[BindText(SubPath = "next_flag")]
		public string NextCursor
		{
			get { return nextCursor; }
			set { Set(ref nextCursor, value); }
		}

		private readonly ObservableDictionary<string, string> hostCursors = new ObservableDictionary<string, string>();

		[BindChildren(SubPath = "cursors/gui/current_for_host")]
		internal ObservableDictionary<string, string> HostCursors
		{
			get { return hostCursors; }
		}

		private string externalCursor = string.Empty;

		[BindText(SubPath = "cursorstate")]
		public string ExternalCursor
		{
			get { return externalCursor; }
			set { Set(ref externalCursor, value); }
		}

		private string currentCursor = string.Empty;

		[BindText(SubPath = "cursors/element/last_taken_in_profile")]
		public string CurrentCursor
		{
			get { return currentCursor; }
			internal set { Set(ref currentCursor, value); }
		}
		
		/// <summary>
		/// Defaults to the local machine name. It picks the HostCursors entry that
		/// CurrentHostCursor reads and writes, and whose changes raise CurrentHostCursor; changing
		/// it raises nothing.
		/// </summary>
		private string hostName = Environment.MachineName;

		internal string HostName
		{
			get { return hostName; }
			set { hostName = value; }
		}
		
		public string CurrentHostCursor
		{
			get
			{
				// A host with no entry yet reads as empty instead of failing the lookup.
				if (!hostCursors.ContainsKey(hostName))
				{
					return string.Empty;
				}

				return hostCursors[hostName];
			}
			set
			{
				Debug.Assert(value != null, "value != null");
				// Raises no change itself; notification comes from the dictionary's collection
				// events handled in HostCursors_CollectionChanged.
				hostCursors[hostName] = value;
			}
		}

		private string vizProgram = string.Empty;

		[BindText(SubPath = "program/viz/entry")]
		public string VizProgram
		{
			get { return vizProgram; }
			set { Set(ref vizProgram, value); }
		}

		private string videoProgram = string.Empty;

		[BindText(SubPath = "program/video/entry")]
		public string VideoProgram
		{
			get { return videoProgram; }
			set { Set(ref videoProgram, value); }
		}

		private string vizPreview = string.Empty;

		[BindText(SubPath = "preview/viz")]
		public string VizPreview
		{
			get { return vizPreview; }
			set { Set(ref vizPreview, value); }
		}

		private string videoPreview = string.Empty;

		[BindText(SubPath = "preview/video")]
		public string VideoPreview
		{
			get { return videoPreview; }
			set { Set(ref videoPreview, value); }
		}

		private string password = string.Empty;

		[BindText(SubPath = "password")]
		public string Password
		{
			get { return password; }
			set { Set(ref password, value); }
		}
		
		[BindText(SubPath = "converted_profile")]
		public string ConvertedProfile
		{
			get { return convertedProfile; }
			set { Set(ref convertedProfile, value); }
		}

		private string currentPlaylist = string.Empty;

		[BindText(SubPath = "playlist_state/one_for_profile/current_playlist")]
		public string CurrentPlaylist
		{
			get { return currentPlaylist; }
			set { Set(ref currentPlaylist, value); }
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Keeps VizChannels and VideoChannels as filtered views of ExecutionGroups; a group
		/// flagged as both goes into both lists.
		/// </summary>
		private void ExecutionGroups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (ChannelModel executionGroup in e.NewItems)
					{
						// Subscribes each added group so later flag flips and renames are tracked;
						// Remove unsubscribes the same two handlers.
						executionGroup.PropertyChanged += ExecutionGroup_PropertyChanged;
						executionGroup.ChannelModelRenamed += ExecutionGroup_ExecutionGroupRenamed;
						if (executionGroup.IsVizChannel)
						{
							VizChannels.Add(executionGroup);
						}
						if (executionGroup.IsVideoChannel)
						{
							VideoChannels.Add(executionGroup);
						}
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (ChannelModel executionGroup in e.OldItems)
					{
						if (executionGroup.IsVizChannel)
						{
							VizChannels.Remove(executionGroup);
						}
						if (executionGroup.IsVideoChannel)
						{
							VideoChannels.Remove(executionGroup);
						}
						executionGroup.PropertyChanged -= ExecutionGroup_PropertyChanged;
						executionGroup.ChannelModelRenamed -= ExecutionGroup_ExecutionGroupRenamed;
					}
					break;
				case NotifyCollectionChangedAction.Replace:
					// Handled as a Remove of the old items followed by an Add of the new ones, so
					// replaced groups leave the derived lists and are unhooked before the
					// replacements join.
					ExecutionGroups_CollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.OldItems));
					ExecutionGroups_CollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.NewItems));
					break;
				case NotifyCollectionChangedAction.Move:
					// The derived lists don't follow ExecutionGroups' order, so a move needs no
					// work.
					break;
				case NotifyCollectionChangedAction.Reset:
					// Channels left in the derived lists but no longer in ExecutionGroups were cleared.
					var staleGroups = VizChannels.Concat(VideoChannels).Where(channel => !executionGroups.Contains(channel)).Distinct().ToList();
					// Distinct means a group that sat in both lists is handled once, for example
					// after a Clear. Going through Remove also takes it out of both lists and
					// unhooks its handlers.
					ExecutionGroups_CollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, staleGroups));
					break;
				default:
					// Any other action is unknown and throws here.
					throw new ArgumentOutOfRangeException("e", "There is no case for: " + e.Action);
			}
		}

		/// <summary>
		/// Only the handler's Name changes; its dictionary key stays the old channel name.
		/// </summary>
		private void ExecutionGroup_ExecutionGroupRenamed(string oldName, string newName)
		{
			if (Handlers.ContainsKey(oldName))
			{
				Handlers[oldName].Name = newName;
			}
		}

		private void HostCursors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only entries for this machine's hostName raise CurrentHostCursor; a Reset raises
			// nothing.
			if ((e.Action == NotifyCollectionChangedAction.Add) || (e.Action == NotifyCollectionChangedAction.Replace))
			{
				foreach (var host in e.NewItems)
				{
					// host is of type  KeyValuePair<string, string>
					var hostKvp = (KeyValuePair<string, string>) host;
					if (hostKvp.Key == hostName)
					{
						FirePropertyChanged("CurrentHostCursor");
					}
				}
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (var host in e.OldItems)
				{
					// host is of type  KeyValuePair<string, string>
					var hostKvp = (KeyValuePair<string, string>) host;
					if (hostKvp.Key == hostName)
					{
						FirePropertyChanged("CurrentHostCursor");
					}
				}
			}
		}

		private void ExecutionGroup_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Check if the user changed if the exec group was viz or video and update our lists accordingly
			var executionGroup = (ChannelModel)sender;
			switch(e.PropertyName)
			{
				// Each flag is handled on its own, so a group switching from viz to video leaves
				// VizChannels and joins VideoChannels in two separate events.
				case "IsVizChannel":
					if (executionGroup.IsVizChannel)
					{
						VizChannels.Add(executionGroup);
					}
					else
					{
						VizChannels.Remove(executionGroup);
					}
					break;
				case "IsVideoChannel":
					if (executionGroup.IsVideoChannel)
					{
						VideoChannels.Add(executionGroup);
					}
					else
					{
						VideoChannels.Remove(executionGroup);
					}
					break;
			}
		}
	}
}
