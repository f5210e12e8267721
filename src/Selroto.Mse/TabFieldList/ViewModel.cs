/*
 * Builds a display tree of nodes over a VDF payload. Assigning the root's Payload rebuilds its
 * children from the payload's fields. Setting a node's Model recursively adds one child per
 * sub-field, plus one per row for list fields. Nodes without a field, such as row nodes, show a
 * stored name instead.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Mse.Handler.Model;
using Selroto.Mse.Vdf;
using Selroto.Vdf;

namespace Selroto.Mse.TabFieldList
{
    public class ViewModel : ViewModelNode
    {
        public ViewModel()
        {
            // Gives the root a payload, and so a built tree, from construction.
            Payload = new Payload();
        }

        public ITreeNode Root
        {
            get { return this; }
        }

        private Payload payload;
        public Payload Payload
        {
            get { return payload; }
            set
            {
                // Children are removed and a Reset raised before the new payload is stored, so
                // bound views drop the old tree even when null is assigned.
                ChildViewModels.Clear();
                FireCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                this.payload = value;
                if (payload != null)
                {
                    AddChildren(payload.Fields);
                }
            }
        }
    }

    public class ViewModelNode : DefaultTreeNode
    {
        /// <summary>
        /// Children is backed by an ObservableCollection of nodes, which is what lets
        /// ChildViewModels cast it.
        /// </summary>
        public ViewModelNode() : base(new ObservableCollection<ViewModelNode>())
        {
        }

        private string name;
        private Field field = null;

        public Field Model
        {
            get { return field; }
            set
            {
                // Rebuilds from scratch; assigning null leaves the node childless.
                Children.Clear();
                field = value;
                if (field == null)
                {
                    return;
                }
                // Each child assigns its own Model, so this recurses down the whole field tree.
                AddChildren(field.Fields);
                ListField listField = field as ListField;
                if (listField == null)
                {
                    return;
                }
                // Row nodes come after the field's own sub-field children; e.g. two rows add "#0"
                // and "#1", each holding that row's fields.
                for (int i = 0; i < listField.Rows.Count; i++)
                {
                    ViewModelNode node = new ViewModelNode();
                    node.Name = "#" + i;
                    AddChild(node);
                    node.AddChildren(listField.Rows[i].Fields);
                }
            }
        }

        public ObservableCollection<ViewModelNode> ChildViewModels
        {
            get { return Children as ObservableCollection<ViewModelNode>; }
        }

        public string Name
        {
            get
            {
                // The stored name is used only when no field is set.
                return field != null
                           ? field.Name
                           : name;
            }
            set
            {
                name = value;
            }
        }

        public string Value
        {
            get
            {
                // Only scalar fields carry a value; every other node shows null.
                var scalarField = field as ScalarField;
                if (scalarField == null)
                {
                    return null;
                }
                return scalarField.Value;
            }
        }

        public string Custom { get; set; }

        public void AddChildren(System.Collections.Generic.IEnumerable<Field> subFields)
        {
            foreach (Field subField in subFields)
            {
                AddChild(new ViewModelNode {Model = subField});
            }
        }
    }
}
