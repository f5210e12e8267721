/*
 * Converts bound strings to a destination type and back, and compares converted values.
 */
using System;

namespace Selroto.Mse.MseClient.XmlBindings
{
    public interface ITransformer
    {
        bool Transform(Type destinationType, string value, out object transformedValue);
        string TransformBack(object value);
        bool AreEqual(object a, object b);
    }
}
