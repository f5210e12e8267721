/*
 * Describes a binding whose target object is created for each element. CreateInstanceData returns
 * a BindTargetInstanceData, and CreateItem builds the object either through an IElementFactory or
 * by invoking the property type's parameterless constructor. Setting ElementFactory or
 * BindPredicate creates an instance of the given type and keeps it as the factory or as the inline
 * predicate, depending on which interface it implements. IsInline asks that predicate and falls
 * back to CanBeInline when none is set.
 */
using System;
using System.Reflection;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.MseClient.XmlParser;

namespace Selroto.Mse.MseClient.XmlBindings
{

    public class BindTarget : BindBaseInstanceData
    {
        public string SubPath {
            get { return base.SubPath;  }
            set { base.SubPath = value; }
        }

        public bool CanBeInline { get; set;}

        IBindPredicate<VdomParser> inlinePredicate;

        /// <summary>
        /// Write-only: reading throws InvalidOperationException. Both setters share
        /// InitialiseBuildCriteria, so either property accepts either kind of type.
        /// </summary>
        public Type ElementFactory {
            get { throw new InvalidOperationException (); }
            set { InitialiseBuildCriteria (value); }
        }

        public Type BindPredicate {
            get { throw new InvalidOperationException (); }
            set { InitialiseBuildCriteria (value); }
        }

        internal IElementFactory Factory {
            get;
            private set;
        }

        internal bool IsInline (VdomParser parser)
        {
            if (inlinePredicate == null) {
                return CanBeInline;
            }
            return inlinePredicate.SatisfiesPredicate (parser);
        }

        internal override BindBase CreateInstanceData (ElementDispatcher dispatcher)
        {
            return new BindTargetInstanceData (this, dispatcher);
        }

        internal object CreateItem (VdomParser parser)
        {
            if (Factory != null) {
                // The bookmark puts the parser back where it was after the factory has read from
                // it, so the caller continues from the same node.
                VdomParserBookmark bookmark = parser.SetBookmark ();
                object elem = Factory.CreateElement (parser);
                parser.GotoBookmark (bookmark);
                return elem;
            } else {
                return Property.PropertyType.InvokeMember (String.Empty, BindingFlags.CreateInstance, null, null, null);
            }
        }

        /// <summary>
        /// CreateInstance by full name needs a public parameterless constructor; an instance that
        /// implements neither interface is discarded.
        /// </summary>
        void InitialiseBuildCriteria (Type buildCriteria)
        {
            object factory = Assembly.GetAssembly (buildCriteria).CreateInstance (buildCriteria.FullName);
            if (factory is IElementFactory) {
                Factory = factory as IElementFactory;
            } else if (factory is IBindPredicate<VdomParser>) {
                inlinePredicate = factory as IBindPredicate<VdomParser>;
            }
        }
    }
}
