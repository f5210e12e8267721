/*
 * Converts text to a value of the requested enum type with Enum.Parse, writes it back with
 * ToString and compares with Equals. An unknown name throws instead of returning false.
 */
namespace Selroto.Mse.MseClient.XmlBindings.Transformers
{
    using System;

    public class EnumTransformer : ITransformer
    {
        #region methods

        public bool Transform(Type destinationType, string value, out object transformedValue)
        {
            transformedValue = Enum.Parse(destinationType, value);
            return true;
        }

        public string TransformBack(object value)
        {
            return value.ToString();
        }

        public bool AreEqual(object a, object b)
        {
            return a.Equals(b);
        }

        #endregion methods
    }
}
