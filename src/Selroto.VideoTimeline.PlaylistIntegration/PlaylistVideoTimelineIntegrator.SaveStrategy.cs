/*
 * Declares the contract a save strategy fulfils for the integrator: it tracks pending mark-in,
 * mark-out and loop edits as dirty state, reacts to drags, removals and value changes, and either
 * commits them with Save or drops them with Cancel. A delegate for edit requests identified by a
 * path is also declared.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Xml.Linq;
using Selroto.Mse;
using Selroto.Mse.Controls.Wpf;
using Selroto.Mse.Playlist;
using Selroto.Utilities.General;
using Selroto.VideoTimeline.Controls.Wpf;

namespace Selroto.VideoTimeline.PlaylistIntegration
{
    public delegate void EditItemEventHandler(string path);
    
    internal interface ISaveStrategy
    {
        /// <summary>
        /// Raised with the new dirty flag when IsDirty changes.
        /// </summary>
        event Action<bool> IsDirtyChanged;

        bool IsDirty { get; set; }

        TimeCode DirtyMarkIn { get; set; }

        TimeCode DirtyMarkOut { get; set; }

        bool? DirtyLoop { get; set; }

        void ClearDirtyState();

        void Save(PlaylistEntry entryToOperateOn, IEnumerable<SecondaryEventItem> items);
        
        void Cancel(PlaylistEntry entryToOperateOn);

        void MarkEntryAsDirty(XElement root);

        /// <summary>
        /// Mark-in arrives as text, matching how UpdateEntryFromItem converts item positions.
        /// </summary>
        void OnDragEnded(SecondaryEventItem item, PlaylistEntry entryToOperateOn, string markIn);

        void OnRemovedItem(SecondaryEventItem item, PlaylistEntry entryToOperateOn);

        void OnMarkInChanged(TimeCode newValue, PlaylistEntry entryToOperateOn, IEnumerable<SecondaryEventItem> items);

        void OnMarkOutChanged(TimeCode newValue, PlaylistEntry entryToOperateOn);

        void OnLoopChanged(bool newValue, PlaylistEntry entryToOperateOn);
    }
}
