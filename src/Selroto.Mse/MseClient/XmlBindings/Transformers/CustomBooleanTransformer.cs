namespace Selroto.Mse.MseClient.XmlBindings.Transformers
{
    using System;

    ///<summary>
    /// Boolean transformer that transforms any string to a boolean true or false.
    /// Which string that means true or false can be customized. 
    /// A state on empty string must also be defined if the string to transform is empty. 
    ///</summary>
    public class CustomBooleanTransformer : TransformerBase
    {
        public CustomBooleanTransformer()
        {
            this.TrueString = bool.TrueString;
            this.FalseString = bool.FalseString;
            this.StateOnEmptyString = false;
        }

        /// <summary>
        ///   Sets or reads string that indicates "true".
        /// </summary>
        public string TrueString { get; set; }

        /// <summary>
        ///   Sets or reads string that indicates "false".
        /// </summary>
        public string FalseString { get; set; }

        /// <summary>
        ///   Sets or reads state if transform is called with and empty string.
        /// </summary>
        public bool StateOnEmptyString { get; set; }

        /// <summary>
        /// Transforms a string of value to a boolean casted as an object.
        /// </summary>
        /// <param name="destinationType">Type of the destination.</param>
        /// <param name="value">The string to be transformed.</param>
        /// <param name="transformedValue">transformedvalue that is true or false casted as an object.</param>
        /// <returns>Boolean value if transformation was succesful.</returns>
        public override bool Transform(Type destinationType, string value, out object transformedValue)
        {
            // Matching ignores case, so "YES" and "Yes" both count as TrueString.
            if (string.Equals(value, this.TrueString, StringComparison.InvariantCultureIgnoreCase))
            {
                transformedValue = true;
            }
            else if (string.Equals(value, this.FalseString, StringComparison.InvariantCultureIgnoreCase))
            {
                transformedValue = false;
            }
            else
            {
                transformedValue = this.StateOnEmptyString;
            }

            // Always reports success, so invalid text never fails a binding.
            return true;
        }

        /// <summary>
        /// Transforms a boolean object to a string.
        /// </summary>
        /// <param name="value">Boolean value casted as an object.</param>
        /// <returns>TrueString or FalseString depending on value.</returns>
        public override string TransformBack(object value)
        {
            // A value that is not a bool, including null, is written back as StateOnEmptyString.
            bool valBool = this.StateOnEmptyString;

            if (value is bool)
            {
                valBool = (bool)value;
            }

            if (!valBool)
            {
                return this.FalseString;
            }

            return this.TrueString;
        }
    }
}
