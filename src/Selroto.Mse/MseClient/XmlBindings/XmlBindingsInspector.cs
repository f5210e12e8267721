namespace Selroto.Mse.MseClient.XmlBindings
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using Selroto.Mse.MseClient.ListenerTree;
    using Selroto.Utilities.Logging;

    /// <summary>
    /// Inspects an item for binding attributes and builds the bindings tree.
    /// </summary>
    internal class XmlBindingsInspector
    {
        /// <summary>
        /// Each node takes the next bit of a 32-bit mask, so more than 32 nodes would overflow the
        /// shift.
        /// </summary>
        private int nodeCount;

        /// <summary>
        ///   Initializes a new instance of the <see cref="XmlBindingsInspector" /> class.
        /// </summary>
        /// <param name="receiver">The receiver.</param>
        internal XmlBindingsInspector(object receiver) : this(receiver, false)
        {
        }

        #region variables

        private readonly BindingsNode bindingsRoot = new BindingsNode();

        // Maps PropertyName to BindingAttribute
        private readonly Dictionary<string, BindBase> propertyMap = new Dictionary<string, BindBase>();

        #endregion variables

        #region methods

        /// <summary>
        ///   Initializes a new instance of the <see cref="XmlBindingsInspector" /> class.
        /// </summary>
        /// <param name="receiver">The receiver.</param>
        /// <param name="suppressAsserts">if set to <c>true</c> [suppress asserts].</param>
        internal XmlBindingsInspector(object receiver, bool suppressAsserts)
        {
            foreach (var property in receiver.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
            {
                // Only the first binding attribute on a property is used.
                var attributes = property.GetCustomAttributes(typeof(BindBase), false);
                int attrCount = attributes.Length;
                if (attrCount == 0)
                    continue;

                var attr = attributes[0];
                var getter = property.GetGetMethod(true);
                var setter = property.GetSetMethod(true);
                // Properties whose getter and setter are both private are ignored.
                if ((getter != null && !getter.IsPrivate) || (setter != null && !setter.IsPrivate))
                {
                    BindBase propbind = (BindBase)attr;
                    // Throws if two bound properties share a name, as an override hidden through
                    // FlattenHierarchy could.
                    this.propertyMap.Add(property.Name, propbind);
                    var p = this.bindingsRoot.CreateChild(propbind.SubPath);
                    if (attr is BindBaseInstanceData)
                    {
                        //this code is used when a binding wants to store other stuff in a list bound to the element
                        (attr as BindBaseInstanceData).InstanceNumber = this.BindingInstanceDataCount++;
                    }

                    p.AddBinding(propbind, property);
                }
            }

            this.SetNodeMasks(this.bindingsRoot);
        }

        #endregion methods

        #region properties

        /// <summary>Gets the bindings root.</summary>
        /// <value>The bindings root.</value>
        internal BindingsNode BindingsRoot
        {
            get
            {
                return this.bindingsRoot;
            }
        }

        /// <summary>Count used to keep track of instance datas in different bindable objects (optimization code)</summary>
        /// <value>The count.</value>
        internal int BindingInstanceDataCount { get; private set; }

        /// <summary>Gets the property map.</summary>
        /// <value>The property map.</value>
        internal Dictionary<string, BindBase> PropertyMap
        {
            get
            {
                return this.propertyMap;
            }
        }

        /// <summary>
        /// Depth first; example: a root with children a and b gets masks 1, 2 and 4.
        /// </summary>
        private void SetNodeMasks(BindingsNode node)
        {
            // we can have 32 unique node addresses in total..
            node.NodeMask = (UInt32)(1 << (this.nodeCount++));
            if (node.ChildrenBinding != null)
            {
                // Collects the bits of the nodes that carry a children binding.
                this.ChildrenMask |= node.NodeMask;
            }

            if (node.Children != null)
            {
                foreach (var childNode in node.Children.Values)
                {
                    this.SetNodeMasks(childNode);
                }
            }
        }

        internal uint ChildrenMask { get; private set; }

        #endregion properties
    }
}
