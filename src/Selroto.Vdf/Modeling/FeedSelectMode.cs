using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// List of possible ways to select one entry in a FeedHandle.
    /// </summary>
    public enum FeedSelectMode
    {
        /// <summary>
        /// Do not select anything.
        /// </summary>
        NotSpecified = 0,

        /// <summary>
        /// Selects the feed's first creator's email address.
        /// </summary>
        AuthorEmail,

        /// <summary>
        /// Selects the feed's first creator's name.
        /// </summary>
        AuthorName,

        /// <summary>
        /// Selects the feed's first creator's URI.
        /// </summary>
        AuthorUri,

        /// <summary>
        /// Selects the feed's content.
        /// </summary>
        Content,

        /// <summary>
        /// Selects the feed's entry, represented by an Atom link element.
        /// </summary>
        Entry,

        /// <summary>
        /// Selects the feed's link defined by its rel value.
        /// </summary>
        Link,

        /// <summary>
        /// Selects the feed's locator, typically an URL.
        /// </summary>
        Locator,

        /// <summary>
        /// Selects the feed's published date.
        /// </summary>
        Published,

        /// <summary>
        /// Selects the feed's thumbnail URL.
        /// </summary>
        Thumbnail,

        /// <summary>
        /// Selects the feed's summary.
        /// </summary>
        Summary,

        /// <summary>
        /// Selects the feed's title.
        /// </summary>
        Title,

        /// <summary>
        /// Selects the feed's updated date.
        /// </summary>
        Updated
    }
}
