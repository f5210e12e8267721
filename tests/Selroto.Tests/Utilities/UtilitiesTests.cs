/*
 * Exercises the shared utility types: the logger with level filtering, sub-loggers and its
 * handlers, exception formatting, frame-based time codes, the calculator, natural string ordering
 * and drag object serialisation. Handlers in the logging facts push each line into a
 * BlockingCollection. Take then reads those lines with a bounded wait per line, so a missing line
 * fails an assertion instead of blocking the run. Each fact builds its own objects, and the file
 * fact deletes the log file it creates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selroto.Utilities.DragDrop;
using Selroto.Utilities.General;
using Selroto.Utilities.Logging;
using Xunit;

namespace Selroto.Tests.Utilities
{
  public class UtilitiesTests
  {
    /// <summary>
    /// Its type name lacks the Exception suffix, so ExceptionToMessage writes it as "Exception
    /// Timeout: x", where a suffixed type gives "Exception: top".
    /// </summary>
    private class Timeout : Exception
    {
      public Timeout(string message) : base(message) { }
    }

    /// <summary>
    /// Pulls up to count lines, waiting at most five seconds for each one. It returns early with
    /// fewer lines when a wait runs out, so a missing entry fails the count check instead of
    /// hanging.
    /// </summary>
    private static List<string> Take(BlockingCollection<string> received, int count)
    {
      var got = new List<string>();
      string line;
      while (got.Count < count && received.TryTake(out line, 5000))
      {
        got.Add(line);
      }
      return got;
    }

    [Fact]
    public void LoggerFiltersByLevelAndSubLoggersForwardWithTheirPrefix()
    {
      var received = new BlockingCollection<string>();
      var main = new Logger().AddHandler(new DelegateHandler(received.Add));
      main.SetLevel(LogLevel.Info);
      var sub = new Logger();
      // The sub-logger forwards only Warning and above into main, each line prefixed with "sub: ".
      // So sub.Info is dropped and sub.Error arrives as "ERROR: sub: broken".
      main.AddSubLogger(sub, LogLevel.Warning, "sub: ");

      // Of these five calls only Info, the sub-logger's Error and Exception pass the filters,
      // which gives three lines.
      main.Debug("hidden");
      main.Info("shown");
      sub.Info("sub info is below the threshold");
      sub.Error("broken");
      main.Exception(new InvalidOperationException("outer", new ArgumentException("inner")));

      var got = Take(received, 3);
      Assert.Equal(3, got.Count);
      Assert.EndsWith("INFO: shown", got[0]);
      Assert.EndsWith("ERROR: sub: broken", got[1]);
      Assert.Contains("ERROR: InvalidOperationException: outer", got[2]);
      // Inner exceptions are written first: ArgumentException must appear before the last mention
      // of the outer InvalidOperationException.
      Assert.True(got[2].IndexOf("ArgumentException") < got[2].LastIndexOf("InvalidOperationException"));
      // A short extra wait shows that no fourth line was queued.
      Assert.False(received.TryTake(out _, 200));

      main.Dispose();
      // Once disposed, the logger throws on further logging rather than ignoring it.
      Assert.Throws<ObjectDisposedException>(() => main.Info("late"));
    }

    [Fact]
    public void AThrowingHandlerDoesNotStopTheLoggingWorker()
    {
      var received = new BlockingCollection<string>();
      var broken = new Logger().AddHandler(new DelegateHandler(m => { throw new InvalidOperationException(m); }));
      var working = new Logger().AddHandler(new DelegateHandler(received.Add));
      broken.Error("first");
      working.Error("second");
      // The working logger's line must still arrive even though the broken logger's handler threw
      // on its own entry.
      Assert.Single(Take(received, 1));
      broken.Dispose();
      working.Dispose();
    }

    [Fact]
    public void FileHandlerWritesEachEntryToItsLogFile()
    {
      var done = new BlockingCollection<string>();
      var file = new FileHandler("test-");
      // The delegate handler shows that both entries reached the handlers before the file is read
      // back.
      var logger = new Logger().AddHandler(file).AddHandler(new DelegateHandler(done.Add));
      try
      {
        logger.Warning("first line");
        logger.Error("second line");
        Assert.Equal(2, Take(done, 2).Count);
        var text = file.ReadBackFile();
        Assert.Contains("WARNING: first line", text);
        Assert.Contains("ERROR: second line", text);
        // Log files are created under the common log path.
        Assert.StartsWith(Util.CommonLogPath(), file.FileName);
      }
      finally
      {
        // Cleanup runs even when an assertion fails: the logger first, then the handler through
        // IDisposable, then the file itself.
        logger.Dispose();
        ((IDisposable)file).Dispose();
        File.Delete(file.FileName);
      }
    }

    [Fact]
    public void ExceptionToMessageListsInnerExceptionsBeforeOuter()
    {
      var text = new Exception("top", new TimeoutException("deep")).ExceptionToMessage();
      Assert.StartsWith("Exception: top", text);
      Assert.StartsWith("Exception Timeout: x", new Timeout("x").ExceptionToMessage());
      // Section headers use full type names, and the inner TimeoutException section precedes the
      // outer one.
      Assert.True(text.IndexOf("=====System.TimeoutException=====") < text.IndexOf("=====System.Exception====="));
    }

    [Fact]
    public void TimeCodeParsesEachFormatAndAddsAndSubtracts()
    {
      // A bare number is seconds. Parsed codes run at 25 frames per second (1 s plus 5 frames is
      // 30 below), so 1.5 s is 37.5 frames, printed as 38, which is 1 s and 13 frames.
      Assert.Equal("00:00:01:13", TimeCode.Parse("1.5").ToString());
      Assert.Equal(30, TimeCode.Parse("00:00:01:05").GetFrames());
      // A dot after the seconds gives a decimal fraction of a second, not frames: 1.48 × 25 = 37
      // frames.
      Assert.Equal(37, TimeCode.Parse("00:00:01.48").GetFrames());
      // 59 s 10 frames plus 15 frames is 59 s 25 frames, which carries into exactly one minute at
      // 25 fps.
      Assert.Equal(new TimeCode(0, 1, 0, 0), TimeCode.Parse("00:00:59:10") + TimeCode.Parse("00:00:00:15"));
      // Subtraction may go negative: 0 − 30 frames = −30.
      Assert.Equal(-30, (new TimeCode(0, 0, 0, 0) - TimeCode.Parse("00:00:01:05")).GetFrames());
      Assert.Equal(TimeSpan.FromSeconds(2), new TimeCode(0, 0, 2, 0, 50).ToTimeSpan());
      // An empty string parses to zero rather than failing.
      Assert.Equal(new TimeCode(0, 0, 0, 0), TimeCode.Parse(""));

      Assert.Throws<OverflowException>(() => TimeCode.Parse("99999999"));
      TimeCode tc;
      // TryParse reports false and leaves the out value null for "1:2".
      Assert.False(TimeCode.TryParse("1:2", out tc));
      Assert.Null(tc);
      // Adding codes built with different fifth arguments, 25 against 30, throws a plain
      // Exception.
      Assert.Throws<Exception>(() => new TimeCode(0, 0, 1, 0, 25) + new TimeCode(0, 0, 1, 0, 30));
      Assert.Throws<ArgumentOutOfRangeException>(() => new TimeCode(0.0));
    }

    [Fact]
    public void DropFrameTimeCodesSkipTwoFrameNumbersEachMinuteButTheTenth()
    {
      // At 29.97 drop-frame numbering skips labels ;00 and ;01 at each minute not divisible by
      // ten. So frame 1800 reads 00:01:00;02, and the semicolon marks drop frame.
      var oneMinute = new TimeCode(1800, 29.97);
      Assert.Equal("00:01:00;02", oneMinute.ToString());
      Assert.Equal(1800, oneMinute.GetFrames());
      // Ten minutes are 10×60×30 = 18000 nominal labels minus 9 minutes × 2 skipped labels = 17982
      // frames. The tenth minute skips nothing, giving ;00.
      var tenMinutes = new TimeCode(17982, 29.97);
      Assert.Equal("00:10:00;00", tenMinutes.ToString());
      Assert.Equal(17982, TimeCode.Parse("00:10:00;00", 29.97).GetFrames());
    }

    [Fact]
    public void CalculatorEvaluatesWithPrecedenceAndRejectsBadInput()
    {
      double result;
      Assert.True(Calculator.TryCalculate("(1+2)*3", out result));
      Assert.Equal(9, result);
      // Multiplication and division bind tighter: 1 + 2*3 − 4/2 = 1 + 6 − 2 = 5.
      Assert.True(Calculator.TryCalculate("1+2*3-4/2", out result));
      Assert.Equal(5, result);
      // An unclosed bracket fails and sets the result to NaN.
      Assert.False(Calculator.TryCalculate("(1+2", out result));
      Assert.True(double.IsNaN(result));
      // Unknown identifiers and empty input are rejected too.
      Assert.False(Calculator.TryCalculate("2*x", out result));
      Assert.False(Calculator.TryCalculate("", out result));
    }

    [Fact]
    public void CalculatorRejectsNumbersWithNoOperatorBetweenThem()
    {
      double result;
      // Two numbers with only a space between them are rejected rather than joined.
      Assert.False(Calculator.TryCalculate("2 3", out result));
      Assert.True(double.IsNaN(result));
    }

    [Fact]
    public void NaturalOrderComparesDigitRunsAsNumbers()
    {
      // Null sorts first, and digit runs compare by value, so a2 precedes a10 and "news 4"
      // precedes news18 because 4 < 18.
      var names = new[] { "a10", "b", "a2", "news 4", null, "news18" }.OrderBy(s => s, NaturalStringComparer.Default).ToList();
      Assert.Equal(new[] { null, "a2", "a10", "b", "news 4", "news18" }, names);
      // The space before the digit run makes no difference to the comparison.
      Assert.Equal(0, NaturalStringComparer.Default.Compare("news 4", "news4"));
      Assert.True(NaturalStringComparer.Default.Compare("x99999999999999999999", "x100000000000000000000") > 0);
    }

    [Fact]
    public void DragObjectRoundTripsThroughXml()
    {
      // Operation flags combine, and the readonly source flag and every entry must survive ToXml
      // and DragObjectFromXml.
      var drag = new DragObject(new DragObjectSource { IsReadonly = true }, DragDropOperation.Copy | DragDropOperation.Move);
      drag.XmlEntries.Add(new DragEntry("<element name=\"x\"/>", "Element", new Dictionary<string, string> { { "locked", "yes" } }));
      var xml = drag.ToXml();
      Assert.True(DragObject.IsSerialisedDragObject(xml));

      var back = DragObject.DragObjectFromXml(xml);
      Assert.Equal(DragDropOperation.Copy | DragDropOperation.Move, back.AllowedOperation);
      Assert.True(back.Source.IsReadonly);
      var entry = back.XmlEntries.Single();
      // The type reads back as "element" although "Element" was given. The data comes back
      // reformatted with a space before "/>".
      Assert.Equal("element", entry.Type);
      Assert.Equal("<element name=\"x\" />", entry.Data);
      Assert.Equal("yes", entry.AttributeMap["locked"]);
      Assert.True(back.HasXmlEntries);

      var link = new DragObject(new DragObjectSource(), DragDropOperation.Link | DragDropOperation.Insert);
      Assert.Equal(link.AllowedOperation, DragObject.DragObjectFromXml(link.ToXml()).AllowedOperation);
      // A dragobject element carrying only an operation attribute yields null.
      Assert.Null(DragObject.DragObjectFromXml("<dragobject operation=\"copy\"/>"));
    }

    [Fact]
    public void DragEntryAttributesKeepQuotesAndAmpersandsAndEqualEntriesMatchAsKeys()
    {
      var drag = new DragObject(new DragObjectSource(), DragDropOperation.Copy);
      // Quotes, an ampersand and angle brackets in an attribute value must survive escaping both
      // ways.
      drag.XmlEntries.Add(new DragEntry("<element/>", "element", new Dictionary<string, string> { { "playlistpath", "/news \"late\" & <sport>" } }));
      var back = DragObject.DragObjectFromXml(drag.ToXml());
      Assert.Equal("/news \"late\" & <sport>", back.XmlEntries.Single().AttributeMap["playlistpath"]);

      // Entries with the same data, type and null map are equal and hash alike, so one can be
      // found by another in a HashSet.
      var keys = new HashSet<DragEntry> { new DragEntry("/a", "group", null) };
      Assert.Contains(new DragEntry("/a", "group", null), keys);
    }

    [Fact]
    public void OperationNamesParseWithEitherSeparatorAndFallBackToMove()
    {
      // Operation names split on commas or spaces and ignore case. An unknown name falls back to
      // Move.
      Assert.Equal(DragDropOperation.Copy | DragDropOperation.Move, DragObject.OperationFromString("copy, move"));
      Assert.Equal(DragDropOperation.Insert | DragDropOperation.Reference, DragObject.OperationFromString("INSERT reference"));
      Assert.Equal(DragDropOperation.Move, DragObject.OperationFromString("fly"));
      // Both includes Copy but not Link.
      Assert.True(DragObject.HasOperation(DragDropOperation.Both, DragDropOperation.Copy));
      Assert.False(DragObject.HasOperation(DragDropOperation.Both, DragDropOperation.Link));
    }
  }
}
