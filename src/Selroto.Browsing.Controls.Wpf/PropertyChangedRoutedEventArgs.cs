using System.Windows;

namespace Selroto.Browsing.Controls.Wpf
{
    /// <summary>
    /// Routed event data for a value that changed, with its old and new value.
    /// </summary>
    public class PropertyChangedRoutedEventArgs<T> : RoutedEventArgs
    {
        public PropertyChangedRoutedEventArgs(RoutedEvent routedEvent, object source, T oldValue, T newValue)
            : base(routedEvent, source)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }
}
