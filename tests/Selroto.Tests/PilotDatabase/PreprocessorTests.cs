/*
 * Checks which lines of a query survive ConnectionBase's directive preprocessing for a given set
 * of tags.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Selroto.Pilot.Database;
using Xunit;

namespace Selroto.Tests.PilotDatabase
{
  public class PreprocessorTests
  {
    /// <summary>
    /// A back end whose only query is the given text, with the "_postgres" tag of the PostgreSQL one.
    /// </summary>
    private sealed class TextConnection : ConnectionBase
    {
      private readonly string text;

      public TextConnection(string text)
      {
        this.text = text;
      }

      public string Run(IDictionary<string, bool> tags)
      {
        // Carriage returns and trailing newlines are removed so the comparison ignores line-ending
        // handling.
        return PreprocessCommandText(tags, "query").Replace("\r", "").TrimEnd('\n');
      }

      protected override StreamReader CreateCommandTextReader(string queryName)
      {
        return new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));
      }

      protected override void AddSqlProcessDirectives(IDictionary<string, bool> ifTags)
      {
        ifTags.Add("_postgres", true);
      }
    }

    [Fact]
    public void DirectiveLines_AreKeptOnlyWhenEveryTagMatches()
    {
      var query = new TextConnection("select 1\n-- a --#if on\n-- b --#if !on\n-- c --#if on _postgres\n-- d --#if off _postgres\n-- e --#if _oracle !off\n-- plain comment");
      // Tags are on=true, off=false and _postgres=true. Lines a and c are kept with their leading
      // "-- " removed. Lines b, d and e are dropped, and e goes without _oracle ever being
      // supplied.
      Assert.Equal("select 1\na --#if on\nc --#if on _postgres\n-- plain comment", query.Run(new Dictionary<string, bool> { { "on", true }, { "off", false } }));
      // Without "off", evaluating the lines that name it throws KeyNotFoundException.
      Assert.Throws<KeyNotFoundException>(() => query.Run(new Dictionary<string, bool> { { "on", true } }));
    }
  }
}
