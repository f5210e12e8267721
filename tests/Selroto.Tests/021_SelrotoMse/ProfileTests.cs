using System.Linq;
using Selroto.Mse.Handler;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Mse.Profile;
using Xunit;

namespace Selroto.Tests.Mse
{
  [Collection("Mse")]
  public class ProfileTests
  {
    const string Seed = "<entry name='/'><entry name='config'><entry name='profiles'><entry name='p1'><entry name='execution_groups'>"
      + "<entry name='A'><entry name='o1'><entry name='viz'>vh</entry></entry></entry></entry></entry></entry></entry>"
      + "<entry name='scheduler'><handler name='vh' type='viz'/><handler name='tt' type='timetrigger'/><handler name='car' type='carousel'/>"
      + "<handler name='odd' type='weird'/><entry name='plain'/></entry>"
      + "<entry name='logic'><entry name='clear'><entry name='clear_channel'/></entry></entry></entry>";

    [Fact]
    public void ProfilesHoldChannelsAndOutputsAndFollowARename()
    {
      using (var server = new MseTestServer(Seed))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        var profiles = Profiles.Create(mse);
        Assert.Same(profiles, Profiles.Create(mse));
        Assert.True(profiles.IsComplete);
        var profile = Assert.Single(profiles.ProfilesList);
        Assert.Equal("p1", profile.Name);
        Assert.False(profile.IsLegacyProfile);
        var channel = Assert.Single(profile.Channels);
        Assert.Equal("A", channel.Name);
        var output = Assert.Single(channel.Outputs);
        Assert.Equal("vh", output.Context["viz"]);
        Assert.True(channel.Model.IsVizChannel);

        mse.SetAttribute("/config/profiles/p1", "name", "p2");
        Assert.Equal("p2", profile.Name);
        Assert.Same(profile, profiles.Find(" P2 ", true));
      }
    }

    [Fact]
    public void HandlersAreTypedAndGiveThePlayoutType()
    {
      using (var server = new MseTestServer(Seed))
      {
        var disp = new QueueDispatcher();
        var mse = new MseConnection(disp);
        var handlers = new Handlers(mse);
        mse.Connect(server.Host);
        Assert.True(disp.PumpUntil(() => handlers.IsComplete));
        Assert.Equal("vh", Assert.Single(handlers.VizHandlers).Name);
        Assert.Equal(PlayoutTypes.TimeTrigger, handlers.ResolvePlayoutType("tt"));
        Assert.Equal(PlayoutTypes.Carousel, handlers.ResolvePlayoutType("car"));
        Assert.Equal(PlayoutTypes.Normal, handlers.ResolvePlayoutType("vh"));
        Assert.Equal(PlayoutTypes.Normal, handlers.ResolvePlayoutType("odd"));
        Assert.Equal(PlayoutTypes.Normal, handlers.ResolvePlayoutType("nobody"));
        mse.Disconnect();
      }
    }

    [Fact]
    public void ClearUsesTheLogicOnTheServerOrWritesItsOwn()
    {
      using (var server = new MseTestServer(Seed))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        new ProfileMseLogic(mse).ScheduleClearForChannel("/config/profiles/p1", "A");
        Assert.EndsWith("schedule /logic/clear/clear_channel  schedule 0  channel A profile /config/profiles/p1", server.WaitFor("schedule /logic/clear/clear_channel "));

        mse.RemovePath("/logic/clear/clear_channel");
        new ProfileMseLogic(mse).ScheduleClearForChannel("/config/profiles/p1", "A");
        Assert.EndsWith("/clear_channel  schedule 0  channel A profile /config/profiles/p1", server.WaitFor(" schedule /temp/temp"));
        Assert.Contains("forked_exec", server.Get("/temp").Replace("&lt;", "<"));
      }
    }
  }
}
