/*
 * Models a channel as a list of outputs and works out whether the channel is a viz or video
 * channel from those outputs, while each output works out its own roles from its Context
 * dictionary. A change flows upward: a Context entry changes, OutputModel recomputes its role
 * flags and raises PropertyChanged, and ChannelModel, which subscribed when the output was added,
 * recomputes its flags with Any over all outputs. Outputs also report added or replaced "viz" or
 * "video" keys, which the channel relays through its own VizOrVideoHandlerChanged event with
 * itself as sender. Adding an output sets its Parent and subscribes to it; removing reverses both.
 * Both collection handlers accept only Add and Remove (plus Replace for Context), and any other
 * action, such as a Reset, throws ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using Selroto.Collections;
using Selroto.Mse.MseClient.XmlBindings;

namespace Selroto.Mse.Profile.Model
{
    /// <summary>
    /// The string carries the Context key that changed, either "viz" or "video".
    /// </summary>
    public delegate void VizOrVideoHandlerChangedEventHandler(object sender, string type);
    /// <summary>
    /// Raised with the old and new names before the new name is stored.
    /// </summary>
    public delegate void ChannelModelRenamedEventHandler(string oldName, string newName);

    public class ChannelModel : NotifyPropertyChangedBase
    {
        public event VizOrVideoHandlerChangedEventHandler VizOrVideoHandlerChanged;
        public event ChannelModelRenamedEventHandler ChannelModelRenamed;

        private delegate bool RoleChecker(OutputModel e);
        private readonly ObservableCollection<OutputModel> outputs;
        private string name;
        private bool isViz;
        private bool isVideo;

        [BindName]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Fires only on a real change, and before Set, so handlers still read the old
                // Name; renaming "A" to "B" raises ("A", "B") and then stores "B".
                if (ChannelModelRenamed != null && name != value)
                    ChannelModelRenamed(name, value);
                Set(ref name, value, () => Name);
            }
        }

        /// <summary>
        /// Read-only collection instance; the constructor hooks its change handler, so outputs
        /// added at any time are wired up.
        /// </summary>
        [BindChildren]
        public ObservableCollection<OutputModel> Outputs
        {
            get
            {
                return outputs;
            }
        }

        public bool IsVizChannel
        {
            get
            {
                return isViz;
            }

            // Private because the value is derived from the outputs by ResolveRoles and never
            // assigned from outside.
            private set
            {
                Set(ref isViz, value, () => IsVizChannel);
            }
        }

        public bool IsVideoChannel
        {
            get
            {
                return isVideo;
            }

            private set
            {
                Set(ref isVideo, value, () => IsVideoChannel);
            }
        }

        private bool shouldAllocate;
        /// <summary>
        /// Filled from the bound "allocate" value; the copy constructor does not carry it over, so
        /// a copy starts with false.
        /// </summary>
        [Bind("allocate")]
        public bool ShouldAllocate
        {
            get
            {
                return shouldAllocate;
            }
            set
            {
                Set(ref shouldAllocate, value, () => ShouldAllocate);
            }
        }


        public ChannelModel()
        {
            outputs = new ObservableCollection<OutputModel>();
            outputs.CollectionChanged += OutputsCollectionChanged;
        }

        /// <summary>
        /// The copy shares the same OutputModel instances, and adding each one re-points its Parent
        /// to the copy while the source still lists it. Name is set before anyone can subscribe, so
        /// no rename event fires here.
        /// </summary>
        public ChannelModel(ChannelModel model) : this()
        {
            Name = model.Name;
            foreach (var output in model.Outputs)
                Outputs.Add(output);
            ResolveRoles();
        }

        public override string ToString()
        {
            return Name;
        }

        private void ResolveRoles()
        {
            IsVizChannel = CheckHasRole(env => env.IsVizChannel);
            IsVideoChannel = CheckHasRole(env => env.IsVideoChannel);
        }

        private bool CheckHasRole(RoleChecker hasRole)
        {
            // Any returns false for an empty output list, so a channel with no outputs has neither
            // role.
            return Outputs.Any(e => hasRole(e));
        }

        private void ExecutionEnvironmentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the two role properties trigger a recompute; other property changes from an
            // output are ignored.
            if (e.PropertyName.Equals("IsVizChannel"))
            {
                IsVizChannel = CheckHasRole(env => env.IsVizChannel);
            }
            else if (e.PropertyName.Equals("IsVideoChannel"))
            {
                IsVideoChannel = CheckHasRole(env => env.IsVideoChannel);
            }
        }

        private void OutputsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (OutputModel env in e.NewItems)
                    {
                        // Parent is set here and cleared on removal, so it points to the channel
                        // that most recently added the output.
                        env.Parent = this;
                        env.PropertyChanged += ExecutionEnvironmentPropertyChanged;
                        // This resolves to the string overload of the same-named method, which
                        // relays the key through the channel's own event.
                        env.VizOrVideoHandlerChanged += ExecutionEnvironmentPropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (OutputModel env in e.OldItems)
                    {
                        // Unsubscribing mirrors the Add branch so a removed output no longer
                        // updates or notifies this channel.
                        env.VizOrVideoHandlerChanged -= ExecutionEnvironmentPropertyChanged;
                        env.PropertyChanged -= ExecutionEnvironmentPropertyChanged;
                        env.Parent = null;
                    }
                    break;
                default: throw new ArgumentOutOfRangeException("e.Action", "There is no case for: " + e.Action);
            }

            // Runs after both Add and Remove so the channel flags match the current set of
            // outputs.
            ResolveRoles();
        }

        private void ExecutionEnvironmentPropertyChanged(string type)
        {
            // Relays with this channel as sender, so listeners learn which channel's output gained
            // a viz or video entry.
            if (VizOrVideoHandlerChanged != null)
                VizOrVideoHandlerChanged(this, type);
        }
    }

    public class OutputModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Holds the output's key/value settings; the roles are read from its "viz" and "video"
        /// entries.
        /// </summary>
        private readonly ObservableDictionary<string, string> context;

        private bool isViz;
        private bool isVideo;

        internal event StringEventHandler VizOrVideoHandlerChanged;
        internal event StringEventHandler ContextChanged;

        /// <summary>
        /// Set and cleared only by ChannelModel when this output is added to or removed from its
        /// Outputs.
        /// </summary>
        public ChannelModel Parent { get; internal set; }

        [BindChildren]
        public ObservableDictionary<string, string> Context
        {
            get
            {
                return context;
            }
        }

        public bool IsVizChannel
        {
            get
            {
                return isViz;
            }

            // Public, but every Context change runs ResolveRoles and overwrites whatever was
            // assigned here.
            set
            {
                Set(ref isViz, value, () => IsVizChannel);
            }
        }

        public bool IsVideoChannel
        {
            get
            {
                return isVideo;
            }

            set
            {
                Set(ref isVideo, value, () => IsVideoChannel);
            }
        }
        
        public OutputModel()
        {
            context = new ObservableDictionary<string, string>();
            Context.CollectionChanged += Context_CollectionChanged;
        }

        private void Context_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    // Removals report the removed keys, but never VizOrVideoHandlerChanged, even
                    // when "viz" or "video" goes away; only the role flags change.
                    FireContextChangedEvent(e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    FireContextChangedEvent(e.NewItems);

                    // Only added or replaced "viz" and "video" keys are reported as handler
                    // changes; other keys only raise ContextChanged.
                    foreach (var item in e.NewItems)
                    {
                        var valuePair = (KeyValuePair<string, string>)item;
                        if (valuePair.Key == "viz" || valuePair.Key == "video")
                        {
                            if (VizOrVideoHandlerChanged != null)
                                VizOrVideoHandlerChanged(valuePair.Key);
                        }
                    }
                    break;
                default: throw new ArgumentOutOfRangeException("e.Action", "There is no case for: " + e.Action);
            }

            // Recomputed after each handled change, which raises PropertyChanged for ChannelModel
            // when a flag flips.
            ResolveRoles();
        }

        private void FireContextChangedEvent(System.Collections.IList items)
        {
            if (ContextChanged != null)
                foreach (var item in items)
                {
                    // Each change item is cast to a string pair, so the dictionary's change events
                    // must carry KeyValuePair items.
                    var valuePair = (KeyValuePair<string, string>)item;
                    ContextChanged(valuePair.Key);
                }
        }

        private void ResolveRoles()
        {
            IsVizChannel = HasRole("viz");
            IsVideoChannel = HasRole("video");
        }

        private bool HasRole(string role)
        {
            // A role needs the key with a non-empty value: {"viz": "x"} gives true, while {"viz":
            // ""} or a missing key gives false.
            return context.ContainsKey(role) && !context[role].Equals(String.Empty);
        }
    }
}
