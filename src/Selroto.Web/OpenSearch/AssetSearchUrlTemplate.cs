/*
 * Fills a URL template's params from a search request and asks the template for the final URI. The
 * constructor finds the tag, media type and count params once and keeps references to them.
 * GetSearchUri writes values into those shared param objects before the template builds its
 * string, so the values stay on the template after the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selroto.Web.OpenSearch
{
    public class AssetSearchUrlTemplate
    {
        private readonly AssetSearchDocument document;
        private readonly OpenSearchUrlTemplate urlTemplate;
        private readonly OpenSearchParam anyTagsParam;
        private readonly OpenSearchParam allTagsParam;
        private readonly OpenSearchParam denyTagsParam;
        private readonly OpenSearchParam mediaParam;
        /// <summary>
        /// Null when the template has no matching param; AssignOpenSearchParamMergedValue then
        /// skips it.
        /// </summary>
        private readonly IEnumerable<OpenSearchParam> assetParams;

        public AssetSearchUrlTemplate(AssetSearchDocument document, OpenSearchUrlTemplate urlTemplate)
        {
            if (urlTemplate == null)
            {
                throw new ArgumentNullException("urlTemplate");
            }
            this.urlTemplate = urlTemplate;
            this.document = document;
            anyTagsParam = FindOpenSearchParam("anyTags", AssetSearchConstants.TagExtensionNs);
            allTagsParam = FindOpenSearchParam("allTags", AssetSearchConstants.TagExtensionNs);
            denyTagsParam = FindOpenSearchParam("denyTags", AssetSearchConstants.TagExtensionNs);
            mediaParam = FindOpenSearchParam("type", AssetSearchConstants.MediaTypeExtensionNs);
            // A deferred filter over the template's params: it keeps those with a namespace other
            // than the tag and media type namespaces, and it is evaluated again on every
            // enumeration.
            assetParams =
                    this.urlTemplate.UrlParams.Where(
                        p =>
                        !string.IsNullOrEmpty(p.Namespace) && !p.Namespace.Equals(AssetSearchConstants.TagExtensionNs) &&
                        !p.Namespace.Equals(AssetSearchConstants.MediaTypeExtensionNs));
        }

        public IEnumerable<OpenSearchParam> UrlParamExtensions
        {
            get { return assetParams; }
        }

        public Uri GetSearchUri(SearchParam searchParam)
        {
            foreach (var param in UrlParamExtensions)
            {
                var extension = param;
                var convertedParam = searchParam.UrlExtensionParams.FirstOrDefault(p => p.Key.Namespace.Equals(extension.Namespace) && p.Key.Name.Equals(extension.Name));
                // A param with no matching entry gets the default entry's value. Every extension
                // value is rewritten on each call, including values set through
                // SetUriParamExtensionValue.
                param.Value = convertedParam.Value;
            }

            // Matches only a count param whose namespace is exactly the empty string.
            var countParam = FindOpenSearchParam("count", string.Empty);
            if (countParam != null)
            {
                countParam.Value = searchParam.MaxResults > 0 ? searchParam.MaxResults.ToString() : string.Empty;
            }
            AssignOpenSearchParamMergedValue(anyTagsParam, searchParam.AnyTags);
            AssignOpenSearchParamMergedValue(allTagsParam, searchParam.AllTags);
            AssignOpenSearchParamMergedValue(denyTagsParam, searchParam.DenyTags);
            // Requested media types are cut down to those the document supports: a request of
            // {video, image} against support for {video, audio} sends "video".
            AssignOpenSearchParamMergedValue(mediaParam, searchParam.MediaTypes, document.Media);
            return new Uri(urlTemplate.GetSearchUri(searchParam.SearchText));
        }

        public void SetUriParamExtensionValue(string name, string nameSpace, string value)
        {
            // Changes nothing when no extension param matches, and the next GetSearchUri
            // overwrites the value.
            OpenSearchParam updateParam = UrlParamExtensions.FirstOrDefault(p => p.Namespace.Equals(nameSpace) && p.Name.Equals(name));
            if (updateParam != null)
            {
                updateParam.Value = value;
            }
        }

        private static void AssignOpenSearchParamMergedValue(OpenSearchParam param, IEnumerable<string> collection, IEnumerable<string> restrict = null)
        {
            if (param == null)
            {
                return;
            }
            // Intersect also drops duplicates from the requested values.
            var appliableCollection = restrict != null ? collection.Intersect(restrict) : collection;
            param.Value = Merge(appliableCollection);
        }

        private static string Merge(IEnumerable<string> collection, char separator = ' ')
        {
            if (collection == null)
            {
                return string.Empty;
            }
            // Joins with spaces, so {"a","b"} gives "a b". A null collection gives an empty
            // string, but an empty one yields a single default value and so gives null.
            return collection.DefaultIfEmpty().Aggregate((current, next) => AggregateParameters(current, next, separator));
        }

        private static string AggregateParameters(string current, string next, char separator)
        {
            return string.Concat(current, separator.ToString(), next);
        }

        private OpenSearchParam FindOpenSearchParam(string name, string nameSpace)
        {
            // Uses ordinal string equality and returns the first match, or null when there is
            // none.
            return urlTemplate.UrlParams.FirstOrDefault(param => param.Name == name && param.Namespace == nameSpace);
        }
    }
}
