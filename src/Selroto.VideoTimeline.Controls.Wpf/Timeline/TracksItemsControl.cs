using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    /// <summary>
    /// Stacks one <see cref="Track"/> per timeline track; each track lists the Items of its data
    /// item. Duration is the timeline length, which the track items use for keyboard steps.
    /// </summary>
    public class TracksItemsControl : ItemsControl
    {
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
            "Duration",
            typeof(TimeSpan),
            typeof(TracksItemsControl),
            new UIPropertyMetadata(TimeSpan.Zero));

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is Track;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new Track();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var track = element as Track;
            if (track != null && track != item)
            {
                track.SetBinding(ItemsSourceProperty, new Binding("Items"));
                track.SetBinding(ToolTipProperty, new Binding("Name"));
            }
        }
    }
}
