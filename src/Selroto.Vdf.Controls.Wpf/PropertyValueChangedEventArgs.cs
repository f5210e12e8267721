using System;

namespace Selroto.Vdf.Controls.Wpf
{
    /// <summary>
    /// Carries the old and the new value of a changed property.
    /// </summary>
    /// <typeparam name="T">The type of the property.</typeparam>
    public class PropertyValueChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance with the value before and after the change.
        /// </summary>
        public PropertyValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// The value before the change.
        /// </summary>
        public T OldValue { get; private set; }

        /// <summary>
        /// The value after the change.
        /// </summary>
        public T NewValue { get; private set; }
    }
}
