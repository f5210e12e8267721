/*
 * Tests the wrappers that carry host objects into the process. Host history actions run through
 * the process-wide HistoryManager, IndexableDictionary wraps its source map while InteropList
 * copies its source list, and trace events are forwarded to a host logger. The recording classes
 * implement the host interfaces and keep what they receive so the tests can assert on it. The test
 * class belongs to the Mse xUnit collection, so it does not run in parallel with other tests in
 * that collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Selroto.Mse.History;
using Selroto.Mse.Interop.Wpf;
using Xunit;
using IHistoryAction = Selroto.Mse.Interop.Wpf.IHistoryAction;

namespace Selroto.Tests.MseInterop
{
  /// <summary>A host action that records what is done with it.</summary>
  internal sealed class RecordingAction : IHistoryAction
  {
    /// <summary>
    /// Holds "do" and "undo" entries in call order.
    /// </summary>
    public readonly List<string> Calls = new List<string>();
    public string Label;
    public bool FailOnDo;
    public string GetLabel() { return Label; }
    /// <summary>
    /// The call is recorded before the throw, so a failing action still shows up in Calls.
    /// </summary>
    public void DoAction() { Calls.Add("do"); if (FailOnDo) throw new InvalidOperationException("no"); }
    public void UndoAction() { Calls.Add("undo"); }
  }

  /// <summary>A host log that records its debug lines.</summary>
  internal sealed class RecordingLog : IPluginLoggerListener
  {
    public readonly List<string> Lines = new List<string>();
    public void LogDebug(string msg, DateTime time) { Lines.Add(msg); }
    public void LogInfo(string msg, DateTime time) { }
    public void LogWarning(string msg, DateTime time) { }
    public void LogError(string msg, DateTime time) { }
    public bool LogUnhandledException(string fullMessage, DateTime time) { return false; }
  }

  [Collection("Mse")]
  public class InteropCarrierTests
  {
    [Fact]
    public void HostActionsAreDoneUndoneAndRedoneThroughTheProcessHistory()
    {
      var module = new HistoryManagerGuestModule();
      // The GUID makes the label unique because HistoryManager is a shared instance whose undo
      // text may hold entries from other tests.
      var action = new RecordingAction { Label = "move page " + Guid.NewGuid() };
      module.AddAndDoAction(action);
      // The undo text is "Undo " followed by the action's label.
      Assert.Equal("Undo " + action.Label, HistoryManager.GetInstance().CurrentUndoAction);
      module.Undo();
      module.Redo();
      // Redo calls DoAction again, so the action sees do, undo, do.
      Assert.Equal(new[] { "do", "undo", "do" }, action.Calls);

      var failing = new RecordingAction { Label = "bad " + Guid.NewGuid(), FailOnDo = true };
      // The exception from DoAction reaches the caller of AddAndDoAction.
      Assert.Throws<InvalidOperationException>(() => module.AddAndDoAction(failing));
      // Even though DoAction threw, the action was added to the history and is the current undo.
      Assert.Equal("Undo " + failing.Label, HistoryManager.GetInstance().CurrentUndoAction);
      module.Undo();
    }

    [Fact]
    public void TheDictionaryWrapsAndTheListCopies()
    {
      var map = new Dictionary<string, string> { { "a", "1" } };
      // IndexableDictionary keeps working on map itself, so SetValue writes into map and later
      // changes to map show through.
      var dictionary = new IndexableDictionary(map);
      dictionary.SetValue("b", "2");
      map["a"] = "9";
      Assert.Equal("2", map["b"]);
      Assert.Equal(2, dictionary.Count());
      Assert.Equal("a", dictionary.GetKeyAt(0));
      Assert.Equal("9", dictionary.GetValueAt(0));
      // A missing key throws instead of returning null.
      Assert.Throws<KeyNotFoundException>(() => dictionary.GetValue("c"));

      var source = new List<string> { "x" };
      // InteropList takes a copy, so "y" added to the source later is not seen; the list holds x
      // and z.
      var list = new InteropList(source);
      source.Add("y");
      list.Add("z");
      Assert.Equal(2, list.Count());
      Assert.Equal("z", list.GetItemAt(1));
      Assert.Throws<ArgumentOutOfRangeException>(() => list.GetItemAt(2));
    }

    [Fact]
    public void OnlyErrorAndVerboseTraceEventsReachTheHostLog()
    {
      var log = new RecordingLog();
      var listener = new DebugLoggingTraceListener(log);
      listener.TraceEvent(null, "Src", TraceEventType.Error, 0, "x");
      listener.TraceEvent(null, "Src", TraceEventType.Warning, 0, "w");
      listener.TraceEvent(null, "Src", TraceEventType.Information, 0, "i");
      listener.TraceEvent(null, "Src", TraceEventType.Verbose, 0, "{0}+{1}", 1, 2);
      listener.TraceData(null, "Src", TraceEventType.Verbose, 0, "d1", "d2");
      // Error and Verbose events are forwarded as "source: message" with format arguments applied,
      // while Warning and Information are dropped. TraceData logs each data item as its own line.
      Assert.Equal(new[] { "Src: x", "Src: 1+2", "Src: d1", "Src: d2" }, log.Lines);
      // A format string that refers to a missing argument throws FormatException out of
      // TraceEvent.
      Assert.Throws<FormatException>(() => listener.TraceEvent(null, "Src", TraceEventType.Error, 0, "{1}", 1));
      Assert.Throws<ArgumentNullException>(() => new DebugLoggingTraceListener(null));
    }

    [Fact]
    public void ASecondHostLogReplacesTheFirst()
    {
      var module = new PluginLoggerGuestModule();
      var first = new RecordingLog();
      var second = new RecordingLog();
      // The mark is unique, so lines traced by other tests cannot match it.
      var mark = "swap " + Guid.NewGuid();
      module.RegisterLogger(first);
      // The second registration replaces the first, so only the second log receives the trace.
      module.RegisterLogger(second);
      // Trace.TraceError goes through the process's Trace listeners, which is how the registered
      // log receives the line.
      try { Trace.TraceError(mark); }
      finally { module.RegisterLogger(null); }
      Assert.DoesNotContain(first.Lines, line => line.Contains(mark));
      Assert.Single(second.Lines, line => line.Contains(mark));
    }
  }
}
