/*
 * Wraps a ChannelModel as a bindable view model. A CollectionWrapper keeps an ObservableCollection
 * of Output view models in step with the model's output list. From those outputs the channel
 * derives channel-wide viz and video status and connection state. Program and preview roles are
 * not stored on the channel: they live as channel names in the parent profile's model, so the role
 * properties compare Name against those names and the setters write into them. Output changes are
 * re-raised as the channel properties that depend on them, and playout slot changes push the armed
 * element to each output.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Selroto.Collections;
using Selroto.Mse.Handler;
using Selroto.Mse.Handler.Model;
using Selroto.Mse.Profile.Model;
using Selroto.Mse.Profile.PlayoutSlots;

namespace Selroto.Mse.Profile
{
    public class Channel : NotifyPropertyChangedBase, IViewModel<ChannelModel>
    {
        /// <summary>
        /// Picks which outputs count toward an aggregate; the viz and video properties pass a test
        /// on the output's context keys.
        /// </summary>
        private delegate bool EnvironmentFilter(Output e);

        /// <summary>
        /// The wrapped model; the constructor subscribes to its PropertyChanged and Unhook removes
        /// that subscription.
        /// </summary>
        private readonly ChannelModel channelModel;

        /// <summary>
        /// Handed to the CollectionWrapper so each OutputModel added to the channel's model gets an
        /// Output view model bound back to this channel.
        /// </summary>
        private class OutputFactory : IViewModelFactory<Output, OutputModel>
        {
            private readonly Channel parentChannel;

            public OutputFactory(Channel parentChannel)
            {
                this.parentChannel = parentChannel;
            }

            public Output CreateViewModel(OutputModel model)
            {
                return new Output(this.parentChannel, model);
            }
        }

        /// <summary>
        /// Subscribes to the model before building outputs; CreateOutputs must run here because
        /// Outputs is null until it does and nearly every member enumerates it.
        /// </summary>
        public Channel(Profile parent, ChannelModel channel)
        {
            channelModel = channel;
            Parent = parent;
            channel.PropertyChanged += this.ChannelPropertyChanged;

            CreateOutputs();
        }

        /// <summary>
        /// Handlers of the parent profile that no output of this channel uses yet, recomputed on
        /// every read.
        /// </summary>
        public Collection<VizAndVideoHandlerBase> UnusedVizHandlers
        {
            get { return GetUnusedHandlers(Parent.Handlers.VizHandlers); }
        }

        public Collection<VizAndVideoHandlerBase> UnusedVideoHandlers
        {
            get { return GetUnusedHandlers(Parent.Handlers.VideoOutputs); }
        }

        /// <summary>
        /// Aggregated over outputs whose context has a "viz" key; GetTotalStatus decides how their
        /// statuses combine.
        /// </summary>
        public HandlerStatus VizStatus
        {
            get { return GetTotalStatus(env => env.Context.ContainsKey("viz")); }
        }

        public bool VizConnected
        {
            get { return GetTotalConnectedState(env => env.Context.ContainsKey("viz")); }
        }

        public HandlerStatus VideoStatus
        {
            get { return GetTotalStatus(env => env.Context.ContainsKey("video")); }
        }

        public bool VideoConnected
        {
            get { return GetTotalConnectedState(env => env.Context.ContainsKey("video")); }
        }

        public ChannelModel ChannelModel
        {
            get { return channelModel; }
        }

        public string Name
        {
            get { return channelModel.Name; }
            set
            {
                // The old name is captured first so any profile role naming this channel can move
                // to the new name; e.g. renaming "A" to "B" while VizProgram is "A" sets
                // VizProgram to "B", and roles naming other channels stay as they are.
                string oldName = channelModel.Name;
                if (!channelModel.Name.Equals(value))
                {
                    channelModel.Name = value;
                    if (Parent.Model.VizProgram.Equals(oldName))
                    {
                        Parent.Model.VizProgram = value;
                    }
                    if (Parent.Model.VizPreview.Equals(oldName))
                    {
                        Parent.Model.VizPreview = value;
                    }
                    if (Parent.Model.VideoProgram.Equals(oldName))
                    {
                        Parent.Model.VideoProgram = value;
                    }
                    if (Parent.Model.VideoPreview.Equals(oldName))
                    {
                        Parent.Model.VideoPreview = value;
                    }
                }
                // Raised even when the name is unchanged; ChannelPropertyChanged assigns the
                // model's already updated name back here, the inequality check skips the renaming
                // block, and only this notification goes out.
                FirePropertyChanged("Name");
            }
        }

        private ObservableCollection<Output> outputs;
        public ObservableCollection<Output> Outputs
        {
            get { return outputs; }
        }

        public bool IsVizChannel
        {
            get { return channelModel.IsVizChannel; }
        }

        public bool IsVideoChannel
        {
            get { return channelModel.IsVideoChannel; }
        }

        /// <summary>
        /// True only when the model is both a viz and a video channel.
        /// </summary>
        public bool IsCompositeChannel
        {
            get { return channelModel.IsVizChannel && channelModel.IsVideoChannel; }
        }

        public bool IsVizProgram
        {
            // True when this is a viz channel and its name is the one the parent profile stores as
            // viz program.
            get { return channelModel.IsVizChannel && Name.Equals(Parent.Model.VizProgram); }
            set
            {
                if (value)
                {
                    // Clearing the preview role first keeps one channel from holding both viz
                    // roles; e.g. if channel "A" was viz preview, setting this true leaves
                    // VizPreview empty and VizProgram "A".
                    IsVizPreview = false;
                    SetProfileVizProgram(Name);
                }
                else
                {
                    // The profile's value is emptied only when it names this channel, so setting
                    // false on a channel without the role leaves another channel's role intact.
                    if (Name.Equals(Parent.Model.VizProgram))
                    {
                        SetProfileVizProgram(string.Empty);
                    }
                }
            }
        }

        public bool IsVizPreview
        {
            get { return channelModel.IsVizChannel && Name.Equals(Parent.Model.VizPreview); }
            set
            {
                if (value)
                {
                    IsVizProgram = false;
                    SetProfileVizPreview(Name);
                }
                else
                {
                    if (Name.Equals(Parent.Model.VizPreview))
                    {
                        SetProfileVizPreview(string.Empty);
                    }
                }
            }
        }

        public bool IsVideoProgram
        {
            get { return channelModel.IsVideoChannel && Name.Equals(Parent.Model.VideoProgram); }
            set
            {
                if (value)
                {
                    // As with the viz roles, preview is released before taking program so both
                    // video roles do not name the same channel.
                    IsVideoPreview = false;
                    SetProfileVideoProgram(Name);
                }
                else
                {
                    if (Name.Equals(Parent.VideoProgram))
                    {
                        SetProfileVideoProgram(string.Empty);
                    }
                }
            }
        }

        public bool IsVideoPreview
        {
            get { return channelModel.IsVideoChannel && Name.Equals(Parent.Model.VideoPreview); }
            set
            {
                if (value)
                {
                    IsVideoProgram = false;
                    SetProfileVideoPreview(Name);
                }
                else
                {
                    if (Name.Equals(Parent.VideoPreview))
                    {
                        SetProfileVideoPreview(string.Empty);
                    }
                }
            }
        }

        public bool ShouldAllocate
        {
            get { return channelModel.ShouldAllocate; }
            set { channelModel.ShouldAllocate = value; }
        }

        public Profile Parent { get; internal set; }

        /// <summary>
        /// Taken from the first output only; empty when there are no outputs.
        /// </summary>
        public string LastElement
        {
            get
            {
                if (Outputs.Count > 0)
                {
                    return Outputs.First().LastElement;
                }
                return string.Empty;
            }
        }
        private string statusString;
        public string StatusString
        {
            get { return this.statusString; }
            set { Set(ref statusString, value); }
        }

        public ChannelModel Model
        {
            get { return channelModel; }
        }

        public bool IsArmed
        {
            // Armed means a playout slot is assigned and it carries a non-empty element path.
            get { return PlayoutSlot != null && !string.IsNullOrEmpty(PlayoutSlot.ElementPath); }
        }

        private ChannelPlayoutSlot playoutSlot;
        public ChannelPlayoutSlot PlayoutSlot
        {
            get { return playoutSlot; }
            internal set
            {
                // A new slot is subscribed to and its description pushed to every output at once;
                // assigning null only stores it.
                playoutSlot = value;
                if (playoutSlot != null)
                {
                    playoutSlot.PropertyChanged += PlayoutSlot_PropertyChanged;
                    UpdateArmedOutputs();
                }
            }
        }

        /// <summary>
        /// Starts with an empty context; all public overloads go through the private AddOutput,
        /// which returns the matching Output view model.
        /// </summary>
        public Output AddOutput()
        {
            OutputModel createOutputEnvironment = new OutputModel();
            return AddOutput(createOutputEnvironment);
        }

        public Output AddOutput(string key, string value)
        {
            OutputModel createOutputEnvironment = new OutputModel();
            createOutputEnvironment.Context.Add(key, value);
            return AddOutput(createOutputEnvironment);
        }

        public Output AddOutput(VizAndVideoHandlerBase handler)
        {
            OutputModel createOutputEnvironment = new OutputModel();
            // The handler's Type becomes the context key and its Name the value, so the output
            // records which kind of handler it holds and which one.
            createOutputEnvironment.Context.Add(handler.Type, handler.Name);
            return AddOutput(createOutputEnvironment);
        }

        public void RemoveOutput(Output output)
        {
            // Only the model list is changed here; the Output view model is unhooked through the
            // wrapper's ItemRemoved handler.
            channelModel.Outputs.Remove(output.Model);
            if (channelModel.Outputs.Count == 0)
            {
                // With no outputs left the channel can serve no role, so all four are released;
                // each setter only clears a role that names this channel.
                IsVizPreview = IsVideoPreview = IsVideoProgram = IsVizProgram = false;
            }
            else
            {
                // Otherwise only roles of a kind with no remaining output are released; e.g.
                // removing the last video output of a composite channel clears its video roles but
                // keeps its viz roles.
                if (channelModel.Outputs.Count(o => o.IsVideoChannel) == 0)
                {
                    IsVideoPreview = IsVideoProgram = false;
                }
                if (channelModel.Outputs.Count(o => o.IsVizChannel) == 0)
                {
                    IsVizPreview = IsVizProgram = false;
                }
            }
        }

        /// <summary>
        /// Detaches every output and the model subscription; until this runs, the model's event
        /// keeps a reference to this channel.
        /// </summary>
        public void Unhook()
        {
            foreach (var o in Outputs)
            {
                o.Unhook();
            }
            channelModel.PropertyChanged -= ChannelPropertyChanged;
        }

        private System.DateTime lastStatusRefreshTime;
        public void RefreshHandlersStatus()
        {
            // Calls within 10 seconds of the last completed refresh do nothing;
            // lastStatusRefreshTime starts at DateTime.MinValue, so the first call always runs,
            // and a refresh finishing at time t makes calls up to t plus 10 seconds return early.
            if ((System.DateTime.Now - lastStatusRefreshTime).TotalSeconds <= 10)
            {
                return;
            }

            var handlers = Outputs;
            foreach (var o in handlers)
            {
                o.RefreshStatus();
            }

            // Stamped after the loop, so the window counts from the end of the refresh.
            lastStatusRefreshTime = System.DateTime.Now;
        }

        public void SetVizOutputs(string[] hosts, System.Func<string, VizAndVideoHandlerBase> fetcher)
        {
            // Replaces every viz output with one per non-empty host name, the fetcher turning each
            // name into a handler.
            SetOutputs(hosts, output => output.Model.IsVizChannel, fetcher);
        }

        public void SetVideoOutputs(string[] hosts, System.Func<string, VizAndVideoHandlerBase> fetcher)
        {
            SetOutputs(hosts, output => output.Model.IsVideoChannel, fetcher);
        }

        public override string ToString()
        {
            return Name + " (" + Outputs.Count + " output(s))";
        }

        private void SetOutputs(IEnumerable<string> hosts, System.Func<Output, bool> removePredicate,
                                System.Func<string, VizAndVideoHandlerBase> fetcher)
        {
            // A copy is enumerated because RemoveOutput changes the collections this loop would
            // otherwise be walking.
            foreach (Output output in Outputs.Where(removePredicate).ToList())
            {
                RemoveOutput(output);
            }
            foreach (string host in hosts)
            {
                // Null or empty host names are skipped; the fetcher's handler goes to
                // AddOutput(handler), which reads its Type and Name.
                if (!string.IsNullOrEmpty(host))
                {
                    AddOutput(fetcher(host));
                }
            }
        }

        private Output AddOutput(OutputModel env)
        {
            // FindOutput searches Outputs straight after the model list changes, so the result
            // depends on the wrapper having already added the matching Output; with no match, null
            // is returned.
            channelModel.Outputs.Add(env);
            return FindOutput(env);
        }

        private Output FindOutput(OutputModel model)
        {
            // Linear search returning the first output whose model matches, or null.
            foreach (var output in Outputs)
            {
                // The match rests on the model's own Equals.
                if (output.Model.Equals(model))
                {
                    return output;
                }
            }
            return null;
        }

        /// <summary>
        /// Each handler is checked against every output's Handler with ==; handlers used by no
        /// output are returned in their original order, and an empty result means all are in use.
        /// </summary>
        private Collection<VizAndVideoHandlerBase> GetUnusedHandlers(IEnumerable<VizAndVideoHandlerBase> handlerCollection)
        {
            Collection<VizAndVideoHandlerBase> unused = new Collection<VizAndVideoHandlerBase>();
            foreach (VizAndVideoHandlerBase handler in handlerCollection)
            {
                bool isHandlerUnused = true;
                foreach (Output output in Outputs)
                {
                    if (output.Handler == handler)
                    {
                        isHandlerUnused = false;
                        break;
                    }
                }
                if (isHandlerUnused)
                {
                    unused.Add(handler);
                }
            }
            return unused;
        }

        private void ChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A model name change is routed through the Name setter, which raises Name; the two
            // channel-kind flags are re-raised as they are, and other properties are ignored.
            switch (e.PropertyName)
            {
                case "Name":
                    Name = channelModel.Name;
                    break;

                case "IsVizChannel":
                case "IsVideoChannel":
                    {
                        FirePropertyChanged(e.PropertyName);
                        break;
                    }
            }
        }

        private bool GetTotalConnectedState(EnvironmentFilter ef)
        {
            // An empty channel counts as disconnected; otherwise every output passing the filter
            // must be connected, rejected outputs are ignored, and so true is returned when none
            // pass. E.g. a connected viz output and a disconnected video output give VizConnected
            // true and VideoConnected false.
            if (Outputs.Count == 0)
            {
                return false;
            }

            foreach (Output output in Outputs)
            {
                if (ef(output))
                {
                    if (!output.Connected)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private HandlerStatus GetTotalStatus(EnvironmentFilter ef)
        {
            // An empty channel is Uninitialized; among matching outputs the first Fail or Error
            // found is returned at once, else any Uninitialized makes the total Uninitialized,
            // else Good. E.g. Good, Uninitialized, Error gives Error; Good, Uninitialized gives
            // Uninitialized; no matching output gives Good.
            if (Outputs.Count == 0)
            {
                return HandlerStatus.Uninitialized;
            }

            bool uninitialized = false;

            foreach (Output output in Outputs)
            {
                if (ef(output))
                {
                    if (output.Status == HandlerStatus.Fail || output.Status == HandlerStatus.Error)
                    {
                        return output.Status;
                    }
                    if (output.Status == HandlerStatus.Uninitialized)
                    {
                        uninitialized = true;
                    }
                }
            }

            return uninitialized ? HandlerStatus.Uninitialized : HandlerStatus.Good;
        }

        /// <summary>
        /// Keeps outputs in step with channelModel.Outputs, building each Output through
        /// OutputFactory.
        /// </summary>
        private CollectionWrapper<Output, OutputModel> wrapper;

        private void CreateOutputs()
        {
            this.outputs = new ObservableCollection<Output>();
            this.wrapper = new CollectionWrapper<Output, OutputModel>(this.channelModel.Outputs,
                                                                    this.outputs, new OutputFactory(this));
            // The item events pair each Output's PropertyChanged subscription with its membership
            // and refresh the aggregate properties whenever the set of outputs changes.
            this.wrapper.ItemAdded += OutputsItemAdded;
            this.wrapper.ItemRemoved += OutputsItemRemoved;
        }

        private void OutputsItemRemoved(Output output)
        {
            // Unsubscribes before unhooking so the removed output stops feeding this channel's
            // aggregates.
            output.PropertyChanged -= OutputPropertyChanged;
            output.Unhook();
            FireOutputChangedEvents();
        }

        private void FireOutputChangedEvents()
        {
            FirePropertyChanged("VizConnected");
            FirePropertyChanged("VizStatus");
            FirePropertyChanged("VideoConnected");
            FirePropertyChanged("VideoStatus");
        }

        private void OutputsItemAdded(Output output)
        {
            output.PropertyChanged += OutputPropertyChanged;
            FireOutputChangedEvents();
        }

        private void OutputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender's kind is not checked, so a status or connection change raises both the
            // viz and the video property.
            switch (e.PropertyName)
            {
                case "Status":
                    {
                        FirePropertyChanged("VizStatus");
                        FirePropertyChanged("VideoStatus");
                        break;
                    }
                case "Connected":
                    {
                        FirePropertyChanged("VizConnected");
                        FirePropertyChanged("VideoConnected");
                        break;
                    }
                case "StatusString":
                    {
                        var o = sender as Output;
                        if (o == null)
                        {
                            return;
                        }
                        // The channel's StatusString mirrors whichever output last reported a
                        // change.
                        StatusString = o.StatusString;
                        break;
                    }
                case "LastElement":
                    {
                        // Only while this channel is viz preview is the profile given the new last
                        // element, which is read from the first output rather than from the
                        // sender.
                        if (IsVizPreview)
                        {
                            Parent.LastElementPathOnVizPreviewChannel = LastElement;
                        }
                        FirePropertyChanged(e.PropertyName);
                        break;
                    }
            }
        }

        private void SetProfileVizProgram(string value)
        {
            Parent.Model.VizProgram = value;
        }

        private void SetProfileVizPreview(string value)
        {
            Parent.Model.VizPreview = value;
        }

        private void SetProfileVideoProgram(string value)
        {
            Parent.Model.VideoProgram = value;
        }

        private void SetProfileVideoPreview(string value)
        {
            Parent.Model.VideoPreview = value;
        }

        private void PlayoutSlot_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FirePropertyChanged("IsArmed");
            UpdateArmedOutputs();
        }

        private void UpdateArmedOutputs()
        {
            // Copies the slot's description to every output as its armed element; runs from the
            // slot setter and on each slot property change.
            foreach (var output in Outputs)
            {
                output.ArmedElement = PlayoutSlot.Description;
            }
        }
    }
}
