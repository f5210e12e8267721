/*
 * Holds one playlist group read from bound XML attributes and child elements, keeps its child
 * entries wired to the owning playlist, and marks which child is the active exposure. Init must be
 * called with the playlist after binding: it stores the playlist, subscribes to changes in
 * Elements and initializes each existing child. Later adds, removes and replaces are then
 * initialized or uninitialized through OnElementsChanged, and UnInit undoes the wiring. Setting
 * ActiveExposure fires ActiveCursorFalse on every child, then ActiveCursorTrue on the child whose
 * Name matches.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.Transformers;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Playlist.Model
{
    public class PlaylistGroupModel : PlaylistVdomNodeBase, IPlaylistModelEntry
    {
        /// <summary>
        /// The only commands SupportsScheduleCommand can accept, compared case-sensitively.
        /// </summary>
        readonly string[] supportedScheduleCommands = new[] { "take", "out" };

        private string iterate;
        private bool isRunnable;
        [Bind("instance")] internal string Instance { get; set; }
        [Bind("loop", Transformer = typeof(YesNoBooleanTransformer))] internal bool Loop { get; set; }
        [Bind("Kind")]public string CommandType { get; set; }
        [Bind("err_msg")] public string Error { get; set; }
        [Bind("locked")] public string Locked { get; set; }
        [Bind("marked")] public string Marked { get; set; }
        [Bind("channel")]public virtual string Channel { get; set; }
        private string activeexposure = string.Empty;
        private string storyNum = string.Empty;


        public PlaylistGroupModel()
        {
            // Created here so children can be added to it before Init is called.
            Elements = new ObservableCollection<IPlaylistModelEntry>();
            Tag = Name = "group";
        }

        /// <summary>
        /// Signals whether this group is elligable for taking in iterate mode.
        /// </summary>
        [Bind("iterate")]
        public string RunnableAttribute
        {
            get { return iterate; }
            set
            {
                iterate = value;
                // Only the exact string "run" makes the group runnable; null, empty or "Run" all
                // give false.
                IsRunnable = value != null && value.Equals("run");
            }
        }
        [BindChildren(ElementFactory = typeof(PlaylistEntryFactory))]
        public ObservableCollection<IPlaylistModelEntry> Elements { get; private set; }

        /// <summary>
        /// True if this is a Runnable (piston) group.
        /// </summary>
        public bool IsRunnable
        {
            get { return isRunnable; }
            private set { Set(ref isRunnable, value); }
        }

        public override byte[] ThumbnailData
        {
            // A group has no thumbnail of its own, so it returns the shared empty image data.
            get { return EmptyImageData; }
        }
        public PlaylistModel Playlist { get; private set; }

        [Bind("presentation")]
        public string Presentation { get; set; }

        [Bind("active_exposure")]
        internal string ActiveExposure
        {
            get { return activeexposure; }
            set
            {Set(ref activeexposure, value); LookupAndMarkActiveCursorEntry();}
        }

        [Bind("story_num")]
        internal string StoryNum
        {
            get { return storyNum; }
            set { Set(ref storyNum, value); }
        }

        [Bind("groupstatus")]
        public string GroupStatus { get; set; }

        internal bool IsSectionSubGroup
        {
            get { return Name == "section_elements" || Name == "section_heads"; }
        }

        public void Init(PlaylistModel playlist)
        {
            Playlist = playlist;

            // Existing children are initialized by the loop below and later ones by the handler;
            // calling Init twice would subscribe twice and initialize children twice.
            Elements.CollectionChanged += OnElementsChanged;

            foreach (var element in Elements)
            {
                element.Init(playlist);
            }
        }

        public void UnInit()
        {
            if (Elements != null)
            {
                foreach (var element in Elements)
                {
                    element.UnInit();
                }
                // After this, changes to the collection no longer initialize or uninitialize
                // children.
                Elements.CollectionChanged -= OnElementsChanged;                                
            }            
        }

        public bool SupportsScheduleCommand(string command)
        {
            // A group with no children and no instance supports no command; for example, empty
            // Elements with a null Instance returns false even for "take".
            if (Elements != null && Elements.Count == 0 && string.IsNullOrEmpty(Instance))
                return false;

            return supportedScheduleCommands.Contains(command);
        }

        private IPlaylistModelEntry FindChild(string name)
        {
            // Returns the first child whose Name equals name exactly, or null when none does.
            return Elements.FirstOrDefault(child => child.Name == name);
        }

        private void LookupAndMarkActiveCursorEntry()
        {
            ClearActiveCursor();
            var child = FindChild(ActiveExposure);
            if (child != null)
                ((NotifyPropertyChangedBase)child).FirePropertyChanged("ActiveCursorTrue");            
        }

        private void ClearActiveCursor()
        {
            // Same cast requirement as above, applied to every child.
            foreach (var child in Elements)
                ((NotifyPropertyChangedBase)child).FirePropertyChanged("ActiveCursorFalse");           
        }

        private void OnElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (IPlaylistModelEntry item in e.NewItems)
                        item.Init(Playlist);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (IPlaylistModelEntry item in e.OldItems)
                        item.UnInit();
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (IPlaylistModelEntry item in e.OldItems)
                        item.UnInit();
                    foreach (IPlaylistModelEntry item in e.NewItems)
                        item.Init(Playlist);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset carries no old items, so the removed children cannot be
                    // uninitialized here; callers must call UnInit on them before clearing.
                    AppLog.Error("PlaylistGroupModel.Elements is reset without calling UnInit on all elements.");
                    break;
                case NotifyCollectionChangedAction.Move:
                    // A move keeps the same items, so no initialization changes are needed.
                    break;
                default:
                    // Any action value outside the known cases throws.
                    throw new ArgumentOutOfRangeException("e", "There is no case for: " + e.Action);
            }
        }
    }
}
