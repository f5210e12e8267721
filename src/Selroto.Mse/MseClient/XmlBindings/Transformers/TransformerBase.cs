/*
 * Derived transformers supply only Transform. Writing back uses Convert.ToString with the
 * invariant culture, so 1.5 becomes "1.5". AreEqual treats two nulls as equal and otherwise uses
 * the first value's Equals.
 */
namespace Selroto.Mse.MseClient.XmlBindings.Transformers
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Base class for transformers, converting values back with the invariant culture.
    /// </summary>
    public abstract class TransformerBase : ITransformer
    {
        #region methods

        public abstract bool Transform(Type destinationType, string value, out object transformedValue);

        public virtual string TransformBack(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public virtual bool AreEqual(object a, object b)
        {
            if (a == null)
            {
                return b == null;
            }

            return a.Equals(b);
        }

        #endregion methods
    }
}
