/*
 * Holds one feed entry bound to XML attributes: a URI, a selection mode converted by an enum
 * transformer, and a link relation. Each setter hands its backing field and the property's name to
 * the base class Set method. Copy returns a shallow clone.
 */
using System;
using Selroto.Vdf.Modeling;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.Transformers;

using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Config.Model
{
    public class FeedModel : VdomNodeBase
    {

        /// <summary>
        /// The strings start empty rather than null, so reading an unbound feed gives "" for the
        /// URI and link relation.
        /// </summary>
        private String uriString = String.Empty;
        [Bind("uri")]
        public String UriString
        {
            get { return uriString; }
            set { Set(ref uriString, value, "UriString"); }
        }

        private FeedSelectMode feedSelectMode;
        [Bind("mode", Transformer = typeof(EnumTransformer))]
        public FeedSelectMode FeedSelectMode
        {
            get { return feedSelectMode; }
            set { Set(ref feedSelectMode, value, "FeedSelectMode"); }
        }

        private String linkRel = String.Empty;
        [Bind("linkrel")]
        public String LinkRel
        {
            get { return linkRel; }
            set { Set(ref linkRel, value, "LinkRel"); }
        }

        /// <summary>
        /// MemberwiseClone copies every field, inherited ones included, without running a
        /// constructor, so reference fields end up shared with the source.
        /// </summary>
        public FeedModel Copy()
        {
            return (FeedModel)MemberwiseClone();
        }
    }
}
