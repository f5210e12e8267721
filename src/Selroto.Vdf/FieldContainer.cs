using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Selroto.Vdf
{
    /// <summary>
    /// The child fields of a <see cref="FieldComposite"/>. Adding a field makes the owner its
    /// parent; removing it detaches it again. Fields added by callers must be detached and have a
    /// name not yet in use; code that builds fields itself raises <see cref="CheckOverrideSemaphore"/>
    /// to skip those checks.
    /// </summary>
    internal class FieldContainer : Collection<Field>
    {
        private readonly FieldComposite owner;

        public FieldContainer(FieldComposite owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// While above zero, added fields are not checked for a parent or a duplicate name.
        /// </summary>
        public int CheckOverrideSemaphore { get; set; }

        /// <summary>
        /// Finds the first child field with the given name.
        /// </summary>
        public bool TryGetField(string name, out Field field)
        {
            foreach (var candidate in this)
            {
                if (candidate.Name == name)
                {
                    field = candidate;
                    return true;
                }
            }
            field = null;
            return false;
        }

        protected override void InsertItem(int index, Field item)
        {
            Check(item);
            base.InsertItem(index, item);
            item.Parent = owner;
        }

        protected override void SetItem(int index, Field item)
        {
            var old = this[index];
            if (!ReferenceEquals(old, item))
            {
                Check(item);
                old.Parent = null;
            }
            base.SetItem(index, item);
            item.Parent = owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var field in this)
            {
                field.Parent = null;
            }
            base.ClearItems();
        }

        private void Check(Field item)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (CheckOverrideSemaphore > 0) return;
            if (item.Parent != null)
                throw new InvalidOperationException("The field '" + item.Name + "' already belongs to another field or payload.");
            Field existing;
            if (TryGetField(item.Name, out existing))
                throw new ArgumentException("A field named '" + item.Name + "' already exists here.", "item");
        }
    }
}
