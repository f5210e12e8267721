/*
 * Exercises the in-memory PepTalk server by handing it already split command fields and checking
 * both its replies and the events it queues. Run sends the fields through ProcessMessage and
 * flattens the reply to strings, so each assertion compares plain arrays. A change that is
 * accepted queues an event on server.Messages whose first field is "*". A rejected command answers
 * "error" in field 1 and queues nothing, which the tests check by draining or counting that queue.
 */
using System.Linq;
using Selroto.Mse.MseClient.Protocol;
using Xunit;

namespace Selroto.Tests.Mse
{
  public class PepTalkServerTests
  {
    /// <summary>
    /// Field 0 of a reply echoes the request's field 0, field 1 is "ok" or "error", and any later
    /// fields carry the result.
    /// </summary>
    static string[] Run(PepTalkServer s, params string[] fields) { return s.ProcessMessage(fields).ToStringArray(); }

    [Fact]
    public void InsertAnswersOkAndQueuesTheEvent()
    {
      var server = new PepTalkServer();
      Assert.Equal(new[] { "1", "ok" }, Run(server, "1", "insert", "/a", "last", "<entry name='a'/>"));
      // The event shows the single-quoted attribute with double quotes, so the server writes the
      // XML back out rather than echoing the text it was sent.
      Assert.Equal(new[] { "*", "insert", "/a", "last", "<entry name=\"a\"/>" }, server.Messages.Dequeue().ToStringArray());
      // A is already taken under /, so the second insert still succeeds and names the node it
      // actually added in a third field.
      Assert.Equal(new[] { "2", "ok", "a#2" }, Run(server, "2", "insert", "/a", "last", "<entry name='a'/>"));
    }

    [Fact]
    public void PositionsAndMovesBelowItselfAreRejected()
    {
      var server = new PepTalkServer("<entry name='/'><entry name='a'><entry name='b'/></entry></entry>");
      // "before" needs an existing sibling as its reference, and "missing" is not one.
      Assert.Equal("error", Run(server, "1", "insert", "/c", "before", "missing", "<entry name='c'/>")[1]);
      // /a/b/a lies inside /a itself, so the move is refused.
      Assert.Equal("error", Run(server, "2", "move", "/a", "/a/b/a", "last")[1]);
      // "LastChild" is not an accepted position, while "last" is.
      Assert.Equal("error", Run(server, "3", "copy", "/a", "/c", "LastChild")[1]);
      Assert.Equal(new[] { "4", "error", "unknown command: frobnicate" }, Run(server, "4", "frobnicate", "/x"));
      Assert.Equal("<entry name=\"a\"><entry name=\"b\"/></entry>", Run(server, "5", "get", "/a")[2]);
      // A rejected move leaves the node where it was.
      Assert.Equal("error", Run(server, "6", "move", "/a/b", "/c", "middle")[1]);
      Assert.Equal("error", Run(server, "7", "move", "/a/b", "/c", "before", "missing")[1]);
      Assert.Equal("error", Run(server, "8", "move", "/a/b", "/a/b", "after", "b")[1]);
      Assert.Equal("<entry name=\"a\"><entry name=\"b\"/></entry>", Run(server, "9", "get", "/a")[2]);
      Assert.Empty(server.Messages);
    }

    [Fact]
    public void EnsurePathInsertsTheWholeMissingBranchOnce()
    {
      var server = new PepTalkServer("<entry name='/'><entry name='a'/></entry>");
      Run(server, "1", "ensure-path", "/a/b/c");
      // Only /a exists, so b and c go out as a single insert of b that already contains c, not as
      // one insert per level.
      Assert.Equal(new[] { "*", "insert", "/a/b", "last", "<entry name=\"b\"><entry name=\"c\"/></entry>" }, server.Messages.Single().ToStringArray());
      Run(server, "2", "ensure-path", "/a/b/c");
      Assert.Single(server.Messages);
    }

    [Fact]
    public void GetHonoursDepthAndXmlFilterAndReplaceOfTheRoot()
    {
      var server = new PepTalkServer();
      Run(server, "1", "replace", "/", "<entry name='/'><entry name='a' k='v'><entry name='b' m='n'/><entry name='c'/></entry></entry>");
      // Depth 0 keeps a's attributes but replaces its children with a count of them, here 2
      // element.
      Assert.Equal("<entry name=\"a\" k=\"v\">2 element</entry>", Run(server, "2", "get", "/a", "0")[2]);
      Assert.Equal("<entry name=\"a\" k=\"v\"><entry name=\"b\" m=\"n\"/><entry name=\"c\"/></entry>", Run(server, "3", "get", "/a")[2]);
      Assert.Equal("*", server.Messages.Dequeue()[0]);
      // The filter <f><b/></f> keeps only child b, so c drops out of the answer.
      Assert.Equal("<entry name=\"a\" k=\"v\"><entry name=\"b\" m=\"n\"/></entry>", Run(server, "4", "get", "/a", "<f><b/></f>")[2]);
    }
  }
}
