using System;

namespace Selroto.Web.OpenSearch
{
  /// <summary>
  /// Cannot find the provided namespace and prefix from the OpenSearch 1.1 spec in the document.
  /// </summary>
  public class UnableToResolveNamespaceException : Exception
  {
    /// <summary>
    /// Prefix records the namespace prefix that could not be resolved, so callers can report which
    /// one failed.
    /// </summary>
    public UnableToResolveNamespaceException(string message, string prefix)
      : base(message)
    {
      Prefix = prefix;
    }

    public string Prefix { get; private set; } 

  }
}
