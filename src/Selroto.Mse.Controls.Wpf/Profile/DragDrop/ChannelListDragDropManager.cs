using System.Windows;
using System.Windows.Controls;
using Selroto.Collections.Trees;
using Selroto.Utilities.Wpf.DragDrop;

namespace Selroto.Mse.Controls.Wpf.Profile.DragDrop
{
    /// <summary>
    /// Drag and drop for the channel list. A drop on the free space of the list, below the
    /// channels, goes to the list's drop target itself with <see cref="Where.Inside"/>, so the drop
    /// target creates a new channel instead of adding to the last one.
    /// </summary>
    public class ChannelListDragDropManager : DragDropManager
    {
        public ChannelListDragDropManager(ItemsControl itemsControl)
            : base(itemsControl)
        {
        }

        protected override void DecideScrollViewerDropTarget(FrameworkElement source)
        {
            DropEntry = GetDropTarget(ManagedControl);
            TargetItemContainer = source;
            CurrentInsertionPoint = Where.Inside;
        }
    }
}
