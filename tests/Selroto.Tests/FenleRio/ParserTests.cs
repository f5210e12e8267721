/*
 * Calls the reply parsers, the rewindable byte reader and the static reply readers directly with
 * handmade bytes and text, without any connection. ParseResponse returns null while a reply is
 * incomplete and reports the byte count it needs; otherwise it returns a response and the bytes
 * consumed. ParseRequest turns a request into the bytes sent.
 */
using System;
using System.Linq;
using System.Text;
using Selroto.FenleRio.Client;
using Selroto.FenleRio.Client.Parsers;
using Selroto.FenleRio.Commands;
using Selroto.FenleRio.Image;
using Selroto.FenleRio.Interfaces;
using Xunit;

namespace Selroto.Tests.FenleRio
{
  /// <summary>The engine reply parsers the commander's jobs rest on, fed with bytes and text directly.</summary>
  public class ParserTests
  {
    /// <summary>
    /// A text request with id 4, used by the tests that need some request to parse against.
    /// </summary>
    static readonly VizRequest Text = new VizRequest { Id = 4, ResponseType = QueryType.Text, Request = "X" };

    /// <summary>
    /// Encodes the input as UTF-8 and parses it from offset 0, handing back the read and needed
    /// counts.
    /// </summary>
    static IVizResponse Parse(IResponseParser parser, IVizRequest request, string input, out int read, out int needed)
    {
      return parser.ParseResponse(request, Encoding.UTF8.GetBytes(input), 0, out read, out needed);
    }

    [Fact]
    public void TextRepliesNeedTheirTerminatorAndANumericId()
    {
      int read, needed;
      var parser = new TextQueryParser();
      // Without the terminating zero byte the reply is incomplete, so null comes back.
      Assert.Null(Parse(parser, Text, "4 partial", out read, out needed));
      // Parsing stops at the first zero byte. "4 a b" plus its terminator is 6 bytes; the id 4 is
      // read before the first space and the rest is the payload. "5 next" is left for a later
      // call.
      var reply = (VizResponse<string>)Parse(parser, Text, "4 a b\05 next", out read, out needed);
      Assert.Equal(new object[] { 4L, "a b", 6 }, new object[] { reply.Id, reply.PayLoad, read });
      // A non-numeric id throws FormatException, and a reply without a space to split id from
      // payload throws ArgumentException.
      Assert.Throws<FormatException>(() => Parse(parser, Text, "x y\0", out read, out needed));
      Assert.Throws<ArgumentException>(() => Parse(parser, Text, "lonely\0", out read, out needed));
      // A text request goes out as id, space, request and a zero byte, while an icon request is
      // sent without its id.
      Assert.Equal("4 X\0", Encoding.UTF8.GetString(parser.ParseRequest(Text)));
      Assert.Equal("peak_get_icon a\0", Encoding.UTF8.GetString(parser.ParseRequest(new VizRequest { Id = 4, ResponseType = QueryType.Icon, Request = "peak_get_icon a" })));
    }

    [Fact]
    public void IconRepliesWaitForAllPixelsOrReadAsErrorText()
    {
      int read, needed;
      var parser = new IconQueryParser();
      var icon = new VizRequest { Id = 4, ResponseType = QueryType.Icon, Request = "peak_get_icon a" };
      // Two bytes are less than the four-byte size header, so four are needed.
      Assert.Null(parser.ParseResponse(icon, new byte[] { 0, 2 }, 0, out read, out needed));
      Assert.Equal(4, needed);
      // The header 0,2,0,2 gives width 2 and height 2. At three bytes a pixel that makes 4 + 2*2*3
      // = 16 bytes needed, and only seven are there.
      Assert.Null(parser.ParseResponse(icon, new byte[] { 0, 2, 0, 2, 1, 2, 3 }, 0, out read, out needed));
      Assert.Equal(16, needed);
      // A reply that starts as text is read as an error. "4 ERROR no such icon" is 20 bytes plus
      // the terminator, hence 21 read, and the message drops the id.
      var error = (VizResponse<VizRawIcon>)Parse(parser, icon, "4 ERROR no such icon\0", out read, out needed);
      Assert.True(error.Failed);
      Assert.Equal("ERROR no such icon", error.ErrorMessage);
      Assert.Equal(21, read);
    }

    [Fact]
    public void SnapshotRepliesFollowTheirStatus()
    {
      int read, needed;
      var parser = new SnapshotQueryParser();
      var capture = new VizRequest { Id = 4, ResponseType = QueryType.Capture, Request = "RENDERER SNAPSHOT 0 0 BGRA 8 x PNG" };
      // A zero status in the first four bytes fails the capture without consuming anything.
      var failed = (VizResponse<VizSnapshot>)parser.ParseResponse(capture, new byte[] { 0, 0, 0, 0 }, 0, out read, out needed);
      Assert.True(failed.Failed);
      Assert.Equal(0, read);
      // A non-zero status with too little after it asks for the full 14-byte header.
      Assert.Null(parser.ParseResponse(capture, new byte[] { 1, 0, 0, 0, 80 }, 0, out read, out needed));
      Assert.Equal(14, needed);
      var header = new byte[] { 1, 0, 0, 0, 80, 78, 71, 0, 0, 0, 3, 0, 0, 0 };
      // With the header complete, it announces three data bytes, raising the need to 14 + 3 = 17.
      Assert.Null(parser.ParseResponse(capture, header, 0, out read, out needed));
      Assert.Equal(17, needed);
      // Once all 17 bytes are there, the formats come from the header and the last three bytes
      // become the image data.
      var image = (VizResponse<VizSnapshot>)parser.ParseResponse(capture, header.Concat(new byte[] { 7, 8, 9 }).ToArray(), 0, out read, out needed);
      Assert.Equal(new object[] { CaptureFormat.Png, SnapshotFormat.Bgra, 17 }, new object[] { image.PayLoad.CaptureFormat, image.PayLoad.ByteOrder, read });
      Assert.Equal(new byte[] { 7, 8, 9 }, image.PayLoad.SnapshotData);
      // A text reply is again taken as an error message without its id.
      var text = (VizResponse<VizSnapshot>)Parse(parser, capture, "4 ERROR format\0", out read, out needed);
      Assert.Equal("ERROR format", text.ErrorMessage);
    }

    [Fact]
    public void ReaderHandsBackRewoundBytesFirst()
    {
      var reader = new RewindableByteReader(new System.IO.MemoryStream(Encoding.ASCII.GetBytes("abcdefgh")));
      // One read of 100 returns all 8 bytes the stream has.
      Assert.Equal(8, reader.Read(100).Result.Count);
      // Puts back the last five bytes read, "defgh". A second rewind before any read is refused.
      reader.Rewind(5);
      Assert.Throws<InvalidOperationException>(() => reader.Rewind(1));
      var part = reader.Read(2).Result;
      Assert.Equal("de", Encoding.ASCII.GetString(part.Array, part.Offset, part.Count));
      // Put-back bytes are handed out first and alone: the read returns only the three left of
      // them, nothing more from the stream.
      part = reader.Read(100).Result;
      Assert.Equal("fgh", Encoding.ASCII.GetString(part.Array, part.Offset, part.Count));
      // Only bytes of the last read can be put back, and that read returned three.
      Assert.Throws<ArgumentOutOfRangeException>(() => reader.Rewind(4));
      // The stream is at its end, so a read returns no bytes.
      Assert.Equal(0, reader.Read(100).Result.Count);
    }

    [Fact]
    public void ReaderKeepsUnreadPutBackBytesWhenRewoundAgain()
    {
      var reader = new RewindableByteReader(new System.IO.MemoryStream(Encoding.ASCII.GetBytes("abcdefgh")));
      reader.Read(100).Wait();
      reader.Rewind(5);
      reader.Read(2).Wait();
      // After "de" is read from the put-back bytes, rewinding one byte puts "e" in front of the
      // still unread "fgh".
      reader.Rewind(1);
      var part = reader.Read(100).Result;
      Assert.Equal("efgh", Encoding.ASCII.GetString(part.Array, part.Offset, part.Count));
    }

    [Theory]
    [InlineData("news 1 {news/top 1700000000}")]
    [InlineData("news {news/top 1700000000} 1")]
    public void FolderFlagIsReadBeforeOrAfterTheChildren(string reply)
    {
      // The bare 1 marks the entry as a folder with subfolders wherever it stands, and the braced
      // entry is its one child.
      var detail = VizDetail.ParseText(reply);
      Assert.Equal(new object[] { "news", true, true }, new object[] { detail.Path, detail.IsFolder, detail.HasSubFolders });
      Assert.Equal("news/top", detail.Items.Single().Path);
      Assert.False(detail.Items.Single().IsFolder);
    }

    [Fact]
    public void DirectorRepliesInTheirDocumentedForm()
    {
      // The third group is not a director and is skipped. The second director's duration is 13 - 3
      // = 10 seconds, the difference of the first two numbers in its braces.
      var directors = VizDirectorData.ParseDirectors(
        "{DIRECTOR 0 \"Director 1\" #101 { 0.0 157680000.0 4 } { #101 0.0 0 0 #100 100.0 0 0 #102 1.7976931348623157E+308 0 0 }} " +
        "{DIRECTOR 1 \"Director 2\" #201 { 3.0 13.0 2 } { }} {NOT A DIRECTOR}").ToList();

      Assert.Equal(new[] { 0, 1 }, directors.Select(d => d.Number));
      Assert.Equal(new[] { 101L, 201L }, directors.Select(d => d.Id));
      Assert.Equal(new[] { TimeSpan.FromSeconds(157680000), TimeSpan.FromSeconds(10) }, directors.Select(d => d.Duration));
      // An empty reply gives no directors.
      Assert.Empty(VizDirectorData.ParseDirectors(""));
    }

    [Theory]
    [InlineData("KEYFRAME {KeyframeEvent_1} 101.0 IN BEGIN", "KeyframeEvent_1, in, 101")]
    [InlineData("KEYFRAME EVENT {KeyframeEvent_2} 179.5 OUT END", "KeyframeEvent_2, out, 179.5")]
    [InlineData("KEYFRAME CKeyframeEvent {K} 1.0 IN BEGIN extra", "K, in, 1")]
    public void KeyframeRepliesInBothDocumentedForms(string reply, string expected)
    {
      // Both forms give name, direction and time, with or without EVENT or another word between
      // KEYFRAME and the braced name. The time is printed without a trailing .0, and words after
      // BEGIN or END are ignored.
      Assert.Equal(expected, VizKeyframe.Parse(reply).ToString());
    }

    [Theory]
    [InlineData("KEYFRAME EVENT {K} 1.0 IN")]
    [InlineData("FRAME {K} 1.0 IN BEGIN")]
    public void OtherRepliesAreNoKeyframe(string reply)
    {
      // A missing BEGIN or END, or another leading word, gives the shared Empty instance rather
      // than a new object.
      Assert.Same(VizKeyframe.Empty, VizKeyframe.Parse(reply));
    }

    [Fact]
    public void ArchiveObjectsLeaveOutDescriptionsAndFonts()
    {
      var reply = "C:/Users/Public/Documents/Viz Artist/Scenes/SceneA.viz_data{Style projects {SceneA SceneC}} " +
        "C:/Users/Public/Documents/Viz Artist/Projects/ProjectB.viz_data{Base projects {ProjectB}} BASE_FONT{Anton} BASE_FONT{Arial} BASEFONT{ ... }";

      // Only the names inside the braces after the projects word are taken, in reply order; font
      // entries yield none.
      var objects = VizArchiveCommands.ParseIsImportableResponse(reply).ToList();

      Assert.Equal(new[] { "SceneA", "SceneC", "ProjectB" }, objects);
      // The archive path is always quoted, while an object name is quoted only when it holds a
      // space, as the next line shows.
      Assert.Equal("ARCHIVE IMPORT_FORCE \"C:/a b.via\" SceneA SceneC ProjectB", VizArchiveCommands.GetImportCommand("C:/a b.via", objects));
      Assert.Equal("ARCHIVE IMPORT_FORCE \"C:/a.via\" \"SCENE*news/lower third\" GEOM*ball", VizArchiveCommands.GetImportCommand("C:/a.via", new[] { "SCENE*news/lower third", "GEOM*ball" }));
      Assert.Equal("MAIN IS_IMPORTABLE \"C:/a b.via\"", VizArchiveCommands.GetIsImportableCommand("C:/a b.via"));
      // An empty archive path is refused.
      Assert.Throws<ArgumentException>(() => VizArchiveCommands.GetIsImportableCommand(""));
    }

    [Theory]
    [InlineData("my clip 10 250 25", true, "my clip", 10)]
    [InlineData("10 250 25", false, null, 0)]
    public void ClipStatusNamesMayHoldSpaces(string message, bool parsed, string name, int frame)
    {
      ClipStatusMessage status;
      // The last three tokens are numbers, the first of them the current frame, and every word
      // before them forms the clip name. With no name left, TryParse fails and the status is null.
      Assert.Equal(parsed, ClipStatusMessage.TryParse(message, out status));
      Assert.Equal(name, status == null ? null : status.ClipName);
      Assert.Equal(frame, status == null ? 0 : status.CurrentFrame);
    }
  }
}
