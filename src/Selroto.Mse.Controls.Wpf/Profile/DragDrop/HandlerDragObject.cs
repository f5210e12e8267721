using Selroto.Mse.DragDrop;
using Selroto.Utilities.DragDrop;

namespace Selroto.Mse.Controls.Wpf.Profile.DragDrop
{
    /// <summary>
    /// Carries handler view models dragged from the handler lists onto the channel list.
    /// </summary>
    public class HandlerDragObject : MseDragObject
    {
        /// <summary>
        /// Drop targets check this type to accept only handlers.
        /// </summary>
        public const string HandlerObjectType = "handler";

        /// <summary>Initializes a new instance of the HandlerDragObject class.</summary>
        /// <param name="host">The MSE host.</param>
        /// <param name="operation">The drag drop operation.</param>
        public HandlerDragObject(string host, DragDropOperation operation)
            : base(new MseDragSource(host), operation)
        {
            DragObjectType = HandlerObjectType;
        }
    }
}
