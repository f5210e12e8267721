/*
 * Tests finding publishing points from an Atom Publishing Protocol service document. The loader
 * takes a function from URI to XmlReader, which is backed here by a dictionary of in-memory
 * documents, so no network is used. The collection whose fixed categories carry the
 * publishing-point term is fetched as a feed. Without that term, a collection titled
 * "Undocumented: getPublishingPoints" in the PUBLISH workspace is used instead. Only feed entries
 * with a self link become points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Selroto.Mse.Profile;
using Xunit;

namespace Selroto.Tests.Mse
{
  public class PublishingPointTests
  {
    /// <summary>
    /// The first collection has no category and is not in the dictionary, so fetching it would
    /// throw KeyNotFoundException.
    /// </summary>
    const string Service = "<service xmlns='http://www.w3.org/2007/app' xmlns:atom='http://www.w3.org/2005/Atom'>"
      + "<workspace><atom:title>MEDIA</atom:title><collection href='http://h/other'><atom:title>Other</atom:title></collection>"
      + "<collection href='http://h/pp'><atom:title>Points</atom:title><categories fixed='yes'>"
      + "<atom:category term='publishing-point' scheme='http://www.selroto.com/types'/></categories></collection></workspace>"
      + "<workspace><atom:title>PUBLISH</atom:title><collection href='http://h/fallback'><atom:title>Undocumented: getPublishingPoints</atom:title></collection></workspace></service>";

    const string Feed = "<feed xmlns='http://www.w3.org/2005/Atom'><id>f</id><title>pp</title><updated>2020-01-01T00:00:00Z</updated>"
      + "<entry><id>urn:a</id><title>Store A</title><updated>2020-01-01T00:00:00Z</updated><link rel='self' href='http://h/pp/a'/></entry>"
      + "<entry><id>urn:b</id><title>No self</title><updated>2020-01-01T00:00:00Z</updated><link rel='alternate' href='http://h/pp/b'/></entry></feed>";

    static IList<PublishingPoint> Load(string service, string feedUri)
    {
      // Only the service URI and the expected feed URI resolve, so a passing test shows which
      // collection was read.
      var docs = new Dictionary<string, string> { { "http://h/service", service }, { feedUri, Feed } };
      return PublishingPoint.GetPublishingPointsFromServiceDocumentUri(new Uri("http://h/service"), u => XmlReader.Create(new StringReader(docs[u.AbsoluteUri])));
    }

    [Fact]
    public void ServiceDocumentGivesThePublishingPoints()
    {
      // The feed has two entries, but the one with only an alternate link is not returned.
      var point = Assert.Single(Load(Service, "http://h/pp"));
      Assert.Equal("Store A", point.Title);
      Assert.Equal("urn:a", point.Id);
      Assert.Equal("http://h/pp/a", point.Uri);
    }

    [Fact]
    public void WithoutTheCategoryTheFallbackCollectionIsUsedOrNoneIsFound()
    {
      // Changing the term makes the category collection no longer match, so the fallback
      // collection is read.
      var noCategory = Service.Replace("term='publishing-point'", "term='x'");
      Assert.Single(Load(noCategory, "http://h/fallback"));
      // With the PUBLISH workspace renamed as well, no collection matches, and the loader throws
      // NullReferenceException instead of returning an empty list.
      Assert.Throws<NullReferenceException>(() => Load(noCategory.Replace("PUBLISH", "x"), "http://h/fallback"));
    }
  }
}
