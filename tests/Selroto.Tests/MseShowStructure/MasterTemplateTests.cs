/*
 * Tests MasterTemplate loading and scene resolution. Template requires the concept alternative and
 * has two layers, front and back, each a one_of of reflinks keyed by concept and a layer value.
 * SceneInfos answers paths under /s/ with a scene-info element naming the path and every other
 * path with 404 and no XML. ResolveSceneInfos takes a context map and a defaults map and returns
 * one scene info for each layer it can resolve. ResolverWarnings collects a warning for each layer
 * that is skipped or that falls back to its first alternative.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Selroto.Mse.ShowStructure;
using Selroto.Utilities.General;
using Selroto.Vdf.Converters.Vdom;
using Xunit;

namespace Selroto.Tests.MseShowStructure
{
  public class MasterTemplateTests
  {
    class Result : IUriGetterResult
    {
      public string Content { get; set; }
      public byte[] ByteContent { get; set; }
      public HttpStatusCode Status { get; set; }
      public string RequestUri { get; set; }
      public Exception Exception { get; set; }
    }

    /// <summary>Scene infos by path; an unknown path answers 404.</summary>
    class SceneInfos : IUriGetter
    {
      public string BaseUri { get; set; }
      public IUriGetterResult GetUri(string uri)
      {
        // Only paths under /s/ are known; any other path gives 404 with the body "gone".
        var known = uri.StartsWith("/s/");
        // The scene element repeats the requested path, so each resolved ScenePath equals the URI
        // that was fetched.
        return new Result { RequestUri = uri, Status = known ? HttpStatusCode.OK : HttpStatusCode.NotFound,
          Content = known ? "<element><entry name='viz'><entry name='front'><entry name='scene'>" + uri + "</entry></entry></entry></element>" : "gone" };
      }
      /// <summary>
      /// Only GetUri is used by these tests.
      /// </summary>
      public IUriGetterResult DownloadData(string uri) { throw new NotSupportedException(); }
    }

    const string Template = "<template><entry name='required_alternatives'><entry name='concept'/></entry><entry name='layers'>"
      + "<one_of layer_alternative='front'><reflink concept='news' front='a'>/s/news_a</reflink><reflink concept='sport' front='a' variant=''>/s/sport_a</reflink></one_of>"
      + "<one_of layer_alternative='back'><reflink concept='news' back='b'>/s/news_b</reflink><reflink concept='sport' back='b'>/s/sport_b</reflink></one_of>"
      + "</entry></template>";

    static MasterTemplate Load()
    {
      var template = new MasterTemplate();
      template.Load(Template, new SceneInfos());
      return template;
    }

    static Dictionary<string, string> Map(params string[] kv)
    {
      var map = new Dictionary<string, string>();
      // Takes the arguments as key, value pairs; a repeated key keeps its last value.
      for (var i = 0; i < kv.Length; i += 2) map[kv[i]] = kv[i + 1];
      return map;
    }

    [Fact]
    public void LayersResolveToTheSceneInfosOfTheContext()
    {
      var template = Load();
      // RequiredAlternatives holds the names of the children of required_alternatives.
      Assert.Equal(new[] { "concept" }, template.RequiredAlternatives);
      // No defaults are given, so the context alone has to match each layer.
      var scenes = template.ResolveSceneInfos(Map("concept", "sport", "front", "a", "back", "b"), null);
      Assert.Equal(new[] { "/s/sport_a", "/s/sport_b" }, scenes.Select(s => ((SceneInfo)s).ScenePath));
      Assert.Empty(template.ResolverWarnings);
    }

    [Fact]
    public void MissingLayerKeysAndUnmatchedContextsGiveWarnings()
    {
      var template = Load();
      // The context has no back key and the defaults are empty, so front resolves and back is
      // skipped with one warning.
      var scenes = template.ResolveSceneInfos(Map("concept", "news", "front", "a"), Map());
      Assert.Equal(new[] { "/s/news_a" }, scenes.Select(s => ((SceneInfo)s).ScenePath));
      Assert.StartsWith("Resolving for layer: back", Assert.Single(template.ResolverWarnings));

      // "weather" matches no reflink, so both layers fall back to their first alternative, news,
      // and add two warnings; back takes its value b from the defaults.
      scenes = template.ResolveSceneInfos(Map("concept", "weather", "front", "a"), Map("back", "b"));
      Assert.Equal(new[] { "/s/news_a", "/s/news_b" }, scenes.Select(s => ((SceneInfo)s).ScenePath));
      Assert.Equal(2, template.ResolverWarnings.Count(w => w.StartsWith("Could not resolve scene, using first alternative")));
    }

    [Fact]
    public void AContextWithoutARequiredAlternativeResolvesNoLayer()
    {
      var template = Load();
      // With concept in neither map no layer resolves. Supplying concept through the defaults is
      // enough.
      Assert.Empty(template.ResolveSceneInfos(Map("front", "a", "back", "b"), null));
      var scenes = template.ResolveSceneInfos(Map("front", "a", "back", "b"), Map("concept", "news"));
      Assert.Equal(new[] { "/s/news_a", "/s/news_b" }, scenes.Select(s => ((SceneInfo)s).ScenePath));
    }

    [Fact]
    public void DefaultsBreakTiesInTheOrderConceptLayerVariant()
    {
      // The resolver matches on the layer key named "layer".
      var resolver = new SceneSelectorResolver("layer");
      foreach (var vars in new[] { Map("concept", "x", "variant", "v2"), Map("concept", "y", "variant", "v1") })
      {
        var alternative = new SceneSelectorAlternative { SceneInfoPath = vars["concept"] };
        foreach (var kv in vars) alternative.ContextVariables.Add(kv);
        resolver.Add(alternative);
      }
      // Alternative x has variant v2 and y has v1. The concept default x matches x, and that wins
      // over y's variant match because concept ranks before variant.
      Assert.Equal("x", resolver.ResolveSceneInfo(Map("layer", "l"), Map("variant", "v1", "concept", "x")).SceneInfoPath);
      // With only the variant default, y's v1 decides.
      Assert.Equal("y", resolver.ResolveSceneInfo(Map("layer", "l"), Map("variant", "v1")).SceneInfoPath);
      // An empty layer value resolves to null.
      Assert.Null(resolver.ResolveSceneInfo(Map("layer", ""), Map()));
    }

    [Fact]
    public void FailedFetchesThrowAndEmptyModelXmlGivesAnEmptyModel()
    {
      var alternative = new SceneSelectorAlternative { UriGetter = new SceneInfos(), SceneInfoPath = "/missing" };
      // Reading SceneInfo fetches /missing, and the 404 surfaces as a UriGetterException carrying
      // status NotFound.
      Assert.Equal(HttpStatusCode.NotFound, Assert.Throws<UriGetterException>(() => alternative.SceneInfo).Status);
      // Empty node XML still gives a model, and an empty model survives a round trip through node
      // XML.
      Assert.NotNull(MasterTemplate.GetModelFromNodeXml(""));
      Assert.NotNull(MasterTemplate.GetModelFromNodeXml(MasterTemplate.GetNodeXmlFromModel(new Selroto.Vdf.Modeling.Model())));
    }
  }
}
