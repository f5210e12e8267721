using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// A template model.
    /// </summary>
    public sealed class Model
    {
        private readonly ReadOnlyCollection<FieldDef> fieldDefinitions;
        private readonly ReadOnlyCollection<UpdateAction> updateActions;
        private readonly ReadOnlyVdfElementExtensionCollection extensions;
        private readonly ReadOnlyDictionary<string, View> views;
        private readonly Uri baseUri;

        public Model(
            IEnumerable<FieldDef> fieldDefinitions = null,
            IEnumerable<UpdateAction> updateActions = null,
            IEnumerable<VdfElementExtension> extensions = null,
            IDictionary<string, View> views = null,
            Uri baseUri = null)
        {
	        // Copied so that validation and storage see the same snapshot, unaffected by later
	        // changes to the caller's sequence.
	        var fieldDefs = (fieldDefinitions != null) ? new List<FieldDef>(fieldDefinitions): new List<FieldDef>();
	        ValidateFieldDefinitions(fieldDefs);
			this.fieldDefinitions = fieldDefs.AsReadOnly();

			var updatePrograms = (updateActions != null) ? new List<UpdateAction>(updateActions) : new List<UpdateAction>();
	        this.updateActions = updatePrograms.AsReadOnly();

	        this.extensions = extensions != null ? new ReadOnlyVdfElementExtensionCollection(extensions) : new ReadOnlyVdfElementExtensionCollection();

	        if (views == null)
	        {
				this.views = ReadOnlyDictionary<string, View>.Empty;
	        }
	        else
	        {
		        // Validated on a copy so that later changes to the caller's dictionary cannot
		        // break the key rule.
		        Dictionary<string, View> viewsCopy = new Dictionary<string, View>(views);
		        foreach (var kvp in viewsCopy)
		        {
			        if (kvp.Value == null)
			        {
						throw new ArgumentException("The collection of views must not contain null items.", "views");
			        }
			        // Each view must be keyed by its Type, or by its Name when Type is null or
			        // empty. For example, a view with Type "" and Name "main" must sit under the
			        // key "main".
			        var neededKey = string.IsNullOrEmpty(kvp.Value.Type) ? kvp.Value.Name : kvp.Value.Type;
			        if (kvp.Key != neededKey)
			        {
						throw new ArgumentException("The keys of the views dictionary must match with the names of type or name (if type not specified).", "views");
			        }
		        }
		        this.views = new ReadOnlyDictionary<string, View>(viewsCopy);
	        }

	        this.baseUri = baseUri;
        }

        /// <summary>
        /// Used during deserialization. It keeps the source element and reads scene info from it
        /// when present.
        /// </summary>
        internal Model(IEnumerable<FieldDef> fieldDefinitions, XElement vdfModelElement, IEnumerable<UpdateAction> updateActions = null, IEnumerable<VdfElementExtension> extensions = null, IDictionary<string, View> views = null, Uri baseUri = null)
            : this(fieldDefinitions, updateActions, extensions, views, baseUri)
        {
            VdfModelElement = vdfModelElement;

            // Parse scene info if it's a scene; otherwise don't set SceneInfo.
            var sceneInfoElement = vdfModelElement.Element(VdfConstants.SceneInfoTag);
            if (sceneInfoElement != null)
            {
                SceneInfo = VdfSerializer.ReadSceneInfo(sceneInfoElement);
            }
        }

	    public Uri BaseUri
	    {
		    get
		    {
				return this.baseUri;
		    }
	    }

        public ReadOnlyCollection<FieldDef> FieldDefinitions { get { return fieldDefinitions; } }
        public ReadOnlyCollection<UpdateAction> UpdateActions { get { return updateActions; } }
		public ReadOnlyVdfElementExtensionCollection Extensions { get { return this.extensions; } }

	    /// <summary>
		/// Views of information model. Each view item is a template VDF.
	    /// </summary>
		public IDictionary<string, View> Views
	    {
		    get { return this.views; }
	    }

	    /// <summary>
        /// Gets scene info of this model, if it's a scene.
        /// </summary>
        /// <value>The scene information.</value>
        public ISceneInfoBase SceneInfo { get; private set; }

        private Collection<CollectionSource> collectionSources;

        /// <summary>
        /// Gets the collection sources.
        /// </summary>
        /// <value>The collection sources.</value>
        public Collection<CollectionSource> CollectionSources
        {
            // Built lazily on first access and cached. This works because the field definitions
            // cannot change after construction.
            get
            {
                if (collectionSources == null)
                {
                    collectionSources = new Collection<CollectionSource>();
                    foreach (FieldDef fieldDefinition in FieldDefinitions)
                    {
                        GetCollectionSources(fieldDefinition, collectionSources);
                    }
                }
                return collectionSources;
            }
        }

        internal XElement VdfModelElement { get; private set; }

        /// <summary>
        /// Parses a model from a string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public static Model Parse(string text)
        {
            // The reader is disposed as soon as the model has been read. Malformed XML throws from
            // the serializer.
            using (var reader = XmlReader.Create(new StringReader(text)))
            {
                return VdfSerializer.ReadModel(reader);
            }
        }

        /// <summary>
        /// Creates a payload that is to be applied to this model.
        /// </summary>
        /// <returns></returns>
        public Payload CreatePayload()
        {
            return new Payload(this);
        }

        public override string ToString()
        {
            var sw = new StringWriter();
            using (var xw = XmlWriter.Create(sw,
                                      new XmlWriterSettings
                                      {
                                          Indent = true,
                                          OmitXmlDeclaration = true,
                                      }))
            {
                // Flushed before reading the StringWriter, otherwise buffered output could be
                // missing from the result.
                VdfSerializer.WriteModel(this, xw);
                xw.Flush();
                return sw.ToString();
            }
        }

	    /// <summary>
	    /// Returns a new <see cref="Model"/> instance where a <see cref="FieldDef"/> instance,
        /// matching the name of the given instance, is either replaced by the given instance
        /// or appended to the end of the set of fields.
	    /// </summary>
	    /// <param name="newFieldDef">New field definition.</param>
	    /// <returns>A new model instance.</returns>
		public Model AddOrReplace(FieldDef newFieldDef)
	    {
		    if (newFieldDef == null)
		    {
				throw new ArgumentNullException("newFieldDef", "Cannot add a null field definition to a model.");
		    }

		    var fieldDefs = new List<FieldDef>();
            bool matchFound = false;
            // Every field with a matching name is replaced, compared by case-sensitive ordinal
            // Equals. If nothing matches, the new field is appended at the end.
            foreach (var fieldDef in this.fieldDefinitions)
            {
                if (fieldDef.Name.Equals(newFieldDef.Name))
                {
                    fieldDefs.Add(newFieldDef);
                    matchFound = true;
                }
                else
                {
                    fieldDefs.Add(fieldDef);
                }
            }

		    if (!matchFound)
		    {
                fieldDefs.Add(newFieldDef);
		    }
			
			// Builds a new model; this instance stays unchanged. Views are kept as they are.
			return Redefine(fieldDefs, views);
	    }

	    /// <summary>
		/// Creates a new <see cref="Model"/> instance that is similar in all properties compared to this
		/// instance except that new entities are used in place of <see cref="fieldDefinitions"/>
		/// and, if given, <see cref="Views"/>.
		/// </summary>
		/// <param name="newFieldDefs">The new field definitions.</param>
	    /// <param name="newViews">The new collection of views.</param>
	    /// <returns>New model instance.</returns>
		public Model Redefine(
			IEnumerable<FieldDef> newFieldDefs, IDictionary<string, View> newViews = null)
        {
            // Update actions, extensions, base URI and scene info are shared with this model. Field
            // definitions go through validation again. The cached source element is not kept, so
            // writing the new model writes its new fields.
            return new Model(
                newFieldDefs,
                updateActions,
                extensions,
				newViews != null ? newViews : this.views,
                baseUri)
            {
                SceneInfo = this.SceneInfo
            };
        }

        /// <summary>
        /// Recursive check. A field without a choice collection source must not specify a
        /// FeedSelectMode, and the same rule applies to its sub fields. Fields that do have a feed
        /// are not descended into.
        /// </summary>
        private static void ValidateFieldDefinitions(IEnumerable<FieldDef> fieldDefs)
        {
            foreach (var fieldDef in fieldDefs.Select(fieldDef => new { fieldDef, hasFeed = fieldDef.TypeDef.Choice != null && fieldDef.TypeDef.Choice.CollectionSource != null })
                .Where(a => !a.hasFeed)
                .Select(a => a.fieldDef))
            {
                if (fieldDef.TypeDef.FeedSelectMode != FeedSelectMode.NotSpecified)
                {
                    throw new ArgumentException("One or more FieldDefs have specified a FeedSelectMode without having a nearby Choice with a CollectionSource.");
                }
                ValidateFieldDefinitions(fieldDef.SubFieldDefs);
            }
        }

        /// <summary>
        /// Depth-first walk in definition order that collects collection sources from the field and
        /// all nested sub fields. Null sub fields are skipped.
        /// </summary>
        private static void GetCollectionSources(FieldDef fieldDefinition, ICollection<CollectionSource> collection)
        {
            if (fieldDefinition.TypeDef.Choice != null && fieldDefinition.TypeDef.Choice.CollectionSource != null)
            {
                collection.Add(fieldDefinition.TypeDef.Choice.CollectionSource);
            }
            if (fieldDefinition.SubFieldDefs.Count > 0)
            {
                foreach (FieldDef subFieldDef in fieldDefinition.SubFieldDefs)
                {
                    if (subFieldDef != null)
                    {
                        GetCollectionSources(subFieldDef, collection);
                    }
                }
            }
        }
    }
}
