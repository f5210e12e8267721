/*
 * Resolves template prefixes from a supplied dictionary; an unknown prefix gives null, which
 * AddUrlParameter reports by throwing.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Selroto.Web.OpenSearch
{
    public class PrefixDictionaryResolver : IPrefixToNamespaceResolver
    {
        private readonly IDictionary<string, XNamespace> dictionary;

        public PrefixDictionaryResolver(IDictionary<string, XNamespace> dictionary)
        {
            this.dictionary = dictionary;
        }

        public XNamespace Resolve(string prefix)
        {
            XNamespace ns = null;
            return !dictionary.TryGetValue(prefix, out ns) ? null : ns;
        }
    }
}
