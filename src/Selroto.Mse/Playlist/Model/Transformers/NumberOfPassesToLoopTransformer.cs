/*
 * Maps the passes count in XML to a nullable loop flag: 0 passes becomes true, and any other
 * integer becomes false.
 */
using System;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Mse.MseClient.XmlBindings.Transformers;

namespace Selroto.Mse.Playlist.Model.Transformers
{
    public class NumberOfPassesToLoopTransformer : TransformerBase
    {
        public override bool Transform(Type destinationType, string value, out object transformedValue)
        {
            // Empty or missing text yields null and reports success. Text that is not an integer
            // yields null and returns false.
            bool? loop = null;
            if (!string.IsNullOrEmpty(value))
            {
                int passes;
                if (!int.TryParse(value, out passes))
                {
                    transformedValue = loop;
                    return false;
                }

                loop = passes == 0;
            }

            transformedValue = loop;
            return true;
        }

        /// <summary>
        /// True is written as "0" and false as "1". So "3" read in becomes false and goes back out
        /// as "1", not "3". A null value is not a bool? match and writes an empty string.
        /// </summary>
        public override string TransformBack(object value)
        {
            if (value is bool?)
            {
                return (value as bool?).Value == false ? "1" : "0";
            }

            return string.Empty;
        }
    }
}
