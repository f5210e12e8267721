namespace Selroto.Mse.History
{
    /// <summary>
    /// Undo must reverse exactly what Do changed, so the same action can be redone by calling Do
    /// again.
    /// </summary>
    public interface IHistoryAction 
    {
        /// <summary>
        /// Do is to "do" what ever the action says it does.
        /// E.g. a delete will remove the item(s)
        /// </summary>
        void Do();

        /// <summary>
        /// Undo should undo what "do" has done
        /// E.g. a delete Do should add the item deleted again.
        /// </summary>
        void Undo();

        /// <summary>
        /// The friendly label that describes the action.
        /// </summary>
        string Label { get; }
    }
}
