using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Selroto.UI.Styles
{
    /// <summary>
    /// Template-part and tree-walking helpers for controls and behaviors; each works as a plain
    /// static call or as an extension method.
    /// </summary>
    public static class UIHelpers
    {
        /// <summary>
        /// Finds a named part in the control's applied template. A missing part (or one of another
        /// type) gives null, or throws when <paramref name="required"/> is set.
        /// </summary>
        public static T GetTemplatePart<T>(this Control control, string name, bool required) where T : DependencyObject
        {
            var part = control.Template == null ? null : control.Template.FindName(name, control) as T;
            if (part == null && required)
                throw new InvalidOperationException(string.Format("Template of {0} lacks the part '{1}' of type {2}.", control.GetType().Name, name, typeof(T).Name));
            return part;
        }

        /// <summary>
        /// Nearest visual ancestor of type <typeparamref name="T"/>; the element itself counts when
        /// <paramref name="includeSelf"/> is set. Null when there is none.
        /// </summary>
        public static T FindVisualAncestor<T>(this DependencyObject element, bool includeSelf = false) where T : DependencyObject
        {
            var current = includeSelf ? element : GetParent(element);
            while (current != null)
            {
                var match = current as T;
                if (match != null)
                    return match;
                current = GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Nearest visual ancestor whose type name is <paramref name="typeName"/> (for types that
        /// are not public, such as the root of a popup, "PopupRoot"). Null when there is none.
        /// </summary>
        public static DependencyObject FindVisualAncestorByName(this DependencyObject element, string typeName)
        {
            var current = GetParent(element);
            while (current != null && current.GetType().Name != typeName)
                current = GetParent(current);
            return current;
        }

        /// <summary>
        /// Nearest logical ancestor of type <typeparamref name="T"/>, or null.
        /// </summary>
        public static T FindLogicalAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            var current = LogicalTreeHelper.GetParent(element);
            while (current != null)
            {
                var match = current as T;
                if (match != null)
                    return match;
                current = LogicalTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// First visual descendant of type <typeparamref name="T"/>, level by level, so the one
        /// closest to the element wins. Null when there is none.
        /// </summary>
        public static T FindVisualChildBreadthFirstSearch<T>(this DependencyObject element) where T : DependencyObject
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                var count = VisualTreeHelper.GetChildrenCount(current);
                for (var i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    var match = child as T;
                    if (match != null)
                        return match;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// Topmost visual ancestor of the element. An element without a parent is its own root
        /// only when <paramref name="includeSelf"/> is set; otherwise the result is null.
        /// </summary>
        public static DependencyObject GetVisualRoot(this DependencyObject element, bool includeSelf)
        {
            DependencyObject root = includeSelf ? element : null;
            var current = GetParent(element);
            while (current != null)
            {
                root = current;
                current = GetParent(current);
            }
            return root;
        }

        /// <summary>
        /// Visual parent; elements outside the visual tree (content elements) use their logical
        /// parent.
        /// </summary>
        static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
                return VisualTreeHelper.GetParent(element);
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
