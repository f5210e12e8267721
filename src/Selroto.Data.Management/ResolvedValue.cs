namespace Selroto.Data.Management
{
    /// <summary>
    /// A value together with the origin it was resolved from, such as a script span or an assumed
    /// default.
    /// </summary>
    public class ResolvedValue<T>
    {
        public ResolvedValue(T value, ValueOrigin origin)
        {
            Value = value;
            Origin = origin;
        }

        public ValueOrigin Origin { get; private set; }

        public T Value { get; private set; }

        /// <summary>
        /// A value computed from this one, such as a number parsed from its text; it keeps this
        /// value's origin.
        /// </summary>
        public ResolvedValue<U> DeriveValue<U>(U value)
        {
            return new ResolvedValue<U>(value, Origin);
        }

        public override string ToString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }
    }
}
