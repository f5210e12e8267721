/*
 * Turns XML into OpenSearch description objects, accepting either an OpenSearch description or an
 * AtomPub service document that points to one. Parse first swaps a service document for the
 * description it links to. It then checks the root name and creates an AssetSearchDocument when a
 * media extension element is present, or an OpenSearchDocument otherwise, and lets that object
 * read the XML. The service-document helpers try three sources in order: collections with inline
 * categories in the selroto types scheme, then collections with Atom category element extensions,
 * then any OpenSearch link extension. They throw when none yields an address.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.ServiceModel.Syndication;
using Selroto.Web.Utilities;
using Selroto.Web.Extensions;
using System.Reactive.Linq;
using System.Diagnostics.Contracts;

namespace Selroto.Web.OpenSearch
{
	/// <summary>
	/// Holds only static methods and keeps no state between calls.
	/// </summary>
	public class OpenSearchParser
	{
		/// <summary>
		/// Parses the text without a base address or cancellation token; malformed XML surfaces as
		/// the XmlException from XDocument.Parse rather than as an AssetSearchException.
		/// </summary>
		public static OpenSearchDocument Parse (string data)
		{
			return Parse (XDocument.Parse (data));
		}

		/// <summary>
		/// Parse an OpenSearch document. Throws an AssetSearchException if it is invalid.
		/// </summary>
		/// <returns>The <see cref="OpenSearchDocument"/>.</returns>
		public static OpenSearchDocument Parse (XDocument document, CancellationToken cancel = default(CancellationToken), Uri documentUri = null)
		{
			// A service document is replaced by its linked description before any check runs, and
			// only once: a download that is itself a service document fails the root-name check
			// below. A missing root skips this branch and is reported by the next check.
			if (document.Root is object && document.Root.Name == XName.Get ("service", "http://www.w3.org/2007/app"))
				document = GetOpenSearchDocumentFromServiceDocument (document, cancel, documentUri);
				
			if (document.Root is null)
				throw new AssetSearchException ("Invalid OpenSearch description document: the root element is missing or the document is empty.");
			
			// Compares the full name, namespace included, so the right local name in another
			// namespace is still rejected, with both parts shown in the message.
			if (!document.Root.Name.Equals (OpenSearchDocument.OpenSearchDescriptionRootElementName))
				throw new AssetSearchException ("Invalid OpenSearch description document: Root element is \"" + document.Root.Name.LocalName + "\" Namespace is \"" + document.Root.Name.NamespaceName + "\"\n\nThe root element should be \"" + OpenSearchDocument.OpenSearchDescriptionRootElementName.LocalName + "\". The namespace should be \"" + OpenSearchDocument.OpenSearchDescriptionRootElementName.NamespaceName + "\"");

			OpenSearchDocument osDocument;
			
			// Whether this media element is present decides the result type; its absence is not an
			// error.
			XElement vizMediaElement = document.Root.Element (XName.Get ("media", AssetSearchConstants.MediaTypeExtensionNs));
			if (vizMediaElement is object) {
				// A media element counts only with at least one supports child.
				if (vizMediaElement.Element (XName.Get ("supports", AssetSearchConstants.MediaTypeExtensionNs)) is null)
					throw new AssetSearchException ("Invalid OpenSearch description document: One or more \"supports\"-elements must be present.");
				if (vizMediaElement.IsEmpty)
					throw new AssetSearchException ("Invalid OpenSearch description document: the <vizmedia:media> element is empty");
				
				osDocument = new AssetSearchDocument ();
			} else
				osDocument = new OpenSearchDocument ();
			
			// Parse the document
			osDocument.ParseDocument (document);
			// Typed as OpenSearchDocument even when it is an AssetSearchDocument, so callers need
			// a type test to reach asset members.
			return osDocument;
		}	
			
			
			public static OpenSearchDocument DownloadAndParse (Uri documentUri, CancellationToken cancel = default(CancellationToken))
		{
			// Asks the server for the OpenSearch description media type and passes documentUri on,
			// so relative links in a returned service document resolve against the address it came
			// from.
			return OpenSearchParser.Parse (WebRequestUtils.LoadXDocument (documentUri, "application/opensearchdescription+xml", cancel), cancel, documentUri);	
		}

		/// <summary>
		/// Returns the opensearch document uri pointed to from a ServiceDocument, the service document
		/// must have a link to the opensearch document as a link element extension.
		/// </summary>
		/// <returns>The opensearch document URI from a service document.</returns>
		public static IEnumerable<Uri> GetManyOpenSearchDocumentUriFromServiceDocument (Uri documentUri, XDocument document, params string[] searchTerms)
		{
			// The first path can return this list empty when matching collections exist but none
			// yields a usable address.
			var returnedUrls = new List<Uri> ();
			var serviceDocument = ServiceDocument.Load (document.CreateReader ());

			// A collection qualifies only if its inline categories in the selroto types scheme
			// include both one of the given search terms and "search". With no search terms none
			// qualifies, and lookup falls through to the category-extension path.
			var allGalleryServices = serviceDocument.Workspaces.SelectMany (workspace => workspace.Collections, (workspace, collection) => new { workspace, collection })
				.SelectMany (a => a.collection.Categories.OfType<InlineCategoriesDocument> (), (a, categoriesDocument) => new { a, categoriesDocument })
				.Select (a => new { a, cats = a.categoriesDocument.Categories })
				.Where (a => a.cats.Any (cat => searchTerms.Contains (cat.Name) && cat.Scheme == "http://www.selroto.com/types"))
				.Where (a => a.cats.Any (cat => cat.Name == "search" && cat.Scheme == "http://www.selroto.com/types"))
				.Select (a => a.a.a.collection)
			.ToList ();
			if (allGalleryServices.Any ()) {
				// Per collection, the first OpenSearch link extension wins over the collection's
				// own href, and a collection with neither is dropped.
				foreach (var url in allGalleryServices
					.Select (collection => new { collection, openSearchLink = collection.ElementExtensions.GetOpenSearchLinks ().FirstOrDefault () })
					.Where (a => a.collection.Link is object || a.openSearchLink is object)
					.Select (a => a.openSearchLink ?? a.collection.Link.ToString ())
				) {
					// An address that cannot form a Uri with documentUri is skipped rather than
					// failing the whole lookup.
					if (Uri.TryCreate (documentUri, url, out var uri))
						returnedUrls.Add (uri);
				}

				return returnedUrls;
			}

			// Second path: the first collection with an Atom category element extension whose term
			// is one of the search terms in the selroto scheme; unlike the first path, only one
			// collection is used.
			var collectionLink = serviceDocument.Workspaces.SelectMany (w => w.Collections).FirstOrDefault (col => col.ElementExtensions.Where (e => e.OuterName == "category" && e.OuterNamespace == AssetSearchConstants.AtomNs.NamespaceName).Select (e => e.GetObject<XElement> ()).Any (element => searchTerms.Contains ((string)element.Attribute ("term")) && (string)element.Attribute ("scheme") == "http://www.selroto.com/types"));
			
			if (collectionLink is null) {
				// Third path: the first OpenSearch link extension on any collection, whatever its
				// categories.
				var osDocUri = serviceDocument.Workspaces.SelectMany (w => w.Collections).SelectMany (c => c.ElementExtensions.GetOpenSearchLinks()).FirstOrDefault ();
				if (osDocUri is object) {
					// As in the matched-collection path, a relative address is resolved against
					// documentUri.
					returnedUrls.Add (Uri.TryCreate (documentUri, osDocUri, out var resolvedUri) ? resolvedUri : new Uri (osDocUri));
					return returnedUrls;
				} else {
					throw new Exception ("No categories in the service document have the asset category term and no opensearch link was found.");
					
				}
			} else {
				
				if (collectionLink.Link is null) {
					throw new Exception ("The collection link is empty.");
				} else {
				// Fetches the collection's feed synchronously with XDocument.Load, with no
				// cancellation token or base address, and takes the href of its first Atom link
				// typed as an OpenSearch description.
				string osDocUri = XDocument.Load (collectionLink.Link.ToString()).Root.Descendants (XName.Get ("link", AssetSearchConstants.AtomNs.NamespaceName)).Where (link => (string)link.Attribute ("type") == "application/opensearchdescription+xml").Select (link => (string)link.Attribute ("href")).FirstOrDefault ();
				
					if (osDocUri is null)
						throw new Exception ("There are no opensearch links in this document: " + collectionLink.Link);

				// The href is used as given, so a relative href makes the Uri constructor throw.
				returnedUrls.Add (new Uri (osDocUri));
					return returnedUrls;
				}
			}
		}

		/// <summary>
		/// Returns the first collection categorized as both asset and search whose accept list is
		/// non-empty and all images. For example, image/png with image/jpeg qualifies, while
		/// image/png with video/mp4, or an empty list, does not. Returns null when no collection
		/// qualifies.
		/// </summary>
		public static ResourceCollectionInfo GetAssetCollectionLink (ServiceDocument serviceDocument)
		{
			return serviceDocument.Workspaces
				.SelectMany (workspace => workspace.Collections, (workspace, collection) => new { workspace, collection })
				.SelectMany (a => a.collection.Categories.OfType<InlineCategoriesDocument> (), (a, categoriesDocument) => new { a, categoriesDocument })
				.Select (a => new { a, cats = a.categoriesDocument.Categories })
				.Select (a => new { a, accept = a.a.a.collection.Accepts })
				.Where (a => a.a.cats.Any (cat => cat.Name == "asset" && cat.Scheme == "http://www.selroto.com/types"))
				.Where (a => a.a.cats.Any (cat => cat.Name == "search" && cat.Scheme == "http://www.selroto.com/types"))
				.Where (a => a.accept.Count > 0 && a.accept.All (ac => ac.StartsWith ("image/")))
				.Select (a => a.a.a.a.collection)
			.FirstOrDefault ();
		}

		/// <summary>
		/// Single-result counterpart of GetManyOpenSearchDocumentUriFromServiceDocument with the
		/// term fixed to asset; it follows the same three lookup paths in the same order.
		/// </summary>
		internal static Uri GetOpenSearchDocumentUriFromServiceDocument (XDocument document, Uri documentUri)
		{
			var serviceDocument = ServiceDocument.Load (document.CreateReader ());

			var assetCollection = serviceDocument.Workspaces
				.SelectMany (workspace => workspace.Collections, (workspace, collection) => new { workspace, collection })
				.SelectMany (a => a.collection.Categories.OfType<InlineCategoriesDocument> (), (a, categoriesDocument) => new { a, categoriesDocument })
				.Select (a => new { a, cats = a.categoriesDocument.Categories })
				.Where (a => a.cats.Any (cat => cat.Name == "asset" && cat.Scheme == "http://www.selroto.com/types"))
				.Where (a => a.cats.Any (cat => cat.Name == "search" && cat.Scheme == "http://www.selroto.com/types"))
				.Select (a => a.a.a.collection)
			.FirstOrDefault ();

			if (assetCollection is object) {
				var openSearchDocUri = assetCollection.ElementExtensions.GetOpenSearchLinks ().FirstOrDefault ();
				// An OpenSearch link extension takes precedence over the collection's own link; if
				// neither exists, lookup continues with the extension-category fallback below. A
				// relative address is resolved against documentUri, when that is known.
				if (openSearchDocUri is object)
					return Uri.TryCreate (documentUri, openSearchDocUri, out var resolvedUri) ? resolvedUri : new Uri (openSearchDocUri);
				else if (assetCollection.Link is object)
					return Uri.TryCreate (documentUri, assetCollection.Link, out var resolvedLink) ? resolvedLink : assetCollection.Link;
			}

			// Used when no inline-categorized asset collection gave an address: matches Atom
			// category element extensions whose term is asset.
			var collectionLink = serviceDocument.Workspaces.SelectMany (w => w.Collections).FirstOrDefault (col => col.ElementExtensions.Where (e => e.OuterName == "category" && e.OuterNamespace == AssetSearchConstants.AtomNs.NamespaceName).Select (e => e.GetObject<XElement> ()).Any (element => (string)element.Attribute ("term") == "asset" && (string)element.Attribute ("scheme") == "http://www.selroto.com/types"));
			
			if (collectionLink is null) {
				var osDocUri = serviceDocument.Workspaces.SelectMany (w => w.Collections).SelectMany (c => c.ElementExtensions.GetOpenSearchLinks()).FirstOrDefault ();
				if (osDocUri is object)
					return Uri.TryCreate (documentUri, osDocUri, out var resolvedUri) ? resolvedUri : new Uri (osDocUri);
				else
					throw new Exception ("No categories in the service document have the asset category term and no opensearch link was found.");
			} else {
				
				if (collectionLink.Link is null) {
					throw new Exception ("The collection link is empty.");
				} else {
				// As in the many-result method, the collection feed is loaded without
				// cancellation, and its first OpenSearch description link's href is used
				// unresolved.
				string osDocUri = XDocument.Load (collectionLink.Link.ToString()).Root.Descendants (XName.Get ("link", AssetSearchConstants.AtomNs.NamespaceName)).Where (link => (string)link.Attribute ("type") == "application/opensearchdescription+xml").Select (link => (string)link.Attribute ("href")).FirstOrDefault ();

				if (osDocUri is null)
					throw new Exception ("There are no opensearch links in this document: " + collectionLink.Link);
					return new Uri (osDocUri);
			}
			}
		}

		/// <summary>
		/// Resolves the description address from the service document and downloads it with cancel;
		/// unlike DownloadAndParse, no accept type is sent.
		/// </summary>
		internal static XDocument GetOpenSearchDocumentFromServiceDocument (XDocument document, CancellationToken cancel, Uri documentUri)
		{
			var osDocUri = GetOpenSearchDocumentUriFromServiceDocument (document, documentUri);
			
			if (osDocUri is null)
				throw new Exception ("Found no opensearch links in the service document.");
			
			return WebRequestUtils.LoadXDocument (osDocUri, null, cancel);
						}
	}
}
