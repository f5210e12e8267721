/*
 * Routed event arguments for one search request, holding the search text, SearchDirection, the
 * IncludeCurrent and TransferFocus flags and a key. All of them are fixed by the constructor.
 */
using System.Windows;
using System.Windows.Input;

namespace Selroto.Controls.Wpf
{
    public class SearchEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The routed event is set here, so these args can be raised without any further setup.
        /// </summary>
        public SearchEventArgs(string searchText, SearchDirection direction, bool includeCurrent, bool transferFocus, Key key, RoutedEvent routedEvent) :
            base(routedEvent)
        {
            SearchText = searchText;
            SearchDirection = direction;
            IncludeCurrent = includeCurrent;
            SpecialKey = key;
            TransferFocus = transferFocus;
        }

        public Key SpecialKey { get; private set; }

        public string SearchText { get; private set; }

        public SearchDirection SearchDirection { get; private set; }

        public bool IncludeCurrent { get; private set; }

        public bool TransferFocus { get; private set; }
    }
}
