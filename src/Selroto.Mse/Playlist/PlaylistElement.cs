/*
 * Wraps a PlaylistElementModel as a playlist entry, passing most properties through to the model
 * and translating a few of them: duration by the parent's carousel flag, channel names, and the
 * text time-to-live. The constructor subscribes to the model's PropertyChanged and
 * DefaultVariables CollectionChanged events, and Dispose removes both handlers. A template change
 * or a variable change re-resolves the playout context and raises change notifications for the
 * views. When the template has transition logic, a LayerVariantSelector supplies per-layer
 * variants for GetPlayoutContext. GenerateDescription requests the payload XML through the MSE
 * connection and builds an automatic description from it in a callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Model;
using Selroto.Mse.MseClient.XmlParser;
using Selroto.Mse.Playlist.Model;
using Selroto.Utilities.General;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;
using XmlReader = System.Xml.XmlReader;

namespace Selroto.Mse.Playlist
{
	/// <summary>
	/// The wrapper for a single element. Binds the element to the different views.
	/// </summary>
	public class PlaylistElement : PlaylistEntry
	{
		/// <summary>
		/// The same model object that is passed to the base constructor; every element-specific
		/// property reads from or writes to it.
		/// </summary>
		private readonly PlaylistElementModel entryElement;

		// Layer wrapper for templates containing transition logic
		private LayerVariantSelector layerVariantSelector;

		/// <summary>
		/// Wrapper constructor for a single Element.
		/// </summary>
		/// <param name="playlistVm"></param>
		/// <param name="parent"></param>
		/// <param name="entry"></param>
		internal PlaylistElement(Playlist playlistVm, PlaylistGroup parent, PlaylistElementModel entry)
			: base(playlistVm, parent, entry)
		{
			entryElement = entry;
			// These handlers keep the wrapper attached to the model until Dispose detaches them.
			entryElement.PropertyChanged += PlaylistEntry_PropertyChanged;
			entryElement.DefaultVariables.CollectionChanged += DefaultVariables_CollectionChanged;

			// Initialize layer list if we're working with XML that contains transition logic
			if (HasTransitionLogic)
			{
				// Stays null for templates without transition logic, so LayerVariantSelector can
				// return null. It can also be created later, when MasterTemplate changes.
				layerVariantSelector = new LayerVariantSelector(this);
			}
			ResolvePlayoutContextCore(entryElement, null);
		}

		public override string Duration
		{
			get
			{
				// Carousel parents use Duration and other parents use TakeDuration; the setter
				// makes the same choice, so the field that is shown and edited follows
				// Parent.IsCarousel.
				return Parent.IsCarousel ? entryElement.Duration : entryElement.TakeDuration;
			}
			set
			{
				if (Parent.IsCarousel)
				{
					entryElement.Duration = value;
				}
				else
				{
					entryElement.TakeDuration = value;
				}
			}
		}

		public override string SceneDuration
		{
			get
			{
				var masterTemplateModelCarousel = entryElement.MasterTemplate;
				var sceneInfo = masterTemplateModelCarousel == null ? null : masterTemplateModelCarousel.GetFirstSceneInfo();
				// Returns an empty string when there is no master template or no first scene info.
				return sceneInfo == null ? "" : sceneInfo.DefaultDuration;
			}
		}

		public override string Concept
		{
			get
			{
				return base.Concept;
			}
			set
			{
				base.Concept = value;

				// The base always takes the value, but the model is only updated when
				// PreventWriteBack is off.
				if (!PreventWriteBack)
				{
					entryElement.Concept = value;
				}
			}
		}

		public override string Variant
		{
			get
			{
				return base.Variant;
			}
			set
			{
				base.Variant = value;

				if (!PreventWriteBack)
				{
					// The variant is kept in DefaultVariables under the key "variant", not in a
					// separate model field.
					entryElement.DefaultVariables["variant"] = value;
				}
			}
		}

		public override string Modified { get { return entryElement.Modified; } }

		public int? TimeToLive
		{
			get
			{
				int ttl;
				// For example, "30" gives 30, while "" or "abc" gives null. The setter writes null
				// back as an empty string, so null stays null.
				return (int.TryParse(entryElement.TimeToLive, out ttl)) ? new int?(ttl) : null;
			}
			set
			{
				entryElement.TimeToLive = value == null ? string.Empty : value.ToString();
			}
		}

		public override string Category
		{
			get { return entryElement.Category; }
			set { entryElement.Category = value; }
		}

		public override string SubCategory
		{
			get { return entryElement.SubCategory; }
			set { entryElement.SubCategory = value; }
		}

		public override bool IsElement { get { return true; } }

		public override bool IsImage { get { return entryElement.IsImage; } }

		public override bool IsScene { get { return entryElement.IsScene; } }

		public override string TypeDescription
		{
			get
			{
				return IsImage ? "Image" : "Element";
			}
		}

		public override string Channel
		{
			get
			{
				// Funny logic here: The channel viz_program means the same as an empty channel. To
				// avoid comparing channel against "viz_program"/"linear"/String.Empty all the time
				// this property will return the value of PROGRAM if the channel is empty or viz_program.
				if (entryElement.Channel == "viz_program")
				{
					// Both "viz_program" and an empty channel come back as PROGRAM.
					return Playlist.PROGRAM;
				}
				return string.IsNullOrEmpty(entryElement.Channel) ? Playlist.PROGRAM : entryElement.Channel;
			}
			set
			{
				// PROGRAM and any value that starts with "[" (for example "[none]") are stored as
				// an empty string, which the getter turns back into PROGRAM.
				if (value == Playlist.PROGRAM || value.StartsWith("["))
				{
					value = string.Empty;
				}
				entryElement.Channel = value;
			}
		}

		private readonly ObservableCollection<string> channels = new ObservableCollection<string>();
		public override ObservableCollection<string> Channels { get { return channels; } }

		public override string EventId
		{
			get { return entryElement.EventId; }
			set { entryElement.EventId = value; }
		}

		/// <summary>
		/// Joins the model's Layers collection into one text value with CommaText.
		/// </summary>
		public override string Layer { get { return entryElement.Layers.CommaText(); } }

		public override ObservableCollection<string> Layers { get { return entryElement.Layers; } }

		public override VizLayer DefaultVizLayer { get { return entryElement == null ? VizLayer.Default : entryElement.DefaultVizLayer; } }

		public override bool IsVizLayerDefault { get { return entryElement.VizLayer == VizLayer.Default; } }

		public override VizLayer VizLayer
		{
			get
			{
				// An explicitly set layer wins; otherwise the template-derived DefaultVizLayer is
				// used.
				if (entryElement.VizLayer != VizLayer.Default)
				{
					return entryElement.VizLayer;
				}

				// Use MasterTemplate layer as default since ditto element have its own layer.
				return entryElement.VizLayer != VizLayer.Default ? entryElement.VizLayer : DefaultVizLayer;
			}
			set { entryElement.VizLayer = value; }
		}

		public override sealed bool HasTransitionLogic { get { return entryElement.HasTransitionLogic; } }

		public override bool IsPilotDataElement { get { return entryElement.PilotNode; } }

		public override string InstanceId { get { return entryElement.InstanceId; } }

		/// <summary>
		/// Get concepts. NB: List is static, not observable.
		/// </summary>
		public override ObservableCollection<string> Concepts
		{
			// Null when no master template is resolved.
			get { return entryElement.MasterTemplate == null ? null : entryElement.MasterTemplate.Concepts; }
		}

		/// <summary>
		/// Get template name.
		/// </summary>
		public override string TemplateName
		{
			get { return entryElement.TemplateName; }
		}

		/// <summary>
		/// Check if this actually points to an existing template.
		/// </summary>
		public override bool TemplateExists
		{
			get { return entryElement.MasterTemplate != null; }
		}

		/// <summary>
		/// Get template description.
		/// </summary>
		public override string TemplateDescription
		{
			get { return entryElement.TemplateDescription; }
		}

		public override string DraggableType { get { return "element"; } }

		public override LayerVariantSelector LayerVariantSelector { get { return layerVariantSelector; } }

		public override string Keywords
		{
			get
			{
				return entryElement.Keywords;
			}
			set
			{
				entryElement.Keywords = value;
			}
		}

		public override string Description
		{
			get
			{
				return base.Description;
			}
			set
			{
				// Setting a description by hand turns off the automatic description.
				ShowAutoDescription = false;
				base.Description = value;
			}
		}

		public override string SourcePage
		{
			get { return entryElement.SourcePage; }
			set { entryElement.SourcePage = value; }
		}

		public override bool PreviewEnabled
		{
			// False when either the model or its master template is missing.
			get { return entryElement != null && entryElement.MasterTemplate != null && entryElement.MasterTemplate.PreviewEnabled; }
		}

		internal override ObservableDictionary<string, string> DefaultVariables { get { return entryElement.DefaultVariables; } }

		public override void Dispose()
		{
			base.Dispose();

			if (entryElement != null)
			{
				// Detaching these handlers stops later model changes from reaching this wrapper.
				entryElement.PropertyChanged -= PlaylistEntry_PropertyChanged;
				entryElement.DefaultVariables.CollectionChanged -= DefaultVariables_CollectionChanged;
			}
		}

		public override string ResolveScenePath()
		{
			return entryElement.ResolveScenePath(DefaultVariables);
		}

		public override IDictionary<string, string> GetPlayoutContext()
		{
			// Example: with concept "A", variant "B" and no transition logic, the result is
			// {concept: A, variant: B}. With transition logic, the variant is left out and each
			// layer name maps to its selected variant name. Dictionary.Add throws if a layer name
			// repeats a key that is already present.
			var context = new Dictionary<string, string>();
			if (!string.IsNullOrEmpty(Concept))
			{
				context.Add("concept", Concept);
			}
			if (!string.IsNullOrEmpty(Variant) && !HasTransitionLogic)
			{
				context.Add("variant", Variant);
			}
			if (HasTransitionLogic)
			{
				foreach (var layer in LayerVariantSelector.Layers)
				{
					context.Add(layer.Name, layer.SelectedVariant.Name);
				}
			}
			return context;
		}

		public override void GenerateDescription()
		{
			// The callback ignores the returned path and passes only the XML bytes on.
			Playlist.MseConnection.GetXmlAt(Path.AddPath("payload_xml"), (path, xml) => GenerateDescriptionFromPayload(xml));
		}

		internal override void ResolvePlayoutContext()
		{
			base.ResolvePlayoutContext();
			// Re-runs the core resolution on this element's model after the base resolution.
			ResolvePlayoutContextCore(entryElement, null);
		}

		internal override ObservableCollection<string> GetVariants(string layer)
		{
			// When there is no transition logic, no template or no selector for the layer, this
			// returns a fresh empty collection. Changing that collection affects nothing.
			if (entryElement != null && HasTransitionLogic && entryElement.MasterTemplate != null)
			{
				var selector = entryElement.MasterTemplate.GetSceneSelectorForLayer(layer);
				if (selector != null)
				{
					return selector.LayerVariants;
				}
			}
			return new ObservableCollection<string>();
		}

		internal override string GetVariant(string layer)
		{
			// A missing layer key yields an empty string rather than an exception.
			return entryElement == null || !entryElement.DefaultVariables.ContainsKey(layer) ? string.Empty : entryElement.DefaultVariables[layer];
		}

		internal override void SetVariant(string layer, string variant)
		{
			// Only layers that already exist in DefaultVariables are updated; an unknown layer is
			// silently ignored.
			if (entryElement != null && entryElement.DefaultVariables.ContainsKey(layer))
			{
				entryElement.DefaultVariables[layer] = variant;
			}
		}

		/// <summary>
		/// Update the available channels
		/// </summary>
		internal override void UpdateChannels()
		{
			// have to save this in a variable because it will be changed with the two next actions
			var currentChannel = Channel;

			// The list is rebuilt from the playlist's current Viz channels each time this is
			// called.
			channels.Clear();
			foreach (var c in Playlist.VizChannels)
			{
				channels.Add(c);
			}

			// Update the binding in case the channel is removed (e.g. after a row update)
			if (currentChannel != Playlist.PROGRAM && channels.Contains(currentChannel))
			{
				Channel = currentChannel;
			}
		}

		private void GenerateDescriptionFromPayload(byte[] payload_xml_bytes)
		{
			// A null payload, or one without a child node, leaves the current description
			// unchanged.
			if (payload_xml_bytes == null) return;

			string payload_xml;
			var vdp = VdomParser.Create(payload_xml_bytes);
			if (vdp.GetChild())
			{
				payload_xml = vdp.ChildText;
			}
			else
			{
				return;
			}
			// The child node's text is itself XML, so it is parsed again as a payload.
			var payload = VdfSerializer.ReadPayload(XmlReader.Create(new StringReader(payload_xml)));

			// The payload is only bound when the template supplies model XML.
			if (entryElement.MasterTemplate != null && !string.IsNullOrEmpty(entryElement.MasterTemplate.ModelXml))
			{
				var model = VdfSerializer.ReadModel(XmlReader.Create(new StringReader(entryElement.MasterTemplate.ModelXml)));
				//NB. does not bind if model is null, as prevents bad data to be set on the payload.
				payload.Bind(model);
			}

			// Writes base.Description directly, bypassing this class's Description setter so that
			// ShowAutoDescription is not switched off.
			base.Description = payload.GetAutoDescription();
		}

		private void PlaylistEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "MasterTemplate":
					// The selector is created lazily the first time a template with transition
					// logic appears. Nothing here removes it when the template changes again.
					if (HasTransitionLogic && layerVariantSelector == null)
					{
						layerVariantSelector = new LayerVariantSelector(this);
					}
					// A new template can change the layers, default layer and existence flags, so
					// context is re-resolved and those properties are re-announced.
					ResolvePlayoutContext();
					FirePropertyChanged("Layer");
					FirePropertyChanged("DefaultVizLayer");
					FirePropertyChanged("TemplateExists");
					break;

				case "Timecode":
					FirePropertyChanged(e.PropertyName);
					// BeginTime is also announced because it is raised together with Timecode
					// here.
					FirePropertyChanged("BeginTime");
					break;

				case "Updated":
					// An update on the model reloads the thumbnail instead of raising a property
					// change.
					ReloadThumbnail();
					break;

				case "TimeToLive":
					FirePropertyChanged(e.PropertyName);
					break;
			}
		}

		private void DefaultVariables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Reset actions skip re-resolving the context, but all actions still go on to notify
			// the selector.
			if (e.Action != NotifyCollectionChangedAction.Reset)
			{
				ResolvePlayoutContext();
			}
			if (LayerVariantSelector != null)
			{
				// The selector's LayerVariants and the playlist's entry-context event are only
				// raised for elements that have a selector.
				LayerVariantSelector.FirePropertyChanged("LayerVariants");
				Playlist.FireEntryContextChanged(this);
			}
		}
	}
}
