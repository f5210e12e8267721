namespace Selroto.Utilities.DragDrop
{
    /// <summary>
    /// Copy and Paste source that in addition to being a drag/drop source also allows objects to be deleted
    /// </summary>
    public interface ICopySource : IDragSource
    {
        /// <summary>
        /// Remove the current selection from the source, if item being removed is a collection
        /// only remove children that we own as directly selected. 
        /// </summary>
        void DeleteSelection();
    }
}
