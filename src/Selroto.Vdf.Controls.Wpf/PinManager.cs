namespace Selroto.Vdf.Controls.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary>
    /// Keeps the list of field names the user has placed at the front, and reapplies that order
    /// whenever either the names or the fields are replaced.
    /// </summary>
    public class PinManager
    {
        /// <summary>
        /// The fields.
        /// </summary>
        private ObservableCollection<FieldVm> fields;

        /// <summary>
        /// The pinned fields.
        /// </summary>
        private List<string> pinnedFields;

        /// <summary>
        /// The internal event flag.
        /// </summary>
        private bool internalEvent;

        /// <summary>
        /// The pinned fields changed event.
        /// </summary>
        public event EventHandler PinnedFieldsChanged;

        /// <summary>
        /// Gets or sets the space separated names of the pinned fields.
        /// </summary>
        public string PinnedFieldNames
        {
            get
            {
                return this.pinnedFields != null ?
                    String.Join(" ", this.pinnedFields) : string.Empty;
            }

            set
            {
                if (value != null)
                {
                    // Split on single spaces keeps empty entries for doubled spaces; those match
                    // no field and are skipped during reordering.
                    this.pinnedFields = value.Split(' ').ToList();
                    this.ReorderFieldsFromPinnedFieldsOrder();
                }
                else if (this.pinnedFields != null)
                {
                    // Null clears the pins but leaves the current field order as it is.
                    this.pinnedFields.Clear();
                }
            }
        }

        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        internal ObservableCollection<FieldVm> Fields
        {
            get
            {
                return this.fields;
            }

            set
            {
                if (this.fields != null)
                {
                    // Detach from the old collection first so it cannot keep updating pins after
                    // being replaced.
                    this.fields.CollectionChanged -= this.Fields_OnCollectionChanged;
                }

                this.fields = value;

                if (this.fields == null)
                {
                    return;
                }

                // Reordering runs before subscribing, so the moves it makes are not read as user
                // moves.
                this.ReorderFieldsFromPinnedFieldsOrder();

                this.fields.CollectionChanged += this.Fields_OnCollectionChanged;
            }
        }

        /// <summary>
        /// Set the fields in the right order from the pinned fields order.
        /// </summary>
        private void ReorderFieldsFromPinnedFieldsOrder()
        {
            // only do this if we have all fields and there is something to do
            if (this.pinnedFields == null || this.fields == null)
            {
                return;
            }

            int index = 0;

            try
            {
                // Set while moving so the Move events raised here are ignored by the collection
                // handler.
                this.internalEvent = true;

                foreach (var fieldName in this.pinnedFields)
                {
                    // Names with no matching field are skipped without taking a slot, so pinned
                    // fields stay packed from index 0.
                    var field = this.fields.FirstOrDefault(f => f.Name == fieldName);
                    if (field == null)
                    {
                        continue;
                    }

                    var oldIndex = this.fields.IndexOf(field);

                    if (index != oldIndex)
                    {
                        this.fields.Move(oldIndex, index);
                    }

                    // Example: pins "b a" over fields a,b,c move b to 0 then a to 1, giving b,a,c.
                    index++;
                }
            }
            finally
            {
                this.internalEvent = false;
            }
        }

        private List<string> AddNewPinnedField(int newIndex)
        {
            var addedFieldName = this.fields[newIndex].Name;
            if (this.pinnedFields == null)
            {
                // With no pins yet, every field from the top down to the moved one becomes pinned
                // in its current order.
                return this.fields.Take(newIndex + 1).Select(vm => vm.Name).ToList();
            }

            {
                var pinIndex = this.pinnedFields.IndexOf(addedFieldName);
                // A field already pinned is taken out, then the moved field is inserted before the
                // first pinned field that now sits below it.
                if (pinIndex >= 0)
                {
                    this.pinnedFields.RemoveAt(pinIndex);
                }

                // The code bellow is to create a new pinned collection.
                // We need consider pinned and unpinned fieldways. Check if we moved both ways
                // to see what insert position to use.
                foreach (var field in this.pinnedFields.Join(
                    this.fields,
                    n => n,
                    vm => vm.Name,
                    (s, vm) => vm))
                {
                    if (newIndex < this.fields.IndexOf(field))
                    {
                        this.pinnedFields.Insert(this.pinnedFields.IndexOf(field.Name), addedFieldName);
                        break;
                    }
                }
            }

            // A new pin, or one moved below all other pins, goes to the end of the list.
            if (!this.pinnedFields.Contains(addedFieldName))
            {
                this.pinnedFields.Add(addedFieldName);
            }

            return this.pinnedFields;
        }

        /// <summary>
        /// This method is called when a CollectionChanged event is raised by the object.
        /// </summary>
        /// <param name="sender">The sender of the The CollectionChanged event message.</param>
        /// <param name="notifyCollectionChangedEventArgs">The NotifyCollectionChangedEventArgs of the fields
        /// CollectionChanged event message.</param>
        private void Fields_OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            if (this.internalEvent)
            {
                return;
            }

            // Only user moves change pins; adds, removes and resets leave them as they are.
            if (notifyCollectionChangedEventArgs.Action != NotifyCollectionChangedAction.Move)
            {
                return;
            }

            int newIndex = notifyCollectionChangedEventArgs.NewStartingIndex;
            this.pinnedFields = this.AddNewPinnedField(newIndex);
            if (this.PinnedFieldsChanged != null)
            {
                this.PinnedFieldsChanged(this, EventArgs.Empty);
            }
        }
    }
}
