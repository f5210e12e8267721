using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Puts host actions on the undo history of the process.
    /// </summary>
    [ComVisible(true)]
    [Guid("D7D825A9-7974-4A8B-9848-34CE57E33A61")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHistoryManager
    {
        /// <summary>
        /// Does the action and makes it the next one to undo.
        /// </summary>
        void AddAndDoAction(IHistoryAction action);
        void Undo();
        void Redo();
    }
}
