/*
 * Converts an external object's air status between the text "READY" or "NOT READY" and the
 * ExtObjAir enum, in both directions, for XML binding.
 */
using System;
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Utilities.Logging;

namespace Selroto.Mse.Playlist.Model.Transformers
{
    public class ExtObjAirEnumTransformer : ITransformer
    {
        private const string ReadyString = "READY";

        private const string NotReadyString = "NOT READY";

        /// <summary>
        /// Matching ignores case under the invariant culture, so "ready" also yields Ready. Null or
        /// empty text gives Unknown silently, and any other text gives Unknown with a logged
        /// warning. The method returns true in every case, so no input counts as a failed
        /// conversion.
        /// </summary>
        public bool Transform(Type destinationType, string value, out object transformedValue)
        {
            transformedValue = ExtObjAir.Unknown;

            if (!string.IsNullOrEmpty(value))
            {
                if (string.Equals(value, ReadyString, StringComparison.InvariantCultureIgnoreCase))
                {
                    transformedValue = ExtObjAir.Ready;
                }
                else if (string.Equals(value, NotReadyString, StringComparison.InvariantCultureIgnoreCase))
                {
                    transformedValue = ExtObjAir.NotReady;
                }
                else
                {
                    AppLog.Warning(string.Format("Unknown MOS external object air status: \"{0}\"", value));
                    transformedValue = ExtObjAir.Unknown;
                }
            }

            return true;
        }

        /// <summary>
        /// Unknown, and any value besides Ready and NotReady, is written as an empty string.
        /// Unknown therefore round-trips through empty text and back to Unknown.
        /// </summary>
        public string TransformBack(object value)
        {
            switch ((ExtObjAir)value)
            {
                case ExtObjAir.Ready:
                    return ReadyString;

                case ExtObjAir.NotReady:
                    return NotReadyString;

                default:
                    return string.Empty;
            }
        }

        public bool AreEqual(object a, object b)
        {
            return a.Equals(b);
        }
    }
}
