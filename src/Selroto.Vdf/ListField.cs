using System;
using System.Collections.Generic;

namespace Selroto.Vdf
{
    /// <summary>
    /// This field represents a list of fields where each row represents a <see cref="Payload"/> instance.
    /// </summary>
    /// <example>
    /// To iterate all the top level fields in a list field you can use the following code:
    /// <code>
    /// var document = Payload.Parse(File.OpenRead("list.vdf"));
    /// var listField = document["Names"] as ListField;
    /// if (listField != null)
    /// {
    ///     foreach (var payload in listField.Rows)
    ///     {
    ///         foreach (var field in payload.Fields)
    ///         {
    ///         }
    ///     }
    /// }
    /// </code>
    /// </example>
    public class ListField : Field
    {
        private readonly RowContainer rows;

        /// <summary>
        /// Create a bounded list field given a suitable definition class.
        /// </summary>
        /// <param name="fieldDef">The definition to create the field from.</param>
        public ListField(Modeling.FieldDef fieldDef) : base(fieldDef)
        {
            // Checked after the base constructor has already built the child fields from fieldDef;
            // the throw only stops the list field from being handed out.
            if (fieldDef.TypeDef.RowModel == null) throw new ArgumentException("Field definition for a list field must have a list definition.", "fieldDef");
            // A bound list starts with no rows; each row the caller adds gets bound to the row
            // model by AddRow.
            rows = new RowContainer(this, null);
        }

        /// <summary>
        /// Create an unbound field with a name.
        /// </summary>
        /// <param name="name">The name to give the list field.</param>
        /// <param name="rows">Payload rows for the list, or <c>null</c>.</param>
        public ListField(string name, IEnumerable<Payload> rows = null) : base(name)
        {
            this.rows = new RowContainer(this, rows);
        }

        /// <summary>
        /// Access the rows in this list. Each row is a document paired with
        /// the same model as this list field - if the list field is bound itself. Adding or
        /// removing rows is perfectly valid, independent of whether the field is bound or not.
        /// </summary>
        public IList<Payload> Rows { get { return rows; } }

        /// <summary>
        /// Internal accessor to get the rows container - unfortunately it could not be
        /// exposed as the interface due to the links keeping track of bindings, but it is
        /// very useful internally.
        /// </summary>
        internal RowContainer RowContainer { get { return rows; } }

        /// <summary>
        /// Create a new row attached to this field. If the field is bound, the row will be
        /// instantly bound the same definition (only for sub-fields, not for the row itself).
        /// </summary>
        /// <returns>A new row that has been added to the bottom of the list.</returns>
        public Payload AddRow()
        {
            // Rows of a bound list get the definition's row model, so their fields are created
            // from it and bound.
            var row = Definition == null ? new Payload() : new Payload(Definition.TypeDef.RowModel);
            AddRowInternal(row);
            return row;
        }

        public override string ToString()
        {
            var result = "List Field: " + Name + "\n\t";
            return result + String.Join("\n\t", Rows);
        }

        /// <summary>
        /// Is this list field considered "empty" because it contains no rows,
        /// regardless of the annotations? Useful for date time interpretation.
        /// </summary>
        public override bool IsEmpty()
        {
            // Only the row count matters; a list whose rows are all empty is still not empty.
            return rows.Count == 0;
        }

        /// <summary>
        /// Merge the other field into this field. The other field has priority in merge.
        /// </summary>
        /// <param name="other">The field to merge with</param>
        public override void Merge(Field other)
        {
            base.Merge(other);

            var otherListField = other as ListField;
            if (otherListField != null)
            {
                // Rows are replaced, not merged: this field ends with clones of exactly the other
                // field's rows, and the clones keep later changes to other from reaching this
                // field.
                Rows.Clear();

                foreach (var row in otherListField.Rows)
                {
                    AddRowInternal(row.Clone());
                }
            }
        }

        internal override void BindInternal(Modeling.FieldDef newDefinition)
        {
            base.BindInternal(newDefinition);

            // The rows follow the row model of the new definition.
            foreach (var row in Rows)
            {
                // Each row is rebound to the new row model; the rows are not recreated.
                row.BindInternal(newDefinition.TypeDef.RowModel);
            }
        }

        internal override void RemoveDefinitionInternal()
        {
            base.RemoveDefinitionInternal();

            foreach (var row in Rows)
            {
                row.RemoveModelInternal();
            }
        }

        protected override bool DoValidate(IValidationFailureSink sink)
        {
            var validated = base.DoValidate(sink);

            // After a child failure with a stop-on-first sink, the row-count checks are skipped.
            if (!validated && sink.StopValidating)
                return false;

            // The sentinel value means no limit. For example a maximum of 3 with 4 rows fails,
            // while 3 rows passes.
            if (Definition.TypeDef.MaximumCount != Modeling.TypeDef.NoConstraintValueMaximumCount && rows.Count > Definition.TypeDef.MaximumCount)
            {
                Fail(sink, Name,
                    string.Format("'{0}' field exceeds the maximum number of rows which is '{1}'.", Name,
                        Definition.TypeDef.MaximumCount));
                if (sink.StopValidating)
                    return false;

                validated = false;
            }

            // Same rule for the minimum: for example a minimum of 2 with 1 row fails, and 0 rows
            // also fails.
            if (Definition.TypeDef.MinimumCount != Modeling.TypeDef.NoConstraintValueMinimumCount && rows.Count < Definition.TypeDef.MinimumCount)
            {
                Fail(sink, Name,
                    string.Format("'{0}' field do not have the minimum number of rows which is '{1}'.", Name,
                        Definition.TypeDef.MinimumCount));
                if (sink.StopValidating)
                    return false;

                validated = false;
            }

            foreach (var row in Rows)
            {
                // Every row is validated even after an earlier failure, unless the sink asks to
                // stop.
                validated &= row.IsValid(sink);
                if (!validated && sink.StopValidating)
                    return false;
            }

            return validated;
        }

        protected override Field CreateSameTypeInternal()
        {
            // An unbound list clones into an unbound, empty list; Merge then fills in the rows.
            if (Definition == null)
                return new ListField(Name, null);

            return new ListField(Definition);
        }

        /// <summary>
        /// Utility method to conveniently fail with a list field that has implicitly been validated
        /// through its Rows. This is only used internally in the list field validation.
        /// </summary>
        /// <param name="sink">The sink to fail to</param>
        /// <param name="fieldName">The field that failed to validate</param>
        /// <param name="message">The message from why it failed to validate</param>
        private static void Fail(IValidationFailureSink sink, string fieldName, string message)
        {
            sink.ValidationFailed(new ValidationFailure
            {
                FieldName = fieldName,
                ErrorMessage = message
            });
        }

        /// <summary>
        /// The add goes through with the semaphore raised, so rows created or cloned by this field
        /// bypass the container's checks for caller-added rows.
        /// </summary>
        private void AddRowInternal(Payload row)
        {
            rows.CheckOverrideSemaphore++;
            rows.Add(row);
            rows.CheckOverrideSemaphore--;
        }
    }
}
