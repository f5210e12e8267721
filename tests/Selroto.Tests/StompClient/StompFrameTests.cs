/*
 * Fixes how StompFrame parses and serialises text. Parsing takes the command line, the
 * colon-separated headers and the body after the blank line, and drops the trailing 0x04.
 * Serialising writes "name: value" and no terminator. Missing parts give empty strings and no
 * headers, a line without a colon is ignored, and the first of a repeated header wins.
 */
using System.Collections.Generic;
using System.Text;
using Stomp.Client;
using Xunit;

namespace Selroto.Tests.StompClient
{
  public class StompFrameTests
  {
    [Fact]
    public void ParsedFrameGivesItsPartsAndSerialisesBack()
    {
      var frame = new StompFrame("MESSAGE\r\ndestination:/topic/changelog\r\nmessage-id: 7\r\n\r\n{\"id\":1}\u0004");
      Assert.Equal("MESSAGE", frame.Command);
      // The space after the colon in "message-id: 7" is trimmed from the value.
      Assert.Equal(new Dictionary<string, string> { { "destination", "/topic/changelog" }, { "message-id", "7" } }, frame.Headers);
      Assert.Equal("{\"id\":1}", frame.Body);

      var text = "MESSAGE\r\ndestination: /topic/changelog\r\nmessage-id: 7\r\n\r\n{\"id\":1}";
      // ToString always adds a space after each colon and leaves out the 0x04, so its output
      // differs from the parsed input.
      Assert.Equal(text, frame.ToString());
      Assert.Equal(Encoding.UTF8.GetBytes(text), frame.ToUtf8Bytes());
    }

    [Fact]
    public void MissingPartsGiveEmptyValuesAndTheFirstRepeatedHeaderWins()
    {
      var empty = new StompFrame("");
      Assert.Equal("", empty.Command);
      Assert.Empty(empty.Headers);
      Assert.Equal("", empty.Body);

      var bare = new StompFrame("DISCONNECT");
      Assert.Equal("DISCONNECT", bare.Command);
      Assert.Empty(bare.Headers);
      Assert.Equal("", bare.Body);

      var noHeaders = new StompFrame("SEND\r\n\r\nhi");
      Assert.Empty(noHeaders.Headers);
      Assert.Equal("hi", noHeaders.Body);

      // The "novalue" line is skipped, and the later "ack:2" does not replace "ack:1".
      var repeated = new StompFrame("MESSAGE\r\nack:1\r\nnovalue\r\nack:2\r\n\r\n");
      Assert.Equal(new Dictionary<string, string> { { "ack", "1" } }, repeated.Headers);
    }
  }
}
