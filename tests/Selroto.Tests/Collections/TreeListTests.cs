/*
 * Tests TreeList, which flattens a tree of ITreeNode into Rows: the visible nodes under expanded
 * branches, each with a Level counted from the root. Node gives DefaultTreeNode an
 * ObservableCollection of children, so moves are raised as collection changes and sibling lookup
 * goes by index. The tests check that rows follow expand, collapse, child moves, removal and
 * visibility changes. They include a hidden group node whose children still show, and check that
 * sibling links are rejoined after a removal.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Selroto.Collections.Trees;
using Xunit;

namespace Selroto.Tests.Collections
{
  public class TreeListTests
  {
    /// <summary>A node whose children live in an observable list that reports moves, as view model trees do.</summary>
    private class Node : DefaultTreeNode
    {
      private readonly ObservableCollection<ITreeNode> kids;

      public Node(string name) : this(name, new ObservableCollection<ITreeNode>()) { }

      /// <summary>
      /// The same list is passed to the base constructor and kept here, so MoveChild and
      /// NextSibling act on the list the base was given.
      /// </summary>
      private Node(string name, ObservableCollection<ITreeNode> kids) : base(kids)
      {
        Name = name;
        this.kids = kids;
      }

      public string Name { get; }

      public void MoveChild(int from, int to) { kids.Move(from, to); }

      /// <summary>
      /// Change events come straight from the child list, so a Move reaches listeners as a Move.
      /// </summary>
      public override event NotifyCollectionChangedEventHandler CollectionChanged
      {
        add { kids.CollectionChanged += value; }
        remove { kids.CollectionChanged -= value; }
      }

      public override ITreeNode NextSibling
      {
        get
        {
          // This assumes the parent is a Node. The last child gets null.
          var siblings = ((Node)ParentNode).kids;
          var i = siblings.IndexOf(this);
          return i + 1 < siblings.Count ? siblings[i + 1] : null;
        }
      }

      public override string ToString() { return Name; }
    }

    private static Node Tree(out Node a, out Node b, out Node c)
    {
      // The root is expanded but has no row of its own. Rows start at its children, on level 1.
      var root = new Node("root") { IsExpanded = true };
      a = new Node("a");
      b = new Node("b");
      c = new Node("c");
      root.AddChild(a);
      root.AddChild(b);
      root.AddChild(c);
      a.AddChild(new Node("a1"));
      a.AddChild(new Node("a2"));
      return root;
    }

    private static string Rows(TreeList list)
    {
      return string.Join(",", list.Rows.Select(r => r.ToString()));
    }

    [Fact]
    public void RowsShowExpandedBranchesAndFollowExpandCollapseMoveAndRemove()
    {
      Node a, b, c;
      var root = Tree(out a, out b, out c);
      var list = new TreeList(root);
      Assert.Equal("a,b,c", Rows(list));

      a.IsExpanded = true;
      Assert.Equal("a,a1,a2,b,c", Rows(list));
      // Children of a sit one level deeper than a.
      Assert.Equal(new[] { 1, 2, 2, 1, 1 }, list.Rows.Select(r => r.Level));

      root.MoveChild(0, 2);
      // Moving a carries its expanded children with it.
      Assert.Equal("b,c,a,a1,a2", Rows(list));
      root.MoveChild(2, 0);
      Assert.Equal("a,a1,a2,b,c", Rows(list));

      a.IsExpanded = false;
      Assert.Equal("a,b,c", Rows(list));

      root.RemoveChild(b);
      Assert.Equal("a,c", Rows(list));
      c.IsVisible = false;
      // Hiding c removes its row, and showing it again puts the row back after a.
      Assert.Equal("a", Rows(list));
      c.IsVisible = true;
      Assert.Equal("a,c", Rows(list));
    }

    [Fact]
    public void AHiddenGroupShowsAndTakesAwayItsChildrenWhenExpandedCollapsedOrRemoved()
    {
      Node a, b, c;
      var root = Tree(out a, out b, out c);
      a.IsVisible = false;
      a.IsExpanded = true;
      var list = new TreeList(root);
      // The hidden a takes no row, but because it is expanded its children still show.
      Assert.Equal("a1,a2,b,c", Rows(list));

      a.IsExpanded = false;
      Assert.Equal("b,c", Rows(list));
      a.IsExpanded = true;
      Assert.Equal("a1,a2,b,c", Rows(list));

      root.RemoveChild(a);
      Assert.Equal("b,c", Rows(list));
    }

    [Fact]
    public void SiblingLinksAndRowPlacementStayRightAfterAChildIsRemoved()
    {
      var root = new DefaultTreeNode { IsExpanded = true };
      var a = new DefaultTreeNode();
      var b = new DefaultTreeNode();
      var c = new DefaultTreeNode();
      root.AddChild(a);
      root.AddChild(b);
      root.AddChild(c);
      var list = new TreeList(root);

      root.RemoveChild(a);
      Assert.Null(b.PreviousSibling);
      Assert.Same(c, b.NextSibling);
      Assert.Same(b, c.PreviousSibling);
      // The removed node keeps no link to its old siblings.
      Assert.Null(a.NextSibling);

      // Showing b again places it before its next visible sibling, found through the links.
      b.IsVisible = false;
      b.IsVisible = true;
      Assert.Equal(new ITreeNode[] { b, c }, list.Rows);
    }
  }
}
