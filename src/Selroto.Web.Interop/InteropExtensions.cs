/*
 * Converts COM list interfaces into .NET collections: search types become media names such as
 * "image" or "video", and keyword lists become AssetTag objects. The ISearchParams overload reads
 * its SearchTypes list once and releases that COM object after the conversion.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Selroto.Web.OpenSearch;
using System.Linq;

namespace Selroto.Web.Interop
{
    public static class InteropSearchParamExtensions
    {
        public static IEnumerable<string> GetMediaList(this ISearchParams searchParams)
        {
            var searchTypeList = searchParams.SearchTypes;
            try
            {
                // The inner call returns a fully built List, so the result stays usable after the
                // COM list is released in the finally block.
                return searchTypeList.GetMediaList();
            }
            finally
            {
                // The finally block releases the list even when the conversion throws.
                if (Marshal.IsComObject(searchTypeList))
                {
                    Marshal.ReleaseComObject(searchTypeList);
                }
            }
        }
        public static IEnumerable<AssetTag> GetKeywordsList(this IAssetKeywordList keywords)
        {
            // A null list gives null, not an empty sequence.
            if (keywords == null)
            {
                return null;
            }
            var result = new List<AssetTag>();

            for (int i = 0; i < keywords.Count(); i++)
            {
                var item = keywords.ElementAt(i);
                // Each keyword is read by index and becomes an AssetTag built from its label and
                // term.
                result.Add( new AssetTag(item.Label, item.Term));
            }
            return result;
        }
    }

    public static class SearchTypeExtensions
    {
        public static IEnumerable<string> GetMediaList(this ISearchTypeList types)
        {
            var result = new List<string>();
            for (int i = 0; i < types.Count(); i++)                
            {
                result.Add(types.ElementAt(i).GetMedia());
            }
            return result;
        }
        public static string GetMedia(this SearchType type)
        {
            switch (type)
            {
                case SearchType.ImageSearch:
                    return "image";
                case SearchType.AudioSearch:
                    return "audio";
                case SearchType.VideoSearch:
                    return "video";
                case SearchType.PersonSearch:
                    return "person";
                // Any search type outside the four listed, including future values, maps to
                // "text".
                default:
                    return "text";
            }
        }

    }
}
