using System;
using System.Runtime.InteropServices;

namespace Selroto.Mse.Interop.Wpf
{
    /// <summary>
    /// COM view of one playlist entry or group; children can be counted all or only visible.
    /// </summary>
    [Guid("B1583B0F-66F1-42E0-B412-745346FE81A8")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPlaylistEntry
    {
        /// <summary>String saying which effect should be used as value.</summary>
        /// <remark>
        /// We cannot use TransitionEffects enum as that would need to be translated from c# to 
        /// COM, i.e. the C# lib generator will map the TransitionEffects to a 
        /// Selroto.Mse.Controls.Wpf.profile enum, and a corresponding one in COM.
        ///
        /// The string will be checked against what transitions that are available
        /// in the current project.
        /// </remark>
        String Effect { get; set; }
        String Path { get; }
        String InstanceId { get; }
        String Name { get; set; }
        /// <summary>
        /// The name before the last rename, as reported through PageRenamed.
        /// </summary>
        String OldName { get; }
        bool IsSelected { get; }
        bool IsElement { get; }
        bool IsImage { get; }
        bool IsVideo { get; }
        bool IsVideoComposite { get; }
        bool IsPilotDataElement { get; }
        bool IsGroup { get; }
        /// <summary>
        /// Index counts every sibling, while VisibleIndex counts only visible ones.
        /// </summary>
        int Index { get; }
        int VisibleIndex { get; }
        IPlaylistEntry Parent { get; }
        /// <summary>
        /// onlyVisible picks whether the index runs to ChildCount or to VisibleChildCount.
        /// </summary>
        IPlaylistEntry GetChild(int index, bool onlyVisible);
        bool IsPreviewEnabled { get; }
        String PlayoutConcept { get; }
        IInteropDictionary PlayoutContext { get; }
        bool IsPage { get; }
        String PlayoutChannel { get; }
        String VizLayer { get; }
        bool IsFinished { get; }
        String SceneDuration { get; }
        String Description { get; set; }
        int ChildCount { get; }
        int VisibleChildCount { get; }
        void Initialize();
    }
}
