/*
 * Converts between base64 text and byte arrays: decoding uses Base64Decoder, encoding uses
 * Convert.ToBase64String, and null is written as an empty string.
 */
namespace Selroto.Mse.MseClient.XmlBindings.Transformers
{
    using System;
    using Selroto.Utilities.General;

    public class ByteArrayTransformer : ITransformer
    {
        #region methods

        public bool Transform(Type destinationType, string value, out object transformedValue)
        {
            transformedValue = Base64Decoder.Convert(value);
            return true;
        }

        public string TransformBack(object value)
        {
            if (value != null)
            {
                return Convert.ToBase64String((byte[])value);
            }

            return string.Empty;
        }

        public bool AreEqual(object a, object b)
        {
            byte[] A = (byte[])a;
            byte[] B = (byte[])b;

            bool ret = false;
            // Equal only when both arrays have the same length and contents. A null first array
            // gives false. For example, {1,2} against {1,3} breaks at index 1, so i stays 1, which
            // differs from the length 2, and the result is false.
            if (A != null && A.Length == B.Length)
            {
                int i;
                for (i = 0; i < A.Length; i++)
                {
                    if (A[i] != B[i])
                    {
                        break;
                    }
                }

                ret = i == A.Length;
            }

            return ret;
        }

        #endregion methods
    }
}
