namespace Selroto.Collections.Trees
{
    /// <summary>
    /// A position relative to another node, with undefined as its default.
    /// </summary>
    public enum Where
    {
        undefined,
        first,
        last,
        before,
        after
    }
}
