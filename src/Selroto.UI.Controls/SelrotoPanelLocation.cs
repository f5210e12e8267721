/*
 * Names three placements for a panel: fill, toolbar or footer.
 */
using System.Windows;

namespace Selroto.UI.Controls
{
    public enum SelrotoPanelLocation
    {
        Fill,
        ToolBar,
        Footer
    }
}
