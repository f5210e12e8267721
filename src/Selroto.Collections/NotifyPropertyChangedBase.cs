namespace Selroto.Collections
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;

    /// <summary>Type that raises <see cref="PropertyChanged"/> for its properties. It serves as a base class, or on
    /// its own as the notifier of another object, which is then named as <see cref="Sender"/>.</summary>
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        /// <summary>The object named as sender of the events; null stands for this instance.</summary>
        private object sender;

        /// <summary>Asks whether a property may change; returning false vetoes the change.</summary>
        /// <param name="sender">The object whose property is about to change.</param>
        /// <param name="args">The property name with its old and new value.</param>
        /// <returns>False to veto the change.</returns>
        public delegate bool CoercePropertyChangedEventHandler(object sender, CoercePropertyChangedEventArgs args);

        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Occurs before a property set through the old/new form of <see cref="Set{T}(ref T, T, T, string)"/>
        /// changes; any handler returning false vetoes the change.</summary>
        public event CoercePropertyChangedEventHandler CoercePropertyChanged;

        /// <summary>Gets or sets the object passed as sender of the events; defaults to this instance.</summary>
        public object Sender
        {
            get { return this.sender ?? this; }
            set { this.sender = value; }
        }

        /// <summary>Raises <see cref="PropertyChanged"/> for the named property.</summary>
        /// <param name="propertyName">Name of the property.</param>
        public void FirePropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this.Sender, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>Raises <see cref="PropertyChanged"/> for the property named by the expression.</summary>
        /// <typeparam name="T">Property type.</typeparam>
        /// <param name="property">Expression of the form <c>() => Property</c>.</param>
        public void FirePropertyChanged<T>(Expression<Func<T>> property)
        {
            this.FirePropertyChanged(Member(property));
        }

        /// <summary>Sets the field and raises <see cref="PropertyChanged"/> when the value differs.</summary>
        /// <typeparam name="T">Field type.</typeparam>
        /// <param name="field">The backing field.</param>
        /// <param name="value">The new value.</param>
        /// <param name="propertyName">Name of the property; the calling member when left out.</param>
        /// <returns>True if the value changed.</returns>
        public bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            this.FirePropertyChanged(propertyName);
            return true;
        }

        /// <summary>Sets the field and raises <see cref="PropertyChanged"/> when the value differs.</summary>
        /// <typeparam name="T">Field type.</typeparam>
        /// <param name="field">The backing field.</param>
        /// <param name="value">The new value.</param>
        /// <param name="property">Expression of the form <c>() => Property</c>.</param>
        /// <returns>True if the value changed.</returns>
        public bool Set<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return this.Set(ref field, value, Member(property));
        }

        /// <summary>Changes a property from <paramref name="oldValue"/> to <paramref name="newValue"/> unless a
        /// <see cref="CoercePropertyChanged"/> handler vetoes it; then sets the field and raises
        /// <see cref="PropertyChanged"/>.</summary>
        /// <typeparam name="T">Field type.</typeparam>
        /// <param name="field">The backing field.</param>
        /// <param name="oldValue">The current value of the property.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>True if the value changed; false if it was equal or vetoed.</returns>
        public bool Set<T>(ref T field, T oldValue, T newValue, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(oldValue, newValue))
            {
                return false;
            }
            var coerce = this.CoercePropertyChanged;
            if (coerce != null)
            {
                var args = new CoercePropertyChangedEventArgs(propertyName, oldValue, newValue);
                foreach (CoercePropertyChangedEventHandler handler in coerce.GetInvocationList())
                {
                    if (!handler(this.Sender, args))
                    {
                        return false;
                    }
                }
            }
            field = newValue;
            this.FirePropertyChanged(propertyName);
            return true;
        }

        /// <summary>Gets the name of the member an expression of the form <c>() => Property</c> reads.</summary>
        /// <typeparam name="T">Member type.</typeparam>
        /// <param name="property">The expression.</param>
        /// <returns>The member name.</returns>
        protected static string Member<T>(Expression<Func<T>> property)
        {
            var body = property.Body as MemberExpression;
            if (body == null)
            {
                throw new ArgumentException("Expression must read a property or field, as in () => Property.", "property");
            }
            return body.Member.Name;
        }
    }
}
