using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf
{
    /// <summary>
    /// A Payload is the root element in a VDF document, or a payload item in a list field.
    /// It is the primary data container in a vdf document, which is perhaps not so
    /// surprisingly given the purpose of VDF.
    /// </summary>
    public class Payload : FieldComposite, IValidating
    {
        /// <summary>
        /// Chooses which marker list of a definition GetFieldMarkers reads.
        /// </summary>
        private enum FieldMarkerType{ PublishingVariable, IndexingVariable};

        private Model model;

        /// <summary>
        /// Construct an empty, unbound payload.
        /// </summary>
        public Payload() : base(null) { }

        /// <summary>
        /// Construct a payload that is bound to a model. All the fields
        /// defined in the model will have been automatically created in the 
        /// payload to its default / empty value, and become bound.
        /// </summary>
        /// <param name="model">The model to use</param>
        /// <param name="fields">Optional fields to add to the payload; if this parameter is
        /// specified the automatic generation of fields will not take place.</param>
        public Payload(Model model, IEnumerable<Field> fields) : base(null)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            this.model = model;
            // The model's base URI becomes the save target; the caller may change it afterwards.
            ModelUri = model.BaseUri;

            // The container is built from the fields passed in; fields of the model are created
            // only when none are given.
            CreateFieldContainer(fields);
            if (fields == null) CreateFields(model);
        }

        /// <summary>
        /// Construct a bound payload that is bound to a model, and does
        /// not have any fields besides the ones defined in the model.
        /// </summary>
        /// <param name="model">The model to use</param>
        public Payload(Model model) : this(model, null) { }

        /// <summary>
        /// Create a payload given a list of fields. This is probably only useful for testing or
        /// debugging purposes.
        /// </summary>
        /// <param name="fields">The fields to add to the payload</param>
        public Payload(IEnumerable<Field> fields) : base(fields)
        {
            // Runs after the base constructor has already been handed the fields, so a null
            // collection is rejected only once that has happened.
            if(fields == null)
                throw new ArgumentNullException("fields", "Creating a payload with fields must receive a field collection.");
        }

        /// <summary>
        /// The model that this payload is bound to (read only).
        /// If this payload is created through a <see cref="ListField"/> it will belong to
        /// the same model as that element.
        /// </summary>
        public Model Model { get { return model; } }

        /// <summary>
        /// Whether this payload is bound to a model (read only).
        /// </summary>
        public override bool IsBound { get { return Model != null; } }

        /// <summary>
        /// Base uri for this document (read only). Used for example to resolve
        /// uris of relative href attributes within the xml.
        /// </summary>
        public Uri BaseUri { get; set; }

        /// <summary>
        /// Target to use when saving this document. Do not change it unless
        /// you want to produce a document that is connected to another URL (read only).
        /// </summary>
        public Uri ModelUri { get; set; }

        #region Serialization helpers

        /// <summary>
        /// Parse a text containing VDF.
        /// </summary>
        /// <param name="text">The XML text</param>
        /// <returns>A parsed payload</returns>
        public static Payload Parse(string text)
        {
            // The reader is disposed when the call returns, so the payload must be read in full
            // before that.
            using (var reader = XmlReader.Create(new StringReader(text)))
                return VdfSerializer.ReadPayload(reader);
        }

        /// <summary>
        /// Parse an XML document from a byte stream.
        /// </summary>
        /// <param name="input">Input stream to read from</param>
        /// <returns>A parsed payload</returns>
        public static Payload Parse(Stream input)
        {
            using (var reader = XmlReader.Create(input))
                return VdfSerializer.ReadPayload(reader);
        }

        #endregion

        /// <summary>
        /// A field is considered mapping compatible if all nested fields have a single scalar value,
        /// that is, fields with nested fields will be incompatible, and empty fields are also
        /// incompatible.
        /// 
        /// Example valid mapping compatible field: A field with a single scalar with a path of "a/b/c"
        /// which will map to key "a/b/c" with value for field c.
        /// Example valid mapping incompatible field: A field with a single field "a" that has fields "b" and "c",
        /// since two sub fields prevents mapping.
        /// Example valid mapping incompatible field: A field with a single field "a" that is empty.
        /// Example invalid mapping incompatible field: A field with a single field "a" that contains b that has
        /// more than one field {a/b/c {{ "d" },{ "e" }}} (a field containing a field "b" (which further has two fields c)).
        /// </summary>
        /// <param name="mapping">The mapping of paths as keys and values in a dictionary.</param>
        /// <exception cref="ArgumentNullException"><paramref name="mapping"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">Mapping contained paths that does not belong to the
        /// payload, or mapping attempted to set a value of a non-scalar field.</exception>
        /// <returns>A payload that is compatible to the given mapping.</returns>
        public static Payload CreateFromFieldMap(IEnumerable<KeyValuePair<string, string>> mapping)
        {
            // The result is always an unbound payload built from the paths; it has no model.
            if (mapping == null)
                throw new ArgumentNullException("mapping", "Creating a payload from a field map requires a mapping.");

            var payload = new Payload();
            foreach (var mappingKeyValue in mapping)
            {
                // A null value skips its key, but an empty string still creates the path and sets
                // the value to empty.
                if (mappingKeyValue.Key == null)
                    throw new ArgumentException("Encountered a null path in the mapping.", "mapping");

                // Unspecified values are simply not set on the payload.
                // If the value is an empty string, we still need to setup a payload
                // path and set the field's value to empty string.
                if (mappingKeyValue.Value != null)
                {
                    // Intermediate nodes are created as the path requires; if the final node is
                    // not a scalar the call throws, and fields created along the way stay in the
                    // payload.
                    var scalar = payload.CreatePathToNode(mappingKeyValue.Key) as ScalarField;
                    if (scalar == null)
                        throw new ArgumentException("Tried to set a scalar value " + mappingKeyValue.Value +
                            " on a non-scalar field " + mappingKeyValue.Key + ".");
                    scalar.Value = mappingKeyValue.Value;
                }
            }
            return payload;
        }

        /// <summary>
        /// Returns a collection of all the fields in the payload
        /// that belongs to a given view.
        /// </summary>
        /// <param name="view">a view</param>
        /// <returns>a collection of fields</returns>
        public IList<Field> GetFieldsByView(View view)
        {
            if (!IsBound)
                throw new InvalidOperationException("Cannot filter without a model.");

            if (view == null)
                throw new ArgumentNullException("view");

            // A view with a type is looked up by its type; otherwise it is looked up by its name.
            var viewname = String.IsNullOrEmpty(view.Type) ? view.Name : view.Type;

            if (!model.Views.ContainsKey(viewname))
                throw new ArgumentException(String.Format("{0} view does not exist in model.", viewname));

            var fields = new List<Field>();

            if (model.Views != null && model.Views.ContainsKey(viewname))
            {
                // Single throws if the payload lacks a top-level field named in the view, or has
                // more than one of that name.
                fields.AddRange(view.FieldDefinitions.Select(fieldDef => Fields.Single(p => p.Name == fieldDef.Key)));
            }

            return fields;
        }

        /// <summary>
        /// Test if a named fields belongs to a given view.
        /// </summary>
        /// <param name="name">Name of the field</param>
        /// <param name="view">The view to look in</param>
        /// <returns><c>true</c> if the view defines a field with the given name.</returns>
        public bool IsFieldInView(string name, View view)
        {
            if (!IsBound)
                throw new InvalidOperationException("Cannot filter without a model.");

            if (view == null)
                throw new ArgumentNullException("view");

            var viewname = String.IsNullOrEmpty(view.Type) ? view.Name : view.Type;

            if (!model.Views.ContainsKey(viewname))
                throw new ArgumentException(String.Format("{0} view does not exist in model.", viewname));
            // Only the view passed in is checked, not the view stored in the model under the same
            // key.
            return view.FieldDefinitions.ContainsKey(name);
        }

        #region Binding / Model related

        /// <summary>
        /// Bind the payload to this model and add all fields belonging to model (by name) to this payload.
        /// </summary>
        /// <param name="modelCandidate">Model candidate to bind to</param>
        /// <exception cref="InvalidOperationException">Binding failed</exception>
        public void Bind(Model modelCandidate)
        {
            if (modelCandidate == null)
                throw new ArgumentNullException("modelCandidate");

            // Only a root payload can be bound; rows of a list are bound through their list field.
            if (Parent != null)
                throw new InvalidOperationException("Binding a payload to a model can only be " +
                    "performed in top level payload documents.");

            if (IsBound)
                throw new InvalidOperationException("The payload is already bound to a model. Remove the old model first.");

            BindInternal(modelCandidate);
        }

        /// <summary>
        /// Remove a model from a payload
        /// </summary>
        public void RemoveModel()
        {
            if (Parent != null)
                throw new InvalidOperationException("Removing a model from a payload can only be " +
                    "performed in top level payload documents.");

            RemoveModelInternal();
        }

        #endregion

        #region Scalar for with value convenience shortcuts

        /// <summary>
        /// Return the value of a scalar field.
        /// </summary>
        /// <param name="path">Path to the scalar to read value from</param>
        /// <returns>The value of the node found, never <c>null</c>.</returns>
        /// <exception cref="InvalidOperationException">The node found is not a scalar or no node was found</exception>
        public string GetFieldValue(string path)
        {
            return GetScalarField(path).Value;
        }

        /// <summary>
        /// Set the value of a scalar field, by path.
        /// </summary>
        /// <param name="path">Path to the scalar to write value to</param>
        /// <param name="value">Value to write</param>
        /// <exception cref="InvalidOperationException">The node found is not a scalar or no node was found</exception>
        public void SetFieldValue(string path, string value)
        {
            // Throws if the path does not lead to a scalar field.
            GetScalarField(path).Value = value;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Further validate the document. The type of validation will be based on what previous
        /// items were bound to this document. A typical case is <see cref="Model"/>, where validation
        /// can ensure that type restrictions are fulfilled.
        /// </summary>
        /// <param name="sink">Where to send the validation failures.</param>
        /// <returns><code>true</code> if the payload is valid, <code>false</code> if it's not.</returns>
        /// <exception cref="InvalidOperationException">Payload is unbound</exception>
        public bool IsValid(IValidationFailureSink sink = null)
        {
            // With no sink given, validation stops at the first failure.
            if (sink == null)
                sink = new StopOnFirstFailureSink();

            if (!IsBound)
                throw new InvalidOperationException("Cannot validate without a model.");

            // Unbound top-level fields are skipped, as in Field.DoValidate.
            return Fields.Where(f => f.IsBound).IsValid(sink);
        }

        #endregion

        #region Publishing variables/Indexing variables
        /// <summary>
        /// Returns the publishing variables
        /// </summary>
        /// <returns>The list of the publishing variables.</returns>
        public IDictionary<string, string> GetPublishingVariables()
        {
            if (!IsBound)
                throw new InvalidOperationException("Publishing variables are only defined on bound payload documents.");

            var dict = new Dictionary<string, string>();
            GetFieldMarkers(Fields, dict, FieldMarkerType.PublishingVariable);
            return dict;
        }

        /// <summary>
        /// Returns the index variables
        /// </summary>
        /// <returns>The list of the indexing variables.</returns>
        public IDictionary<string, string> GetIndexingVariables()
        {
            if (!IsBound)
                throw new InvalidOperationException("Indexing variables are only defined on bound payload documents.");

            var dict = new Dictionary<string, string>();
            GetFieldMarkers(Fields, dict, FieldMarkerType.IndexingVariable);
            return dict;
        }

        /// <summary>
        /// Tests whether a given field contains publishing variables
        /// </summary>
        /// <param name="field">The field in question</param>
        /// <returns><c>true</c> if the field contains publishing variables.</returns>
        public static bool HasPublishingVariables(Field field)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            // Only scalar fields with a definition can carry markers; list fields always return
            // false here.
            return field is ScalarField && field.Definition != null && field.Definition.PublishingVariables.Count > 0;
        }

        /// <summary>
        /// Tests whether a given field contains indexing variables
        /// </summary>
        /// <param name="field">The field in question</param>
        /// <returns><c>true</c> if the field contains indexing variables.</returns>
        public static bool HasIndexingVariables(Field field)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            return field is ScalarField && field.Definition != null && field.Definition.IndexingVariables.Count > 0;
        }

        #endregion

        /// <summary>
        /// Get a short path to this payload in its tree.
        /// </summary>
        /// <returns>Path to this payload</returns>
        public override string GetPath()
        {
            if (Parent == null)
            {
                return string.Empty;
            }

            var parent = Parent as ListField;
            // Assumes a payload's parent is always a list field; a row's path is its list's path
            // plus "/#" and its index, for example "Names/#2".
            var index = parent.Rows.IndexOf(this);

            return parent.GetPath() + "/#" + index;
        }

        /// <summary>
        /// Return the representation of this document. 
        /// </summary>
        public override string ToString()
        {
            using (var writer = new StringWriter())
            using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                VdfSerializer.WritePayload(this, xmlWriter);
                xmlWriter.Flush();
                return writer.ToString();
            }
        }

        #region Clone/Update

        /// <summary>
        /// Create a deep clone of this VDF document with all fields
        /// recursively cloned
        /// </summary>
        /// <returns>A cloned cloned document</returns>
        public Payload Clone()
        {
            // Fields are cloned before the payload is built, so the new payload takes the clones
            // instead of creating fields from the model.
            var newFields = new List<Field>();

            foreach (var f in Fields)
                newFields.Add(f.Clone());

            Payload newPayload;

            if (Model == null)
                newPayload = new Payload(newFields);
            else
                newPayload = new Payload(Model, newFields);

            newPayload.BaseUri = BaseUri;
            newPayload.ModelUri = ModelUri;

            return newPayload;
        }

        /// <summary>
        /// Merge the other payload into this payload. The other payload has priority in merge.
        /// Sub fields will the merged recursively.
        /// </summary>
        /// <param name="source">Where to get information from to update this document.</param>
        public void Update(Payload source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // The same merge rules as Field.Merge: extensions are replaced by name, and only
            // fields present in both payloads are merged.
            MergeExtensionsAndUpdateSubFields(source);
        }

        /// <summary>
        /// Merges the external field extensions of the field in question with the cloned extensions from this field.
        /// Then runs through all sub fields and recursively merges extensions.
        /// </summary>
        /// <param name="source">The external field</param>
        protected void MergeExtensionsAndUpdateSubFields(FieldComposite source)
        {
            // A snapshot taken before the loop, so extensions added from source are not checked
            // again later in the same loop.
            var thisExtensionNames = new List<Serializing.VdfElementExtension>(this.Extensions);
            if (source.Extensions.Count > 0)
            {
                var comparer = new VdfElementExtensionXmlNameComparer();

                foreach (Serializing.VdfElementExtension extension in source.Extensions)
                {
                    if (thisExtensionNames.Contains(extension, comparer))
                    {
                        // Single throws if this payload holds duplicate extensions of that name.
                        this.Extensions.Remove(this.Extensions.Single(e => e.Name == extension.Name));
                    }

                    this.Extensions.Add(extension);
                }
            }

            foreach (var field in Fields)
            {
                Field candidate;
                if (source.Container.TryGetField(field.Name, out candidate))
                {
                    field.Merge(candidate);
                }
            }
        }

        #endregion

        #region Private functionality not part of the stable API

        internal void BindInternal(Model newModel)
        {
            // The model is set before the children are adapted, so any lookup of the model during
            // the adapt sees the new one.
            model = newModel;
            AdaptChildFields(newModel.FieldDefinitions);
        }

        internal void RemoveModelInternal()
        {
            // Removing the model from an unbound payload does nothing.
            if (!IsBound) return;

            model = null;

            RemoveDefinitionOfChildFields();
        }

        /// <summary>
        /// Collect the field markers of the given type defined on the scalar fields, recursively,
        /// into a dictionary with the marker name as key and the field value as value.
        /// </summary>
        private static void GetFieldMarkers(IEnumerable<Field> fields, IDictionary<string, string> dict, FieldMarkerType fieldMarkerType)
        {
            foreach (var field in fields)
            {
                // Recurses into a field's children before reading the field's own markers, so
                // nested markers are added first.
                if (field.Fields.Count > 0)
                    GetFieldMarkers(field.Fields, dict, fieldMarkerType);
                var scalarField = field as ScalarField;
                if (scalarField != null && scalarField.Definition != null)
                {
                    foreach (var fieldMarker in fieldMarkerType == FieldMarkerType.PublishingVariable ? field.Definition.PublishingVariables : field.Definition.IndexingVariables)
                    {
                        try
                        {
                            // Markers are unique across the whole payload; a second field using
                            // the same marker name makes the call throw.
                            dict.Add(fieldMarker, scalarField.Value);
                        }
                        catch (ArgumentException)
                        {
                            throw new InvalidOperationException("The field marker '" + fieldMarker + "' is defined multiple times by the model.");
                        }
                    }
                }
            }
        }


        private ScalarField GetScalarField(string path)
        {
            var scalar = this[path] as ScalarField;
            if (scalar == null)
                throw new InvalidOperationException("Field " + path + " is not a scalar field.");
            else
                return scalar;
        }

        private void CreateFields(Model modelWithFields)
        {
            // Fields created from the model bypass the container's checks for caller-added fields
            // while the semaphore is raised.
            Container.CheckOverrideSemaphore++;
            foreach (var fieldDefinition in modelWithFields.FieldDefinitions)
            {
                Container.Add(FieldFactory.CreateField(fieldDefinition));
            }
            Container.CheckOverrideSemaphore--;
        }
        #endregion
    }
}
