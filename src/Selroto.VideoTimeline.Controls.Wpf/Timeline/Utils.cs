using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Selroto.VideoTimeline.Controls.Wpf.Timeline
{
    /// <summary>
    /// Tree lookups and time-to-pixel conversion shared by the timeline controls.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Walks up the visual tree, falling back to the logical parent where there is no visual
        /// one; returns null when no ancestor of type T exists.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var current = GetParent(child);
            while (current != null)
            {
                var found = current as T;
                if (found != null)
                {
                    return found;
                }
                current = GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Returns the panel of type T that hosts the items of the given items control, or null
        /// before its template is applied.
        /// </summary>
        public static T FindItemsPanel<T>(DependencyObject itemsControl) where T : Panel
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(itemsControl); i++)
            {
                var child = VisualTreeHelper.GetChild(itemsControl, i);
                var panel = child as T;
                if (panel != null && panel.IsItemsHost)
                {
                    return panel;
                }
                var result = FindItemsPanel<T>(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// The x position of a time on the timeline; for example 2.5 s at 100,000 ticks per pixel
        /// is 250.
        /// </summary>
        public static double GetPositionFromTimeSpan(TimeSpan timeSpan, double ticksPerPixel)
        {
            return timeSpan.Ticks / ticksPerPixel;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
            {
                var parent = VisualTreeHelper.GetParent(child);
                if (parent != null)
                {
                    return parent;
                }
            }
            var frameworkElement = child as FrameworkElement;
            return frameworkElement != null ? frameworkElement.Parent : null;
        }
    }
}
