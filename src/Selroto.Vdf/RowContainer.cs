using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Selroto.Vdf
{
    /// <summary>
    /// The rows of a <see cref="ListField"/>. An added row gets the list as its parent and, when
    /// the list is bound, is bound to the row model of the list's definition.
    /// </summary>
    internal class RowContainer : Collection<Payload>
    {
        private readonly ListField owner;

        public RowContainer(ListField owner, IEnumerable<Payload> rows)
        {
            this.owner = owner;
            if (rows != null)
            {
                foreach (var row in rows)
                {
                    Add(row);
                }
            }
        }

        /// <summary>
        /// While above zero, added rows are not checked for a parent.
        /// </summary>
        public int CheckOverrideSemaphore { get; set; }

        protected override void InsertItem(int index, Payload item)
        {
            Attach(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Payload item)
        {
            var old = this[index];
            if (!ReferenceEquals(old, item))
            {
                Attach(item);
                old.Parent = null;
            }
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var row in this)
            {
                row.Parent = null;
            }
            base.ClearItems();
        }

        private void Attach(Payload row)
        {
            if (row == null) throw new ArgumentNullException("item");
            if (CheckOverrideSemaphore == 0 && row.Parent != null)
                throw new InvalidOperationException("The row already belongs to another list field.");
            row.Parent = owner;

            if (owner.Definition == null) return;
            var rowModel = owner.Definition.TypeDef.RowModel;
            if (row.Model != rowModel)
            {
                row.RemoveModelInternal();
                row.BindInternal(rowModel);
            }
        }
    }
}
