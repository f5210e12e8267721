/*
 * Holds one URL template parameter and renders it as a template placeholder, adding the namespace
 * prefix when one is set and a "?" when the parameter is optional.
 */
namespace Selroto.Web.OpenSearch
{
  public class OpenSearchParam
  {
    public OpenSearchParam(string name, string parameterPrefix, string prefixNamespace, string value, bool optional)
    {
      Name = name;
      Value = value;
      Optional = optional;
      NamespaceNamePrefix = parameterPrefix;
      Namespace = prefixNamespace;
    }

    public string Name { get; private set; }
    public string Value { get; set; }
    public bool Optional { get; private set; }
    public string Namespace { get; private set; }
    public string NamespaceNamePrefix { get; private set; }
    public string GetFormattedName { 
      get
      {
        var name = string.IsNullOrEmpty(NamespaceNamePrefix) ? Name : NamespaceNamePrefix + ":" + Name;
        // For example, name "count" with prefix "os" and optional true gives "{os:count?}", while
        // no prefix and required gives "{count}".
        return (Optional ? "{" + name + "?}" : "{" + name + "}");
      }
    }
  }
}
