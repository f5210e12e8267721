using System;
using System.Collections.Specialized;

namespace Selroto.Web
{
    /// <summary>
    /// Url generator for web service queries.
    /// </summary>
    public class UrlQueryBuilder
    {
        /// <summary>
        /// StringDictionary stores keys in lower case and keeps no order, so "?Page=2&amp;Size=5"
        /// can come back as "?size=5&amp;page=2".
        /// </summary>
        private StringDictionary queryString;

        /// <summary>
        /// Construct based on a url string.
        /// </summary>
        /// <param name="uri">The URI string.</param>
        public UrlQueryBuilder(string uri)
        {
            this.Builder = new UriBuilder(uri);
            PopulateQueryString();
        }

        /// <summary>
        /// Construct based on a Uri instance.
        /// </summary>
        /// <param name="uri"></param>
        public UrlQueryBuilder(Uri uri)
        {
            this.Builder = new UriBuilder(uri);
            PopulateQueryString();
        }

        /// <summary>
        /// Create a UrlQueryBuilder
        /// </summary>
        /// <param name="scheme">Specifies the Internet scheme, such as "http" or "ftp".</param>
        /// <param name="host">The DNS name or IP address of the Internet resource.</param>
        public UrlQueryBuilder(string scheme, string host)
        {
            this.Builder = new UriBuilder(scheme, host);
        }

        /// <summary>
        /// Create a UrlQueryBuilder
        /// </summary>
        /// <param name="scheme">Specifies the Internet scheme, such as "http" or "ftp".</param>
        /// <param name="host">The DNS name or IP address of the Internet resource.</param>
        /// <param name="port">The port number of the Internet resource. This number is appended to the DNS name.</param>
        public UrlQueryBuilder(string scheme, string host, int port)
        {
            this.Builder = new UriBuilder(scheme, host, port);
        }

        /// <summary>
        /// Create a UrlQueryBuilder
        /// </summary>
        /// <param name="scheme">Specifies the Internet scheme, such as "http" or "ftp".</param>
        /// <param name="host">The DNS name or IP address of the Internet resource.</param>
        /// <param name="port">The port number of the Internet resource. This number is appended to the DNS name.</param>
        /// <param name="path">The remote path to the Internet resource.</param>
        public UrlQueryBuilder(string scheme, string host, int port, string path)
        {
            this.Builder = new UriBuilder(scheme, host, port, path);
        }

        /// <summary>
        /// Create a UrlQueryBuilder
        /// </summary>
        /// <param name="scheme">Specifies the Internet scheme, such as "http" or "ftp".</param>
        /// <param name="host">The DNS name or IP address of the Internet resource.</param>
        /// <param name="port">The port number of the Internet resource. This number is appended to the DNS name.</param>
        /// <param name="path">The remote path to the Internet resource.</param>
        /// <param name="extra"></param>
        public UrlQueryBuilder(string scheme, string host, int port, string path, string extra)
        {
            this.Builder = new UriBuilder(scheme, host, port, path, extra);
            PopulateQueryString();
        }
 
        /// <summary>
        /// Returns a new uri.
        /// </summary>
        public Uri Uri 
        {
            // Rebuilds the query from QueryParameters on every read, so the dictionary wins over
            // anything set directly on Builder.Query.
            get { 
                UpdateQueryString();
                return Builder.Uri; 
            }
        }

        /// <summary>
        /// Dictionary for query parameters handling.
        /// </summary>
        public StringDictionary QueryParameters
        {
            get
            {
                return queryString ?? (queryString = new StringDictionary());
            }
        }

        /// <summary>
        /// Changes made to Builder.Query are replaced by the dictionary contents on the next Uri or
        /// ToString call.
        /// </summary>
        public UriBuilder Builder { get; private set; }

        public override string ToString()
        {
            UpdateQueryString();
            return Builder.Uri.AbsoluteUri;
        }

        private void PopulateQueryString()
        {
            string localQueryString = Builder.Query;

            // UriBuilder.Query is empty when there is no query. Otherwise it starts with "?",
            // which Substring(1) removes.
            if (localQueryString == String.Empty)
                return;

            if (queryString == null)
            {
                queryString = new StringDictionary();
            }

            // Clearing makes a re-parse replace earlier entries instead of merging with them.
            queryString.Clear();

            localQueryString = localQueryString.Substring(1);

            var nameValueSegments = localQueryString.Split('&');
            foreach (var nameValuePair in nameValueSegments)
            {
                // Only the text between the first and second "=" is kept, a name without "=" gets
                // an empty value, and a repeated name keeps its last value. Values are stored as
                // written, without decoding. Example: "?x=1&y&x=3=4" gives x "3" and y "".
                var nameValueSegment = nameValuePair.Split('=');
                queryString[nameValueSegment[0]] = nameValueSegment.Length > 1 ? nameValueSegment[1] : string.Empty;
            }
        }

        // update url query from dictionary
        private void UpdateQueryString()
        {
            // Reading QueryParameters creates the dictionary if needed. With no entries, the query
            // is cleared.
            int count = QueryParameters.Count;

            if (count == 0)
            {
                Builder.Query = string.Empty;
                return;
            }

            var keys = new string[count];
            var values = new string[count];
            var newPairs = new string[count];
            // Keys and Values of the same dictionary enumerate in matching order, so index i pairs
            // each name with its value.
            queryString.Keys.CopyTo(keys, 0);
            queryString.Values.CopyTo(values, 0);

            for (int i = 0; i < count; i++)
            {
                // Nothing is escaped here, so names and values must already be URL-encoded.
                newPairs[i] = keys[i] + "=" + values[i];
            }

            Builder.Query = string.Join("&", newPairs);
        }
 
    }
}
