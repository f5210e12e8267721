/*
 * Tests TrioSettings reading a config subtree and its page restrictions, and FallbackPreviewServer
 * ensuring and filling its own path. It also tests the order of undo and redo in HistoryManager,
 * using a logging action. The MSE tests connect with SyncPlainTalk, so each check runs after the
 * server has applied the command.
 */
using System;
using System.Collections.Generic;
using Selroto.Mse.Config;
using Selroto.Mse.History;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Mse.Preview;
using Xunit;

namespace Selroto.Tests.Mse
{
  [Collection("Mse")]
  public class ConfigTests
  {
    /// <summary>
    /// Values appear in mixed forms: "true", "True", "no" and the number 5. The settings read them
    /// as booleans and an int. Tracing is present but empty.
    /// </summary>
    const string Seed = "<entry name='/'><entry name='config'>"
      + "<entry name='playlist'><entry name='enable_preview_server'>true</entry></entry>"
      + "<entry name='autofollow'><entry name='enabled'>true</entry><entry name='size'>5</entry></entry>"
      + "<entry name='restrictions'><entry name='page'><entry name='page:takeout'>True</entry><entry name='show:rename_page'>no</entry></entry></entry>"
      + "<entry name='tracing'/></entry></entry>";

    [Fact]
    public void TrioSettingsReadTheConfigAndTheRestrictions()
    {
      using (var server = new MseTestServer(Seed))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        var settings = new TrioSettings();
        settings.Load(mse, "/config");
        Assert.True(settings.IsComplete);
        Assert.True(settings.EnablePreviewServer);
        Assert.True(settings.AutoFollowEnabled);
        Assert.Equal(5, settings.AutoFollowSize);
        // No numerical-callup element exists in Seed, so the setting reads as false.
        Assert.False(settings.NumericalCallupMode);
        Assert.True(settings.UserRestrictions.TakeOut);
        Assert.False(settings.UserRestrictions.RenamePages);
        // page:takeout is true, yet asking for it under the "show" category gives false, so a
        // lookup has to match both parts.
        Assert.False(settings.UserRestrictions.GetRestriction("show", "page:takeout"));

        // The setter creates last_viz_engine_archive_location, which Seed does not contain.
        settings.LastVizEngineArchiveLocation = "/archives";
        Assert.Contains("/archives", server.Get("/config/last_viz_engine_archive_location"));
      }
    }

    [Fact]
    public void FallbackPreviewServerEnsuresItsPathAndWritesTheHost()
    {
      using (var server = new MseTestServer(Seed))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        var preview = new FallbackPreviewServer(mse);
        // Constructing the server alone sends ensure-path; WaitFor returns the matching command
        // line.
        Assert.EndsWith("ensure-path /config/preview_server", server.WaitFor("ensure-path /config/preview_server"));
        preview.PreviewServerHost = "http://ps:54000";
        Assert.Equal("<entry name=\"preview_server\"><entry name=\"host\">http://ps:54000</entry></entry>", server.Get("/config/preview_server"));
        // A second write replaces host's text instead of adding another host element.
        preview.PreviewServerHost = "http://other";
        Assert.Equal("<entry name=\"host\">http://other</entry>", server.Get("/config/preview_server/host"));
      }
    }

    /// <summary>
    /// Each call is logged before anything else, so a "bad" step is logged and then throws.
    /// </summary>
    class Step : IHistoryAction
    {
      public readonly List<string> Log;
      public Step(List<string> log, string label) { Log = log; Label = label; }
      public string Label { get; private set; }
      public void Do() { Log.Add("do " + Label); if (Label == "bad") throw new InvalidOperationException(); }
      public void Undo() { Log.Add("undo " + Label); }
    }

    [Fact]
    public void HistoryUndoesAndRedoesInOrder()
    {
      // The manager is a shared singleton, so the test first drains what earlier use left behind.
      var history = HistoryManager.GetInstance();
      while (history.CanUndo) history.Undo();
      var log = new List<string>();
      history.Do(new Step(log, "a"));
      Assert.Equal("Undo a", history.CurrentUndoAction);
      history.Undo();
      // With nothing to undo, the label is "Undo " with an empty action name.
      Assert.Equal("Undo ", history.CurrentUndoAction);
      Assert.Equal("Redo a", history.CurrentRedoAction);
      history.Redo();
      Assert.Equal(new[] { "do a", "undo a", "do a" }, log);

      history.Undo();
      // Doing a new action after an undo drops the redo branch.
      history.Do(new Step(log, "b"));
      Assert.False(history.CanRedo);
      Assert.Throws<InvalidOperationException>(() => history.Do(new Step(log, "bad")));
      // The failing action still became the current undo action.
      Assert.Equal("Undo bad", history.CurrentUndoAction);
    }
  }
}
