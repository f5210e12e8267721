using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Implemented by the host: an action that can be done and undone.
    /// </summary>
    [ComVisible(true)]
    [Guid("9F0F51CE-E492-4B59-9C83-2124F3DA8B3F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHistoryAction
    {
        string GetLabel();
        void DoAction();
        void UndoAction();
    }
}
