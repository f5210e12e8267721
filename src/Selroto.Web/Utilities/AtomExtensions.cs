namespace Selroto.Web.Utilities
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Web;
  using System.Xml.Linq;
  using OpenSearch;

  /// <summary>
  /// Helpers to read Atom link elements that are direct children of an element.
  /// </summary>
  public static class AtomExtensions
  {
    /// <summary>
    /// Get all atom links in the element.
    /// </summary> 
    /// <param name="element">The element to check for atom links.</param>
    /// <returns>An ienumerable containing all the links</returns>
    public static IEnumerable<XElement> GetAtomLinks(this XElement element)
    {
      // Only direct children are returned, not deeper descendants.
      return element.Elements(AssetSearchConstants.AtomNs + "link");
    }       

    /// <summary>
    /// Returns all atom links in the element having the 'rel' atribute equal to the 'rel' parameter.
    /// </summary>
    /// <param name="element">The element to check for atom links.</param>
    /// <param name="rel">The 'rel' attribute name to filter after.</param>
    /// <returns>An IEnumerable containing all the links that are connected to the specified 'rel' attribute.</returns>
    public static IEnumerable<XElement> GetAtomLinks(this XElement element, string rel)
    {
      // The string cast turns a missing rel into null, so links without rel match only a null rel
      // argument.
      return element.GetAtomLinks().Where(link => (string)link.Attribute("rel") == rel);
    }

    /// <summary>
    /// Get an enumerable of strings containing the target URI's of all atom links having the 
    /// 'rel' attribute equal to the 'rel' parameter.
    /// </summary>
    /// <param name="element">The element to check for atom links.</param>
    /// <param name="rel">The 'rel' attribute name to filter after.</param>
    /// <returns>An IEnumerable containing all the URI's of all the links that are connected
    /// to the specified 'rel' attribute.</returns>
    public static IEnumerable<string> GetAtomLinkUris(this XElement element, string rel)
    {
      // A link without an href throws NullReferenceException here, because the attribute is read
      // without a null check; empty hrefs are skipped.
      return
        element.GetAtomLinks(rel).Select(link => link.Attribute("href")).Where(attribute => !String.IsNullOrEmpty(attribute.Value)).
          Select(attribute => attribute.Value);
    }

    /// <summary>
    /// Get the master template URI from the element. This method requires that one and only one
    /// master template link is present.
    /// </summary>
    /// <param name="element">The element containing the master template link to be extracted.</param>
    /// <returns>The URI extracted if any are present, otherwise InvalidOperationException is thrown.</returns>
    public static string GetMasterTemplateUri(this XElement element)
    {
      // Single() throws InvalidOperationException on zero links and also on two or more.
      return element.GetAtomLinkUris("master_template").Single();
    }
  }
}
