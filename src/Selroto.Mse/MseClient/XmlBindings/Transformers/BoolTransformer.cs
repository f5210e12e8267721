/*
 * Parses XML text with bool.TryParse, treating null or empty as "false", and writes back lowercase
 * "true" or "false". Text it cannot parse, such as "yes", reports failure and leaves false as the
 * value.
 */
namespace Selroto.Mse.MseClient.XmlBindings.Transformers
{
    using System;

    public class BoolTransformer : TransformerBase
    {
        #region methods

        public override bool Transform(Type destinationType, string value, out object transformedValue)
        {
            bool boolResult;

            var transformOk = bool.TryParse(string.IsNullOrEmpty(value) ? "false" : value, out boolResult);
            transformedValue = boolResult;
            return transformOk;
        }

        public override string TransformBack(object value)
        {
            return (bool)value ? "true" : "false";
        }

        #endregion methods
    }
}
