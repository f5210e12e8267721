/*
 * Holds search criteria: text, tag lists, media types, a result limit and URL extension values,
 * with value equality and a matching hash over the criteria. The list getters create empty lists
 * on demand, so callers never get null from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selroto.Web.OpenSearch
{
    public class SearchParam
    {
        private string searchText;
        private IEnumerable<string> anyTags;
        private IEnumerable<string> allTags;
        private IEnumerable<string> denyTags;
        private IEnumerable<string> mediaTypes;
        public SearchParam()
        {
            this.UrlExtensionParams = new Dictionary<IAssetSearchUrlParamExtension, string>();
        }

        public SearchParam(string searchText) : this()
        {
            this.SearchText = searchText;
        }

        public SearchParam(string searchText, IEnumerable<string> mediaTypes) : this(searchText)
        {
            this.mediaTypes = mediaTypes;
        }

        public string SearchText
        {
            get { return searchText; }
            // Null and empty are both stored as empty, so they compare equal; only the
            // parameterless constructor leaves the text null.
            set { searchText = string.IsNullOrEmpty(value) ? string.Empty : value; }
        }

        public IEnumerable<string> AnyTags
        {
            // A null list, whether stored or never set, is replaced by a new empty one on read, so
            // null and empty tags compare equal.
            get { return anyTags ?? (anyTags = new List<string>()); }
            set { anyTags = value; }
        }

        public IEnumerable<string> AllTags
        {
            get { return allTags ?? (allTags = new List<string>()); }
            set { allTags = value; }
        }

        public IEnumerable<string> DenyTags
        {
            get { return denyTags ?? (denyTags = new List<string>()); }
            set { denyTags = value; }
        }

        public IEnumerable<string> MediaTypes
        {
            get { return mediaTypes ?? (mediaTypes = new List<string>()); }
            set { mediaTypes = value; }
        }

        /// <summary>
        /// Not part of Equals or GetHashCode, so criteria that differ only in MaxResults are equal.
        /// </summary>
        public int MaxResults { get; set; }

        public IDictionary<IAssetSearchUrlParamExtension, string> UrlExtensionParams { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
                return true;

            // Requires the exact type, so an instance of a derived type is never equal through
            // this overload.
            if (obj.GetType() != typeof(SearchParam))
                return false;

            return Equals((SearchParam) obj);

        }

        public bool Equals(SearchParam other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Lists and the extension dictionary are compared in enumeration order, so tags
            // ["a","b"] and ["b","a"] are not equal.
            return other.SearchText == this.SearchText &&
                   this.AnyTags.SequenceEqual(other.AnyTags) &&
                   this.AllTags.SequenceEqual(other.AllTags) &&
                   this.DenyTags.SequenceEqual(other.DenyTags) &&
                   this.MediaTypes.SequenceEqual(other.MediaTypes) &&
                   this.UrlExtensionParams.SequenceEqual(other.UrlExtensionParams);            
        }

        /// <summary>
        /// Hashes use list and dictionary contents in order, so equal objects hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                const int prime = 37;
                // unchecked lets the multiply-and-add chain wrap on overflow instead of throwing.
                int result = 851 + (SearchText != null ? SearchText.GetHashCode() : 0);

                // An order-sensitive fold: an empty list hashes to 17, and ["a"] hashes to 17 * 37
                // plus the hash of "a".
                Func<IEnumerable<string>, int> hashOfList = list => list.Aggregate(17, (h, s) => h * prime + (s != null ? s.GetHashCode() : 0));
                result = result * prime + hashOfList(AnyTags);
                result = result * prime + hashOfList(AllTags);
                result = result * prime + hashOfList(DenyTags);
                result = result * prime + hashOfList(MediaTypes);
                result = result * prime + (UrlExtensionParams != null ? UrlExtensionParams.Aggregate(17, (h, p) => (h * prime + (p.Key != null ? p.Key.GetHashCode() : 0)) * prime + (p.Value != null ? p.Value.GetHashCode() : 0)) : 0);
                return result;
            }
        }
    }
}
