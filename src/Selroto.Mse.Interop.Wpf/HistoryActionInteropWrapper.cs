/*
 * Adapts an interop history action, which exposes GetLabel, DoAction and UndoAction, to the
 * Selroto.Mse.History.IHistoryAction contract by forwarding each member one-to-one to the wrapped
 * object.
 */
using System;
using Selroto.Mse.History;

namespace Selroto.Mse.Interop.Wpf
{
    public class HistoryActionInteropWrapper : Selroto.Mse.History.IHistoryAction
    {
        private readonly IHistoryAction interopAction;

        public HistoryActionInteropWrapper(IHistoryAction action)
        {
            interopAction = action;
        }

        public String Label
        {
            get { return interopAction.GetLabel(); }
        }

        public void Do()
        {
            interopAction.DoAction();
        }

        public void Undo()
        {
            interopAction.UndoAction();
        }
    }
}
