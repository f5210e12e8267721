/*
 * Tests PlaylistDirectory, which builds a sortable tree of groups and refs from
 * /directory/playlists. It covers the tree order, re-sorting by a new criterion, moving an item
 * below another with the matching server command, and walking from node to node. The walk must
 * step past an empty group and end on an empty root.
 */
using System.Linq;
using Selroto.Collections;
using Selroto.Collections.Trees;
using Selroto.Mse.Directory;
using Selroto.Mse.MseClient;
using Selroto.Mse.MseClient.Protocol;
using Selroto.Utilities.General;
using Xunit;

namespace Selroto.Tests.Mse
{
  [Collection("Mse")]
  public class DirectoryTests
  {
    /// <summary>
    /// Group g holds r2 "beta" before r1 "alpha", so document order and description order differ.
    /// The image_path entry is not a group or ref, and it stays out of the tree.
    /// </summary>
    const string Seed = "<entry name='/'><entry name='directory'><entry name='playlists'>"
      + "<group name='g' description='Group'><ref name='r2' description='beta'>/storage/playlists/b</ref><ref name='r1' description='alpha'>/storage/playlists/a</ref></group>"
      + "<ref name='top' description='Top'>/storage/playlists/t</ref><entry name='image_path'/></entry></entry></entry>";

    [Fact]
    public void PlaylistDirectoryIsSortedAndMovesBelowAnEntry()
    {
      using (var server = new MseTestServer(Seed))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        var directory = new PlaylistDirectory(mse);
        Assert.True(directory.IsComplete);
        Assert.Equal(new[] { "g", "top" }, directory.Root.ChildCollection.Select(i => i.Name));
        var group = directory.Root.ChildCollection[0];
        // With no criterion set yet, children keep their document order.
        Assert.Equal(new[] { "beta", "alpha" }, group.ChildCollection.Select(i => i.Description));

        // Ascending by Description re-sorts the live group at once.
        directory.Sorting = new SortingCriteria<PlaylistDirectoryItem>(SortOrder.Ascending, new EntryComparison<PlaylistDirectoryItem>(k => k.Description));
        Assert.Equal(new[] { "alpha", "beta" }, group.ChildCollection.Select(i => i.Description));

        var top = directory.Root.ChildCollection[1];
        // group.ChildCollection[0] is now "alpha" (r1). Below it sends a move of top into g after
        // r1. The WaitFor text starts with a space, so it matches any command id.
        directory.Move(top, group.ChildCollection[0], Where.Below);
        server.WaitFor(" move /directory/playlists/top /directory/playlists/g/top after r1");
        Assert.Equal(new[] { "alpha", "beta", "Top" }, group.ChildCollection.Select(i => i.Description));
      }
    }

    [Fact]
    public void NextNodeLeavesAnEmptyGroupAndAnEmptyRootEndsTheWalk()
    {
      using (var server = new MseTestServer("<entry name='/'><entry name='directory'><entry name='playlists'>"
        + "<group name='e' description='Empty'/><ref name='top' description='Top'>/storage/playlists/t</ref></entry></entry></entry>"))
      {
        var mse = new MseConnection(new SyncPlainTalk());
        mse.Connect(server.Host);
        var directory = new PlaylistDirectory(mse);
        var empty = directory.Root.ChildCollection[0];
        Assert.Equal("e", empty.Name);
        // An empty group has no child to descend into, so the next node is its sibling.
        Assert.Same(directory.Root.ChildCollection[1], empty.GetNextTreeNode(false));

        // These edits go straight to the server's tree, not through the connection; a directory
        // built after them sees the playlists empty.
        server.Vdom.ProcessMessage("1", "delete", "/directory/playlists/e");
        server.Vdom.ProcessMessage("2", "delete", "/directory/playlists/top");
        var emptyDirectory = new PlaylistDirectory(mse);
        Assert.Empty(emptyDirectory.Root.ChildCollection);
        // A root with no children has no next node, which ends the walk.
        Assert.Null(emptyDirectory.Root.GetNextTreeNode(false));
      }
    }
  }
}
