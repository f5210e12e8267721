/*
 * Exercises the model and payload interop types: a model is loaded from schema XML, instantiated
 * into a payload, and that payload's fields are read, written, copied and refreshed from linked
 * Atom entries. Each test builds its own payload through NewPayload. The refresh tests read
 * entries written into a temporary directory that lives for one test instance. The asynchronous
 * refresh test swaps in a queueing synchronization context, so the completion callback runs only
 * when the test pumps it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Selroto.Tests.Vdf;
using Selroto.Vdf.Interop;
using Xunit;

namespace Selroto.Tests.VdfInterop
{
  public class VdfInteropTests : IDisposable
  {
    /// <summary>
    /// Namespace shared by the model XML and the payload XML the tests load.
    /// </summary>
    private const string Ns = "http://www.selroto.com/types";

    /// <summary>
    /// A model with two fields. title has a media type, a suggest-scoped feed collection and the
    /// default value Hi. rows is a list field with its own nested schema.
    /// </summary>
    internal const string ModelXml =
      "<model xmlns='" + Ns + "'><schema>" +
      "<fielddef name='title' mediatype='text/plain'><choice scope='suggest'><collection src='http://127.0.0.1/feed' select='title'/></choice><value>Hi</value></fielddef>" +
      "<fielddef name='rows'><listdef><schema><fielddef name='x'/></schema></listdef></fielddef></schema></model>";

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own directory under the temp
    /// path; the constructor creates it and Dispose removes it with everything inside.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "vdf-interop-" + Guid.NewGuid().ToString("N"));

    public VdfInteropTests()
    {
      Directory.CreateDirectory(dir);
    }

    public void Dispose()
    {
      Directory.Delete(dir, true);
    }

    /// <summary>Writes Selroto.Vdf's test Atom entry, titled "Breaking news", and gives its file URI.</summary>
    private string WriteEntry()
    {
      return RefreshTests.WriteEntry(dir, "entry.xml").AbsoluteUri;
    }

    /// <summary>
    /// Loads ModelXml into a fresh model and instantiates it, so the returned payload starts with
    /// title set to its default, Hi.
    /// </summary>
    private static IVdfPayload NewPayload()
    {
      var model = new VdfModelGuestModule();
      model.Load(ModelXml);
      return model.Instanciate();
    }

    [Fact]
    public void ModelLoadsSavesInstantiatesAndMerges()
    {
      var model = new VdfModelGuestModule();
      // Before any Load, Save gives an empty string rather than XML.
      Assert.Equal(string.Empty, model.Save());
      model.Load(ModelXml);

      Assert.True(XNode.DeepEquals(XElement.Parse(ModelXml), XElement.Parse(model.Save())));
      // Only title is expected in the space-separated field names; the list field rows is not
      // listed.
      Assert.Equal("title", model.Instanciate().GetFieldNames());
      // Passing null as the extra model gives back the same model instance, not a new one.
      Assert.Same(model, model.CreateModelWithExtraFields(null));

      var other = new VdfModelGuestModule();
      other.LoadFromSceneInfoXml("<element><schema><field name='extra' type='text'/></schema></element>");
      // Fields from the scene-info model come after the model's own, giving "title extra".
      Assert.Equal("title extra", model.CreateModelWithExtraFields(other).Instanciate().GetFieldNames());
      Assert.Throws<ArgumentNullException>(() => model.Load(""));
    }

    [Fact]
    public void PayloadFieldsAreReadWrittenAndMerged()
    {
      var payload = NewPayload();
      payload.Load("<payload xmlns='" + Ns + "'><field name='title'><value>Loaded</value></field></payload>");

      var title = payload.GetField("title");
      Assert.Equal("Loaded", title.GetValue());
      Assert.Equal("text/plain", title.MediaType);
      // Linked because the fielddef holds a choice with a collection; GetFeedUri then gives that
      // collection's src.
      Assert.True(title.IsLinkedToFeed);
      Assert.False(title.IsValueXml);
      Assert.Equal("http://127.0.0.1/feed", title.GetFeedUri());
      Assert.Equal("title", XElement.Parse(title.GetFieldDefXml()).Attribute("name").Value);
      title.SetValue("Set");
      title.SetOriginUri("http://127.0.0.1/o");
      // The auto description follows the title value just set.
      Assert.Equal("Set", payload.GetAutoDescription());
      Assert.Contains("Set", payload.Save());

      // A field from a second payload takes the saved state of the first, both the value and the
      // origin URI.
      var copy = NewPayload().GetField("title");
      copy.Load(title.Save());
      Assert.Equal("Set", copy.GetValue());
      Assert.Equal("http://127.0.0.1/o", copy.GetOriginUri());
      copy.SetOriginUri("");
      Assert.Equal("", copy.GetOriginUri());

      var rows = payload.GetField("rows");
      // rows is a list field, so reading it as a single value throws.
      Assert.Throws<InvalidOperationException>(() => rows.GetValue());
      Assert.False(rows.IsLinkedToFeed);
    }

    [Fact]
    public void RefreshLinkedDataUpdatesAndReportsEachFailure()
    {
      var payload = NewPayload();
      payload.GetField("title").SetOriginUri(WriteEntry());
      var callback = new Callback();

      // The origin URI points at the Atom entry file, so the refresh replaces the title value with
      // the entry's title.
      payload.RefreshLinkedData(callback);

      Assert.Equal("Breaking news", payload.GetField("title").GetValue());
      Assert.Empty(callback.Errors);

      // The callback is reused, so exactly one error after the second refresh means the missing
      // file was reported once and the first refresh reported nothing.
      payload.GetField("title").SetOriginUri(new Uri(Path.Combine(dir, "missing.xml")).AbsoluteUri);
      payload.RefreshLinkedData(callback);
      Assert.Single(callback.Errors);
    }

    [Fact]
    public void RefreshLinkedDataAsyncReportsOnTheCallersContext()
    {
      var previous = SynchronizationContext.Current;
      var context = new QueueContext();
      // Posted completions now wait in this context until RunOne is called. The finally block puts
      // the previous context back so other tests on this thread are unaffected.
      SynchronizationContext.SetSynchronizationContext(context);
      try
      {
        var payload = NewPayload();
        payload.GetField("title").SetOriginUri(WriteEntry());

        var done = new Callback();
        payload.RefreshLinkedDataAsync(done);
        context.RunOne();
        // The refreshed result arrives as a payload through OnFinished, while the payload the
        // refresh was started on keeps its default Hi.
        Assert.Equal("Breaking news", done.Finished.GetField("title").GetValue());
        Assert.Equal("Hi", payload.GetField("title").GetValue());

        var canceled = new Callback();
        // Canceling right away still posts a completion, or RunOne would time out; that completion
        // reports OnCanceled and never OnFinished.
        payload.RefreshLinkedDataAsync(canceled).Cancel();
        context.RunOne();
        Assert.True(canceled.Canceled);
        Assert.Null(canceled.Finished);

        var e = Assert.Throws<NullReferenceException>(() => payload.RefreshLinkedDataAsync(null));
        Assert.Equal("Callback is not set.", e.Message);
      }
      finally
      {
        SynchronizationContext.SetSynchronizationContext(previous);
      }
    }

    /// <summary>
    /// Records each callback so the tests can check which of finished, error and canceled arrived.
    /// </summary>
    private class Callback : IVdfPayloadRefreshCallback
    {
      public readonly List<string> Errors = new List<string>();
      public IVdfPayload Finished;
      public bool Canceled;
      public void OnFinished(IVdfPayload payload) { Finished = payload; }
      public void OnError(string message) { Errors.Add(message); }
      public void OnCanceled() { Canceled = true; }
    }

    /// <summary>Holds posted work until the test runs it, as a host's message loop would.</summary>
    private class QueueContext : SynchronizationContext
    {
      private readonly Queue<Action> queue = new Queue<Action>();

      /// <summary>
      /// Posts can come from worker threads, so the queue is locked both here and in RunOne.
      /// </summary>
      public override void Post(SendOrPostCallback d, object state)
      {
        lock (queue) queue.Enqueue(() => d(state));
      }

      /// <summary>
      /// Polls every 10 ms, up to 1000 times (about ten seconds). It runs the first queued item on
      /// the calling thread and returns, or throws if nothing was posted by then.
      /// </summary>
      public void RunOne()
      {
        for (var i = 0; i < 1000; i++)
        {
          Action work = null;
          lock (queue) if (queue.Count > 0) work = queue.Dequeue();
          if (work != null)
          {
            work();
            return;
          }
          Thread.Sleep(10);
        }
        throw new TimeoutException("Nothing was posted.");
      }
    }
  }
}
