/*
 * Tests MediaProcessorInterop's keyword rules and VerifyAndProcess using small in-memory fakes of
 * the interop interfaces. An HttpStandIn serves a PNG and records each request. VerifyAndProcess
 * checks keywords before it fetches anything. An image whose pixel ratio matches the destination
 * comes back with its own URIs, and a video comes back with its asset XML as MediaUri. A ratio
 * that needs cropping fails when no crop ingest URI is set.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Selroto.Media.Interop.Wpf;
using Selroto.Media.Interop.Wpf.Exceptions;
using Selroto.Tests.Web;
using Xunit;

namespace Selroto.Tests.MediaInteropWpf
{
  public class MediaProcessorTests
  {
    /// <summary>
    /// Wraps the array it is given, so Count and ElementAt read straight from that array.
    /// </summary>
    private sealed class Strings : IStringEnumerator
    {
      private readonly string[] items;
      public Strings(params string[] items) { this.items = items; }
      public int Count { get { return items.Length; } }
      public string ElementAt(int index) { return items[index]; }
    }

    /// <summary>
    /// Both keyword lists start empty, so a test sets only the rules it needs. Empty lists place no
    /// keyword restriction.
    /// </summary>
    private sealed class Restrictions : IMediaRestrictions
    {
      public int DestWidth { get; set; }
      public int DestHeight { get; set; }
      public bool AlwaysUseCropTool { get; set; }
      public bool ResizeWhenCropping { get; set; }
      public bool MustHaveAllKeywords { get; set; }
      public IStringEnumerator RequiredKeywords { get; set; } = new Strings();
      public IStringEnumerator DisallowedKeywords { get; set; } = new Strings();
      public bool AllowCropAspectOverride { get; set; }
    }

    /// <summary>
    /// MediaType defaults to "image", so only the video case has to set it.
    /// </summary>
    private sealed class Media : IMediaInfo
    {
      public string MediaType { get; set; } = "image";
      public string ThumbUri { get; set; }
      public string MediaUri { get; set; }
      public string PreviewUri { get; set; }
      public string AssetUri { get; set; }
      public string AssetXml { get; set; }
      public string CropIngestUri { get; set; }
      public IStringEnumerator Keywords { get; set; } = new Strings();
    }

    /// <summary>
    /// Makes an all-default bitmap of the given size; only its width and height matter to the
    /// processor.
    /// </summary>
    private static byte[] Png(int width, int height)
    {
      using (var bitmap = new Bitmap(width, height))
      using (var stream = new MemoryStream())
      {
        bitmap.Save(stream, ImageFormat.Png);
        return stream.ToArray();
      }
    }

    [Fact]
    public void VerifyAndProcess_AcceptsMediaOfTheTargetRatio()
    {
      using (var server = new HttpStandIn(r => new Reply(200, "image/png", null) { Bytes = Png(160, 90) }))
      {
        // 160x90 has the same 16:9 ratio as the 1920x1080 destination. The required "news" matches
        // the media's "News" because the keyword comparison ignores case.
        var image = new Media { MediaUri = server.At("media/pic.png").ToString(), ThumbUri = "http://thumb/pic", Keywords = new Strings("News", "sport") };
        var restrictions = new Restrictions { DestWidth = 1920, DestHeight = 1080, RequiredKeywords = new Strings("news") };

        var result = new MediaProcessorInterop().VerifyAndProcess(restrictions, image);

        Assert.Equal(image.MediaUri, result.MediaUri);
        Assert.Equal("http://thumb/pic", result.ThumbUri);
        // Exactly one request reaches the server, for the media path; the thumb URI is passed
        // through without being fetched.
        Assert.Equal("/media/pic.png", server.Requests.Single().Path);

        // A video with the same keywords returns AssetXml in place of a media URI.
        var video = new Media { MediaType = "video", MediaUri = image.MediaUri, AssetXml = "<asset/>", Keywords = image.Keywords };
        Assert.Equal("<asset/>", new MediaProcessorInterop().VerifyAndProcess(restrictions, video).MediaUri);
      }
    }

    [Theory]
    [InlineData(false, "a,b", "", "A", true)]   // any required keyword is enough, case-insensitive
    [InlineData(true, "a,b", "", "a", false)]   // all mode needs every required keyword
    [InlineData(true, "a,b", "", "b,A,c", true)]
    [InlineData(true, "a", "x", "a,X", false)]  // a disallowed keyword wins over the required ones
    [InlineData(false, "", "x", "y", true)]
    [InlineData(true, "", "", "", true)]        // no restriction accepts anything
    [InlineData(false, "a", "", "", false)]
    public void HasValidKeywords_AppliesTheKeywordRules(bool all, string required, string disallowed, string keywords, bool expected)
    {
      // Each row gives all-mode, required, disallowed, media keywords and the expected result.
      // List turns "" into an empty list, so "no restriction" rows pass no keywords at all.
      var restrictions = new Restrictions { MustHaveAllKeywords = all, RequiredKeywords = List(required), DisallowedKeywords = List(disallowed) };
      Assert.Equal(expected, new MediaProcessorInterop().HasValidKeywords(restrictions, new Media { Keywords = List(keywords) }));
    }

    [Fact]
    public void VerifyAndProcess_RejectsWithoutDownloadOrCropsWithoutService()
    {
      using (var server = new HttpStandIn(r => new Reply(200, "image/png", null) { Bytes = Png(100, 100) }))
      {
        var processor = new MediaProcessorInterop();
        // The 100x100 media is 1:1 and carries the single keyword "x". The first call rejects it
        // through the disallowed "X", ignoring case. The second call asks for 16:9, which needs
        // the crop tool, and CropIngestUri is never set.
        var media = new Media { MediaUri = server.At("pic.png").ToString(), Keywords = new Strings("x") };

        // Invalid keywords: null, and the media is never fetched.
        Assert.Null(processor.VerifyAndProcess(new Restrictions { DisallowedKeywords = new Strings("X") }, media));
        // No request was made, which shows the keyword check runs before any download.
        Assert.Empty(server.Requests);

        // Another ratio needs the crop tool, which needs a crop service.
        Assert.Throws<CropServiceUriException>(() => processor.VerifyAndProcess(new Restrictions { DestWidth = 16, DestHeight = 9 }, media));
      }
    }

    /// <summary>
    /// RemoveEmptyEntries makes an empty string an empty list rather than a list holding one empty
    /// keyword.
    /// </summary>
    private static Strings List(string commaSeparated)
    {
      return new Strings(commaSeparated.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
    }
  }
}
