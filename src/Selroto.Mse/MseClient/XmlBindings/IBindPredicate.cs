namespace Selroto.Mse.MseClient.XmlBindings
{
    /// <summary>
    /// A small interface for creating binding predicates so that also
    /// variables can be passed to binding predicates
    /// </summary>
    public interface IBindPredicate<T>
    {
        /// <summary>
        /// Decides for each object whether the predicate holds.
        /// </summary>
        bool SatisfiesPredicate(T obj);
    }

}
