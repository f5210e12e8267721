/*
 * Tests how properties marked with binding attributes on NotifyPropertyChangedBase objects follow
 * elements of the tree held by MseTestServer. A bound object picks up the seeded values and later
 * remote changes. Its own changes go to the server as numbered commands. Binding targets can
 * follow a reference element or an inline entry, and setting a property can create a missing
 * element. One test uses an asynchronous connection whose callbacks only run when its
 * QueueDispatcher is pumped. The others use SyncPlainTalk, whose effects show as soon as the call
 * returns.
 */
using System.Threading.Tasks;
using Selroto.Collections;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.ListenerTree;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlParser;
using Xunit;

namespace Selroto.Tests.Mse
{
  /// <summary>
  /// Classes in the same xUnit collection do not run in parallel, so the Mse test classes never
  /// overlap.
  /// </summary>
  [Collection("Mse")]
  public class BindingTests
  {
    public class Item : NotifyPropertyChangedBase
    {
      string v;
      [BindAttribute("v")] public string V { get { return v; } set { Set(ref v, value); } }
    }

    /// <summary>
    /// X maps to an attribute, T to the text of child "t", and Items to the children of "items",
    /// keyed by element name.
    /// </summary>
    public class Obj : NotifyPropertyChangedBase
    {
      string x, t;
      readonly ObservableDictionary<string, Item> items = new ObservableDictionary<string, Item>();
      [BindAttribute("x")] public string X { get { return x; } set { Set(ref x, value); } }
      [BindText(SubPath = "t")] public string T { get { return t; } set { Set(ref t, value); } }
      [BindChildren(SubPath = "items")] public ObservableDictionary<string, Item> Items { get { return items; } }
    }

    /// <summary>
    /// ByRef expects a ref element naming another path. Inline, with CanBeInline set, may be bound
    /// directly to an entry in place.
    /// </summary>
    public class Targets : NotifyPropertyChangedBase
    {
      Item byRef, inline;
      [BindTarget(SubPath = "ref", CanBeInline = false)] public Item ByRef { get { return byRef; } set { Set(ref byRef, value); } }
      [BindTarget(SubPath = "inline", CanBeInline = true)] public Item Inline { get { return inline; } set { Set(ref inline, value); } }
    }

    public class Deep : NotifyPropertyChangedBase
    {
      string r;
      /// <summary>
      /// The three-level SubPath lets a test show that setting R creates the levels missing under
      /// an existing ancestor.
      /// </summary>
      [BindText(SubPath = "p/q/r")] public string R { get { return r; } set { Set(ref r, value); } }
    }

    /// <summary>
    /// Gives /obj an x attribute of 1, a child "t" with text "tt", and an "items" list holding i1
    /// with v = a.
    /// </summary>
    const string Seed = "<entry name='/'><entry name='obj' x='1'><entry name='t'>tt</entry>"
      + "<entry name='items'><entry name='i1' v='a'/></entry></entry></entry>";

    [Fact]
    public void BoundObjectFollowsTheServerAndSendsItsChangesBack()
    {
      using (var server = new MseTestServer(Seed))
      {
        // With this dispatcher, server updates reach the bound objects only while PumpUntil runs,
        // so every check of remote state follows a pump.
        var disp = new QueueDispatcher();
        var mse = new MseConnection(disp);
        var obj = new Obj();
        var dispatcher = new ElementDispatcher(obj, mse, "/obj");
        mse.Connect(server.Host);
        // The wait also covers Capabilities, so the connection has finished its start-up reads
        // before the test goes on.
        Assert.True(disp.PumpUntil(() => obj.X == "1" && mse.Capabilities.IsComplete));
        Assert.Equal("tt", obj.T);
        Assert.Equal("a", obj.Items["i1"].V);
        Assert.True(dispatcher.Exists);

        // A second, synchronous connection plays another client; its edits reach obj only through
        // server notifications.
        var other = new MseConnection(new SyncPlainTalk());
        other.Connect(server.Host);
        other.SetAttribute("/obj", "x", "2");
        other.SetChildText("/obj/t", "t2");
        other.SetAttribute("/obj/items/i1", "v", "b");
        Assert.True(disp.PumpUntil(() => obj.X == "2" && obj.T == "t2" && obj.Items["i1"].V == "b"));

        // The expected lines carry this connection's rising command ids, so these edits must stay
        // in this order.
        obj.X = "3";
        server.WaitFor("2 set attribute /obj x 3");
        obj.T = "t3";
        server.WaitFor("3 set text /obj/t t3");
        obj.Items.Add("i2", new Item { V = "c" });
        server.WaitFor("4 insert /obj/items/i2");
        // The inserted element carries the new item's v value, so the whole child is sent, not
        // just its name.
        Assert.Equal("<entry name=\"items\"><entry name=\"i1\" v=\"b\"/><entry name=\"i2\" v=\"c\"/></entry>", server.Get("/obj/items"));
        obj.Items.Remove("i1");
        server.WaitFor("5 delete /obj/items/i1");

        // Renaming the element through its name attribute re-keys the dictionary and keeps the
        // same item value.
        other.SetAttribute("/obj/items/i2", "name", "i9");
        Assert.True(disp.PumpUntil(() => obj.Items.ContainsKey("i9") && !obj.Items.ContainsKey("i2")));
        Assert.Equal("c", obj.Items["i9"].V);

        // Once /obj is removed, the dispatcher reports that it no longer exists. X goes back to an
        // empty string, not null, and the item dictionary is emptied.
        other.RemovePath("/obj");
        Assert.True(disp.PumpUntil(() => !dispatcher.Exists));
        Assert.Equal("", obj.X);
        Assert.Empty(obj.Items);
        mse.Disconnect();
      }
    }

    [Fact]
    public void SettingAPropertyCreatesItsMissingElementBelowADeepAncestor()
    {
      // /deep/p/q exists but has no "r" child yet.
      using (var server = new MseTestServer("<entry name='/'><entry name='deep'><entry name='p'><entry name='q'/></entry></entry></entry>"))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        var deep = new Deep();
        mse.Load(deep, "/deep", true);
        deep.R = "x";
        // Setting R created r under q with the text as its content.
        Assert.Equal("<entry name=\"q\"><entry name=\"r\">x</entry></entry>", server.Get("/deep/p/q"));
      }
    }

    [Fact]
    public void VdomParserEndsOnEmptyInput()
    {
      // Running the call on a task with a 5-second wait turns a parser that never returns into a
      // failed test instead of a hung run.
      var next = Task.Run(() => VdomParser.Create(string.Empty).NextElement(0));
      Assert.True(next.Wait(5000), "NextElement did not return");
      Assert.False(next.Result);
    }

    [Fact]
    public void TargetsFollowAReferenceOrAnInlineElement()
    {
      // Substring(16) strips the leading root tag from Seed, so /obj is added under the same root
      // after /t, and Seed's closing tags close the root.
      using (var server = new MseTestServer("<entry name='/'><entry name='t'><ref name='ref'>/obj/items/i1</ref><entry name='inline' v='in'/></entry>" + Seed.Substring(16)))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        var targets = new Targets();
        mse.Load(targets, "/t", true);
        Assert.Equal("a", targets.ByRef.V);
        Assert.Equal("in", targets.Inline.V);
        // On a synchronous connection these edits are visible at once. ByRef sees the change to
        // /obj/items/i1 because it follows the reference's target.
        mse.SetAttribute("/obj/items/i1", "v", "b");
        mse.SetAttribute("/t/inline", "v", "in2");
        Assert.Equal("b", targets.ByRef.V);
        Assert.Equal("in2", targets.Inline.V);
        // Setting a property on the inline target writes back to /t/inline.
        targets.Inline.V = "in3";
        Assert.Contains("v=\"in3\"", server.Get("/t/inline"));
      }
    }
  }
}
