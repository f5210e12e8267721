using System.Collections.Generic;
using Selroto.Vdf.Exceptions;

namespace Selroto.Vdf.Networking {
    /// <summary>
    /// Implements extension methods when updating payload field instances with values
    /// from a an Atom/SyndicationItem and if the field is linked also over the Internet.
    /// </summary>
    public static class PayloadUpdater {
        /// <summary>
        /// Updates the values of all linked fields in the payload.
        /// The payload will be updated with values from each fields
        /// Origin (i.e. the original feed item).  Any failures are added to
        /// the supplied failures container. Empty or null containers are ignored.
        /// Failures are not added when a field definition does not specify feed items
        /// to be used when updating a field value.  Therefore no expectation of an update
        /// value will result in a failure being added.
        /// </summary>
        /// <param name="payload">The payload whose field values will be updated.</param>
        /// <param name="failures">The failures will be added to this IDictionary.</param>
        /// <exception cref="FeedExtractorException">When a field definition specifies feed items to be used when updating values but this fails.</exception>
        public static void UpdateAllLinkedFields(this Payload payload, IDictionary<string, string> failures = null) {
            // Only top-level fields are updated from their origins. UpdateWithValuesFromOrigin
            // catches everything except a null field, so failures are recorded and never stop the
            // loop. A null payload throws.
            foreach (Field field in payload.Fields) {
                field.UpdateWithValuesFromOrigin(failures);
            }
        }
    }
}
