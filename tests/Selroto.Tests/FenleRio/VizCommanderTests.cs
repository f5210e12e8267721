/*
 * Runs VizCommander against a VizMock on the loopback address, so each job's commands and reply
 * handling are checked end to end. The nested Engine gives the mock default replies for what
 * connecting asks and records every command the mock receives. It then offers either a connected
 * commander or a raw socket. Tests add their own reply rules before connecting, because connecting
 * starts the mock. Within and Received bound each wait to about 5 seconds, so a missing reply
 * fails a test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Selroto.FenleRio;
using Selroto.FenleRio.Client;
using Selroto.FenleRio.Mock;
using Selroto.Vdf.Converters.Vdom;
using Xunit;

namespace Selroto.Tests.FenleRio
{
  /// <summary>The engine jobs of VizCommander against Selroto.FenleRio's own VizMock on 127.0.0.1.</summary>
  public class VizCommanderTests
  {
    /// <summary>A VizMock on 127.0.0.1 that answers the connect vitals and records every command.</summary>
    internal sealed class Engine
    {
      public readonly VizMock Mock = new VizMock { Address = IPAddress.Loopback };
      /// <summary>
      /// Filled from the mock's event and read by the test thread, so every access takes its lock.
      /// </summary>
      readonly List<string> received = new List<string>();

      public Engine()
      {
        // These three replies answer the questions asked while connecting, so any test can connect
        // without further rules.
        Mock.RespondRegex("GET_ONAIR$", "ONAIR");
        Mock.RespondExact("MAIN VERSION", "4.1.0.12345");
        Mock.RespondExact("MAIN*CONFIGURATION*VIDEO*ASPECT GET", "1.777778");
        Mock.ReceivedCommand += c => { lock (received) received.Add(c); };
      }

      /// <summary>Starts the mock (rules must be set before) and connects a new commander to it.</summary>
      public VizCommander Connect()
      {
        Mock.Start().Wait();
        var commander = new VizCommander();
        // Blocks until connected, so the version and aspect read while connecting are already in
        // the client state.
        commander.ConnectBlocking("127.0.0.1", Mock.Port);
        return commander;
      }

      /// <summary>Starts the mock and connects a plain socket to it, whose reads time out after 5 s.</summary>
      public TcpClient ConnectRaw()
      {
        Mock.Start().Wait();
        var client = new TcpClient();
        client.Connect(IPAddress.Loopback, Mock.Port);
        // The read timeout makes a missing reply throw from Read instead of blocking forever.
        client.GetStream().ReadTimeout = 5000;
        return client;
      }

      /// <summary>The commands received so far, once at least <paramref name="count"/> have arrived (5 s at most).</summary>
      public string[] Received(int count = 0)
      {
        // Polls 100 times with 50 ms sleeps, about 5 s in all; with the default count of 0 it
        // returns at once.
        for (var i = 0; i < 100; i++)
        {
          // Copies under the lock, so the caller gets a snapshot that later commands cannot
          // change.
          lock (received) if (received.Count >= count) return received.ToArray();
          Thread.Sleep(50);
        }
        throw new TimeoutException();
      }
    }

    static T Within<T>(Task<T> task)
    {
      // Fails with a message if the task has not finished within 5 s; a faulted task throws
      // AggregateException from Wait.
      Assert.True(task.Wait(5000), "no reply within 5 s");
      return task.Result;
    }

    [Fact]
    public void ConnectSetsOnAirAndReadsVitals()
    {
      var engine = new Engine();
      var onAirAsked = 0;
      // This later rule answers GET_ONAIR instead of the constructor's, as the count of two shows:
      // OFFAIR on the first ask and ONAIR afterwards.
      engine.Mock.RespondRegex("GET_ONAIR$", c => ++onAirAsked == 1 ? "OFFAIR" : "ONAIR");
      var commander = engine.Connect();

      Assert.True(commander.IsConnected);
      // "4.1.0.12345" gives major version 4, and the aspect reply is parsed as a double.
      Assert.Equal(4, commander.Client.State.Version.Version.Major);
      Assert.Equal(1.777778, commander.Client.State.Aspect);
      // Off air at first: ON AIR is switched on without an id and asked again.
      Assert.Contains("-1 MAIN ON_AIR ON", engine.Received());
      Assert.Equal(2, onAirAsked);
    }

    [Fact]
    public void ConfigurationIsReadAndSet()
    {
      var engine = new Engine();
      engine.Mock.RespondExact("MAIN*CONFIGURATION*FONT_CODE GET", "SJIS");
      engine.Mock.RespondExact("MAIN*HARDWARE*VIDEO_OUTPUT GET", "VIDEO_HARDWARE_NONE");
      engine.Mock.RespondExact("MAIN*CONFIGURATION*VIDEO*OUTPUT GET", "USER_DEFINED");
      engine.Mock.RespondExact("MAIN*CONFIGURATION*VIDEO*USER_DEFINED GET", "1920 1080 25 1.777");
      var commander = engine.Connect();

      // The font code SJIS maps to the Shift-JIS encoding.
      Assert.Equal(Encoding.GetEncoding("Shift-JIS").WebName, Within(commander.GetEncoding()).WebName);
      // No video output hardware counts as a standard PC.
      Assert.True(Within(commander.GetIsStandardPc()));
      // A USER_DEFINED output makes the user-defined mode be read. "1920 1080 25 1.777" gives
      // width, height, field rate and aspect ratio in that order.
      var mode = Within(commander.GetVideoMode(true));
      Assert.Equal(new object[] { true, 1920, 1080, 25.0, 1.777 }, new object[] { mode.IsUserDefined, mode.Width, mode.Height, mode.FieldRate, mode.AspectRatio });
      Assert.True(Within(commander.GetVideoMode()).IsUserDefined);
      Within(commander.SetAspect(1.5, true));
      // NaN is refused inside the SetAspect call itself, before any task or command exists, so the
      // call throws.
      Action nan = () => commander.SetAspect(double.NaN);
      Assert.Throws<ArgumentException>(nan);
      // The command's id prefix is not fixed here, so only its end is matched.
      Assert.Contains(engine.Received(), c => c.EndsWith(" MAIN*CONFIGURATION*VIDEO*ASPECT SET 1.5"));
    }

    [Fact]
    public void UnknownFontCodeFaultsGetEncoding()
    {
      var engine = new Engine();
      engine.Mock.RespondExact("MAIN*CONFIGURATION*FONT_CODE GET", "KLINGON");
      // An unknown font code must fault the task rather than yield some default encoding.
      var task = engine.Connect().GetEncoding();

      Assert.Throws<AggregateException>(() => task.Wait(5000));
      Assert.True(task.IsFaulted);
    }

    [Fact]
    public void DatabaseLoginFollowsAutoLoginAndReply()
    {
      var engine = new Engine();
      // The status reply lists the logged-in flag, user, database, host and port in that order.
      engine.Mock.RespondExact("DATABASE STATUS", "1 admin VizDb dbhost 19396");
      var autoLogin = "1";
      // These rules read local variables, so the test can change the replies between calls.
      engine.Mock.RespondRegex("AUTOLOGIN GET$", c => autoLogin);
      var connectReply = "";
      engine.Mock.RespondRegex("DATABASE CONNECT", c => connectReply);
      var commander = engine.Connect();

      var login = Within(commander.GetLoginData());
      Assert.Equal(new object[] { true, "admin", "VizDb", "dbhost", 19396 }, new object[] { login.IsLoggedIn, login.User, login.Database, login.Host, login.Port });
      // With auto login on, Login reports AutoLogin and sends no DATABASE CONNECT.
      Assert.Equal(LoginResponse.AutoLogin, Within(commander.Login("u", "pw", "hub", "h", 1)));
      Assert.DoesNotContain(engine.Received(), c => c.Contains("DATABASE CONNECT"));
      autoLogin = "0";
      // With auto login off, the credentials go out as user:password followed by database, host
      // and port. An empty reply counts as success and any other text as failure.
      Assert.Equal(LoginResponse.Success, Within(commander.Login("u", "pw", "hub", "h", 1)));
      Assert.Contains(engine.Received(), c => c.EndsWith(" DATABASE CONNECT u:pw hub h 1"));
      connectReply = "wrong password";
      Assert.Equal(LoginResponse.Failed, Within(commander.Login("u", "pw", "hub", "h", 1)));
      // Engines before version 3 need no login: nothing is asked.
      var asked = engine.Received().Length;
      // Changing the recorded version in the client state is enough to make Login skip the engine.
      commander.Client.State.Version = new VizVersion("2.8.1");
      Assert.Equal(LoginResponse.Success, Within(commander.Login("u", "pw", "hub", "h", 1)));
      Assert.Equal(asked, engine.Received().Length);
    }

    [Fact]
    public void LoginAndLogoutRefusedWithAnErrorReplyFail()
    {
      var engine = new Engine();
      engine.Mock.RespondRegex("AUTOLOGIN GET$", "0");
      engine.Mock.RespondRegex("DATABASE CONNECT", c => "ERROR <login refused for bob>");
      engine.Mock.RespondExact("DATABASE DISCONNECT", "ERROR <not connected>");
      var commander = engine.Connect();

      // An ERROR reply to the connect command fails the login, and one to the disconnect command
      // makes Logout return false.
      Assert.Equal(LoginResponse.Failed, Within(commander.Login("bob", "wrong", "hub", "h", 1)));
      Assert.False(Within(commander.Logout()));
    }

    [Fact]
    public void DirectorsKeepTheirWholeNamesAndIds()
    {
      var engine = new Engine();
      // Names are quoted and may hold spaces; each director must keep its whole name, its number
      // and the id after the hash sign.
      engine.Mock.RespondExact("SCENE*news/top*STAGE*ANIMATION GET_DIRECTOR_DATA",
        "{DIRECTOR 0 \"Default\" #101 { 0.0 5.0 4 } { #201 1.0 0 0 }} {DIRECTOR 1 \"Director 1\" #102 { 0.0 5.0 4 } { }} " +
        "{DIRECTOR 2 \"Three word name\" #103 { 3.0 13.0 2 } { #203 1.0 0 0 #204 2.0 0 0 }}");
      var directors = Within(engine.Connect().GetDirectorData("SCENE*news/top", false));

      Assert.Equal(new[] { "Default", "Director 1", "Three word name" }, directors.Select(d => d.Name));
      Assert.Equal(new[] { 0, 1, 2 }, directors.Select(d => d.Number));
      Assert.Equal(new[] { 101L, 102L, 103L }, directors.Select(d => d.Id));
      // Duration is the span between the first two numbers in the braces, 13 - 3 = 10 s.
      Assert.Equal(TimeSpan.FromSeconds(10), directors[2].Duration);
    }

    [Fact]
    public void LicenseDaysAreMapped()
    {
      var engine = new Engine();
      // Each ask takes the next reply, the first from the product call and the next five from
      // feature calls, so queue order fixes the expected states.
      var replies = new Queue<string>(new[] { "-1", "30", "0", "ERROR <Invalid License>", "ERROR <License has Expired>", "soon" });
      // One rule covers both date queries, which differ only in their last digit.
      engine.Mock.RespondRegex("KEY GET DATE[12]$", c => replies.Dequeue());
      var commander = engine.Connect();

      var first = Within(commander.GetLicenseProductDaysRemaining());
      var states = new[] { first }.Concat(Enumerable.Range(0, 5).Select(i => Within(commander.GetLicenseFeatureDaysRemaining()))).ToArray();
      // -1 maps to Permanent and a positive count to Valid. 0 and the expired error map to
      // Expired, the invalid error to Invalid, and unreadable text to Unknown.
      Assert.Equal(new[] { VizLicenseState.Permanent, VizLicenseState.Valid, VizLicenseState.Expired, VizLicenseState.Invalid, VizLicenseState.Expired, VizLicenseState.Unknown },
        states.Select(s => s.State).ToArray());
      Assert.Equal("30 days remaining.", states[1].ToString());
    }

    [Fact]
    public void SceneAndPoolAreInspected()
    {
      var engine = new Engine();
      engine.Mock.RespondExact("SCENE*news/top EXIST", "1");
      engine.Mock.RespondExact("SCENE*news GET_DETAIL", "news {news/top 1700000000} {news/sub 1} 1");
      engine.Mock.RespondExact("SCENE*news/top*STAGE*ANIMATION GET_DIRECTOR_DATA",
        "{DIRECTOR 0 \"Director 1\" #101 { 0.0 157680000.0 4 } { #101 0.0 0 0 #100 100.0 0 0 }}");
      engine.Mock.RespondExact("#101*DATA GET", "KEYFRAME EVENT {Start} 0.0 IN BEGIN");
      engine.Mock.RespondExact("#100*DATA GET", "KEYFRAME {Stop} 100.0 OUT END");
      engine.Mock.RespondExact("BUILT_IN*FUNCTION*ControlObject*PARAMETER GET", "ERROR <none>");
      var commander = engine.Connect();

      // A path without the SCENE* prefix gets it added, which matches the EXIST rule; a scene
      // without a rule reads as missing.
      Assert.True(Within(commander.SceneExists("news/top")));
      Assert.False(Within(commander.SceneExists("SCENE*news/other")));
      var detail = Within(commander.GetDetail("SCENE*news"));
      // Children come in reply order; news/sub is a folder and news/top is not.
      Assert.Equal(new[] { "news/top", "news/sub" }, detail.Items.Select(i => i.Path));
      Assert.Equal(new[] { false, true }, detail.Items.Select(i => i.IsFolder));
      // The director's keyframe ids #101 and #100 are each asked with DATA GET, and the replies
      // are parsed into keyframes.
      var director = Within(commander.GetDirectorData("SCENE*news/top")).Single();
      Assert.Equal(101, director.Id);
      Assert.Equal(TimeSpan.FromSeconds(157680000), director.Duration);
      // Both keyframe reply forms are read, in director order.
      Assert.Equal(new[] { "Start, in, 0", "Stop, out, 100" }, director.Keyframes.Select(k => k.ToString()));
      // The name lookup ignores case, so "stop" finds "Stop".
      Assert.True(director.HasNamedKeyframe("stop"));
      // An ERROR reply to the control object parameter query means there is none.
      Assert.False(Within(commander.HasControlObject()));
    }

    [Fact]
    public void IconIsReadAsRawRgb()
    {
      var engine = new Engine();
      // Raw byte replies hold two 16-bit big-endian sizes, then three bytes a pixel, so 2 by 1
      // gives six data bytes.
      engine.Mock.RespondRegex("^peak_get_icon GEOM\\*ball$", new byte[] { 0, 2, 0, 1, 255, 0, 0, 0, 0, 255 });
      engine.Mock.RespondRegex("^peak_get_icon GEOM\\*none$", new byte[] { 0, 0, 0, 0 });
      var commander = engine.Connect();

      var icon = Within(commander.GetIcon("GEOM*ball")).PayLoad;
      Assert.Equal(new object[] { 2, 1 }, new object[] { icon.Width, icon.Height });
      Assert.Equal(new byte[] { 255, 0, 0, 0, 0, 255 }, icon.Data);
      // A zero-sized icon counts as failed.
      Assert.True(Within(commander.GetIcon("GEOM*none")).Failed);
      // The icon command is recorded exactly as written, so it carried no id.
      Assert.Contains("peak_get_icon GEOM*ball", engine.Received());
      Action noPath = () => commander.GetIcon("");
      // An empty path throws inside the GetIcon call, before any task exists.
      Assert.Throws<ArgumentOutOfRangeException>(noPath);
    }

    [Fact]
    public void RepliesAreMatchedByIdAndErrorsReadAsEmpty()
    {
      var engine = new Engine();
      // Connecting asks three numbered queries, so "STALE" goes out as 4, "AHEAD" as 6.
      engine.Mock.RespondRegex("^4 STALE$", Encoding.UTF8.GetBytes("3 late\04 fresh\0"));
      engine.Mock.RespondRegex("^5 BROKEN$", "ERROR <no such object>");
      engine.Mock.RespondRegex("^6 AHEAD$", Encoding.UTF8.GetBytes("9 later\0"));
      var commander = engine.Connect();

      Assert.Equal("fresh", Within(commander.StartNewTextQuery("STALE")));
      // An ERROR reply to a text query yields an empty string rather than a fault.
      Assert.Equal("", Within(commander.StartNewTextQuery("BROKEN")));
      var ahead = commander.StartNewTextQuery("AHEAD");
      // A reply with id 9 to a query numbered 6 is ahead of any open query, so the task faults
      // with OutOfSequence.
      Assert.Throws<AggregateException>(() => ahead.Wait(5000));
      Assert.Equal(QueryException.QueryProblem.OutOfSequence, ((QueryException)ahead.Exception.InnerException).Problem);
    }

    /// <summary>
    /// A transition-logic scene with a background scene, layer MAIN, state In and location 1, whose
    /// Directors is null.
    /// </summary>
    sealed class SceneInfo : ISceneInfo
    {
      public string ScenePath { get { return "SCENE*news/lower"; } }
      public bool IsTransitionLogic { get { return true; } }
      public string LayerName { get { return "MAIN"; } }
      public string BackgroundScenePath { get { return "SCENE*news/bg"; } }
      public string State { get { return "In"; } }
      public string Location { get { return "1"; } }
      public bool HasJumpToTag { get { return false; } }
      public string JumpToTag { get { return "Stop"; } }
      public List<Director> Directors { get { return null; } }
    }

    [Fact]
    public void TransitionLogicSceneIsShownInOrder()
    {
      var engine = new Engine();
      var commander = engine.Connect();
      var before = engine.Received().Length;

      // The job must complete within 5 s; the field map sends Hello to location 1.
      Assert.True(commander.ShowTransitionLogicScene(new SceneInfo(), new Dictionary<string, string> { { "1", "Hello" } }).Wait(5000));

      // Waits for the eight commands the job sends after connecting. Each one carries the -1
      // prefix seen in the connect test.
      var sent = engine.Received(before + 8).Skip(before).ToArray();
      Assert.Equal(new[]
      {
        "-1 RENDERER SET_OBJECT SCENE*news/bg",
        "-1 RENDERER*STAGE SHOW $O",
        "-1 RENDERER*TREE*$MAIN*FUNCTION*Toggle*reset_current INVOKE",
        "-1 RENDERER*TREE*$MAIN*FUNCTION*Toggle*object SET GEOM*news/lower",
        "-1 RENDERER*TREE*$MAIN$other1*FUNCTION*ControlObject*in SET ON 1 SET Hello",
        "-1 RENDERER*TREE*$MAIN*FUNCTION*Toggle*switch_no_anim INVOKE",
        "-1 RENDERER*TREE*$MAIN*FUNCTION*Toggle*director_command SET SHOW $Stop",
        "-1 RENDERER*TREE*$MAIN*FUNCTION*Toggle*director_current INVOKE",
      }, sent.Take(8));
      // The director show for the scene's state arrives as a ninth command and is waited for
      // separately.
      Assert.Equal("-1 RENDERER*STAGE*DIRECTOR*MAIN SHOW $In", engine.Received(before + 9)[before + 8]);
    }

    [Fact]
    public void EditorRendererTakesItsIdFromTheEngine()
    {
      var engine = new Engine();
      // The renderer's id is taken from this reply and becomes the prefix of its later commands,
      // as the GET_POSITION rule shows.
      engine.Mock.RespondExact("EDITOR CREATE RENDERER", "#2001");
      engine.Mock.RespondExact("#2001*STAGE GET_POSITION", "2.5");
      var renderer = Within(engine.Connect().CreateEditorRenderer());

      Assert.Equal("#2001", renderer.RendererId);
      Assert.Equal(2.5, Within(renderer.GetPosition()));
    }

    [Fact]
    public void MockJoinsACommandSplitAcrossReads()
    {
      var engine = new Engine();
      using (var client = engine.ConnectRaw())
      {
        var stream = client.GetStream();
        // Sends one command in two writes 200 ms apart. The mock must join them up to the zero
        // byte and answer once, with the command's id.
        stream.Write(Encoding.UTF8.GetBytes("7 MAIN VER"), 0, 10);
        Thread.Sleep(200);
        stream.Write(Encoding.UTF8.GetBytes("SION\0"), 0, 5);
        var reply = new byte[64];
        var n = stream.Read(reply, 0, reply.Length);
        Assert.Equal("7 4.1.0.12345\0", Encoding.UTF8.GetString(reply, 0, n));
      }
    }

    [Fact]
    public void MockTakesEachCommandOfOneWrite()
    {
      var engine = new Engine();
      using (var client = engine.ConnectRaw())
      {
        // The empty command between two zero bytes must not be recorded, so exactly the two real
        // commands arrive, in order.
        var sent = Encoding.UTF8.GetBytes("1 MAIN VERSION\0\02 MAIN VERSION\0");
        client.GetStream().Write(sent, 0, sent.Length);
        Assert.Equal(new[] { "1 MAIN VERSION", "2 MAIN VERSION" }, engine.Received(2));
      }
    }

    [Fact]
    public void MockAcknowledgesAnUnknownCommandWithoutSpaceAndReadsOn()
    {
      var engine = new Engine();
      using (var client = engine.ConnectRaw())
      {
        var stream = client.GetStream();
        var reply = new byte[64];
        stream.Write(Encoding.UTF8.GetBytes("PING\0"), 0, 5);
        // A command with no space has no id, so the mock answers with the command and RECEIVED OK,
        // and the next command on the same connection is still answered.
        Assert.Equal("PING RECEIVED OK\0", Encoding.UTF8.GetString(reply, 0, stream.Read(reply, 0, reply.Length)));
        stream.Write(Encoding.UTF8.GetBytes("7 MAIN VERSION\0"), 0, 15);
        Assert.Equal("7 4.1.0.12345\0", Encoding.UTF8.GetString(reply, 0, stream.Read(reply, 0, reply.Length)));
      }
    }
  }
}
