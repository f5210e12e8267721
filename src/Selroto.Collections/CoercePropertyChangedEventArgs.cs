namespace Selroto.Collections
{
    using System;

    /// <summary>Describes a property change that a <see cref="NotifyPropertyChangedBase.CoercePropertyChanged"/>
    /// handler may veto.</summary>
    public class CoercePropertyChangedEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="CoercePropertyChangedEventArgs"/> class.</summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="oldValue">The current value.</param>
        /// <param name="newValue">The proposed value.</param>
        public CoercePropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
        {
            this.PropertyName = propertyName;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        /// <summary>Gets the name of the property.</summary>
        public string PropertyName { get; private set; }

        /// <summary>Gets the current value.</summary>
        public object OldValue { get; private set; }

        /// <summary>Gets the proposed value.</summary>
        public object NewValue { get; private set; }
    }
}
