/*
 * Parses text to double with the invariant culture, so "1.5" is 1.5 on any machine culture. Null
 * or empty gives 0, and any conversion error reports failure with a null value.
 */
namespace Selroto.Mse.MseClient.XmlBindings.Transformers
{
    using System;
    using System.Globalization;

    public class DoubleTransformer : TransformerBase
    {
        public override bool Transform(Type destinationType, string value, out object transformedValue)
        {
            try
            {
                transformedValue = Convert.ToDouble(string.IsNullOrEmpty(value) ? "0" : value, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                transformedValue = null;
                return false;
            }
        }
    }
}
