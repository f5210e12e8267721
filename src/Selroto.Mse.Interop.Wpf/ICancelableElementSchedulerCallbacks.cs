using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// Host callbacks raised around scheduling; the Before calls can cancel.
    /// </summary>
    [Guid("5FA38170-20F0-4917-87F0-D1FE9E74F8E6")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICancelableElementSchedulerCallbacks
    {
        // The callbacks must return the common Cancelable pattern:
        // false means continue
        // true means abort and no more callbacks

        bool OnBeforeSchedulePath(IPlaylistEntry playlistEntry, String command);
        /// <summary>
        /// The name is misspelled but is part of the COM contract, so renaming it would break
        /// native callers.
        /// </summary>
        bool OnBeforeSchduleXml(String xml, String command, String originPath);

        // No return value, notification only
        void OnAfterSchedulePath(IPlaylistEntry playlistEntry, String command);
        void OnAfterScheduleXml(String xml, String command, String originPath);

        // The callback should add to supportedCommands the ones it knows
        // it can support
        void OnSupportedScheduleCommands(String path, IInteropList supportedCommands);
    }
}
