/*
 * Searches a WPF visual tree below a parent, either for the first descendant of a given type or
 * for a control that accepts keyboard focus.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Selroto.Vdf.Controls.Wpf.Helpers
{
    public static class VisualChildHelper
    {
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var visual = VisualTreeHelper.GetChild(parent, i) as Visual;
                // The search is depth-first: a child's whole subtree is searched before its next
                // sibling, and the first match wins. Null means nothing matched.
                child = visual as T ?? GetVisualChild<T>(visual);
                if (child != null)
                {
                    break;
                }
            }

            return child;
        }

        /// <summary>
        /// Walks down through the first Visual child at each level until it reaches a Control, then
        /// returns whether that control or one of its descendants took focus.
        /// </summary>
        public static bool FocusChild(Visual parent)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var visual = VisualTreeHelper.GetChild(parent, i) as Visual;
                if (visual == null)
                {
                    continue;
                }

                var control = visual as Control;
                if (control != null)
                {
                    return control.Focus() || FocusChild(control);
                }

                return FocusChild(visual);
            }

            return false;
        }
    }
}
