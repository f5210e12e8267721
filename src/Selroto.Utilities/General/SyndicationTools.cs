using System.ServiceModel.Syndication;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Selroto.Utilities.General
{
    public class SyndicationTools
    {
        /// <summary>
        /// Finds a link for a relationship type. 
        /// This method does a case insensitive search but it trims and does not case insensitive search within trimmed value.
        /// </summary>
        /// <param name="links">the collection on links</param>
        /// <param name="relation">the relation type to find</param>
        /// <returns>the link or null if one can't find it</returns>
        [System.Obsolete("This implementation is wrong and should not be used. First it throws NullException if one of the links doesn't have a RelationshipType. Second it does a case-insensitive match, while the atom specification requires a case-sensitive match on rel attribute values." +
                         "Third it doesn't let you know if there are more than one link that matches (e.g. if the relation is the same, but type differs).")]
        public static SyndicationLink GetLinkForRelationship(ICollection<SyndicationLink> links, string relation)
        {
            // relation must not be null.
            var relationLower = relation.Trim().ToLowerInvariant();
            return links.FirstOrDefault(link => link.RelationshipType.Trim().ToLowerInvariant() == relationLower);
        }	  
        
        /// <summary>
        /// Convert <see cref="SyndicationContent"/> to a string.
        /// </summary>
        public static string ContentToString(SyndicationContent content)
        {
            var textSyndicationContent = content as TextSyndicationContent;
            if (textSyndicationContent != null)
            {
                return textSyndicationContent.Text;
            }

            var urlSyndicationContent = content as UrlSyndicationContent;
            if (urlSyndicationContent != null)
            {
                return urlSyndicationContent.Url.ToString();
            }

            var xmlSyndicationContent = content as XmlSyndicationContent;
            if (xmlSyndicationContent != null)
            {
                // Returns the content as XML text rather than as an object.
                return System.Xml.Linq.XElement.Load(xmlSyndicationContent.GetReaderAtContent()).ToString();
            }

            // Content of any other kind, and a null content, gives null.
            return null;
        }
    }
}
