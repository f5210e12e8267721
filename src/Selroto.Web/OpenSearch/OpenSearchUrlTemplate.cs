/*
 * Parses the template of an OpenSearch Url element into parameters and fills them in to build
 * search URIs. The constructors record type, rel and offsets, then scan the template for {name}
 * placeholders. Each placeholder becomes an OpenSearchParam whose prefix is resolved to a
 * namespace, either from the element's in-scope declarations or from a supplied dictionary.
 * GetSearchUri substitutes each parameter, using built-in defaults for unprefixed standard names
 * and the passed text for searchTerms. It clears every value it uses, so caller-set values count
 * for one call only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Selroto.Web.OpenSearch
{
    public class OpenSearchUrlTemplate
    {
        private string template = string.Empty;
        private string type = string.Empty;
        private string rel = string.Empty;
        private int indexOffset = 1;
        private int pageOffset = 1;
        private List<OpenSearchParam> urlParams = new List<OpenSearchParam>();
        private string currSearch = string.Empty;

        public OpenSearchUrlTemplate(XElement element)
        {
            // The template and type attributes are required, and a missing one throws
            // NullReferenceException; a non-numeric offset makes int.Parse throw.
            template = element.Attribute("template").Value;
            type = element.Attribute("type").Value;

            if (element.Attribute("rel") != null)
            {
                rel = element.Attribute("rel").Value;
            }

            if (element.Attribute("indexOffset") != null)
            {
                indexOffset = int.Parse(element.Attribute("indexOffset").Value);
            }

            if (element.Attribute("pageOffset") != null)
            {
                pageOffset = int.Parse(element.Attribute("pageOffset").Value);
            }

            // Runs after the offsets are read so that the startIndex and startPage defaults stored
            // at parse time use them.
            ParseUrlTemplate(new XElementPrefixResolver(element));
        }

        public OpenSearchUrlTemplate(string type, string rel, string template, IDictionary<string, XNamespace> namespaces)
        {
            this.rel = rel;
            this.type = type;
            this.template = template;
            this.ParseUrlTemplate(new PrefixDictionaryResolver(namespaces));
        }

        public string Type { get { return type; } }
        public string Rel { get { return rel; } }
        public string Template { get { return template; } }

        public List<OpenSearchParam> UrlParams { get { return urlParams; } }

        public string GetSearchUri(string searchText)
        {
            try
            {
                currSearch = searchText;

                var urlTemplate = template;

                foreach (var param in urlParams)
                {
                    // A default is computed here only for an unprefixed parameter left empty,
                    // using the current search text: a required {searchTerms} with blank text
                    // gives "*", and an optional one gives empty.
                    if (string.IsNullOrEmpty(param.Namespace) && string.IsNullOrEmpty(param.Value))
                    {
                        // Standard OpenSearch parameter
                        param.Value = GetDefaultParamValue(param.Name, param.Optional);
                    }

                    // An unprefixed name with no default, such as a required {foo}, or a prefixed
                    // parameter the caller left empty, ends here.
                    if (string.IsNullOrEmpty(param.Value) && !param.Optional)
                    {
                        throw new ParameterValueMissingException(string.Format("No value supplied for the required parameter {0}!", param.Name), param.Name);
                    }

                    // Values are percent-escaped, so "red car" is inserted as "red%20car".
                    var value = param.Value == null ? string.Empty : Uri.EscapeDataString(param.Value);
                    urlTemplate = urlTemplate.Replace(param.GetFormattedName, value);

                    // Cleared so the next call recomputes defaults and requires prefixed values to
                    // be set again.
                    param.Value = string.Empty;
                }
                return urlTemplate;
            }
            finally
            {
                // Reset even when a required parameter throws, so a later call never sees a stale
                // search text.
                currSearch = string.Empty;
            }
        }

        private void AddUrlParameter(string param, IPrefixToNamespaceResolver resolver)
        {
            var ns = string.Empty;
            var nsPrefix = string.Empty;

            if (param.Contains(":"))
            {
                // "geo:box" splits into prefix "geo" and name "box"; any parts after a second
                // colon are dropped.
                var splittedParam = param.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                var resolvedNamespace = resolver.Resolve(splittedParam[0]);
                if (resolvedNamespace == null)
                {
                    throw new UnableToResolveNamespaceException("Unable to resolve the namespace for the prefix: " + splittedParam[0], splittedParam[0]);
                }

                nsPrefix = splittedParam[0];
                param = splittedParam[1];
                ns = resolvedNamespace.NamespaceName;
            }

            var optional = false;
            // A trailing question mark marks the parameter optional and is removed, so "count?"
            // becomes an optional "count".
            if (param.EndsWith("?"))
            {
                optional = true;
                param = param.Substring(0, param.Length - 1);
            }

            // The initial value comes from the name alone, ignoring any prefix, and uses an empty
            // search text. So {count} and even {geo:count} start at "200", while {searchTerms}
            // starts empty.
            var urlParam = new OpenSearchParam(param, nsPrefix, ns, GetDefaultParamValue(param, true), optional);
            urlParams.Add(urlParam);
        }

        private void ParseUrlTemplate(IPrefixToNamespaceResolver resolver)
        {
            var isUrlParam = false;
            var param = string.Empty;

            // Text outside braces is skipped, each brace pair yields one parameter, a stray
            // closing brace is ignored and an unclosed final placeholder is dropped. For example,
            // "s?q={searchTerms}&n={count?}" gives a required searchTerms and an optional count.
            for (var position = 0; position < template.Length; position++)
            {
                switch (template[position])
                {
                    case '{':
                        if (template[position] == '{')
                        {
                            isUrlParam = true;
                            continue;
                        }
                        break;
                    case '}':
                        if (isUrlParam)
                        {
                            AddUrlParameter(param, resolver);
                            param = string.Empty;
                        }
                        isUrlParam = false;
                        continue;
                    default:
                        if (isUrlParam)
                        {
                            param = param + template[position];
                        }
                        break;
                }
            }
        }

        private string GetDefaultParamValue(string item, bool isOptional)
        {
            // Unlisted names give an empty string; the offsets are written in invariant culture.
            switch (item)
            {
                case "searchTerms":
                    {
                        if (string.IsNullOrWhiteSpace(currSearch))
                        {
                            return isOptional == false ? "*" : string.Empty;
                        }
                        return currSearch;
                    }
                case "count":
                    return "200";
                case "startIndex":
                    return indexOffset.ToString(CultureInfo.InvariantCulture);
                case "startPage":
                    return pageOffset.ToString(CultureInfo.InvariantCulture);
                case "language":
                    return "*";
                case "inputEncoding":
                    return "UTF-8";
                case "outputEncoding":
                    return "UTF-8";
            }
            return string.Empty;
        }
    }
}
