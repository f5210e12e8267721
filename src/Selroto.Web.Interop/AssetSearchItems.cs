/*
 * Wraps search results so COM clients can read them as plain properties. AssetSearchItem and
 * Person each hold one result item and read through it on every access. They turn URIs into
 * strings, and tag, category and metadata collections into the count-and-index lists below. The
 * list and media-info objects are built anew each time their property is read. LinkedPerson alone
 * goes to the network, loading the linked person synchronously on first read and keeping it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using Selroto.Vdf;
using Selroto.Web.OpenSearch;
using Selroto.Web.SyndicationService;

namespace Selroto.Web.Interop
{
    /// <summary>
    /// An asset found by the asset search, as COM clients read it.
    /// </summary>
    [Guid("03DDB77A-5375-43C7-9E16-C117B31204C8")]
    [ComVisible(true)]
    public class AssetSearchItem : IAssetSearchItem
    {
        /// <summary>
        /// Only the reference is stored; every getter reads this item at the time it is called.
        /// </summary>
        private readonly AssetItem item;
        /// <summary>
        /// Cache for LinkedPerson. It is assigned only after a successful fetch, so a fetch that
        /// throws is tried again on the next read.
        /// </summary>
        private IPerson linkedPerson;

        public AssetSearchItem(AssetItem item)
        {
            this.item = item;
        }

        public string ID { get { return item.AtomId; } }
        public string Title { get { return item.Title; } }
        public string Description { get { return item.Summary; } }
        public string MediaUri { get { return ToText(item.MediaUri); } }
        public string MediaType { get { return item.MediaType; } }
        public string AssetUri { get { return ToText(item.AssetUri); } }
        public string PreviewUri { get { return ToText(item.PreviewUri); } }
        public string CropIngestUri { get { return ToText(item.CropIngestUri); } }
        public string TransferMediaUri { get { return ToText(item.TransferMediaUri); } }
        public string EasycutInvokerUri { get { return ToText(item.EasycutInvokerUri); } }
        public string PrecutInvokerUri { get { return ToText(item.PrecutInvokerUri); } }
        public string MediaStudioInvokerUri { get { return ToText(item.MediaStudioInvokerUri); } }
        public string AssetXml { get { return item.AssetXml; } }
        public DateTime Published { get { return item.Published; } }
        public DateTime Updated { get { return item.Updated; } }
        public string LocalPreviewVizEngineSendValue { get { return item.LocalPreviewVizEngineSendValue; } }
        public string ContentType { get { return item.ContentType; } }

        /// <summary>
        /// The duration as hours:minutes:seconds (with fractions when there are any).
        /// </summary>
        public string Duration
        {
            // The invariant "c" format gives [-][d.]hh:mm:ss[.fffffff]: 1 day 2 hours is
            // "1.02:00:00", and 62.5 seconds is "00:01:02.5000000".
            get { return item.Duration.ToString("c", CultureInfo.InvariantCulture); }
        }

        public IAssetKeywordList Keywords
        {
            // Null tags give an empty list rather than null, so clients can always call Count().
            get { return new AssetKeywordList(item.Tags ?? Enumerable.Empty<AssetTag>()); }
        }

        public IAssetCategoryList Categories
        {
            get { return new AssetCategoryList(item.Categories ?? Enumerable.Empty<AssetCategory>()); }
        }

        public IMediaInfo MediaInfo
        {
            // Never null, because AssetMediaInfo stands in an empty MediaInfo when the item has
            // none.
            get { return new AssetMediaInfo(item.MediaInfo); }
        }

        /// <summary>
        /// The person the asset's "person" link names, fetched on first use; null without the link.
        /// </summary>
        public IPerson LinkedPerson
        {
            get
            {
                // Wait blocks the calling thread until the person entry has been loaded from
                // PersonUri.
                if (linkedPerson == null && item.PersonUri != null)
                {
                    var entry = new SyndicationServiceAsync(null).GetItem(item.PersonUri).Wait();
                    linkedPerson = new Person(new PersonItem(entry));
                }
                return linkedPerson;
            }
        }

        /// <summary>
        /// Shared by Person and AssetMediaInfo. A null URI gives null, which COM clients see as a
        /// null string.
        /// </summary>
        internal static string ToText(Uri uri)
        {
            return uri == null ? null : uri.ToString();
        }
    }

    /// <summary>
    /// A person found by the asset search.
    /// </summary>
    [Guid("366B2891-1481-43AA-B2BC-C2001FB8A7F8")]
    [ComVisible(true)]
    public class Person : IPerson
    {
        private readonly PersonItem item;

        public Person(PersonItem item)
        {
            this.item = item;
        }

        public string Id { get { return item.AtomId; } }
        public string Description { get { return item.Title; } }
        public string ImagesUri { get { return AssetSearchItem.ToText(item.ImagesUri); } }
        public string TransferMediaUri { get { return AssetSearchItem.ToText(item.TransferMediaUri); } }
        public int TotalImages { get { return item.TotalImages; } }
        public DateTime Published { get { return item.Published; } }
        public DateTime Updated { get { return item.Updated; } }
        public IMediaInfo MediaInfo { get { return new AssetMediaInfo(item.MediaInfo); } }

        /// <summary>
        /// The fields of the person's payload (paths and values); empty when it has none.
        /// </summary>
        public IKeyValueList Metadata
        {
            get
            {
                // A null or empty payload string yields no fields and is not parsed. Otherwise the
                // payload is parsed and flattened with CreateFieldMap, and a new list is built on
                // each read.
                var fields = string.IsNullOrEmpty(item.PayloadString)
                    ? new Dictionary<string, string>()
                    : Payload.Parse(item.PayloadString).CreateFieldMap(true);
                // ToList fixes the pairs in one order, so KeyAt(i) and ValueAt(i) name the same
                // pair.
                return new KeyValueList(fields.ToList());
            }
        }
    }

    internal class AssetMediaInfo : IMediaInfo
    {
        private readonly OpenSearch.MediaInfo info;

        public AssetMediaInfo(OpenSearch.MediaInfo info)
        {
            // A null info becomes a default MediaInfo, so the getters below need no null checks
            // and report its defaults.
            this.info = info ?? new OpenSearch.MediaInfo();
        }

        public string Uri { get { return AssetSearchItem.ToText(info.Uri); } }
        public int Width { get { return info.Width; } }
        public int Height { get { return info.Height; } }
        public string Dimensions { get { return info.Dimensions; } }
        public bool HasDimensions { get { return info.HasDimensions; } }
    }

    internal class AssetKeyword : IAssetKeyword
    {
        public AssetKeyword(AssetTag tag)
        {
            Label = tag.Label;
            Term = tag.Term;
        }

        public string Label { get; private set; }
        public string Term { get; private set; }
    }

    internal class AssetKeywordList : IAssetKeywordList
    {
        private readonly List<IAssetKeyword> keywords;

        public AssetKeywordList(IEnumerable<AssetTag> tags)
        {
            // The tags are enumerated once, here, and later changes to the source sequence are not
            // seen.
            keywords = tags.Select(t => (IAssetKeyword)new AssetKeyword(t)).ToList();
        }

        public int Count() { return keywords.Count; }
        /// <summary>
        /// Indexes 0 to Count() - 1 are valid; any other index throws from the List indexer.
        /// </summary>
        public IAssetKeyword ElementAt(int index) { return keywords[index]; }
    }

    internal class AssetCategoryItem : IAssetCategory
    {
        public AssetCategoryItem(AssetCategory category)
        {
            Term = category.Term;
            Scheme = category.Scheme;
            Label = category.Label;
        }

        public string Term { get; private set; }
        public string Scheme { get; private set; }
        public string Label { get; private set; }
    }

    internal class AssetCategoryList : IAssetCategoryList
    {
        private readonly List<IAssetCategory> categories;

        public AssetCategoryList(IEnumerable<AssetCategory> categories)
        {
            // Select on a null sequence would throw, which is why Categories passes an empty
            // sequence in place of null.
            this.categories = categories.Select(c => (IAssetCategory)new AssetCategoryItem(c)).ToList();
        }

        public int Count() { return categories.Count; }
        public IAssetCategory ElementAt(int index) { return categories[index]; }
    }

    internal class KeyValueList : IKeyValueList
    {
        private readonly IList<KeyValuePair<string, string>> pairs;

        public KeyValueList(IList<KeyValuePair<string, string>> pairs)
        {
            // Kept as given, without copying, so the list's own order decides which pair each
            // index returns.
            this.pairs = pairs;
        }

        public int Count() { return pairs.Count; }
        public string KeyAt(int index) { return pairs[index].Key; }
        public string ValueAt(int index) { return pairs[index].Value; }
    }
}
