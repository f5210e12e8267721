/*
 * Tests the PlainTalk encoder and its incremental parser. Fields are written separated by spaces
 * and ended by CRLF. Fields such as empty text or text holding spaces, braces or line breaks get a
 * {n} byte-count prefix, while plain and non-ASCII words are written bare. The parser keeps its
 * state between Process calls and raises Callback once for each complete message, whatever the
 * chunk sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selroto.Mse.MseClient.Protocol;
using Xunit;

namespace Selroto.Tests.Mse
{
  public class PlainTalkCodecTests
  {
    /// <summary>
    /// Feeds each chunk as UTF-8 bytes and collects the messages in callback order; a message may
    /// span several chunks.
    /// </summary>
    static List<string[]> Parse(PlainTalkParser parser, params string[] chunks)
    {
      var got = new List<string[]>();
      parser.Callback = m => got.Add(m.ToStringArray().ToArray());
      foreach (var c in chunks)
      {
        var b = Encoding.UTF8.GetBytes(c);
        parser.Process(b, b.Length);
      }
      return got;
    }

    [Fact]
    public void EscapedFieldsRoundTripThroughTheParserOneByteAtATime()
    {
      var fields = new[] { "0", "set", "text", "/a b", "", "x{y}\nz", "ÆØÅ" };
      var bytes = new PlainTalkMessage(fields).ToBytes();
      // The {6} counts bytes: x, {, y, }, the line break and z.
      Assert.Equal("0 set text {4}/a b {0} {6}x{y}\nz ÆØÅ\r\n", Encoding.UTF8.GetString(bytes));

      var got = new List<string[]>();
      var parser = new PlainTalkParser { Callback = m => got.Add(m.ToStringArray().ToArray()) };
      // Feeding single bytes forces the parser to carry partial fields and partial length prefixes
      // across calls.
      foreach (var b in bytes)
        parser.Process(new[] { b }, 1);
      Assert.Equal(fields, Assert.Single(got));
    }

    [Fact]
    public void ParserHandlesBracesSplitRawBlocksAndBareReturns()
    {
      // In the first message, {3} inside a field reads the next three bytes raw, across the chunk
      // boundary, and the field then continues, giving "ab cd". In the second, the five raw bytes
      // "x y\nz" also span chunks, and the lone \r before \r\n adds nothing.
      var got = Parse(new PlainTalkParser(), "1 ok a{3}b c", "d\r\n2 ok {5}x y", "\nz\r\r\n");
      Assert.Equal(new[] { "1", "ok", "ab cd" }, got[0]);
      Assert.Equal(new[] { "2", "ok", "x y\nz" }, got[1]);
    }

    [Fact]
    public void ParserRejectsBadLengthPrefixesAndClearDropsAPartialMessage()
    {
      // A prefix with a non-digit throws FormatException, and a count too large for an int throws
      // OverflowException.
      Assert.Throws<FormatException>(() => Parse(new PlainTalkParser(), "1 ok {1x}"));
      Assert.Throws<OverflowException>(() => Parse(new PlainTalkParser(), "1 ok {99999999999}"));

      var parser = new PlainTalkParser();
      // Only 4 of the 10 promised bytes arrive, so no message is raised; Clear drops that partial
      // state so "2 ok" parses alone, ended here by a bare line feed.
      var got = Parse(parser, "1 ok {10}half");
      parser.Clear();
      got.AddRange(Parse(parser, "2 ok\n"));
      Assert.Equal(new[] { "2", "ok" }, Assert.Single(got));
    }
  }
}
