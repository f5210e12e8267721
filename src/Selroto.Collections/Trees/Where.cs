namespace Selroto.Collections.Trees
{
    /// <summary>
    /// A position relative to another node, with undefined as its default.
    /// </summary>
    /// <remarks>
    /// The lower-case members are the positions of the MSE protocol (first, last, before, after); the
    /// other names are the same positions as the drag-drop, playlist and protocol code names them
    /// (dropping inside an entry puts the item last in it; Instead takes the place before it).
    /// Because those names share a value, <see cref="object.ToString"/> may give any of them, so a
    /// position is written to the wire by a switch on its value, not by its name. The two
    /// SameHierarchy positions, ResetElement and InSequence stay apart because code checks them
    /// separately before turning them into one of the four.
    /// </remarks>
    public enum Where
    {
        undefined,
        first,
        last,
        before,
        after,
        Unknown = undefined,
        First = first,
        FirstChild = first,
        AtStart = first,
        Last = last,
        LastChild = last,
        AtEnd = last,
        End = last,
        Child = last,
        Inside = last,
        InsideEntry = last,
        Into = last,
        Before = before,
        Previous = before,
        BeforeSub = before,
        Above = before,
        AboveEntry = before,
        After = after,
        Next = after,
        AfterSub = after,
        Below = after,
        BelowEntry = after,
        Instead = before,
        SameHierarchyBefore,
        SameHierarchyAfter,
        ResetElement,
        InSequence
    }
}
