namespace Selroto.Mse.MseClient.XmlBindings
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Selroto.Mse.MseClient.ListenerTree;
    using Selroto.Mse.MseClient.XmlParser;
    using Selroto.Utilities.General;

    /// <summary>
    /// One node of the bindings tree built from the sub-paths of a type's binding attributes. The
    /// nameless root stands for the bound element itself; each child stands for one named sub-element.
    /// </summary>
    internal class BindingsNode
    {
        #region variables

        private readonly List<BindBase> bindings = new List<BindBase>();

        #endregion variables

        #region properties

        /// <summary>Gets the element name of the node; null for the root.</summary>
        internal string Name { get; private set; }

        /// <summary>Gets the parent node; null for the root.</summary>
        internal BindingsNode Parent { get; private set; }

        /// <summary>Gets the child nodes by name; null while the node has none.</summary>
        internal Dictionary<string, BindingsNode> Children { get; private set; }

        /// <summary>Gets the bindings declared on this node.</summary>
        internal IEnumerable<BindBase> Bindings
        {
            get
            {
                return this.bindings;
            }
        }

        /// <summary>Gets or sets the bit of this node in the dispatcher's existence mask.</summary>
        internal uint NodeMask { get; set; }

        /// <summary>Gets the number of child nodes.</summary>
        internal int ChildCount
        {
            get
            {
                return this.Children == null ? 0 : this.Children.Count;
            }
        }

        /// <summary>Gets the children binding of this node, if any.</summary>
        internal BindChildren ChildrenBinding { get; private set; }

        /// <summary>Gets the target binding of this node, if any.</summary>
        internal BindTarget TargetBinding { get; private set; }

        #endregion properties

        #region methods

        /// <summary>
        /// Returns the node at the sub-path, creating the missing levels. An empty sub-path gives this node.
        /// </summary>
        internal BindingsNode CreateChild(string subPath)
        {
            var node = this;
            foreach (var name in (subPath ?? string.Empty).GetPathElements())
            {
                BindingsNode child;
                if (!node.TryGetChild(name, out child))
                {
                    child = new BindingsNode { Name = name, Parent = node };
                    if (node.Children == null)
                    {
                        node.Children = new Dictionary<string, BindingsNode>();
                    }

                    node.Children.Add(name, child);
                }

                node = child;
            }

            return node;
        }

        /// <summary>
        /// Attaches the binding of the given property to this node.
        /// </summary>
        internal void AddBinding(BindBase binding, PropertyInfo property)
        {
            binding.Property = property;
            this.bindings.Add(binding);
            if (binding is BindChildren)
            {
                this.ChildrenBinding = (BindChildren)binding;
            }
            else if (binding is BindTarget)
            {
                this.TargetBinding = (BindTarget)binding;
            }
        }

        internal bool TryGetChild(string name, out BindingsNode node)
        {
            node = null;
            return this.Children != null && name != null && this.Children.TryGetValue(name, out node);
        }

        /// <summary>
        /// Returns the node at the sub-path, or null when a level is not bound.
        /// </summary>
        internal BindingsNode GetChild(string subPath)
        {
            var node = this;
            foreach (var name in (subPath ?? string.Empty).GetPathElements())
            {
                if (!node.TryGetChild(name, out node))
                {
                    return null;
                }
            }

            return node;
        }

        /// <summary>
        /// Returns the binding to work with for the dispatcher: the binding itself, or for a binding with
        /// instance data the dispatcher's own instance, created on first use.
        /// </summary>
        internal BindBase GetBinding(BindBase binding, ElementDispatcher dispatcher)
        {
            var instanceBinding = binding as BindBaseInstanceData;
            if (instanceBinding == null)
            {
                return binding;
            }

            var instanceData = dispatcher.BindingInstanceData;
            if (instanceData == null)
            {
                return null;
            }

            return instanceData[instanceBinding.InstanceNumber] ?? (instanceData[instanceBinding.InstanceNumber] = instanceBinding.CreateInstanceData(dispatcher));
        }

        internal BindTargetInstanceData GetTargetBinding(ElementDispatcher dispatcher)
        {
            return this.TargetBinding == null ? null : this.GetBinding(this.TargetBinding, dispatcher) as BindTargetInstanceData;
        }

        internal BindChildrenInstanceData GetChildrenBinding(ElementDispatcher dispatcher)
        {
            return this.ChildrenBinding == null ? null : this.GetBinding(this.ChildrenBinding, dispatcher) as BindChildrenInstanceData;
        }

        /// <summary>
        /// Returns the inner XML binding of this node, if any.
        /// </summary>
        internal BindInnerXml GetSubTreeBinding()
        {
            foreach (var binding in this.bindings)
            {
                if (binding is BindInnerXml)
                {
                    return (BindInnerXml)binding;
                }
            }

            return null;
        }

        /// <summary>
        /// Applies an attribute change of this node's element: to the attribute bound by that name, to the
        /// attributes dictionary, to the name binding for "name", and to a target.
        /// </summary>
        internal void SetAttribute(string name, string value, object receiver, ElementDispatcher dispatcher)
        {
            foreach (var binding in this.bindings)
            {
                if (binding is BindAttribute && ((BindAttribute)binding).AttributeName.Equals(name))
                {
                    binding.SetValue(value, receiver);
                }
                else if (binding is BindName && name.Equals("name"))
                {
                    binding.SetValue(value, receiver);
                }
                else if (binding is BindAttributes)
                {
                    ((BindAttributesInstanceData)this.GetBinding(binding, dispatcher)).SetAttribute(name, value, receiver);
                }
                else if (binding is BindTarget)
                {
                    this.GetTargetBinding(dispatcher).HandleSetAttribute(name, value);
                }
            }
        }

        /// <summary>
        /// Applies a text change of this node's element to the text binding and to a target.
        /// </summary>
        internal void SetTextValue(string value, object receiver, ElementDispatcher dispatcher)
        {
            foreach (var binding in this.bindings)
            {
                if (binding is BindText)
                {
                    binding.SetValue(value, receiver);
                }
                else if (binding is BindTarget)
                {
                    this.GetTargetBinding(dispatcher).HandleSetText(value);
                }
            }
        }

        /// <summary>
        /// Fills every binding of this node from the element the parser is on. The children binding comes
        /// last, since the other bindings may set up the collection it fills (a tag, for example). The parser
        /// is put back on the element after each binding, as children bindings read on into its children.
        /// </summary>
        internal void FillBindings(VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            this.Fill(xmlParser, dispatcher, false);
        }

        /// <summary>
        /// As FillBindings, for an element that was filled before.
        /// </summary>
        internal void ReFillBindings(VdomParser xmlParser, ElementDispatcher dispatcher)
        {
            this.Fill(xmlParser, dispatcher, true);
        }

        /// <summary>
        /// Creates the dispatcher's instance data of this node's bindings, and binds what a local receiver
        /// already holds: the items of its children collections and an inline target.
        /// </summary>
        internal void ConnectBindings(BindBase[] instanceData, ElementDispatcher dispatcher)
        {
            foreach (var binding in this.bindings)
            {
                var instanceBinding = binding as BindBaseInstanceData;
                if (instanceBinding == null || instanceData == null)
                {
                    continue;
                }

                var data = instanceData[instanceBinding.InstanceNumber] ?? (instanceData[instanceBinding.InstanceNumber] = instanceBinding.CreateInstanceData(dispatcher));
                if (data is BindChildrenInstanceData)
                {
                    ((BindChildrenInstanceData)data).ConnectToChildren();
                }
                else if (data is BindTargetInstanceData)
                {
                    ((BindTargetInstanceData)data).SetNewTarget();
                }
            }
        }

        /// <summary>
        /// Resets the values bound to this node after its element was removed.
        /// </summary>
        internal void Clear(ElementDispatcher dispatcher)
        {
            foreach (var binding in this.bindings)
            {
                if (binding is BindAttribute || binding is BindText || binding is BindInnerXml || binding is BindExists)
                {
                    binding.SetValue(string.Empty, dispatcher.Receiver);
                    continue;
                }

                var instanceBinding = binding as BindBaseInstanceData;
                var instanceData = dispatcher.BindingInstanceData;
                if (instanceBinding == null || instanceData == null)
                {
                    continue;
                }

                var data = instanceData[instanceBinding.InstanceNumber];
                if (data is BindAttributesInstanceData)
                {
                    ((BindAttributesInstanceData)data).Clear();
                }
                else if (data is BindTargetInstanceData)
                {
                    ((BindTargetInstanceData)data).Clear();
                }
                else if (data is BindChildrenInstanceData)
                {
                    ((BindChildrenInstanceData)data).ClearCollection();
                }
            }
        }

        private void Fill(VdomParser xmlParser, ElementDispatcher dispatcher, bool refill)
        {
            foreach (var binding in this.bindings.Where(b => b != this.ChildrenBinding).Concat(this.bindings.Where(b => b == this.ChildrenBinding)))
            {
                var target = this.GetBinding(binding, dispatcher);
                if (target == null)
                {
                    continue;
                }

                var bookmark = xmlParser.SetBookmark();
                if (refill)
                {
                    target.ReFillData(xmlParser, dispatcher);
                }
                else
                {
                    target.FillData(xmlParser, dispatcher);
                }

                xmlParser.GotoBookmark(bookmark);
            }
        }

        #endregion methods
    }
}
