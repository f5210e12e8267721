using System;

namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// Specifies a source used when populating items in a choice.
    /// </summary>
    public sealed class CollectionSource
    {
        /// <summary>
        /// Creates a new <see cref="CollectionSource"/> instance.
        /// </summary>
        /// <param name="feedUri">An absolute URI to navigate to in order to get items in the choice.</param>
        /// <param name="mode">A mode giving more details about when and how to navigate, using the specified feed URI.</param>
        /// <param name="linkrel">When using <see cref="FeedSelectMode.Link"/> mode, this value specifies what feed links to navigate.</param>
        /// <param name="applySubfields">When set to true, apply subfields elements from the response to insert new scenes.
        /// It can be used in conjunction with <see cref="FeedSelectMode.Content"/> to get the child (subscene) elements
        /// from the responses.</param>
        /// <exception cref="ArgumentNullException"><paramref name="feedUri"/> is a null reference.</exception>
        /// <exception cref="ArgumentException">
        /// <para><paramref name="linkrel"/> is null or an empty string while <paramref name="mode"/> is set to <see cref="FeedSelectMode.Link"/>.</para>
        /// <para>-or-</para>
        /// <para><paramref name="applySubfields"/> is set to true while <paramref name="mode"/> is not
        /// set to <see cref="FeedSelectMode.Content"/></para>
        /// </exception>
        public CollectionSource(Uri feedUri, FeedSelectMode mode = FeedSelectMode.NotSpecified, string linkrel = null, bool applySubfields = false)
        {
            if (feedUri == null) { throw new ArgumentNullException("feedUri", "Creating a collection source must specify a feed URI."); }
            // LinkRel is stored only in Link mode. In any other mode a supplied link relation is
            // ignored and stays null.
            if (mode == FeedSelectMode.Link)
            {
                if (string.IsNullOrEmpty(linkrel))
                {
                    throw new ArgumentException("Link relation must be specified if the selection mode is 'link'.", "linkrel");
                }
                LinkRel = linkrel;
            }
            // Checked after the link check, so Link mode with applySubfields fails on whichever
            // rule it breaks first.
            if (applySubfields && mode != FeedSelectMode.Content)
            {
                throw new ArgumentException("ApplySubfields can only be set to true for Content mode.");
            }

            FeedUri = feedUri;
            Mode = mode;
            ApplySubfields = applySubfields;
        }

        /// <summary>
        /// Gets a value indicating whether to use subfields or not, when mode is content.
        /// </summary>
        public bool ApplySubfields { get; internal set; }

        /// <summary>
        /// Gets a URI to navigate to in order to get items in the choice.
        /// </summary>
        public Uri FeedUri { get; private set; }

        /// <summary>
        /// Gets a mode that gives more details about when and how to navigate to <see cref="FeedUri"/>.
        /// </summary>
        public FeedSelectMode Mode { get; private set; }

        /// <summary>
        /// When <see cref="Mode"/> is <see cref="FeedSelectMode.Link"/>, this gives the link relation to navigate.
        /// </summary>
        public string LinkRel { get; private set; }

        public override string ToString()
        {
            // Shows only the URI. Mode and link relation are left out of the text.
            return "Feed URI: " + FeedUri;
        }
    }
}
