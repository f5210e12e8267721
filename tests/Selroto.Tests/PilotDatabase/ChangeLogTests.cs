/*
 * Tests of the change log. One test has a second, subscribing connection notice a write made
 * through the first, then stay silent once it unsubscribes. The other two add items with
 * AddChangeLogItem and read them back in pages with GetChangeLogFragment, newest first. The last
 * of these checks that a page's NextId is where the following page begins, on both the PostgreSQL
 * connection and an OData one.
 */
using System;
using System.Linq;
using System.Threading;
using Selroto.Pilot.Database;
using Selroto.Pilot.Database.Entities;
using Xunit;

namespace Selroto.Tests.PilotDatabase
{
  public class ChangeLogTests
  {
    [Fact]
    public void AChangeThroughOneConnection_RaisesChangeLogUpdatedOnAListeningOne()
    {
      using (var db = new PilotDb())
      using (var writer = db.Connect())
      {
        // The listener is a separate connection from the writer. It is not in a using block, so it
        // is disposed by hand through an IDisposable cast after the semaphore block.
        var listener = DatabaseBoundaryFactory.CreateListeningConnection(db.Config);
        // The count starts at zero, so Wait succeeds only after the handler has released it, once
        // per event. If the rename raised two events, the leftover count would make the later
        // Assert.False fail, so the test expects exactly one.
        using (var updated = new SemaphoreSlim(0))
        {
          // The handler is attached before StartSubscribing so that no event can be raised before
          // anything is listening.
          listener.ChangeLogUpdated += (s, e) => updated.Release();
          listener.StartSubscribing();
          writer.RenameTemplate(100, "Renamed");
          Assert.True(updated.Wait(TimeSpan.FromSeconds(10)), "no ChangeLogUpdated");
          listener.StopSubscribing();
          // After StopSubscribing, this second change must not release the semaphore within the
          // 500 ms the test allows.
          writer.SendMasterTemplateUpdate(100);
          Assert.False(updated.Wait(TimeSpan.FromMilliseconds(500)));
        }
        ((IDisposable)listener).Dispose();
      }
    }

    [Fact]
    public void GetChangeLogFragment_PagesNewestFirst()
    {
      // Schema without seed rows, so the change log starts empty and the four items below get ids
      // 1 to 4.
      using (var db = new PilotDb(false))
      using (var c = db.Connect())
      {
        foreach (var type in new[] { ResourceType.DataElement, ResourceType.Template, ResourceType.SceneInfo, ResourceType.ExternalId })
        {
          // ResourceId 10 plus the enum value keeps the four items distinct.
          c.AddChangeLogItem(new ChangeLogItem { ResourceId = 10 + (int)type, ResourceType = type, ChangeType = ChangeType.Delete, Timestamp = new DateTime(2024, 5, 1) });
        }
        // A page of three from four items holds ids 4, 3 and 2. FirstId is therefore the newest
        // id, 4, and NextId is 2, the oldest id on the page.
        var page = c.GetChangeLogFragment(-1, -1, 3);
        Assert.Equal(3, page.Items.Count);
        Assert.Equal(4L, page.FirstId);
        Assert.Equal(2L, page.NextId);
        Assert.Equal(ResourceType.ExternalId, page.Items[0].ResourceType);
        Assert.Equal(ChangeType.Delete, page.Items[0].ChangeType);
        Assert.Equal(new DateTime(2024, 5, 1), page.Items[2].Timestamp);
        // With 3 as the second argument, only two of the four items come back.
        var fromThree = c.GetChangeLogFragment(-1, 3, 10);
        Assert.Equal(2, fromThree.Items.Count);
        // A page size of 0 gives null Items, whereas an empty log further down gives an empty
        // list.
        Assert.Null(c.GetChangeLogFragment(-1, -1, 0).Items);
        // An id that matches no item gives FirstId -1.
        Assert.Equal(-1L, c.GetChangeLogFragment(-1, 99, 5).FirstId);
        // A stored change type the reader doesn't know makes the whole read throw
        // ArgumentException rather than skip the row.
        db.Exec("update changelog set change_type = 'q' where change_id = 1");
        Assert.Throws<ArgumentException>(() => c.GetChangeLogFragment(-1, -1, 10));
        c.DeleteChangeLog();
        Assert.Equal(0, c.GetChangeLogFragment(-1, -1, 10).Items.Count);
      }
    }

    [Fact]
    public void GetChangeLogFragment_NextPageStartsAtTheNextIdOfThePageBefore()
    {
      // The OData connection gets a fresh random path for each run. The loop then repeats the same
      // steps on both back ends.
      using (var db = new PilotDb(false))
      using (var pg = db.Connect())
      using (var odata = DatabaseBoundaryFactory.CreateConnection(ODataTests.ODataConfig("http://127.0.0.1:9/pilot/" + Guid.NewGuid().ToString("N"))))
      {
        foreach (var c in new[] { pg, odata })
        {
          for (var i = 0; i < 5; i++)
          {
            c.AddChangeLogItem(new ChangeLogItem { ResourceId = 10 + i, ResourceType = ResourceType.Template, ChangeType = ChangeType.Update, Timestamp = new DateTime(2024, 5, 1) });
          }
          var first = c.GetChangeLogFragment(-1, -1, 2);
          var next = c.GetChangeLogFragment(first.NextId, -1, 3);
          // PilotDb.All casts the untyped Items list so that LINQ can read the ChangeIds.
          Assert.Equal(new[] { first.NextId, first.NextId - 1, first.NextId - 2 }, PilotDb.All<ChangeLogItem>(next.Items).Select(item => item.ChangeId));
        }
      }
    }
  }
}
