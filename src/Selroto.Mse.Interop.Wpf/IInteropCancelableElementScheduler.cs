/*
 * Declares the COM contract of an element scheduler. After Init with a host, it schedules elements
 * by path or as raw XML with a command and context variables, and it can repeat or swap the last
 * scheduled commands. SetCallbacks registers the cancelable callbacks that are notified before and
 * after scheduling.
 */
using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    [Guid("44348648-5894-4829-99B5-ED6D9F460F0C")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInteropCancelableElementScheduler
    {
        void Init(String host);
        void SetCallbacks(ICancelableElementSchedulerCallbacks callbacks);
        void SetShowPath(String path);

        void ScheduleElementPath(String path, String command, IInteropDictionary contextVariables, bool waitForElement);
        void ScheduleXml(String xml, String command, String originPath, IInteropDictionary contextVariables);

        void ScheduleLastScheduled(String lastScheduledCommand, String newCommand);
        void SwitchLastScheduled(String command1, String command2);
        IInteropList SupportedScheduleCommands(String path);
        IPlaylistEntry GetLastReadElement();
        void SetLastReadElementByPath(String path, bool wait);
    }
}
