/*
 * Converts bound strings to TimeCode values for reading only; converting back throws.
 */
using System;

using Selroto.Utilities.General;
using Selroto.Mse.MseClient.XmlBindings.Transformers;

namespace Selroto.Mse.Handler
{
    public class StringTimeCodeTransformer : TransformerBase
    {
        public override bool Transform(Type destinationType, string value, out object transformedValue)
        {
            TimeCode result;
            // The framerate is fixed at 25 whatever the source's rate.
            if (TimeCode.TryParse(value, out result, 25d))
            {
                transformedValue = result;
                return true;
            }            
            // On failure, the out value from TryParse is passed on and false reports the failed
            // conversion.
            transformedValue = result;            
            return false;
        }

        public override string TransformBack(object value)
        {
            throw new NotSupportedException("We do not support writing timecodes back to string.");
        }
    }
}
