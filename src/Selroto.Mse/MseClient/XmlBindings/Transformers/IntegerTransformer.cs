/*
 * Parses text to int with the invariant culture, and null or empty gives 0. Only a FormatException
 * becomes failure, so "12x" returns false while "99999999999" still throws an OverflowException.
 */
namespace Selroto.Mse.MseClient.XmlBindings.Transformers
{
    using System;
    using System.Globalization;

    public class IntegerTransformer : TransformerBase
    {
        #region methods

        public override bool Transform(Type destinationType, string value, out object transformedValue)
        {
            try
            {
                transformedValue = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                transformedValue = null;
                return false;
            }

            return true;
        }

        #endregion methods
    }
}
