using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Playlist.Model.Transformers
{
    /// <summary>
    ///     This Transformer is used to transform bind to an enum (in xml the first Enum value is used as default.
    ///     For the following enum: <code>{One, Two, Three}</code> the one will be the default if you call one of the
    ///     following <see cref="ITransformer" /> methods.
    /// </summary>
    public class EnumWithDefaultValueTransformer : ITransformer
    {
        /// <summary>
        /// Empty input maps to the enum's zero value. Text that cannot be parsed yields null and a
        /// warning, yet still reports success.
        /// </summary>
        public virtual bool Transform(Type destinationType, string value, out object transformedValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Zero is the default enum value that we want to use.
                transformedValue = Enum.ToObject(destinationType, 0);
            }
            else
            {
                try
                {
                    transformedValue = Enum.Parse(destinationType, value, true);
                }
                catch (ArgumentException)
                {
                    transformedValue = null;
                    AppLog.Warning(string.Format("Transformer '{0}' could not convert value '{1}' to type '{2}'", GetType().Name, value, destinationType.Name));
                }
            }

            return true;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.Globalization.CultureInfo.get_CurrentCulture"),
         SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.String.ToUpper")]
        public virtual string TransformBack(object value)
        {
            var result = string.Empty;

            // If its not the default we want to use it as a value for the bind.
            if ((int)value != 0)
            {
                result = value.ToString().ToUpper(CultureInfo.InvariantCulture);
            }

            return result;
        }

        public bool AreEqual(object a, object b)
        {
            return a.Equals(b);
        }
    }
}
