namespace Selroto.Mse.MseClient.XmlBindings
{
    /// <summary>
    /// Interface for object which can convert values from XML native format to another format (say int, bool etc)
    /// </summary>
    public interface IKeyConverter
    {
        /// <summary>
        /// Converts keys in both directions between the XML form and the native form.
        /// </summary>
        string ConvertToNative(string key);
        string ConvertFromNative(string key);
    }
}
