/*
 * Checks that the HTML builder fills every placeholder of its page template, keeps scripts in the
 * order added, and leaves out the body when none is set.
 */
using Selroto.VideoTimeline.Controls.Wpf.MediaPlayer;
using Xunit;

namespace Selroto.Tests.VideoTimeline
{
  /// <summary>The player page assembled from the embedded template, scripts, styles and body.</summary>
  public class PlayerPageTests
  {
    [Fact]
    public void AssemblesThePagePiecesInOrderAndDropsAnUnsetBody()
    {
      var builder = new PilotVideoPlayerHtmlBuilder();
      builder.AddScript("var first;");
      builder.AddScript(builder.GetDefaultScript());
      builder.AddStyle(builder.GetDefaultStyle());
      builder.SetBody(builder.GetDefaultBody());
      var page = builder.Assemble();

      Assert.DoesNotContain("/*PLACEHOLDER*/", page);
      // Scripts appear in the order they were added, so the custom script precedes the default
      // one.
      Assert.True(page.IndexOf("<script>var first;</script>") < page.IndexOf("function invokeMediaPlayerMethod"));
      Assert.Contains("<video id=\"player\"", page);

      var bare = new PilotVideoPlayerHtmlBuilder().Assemble();
      // Without SetBody no body element is written, though the head still is.
      Assert.DoesNotContain("<body>", bare);
      Assert.Contains("<head>", bare);
    }
  }
}
