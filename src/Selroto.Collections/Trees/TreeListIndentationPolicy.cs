/*
 * Chooses how TreeList assigns each node's Level when it builds rows.
 */
namespace Selroto.Collections.Trees
{
    public enum TreeListIndentationPolicy
    {
        IndentAsUnderlyingStructure,
        DontIndentInvisibleGroups,
        NoAutoIndentation
    }
}
