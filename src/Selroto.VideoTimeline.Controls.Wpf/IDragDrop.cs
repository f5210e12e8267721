/*
 * Drop-target contract: drag-over can replace the event args by ref and returns a TimeSpan.
 */
using System;
using System.Windows;

using JetBrains.Annotations;

namespace Selroto.VideoTimeline.Controls.Wpf
{
    public interface IDragDrop
    {
        TimeSpan OnDragOver(ref DragEventArgs e);

        void OnDrop(DragEventArgs e, TimeSpan startTime);
    }
}
