/*
 * Declares a tree node that raises notifications for changes to its own state and to its child
 * collection, and offers links to its parent, siblings and children for walking the tree in order.
 * TreeList builds its flat row list from these links together with the expansion and visibility
 * flags, and writes Level back into each node.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Selroto.Collections.Trees
{
    public interface ITreeNode : INotifyPropertyChanged, INotifyCollectionChanged
    {
        ITreeNode ParentNode { get; }

        bool IsExpandable { get; }

        bool IsExpanded { get; set; }

        bool CanBeFocused { get; }
        bool WantFocus { get; set; }

        bool HasVisibleItems { get; }

        int Level { get; set; }

        IEnumerable SubNodes { get; }

        ITreeNode NextSibling { get; }

        ITreeNode PreviousSibling { get; }

        ITreeNode FirstChild { get; }

        ITreeNode LastChild { get; }

        bool IsSelected { get; set; }

        bool IsEnabled { get; }

        bool IsVisible { get; set; }

        bool HasItems { get; }

        bool HasCollapsedAncestor { get; }

        ITreeNode GetLastTreeNode ();

        ITreeNode GetNextTreeNode (bool wrap);

        ITreeNode GetPreviousTreeNode (bool wrap);
    }
}
