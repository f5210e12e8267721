using System;
using System.Threading;
using System.Windows;
using Selroto.Utilities.DragDrop;

namespace Selroto.Utilities.Wpf.DragDrop
{
    /// <summary>
    /// Static class that head off Systems Component model marshalling issues by adding some retries. 
    /// </summary>
    public static class ClipboardWrapper
    {
        /// <summary>
        /// Copy a DragObject onto the clipboard.
        /// <para>Requires IDragSource to convert DragObjects to DataObjects</para>
        /// </summary>
        /// <param name="dragObj">The DragObject to copy to the clipboard</param>
        public static void CopyDragObjectToClipboard(DragObject dragObj)
        {
            // When the drag object is not ready, a retry of this method is scheduled through
            // TimerUtilities with the value 10 until it becomes ready. The line below runs only
            // once the object is ready.
            if (!dragObj.IsReady)
            {
                Action wrappedMethod = () => CopyDragObjectToClipboard(dragObj);
                Func<bool> condition = () => dragObj.IsReady;

                TimerUtilities.DispatchTimerEventUntil(wrappedMethod, condition, 10);            
                return;
            }

            SetDataObject(DragObjectHelper.ToDataObject(dragObj, true), true);
        }

        /// <summary>
        /// Calls Clipboard.Clear()
        /// </summary>
        public static void Clear()
        {
            Clipboard.Clear();
        }

        /// <summary>
        /// Calls Clipboard.SetDataObject() and catches any random COMExceptions
        /// that may occur.
        /// </summary>
        /// <param name="data">The data to set</param>
        /// <param name="copy">Indicates whether to copy or just make it available</param>
        public static void SetDataObject(IDataObject data, bool copy)
        {
            // Up to 100 tries with 10 ms sleeps blocks the thread for about 1 s at most. If every
            // try fails, the method returns silently without setting data.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // COMException is raised when another process holds the clipboard open, so the
                    // call is retried.
                    Clipboard.SetDataObject(data, copy);
                    break;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Calls Clipboard.GetDataObject() and catches any random COMExceptions
        /// that may occur.  Returns null if consistent errors occur.
        /// </summary>
        public static IDataObject GetDataObject()
        {
            // Same retry pattern as SetDataObject. A null result means the clipboard could not be
            // read.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    return Clipboard.GetDataObject();
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                }

                Thread.Sleep(10);
            }

            return null;
        }
    }
}
