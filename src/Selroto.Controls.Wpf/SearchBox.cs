/*
 * Defines the handler signature for search events and a two-value search mode, instant or delayed.
 */
using System.Windows;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Selroto.Controls.Wpf
{
    public delegate void SearchEventHandler(object sender, SearchEventArgs e);

    public enum SearchMode
    {
        Instant,
        Delayed
    }
}
