/*
 * Selects an entry in a feed browser's selected folder from a stored field value, reading the
 * value according to a FeedSelectMode. TrySetSelectedEntryFromValue dispatches on the mode to one
 * private TrySelectEntryFrom helper per mode. Most helpers hand a predicate to
 * SelectedFolder.SelectEntry and count a non-null result as success, while Title and Link call the
 * folder's SelectEntryWithTitle and SelectPath, which return a bool. The predicates only look at
 * entries whose model is a FeedEntry, comparing one part of its SyndicationItem with the value:
 * id, content, summary text, a date, an extension element or the first author. The outcome goes
 * back to the caller as a message string rather than a bool.
 */
namespace Selroto.Vdf.Controls.Wpf.Extensions
{
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.ServiceModel.Syndication;
    using System.Xml.Linq;

    using Selroto.Browsing.Feeds.Models;
    using Selroto.Browsing.Wpf.Interfaces;
    using Selroto.Vdf.Networking;

    using Selroto.Browsing.Feeds.Controls.Wpf;
    using Selroto.Vdf.Modeling;

    #endregion

    /// <summary>
    /// Extension methods for FeedBrowserViewModel; the single public member turns the outcome of a
    /// selection attempt into an error message that is empty on success.
    /// </summary>
    public static class FeedBrowserViewModelExtensions
    {
        #region Methods

        /// <summary>
        /// Filled with the mode's enum name by string.Format in the default branch.
        /// </summary>
        private const string UnsupportedModeMessageFormat = "The feed selection mode '{0}' is not supported.";
        private const string ModeNotSpecifiedMessage = "The selection mode is not specified in the field definition.";
        /// <summary>
        /// Returned whenever the chosen helper reports false, which also covers Published and
        /// Updated values that fail to parse as dates.
        /// </summary>
        private const string NoItemsMatchesValueMessage = "No items in the feed matches the value. This could be because the feed item does not exist anymore";
        /// <summary>
        /// Returns an empty string when an entry was selected and a message otherwise, so callers
        /// test for empty rather than for true. For example, mode Title with a value no entry has
        /// gives NoItemsMatchesValueMessage, and an enum value with no case, such as a cast
        /// integer, gives the unsupported-mode text with that value formatted in.
        /// </summary>
        public static string TrySetSelectedEntryFromValue(this FeedBrowserViewModel viewModel, string value, FeedSelectMode selectMode)
        {
            // Stays false unless a case assigns the helper's result.
            var selectionSucceeded = false;
            switch (selectMode)
            {
                case FeedSelectMode.Content:
                {
                    selectionSucceeded = TrySelectEntryFromContent(viewModel, value);
                    break;
                }

                case FeedSelectMode.Title:
                    {
                    selectionSucceeded = TrySelectEntryFromTitle(viewModel, value);
                        break;
                    }

                case FeedSelectMode.Link:
                    {
                    selectionSucceeded = TrySelectEntryFromLink(viewModel, value);
                        break;
                    }

                case FeedSelectMode.Locator:
                    {
                    selectionSucceeded = TrySelectEntryFromLocator(viewModel, value);
                        break;
                    }

                case FeedSelectMode.Entry:
                    {
                    selectionSucceeded = TrySelectEntryFromEntry(viewModel, value);
                        break;
                    }

                case FeedSelectMode.Summary:
                    {
                    selectionSucceeded = TrySelectEntryFromSummary(viewModel, value);
                        break;
                    }

                case FeedSelectMode.Published:
                    {
                    selectionSucceeded = TrySelectEntryFromPublished(viewModel, value);
                        break;
                    }

                case FeedSelectMode.Updated:
                    {
                    selectionSucceeded = TrySelectEntryFromUpdated(viewModel, value);
                        break;
                    }

                case FeedSelectMode.Thumbnail:
                    {
                    selectionSucceeded = TrySelectEntryFromThumbnail(viewModel, value);
                        break;
                    }

                case FeedSelectMode.AuthorName:
                    {
                    selectionSucceeded = TrySelectEntryFromAuthorName(viewModel, value);
                        break;
                    }

                case FeedSelectMode.AuthorUri:
                    {
                    selectionSucceeded = TrySelectEntryFromAuthorUri(viewModel, value);
                        break;
                    }

                case FeedSelectMode.AuthorEmail:
                    {
                    selectionSucceeded = TrySelectEntryFromAuthorEmail(viewModel, value);
                        break;
                    }

                // NotSpecified and any other mode return before a selection is tried.
                case FeedSelectMode.NotSpecified:
                    {
                        return ModeNotSpecifiedMessage;
                    }

                default:
                {
                        return string.Format(UnsupportedModeMessageFormat, selectMode);
                    }
            }

            return selectionSucceeded ? string.Empty : NoItemsMatchesValueMessage;
        }

        private static bool TrySelectEntryFromContent(
            FeedBrowserViewModel viewModel,
            string value)
        {
            // The browser view model is passed along so the content matcher can record an
            // invalid-content error on it.
            return viewModel.SelectedFolder.SelectEntry(
                entryVm => IsMatchContent(entryVm, value, viewModel)) != null;
        }

        private static bool TrySelectEntryFromTitle(FeedBrowserViewModel viewModel, string value)
        {
            // Title and Link use folder methods that already return a bool instead of a predicate.
            return viewModel.SelectedFolder.SelectEntryWithTitle(value);
        }

        private static bool TrySelectEntryFromLink(FeedBrowserViewModel viewModel, string value)
        {
            return viewModel.SelectedFolder.SelectPath(value);
        }

        private static bool TrySelectEntryFromLocator(FeedBrowserViewModel viewModel, string value)
        {
            return viewModel.SelectedFolder.SelectEntry(
                entryVm => IsMatchLocator(entryVm, value)) != null;
        }

        private static bool TrySelectEntryFromEntry(FeedBrowserViewModel viewModel, string value)
        {
            string id;
            // The id extracted from the Atom entry text is what IsMatchEntry compares with each
            // item's Id.
            value.TryExtractIdFromAtomEntryString(out id);

            return viewModel.SelectedFolder.SelectEntry(
                entryVm => IsMatchEntry(entryVm, id)) != null;
        }

        private static bool TrySelectEntryFromSummary(FeedBrowserViewModel viewModel, string value)
        {
            return viewModel.SelectedFolder.SelectEntry(
                entryVm => IsMatchSummary(entryVm, value)) != null;
        }

        private static bool TrySelectEntryFromPublished(FeedBrowserViewModel viewModel, string value)
        {
            // Published and Updated share TrySelectEntryFromDateString and differ only in which
            // item date the matcher compares.
            return TrySelectEntryFromDateString(viewModel, value, IsMatchPublished);
        }

        private static bool TrySelectEntryFromUpdated(FeedBrowserViewModel viewModel, string value)
        {
            return TrySelectEntryFromDateString(viewModel, value, IsMatchUpdated);
        }

        private static bool TrySelectEntryFromThumbnail(FeedBrowserViewModel viewModel, string value)
        {
            return viewModel.SelectedFolder.SelectEntry(
                entryVm => IsMatchThumbnail(entryVm, value)) != null;
        }

        private static bool TrySelectEntryFromAuthorName(FeedBrowserViewModel viewModel, string value)
        {
            // The three author modes share IsMatchAuthorElement and differ only in the selector,
            // which picks the Name, Uri or Email of the author found by GetAuthor.
            return viewModel.SelectedFolder.SelectEntry(
                entryVm => IsMatchAuthorElement(
                    entryVm, value, syndicationPerson => syndicationPerson.Name)) != null;
        }

        private static bool TrySelectEntryFromAuthorUri(FeedBrowserViewModel viewModel, string value)
        {
            return viewModel.SelectedFolder.SelectEntry(
                entryVm => IsMatchAuthorElement(
                    entryVm, value, syndicationPerson => syndicationPerson.Uri)) != null;
        }

        private static bool TrySelectEntryFromAuthorEmail(FeedBrowserViewModel viewModel, string value)
        {
            return viewModel.SelectedFolder.SelectEntry(
                entryVm => IsMatchAuthorElement(
                    entryVm, value, syndicationPerson => syndicationPerson.Email)) != null;
        }

        /// <summary>
        /// Matches when any locator extension element in the item's custom namespace has text
        /// exactly equal to value. An item with several locators matches on any one of them, and an
        /// item with none never matches.
        /// </summary>
        private static bool IsMatchLocator(IEntryViewModel entryVm, string value)
        {
            var entryModel = entryVm.Model as FeedEntry;
            if (entryModel == null)
            {
                return false;
            }

            return entryModel.Item.ElementExtensions.ReadElementExtensions<XElement>(
                "locator",
                "http://www.selroto.com/atom-ext")
                .Any(element => element.Value == value);
        }

        private static bool IsMatchContent(
            IEntryViewModel entryVm,
            string value,
            FeedBrowserViewModel feedBrowserViewModel)
        {
            // Models that are not FeedEntry, and items without content, are skipped, like in the
            // other matchers.
            var entryModel = entryVm.Model as FeedEntry;
            if (entryModel == null || entryModel.Item == null || entryModel.Item.Content == null)
            {
                return false;
            }

            // ContentToString turns the item's content into a string for an exact, case-sensitive
            // comparison with value.
            var entryContent = entryModel.Item.Content.ContentToString();

            // A null string here counts as invalid content: the error goes onto the browser's
            // LastError and this entry counts as no match.
            if (entryContent == null)
            {
                feedBrowserViewModel.LastError = string.Format("The feed has invalid content.");
                return false;
            }

            return entryContent == value;
        }

        /// <summary>
        /// Null models or items never match; otherwise the item's Id must equal the extracted id
        /// exactly.
        /// </summary>
        private static bool IsMatchEntry(IEntryViewModel entryVm, string value)
        {
            var entryModel = entryVm.Model as FeedEntry;

            return entryModel != null && 
                   entryModel.Item != null && 
                   entryModel.Item.Id == value;
        }

        /// <summary>
        /// Compares the plain Text of the summary; entries without a summary never match.
        /// </summary>
        private static bool IsMatchSummary(IEntryViewModel entryVm, string value)
        {
            var entryModel = entryVm.Model as FeedEntry;

            return entryModel != null &&
                   entryModel.Item.Summary != null &&
                   entryModel.Item.Summary.Text == value;
        }

        /// <summary>
        /// DateTimeOffset equality compares instants, so a parsed value of 12:00 at +02:00 matches
        /// an item published at 10:00 UTC.
        /// </summary>
        private static bool IsMatchPublished(IEntryViewModel entryVm, DateTimeOffset value)
        {
            var entryModel = entryVm.Model as FeedEntry;

            return entryModel != null &&
                   entryModel.Item.PublishDate == value;
        }

        /// <summary>
        /// Same rule as IsMatchPublished, applied to LastUpdatedTime.
        /// </summary>
        private static bool IsMatchUpdated(IEntryViewModel entryVm, DateTimeOffset value)
        {
            var entryModel = entryVm.Model as FeedEntry;

            return entryModel != null &&
                   entryModel.Item.LastUpdatedTime == value;
        }

        private static bool IsMatchThumbnail(IEntryViewModel entryVm, string value)
        {
            var entryModel = entryVm.Model as FeedEntry;
            if (entryModel != null)
            {
                // Compares each thumbnail element's url attribute with value. The string cast
                // gives null for an element without url, so such elements cannot match a non-null
                // value.
                return entryModel.Item.ElementExtensions.ReadElementExtensions<XElement>(
                    "thumbnail",
                    "http://search.yahoo.com/mrss/")
                    .Select(e => (string)e.Attribute("url"))
                    .Any(urlString => urlString == value);
            }

            return false;
        }

        /// <summary>
        /// Only the single author returned by GetAuthor is compared, so a value that equals a later
        /// author in the list does not match. The comparison is ordinal, case-sensitive string
        /// equality.
        /// </summary>
        private static bool IsMatchAuthorElement(
            IEntryViewModel entryVm,
            string value,
            Func<SyndicationPerson, string> getAuthorElementValue)
        {
            var entryModel = entryVm.Model as FeedEntry;
            if (entryModel == null)
            {
                return false;
            }

            var entryAuthor = GetAuthor(entryModel.Item);

            if (entryAuthor == null)
            {
                return false;
            }

            return getAuthorElementValue(entryAuthor) == value;
        }

        /// <summary>
        /// Returns the item's first author, or else the first author of its SourceFeed, or null
        /// when neither exists.
        /// </summary>
        private static SyndicationPerson GetAuthor(SyndicationItem item)
        {
            SyndicationPerson author = item.Authors.FirstOrDefault();

            // Entries without authors may have an author in the sourceFeed
            if (author == null)
            {
                if (item.SourceFeed == null)
                {
                    return null;
                }

                // Only reached when the item itself lists no author.
                author = item.SourceFeed.Authors.FirstOrDefault();
            }

            return author;
        }

        /// <summary>
        /// The value is parsed once before searching. An unparseable string therefore returns false
        /// without touching the folder, and the caller reports the no-match message.
        /// </summary>
        private static bool TrySelectEntryFromDateString(
            FeedBrowserViewModel viewModel, 
            string value, 
            Func<IEntryViewModel, DateTimeOffset, bool> matchFunction)
        {
            DateTimeOffset dateTime;
            if (!TryParseDate(value, out dateTime))
            {
                return false;
            }

            return viewModel.SelectedFolder.SelectEntry(
                entryVm => matchFunction(entryVm, dateTime)) != null;
        }

        /// <summary>
        /// Tries to parse a date string in an assortment of formats used to represent dates in the context of field
        /// elements.
        /// </summary>
        /// <param name="dateTimeString">A string representing the date in "yyyy-MM-ddTHH:mm:ss" format, optionally
        /// followed a by an offset (relative to UTC) in the "zzz" format or by the letter 'Z' indicating UTC time</param>
        /// <param name="result">A DateTimeOffset resulting from the parse</param>
        /// <returns>true if the date could be parsed, false if not</returns>
        private static bool TryParseDate(string dateTimeString, out DateTimeOffset result)
        {
            // The first form carries an explicit offset, such as T10:00:00+02:00 at the end, and
            // the result keeps that offset.
            if (DateTimeOffset.TryParseExact(
                dateTimeString,
                "yyyy-MM-ddTHH:mm:sszzz",
                CultureInfo.InvariantCulture.DateTimeFormat,
                DateTimeStyles.None,
                out result))
            {
                return true;
            }

            // The second form ends in a literal Z, and AssumeUniversal with AdjustToUniversal
            // gives a result with zero offset. Any other layout, such as fractional seconds or a
            // missing time part, fails both attempts.
            if (DateTimeOffset.TryParseExact(
                dateTimeString,
                "yyyy-MM-ddTHH:mm:ssZ",
                CultureInfo.InvariantCulture.DateTimeFormat,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out result))
            {
                return true;
            }

            // Failure is only traced; the caller just sees false.
            Trace.Write(string.Format("Couldn't parse the date string {0}.", dateTimeString));
            return false;
        }

        #endregion
    }
}
