using System;
using System.IO;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using Selroto.Vdf.Exceptions;
using Selroto.Vdf.Modeling;

namespace Selroto.Vdf.Networking {
    /// <summary>
    /// The FeedItemValueExtractor can extract values (strings) from a SyndicationItem/Atom entry
    /// given a field definition and a corresponding FeedSelectMode which is a member of the
    /// field definition type definition.
    /// </summary>
    public class FeedItemValueExtractor {
        private readonly FieldDef fieldDef;
        private readonly SyndicationItem item;

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedItemValueExtractor"/> class.
        /// </summary>
        /// <param name="fieldDef">The field definition whose type's FeedSelectMode will be used to extract a value from the SyndicationItem.</param>
        /// <param name="item">The SyndicationItem/Atom entry that values will be extracted from.</param>
        public FeedItemValueExtractor(FieldDef fieldDef, SyndicationItem item) {
            if (fieldDef == null) {
                throw new ArgumentNullException("fieldDef", "Field definition must be given to extract a value.");
            }
            if (item == null) {
                throw new ArgumentNullException("item", "Syndication item must be given to extract a value.");
            }

            this.fieldDef = fieldDef;
            this.item = item;
        }

        /// <summary>
        /// Extracts the origin (if available) from a SyndicationItem.
        /// </summary>
        /// <param name="item">The SyndicationItem/Atom entry that will be examined.</param>
        /// <returns>An Uri which is the origin or null if not available.</returns>
        public static Uri ExtractOrigin(SyndicationItem item) {
            if (item == null) {
                throw new ArgumentNullException("item", "Syndication item must be given to extract an origin.");
            }

            // The origin is the entry's Atom self link; the first matching link wins.
            SyndicationLink selfLink = item.Links.FirstOrDefault(link => link.IsAtomEntrySelfLink());

            if (selfLink == null || selfLink.Uri == null) {
                return null;
            }
            // A relative self link is resolved against BaseUri when one is set; otherwise the
            // link's own GetAbsoluteUri handles it.
            if (!selfLink.Uri.IsAbsoluteUri && item.BaseUri != null) {
                return new Uri(item.BaseUri, selfLink.Uri);
            }
            return selfLink.GetAbsoluteUri();
        }

        /// <summary>
        /// Extracts the value using the type of field definition and the matching FeedSelectMode.
        /// In some cases a value can be contained in an element contained in the SyndicationItem
        /// (such as title, summary, entry etc.) but in cases where the value is to be found in
        /// an Uri given in the item this method returns null and uriToResolve is set instead.
        /// </summary>
        /// <param name="uriToResolve">An Uri that points to the content in a Syndication item if the good is not available as an element (such as content/@src).</param>
        /// <returns>A string representation of the value or null if unable to extract.</returns>
        public string ExtractValue(out Uri uriToResolve) {
            // Cleared first, so every mode except Content leaves it null.
            uriToResolve = null;

            switch (fieldDef.TypeDef.FeedSelectMode) {
                case FeedSelectMode.Title:
                    return GetTitle();
                case FeedSelectMode.Link:
                    return GetLinkValue();
                case FeedSelectMode.Locator:
                    return GetLocatorValue();
                case FeedSelectMode.Content:
                    return GetContentValue(out uriToResolve);
                case FeedSelectMode.Entry:
                    return GetEntry();
                case FeedSelectMode.Published:
                    return GetPublished();
                case FeedSelectMode.Updated:
                    return GetUpdated();
                case FeedSelectMode.Summary:
                    return GetSummary();
                case FeedSelectMode.Thumbnail:
                    return GetThumbnail();
                case FeedSelectMode.AuthorName:
                    return GetAuthorName();
                case FeedSelectMode.AuthorEmail:
                    return GetAuthorEmail();
                case FeedSelectMode.AuthorUri:
                    return GetAuthorUri();
                case FeedSelectMode.NotSpecified:
                    // FieldUpdater skips NotSpecified fields before calling, so reaching this is a
                    // caller error.
                    throw new ArgumentException("Can not extract value when FeedSelectMode is NotSpecified.");
                default:
                    throw new ArgumentException("Unknown FeedSelectMode: " + fieldDef.TypeDef.FeedSelectMode);
            }
        }

        /// <summary>
        /// The message is deferred and built only when a value is missing.
        /// </summary>
        private static Func<string> GetNotAvailableMsgFunc(string input) {
            return () => string.Format("{0} isn't available in the feed item.", input);
        }

        private static string DateTimeToStringOrNull(DateTimeOffset dateTimeOffset) {
            // The default DateTimeOffset means the date was not set. It maps to null, which raises
            // the not-available error; any other date becomes an xsd:dateTime string.
            return dateTimeOffset == default(DateTimeOffset) ? null : XmlConvert.ToString(dateTimeOffset);
        }

        private string GetTitle() {
            return GetValueAndThrowIfNotAvailable(() => item.Title != null ? item.Title.Text : null, GetNotAvailableMsgFunc("Title"));
        }

        private string GetEntry() {
            Atom10ItemFormatter formatter = item.GetAtom10Formatter();
            // Without preserving extensions the serialized entry would drop foreign attributes.
            formatter.PreserveAttributeExtensions = true;
            formatter.PreserveElementExtensions = true; // Required to preserve vdf:payload.

            // The writer is disposed before the output is read, so its buffered text is flushed
            // into the StringWriter.
            var output = new StringWriter();
            using (var writer = new XmlTextWriter(output)) {
                formatter.WriteTo(writer);
            }

            return output.ToString();
        }

        private string GetPublished() {
            return GetValueAndThrowIfNotAvailable(() => DateTimeToStringOrNull(item.PublishDate), GetNotAvailableMsgFunc("Published time/date"));
        }

        private string GetUpdated() {
            return GetValueAndThrowIfNotAvailable(() => DateTimeToStringOrNull(item.LastUpdatedTime), GetNotAvailableMsgFunc("Updated time/date"));
        }

        private string GetLinkValue() {
            var feedLinkRel = fieldDef.TypeDef.FeedSelectLinkRel;

            // A missing rel is a definition error rather than missing data. It throws
            // InvalidOperationException, which FieldUpdater does not catch as an extraction
            // failure.
            if (string.IsNullOrEmpty(feedLinkRel)) {
                throw new InvalidOperationException("Cannot retrieve a field value for " + fieldDef.Name + " from a link without specified link relation.");
            }

            // The rel comparison is exact and case-sensitive; the first match wins.
            var link = item.Links.FirstOrDefault(l => l.RelationshipType == feedLinkRel);

            return GetValueAndThrowIfNotAvailable(() => link != null && link.Uri != null ? link.Uri.AbsoluteUri : null, () => "Link with relation '" + feedLinkRel + "' isn't available in the feed item.");
        }

        private string GetLocatorValue() {
            return GetValueAndThrowIfNotAvailable(() => item.GetLocatorElements(fieldDef.TypeDef.MediaType).FirstOrDefault(), () => "A locator with type " + fieldDef.TypeDef.MediaType + " isn't available in the feed item.");
        }

        private string GetContentValue(out Uri uriToResolve) {
            SyndicationContent content = GetValueAndThrowIfNotAvailable(() => item.Content, GetNotAvailableMsgFunc("Content"));

            // Out-of-line content (content/@src) returns a null value plus a URI for the caller to
            // download. A relative URL is resolved against BaseUri when set.
            var externalContent = content as UrlSyndicationContent;
            if (externalContent != null) {
                uriToResolve = externalContent.Url;
                if (!uriToResolve.IsAbsoluteUri && item.BaseUri != null) {
                    uriToResolve = new Uri(item.BaseUri, uriToResolve);
                }
                return null;
            }

            uriToResolve = null;
            return content.ContentToString();
        }

        private string GetSummary() {
            return GetValueAndThrowIfNotAvailable(() => item.Summary != null ? item.Summary.Text : null, GetNotAvailableMsgFunc("Summary"));
        }

        private string GetThumbnail() {
            return GetValueAndThrowIfNotAvailable(() => item.GetThumbnailUrls().FirstOrDefault(), GetNotAvailableMsgFunc("Thumbnail"));
        }

        private string GetAuthorName() {
            // GetAuthor throws first when there is no author at all, so a missing name is reported
            // separately from a missing author.
            return GetValueAndThrowIfNotAvailable(() => GetAuthor().Name, GetNotAvailableMsgFunc("Author Name"));
        }

        private string GetAuthorEmail() {
            return GetValueAndThrowIfNotAvailable(() => GetAuthor().Email, GetNotAvailableMsgFunc("Author Email"));
        }

        private string GetAuthorUri() {
            return GetValueAndThrowIfNotAvailable(() => GetAuthor().Uri, GetNotAvailableMsgFunc("Author Uri"));
        }

        private SyndicationPerson GetAuthor() {
            return GetValueAndThrowIfNotAvailable(() => item.GetAuthor(), () => "No author element available in the feed item nor in the root feed element.");
        }

        /// <summary>
        /// All getters funnel through here. A null result becomes a FeedExtractorException naming
        /// the field. T is limited to classes so null always means absent.
        /// </summary>
        private T GetValueAndThrowIfNotAvailable<T>(Func<T> getValueFunc, Func<string> additionalInfoFunc) where T : class {
            T value = getValueFunc();

            if (value == null) {
                throw new FeedExtractorException(string.Format("Failed to retrieve a field value for '{0}'. {1}", fieldDef.Name, additionalInfoFunc()));
            }

            return value;
        }
    }
}
