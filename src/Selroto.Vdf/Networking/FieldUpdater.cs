using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Syndication;
using System.Text;
using System.Xml;
using Selroto.Vdf.Exceptions;
using Selroto.Vdf.Extensions;
using Selroto.Vdf.Modeling;
using Selroto.Vdf.Serializing;

namespace Selroto.Vdf.Networking {
    /// <summary>
    /// The FieldUpdater implements methods used to update a Field instance with values
    /// extracted from a SyndicationItem/Atom entry (with feed).
    /// </summary>
    public static class FieldUpdater {
        /// <summary>
        /// Updates a field with values retrieved from feed item.
        /// </summary>
        /// <param name="field">The field that is to be updated.</param>
        /// <param name="item">The syndication item that the values given in field were retrieved from.</param>
        /// <param name="failures">The failures will be put in this IDictionary (if a value could be extracted).</param>
        /// <param name="feed">The feed is used to extract find author information which may be located at the feed (root) element.</param>
        /// <param name="downloadUriToStringFunc">Function used to download a resource (by a given Uri) if FeedSelectMode is content or locator.</param>
        public static void UpdateWithValuesFromSyndicationItem(this Field field, SyndicationItem item, IDictionary<string, string> failures = null, SyndicationFeed feed = null, Func<Uri, string> downloadUriToStringFunc = null) {
            // Computed before BaseUri is overwritten, so ExtractOrigin still sees the item's own
            // base. This mutates the caller's item.
            Uri originUri = GetOriginUri(field, item);

            if (originUri != null) {
                // Need to set BaseUri here so ExtractValue can resolve links etc.
                item.BaseUri = originUri;
            }

            // Any exception aborts the remaining subfields. It is stored under the field's name,
            // replacing an earlier entry, and is never rethrown.
            try {
                SetFieldValuesRecursively(field, item, feed, failures, downloadUriToStringFunc);
            } catch (Exception e) {
                if (failures != null) {
                    failures[field.Name] = string.Format("Failed to update field '{0}': {1}", field.Name, e.Message);
                }
            }
            // Origin and Id are assigned even when the update failed.
            field.Origin = originUri;
            field.Id = item.Id;
        }

        /// <summary>
        /// Updates a field with values retrieved from the full payload/feed located at its origin.
        /// </summary>
        /// <param name="field">The field that is to be updated.</param>
        /// <param name="failures">The failures will be put in this IDictionary.</param>
        public static void UpdateWithValuesFromOrigin(this Field field, IDictionary<string, string> failures = null) {
            if (field == null) {
                throw new ArgumentNullException("field", "Field is null.");
            }

            try {
                // Fields without an origin are skipped and add no failure entry.
                if (field.Origin == null) {
                    // Skip fields with origin not set.
                    return;
                }

                SyndicationItem item;
                // XmlReader.Create treats the string as a URI and fetches it.
                using (XmlReader reader = XmlReader.Create(field.Origin.ToString())) {
                    item = SyndicationItem.Load(reader);
                }

                // No feed or download function is passed. There is no feed to fall back on for the
                // author, and out-of-line content uses the default downloader.
                UpdateWithValuesFromSyndicationItem(field, item, failures);
            } catch (Exception e) {
                if (failures != null) {
                    failures[field.Name] = string.Format("Failed to update field '{0}' from '{1}': {2}", field.Name, field.Origin, e.Message);
                }
            }
        }

        /// <summary>
        /// Function that can be used as a downloadUriToStringFunc function to simply download the resource at a given http or https uri as a string.
        /// </summary>
        private static readonly Func<Uri, string> DefaultDownloadUriToStringFunc =
            uri => {
                // Only absolute http/https URIs are fetched. Anything else throws WebException, so
                // GetOrDownloadValue records a failure instead of aborting the field.
                if (uri == null || !uri.IsAbsoluteUri || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) {
                    throw new WebException(string.Format("Only http and https addresses can be downloaded, but got '{0}'.", uri));
                }
                using (var wc = new WebClient()) {
                    wc.Encoding = Encoding.UTF8;
                    return wc.DownloadString(uri);
                }
            };

        /// <summary>
        /// If the field definitions maximum length setting should be applied the value is limited.
        /// </summary>
        /// <param name="fieldDef">The field definition that could have a maximum length.</param>
        /// <param name="value">The value that could be shortened due to fieldDef max length setting.</param>
        /// <returns>A value with a length equal or less than fieldDef.TypeDef.MaxLength.</returns>
        private static string LimitValueToFieldMaxLength(FieldDef fieldDef, string value) {
            if (fieldDef != null && value != null) {
                var maxLength = fieldDef.TypeDef.MaxLength;

                // The sentinel means no limit. Example: a limit of 5 and "Breaking" keeps "Break".
                if (maxLength != TypeDef.NoConstraintValueMaxLength && value.Length > maxLength) {
                    value = value.Remove(maxLength);
                }
            }
            return value;
        }

        private static void ClearFieldValueRecursively(Field field) {
            // Only scalar fields hold values; other kinds and their children are left untouched.
            var scalarField = field as ScalarField;

            if (scalarField == null) {
                return;
            }

            scalarField.Value = null;

            foreach (Field subField in scalarField.Fields) {
                ClearFieldValueRecursively(subField);
            }
        }

        private static void SetFieldValuesRecursively(Field field, SyndicationItem item, SyndicationFeed feed, IDictionary<string, string> failures, Func<Uri, string> downloadUriToStringFunc) {
            FieldDef fieldDef = field.Definition;

            bool applySubfields = IsApplySubfields(fieldDef.TypeDef.Choice);

            // Old values are cleared first, so subfields absent from the new payload do not keep
            // stale values.
            if (applySubfields) {
                ClearFieldValueRecursively(field);
            }

            if (fieldDef.TypeDef.FeedSelectMode != FeedSelectMode.NotSpecified) {
                UpdateFieldValue(field, item, feed, failures, applySubfields, downloadUriToStringFunc);
            }

            // With apply-subfields the payload fills the children, so the per-subfield recursion
            // is skipped.
            if (!applySubfields) {
                foreach (FieldDef subFieldDef in fieldDef.SubFieldDefs) {
                    // Single throws unless exactly one child has this name; that exception ends in
                    // the outer catch.
                    SetFieldValuesRecursively(field.Fields.Single(f => f.Name == subFieldDef.Name), item, feed, failures, downloadUriToStringFunc);
                }
            }
        }

        private static void UpdateFieldValue(Field field, SyndicationItem item, SyndicationFeed feed, IDictionary<string, string> failures, bool applySubfields, Func<Uri, string> downloadUriToStringFunc) {
            var scalarField = field as ScalarField;

            if (scalarField == null) {
                return;
            }

            var value = GetOrDownloadValue(item, feed, scalarField, failures, downloadUriToStringFunc);

            // A null value clears the field. Extraction or download failures were already
            // recorded.
            if (value == null) {
                scalarField.Value = null;
                return;
            }

            if (applySubfields) {
                if (item.Content.Type != VdfConstants.VdfPayloadMediaType) {
                    var message = string.Format("The content of the syndication item can not be used to apply subfield values to field '{0}' because it is of type '{1}' and not of the expected type '{2}'.", GetPath(scalarField), item.Content.Type, VdfConstants.VdfPayloadMediaType);
                    AddErrorToFailures(scalarField, failures, message);
                    return;
                }

                // An empty string is treated as a missing payload document.
                if (!String.IsNullOrEmpty(value)) {
                    ApplySubfieldValues(scalarField, value, failures);
                } else {
                    AddErrorToFailures(scalarField, failures, string.Format("Failed to retrieve sub-field values under field '{0}'. The Payload Document was missing from the feed item.", field.Name));
                }
            } else {
                try {
                    // Truncation runs before conversion, so the limit applies to the raw value,
                    // not to the wrapped entry.
                    scalarField.Value = ConvertValue(scalarField, LimitValueToFieldMaxLength(scalarField.Definition, value));
                } catch (ArgumentException) {
                    // This could happen if the content/payload element contains PNG images or
                    // similar binary content. It's actually better to let consumers know this
                    // explicitly than swallowing it and end up with an unsatisfied field that
                    // doesn't know why it's unsatisfied. Since this is a common scenario when
                    // importing/converting Twitter feeds, we do not throw an exception, as this
                    // may flood the generated Failures collection.
                    AddErrorToFailures(scalarField, failures, string.Format("Failed to update field '{0}'. The value extracted from {1} is binary data and therefore not suitable for the target field.", field.Name, field.Definition.TypeDef.FeedSelectMode));
                }
            }
        }

        private static string GetOrDownloadValue(SyndicationItem item, SyndicationFeed feed, ScalarField field, IDictionary<string, string> failures, Func<Uri, string> downloadUriToStringFunc) {
            // This lazy thing seems to be necessary because a SyndicationItemFormatter doesn't take a feed as a parameter e.g. no author information is taken into account.
            if (item.SourceFeed == null && feed != null) {
                item.SourceFeed = feed;
            }

            var extractor = new FeedItemValueExtractor(field.Definition, item);
            Uri uriToResolve = null;
            string value = null;
            try {
                // Only FeedExtractorException is recorded here; any other exception reaches the
                // outer catch.
                value = extractor.ExtractValue(out uriToResolve);
            } catch (FeedExtractorException e) {
                AddErrorToFailures(field, failures, e.Message);
            }

            // Download only when extraction gave a URI instead of text. A custom function must
            // throw WebException for its failure to be recorded; other exceptions abort the field
            // update.
            if (value == null && uriToResolve != null) {
                try {
                    value = (downloadUriToStringFunc ?? DefaultDownloadUriToStringFunc)(uriToResolve);
                } catch (WebException e) {
                    string innerExceptionMessage = e.Message;
                    // The inner exception's message is reported when present.
                    if (e.InnerException != null) {
                        innerExceptionMessage = e.InnerException.Message;
                    }
                    AddErrorToFailures(field, failures, string.Format("Failed to retrieve field value(s). The content could not be retrieved using the source attribute '{0}': {1}", uriToResolve, innerExceptionMessage));
                }
            }
            return value;
        }

        private static string ConvertValue(ScalarField scalarField, string value) {
            // Media values are wrapped in an Atom entry with the matching Viz media type. Entry
            // mode already yields Atom, and other media types pass through unchanged.
            if (scalarField.Definition != null && scalarField.Definition.TypeDef.IsXml && FeedSelectMode.Entry != scalarField.Definition.TypeDef.FeedSelectMode) {
                switch (scalarField.Definition.TypeDef.MediaType) {
                    case "application/atom+xml;type=entry;media=audio":
                        value = AtomExtensions.WrapInAtomEntry(value, "application/vnd.selroto.viz.audio");
                        break;
                    case "application/atom+xml;type=entry;media=image":
                        value = AtomExtensions.WrapInAtomEntry(value, "application/vnd.selroto.viz.image");
                        break;
                    case "application/atom+xml;type=entry;media=video":
                        value = AtomExtensions.WrapInAtomEntry(value, "application/vnd.selroto.viz.video");
                        break;
                }
            }
            return value;
        }

        private static string GetPath(Field field) {
            var path = field.GetPath();
            // Falls back to the bare name when the field has no path.
            return string.IsNullOrEmpty(path) ? field.Name : path;
        }

        private static void ApplySubfieldValues(ScalarField scalarField, string contentPayloadXml, IDictionary<string, string> failures) {
            Payload payloadFromContent = ReadPayload(scalarField, contentPayloadXml, failures);
            if (payloadFromContent != null) {
                ApplySubfieldValuesRecursively(scalarField, payloadFromContent);
            }
        }

        private static void ApplySubfieldValuesRecursively(ScalarField scalarField, FieldComposite payloadField) {
            // Inner join by name: fields missing on either side are skipped.
            var joined = from left in scalarField.Fields
                         join right in payloadField.Fields on left.Name equals right.Name
                         select new { Left = left, Right = right };

            foreach (var pair in joined) {
                // These casts throw if a joined field is not scalar.
                var leftScalar = (ScalarField)pair.Left;
                var rightScalar = (ScalarField)pair.Right;

                leftScalar.Value = LimitValueToFieldMaxLength(leftScalar.Definition, rightScalar.Value);

                ApplySubfieldValuesRecursively(leftScalar, rightScalar);
            }
        }

        private static Uri GetOriginUri(Field field, SyndicationItem item) {
            var originUri = FeedItemValueExtractor.ExtractOrigin(item);
            // Without a self link, the stored origin is kept only when the item's Id matches the
            // field's non-empty Id. A different item never inherits it.
            if (originUri == null && !string.IsNullOrEmpty(field.Id) && field.Id == item.Id) {
                originUri = field.Origin;
            }
            return originUri;
        }

        private static Payload ReadPayload(ScalarField scalarField, string contentPayloadXml, IDictionary<string, string> failures) {
            const string msgFormat = "Failed to retrieve field values. The Payload Document is invalid: {0}";

            using (var stringReader = new System.IO.StringReader(contentPayloadXml)) {
                // Resolving is off, so external references in the payload document are not
                // fetched.
                using (var xmlReader = new XmlTextReader(stringReader) { XmlResolver = null }) {
                    try {
                        return VdfSerializer.ReadPayload(xmlReader);
                    } catch (Exception e) {
                        // Only malformed XML and argument errors become failures; anything else is
                        // rethrown to the outer catch.
                        if (e is XmlException || e is ArgumentException) {
                            var message = string.Format(msgFormat, e.Message);
                            AddErrorToFailures(scalarField, failures, message);
                            return null;
                        }
                        throw;
                    }
                }
            }
        }

        private static bool IsApplySubfields(Choice choice) {
            // A null choice or collection source means subfields are not applied.
            return (choice != null && choice.CollectionSource != null && choice.CollectionSource.ApplySubfields);
        }

        private static void AddErrorToFailures(ScalarField scalarField, IDictionary<string, string> failures, string message) {
            if (failures != null) {
                // Add throws ArgumentException if this path already has an entry. Inside
                // UpdateWithValuesFromSyndicationItem that ends in the outer catch. With null
                // failures the message is dropped.
                failures.Add(GetPath(scalarField), message);
            }
        }
    }
}
