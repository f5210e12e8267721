using System;
using System.Collections.Generic;

namespace Selroto.Vdf
{
    /// <summary>
    /// A helper that validates a sequence of IValidating objects against one shared sink.
    /// </summary>
    public static class ValidationExtensions
    {
        /// <summary>
        /// A convenient extension method to test validation of a collection of
        /// <see cref="IValidating"/> objects.
        /// </summary>
        /// <typeparam name="T">Type of the validating objects</typeparam>
        /// <param name="objects">Objects to validate</param>
        /// <param name="sink">Failure sink to use.</param>
        /// <returns>True if all objects are valid, else false.</returns>
        public static bool IsValid<T>(this IEnumerable<T> objects, IValidationFailureSink sink) where T : IValidating
        {
            var valid = true;
            foreach (var o in objects)
            {
                // Uses a non-short-circuit AND so every object is still validated when the sink
                // wants all failures reported.
                valid &= o.IsValid(sink);
                // The sink is checked only after a failure, so a sink that wants to stop ends the
                // loop on the first invalid object.
                if (!valid && sink.StopValidating) return false;
            }
            return valid;
        }
    }
}
