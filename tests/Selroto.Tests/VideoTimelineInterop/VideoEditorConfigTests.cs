/*
 * Tests how the editor settings store server addresses. Set addresses are parsed and normalized,
 * malformed ones are refused with the setting's name in the message, and the optional update
 * service address can be cleared.
 */
using System;
using Selroto.VideoTimeline.Interop.Wpf;
using Xunit;

namespace Selroto.Tests.VideoTimelineInterop
{
  /// <summary>The settings the host hands the video editor.</summary>
  public class VideoEditorConfigTests
  {
    [Fact]
    public void KeepsNormalizedAddressesAndRejectsMalformedOnes()
    {
      var config = new VideoEditorConfig();
      config.SetPreviewServerUri("HTTP://Preview:8080");
      config.SetPilotDataServerUri("http://data/api");
      config.SetTimelineUpdateServiceUri("http://tus/update");
      config.SetPreviewFramesPerSecond(2);

      // Scheme and host are lowercased and a trailing slash is added; the data server address
      // below comes back exactly as given.
      Assert.Equal("http://preview:8080/", config.GetPreviewServerUri());
      Assert.Equal("http://data/api", config.GetPilotDataServerUri());
      Assert.Equal("http://tus/update", config.GetTimelineUpdateServiceUri());
      Assert.Equal(2, config.GetPreviewFramesPerSecond());

      var error = Assert.Throws<UriFormatException>(() => config.SetPreviewServerUri("not a url"));
      Assert.Contains("preview_server_uri", error.Message);
      // A refused value leaves the previous address in place.
      Assert.Equal("http://preview:8080/", config.GetPreviewServerUri());
      Assert.Throws<UriFormatException>(() => config.SetPilotDataServerUri(""));
      Assert.Throws<ArgumentNullException>(() => config.SetPreviewServerUri(null));

      // Null clears the optional update service address to an empty string.
      config.SetTimelineUpdateServiceUri(null);
      Assert.Equal(string.Empty, config.GetTimelineUpdateServiceUri());
    }
  }
}
