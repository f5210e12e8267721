using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Mse.Handler.Model;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.KeyConverters;
using Selroto.Mse.MseClient.XmlBindings.Transformers;
using Selroto.Mse.Profile.Model;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Playlist.Model
{
	/// <summary>
	/// Live model of one playlist on the sequencing server. Cursor highlighting is driven through
	/// cursorMap: each cursor name maps to the entry last told it holds that cursor, so the old
	/// holder can be told to drop it.
	/// </summary>
	public class PlaylistModel: NotifyPropertyChangedBase, ICompletable, IDispatcherHolder
	{
		#region Private properties
		private readonly MseConnectionModel mseConnection;
		private string description = string.Empty;
		private string pilotDatabaseDescription = string.Empty;
		private string pilotDatabaseId = string.Empty;
		private string path = string.Empty;
		private readonly PlaylistMosMetaDataModel mosMetaData;
		private readonly ObservableDictionary<string, string> environment = new ObservableDictionary<string, string>();
		private readonly PlaylistGroupModel invisibleRoot;
		/// <summary>
		/// The order here is the order MarkAllCursorEntries walks. Every name must also be a key in
		/// cursorMap, because UpdateCursor indexes the map directly and throws on an unknown name.
		/// </summary>
		private readonly string[] cursorNames = new[]
		{
			"NextCursor",
			"CurrentCursor",
			"CurrentRunningCursor",
			"CurrentHostCursor",
			"ExternalCursor",
			"GloballyLastCuedCursor",
			"GloballyLastTakenCursor",
			"GloballyLastReadCursor"
		};

		private readonly Dictionary<string, IPlaylistModelEntry> cursorMap;
		private ProfileModel currentProfile;
		private string activeProfilePath;
		private string channelAllocation;
		private bool isComplete;
		private bool deactivateOnEnd;
		private string elementsExposure;
		private string defaultSceneEffect;
		private string defaultVideoEffect;
		private bool expandGroups = true;
		private ObservableDictionary<string, string> tickerCursors;
		private ObservableDictionary<string, string> tickerSetAsNextCursors;
		private bool exists;
		private string globallyLastTaken;
		private string globallyLastCued;
		private string globallyLastRead;
		private InnerXmlBinder externalDataModelXml;

		/// <summary>
		/// Reference count per concept across all registered master templates. A concept stays in
		/// Concepts while at least one template still lists it.
		/// </summary>
		private readonly Dictionary<string, int> conceptsDict = new Dictionary<string, int>(); 
		private string lastTaken;
		private double available;
		private double loaded;
		private string updated;
		private string concept;
		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new PlaylistModel and subscribes on the given Playlist.
		/// </summary>
		public PlaylistModel(MseConnectionModel mse, string playlistPath) : this()
		{
			// The metadata handler is hooked before Load so that an Exists change raised while
			// loading already reaches IsMosPlaylist listeners.
			mseConnection = mse;
			mosMetaData = new PlaylistMosMetaDataModel();
			mosMetaData.PropertyChanged += MosMetaData_PropertyChanged;
			
			// Load must run last, after mosMetaData is assigned, because it loads the metadata
			// through that field.
			Load(playlistPath);
		}

		/// <summary>
		/// Initialize a PlaylistModel without connecting it to MSE. This is useful for unit tests and playground apps.
		/// </summary>
		internal PlaylistModel()
		{
			// Every cursor name is preloaded with null, so later lookups by indexer never miss a
			// key.
			Concepts = new ObservableCollection<string>();
			invisibleRoot = new PlaylistGroupModel();
			MasterTemplates = new Dictionary<MasterTemplateModel, int>();
			ErrorMessages = new ObservableCollection<ErrorMessagesModel>();
			cursorMap = new Dictionary<string, IPlaylistModelEntry>();
			foreach(var c in cursorNames)
			{
				cursorMap.Add(c, null);
			}
		}

		#endregion

		/// <summary>
		/// The MSE which this playlist is running on. This is used to notify MSE when elements on the playlist change or for performing operations like Take, Out or Copy.
		/// </summary>
		public MseConnectionModel MseConnection
		{
			get { return mseConnection; }
		}

		/// <summary>
		/// The dispatcher used to look up the name of elements in the playlist when MSE notifies about changes in the playlist.
		/// </summary>
		public ElementDispatcher Dispatcher { get; set; }

		/// <summary>
		/// The invisible root. Only the children are actually part of the playlist.
		/// Clients application should display the children of the invisible root and not the invisible root itself.
		/// </summary>
		public PlaylistGroupModel InvisibleRoot
		{
			get { return invisibleRoot; }
		}

		/// <summary>
		/// Returns all concepts, used in the playlist.
		/// </summary>
		public ObservableCollection<string> Concepts { get; private set; }


		/// <summary>
		/// Dictionary containing all master templates, used somewhere in the playlist mapping to the number of occurences.
		/// </summary>
		public Dictionary<MasterTemplateModel, int> MasterTemplates { get; private set; }

		/// <summary>
		/// The path to the playlist in VDOM (e.g. /vdomelement/storage/shows/show1/playlists/playlist1)
		/// </summary>
		[BindPath]
		public string Path
		{
			get { return path; }
			internal set { path = value; }
		}

		/// <summary>
		/// A model containing information related to MOS playlist.
		/// </summary>
		public PlaylistMosMetaDataModel MosMetaData
		{
			get { return mosMetaData; }
		}

		/// <summary>
		/// The model containing inline xml
		/// </summary>
		[BindTarget(SubPath = "external_data", CanBeInline = true, BindPredicate = typeof(IsInlineTarget))]
		public InnerXmlBinder ExternalDataModelXml
		{
			get { return externalDataModelXml; }
			set { Set(ref externalDataModelXml, value, "ExternalDataModelXml"); }
		}

        /// <summary>
        /// States whether a playlist receives Metadatainformation from an mos-gateway.
        /// </summary>
        public bool IsMosPlaylist
        {
            get { return (mosMetaData != null && mosMetaData.Exists); }
        }



		/// <summary>
		/// States whether this playlist is a show, which it is when the playlist is beneath /storage/shows/*/*.
		/// </summary>
		public bool IsShow
		{
			get { return IsShowPath(Path); }
		}

		/// <summary>
		/// Path to the atcive profile (e.g. "/storage/shows/showName/profiles/profileName")
		/// </summary>
		[BindText(SubPath = "active_profile")]
		public string ActiveProfilePath
		{
			get { return activeProfilePath; }
			set { Set(ref activeProfilePath, value, "ActiveProfilePath"); }
		}

		/// <summary>
		/// Default scene effect for all producers in the show. May be a pre-, post- or scene11 effect.
		/// </summary>
		[BindText(SubPath = "environment/transition")]
		public string DefaultSceneEffect
		{
			get { return defaultSceneEffect; }
			set { Set(ref defaultSceneEffect, value, "DefaultSceneEffect"); }
		}

		/// <summary>
		/// Default effect to apply to all video elements in the show.
		/// </summary>
		[BindText(SubPath = "environment/effect")]
		public string DefaultVideoEffect
		{
			get { return defaultVideoEffect; }
			set { Set(ref defaultVideoEffect, value, "DefaultVideoEffect"); }
		}

		/// <summary>
		/// The current alternative master template prefix.
		/// </summary>
		[BindText(SubPath = "environment/alternative_concept")]
		public string Concept
		{
			get { return concept; }
			set { Set(ref concept, value, "Concept"); }
		}

		/// <summary>
		/// Read and written as text under channel_allocation. SetChannelAllocatorState asks the
		/// server to change it instead of setting it here.
		/// </summary>
		[BindText(SubPath = "channel_allocation")]
		public string ChannelAllocation
		{
			get { return channelAllocation; }
			set { Set(ref channelAllocation, value, "ChannelAllocation"); }
		}


		/// <summary>
		/// The exposure which is/was the latest taken element in the show. It can be taken taken playlist element in the show.
		/// </summary>
		[Bind("active_exposure", SubPath = "elements")]
		public string ActiveExposure
		{
			get { return invisibleRoot.ActiveExposure; }
			set { invisibleRoot.ActiveExposure = value; }
		}

        /// <summary>
        /// Returns or sets the instance name of the root element.
        /// </summary>
        [Bind("instance", SubPath = "elements")]
        public string ElementsInstance
        {
            get { return invisibleRoot.Instance; }
            set
            {
                invisibleRoot.Instance = value;
                FirePropertyChanged("ElementsInstance");
            }
        }

		/// <summary>
		/// The exposure which will be used when to render the show or play-list.
		/// </summary>
		[Bind("exposure", SubPath = "elements")]
		public string ElementsExposure
		{
			get { return elementsExposure; }
			set { Set(ref elementsExposure, value, "ElementsExposure"); }
		}

		/// <summary>
		/// States whether MSE will deactivate the channels when the last element is taken.
		/// </summary>
		[Bind("deactivate_on_end", SubPath = "elements", Transformer = typeof(YesNoBooleanTransformer))]
		public bool DeactivateOnEnd
		{
			get { return deactivateOnEnd; }
			set { Set(ref deactivateOnEnd, value, "DeactivateOnEnd"); }
		}

		/// <summary>
		/// The elements stored in the playlist.
		/// </summary>
		[BindChildren(SubPath = "elements", ElementFactory=typeof(PlaylistEntryFactory))]
		public virtual ObservableCollection<IPlaylistModelEntry> Elements
		{
			get { return invisibleRoot.Elements; }
		}

		/// <summary>
		/// The description of the playlist.
		/// </summary>
		[Bind("description")]
		public string Description
		{
			get { return description; }
			set { Set(ref description, value, "Description"); }
		}

        /// <summary>
        /// The pilot database description of the playlist.
        /// </summary>
        [Bind("pilot_db_desc")]
        public string PilotDatabaseDescription
        {
            get { return pilotDatabaseDescription; }
            set { Set(ref pilotDatabaseDescription, value, "PilotDatabaseDescription"); }
        }

        /// <summary>
        /// The pilot database id of the playlist.
        /// </summary>
        [Bind("pilot_db_id")]
        public string PilotDatabaseId 
        {
            get { return pilotDatabaseId; }
            set { Set(ref pilotDatabaseId, value, "PilotDatabaseId"); }
        }

        /// <summary>
        /// The path to the last element taken by any profile for this playlist.
        /// </summary>
        [BindText(SubPath = "cursors/globals/last_taken")]
        public string GloballyLastTaken
        {
          get { return globallyLastTaken; }
		  set
		  {
			  Set(ref globallyLastTaken, value, "GloballyLastTaken");
			  // The cursor is refreshed after the stored path changes, because GetCursorEntry
			  // reads this property to find the new entry.
			  UpdateCursor(value, "GloballyLastTakenCursor");
		  }
        }

        /// <summary>
        /// The path to the last element cued by any profile for this playlist.
        /// </summary>
        [BindText(SubPath = "cursors/globals/last_cued")]
		public string GloballyLastCued
        {
			get { return globallyLastCued; }
			set
			{
				Set(ref globallyLastCued, value, "GloballyLastCued");
				UpdateCursor(value, "GloballyLastCuedCursor");
			}
		}

        /// <summary>
        /// The path to the last element read by any profile for this playlist.
        /// </summary>
        [BindText(SubPath = "cursors/globals/last_read")]
		public string GloballyLastRead
        {
			get { return globallyLastRead; }
			set
			{
				Set(ref globallyLastRead, value, "GloballyLastRead");
				UpdateCursor(value, "GloballyLastReadCursor");
			}
		}

		/// <summary>
		/// The path to the last selected channel cursors stored on the playlist.
		/// </summary>
		[BindAttributes(SubPath = "elements", KeyConverter=typeof(ActivePrefix))]
       	public ObservableDictionary<string, string> TickerCursors
		{
            get { return tickerCursors; }
			set
			{
				Set(ref tickerCursors, value, "TickerCursors");
				// The handler is attached to each new dictionary but never detached from the old
				// one. Assigning null throws after Set has already stored it.
				tickerCursors.CollectionChanged += TickerCursors_CollectionChanged;
			}
        }

		/// <summary>
		/// The paths to the next selected channel cursors stored on the playlist.
		/// </summary>
		[BindAttributes(SubPath = "elements", KeyConverter = typeof(ScheduleNextPrefix))]
		public ObservableDictionary<string, string> TickerSetAsNextCursors
		{
			get { return tickerSetAsNextCursors; }
			set
			{
				Set(ref tickerSetAsNextCursors, value, "TickerSetAsNextCursors");
				// Same rule as TickerCursors: the handler is added per assignment, and a null
				// value throws here.
				tickerSetAsNextCursors.CollectionChanged += TickerSetAsNextCursors_CollectionChanged;
			}
		}

        /// <summary>
        /// The errormessages received from the MOS-gateway.
        /// </summary>
        [BindChildren(SubPath = "errors")]
        public ObservableCollection<ErrorMessagesModel> ErrorMessages { get; set; }

		/// <summary>
		/// States whether the playlist exists. If false, the document is unloaded and all properties hold default values.
		/// </summary>
		[BindExists]
		public bool Exists
		{
			get { return exists; }
			set { Set(ref exists, value, "Exists"); }
		}

		/// <summary>
		/// The currently active profile.
		/// </summary>
		public ProfileModel CurrentProfile
		{
			get{ return currentProfile; }
			set
			{
				// The old profile's highlights are cleared before switching, so no entry keeps a
				// cursor that belongs to another profile.
				if(currentProfile != null)
				{
					currentProfile.PropertyChanged -= CurrentProfile_PropertyChanged;
					ClearCursors();
				}
				Set(ref currentProfile, value, "CurrentProfile");
				if(currentProfile != null)
				{
					currentProfile.PropertyChanged += CurrentProfile_PropertyChanged;
					// Cursors are marked now only if the playlist is already loaded. Otherwise the
					// IsComplete setter marks them once loading finishes.
					if(IsComplete)
					{
						MarkAllCursorEntries();
					}
				}
			}
		}

		/// <summary>
		/// The last element taken into the channels.
		/// </summary>
		[BindText(SubPath = "last_taken_element")]
		public string LastTaken
		{
			get { return lastTaken; }
			// The running cursor follows the last taken element, not a profile property.
			set { Set(ref lastTaken, value, "LastTaken"); UpdateCursor(value, "CurrentRunningCursor"); }
		}


        [Bind("loaded")]
        public double Loaded
        {
            get { return loaded; }
            set { Set(ref loaded, value, "Loaded"); }
        }

        [Bind("available")]
        public double Available
        {
            get { return available; }
            set { Set(ref available, value, "Available"); }
        }

        [Bind("updated")]
        public string Updated
        {
            get { return updated; }
            set { Set(ref updated, value, "Updated"); }
        }

		/// <summary>
		/// States whether the playlist has been fully loaded initially
		/// </summary>
		public bool IsComplete
		{
			get { return isComplete; }
			set 
			{ 
				// Cursors are marked on every assignment, including false, whenever a profile is
				// set.
				Set(ref isComplete, value, "IsComplete");
				if(CurrentProfile != null)
				{
					MarkAllCursorEntries();
				}
			}
		}

		/// <summary>
		/// Notifies the groups in the show in the tree to expand.
		/// </summary>
		internal bool ExpandGroups
		{
			get { return expandGroups; }
			set { Set(ref expandGroups, value, "ExpandGroups"); }
		}

		/// <summary>
		/// Checks whether the given path points to where a show is located.
		/// 
		/// This function incorrectly returns False for /storage/shows/playlists.*
		/// </summary>
		/// <param name="path">The path to check.</param>
		/// <returns>True if path points to a show, False otherwise.</returns>
		public static bool IsShowPath(string path)
		{
			// The parent of the last level must not be "playlists". So "/storage/shows/s1/p1"
			// gives true, and "/storage/shows/playlists/p1" gives false.
			return !string.IsNullOrEmpty(path)
			       && path.StartsWith("/storage/shows/")
			       && path.RemoveLastPathLevel().GetLastPathLevel() != "playlists";
		}

		/// <summary>
		/// True when the parent level is "channels", e.g. "/VizRundown/channels/x". A null path
		/// throws.
		/// </summary>
		public static bool IsTemplateInstancePath(string path)
		{
			return path.StartsWith("/VizRundown/channels") && path.RemoveLastPathLevel().GetLastPathLevel() == "channels";
		}

		/// <summary>
		/// Called by PlaylistTreeViewModel on drop events. Copyies the excisting target into a new target path with another path as its parent.
		/// </summary>
		/// <param name="source">The target to copy</param>
		/// <param name="target">The parent target.</param>
		/// <returns>true if everything is successfull.</returns>
		public bool Move(IPlaylistModelEntry source, IPlaylistModelEntry target, Where insertionPoint)
		{
			if(source == null)
			{
				return false;
			}

			return Move(source.Path, target, insertionPoint);
		}

		/// <summary>
		/// Called by PlaylistTreeViewModel on drop events. Copyies the excisting target into a new target path with another path as its parent.
		/// </summary>
		/// <param name="sourcePath">The target to copy</param>
		/// <param name="target">The parent target.</param>
		/// <returns>true if everything is successfull.</returns>
		public bool Move(string sourcePath, IPlaylistModelEntry target, Where insertionPoint)
		{
			if(MseConnection == null || target == null) 
				return false;

			// A group accepts Child, After and ResetElement relative to itself, and ResetElement
			// becomes Child. Any other insertion point is applied relative to the target inside
			// its parent.
			if(target is PlaylistGroupModel)
			{
				if(insertionPoint == Where.Child || insertionPoint == Where.After || insertionPoint == Where.ResetElement)
				{
                    if (insertionPoint == Where.ResetElement)
                        insertionPoint = Where.Child;
					// True only means the request was sent, not that the server completed the
					// move.
					MseConnection.Move(sourcePath, target.Path, insertionPoint, String.Empty);
					return true;
				}
			}

			// On a non-group target ResetElement becomes BeforeSub, placed before the target
			// within its parent. target.Path is passed as the sibling reference.
			if(insertionPoint == Where.ResetElement)
				insertionPoint = Where.BeforeSub;
			
			MseConnection.Move(sourcePath, target.Path.RemoveLastPathLevel(), insertionPoint, target.Path);

			return true;
		}

		/// <summary>
		/// Copies the element to another place.
		/// </summary>
		/// <param name="sourcePath">The vdomElement to copy.</param>
		/// <param name="target">The target holding the dataModel, that should be copied to.</param>
		/// <param name="insertionPoint">The point, the vdomElement should be copied to.</param>
		public void Copy(String sourcePath, IPlaylistModelEntry target, Where insertionPoint)
		{
			if(MseConnection == null || target == null)
			{
				AppLog.Warning("MseConnection or PlaylistEntry target is null when trying to copy: " + sourcePath + ". Nothing will be done.");
				return;
			}

            // Same placement rules as Move: inside a group as a child, otherwise relative to the
            // target within its parent.
            if (target is PlaylistGroupModel)
            {
                if (insertionPoint == Where.Child || insertionPoint == Where.After || insertionPoint == Where.ResetElement)
                {
                    if (insertionPoint == Where.ResetElement)
                        insertionPoint = Where.Child;
                    MseConnection.Copy(sourcePath, target.Path, insertionPoint, String.Empty);
                    return;
                }
			}

            // On a non-group target ResetElement means BeforeSub, as in Move.
            if (insertionPoint == Where.ResetElement)
                insertionPoint = Where.BeforeSub;
			
			MseConnection.Copy(sourcePath, target.Path.RemoveLastPathLevel(), insertionPoint, target.Path);
		}

		/// <summary>
		/// Inserts a new element with the given VdomElement.
		/// Called from PlaylistTreeViewModel.
		/// </summary>
		/// <param name="vdomElement">vdomElement describing the element to add.</param>
		/// <param name="target">The target where to add the vdomElement.</param>
		/// <param name="insertionPoint">States The postion relative to the target where to insert the child.</param>
		public void Insert(String vdomElement, IPlaylistModelEntry target, Where insertionPoint)
		{
			if(MseConnection == null || target == null) 
				return;

			if(target is PlaylistGroupModel)
			{
				if(insertionPoint == Where.ResetElement || insertionPoint == Where.After || insertionPoint == Where.Child)
				{
					// For a group, After and ResetElement are still added as a child of the group.
					// The call goes through the target's own playlist connection.
					target.Playlist.MseConnection.AddChild(target.Path, vdomElement, insertionPoint, null);
					return;
				}
			}

			// Here ResetElement becomes AfterSub, unlike Move and Copy which use BeforeSub. The
			// final flag is true only for AfterSub, so every other point inserts before the
			// target.
			if(insertionPoint == Where.ResetElement)
				insertionPoint = Where.AfterSub;

			target.Playlist.MseConnection.InsertChildAt(target.Path.RemoveLastPathLevel(), vdomElement, target.Name, insertionPoint == Where.AfterSub, null);
		}

		/// <summary>
		/// Retruns the corresponding entry for the given type.
		/// </summary>
		/// <param name="type">Name of the cursor (e.g. "CurrentCursor").</param>
		/// <returns>The corresponding IPlaylistModelEntry.</returns>
		public IPlaylistModelEntry GetCursorEntry(string type)
		{
			// The three global cursors and the running cursor come from this playlist's paths. All
			// other cursors are read by name from the current profile.
			if(type == "GloballyLastTakenCursor")
			{
				return string.IsNullOrEmpty(GloballyLastTaken) ? null : (IPlaylistModelEntry)Dispatcher.GetObjectAt(GloballyLastTaken);
			}
			if(type == "GloballyLastCuedCursor")
			{
				return string.IsNullOrEmpty(GloballyLastCued) ? null : (IPlaylistModelEntry)Dispatcher.GetObjectAt(GloballyLastCued);
			}
			if(type == "GloballyLastReadCursor")
			{
				return string.IsNullOrEmpty(GloballyLastRead) ? null : (IPlaylistModelEntry)Dispatcher.GetObjectAt(GloballyLastRead);
			}
			if(type == "CurrentRunningCursor")
			{
				return string.IsNullOrEmpty(LastTaken) ? null : (IPlaylistModelEntry)Dispatcher.GetObjectAt(LastTaken);
			}
			if(currentProfile != null)
			{
				// Reflection on the profile means type must name a string property of
				// ProfileModel. An unknown name gives a null prop and throws.
				var prop = currentProfile.GetType().GetProperty(type);
				// Dispatcher is used without a null check here.
				return (IPlaylistModelEntry)Dispatcher.GetObjectAt((string)prop.GetValue(currentProfile, null));
			}
			return null;
		}

		/// <summary>
		/// Calls Schedule("/logic/channel_allocation/enable_channel_allocation") or Schedule("/logic/channel_allocation/disable_channel_allocation") depending on the state.
		/// </summary>
		/// <param name="active">true if channel allocation should be enabled, false if it should be disabled.</param>
		public void SetChannelAllocatorState(bool active)
		{
			string request = active ? "/logic/channel_allocation/enable_channel_allocation" : "/logic/channel_allocation/disable_channel_allocation";

			// CurrentProfile must be set, otherwise this throws.
			var parameters = new Dictionary<string, string>
			{
				{"playlist", Path},
				{"profile", CurrentProfile.Path}
			};

			mseConnection.Schedule(request, string.Empty, parameters);
		}

		/// <summary>
		/// Updates the cursor with the given property name to the given path. This will notify the CurrentCursor-property in all PlaylistEntries.
		/// </summary>
		/// <param name="elementPath">The path for the element which is selected by the cursor.</param>
		/// <param name="cursorPropertyName">Name of the cursor (e.g. "CurrentCursor").</param>
		public void UpdateCursor(string elementPath, string cursorPropertyName)
		{
			// The previous holder is always told "<name>False" before the new holder is looked up.
			// An empty path therefore just clears the cursor while the map still keeps the old
			// entry.
			var currentCursor = cursorMap[cursorPropertyName];
			if(currentCursor != null)
			{
				currentCursor.FirePropertyChanged(cursorPropertyName + "False");
			}

			// update cursor paths stored in the profile
			if(!string.IsNullOrEmpty(elementPath))
			{
				if(Dispatcher == null)
				{
					AppLog.Error("Dispatcher is null in PlaylistModel.CurrentProfile_PropertyChanged on " + this.ToDebugId() + ", this can not be possible!");
				}
				else
				{
					// MarkCursorEntry resolves the entry again through GetCursorEntry rather than
					// from elementPath. Profile cursors are therefore read from the profile
					// property, not from the value passed in.
					MarkCursorEntry(cursorPropertyName);
				}
			}
		}

		/// <summary>
		/// Master templates are reference counted. Only the first registration adds its concepts
		/// and subscribes to concept changes, so each template counts its concepts exactly once.
		/// </summary>
		internal void RegisterMasterTemplate(MasterTemplateModel mt)
		{
			if(mt == null)
				return;

			if(MasterTemplates.ContainsKey(mt))
			{
				MasterTemplates[mt]++;
			}
			else
			{
				MasterTemplates.Add(mt, 1);
				UpdateConceptsWithNewMasterTemplate(mt);
				mt.Concepts.CollectionChanged += MasterTemplateConcepts_CollectionChanged;
			}
		}

		internal void UnregisterMasterTemplate(MasterTemplateModel mt)
		{
			if(mt == null)
				return;

			// If the template is unknown, only a possible stray subscription is removed. Counts
			// stay untouched.
			if(!MasterTemplates.ContainsKey(mt))
			{
				if(mt.Concepts != null)
				{
					mt.Concepts.CollectionChanged -= MasterTemplateConcepts_CollectionChanged;
				}
				return;
			}

			MasterTemplates[mt]--;
			// When the last user goes away, the template is unsubscribed and its concepts are
			// decremented once, mirroring the single add in RegisterMasterTemplate.
			if(MasterTemplates[mt] == 0)
			{
				mt.Concepts.CollectionChanged -= MasterTemplateConcepts_CollectionChanged;
				MasterTemplates.Remove(mt);
				UpdateConceptsWithRemovedMasterTemplate(mt);
			}
		}

        private void MosMetaData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Exists")
            {
                FirePropertyChanged("IsMosPlaylist");
            }
        }

		private void DispatchChannelCursorChanged(System.Collections.IList items)
		{
			foreach(KeyValuePair<string, string> item in items)
			{
				// A cursor value is a relative element path. Every prefix is resolved, e.g.
				// "g1/e2" notifies ".../elements/g1" and then ".../elements/g1/e2", so the
				// enclosing groups update too.
				var elements = item.Value.Split('/');
				var currentPath = Path + "/elements";
				foreach(var element in elements)
				{
					currentPath += "/" + element;
					PlaylistVdomNodeBase playlistVdomNodeBase = Dispatcher.GetObjectAt(currentPath) as PlaylistVdomNodeBase;
					if(playlistVdomNodeBase != null)
					{
						playlistVdomNodeBase.FireChannelCursorChanged(item.Key);
					}
				}
			}
		}

		private void TickerCursors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if(e.OldItems != null)
			{
				// Old and new items are both dispatched, so a replaced value notifies both the
				// element that lost the cursor and the one that gained it.
				DispatchChannelCursorChanged(e.OldItems);
			}

			if(e.NewItems != null)
			{
				DispatchChannelCursorChanged(e.NewItems);
			}
		}

		private void TickerSetAsNextCursors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				DispatchChannelCursorChanged(e.OldItems);
			}

			if (e.NewItems != null)
			{
				DispatchChannelCursorChanged(e.NewItems);
			}
		}

		/// <summary>
		/// Loads the playlist and subscribes on it.
		/// </summary>
		/// <param name="vdomPath">The path to this playlist element within MSE (e.g. /vdomelement/storage/shows/show1/playlists/playlist1).</param>
		private void Load(string vdomPath)
		{
			if(String.IsNullOrEmpty(vdomPath))
			{
				return;
			}

			// The metadata is loaded first. mseConnection.LoadData then fills every bound
			// property, and only after that is the root initialized, because Init needs the
			// populated model.
			mosMetaData.Load(vdomPath + "/mos_meta", mseConnection);

			// now load the full show data including elements
			// - this call will also initialize all properties based on all the XmlBind attributes
			mseConnection.LoadData(this, vdomPath);

			// now that all members are initialized, load the invisible root
			invisibleRoot.Init(this);
			// The path is set after Init.
			invisibleRoot.Path = vdomPath + "/elements";
		}

		private void UpdateConceptsWithNewMasterTemplate(MasterTemplateModel mt)
		{
			foreach(var concept in mt.Concepts)
			{
				AddConcept(concept);
			}
		}

		private void AddConcept(string concept)
		{
			if(!conceptsDict.ContainsKey(concept))
			{
				conceptsDict.Add(concept, 1);
				Concepts.Add(concept);
			}
			else
			{
				conceptsDict[concept]++;
			}
		}

		private void UpdateConceptsWithRemovedMasterTemplate(MasterTemplateModel mt)
		{
			foreach(var concept in mt.Concepts)
			{
				RemoveConcept(concept);
			}
		}

		private void RemoveConcept(string concept)
		{
			// A concept removed that was never counted is only logged. Concepts is left unchanged.
			if(!conceptsDict.ContainsKey(concept))
			{
				AppLog.Error(String.Format("A master template tried to remove the concept \"{0}\" which is unknown in the playlist.", concept));
			}
			else if(--conceptsDict[concept] == 0)
			{
				conceptsDict.Remove(concept);
				Concepts.Remove(concept);
			}
		}

		private void MarkCursorEntry(string type)
		{
			var entry = GetCursorEntry(type);
			if(entry != null)
			{
				entry.FirePropertyChanged(type + "True");
				// The map only changes when an entry is found. If lookup fails, the previous
				// holder stays recorded even though it was already told False.
				cursorMap[type] = entry;
			}
		}

		private void ClearCursors()
		{
			foreach(var pair in cursorMap)
			{
				if(pair.Value != null)
				{
					pair.Value.FirePropertyChanged(pair.Key + "False");
				}
			}
			// The keys are copied first, because setting values while enumerating the dictionary
			// would invalidate the enumerator.
			var array = new string[cursorMap.Keys.Count];
			cursorMap.Keys.CopyTo(array, 0);
			foreach(var c in array)
			{
				cursorMap[c] = null;
			}
		}
		private void CurrentProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only profile properties whose names end in "Cursor" are treated as cursor paths and
			// must be string typed.
			if(e.PropertyName.EndsWith("Cursor"))
			{
				// update it directly
				var prop = currentProfile.GetType().GetProperty(e.PropertyName);
				UpdateCursor((string)prop.GetValue(currentProfile,null), e.PropertyName);
			}
		}

		private void MasterTemplateConcepts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch(e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach(var item in e.NewItems)
					{
						AddConcept((string)item);
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach(var item in e.OldItems)
					{
						RemoveConcept((string)item);
					}
					break;
				// Reset, Replace and Move on a template's concept collection throw, because only
				// single adds and removes keep the counts consistent.
				default:
					throw new ArgumentOutOfRangeException("e", "There is no case for: " + e.Action);
			}
		}

		private void MarkAllCursorEntries()
		{
			foreach(var c in cursorNames)
			{
				MarkCursorEntry(c);
			}
		}
	}
}
