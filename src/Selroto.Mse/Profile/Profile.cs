namespace Selroto.Mse.Profile
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using Selroto.Collections;
    using Selroto.Mse.Handler;
    using Selroto.Mse.Playlist;
    using Selroto.Mse.Profile.Model;
    using Selroto.Mse.Profile.PlayoutSlots;

    /// <summary>
    /// MseProfile view model. 
    /// </summary>
    public class Profile : NotifyPropertyChangedBase, IEquatable<Profile>, IViewModel<ProfileModel>
    {
        private readonly ProfileModel model;

        private ObservableCollection<Channel> channels;

        private CollectionWrapper<Channel, ChannelModel> wrapper;

        private ObservableCollection<CarouselState> carousels;

        private CollectionWrapper<CarouselState, CarouselStateModel> carouselWrapper;

        private ObservableCollection<ProfileHandler> profileHandlers;

        private ProfilePlayoutSlot playoutSlots;

        /// <summary>
        /// Indicates last ElementPath stored in the control application.
        /// </summary>
        private string lastElementPathOnVizPreviewChannel = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="profile">The model to use as source.</param>
        /// <param name="handlers">The handlers for this profile.</param>
        public Profile(ProfileModel profile, Handlers handlers)
        {
            this.model = profile;
            this.Handlers = handlers;

            this.VizProgram = profile.VizProgram;
            this.VizPreview = profile.VizPreview;
            this.VideoProgram = profile.VideoProgram;
            this.VideoPreview = profile.VideoPreview;

            // The cached program and preview names above are only updated in this handler. They
            // hold the previous value, so a change event can notify the old channel as well as the
            // new one.
            profile.PropertyChanged += this.ProfilePropertyChanged;
        }

        /// <summary>
        /// Create an instance of this Profile. 
        /// </summary>
        /// <param name="profile">The model to use as source.</param>
        public Profile(ProfileModel profile)
            : this(profile, null)
        {
        }

        /// <summary>
        /// Gets the handlers for this profile
        /// </summary>
        public Handlers Handlers { get; private set; }
 
        /// <summary>
        /// Returns the Path of Model if it is != null.
        /// </summary>
        public string Path
        {
            get { return this.Model != null ? this.Model.Path : string.Empty; }
        }

        /// <summary>
        /// Returns the Name of Model if it is != null.
        /// </summary>
        public string Name 
        {
            get { return this.Model != null ? this.Model.Name : string.Empty; }
            set
            {
                // The model is written only when the value differs.
                if (!model.Name.Equals(value))
                {
                    model.Name = value;
                }
            }
        }

        /// <summary>
        /// Returns the Password of Model if it is != null.
        /// </summary>
        public string Password 
        {
            get { return this.Model != null ? this.Model.Password : string.Empty; }
            set
            {
                if (!model.Password.Equals(value))
                {
                    model.Password = value;
                }
            }
        }

        public string ExternalCursor
        {
            get
            {
                return model.ExternalCursor;
            }

            set
            {
                model.ExternalCursor = value;
            }
        }

        /// <summary>
        /// Gets or sets LastElementPathOnVizPreviewChannel
        /// </summary>
        public string LastElementPathOnVizPreviewChannel
        {
            get
            {
                // The stored path is first seeded by CreateChannels, so the channels must exist
                // before it is read.
                if (channels == null)
                {
                    this.CreateChannels();                    
                }

                return this.lastElementPathOnVizPreviewChannel;
            }

            internal set
            {
                // Null is stored as an empty string, so readers never see null.
                this.Set(ref this.lastElementPathOnVizPreviewChannel, value ?? string.Empty, "LastElementPathOnVizPreviewChannel");                
            }
        }

        /// <summary>
        /// Returns the collection of Channels (ExecutionGroupModel).
        /// </summary>
        public ObservableCollection<Channel> Channels
        {
            get
            {
                if (this.channels == null)
                {
                    this.CreateChannels();
                }

                return this.channels;
            }
        }

        /// <summary>
        /// Returns the collection of Carousels.
        /// </summary>
        public ObservableCollection<CarouselState> Carousels
        {
            get
            {
                if (this.carousels == null)
                {
                    this.carousels = new ObservableCollection<CarouselState>();
                    // The wrapper keeps this collection in step with the model's carousel states
                    // from first access on.
                    this.carouselWrapper = new CollectionWrapper<CarouselState, CarouselStateModel>(this.model.CarouselStates, this.carousels);
                }

                return this.carousels;
            }
        }

        /// <summary>
        /// Returns whether the Model is a legacy profile.
        /// </summary>
        public bool IsLegacyProfile
        {
            get { return this.model.IsLegacyProfile; }
        }

        /// <summary>
        /// Returns the observebale collection of profilehandlers 
        /// </summary>
        public ObservableCollection<ProfileHandler> ProfileHandlers 
        {
            get 
            { 
                if (this.profileHandlers == null)
                {
                     this.CreateProfileHandlers(); 
                }

                return this.profileHandlers;
            } 
        }

        /// <summary>
        /// Returns the VizProgram of Model.
        /// </summary>
        public string VizProgram { get; private set; }

        /// <summary>
        /// Returns the VizPreview of Model.
        /// </summary>
        public string VizPreview { get; private set; }

        /// <summary>
        /// Returns the VideoProgram of Model.
        /// </summary>
        public string VideoProgram { get; private set; }

        /// <summary>
        /// Returns the VideoPreview of Model.
        /// </summary>
        public string VideoPreview { get; private set; }

        /// <summary>
        /// Gets the underlying model.
        /// </summary>
        public ProfileModel Model
        {
            get
            {
                return this.model;
            }
        }

        /// <summary>
        /// Gets or sets the path to the current playlist of a profile.
        /// </summary>
        public string CurrentPlaylist
        {
            get
            {
                return this.model.CurrentPlaylist;
            }

            set
            {
                this.model.CurrentPlaylist = value;
            }
        }

        internal ProfilePlayoutSlot PlayoutSlots
        {
            get
            {
                return this.playoutSlots;
            }

            set
            {
                // Slot channels are matched to channels by name, both now and on every later
                // change to the slot collection.
                this.playoutSlots = value;
                this.AssignPlayoutSlotChannelsToChannels();
                this.playoutSlots.Channels.CollectionChanged += this.PlayoutSlotChannels_CollectionChanged;
            }
        }

        /// <summary>
        /// Sets the current host cursor.
        /// </summary>
        /// <param name="path">The path.</param>
        public void SetLastTaken(string path)
        {
            // Only the host cursor is written, and ExternalCursor is left unchanged.
            this.model.CurrentHostCursor = path;
        }
       
        /// <summary>
        /// Overrides the default toString command and uses Name as return.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Implements the Equals functionality for this class.
        /// </summary>
        /// <param name="other">The Profile class to compare against.</param>
        public bool Equals(Profile other)
        {
            // Equality uses only the name, so two profiles with the same name compare equal even
            // over different models.
            return this.Name == other.Name;
        }

        /// <summary>
        /// Creates a new channel and adds it to the Profile
        /// </summary>
        /// <param name="name">Name of the new channel</param>
        /// <returns>The Channel that was created.</returns>
        public Channel AddChannel(string name)
        {
            var chan = new ChannelModel { Name = name };
            this.model.ExecutionGroups.Add(chan);

            // Adding to the model is what makes the view model appear, through the wrapper. The
            // lookup builds Channels first if they were not built yet.
            return this.FindChannel(chan);
        }

        /// <summary>
        /// Creates a new channel based on the given handler and adds it to the Profile
        /// </summary>
        /// <param name="handler">The handler to use to base the channel off</param>
        /// <returns>The Channel that was created.</returns>
        public Channel AddChannel(VizAndVideoHandlerBase handler)
        {
            var chan = new ChannelModel();

            // Add output for given handle
            var output = new OutputModel();
            output.Context.Add(handler.Type, handler.Name);
            chan.Outputs.Add(output);

            // The name is chosen before the channel joins ExecutionGroups, so the new channel does
            // not clash with itself.
            chan.Name = this.GetUniqueChannelName(handler);
            this.model.ExecutionGroups.Add(chan);

            return this.FindChannel(chan);
        }

        /// <summary>
        /// Removes the channel from the profile.
        /// </summary>
        /// <param name="g">The Channel to remove.</param>
        public void RemoveChannel(Channel g)
        {
            // Only the model entry is removed. The view model leaves Channels through the wrapper,
            // which then raises ItemRemoved.
            this.model.ExecutionGroups.Remove(g.ChannelModel);
        }

        /// <summary>
        /// Gets a handler for a given name from handlers.
        /// </summary>
        /// <param name="handlerName">The name of the handler</param>
        /// <returns>HandlerBase for a given name or null if it cannot find any.</returns>
        internal HandlerBase ResolveHandler(string handlerName)
        {
            // Handlers is null when the single-argument constructor was used. In that case every
            // lookup gives null.
            return this.Handlers != null ? this.Handlers.FindHandler(handlerName) : null;
        } 

        internal void AddHandlerAddedCallback(Handlers.NotifyHandlerAddedEvent callback)
        {
            // Without Handlers, adding or removing a callback does nothing.
            if (this.Handlers != null)
            {
                this.Handlers.NotifyHandlerAdded += callback;
            }
        }

        internal void RemoveHandlerAddedCallback(Handlers.NotifyHandlerAddedEvent callback)
        {
            if (this.Handlers != null)
            {
                this.Handlers.NotifyHandlerAdded -= callback;
            }
        }

        /// <summary>
        /// Gets the video channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>Retrieve the video channel with the given name or video program if channel is Program.</returns>
        internal Channel GetVideoChannel(string channel)
        {
            // Non-video channels are never returned, even when their name matches.
            foreach (var ch in this.Channels)
            {
                if (ch.IsVideoChannel)
                {
                    if (ch.Name == channel)
                    {
                        return ch;
                    }

                    // For the program name, a video channel flagged as video program is returned
                    // even when its own name differs. The first match in channel order wins, and
                    // null means no video channel matched.
                    if (channel == Selroto.Mse.Playlist.Playlist.PROGRAM && ch.IsVideoProgram)
                    {
                        return ch;
                    }
                }
            }

            return null;
        }

        private void PlayoutSlotChannels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.AssignPlayoutSlotChannelsToChannels();
        }

        private void AssignPlayoutSlotChannelsToChannels()
        {
            foreach (var slot in this.PlayoutSlots.Channels)
            {
                var channel = this.FindChannel(slot.Name);
                if (channel == null)
                {
                    // A slot whose name matches no channel is skipped, and the pass goes on with
                    // the slots after it in the collection.
                    continue;
                }

                channel.PlayoutSlot = slot;
            }
        }

        /// <summary>
        /// Gets a unique channel name based on the given handler.
        /// </summary>
        /// <param name="handler">The handle to use as base to name the channel</param>
        /// <returns>A name that will be unique in the profile.</returns>
        private string GetUniqueChannelName(VizAndVideoHandlerBase handler)
        {
            string name;
            // A handler that is neither type falls back to its Host.
            if (handler is MvcpChannel)
            {
                name = (handler as MvcpChannel).FullDescription;
            }
            else if (handler is VizVideoHandler)
            {
                name = (handler as VizVideoHandler).Host;
            }
            else
            {
                // this should NOT happen (since we do not use names off handlers anymore); but we keep it for old profiles either way
                name = handler.Host;
            }

            return this.GetUniqueName(name);
        }

        /// <summary>
        /// Gets a unique name based on the given name, ie: add graphics#1, graphics#2 and so forth until a name is found that is not in use.
        /// </summary>
        /// <param name="name">The name to check if it is in use</param>
        /// <returns>A name that is unique in the profile. This may be the same as the given name if name is not in use.</returns>
        private string GetUniqueName(string name)
        {
            var baseName = name;
            var pos = name.LastIndexOf('#');
            if (pos >= 0)
            {
                baseName = name.Substring(0, pos);
            }

            var count = 1;
            while (this.FindChannel(name) != null)
            {
                // Text from the last '#' on is dropped and counting resumes at 2, because count is
                // pre-incremented. If "graphics" is taken, "graphics#2" is tried next, then
                // "graphics#3". If "graphics#1" is taken, the next try is "graphics#2". A name
                // with no clash comes back unchanged.
                name = baseName + "#" + ++count;
            }

            return name;
        }

        private void ProfileHandlersCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are mirrored. Replace, Move and Reset throw
            // ArgumentOutOfRangeException.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Items of the handler collection are name/model pairs, and only the model is
                    // wrapped.
                    foreach (KeyValuePair<string, ProfileHandlerModel> kvp in e.NewItems)
                    {
                        this.profileHandlers.Add(new ProfileHandler(kvp.Value));
                    }

                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (KeyValuePair<string, ProfileHandlerModel> kvp in e.OldItems)
                    {
                        this.RemoveProfileHandlerFromViewModel(kvp.Value);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException("e.Action", "There is no case for: " + e.Action);
            }
        }

        private void RemoveProfileHandlerFromViewModel(ProfileHandlerModel ph)
        {
            // Removal goes by handler name, and only the first view model with that name is
            // removed. A name with no view model is ignored.
            var prof = this.FindProfileHandler(ph.Name);
            if (prof != null)
            {
                this.profileHandlers.Remove(prof);
            }
        }

        private void CreateChannels()
        {
            // The field must be assigned before FindChannel below runs. FindChannel goes through
            // the Channels getter, which would call CreateChannels again while the field is still
            // null.
            this.channels = new ObservableCollection<Channel>();
            this.wrapper = new CollectionWrapper<Channel, ChannelModel>(this.model.ExecutionGroups, this.channels, new ChannelFactory(this));
            this.wrapper.ItemRemoved += this.ChannelsItemRemoved;

            // This seeds the last preview element from the current graphics preview channel. A
            // missing channel leaves the existing value, and a null LastElement becomes empty.
            var vizPreview = this.FindChannel(this.VizPreview);
            if (vizPreview != null)
            {
                this.lastElementPathOnVizPreviewChannel = vizPreview.LastElement ?? string.Empty;
            }
        }

        private void ChannelsItemRemoved(Channel channel)
        {
            // Unhook channel from anything (e.g., event handlers) so it can be collected later
            channel.Unhook();
            channel.IsVideoProgram = false;
            channel.IsVizProgram = false;
            channel.IsVideoPreview = false;
            channel.IsVizPreview = false;
        }

        private void CreateProfileHandlers()
        {
            this.profileHandlers = new ObservableCollection<ProfileHandler>();
            foreach (var kvp in this.model.Handlers)
            {
                this.profileHandlers.Add(new ProfileHandler(kvp.Value));
            }

            // The subscription comes after the initial copy, so existing entries are added exactly
            // once.
            this.model.Handlers.CollectionChanged += this.ProfileHandlersCollectionChanged;
        }

        private void ProfilePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                case "Password":
                case "ConvertedProfile":
                case "CurrentPlaylist":
                    this.FirePropertyChanged((e.PropertyName));
                    break;
                case "VizProgram":
                    // The old name has to be read before the cached property is overwritten. That
                    // way both the channel losing the role and the channel gaining it raise their
                    // change event.
                    this.FireEventsForOldAndNew(this.VizProgram, this.model.VizProgram, "IsVizProgram");
                    this.VizProgram = this.model.VizProgram;
                    this.FirePropertyChanged((e.PropertyName));
                    break;
                case "VizPreview":
                    this.FireEventsForOldAndNew(this.VizPreview, this.model.VizPreview, "IsVizPreview");
                    this.VizPreview = this.model.VizPreview;
                    // The last preview element follows the new preview channel. It is empty when
                    // no channel has that name.
                    var chan = FindChannel(this.VizPreview);
                    this.LastElementPathOnVizPreviewChannel = chan != null ? chan.LastElement : string.Empty;
                    this.FirePropertyChanged((e.PropertyName));
                    break;
                case "VideoProgram":
                    this.FireEventsForOldAndNew(this.VideoProgram, this.model.VideoProgram, "IsVideoProgram");
                    this.VideoProgram = this.model.VideoProgram;
                    this.FirePropertyChanged((e.PropertyName));
                    break;
                case "VideoPreview":
                    this.FireEventsForOldAndNew(this.VideoPreview, this.model.VideoPreview, "IsVideoPreview");
                    this.VideoPreview = this.model.VideoPreview;
                    this.FirePropertyChanged((e.PropertyName));
                    break;
            }
        }

        private void FireEventsForOldAndNew(string old, string fresh, string propertyName)
        {
            this.FireExecutionGroupPropertyChanged(old, propertyName);
            this.FireExecutionGroupPropertyChanged(fresh, propertyName);
        }

        private void FireExecutionGroupPropertyChanged(string groupName, string propertyName)
        {
            var ch = this.FindChannel(groupName);
            if (ch != null)
            {
                ch.FirePropertyChanged(propertyName);
            }
        }

        private Channel FindChannel(string name)
        {
            foreach (var ch in this.Channels)
            {
                // The match is exact and case-sensitive. A null name matches nothing.
                if (ch.Name.Equals(name))
                {
                    return ch;
                }
            }

            return null;
        }

        private Channel FindChannel(ChannelModel inModel)
        {
            foreach (var ch in this.Channels)
            {
                // The match uses the model's Equals, so it finds the view model that wraps this
                // model.
                if (ch.ChannelModel.Equals(inModel))
                {
                    return ch;
                }
            }

            return null;
        }

        private ProfileHandler FindProfileHandler(string name)
        {
            foreach (var ph in this.profileHandlers)
            {
                if (ph.Name.Equals(name))
                {
                    return ph;
                }
            }

            return null;
        }      

        /// <summary>
        /// Each channel gets the owning profile, so channels created by the wrapper are tied to
        /// this profile.
        /// </summary>
        private class ChannelFactory : IViewModelFactory<Channel, ChannelModel>
        {
            private readonly Profile parentProfile;

            public ChannelFactory(Profile parentProfile)
            {
                this.parentProfile = parentProfile;
            }

            public Channel CreateViewModel(ChannelModel model)
            {
                return new Channel(this.parentProfile, model);
            }
        }       
    }
}
