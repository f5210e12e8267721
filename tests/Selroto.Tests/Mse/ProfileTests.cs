/*
 * Builds profile and handler models from a seeded MSE test server and checks that they follow
 * later changes to its tree. Each test seeds MseTestServer with one profile p1, whose execution
 * group A has a single output o1, plus a scheduler with handlers of several types and the clear
 * logic, then connects an MseConnection to it. Most tests use SyncPlainTalk, and their assertions
 * right after each SetChildText, SetAttribute or AddChild expect the models to have followed that
 * change already. The handler test uses a QueueDispatcher instead and pumps it until the handlers
 * report complete. Disposing the server ends every test.
 */
using System.Linq;
using Selroto.Mse.Handler;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Mse.Profile;
using Selroto.Mse.Profile.Model;
using Xunit;

namespace Selroto.Tests.Mse
{
  [Collection("Mse")]
  public class ProfileTests
  {
    /// <summary>
    /// Output o1's viz entry names handler vh. The scheduler holds handlers of types viz,
    /// timetrigger, carousel and an unrecognised one, plus an entry that is not a handler, and
    /// logic/clear/clear_channel is the clear logic held on the server.
    /// </summary>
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
        // A second Create on the same connection gives back the very same Profiles instance.
        Assert.Same(profiles, Profiles.Create(mse));
        Assert.True(profiles.IsComplete);
        var profile = Assert.Single(profiles.ProfilesList);
        Assert.Equal("p1", profile.Name);
        Assert.False(profile.IsLegacyProfile);
        var channel = Assert.Single(profile.Channels);
        Assert.Equal("A", channel.Name);
        var output = Assert.Single(channel.Outputs);
        // The output's Context maps each child entry of o1 to its text, here viz to vh.
        Assert.Equal("vh", output.Context["viz"]);
        Assert.True(channel.Model.IsVizChannel);
        // Emptying o1's viz text stops A counting as a viz channel, and restoring it makes A count
        // again, so the flag is worked out from the live tree.
        mse.SetChildText("/config/profiles/p1/execution_groups/A/o1/viz", "");
        Assert.False(channel.Model.IsVizChannel);
        mse.SetChildText("/config/profiles/p1/execution_groups/A/o1/viz", "vh");
        Assert.True(channel.Model.IsVizChannel);

        // Renaming through the name attribute updates the existing profile object instead of
        // replacing it.
        mse.SetAttribute("/config/profiles/p1", "name", "p2");
        Assert.Equal("p2", profile.Name);
        // " P2 " still finds p2, so with true this lookup ignores the surrounding spaces and the
        // case.
        Assert.Same(profile, profiles.Find(" P2 ", true));
      }
    }

    [Fact]
    public void ACopiedProfileListsItsChannelsAndSurvivesAClear()
    {
      using (var server = new MseTestServer(Seed))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        var profile = Assert.Single(Profiles.Create(mse).ProfilesList);
        // The copy named p3 shares its channel models with the original, as the Assert.Same shows.
        var copy = new ProfileModel(profile.Model, "p3");
        Assert.Same(Assert.Single(profile.Channels).Model, Assert.Single(copy.VizChannels));
        // Clearing the copy's execution groups empties its viz channels, and the calls don't
        // throw.
        copy.ExecutionGroups.Clear();
        Assert.Empty(copy.VizChannels);
      }
    }

    [Fact]
    public void SlotsAndHandlersReachTheirChannelsAndOutputs()
    {
      // Inserts state/playout_slots_notifications ahead of logic, with an entry for an unknown
      // profile and one for p1 whose channel A has an armed slot referring to /storage/e, while B
      // has none.
      var seed = Seed.Replace("<entry name='logic'>", "<entry name='state'><entry name='playout_slots_notifications'>"
        + "<entry name='nobody'/><entry name='p1'><entry name='B'/><entry name='A'><entry name='armed'><ref>/storage/e</ref></entry></entry></entry>"
        + "</entry></entry><entry name='logic'>");
      using (var server = new MseTestServer(seed))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        var channel = Assert.Single(Assert.Single(Profiles.Create(mse).ProfilesList).Channels);
        // The channel takes the armed reference from its own slot under p1, not from B or the
        // unknown profile.
        Assert.Equal("/storage/e", channel.PlayoutSlot.ElementPath);

        // A context naming a handler that only comes later attaches it when it is added.
        var output = Assert.Single(channel.Outputs);
        // No handler vh2 exists yet, so the output's handler stays null until one is added.
        mse.SetChildText("/config/profiles/p1/execution_groups/A/o1/viz", "vh2");
        Assert.Null(output.Handler);
        mse.AddChild("/scheduler", "<handler name='vh2' type='viz'/>");
        Assert.Equal("vh2", output.Handler.Name);
      }
    }

    [Fact]
    public void HandlersAreTypedAndGiveThePlayoutType()
    {
      using (var server = new MseTestServer(Seed))
      {
        var disp = new QueueDispatcher();
        var mse = new MseConnection(disp);
        // The handlers are created before Connect so that they see the first load of the tree.
        var handlers = new Handlers(mse);
        mse.Connect(server.Host);
        // PumpUntil runs the queued work and returns true once IsComplete holds.
        Assert.True(disp.PumpUntil(() => handlers.IsComplete));
        Assert.Equal("vh", Assert.Single(handlers.VizHandlers).Name);
        // timetrigger and carousel handlers map to their own playout types, while a viz handler,
        // an unrecognised type and an unknown name all give Normal.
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
        // With clear_channel on the server, the clear is scheduled straight onto it, with channel
        // A and the profile path as arguments.
        new ProfileMseLogic(mse).ScheduleClearForChannel("/config/profiles/p1", "A");
        Assert.EndsWith("schedule /logic/clear/clear_channel  schedule 0  channel A profile /config/profiles/p1", server.WaitFor("schedule /logic/clear/clear_channel "));

        // Once the server's logic is gone, the clear logic is written under /temp and scheduled
        // from there, still ending with the same arguments.
        mse.RemovePath("/logic/clear/clear_channel");
        new ProfileMseLogic(mse).ScheduleClearForChannel("/config/profiles/p1", "A");
        Assert.EndsWith("/clear_channel  schedule 0  channel A profile /config/profiles/p1", server.WaitFor(" schedule /temp/temp"));
        // /temp holds the written logic, whose escaped markup is unescaped here before looking for
        // forked_exec.
        Assert.Contains("forked_exec", server.Get("/temp").Replace("&lt;", "<"));
      }
    }
  }
}
