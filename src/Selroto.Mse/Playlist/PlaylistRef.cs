/*
 * Presents a playlist entry that refers to a video or element as a view model over a
 * PlaylistRefModel, answering most properties from the reference first and then from the target
 * video or element. The constructor subscribes to the model's PropertyChanged and hooks the
 * current element, and PlaylistEntryPropertyChanged then re-hooks the element, refreshes the
 * channel list and raises change, filter and sort notifications as the model changes. The element
 * is also followed through its DefaultVariables and its master template's
 * ConceptsOrVariantsChanged, so playout context is resolved again when they change. The
 * internalEvent flag marks changes this class causes itself, so the handlers do not react to them
 * or write them back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Selroto.Collections;
using Selroto.Mse.Playlist.Model;
using Selroto.Utilities.General;

namespace Selroto.Mse.Playlist
{
    public class PlaylistRef : PlaylistEntry
    {
        /// <summary>
        /// Channel choices shown for this entry; slot 0 holds the default entry (a bracketed
        /// default channel, or the first available channel), and it is updated in place where
        /// possible so that bindings keep the same collection.
        /// </summary>
        ObservableCollection<string> channels = new ObservableCollection<string>();
        readonly PlaylistRefModel entryRef;
        /// <summary>
        /// The element this object is currently subscribed to, kept apart from entryRef.Element so
        /// that the old element can still be unhooked after the model has switched to a new one.
        /// </summary>
        ElementModel element;
        LayerVariantSelector layerVariantSelector;
        /// <summary>
        /// Set while this class writes to the model or refreshes the layer variant selector; the
        /// channel handler and SetVariant skip their work while it is true.
        /// </summary>
        bool internalEvent;

        /// <summary>
        /// entryRef is assigned before HookOntoElement, because hooking resolves playout context
        /// and builds external data, which read the reference model.
        /// </summary>
        public PlaylistRef(Playlist playlist, PlaylistGroup parent, PlaylistRefModel entry)
            : base(playlist, parent, entry)
        {
            entryRef = entry;
            entryRef.PropertyChanged += PlaylistEntryPropertyChanged;

            HookOntoElement();

            if (HasTransitionLogic)
            {
                // The selector is created only when the element has transition logic; the Element
                // and MasterTemplate handlers create it later if transition logic appears.
                layerVariantSelector = new LayerVariantSelector(this);
            }
        }

        public override bool IsRef { get { return true; } }
        public override bool IsVideo { get { return entryRef != null && entryRef.IsVideo; } }
        public override bool IsImage { get { return entryRef != null && entryRef.Element != null && entryRef.Element.IsImage; } }
        public override bool IsElement { get { return entryRef != null && entryRef.Element != null; } }

        public override LayerVariantSelector LayerVariantSelector { get { return layerVariantSelector; } }
        public override string ThumbnailUri { get { return entryRef == null || entryRef.Element == null ? string.Empty : entryRef.Element.ThumbnailUri; } }
        public override string TypeDescription
        {
            get
            {
                if (entryRef == null)
                {
                    return "Reference";
                }

                if (IsElement)
                {
                    return "Element";
                }

                return IsVideo ? "Video" : "Reference";
            }
        }

        public override string Page
        {
            get { return entryRef.Element == null ? string.Empty : entryRef.Element.Name; }
            set { if (entryRef.Element != null) entryRef.Element.Name = value; }
        }

        public override string Category
        {
            get { return entryRef.Category; }
            set { entryRef.Category = value; }
        }

        public override string SubCategory
        {
            get { return entryRef.SubCategory; }
            set { entryRef.SubCategory = value; }
        }

        /// <summary>
        /// Prefers the video's LowresUri and uses LowresSmb when the URI is null or empty.
        /// </summary>
        public override string LowresPath { get { return Video == null ? string.Empty : string.IsNullOrEmpty(Video.LowresUri) ? Video.LowresSmb : Video.LowresUri; } }
        public bool IsLegacyVideo { get { return Video != null && Video.IsLegacyVideo; } }

        public override string Channel
        {
            get
            {
                // Both internal program names map to Playlist.PROGRAM before any other rule is
                // applied.
                if (entryRef.Channel == "viz_program" || entryRef.Channel == "video_program")
                {
                    return Playlist.PROGRAM;
                }
                // If the channel attribute is present, it always takes precedence.
                if (!string.IsNullOrEmpty(entryRef.Channel))
                {
                    return entryRef.Channel;
                }
                // Fallback, if the attribute is not present: use the default channel of the video or element, or Program.
                if (IsVideo)
                {
                    // A default inherited from the target is shown in brackets, so a video whose
                    // channel is V2 gives "[V2]", the same form as the first entry of Channels.
                    return (entryRef.Video != null && !string.IsNullOrEmpty(entryRef.Video.Channel)) ? "[" + entryRef.Video.Channel + "]" : Playlist.PROGRAM;
                }
                if (IsElement)
                {
                    return (entryRef.Element != null && !string.IsNullOrEmpty(entryRef.Element.Channel)) ? "[" + entryRef.Element.Channel + "]" : Playlist.PROGRAM;
                }

                // Reached only when the channel is null or empty and the target is neither a video
                // nor an element, so that empty value is returned as it is.
                return entryRef.Channel;
            }

            set
            {
                // Raised before any model write so that PlaylistEntryPropertyChanged ignores the
                // channel events these writes cause.
                internalEvent = true;
                try
                {
                    if (IsVideo)
                    {
                        // For videos the override child carries the selection; VIDEOAUTO clears
                        // only the override and leaves RefChannel as it is.
                        if (value == Playlist.VIDEOAUTO)
                        {
                            entryRef.ChannelOverride = string.Empty;
                        }
                        else if (value == Playlist.PROGRAM || value.StartsWith("["))
                        {
                            // Workaround for the case when the user has selected video[] / video[program] / video overload program in the UI: we
                            // must remove the channel attribute from the legacy video element (that is, not the overload/override child node),
                            // so that the channel selection set on the override is respected and adhered to.
                            entryRef.RefChannel = string.Empty;
                            entryRef.ChannelOverride = "video_program";
                        }
                        else
                        {
                            // An explicit channel is written to both the legacy attribute and the
                            // override, so both give the same answer.
                            entryRef.RefChannel = value;
                            entryRef.ChannelOverride = value;
                        }
                    }
                    else
                    {
                        // Elements have no override: PROGRAM or a bracketed default clears
                        // RefChannel, so the getter falls back to the element's channel or to
                        // PROGRAM.
                        if (value == Playlist.PROGRAM || value.StartsWith("["))
                        {
                            // Same workaround as for videos above.
                            entryRef.RefChannel = string.Empty;
                        }
                        else
                        {
                            entryRef.RefChannel = value;
                        }
                    }
                }
                finally
                {
                    // Reset in finally so that a write that throws cannot leave channel events
                    // suppressed.
                    internalEvent = false;
                }
            }
        }

        public override ObservableCollection<string> Channels { get { return channels; } }

        public override ObservableCollection<string> Concepts
        {
            get
            {
                if (entryRef.Element != null && entryRef.Element.MasterTemplate != null)
                {
                    return entryRef.Element.MasterTemplate.Concepts;
                }
                return null;
            }
        }

        public override string Concept
        {
            get { return base.Concept; }
            set
            {
                base.Concept = value;
                // The concept is stored in RefContext under "concept" unless PreventWriteBack is
                // set, where DefaultVariables and playout resolution can read it.
                if (!PreventWriteBack) { entryRef.RefContext["concept"] = value; }
            }
        }

        public override string EventId
        {
            get { return entryRef.EventId; }
            set { entryRef.EventId = value; }
        }

        public override string Variant
        {
            get { return base.Variant; }
            set
            {
                base.Variant = value;
                if (!PreventWriteBack) { entryRef.RefContext["variant"] = value; }
            }
        }

        public override string TemplateName { get { return entryRef.Element == null ? string.Empty : entryRef.Element.TemplateName; } }
        public override string TemplateDescription { get { return entryRef.Element == null ? string.Empty : entryRef.Element.TemplateDescription; } }
        public override bool TemplateExists
        {
            get
            {
                return entryRef.Element?.MasterTemplate != null;
            }
        }
        public override string Layer { get { return entryRef.Element == null ? string.Empty : entryRef.Element.Layers.CommaText(); } }
        /// <summary>
        /// With no element a new empty collection is returned on each call, so nothing added to it
        /// is kept.
        /// </summary>
        public override ObservableCollection<string> Layers { get { return entryRef.Element == null ? new ObservableCollection<string>() : entryRef.Element.Layers; } }

        /// <summary>
        /// Sealed because the constructor calls it, so no subclass override can run before that
        /// subclass is built.
        /// </summary>
        public sealed override bool HasTransitionLogic { get { return entryRef.Element != null && entryRef.Element.HasTransitionLogic; } }
        public override bool IsPilotDataElement { get { return entryRef.Element != null && entryRef.Element.PilotNode; } }

        public override string InstanceId { get { return entryRef.Element == null ? string.Empty : entryRef.Element.InstanceId; } }

        public override string DraggableType { get { return "reference"; } }

        public override string MarkIn
        {
            // The reference's own mark wins; an empty one falls back to the video's mark, and to
            // an empty string when there is no video.
            get { return string.IsNullOrEmpty(entryRef.MarkIn) ? (Video == null ? string.Empty : Video.MarkIn) : entryRef.MarkIn; }
            set { entryRef.MarkIn = value; }
        }

        public override string MarkOut
        {
            get { return string.IsNullOrEmpty(entryRef.MarkOut) ? (Video == null ? string.Empty : Video.MarkOut) : entryRef.MarkOut; }
            set { entryRef.MarkOut = value; }
        }

        public override string Duration
        {
            get 
            {
                // For videos, an empty reference Duration falls back to the video's duration.
                if (IsVideo && Video != null)
                {
                    return string.IsNullOrEmpty(entryRef.Duration) ? Video.Duration : entryRef.Duration;
                }
                
                if (element != null)
                {
                    // Inside a carousel only the reference's own Duration counts and the element's
                    // TakeDuration is not used.
                    if (Parent.IsCarousel)
                    {
                        return entryRef.Duration;
                    }
                    return string.IsNullOrEmpty(entryRef.TakeDuration) ? element.TakeDuration : entryRef.TakeDuration;
                    
                }

                // With neither video nor element, the field is chosen by the parent's carousel
                // mode alone.
                return Parent.IsCarousel ? entryRef.Duration : entryRef.TakeDuration; 
            }
            set
            {
                if (Parent.IsCarousel)
                {
                    // In a carousel a non-empty duration sets FixedDuration to "yes", and an empty
                    // one clears both fields; outside a carousel TakeDuration is set instead.
                    entryRef.FixedDuration = string.IsNullOrEmpty(value) ? string.Empty : "yes";
                    entryRef.Duration = value;
                }
                else
                {
                    entryRef.TakeDuration = value;
                }
            }
        }

        public override bool Loop
        {
            // The reference's nullable Loop wins, then the video's Loop, and false when neither is
            // set.
            get { return entryRef.Loop ?? Video?.Loop ?? false; }
            set { entryRef.Loop = value; }
        }

        public override bool CanBeLooped { get { return IsVideo; } }

        public override VizLayer DefaultVizLayer
        {
            get
            {
                if (element == null) return VizLayer.Default;
                // The element's own layer, or its DefaultVizLayer when that layer is Default;
                // VizLayer.Default when there is no element.
                return element.VizLayer == VizLayer.Default ? element.DefaultVizLayer : element.VizLayer;
            }
        }

        public override bool IsVizLayerDefault
        {
            get
            {
                return entryRef.VizLayer == VizLayer.Default;
            }
        }

        public override VizLayer VizLayer
        {
            get
            {
                // If the video doesn't have a VizLayer set, look to the element (if there is one)
                if (entryRef.VizLayer == VizLayer.Default && element != null)
                {
                    // Used only when the reference's layer is Default and an element exists, for
                    // example a reference at Default over an element at Default gives
                    // element.DefaultVizLayer.
                    return element.VizLayer == VizLayer.Default ? element.DefaultVizLayer : element.VizLayer;
                }

                return entryRef.VizLayer;
            }
            set { entryRef.VizLayer = value; }
        }

        /// <summary>
        /// True when the model has resolved a target; "Target" events re-raise this together with
        /// the Is* flags.
        /// </summary>
        public bool Exists { get { return entryRef.Target != null; } }
        public string RefPath { get { return entryRef.RefPath; } }

        public override string SourcePage { get { return entryRef.Element == null ? string.Empty : entryRef.Element.Name; } }

        internal override ObservableDictionary<string, string> DefaultVariables
        {
            get
            {
                // A new dictionary is built on each read: element defaults first, then RefContext
                // overwrites matching keys, so element {variant: A} with RefContext {variant: B}
                // gives B.
                var vars = new ObservableDictionary<string, string>();
                if (element != null)
                {
                    foreach (var pair in element.DefaultVariables)
                    {
                        vars[pair.Key] = pair.Value;
                    }
                }
                foreach (var pair in entryRef.RefContext)
                {
                    vars[pair.Key] = pair.Value;
                }
                return vars;
            }
        }

        /// <summary>
        /// Wraps entryRef.Video and returns null when the reference or its video is missing.
        /// </summary>
        VideoModel Video { get { return entryRef == null || entryRef.Video == null ? null : entryRef.Video; } }

        public override void Dispose()
        {
            // Unsubscribes from the model and the hooked element so they no longer call back into
            // this object.
            base.Dispose();
            entryRef.PropertyChanged -= PlaylistEntryPropertyChanged;
            UnHookFromElement();
        }

        public override string ResolveScenePath()
        {
            // Resolves the element's scene path with the merged variables that DefaultVariables
            // returns.
            return element != null ? element.ResolveScenePath(DefaultVariables) : base.ResolveScenePath();
        }

        public override IDictionary<string, string> GetPlayoutContext()
        {
            // Builds the context sent at playout from the concept and variant, leaving out any
            // value that is empty.
            var context = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(Concept))
            {
                context.Add("concept", Concept);
            }
            // With transition logic one variant per layer is sent instead of the single variant.
            if (!string.IsNullOrEmpty(Variant) && !HasTransitionLogic)
            {
                context.Add("variant", Variant);
            }
            if (HasTransitionLogic && LayerVariantSelector != null)
            {
                // Each layer with a selected variant adds an entry keyed by the layer name, for
                // example "main" mapped to its selected variant's name.
                foreach (var layer in LayerVariantSelector.Layers)
                {
                    var curVariant = layer.SelectedVariant;
                    if (curVariant != null)
                    {
                        context.Add(layer.Name, curVariant.Name);
                    }
                }
            }

            return context;
        }

        /// <summary>
        /// Updates channels to match availableChannels, with slot 0 replaced by the default entry,
        /// without changing the order of the kept entries; returns false when kept entries are out
        /// of available order, which would need a re-sort.
        /// </summary>
        internal static bool TryUpdateChannelCollectionInplace(IList<string> channels, IList<string> availableChannels, string defaultChannel)
        {
            // No available channels means no choices; this returns before availableChannels[0] is
            // read below.
            if (availableChannels.Count == 0)
            {
                // Special case that available channels is empty.
                channels.Clear();
                return true;
            }

            // With defaultChannel "V2" the first slot becomes "[V2]"; with an empty default it is
            // availableChannels[0].
            var defaultElement = string.IsNullOrEmpty(defaultChannel) ? availableChannels[0] : ("[" + defaultChannel + "]");

            // Copies the available list and replaces the first item, so ["A","B","C"] with default
            // "B" gives ["[B]","B","C"].
            if (channels.Count == 0)
            {
                // Special case that currently is no channel selected.
                foreach (var availableChannel in availableChannels)
                {
                    channels.Add(channels.Count == 0 ? defaultElement : availableChannel);
                }
            }
            else if (ListsAreEqualExceptFirstElement(channels, availableChannels))
            {
                // When everything after slot 0 already matches, only the default slot needs
                // updating.
                channels[0] = defaultElement;
            }
            else // General case
            {
                // Maps each available channel after slot 0 to its position; slot 0 is left out
                // because it is always rewritten.
                var availableChannelIndex = new Dictionary<string, int>(availableChannels.Count - 1);
                for (int i = 1; i != availableChannels.Count; ++i) availableChannelIndex[availableChannels[i]] = i;

                int selectedChannelMaxIndex = 0;
                // Known channels must appear in strictly increasing available order;
                // ["[x]","D","B"] against ["A","B","C","D"] gives 3 then 1 and fails, and a
                // repeated channel fails the same way, while unknown channels are skipped here and
                // deleted below.
                for (int i = 1; i != channels.Count; ++i)
                {
                    int index;
                    if (availableChannelIndex.TryGetValue(channels[i], out index))
                    {
                        if (index > selectedChannelMaxIndex)
                        {
                            selectedChannelMaxIndex = index;
                        }
                        else
                        {
                            return false; // Inplace update isn't possible... (resorting channels would be needed)
                        }
                    }
                }
                
                // Slot 0 is rewritten in place because changing it does not move any other entry.
                channels[0] = defaultElement; // Update first channels, as this may always be changed without changing channel positions

                {
                    // Walks both lists from index 1: ["[x]","B","D"] against ["A","B","C","D"]
                    // keeps B, inserts C before D and keeps D, giving ["[y]","B","C","D"] for
                    // default "y".
                    int availableIndex = 1;
                    int selectedIndex = 1;
                    while (selectedIndex != channels.Count)
                    {
                        var channel = channels[selectedIndex];
                        // Channels no longer available are removed; selectedIndex stays, so the
                        // next entry moves into that position.
                        if (!availableChannelIndex.ContainsKey(channel))
                        {
                            // Delete missing channels...
                            channels.RemoveAt(selectedIndex);
                        }
                        else if (channel == availableChannels[availableIndex])
                        {
                            // A matching pair advances both cursors.
                            ++selectedIndex;
                            ++availableIndex;
                        }
                        else
                        {
                            // Add missing channels...
                            while (availableIndex != availableChannels.Count && availableChannels[availableIndex] != channel)
                            {
                                // Inserts the available channels that come before the current
                                // selected one; the order check above ensures that one is found
                                // further on.
                                channels.Insert(selectedIndex++, availableChannels[availableIndex++]);
                            }
                        }
                    }
                    // Adds any available channels left after the last kept entry.
                    while (availableIndex != availableChannels.Count)
                    {
                        channels.Add(availableChannels[availableIndex++]);
                    }
                }
            }
            return true;
        }

        
        internal override void ResolvePlayoutContext()
        {
            base.ResolvePlayoutContext();
            ResolvePlayoutContextCore(entryRef.Element, entryRef);
        }

        internal override void UpdateChannels()
        {
            // Elements use the Viz channel list and videos the video channel list; with neither
            // target, Channels is left as it is.
            if (IsElement && entryRef.Element != null)
            {
                UpdateChannels(Playlist.VizChannels, entryRef.Element.Channel);
            }
            else if (IsVideo && entryRef.Video != null)
            {
                UpdateChannels(Playlist.VideoChannels, entryRef.Video.Channel);
            }
        }

        internal override ObservableCollection<string> GetVariants(string layer)
        {
            // Variants come from the template's scene selector for the layer; in all other cases a
            // new empty collection is returned.
            if (element != null && HasTransitionLogic && element.MasterTemplate != null)
            {
                var scenesel = element.MasterTemplate.GetSceneSelectorForLayer(layer);
                if (scenesel != null)
                {
                    return scenesel.LayerVariants;
                }
            }

            return new ObservableCollection<string>();
        }

        internal override string GetVariant(string layer)
        {
            // Reads the merged variables, so a RefContext value for the layer overrides the
            // element default; empty when there is no element.
            return element == null || !DefaultVariables.ContainsKey(layer) ? string.Empty : DefaultVariables[layer];
        }

        internal override void SetVariant(string layer, string variant)
        {
            // Writes from the selector are ignored while internalEvent is set, so a refresh
            // started here is not stored in RefContext again.
            if (!internalEvent)
            {
                entryRef.RefContext[layer] = variant;
            }
        }

        /// <summary>
        /// Compares lists of equal length from index 1 on, ignoring the default slot at index 0.
        /// </summary>
        static bool ListsAreEqualExceptFirstElement(IList<string> first, IList<string> second)
        {
            int count = first.Count;
            if (count != second.Count) return false;
            for (int i = 1; i < count; ++i)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }

        void UpdateChannels(IList<string> availableChannels, string defaultChannel)
        {
            // When an in-place update is not possible, a fresh list is built in available order
            // and the collection instance is replaced.
            if (TryUpdateChannelCollectionInplace(channels, availableChannels, defaultChannel))
            {
                return;
            }

            // General case

            var defaultElement = string.IsNullOrEmpty(defaultChannel) ? availableChannels[0] : ("[" + defaultChannel + "]");

            // Replacing the instance is why "Channels" is raised here; the in-place path relies on
            // the collection's own change events instead.
            this.channels = new ObservableCollection<string>();
            foreach (var channel in availableChannels)
            {
                this.channels.Add(this.channels.Count == 0 ? defaultElement : channel);
            }

            FirePropertyChanged("Channels");
        }

        void MasterTemplateConceptsOrVariantsChanged()
        {
            ResolvePlayoutContext();
        }

        /// <summary>
        /// Turns model changes into notifications for the UI, filtering and sorting.
        /// </summary>
        void PlaylistEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "RefDescription":
                    FirePropertyChanged(e.PropertyName);
                    break;
                case "RefChannel":
                case "LegacyVizChannel":
                case "Channel":
                    if (!internalEvent)
                    {
                        // A RefChannel change only alters the selection, which UpdateChannels does
                        // not read, so the channel list is rebuilt only for the other channel
                        // names.
                        if (e.PropertyName != "RefChannel")
                        {
                            UpdateChannels();
                        }
                        FirePropertyChangedAndFilterAndSort("Channel");
                        FirePropertyChanged("ChannelWarning");
                    }
                    break;
                case "MasterTemplate":
                    ResolvePlayoutContext();
                    // The template may have been replaced, so the handler is detached from the old
                    // one and attached to the new one.
                    AddConceptsOrVariantChangedEventHandler();
                    FirePropertyChanged("Layer");
                    FirePropertyChanged("HasTransitionLogic");
                    FirePropertyChanged("TemplateExists");
                    // The selector is created once and is kept even if the new template has no
                    // transition logic.
                    if (HasTransitionLogic && layerVariantSelector == null)
                    {
                        layerVariantSelector = new LayerVariantSelector(this);
                    }
                    break;
                case "RefContext":
                    ResolvePlayoutContext();
                    if (LayerVariantSelector != null)
                    {
                        // Suppresses SetVariant while the selector refreshes and the playlist is
                        // told that this entry's context changed.
                        internalEvent = true;
                        LayerVariantSelector.FirePropertyChanged("LayerVariants");
                        Playlist.FireEntryContextChanged(this);
                        internalEvent = false;
                    }
                    break;
                case "Element":
                    // Moves the subscriptions to the new element before raising the many
                    // properties that are derived from it.
                    HookOntoElement();
                    if (HasTransitionLogic && layerVariantSelector == null)
                    {
                        internalEvent = true;
                        layerVariantSelector = new LayerVariantSelector(this);
                        LayerVariantSelector.FirePropertyChanged("LayerVariants");
                        internalEvent = false;
                    }
                    FirePropertyChangedAndFilterAndSort("Channel");
                    FirePropertyChangedAndFilterAndSort("Description");
                    FirePropertyChangedAndFilterAndSort("TemplateName");
                    FirePropertyChangedAndFilterAndSort("TemplateDescription");
                    FirePropertyChangedAndFilterAndSort("HasTransitionLogic");
                    FirePropertyChangedAndFilterAndSort("Layer");
                    FirePropertyChangedAndFilterAndSort("VizLayer");
                    FirePropertyChanged("IsVizLayerDefault");
                    FirePropertyChangedAndFilterAndSort("Page");
                    FirePropertyChangedAndFilterAndSort("Category");
                    FirePropertyChangedAndFilterAndSort("SubCategory");
                    FirePropertyChanged("ExternalData");
                    // Channels are rebuilt after the notifications so they use the new element's
                    // default channel.
                    UpdateChannels();
                    FirePropertyChanged("ChannelWarning");
                    break;
                case "Target":
                    // A new target can change the kind of the reference, so all kind flags are
                    // raised again.
                    FirePropertyChanged("IsImage");
                    FirePropertyChanged("IsElement");
                    FirePropertyChanged("IsVideo");
                    FirePropertyChanged("Exists");
                    break;
                case "Video":
                    FirePropertyChanged("Channels");
                    break;
                case "Timecode":
                    FirePropertyChanged(e.PropertyName);
                    FirePropertyChanged("BeginTime");
                    break;
                case "RefPath":
                    FirePropertyChanged(e.PropertyName);
                    break;
                case "IsPilotDataElement":
                    FirePropertyChanged(e.PropertyName);
                    break;
            }
        }

        void FirePropertyChangedAndFilterAndSort(string propertyName)
        {
            // With no parent nothing is raised; otherwise the parent filters and sorts again
            // before the notification, with "Name" passed to filtering together with the alias
            // "Page".
            if (Parent != null)
            {
                Parent.FilterIfPropertyChangeAffectsFiltering(this, propertyName, propertyName == "Name" ? "Page" : null); // "Page" is called "Name" in the playlist
                Parent.SortIfPropertyChangeAffectsSorting(propertyName, IsGroup);
                FirePropertyChanged(propertyName);
            }
        }

        void DefaultVariablesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset skips resolving playout context, but the selector is still refreshed.
            if (e.Action != NotifyCollectionChangedAction.Reset)
            {
                ResolvePlayoutContext();
            }
            // Suppresses SetVariant while the selector raises LayerVariants.
            internalEvent = true;
            if (LayerVariantSelector != null)
            {
                LayerVariantSelector.FirePropertyChanged("LayerVariants");
            }
            internalEvent = false;
        }

        void AddConceptsOrVariantChangedEventHandler()
        {
            // Detaching first prevents double subscription when this runs more than once for the
            // same template.
            RemoveConceptsOrVariantChangedEventHandler();
            if (entryRef != null && entryRef.Element.MasterTemplate != null)
            {
                entryRef.Element.MasterTemplate.ConceptsOrVariantsChanged += MasterTemplateConceptsOrVariantsChanged;
            }
        }

        void RemoveConceptsOrVariantChangedEventHandler()
        {
            // Uses the hooked element, which can differ from entryRef.Element once the model has
            // moved to a new element.
            if (element != null && element.MasterTemplate != null)
            {
                element.MasterTemplate.ConceptsOrVariantsChanged -= MasterTemplateConceptsOrVariantsChanged;
            }
        }

        void UnHookFromElement()
        {
            // Drops both subscriptions of the element hooked earlier; with none hooked there is
            // nothing to undo.
            if (element == null) return;
            element.DefaultVariables.CollectionChanged -= DefaultVariablesCollectionChanged;
            RemoveConceptsOrVariantChangedEventHandler();
        }

        void HookOntoElement()
        {
            // Unhooking happens before element is reassigned, while it still points to the old
            // element.
            UnHookFromElement();
            element = entryRef.Element;
            if (element == null) return;
            element.DefaultVariables.CollectionChanged += DefaultVariablesCollectionChanged;
            AddConceptsOrVariantChangedEventHandler();
            // Context is resolved and external data is rebuilt from the new element's data right
            // after hooking.
            ResolvePlayoutContext();
            ExternalDataProvider.BuildExternalDataFromSourceData();
        }
    }
}
