/*
 * Declares callbacks for a path, a path with XML as bytes or as a string, and a boolean.
 */
namespace Selroto.Mse.MseClient.Model
{
    public delegate void StringValueCallback(string path);
    public delegate void XmlByteCallback(string path, byte[] xml);
    public delegate void XmlValueCallback(string path, string xml);
    public delegate void BoolCallback(bool value);
}
