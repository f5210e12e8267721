using System;
using System.Collections.Generic;
using System.Linq;

namespace Selroto.Vdf
{
    /// <summary>
    /// This class is the common base class for all fields.
    /// Fields are the data containment units of a VDF document and can be
    /// simple types containing only values, or more complex types containing other fields.
    /// </summary>
    public abstract class Field : FieldComposite, IValidating
    {
        /// <summary>
        /// Stays null until first read of EscapedName, which then caches the escaped form; Name has
        /// a private setter and is only set in the constructors, so the cache does not go stale.
        /// </summary>
        private string name;
        private Modeling.FieldDef definition = null;
        private string escapedName;

        /// <summary>
        /// Is the field considered "empty"? I.e. for a scalar field, when it lacks its value;
        /// for a list field, when it has 0 rows etc. Note that this is intended only to be used
        /// in date interpretation cases - it is not a replacement for the Annotation.Visibility
        /// settings.
        /// </summary>
        public abstract bool IsEmpty();

        /// <summary>
        /// This property indicates if the field has been bound to a definition
        /// or not.
        /// </summary>
        public override bool IsBound { get { return Definition != null; } }

        /// <summary>
        /// Name of the field.
        /// </summary>
        public string Name
        {
            get { return name; }
            private set
            {
                // Null and empty names are rejected here, so every constructed field has a
                // non-empty name to escape and to match on in merge and bind.
                if (value == null) throw new ArgumentNullException("value", "Field name must be given");
                if (value == string.Empty) throw new ArgumentException("Invalid field name specified", "value");
                name = value;
            }
        }

        /// <summary>
        /// Field Definition that this field is bounded to.
        /// </summary>
        public Modeling.FieldDef Definition { get { return definition; } }

        /// <summary>
        /// Optional origin of the field.
        /// </summary>
        public Uri Origin { get; set; }

        /// <summary>
        /// Optional unique identifier of the field.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Assigned once in each constructor and never replaced, so callers may hold on to the
        /// annotation instance.
        /// </summary>
        public FieldAnnotation Annotation { get; private set; }

        /// <summary>
        /// Sub classes should call this constructor.
        /// </summary>
        /// <param name="fieldDef">Field Definition that this field is bounded to.</param>
        protected Field(Modeling.FieldDef fieldDef) : base(null)
        {
            if (fieldDef == null) throw new ArgumentNullException("fieldDef", "Field definition must be given");
            // Using this and not directly setting the name
            // because I have not figured out how to do two constructors
            // chaining through the base ctor in other cases (two base constructors).
            Name = fieldDef.Name;
            // The definition must be set before UpdateAnnotations, which reads Definition and
            // would throw on a null one.
            definition = fieldDef;
            Annotation = new FieldAnnotation();

            UpdateAnnotations();

            // Detect the fields from the definition.
            Container.CheckOverrideSemaphore++;
            // Children are created in the order of SubFieldDefs, and each child builds its own
            // subtree the same way, so the whole tree follows the definition.
            foreach (var fieldDefAsChild in fieldDef.SubFieldDefs)
            {
                Container.Add(FieldFactory.CreateField(fieldDefAsChild));
            }
            Container.CheckOverrideSemaphore--;
        }

        /// <summary>
        /// Create a field without the field definition, and this field is in non 
        /// connected mode.
        /// </summary>
        /// <param name="name">Name of the field.</param>
        protected Field(string name) : base(null)
        {
            // Unbound constructor: no definition and no annotation defaults, so IsBound is false
            // and IsValid throws until Bind is called.
            Name = name;
            Annotation = new FieldAnnotation();
        }

        /// <summary>
        /// This method will return a string with the escaped field name
        /// </summary>
        /// <returns>A escaped field name</returns>
        // Conceptually, perhaps this property should not be internal, but it sounded dangerous
        // to publish something that might not have meaning if the field is not bound / annotated.
        internal string EscapedName
        {
            get
            {
                // Escapes once and caches; for example a name of "a b/c" becomes "a%20b%2Fc", so a
                // slash inside a name cannot be read as a path separator in GetPath.
                if (escapedName == null)
                {
                    escapedName = Uri.EscapeDataString(name);
                }

                return escapedName;
            }
        }

        /// <summary>
        /// Validates a field and all its fields.
        /// </summary>
        /// <param name="sink">Where to send the validation failures.</param>
        /// <returns><code>true</code> if the field is valid, <code>false</code> if it's not.</returns>
        public bool IsValid(IValidationFailureSink sink = null)
        {
            // Validation rules come only from the definition, so an unbound field cannot be
            // validated at all.
            if (!IsBound)
                throw new InvalidOperationException("Cannot validate without a definition.");
            // With no sink given, validation stops at the first failure and the failure details
            // are thrown away; only the boolean is returned.
            if (sink == null)
                sink = new StopOnFirstFailureSink();
            return DoValidate(sink);
        }

        /// <summary>
        /// Merge the other field into this field. The other field has priority in merge.
        /// </summary>
        /// <param name="other">The field to merge with</param>
        public virtual void Merge(Field other)
        {
            if (other == null) throw new ArgumentNullException("other");
            // Names must match exactly and case-sensitively; merging is matched by name at every
            // level.
            if (name != other.Name)
                throw new ArgumentException("Cannot merge this field " + name + " with the other field " + other.Name + " because it has a different name.", "other");

            // The other field wins outright, so a null Origin or Id on the other field clears this
            // one's.
            Origin = other.Origin;
            Id = other.Id;

            // If this field has no extension with the same name as the other field has extensions just add the other
            // fields extensions to this field. Otherwise overwrite the this fields extensions with the other field.
            var thisExtensionNames = new List<Serializing.VdfElementExtension>(this.Extensions);
            if (other.Extensions.Count > 0)
            {
                var comparer = new VdfElementExtensionXmlNameComparer();

                foreach (Serializing.VdfElementExtension extension in other.Extensions)
                {
                    if (!thisExtensionNames.Contains(extension, comparer))
                    {
                        this.Extensions.Add(extension);
                    }
                    else
                    {
                        // Single throws if this field holds more than one extension of that name.
                        this.Extensions.Remove(this.Extensions.Single(e => e.Name == extension.Name));
                        this.Extensions.Add(extension);
                    }
                }
            }

            // Only children that exist on both sides are merged; children present only on other
            // are not copied in, and children present only here are kept as they are.
            foreach (var field in Fields)
            {
                Field candidate;
                if (other.Container.TryGetField(field.Name, out candidate))
                {
                    field.Merge(candidate);
                }
            }
        }

        /// <summary>
        /// This method will return the path to the given field in the field tree
        /// </summary>
        /// <returns>A path to the given field</returns>
        public override string GetPath()
        {
            // A detached field has an empty path, and the root payload also returns an empty path,
            // so a top-level field's path is just its escaped name with no leading slash.
            if (Parent == null)
                return string.Empty;

            var parentPath = Parent.GetPath();
            return parentPath != string.Empty ? parentPath + "/" + EscapedName : EscapedName;
        }

        protected virtual bool DoValidate(IValidationFailureSink sink)
        {
            // Unbound children are skipped, not failed, so fields added outside the model are
            // never validated.
            return Fields.Where(f => f.IsBound).IsValid(sink);
        }

        #region Binding / definition stuff

        /// <summary>
        /// Bind a field having no definition to a bound field with a definition.
        /// Bind will make the definition available for this field only, leaving
        /// the definition source untouched (i.e. further instances of the field can
        /// be bound to the same definition).
        /// 
        /// Note that binding a (sub)field will not affect its parents (non-bound) fields.
        /// </summary>
        /// <param name="definitionCandidate">The definition candidate</param>
        public void Bind(Modeling.FieldDef definitionCandidate)
        {
            if (definitionCandidate == null) throw new ArgumentNullException("definitionCandidate");
            // Binding only from the top of a detached subtree keeps a parent's bound state from
            // disagreeing with its children's.
            if (Parent != null) throw new InvalidOperationException("Binding a field to a definition can only be performed in detached fields.");
            if (IsBound) throw new InvalidOperationException("The field is already bound to a definition. Remove the old definition first.");

            if (Name != definitionCandidate.Name)
            {
                throw new InvalidOperationException("Cannot bind to definition with different name.");
            }

            // A list field needs a definition with a row model and a scalar field one without,
            // matching the choice FieldFactory makes.
            if ((this is ListField && definitionCandidate.TypeDef.RowModel == null) ||
               (this is ScalarField && definitionCandidate.TypeDef.RowModel != null))
            {
                throw new ArgumentException("Cannot bind to definition because it is of the wrong composition type for this field.", "definitionCandidate");
            }

            BindInternal(definitionCandidate);
        }

        /// <summary>
        /// Removes a field definition from a field.
        /// </summary>
        public void RemoveDefinition()
        {
            if (Parent != null) throw new InvalidOperationException("Removing the definition of a field can only be performed in detached fields.");

            RemoveDefinitionInternal();
        }

        #endregion

        #region Creating new fields from existing ones


        /// <summary>
        /// Clone a field. This will bind a new field to the same definition this field has.
        /// </summary>
        /// <returns>The cloned field</returns>
        public Field Clone()
        {
            // The new field is bound to the same definition when there is one, so its definition
            // children already exist and Merge fills them from this field.
            var newField = CreateSameTypeInternal();
            newField.Merge(this);

            // Clone all contained fields in this field, preserve bindings but avoid clone an already bound field.
            if (Definition == null)
            {
                foreach (var field in Fields)
                {
                    var newContainedField = field.Clone();
                    newField.Fields.Add(newContainedField);
                }
            }
            return newField;
        }

        internal virtual void BindInternal(Modeling.FieldDef newDefinition)
        {
            // The definition is set before the annotations are updated because UpdateAnnotations
            // reads Definition.
            definition = newDefinition;

            UpdateAnnotations();

            // And all contained fields.
            AdaptChildFields(newDefinition.SubFieldDefs);
        }

        internal virtual void RemoveDefinitionInternal()
        {
            // Removing from an unbound field does nothing, so calling this twice is harmless.
            if (!IsBound) return;

            definition = null;

            // And all contained fields.
            RemoveDefinitionOfChildFields();
        }

        protected abstract Field CreateSameTypeInternal();

        #endregion

        #region Adapt field to new defintion

        /// <summary>
        /// Only replaces the annotation defaults; a tip is applied only when the definition gives
        /// one, so an older tip is kept otherwise.
        /// </summary>
        private void UpdateAnnotations()
        {
            if (Definition.DisplayAttributes != null && Definition.DisplayAttributes.Tip != null)
                Annotation.ChangeDefaultTip(Definition.DisplayAttributes.Tip);

            Annotation.ChangeDefaultEditable(Definition.Editable);
            Annotation.ChangeDefaultVisibility(Definition.Visibility);
        }

        #endregion
    }
}
