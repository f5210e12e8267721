/*
 * Declares a tree that sorts by a named property and direction, and reports its current direction.
 */
namespace Selroto.Collections.Trees {

    public interface ISortableTree {

        ITreeNode LastSelectedItem { get; }

        SortOrder SortDirection { get; }

        void SortByProperty (string property, SortOrder direction);
    }
}
