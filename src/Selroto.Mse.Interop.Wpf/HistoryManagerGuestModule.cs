/*
 * COM-visible facade over the shared history manager singleton that forwards add-and-do, undo and
 * redo requests to it. Each call writes any exception to Trace as an error and then rethrows it,
 * so the COM caller still sees the failure.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Selroto.Mse.History;
using HistoryManager = Selroto.Mse.History.HistoryManager;

namespace Selroto.Mse.Interop.Wpf
{

    [ComVisible(true)]
    [Guid("997D9B9B-2607-44FA-A435-AB874DE0EEBE")]
    public class HistoryManagerGuestModule : IHistoryManager
    {
        public void AddAndDoAction(IHistoryAction action)
        {
            try
            {
                // The caller's action is wrapped so the history manager can run it as a native
                // history action; Do both records it and executes it.
                HistoryManager.GetInstance().Do(new HistoryActionInteropWrapper(action));
            }
            catch (Exception ex)
            {
                Trace.TraceError( Selroto.Utilities.Logging.Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public void Undo()
        {
            try
            {
                HistoryManager.GetInstance().Undo();
            }
            catch (Exception ex)
            {
                Trace.TraceError( Selroto.Utilities.Logging.Logger.ExceptionToMessage(ex));
                throw;
            }
        }

        public void Redo()
        {
            try
            {
                HistoryManager.GetInstance().Redo();
            }
            catch (Exception ex)
            {
                Trace.TraceError( Selroto.Utilities.Logging.Logger.ExceptionToMessage(ex));
                throw;
            }
        }
    }
}
