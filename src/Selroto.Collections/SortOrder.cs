/*
 * Lists sort directions; None and Unordered are aliases sharing the NoSort value.
 */
namespace Selroto.Collections
{
    public enum SortOrder
    {
        NoSort,
        Ascending,
        Descending,
        None = NoSort,
        Unordered = NoSort
    }
}
