/*
 * Returns the Uri of the first link whose relationship type is exactly "self". It returns null
 * when the item is null or has no such link.
 */
using System;
using System.Linq;
using System.ServiceModel.Syndication;

namespace Selroto.Web.SyndicationService
{
    public static class SyndicationItemExtension
    {
        public static Uri GetSelfLink(this SyndicationItem item)
        {
            if (item != null)
            {
                var selfLink = item.Links
                    .Where(link => link.RelationshipType == "self")
                    .FirstOrDefault();

                if (selfLink != null)
                {
                    return selfLink.Uri;
                }
            }
            return null;
        }
    }
}
