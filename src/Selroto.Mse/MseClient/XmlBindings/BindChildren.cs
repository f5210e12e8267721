using System.Linq;
using Selroto.Mse.MseClient.XmlBindings.KeyConverters;
using Selroto.Utilities.General;

namespace Selroto.Mse.MseClient.XmlBindings
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    using Selroto.Collections.Trees;
    using Selroto.Mse.MseClient.ListenerTree;
    using Selroto.Mse.MseClient.Protocol.Commands;
    using Selroto.Mse.MseClient.XmlParser;

    /// <summary>
    /// Represents an attribute of the "children" data binding. This binding populates the handled class
    /// with the light-VDom children it holds. Inherited from the abstract BindBase class.
    /// </summary>
    public class BindChildren : BindBaseInstanceData
    {
        #region Private Fields

        /// <summary>
        /// User's type of handled collection.
        /// </summary>
        private Type collectionType;

        /// <summary>
        /// Type of the item which the collection hosts.
        /// </summary>
        private Type itemType;

        /// <summary>
        /// Element factory which is supposed to create new element for the collection when
        /// new children item inserted.
        /// </summary>
        private IElementFactory factory;

        /// <summary>
        /// Converter which is supposed to convert the MSE item's name to non standard key.
        /// </summary>
        private IKeyConverter converter;

        /// <summary>
        /// This predicate is used to construct new item to add to the collection in cases
        /// when it needs depend not only on items node type (when the children.factory refers
        /// all dirrefent node types).
        /// </summary>
        private IBindPredicate<VdomParser> predicate;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the factory type name which is supposed to create new item instance.
        /// This factory works like 'type->instance-of-type' creator.
        /// </summary>
        public Type ElementFactory
        {
            get
            {
                // These setter-only properties are meant to be set in attribute syntax. Reading
                // one always throws.
                throw new InvalidOperationException();
            }

            set
            {
                // The declared type is instantiated at once, and InitialiseBuildCriteria decides
                // whether it becomes the factory, the predicate or the key converter.
                this.InitialiseBuildCriteria(value);
            }
        }

        /// <summary>
        /// Gets or sets the sub-path under the item: [subPath] in the [path[subPath]]/[path[subPath]/meta]
        /// </summary>
        new public string SubPath
        {
            get
            {
                return base.SubPath;
            }

            set
            {
                base.SubPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the type implementing <see cref="IBindPredicate&lt;xmlParser&gt;" /> interface which is
        /// supposed to control creating elements for the collection. It's used as "paramatrised" IsSatisfied(xmlParser)
        /// predicate to create type specific items for the collection when items nodes are of different types.
        /// </summary>
        public Type BindPredicate
        {
            get
            {
                throw new InvalidOperationException();
            }

            set
            {
                this.InitialiseBuildCriteria(value);
            }
        }
        
        public Type KeyConverter
        {
            get
            {
                throw new InvalidOperationException();
            }

            set
            {
                this.InitialiseBuildCriteria(value);
            }
        }

        #endregion

        #region Internal Properties

        internal IKeyConverter Converter
        {
            get
            {
                // If no key converter is declared, a DefaultConverter is created on first use and
                // kept.
                return this.converter ?? (this.converter = new DefaultConverter());
            }

            private set
            {
                this.converter = value;
            }
        }

        /// <summary>
        /// User's object property associated with the children binding.
        /// </summary>
        internal override PropertyInfo Property
        {
            get
            {
                return base.Property;
            }

            set
            {
                // The base setter resolves the transformer first. The collection and item types
                // below are then derived from the same property.
                base.Property = value;

                // initializing type of the collection (IList or IDictionary etc.)
                this.collectionType = value.PropertyType;

                if (this.collectionType.IsGenericType)
                {
                    Type[] arg = this.collectionType.GetGenericArguments();

                    // check whether the property type implements an IList interface
                    if (this.collectionType.GetInterface("IList") != null)
                    {
                        this.itemType = arg[0];
                    }
                    else if (this.collectionType.GetInterface("IDictionary") != null)
                    {
                        // A dictionary with fewer than two generic arguments leaves itemType null,
                        // so CreateItem can only build items through a factory.
                        if (arg.Length > 1)
                        {
                            this.itemType = arg[1];
                        }
                    }
                }
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Creates the children binding instance object.
        /// This method always creates new instance of children binding instance data.
        /// </summary>
        /// <param name="dispatcher">A dispatcher of the object the callback will be called for.</param>
        /// <returns>Returns new instance of children binding instance data.</returns>
        internal override BindBase CreateInstanceData(ElementDispatcher dispatcher)
        {
            // The list check comes first, so a type that implements both interfaces is handled as
            // a list. Collections that are neither return null.
            if (this.collectionType.GetInterface("IList") != null)
            {
                if (this.itemType == typeof(string))
                {
                    return new BindChildrenInstanceDataListString(this, dispatcher);
                }

                return new BindChildrenInstanceDataList(this, dispatcher);
            }

            if (this.collectionType.GetInterface("IDictionary") != null)
            {
                if (this.itemType == typeof(string))
                {
                    return new BindChildrenInstanceDataDictionaryString(this, dispatcher);
                }

                return new BindChildrenInstanceDataDictionary(this, dispatcher);
            }
            
            return null;
        }

        /// <summary>
        /// Not supported for the bind children.
        /// </summary>
        /// <param name="value">Not used for "children" binding.</param>
        /// <param name="receiver">Not used for "children" binding.</param>
        internal override void SetValue(string value, object receiver)
        {
            // The SetValue assignes the trasformed value of the data to the property of the user's object.
            // Read-only children collection doesn't support it
        }

        /// <summary>
        /// Check the predicate of the binding (if any).
        /// </summary>
        /// <param name="parser">Xml Parser of an arbitrary item in the bound collection.</param>
        /// <returns>True if there is no predicate or if the given collection items satisfy the predicate, false otherwise.</returns>
        internal bool SatisfiesPredicate(VdomParser parser)
        {
            // A missing predicate accepts every node.
            return this.predicate == null || this.predicate.SatisfiesPredicate(parser);
        }

        /// <summary>
        /// Creates new item for the collection.
        /// </summary>
        /// <param name="xmlParser">Parser to resolve item instance with when the factory specified.</param>
        /// <returns>The new item instance, null if predicate has been specified a and failed on the given xmlParser, or if the item type (collection type variable) can not be constructed.</returns>
        internal object CreateItem(VdomParser xmlParser)
        {
            if (this.SatisfiesPredicate(xmlParser))
            {
                // the binding is not type-specified when both item type and factory is null
                if (this.factory != null)
                {
                    // A declared factory overrides itemType. Its result, including null, is
                    // returned as is.
                    return this.factory.CreateElement(xmlParser);
                }

#pragma warning disable 618
                if (this.itemType != null)
                {
                    // Default-constructs itemType through reflection. A type without a public
                    // parameterless constructor throws here.
                    return this.itemType.InvokeMember(string.Empty, BindingFlags.CreateInstance, null, null, null);
                }
#pragma warning restore 618
            }

            return null;
        }

        /// <summary>
        /// Gets whether the given item is the instance of the collections item type.
        /// </summary>
        /// <param name="item">Item to attempt compare the collection item type with.</param>
        /// <param name="parser">Parser instance the new item would be constructed from.</param>
        /// <param name="newItem">The new item created whendone (the factory presented and the type does not match the item's type).</param>
        /// <returns>True if the item can be reused, false if the new item instance created.</returns>
        internal bool TryReuseItem(object item, VdomParser parser, out object newItem)
        {
            // When the node fails the predicate, nothing is reused or created and newItem is null.
            // Callers treat this as "drop the item".
            if (!this.SatisfiesPredicate(parser))
            {
                newItem = null;
                return false;
            }

            var bindAware = item as IDispatcherAware;
            // Items that do not implement IDispatcherAware can always be reused. Items that do can
            // refuse through IsReuseAllowed.
            var bReuseAllowed = bindAware == null || bindAware.IsReuseAllowed();

            if (this.factory != null)
            {
                if (this.factory is IElementFactoryEx)
                {
                    // Get the type from the parser only
                    Type t = (this.factory as IElementFactoryEx).GetElementType(parser);
                    // A null type means the factory cannot handle this node. No replacement is
                    // produced.
                    if (t == null)
                    {
                        newItem = null;
                        return false;
                    }

                    if (bReuseAllowed && t == item.GetType())
                    {
                        newItem = null;
                        return true;
                    }

                    newItem = this.CreateItem(parser);
                    return false;
                }
                
                // A plain factory must build a candidate just to compare types. When reuse
                // succeeds, that candidate is still returned through newItem.
                newItem = this.factory.CreateElement(parser);
                if (newItem == null)
                {
                    return false;
                }

                if (bReuseAllowed && newItem.GetType() == item.GetType())
                {
                    return true;
                }

                else
                {
                    return false;
                }
            }

            if (bReuseAllowed && this.itemType != null && item.GetType() == this.itemType)
            {
                newItem = null;
                return true;
            }

            // Without a factory a fresh itemType instance is created when reuse fails, or null when
            // itemType is null.
            newItem = itemType != null ? itemType.InvokeMember(string.Empty, BindingFlags.CreateInstance, null, null, null) : null;

            return false;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Checks whether the given type of children bind object implements known interfaces (IElementFactory, IBindPredicate and IKeyConverter)
        /// if so (conditions are TRUE) - initializes the internal Factory, Predicate or Converter object.
        /// </summary>
        /// <param name="buildCriteria">One of three accepted type (IElementFactory, IBindPredicate or IKeyConverter). Checks
        /// explicitly, other types are ignored.</param>
        private void InitialiseBuildCriteria(Type buildCriteria)
        {
            // The type is instantiated by full name from its own assembly and needs a public
            // parameterless constructor. A type matching none of the three interfaces is created
            // and then discarded.
            Assembly assembly = Assembly.GetAssembly(buildCriteria);
            var element = assembly.CreateInstance(buildCriteria.FullName);

            // The checks run in order and stop at the first match, so a type that implements
            // several interfaces fills only the first matching role.
            if (element is IElementFactory)
            {
                this.factory = element as IElementFactory;
                return;
            }

            var bindPredicate = element as IBindPredicate<VdomParser>;
            if (bindPredicate != null)
            {
                this.predicate = bindPredicate;
                return;
            }

            if (element is IKeyConverter)
            {
                this.Converter = element as IKeyConverter;
            }
        }
        #endregion
    }
}
