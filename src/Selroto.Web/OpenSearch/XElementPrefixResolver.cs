/*
 * Resolves prefixes against namespaces declared on the element or its ancestors; an undeclared
 * prefix gives null.
 */
using System.Xml.Linq;

namespace Selroto.Web.OpenSearch
{
    public class XElementPrefixResolver : IPrefixToNamespaceResolver
    {
        private readonly XElement element;

        public XElementPrefixResolver(XElement element)
        {
            this.element = element;
        }

        public XNamespace Resolve(string prefix)
        {
            return element.GetNamespaceOfPrefix(prefix);
        }
    }
}
