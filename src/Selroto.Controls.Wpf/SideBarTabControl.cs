/*
 * Makes WPF look up a theme style keyed to SideBarTabControl rather than reusing TabControl's
 * default style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selroto.Controls.Wpf
{
    public class SideBarTabControl : TabControl
    {
        static SideBarTabControl()
        {
            // Runs once per type; a theme style keyed to this type must exist, or the control gets
            // no template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SideBarTabControl), new FrameworkPropertyMetadata(typeof(SideBarTabControl)));
        }
    }
}
