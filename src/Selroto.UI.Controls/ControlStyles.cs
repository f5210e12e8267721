using System.Windows;

namespace Selroto.UI.Controls
{
    /// <summary>
    /// Keys of the extra control styles in this assembly's theme dictionary.
    /// </summary>
    public static class ControlStyles
    {
        /// <summary>
        /// Style a <see cref="SplitButton"/> takes when placed in a ToolBar.
        /// </summary>
        public static readonly ComponentResourceKey SplitButtonToolbarKey = new ComponentResourceKey(typeof(ControlStyles), "SplitButtonToolbar");
    }
}
