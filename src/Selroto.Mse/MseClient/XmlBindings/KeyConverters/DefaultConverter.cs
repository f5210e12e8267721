/*
 * Identity key converter: both directions return the key unchanged, so native keys and bound keys
 * are the same.
 */
namespace Selroto.Mse.MseClient.XmlBindings.KeyConverters
{
    public class DefaultConverter : IKeyConverter
    {
        #region methods

        public string ConvertToNative(string key)
        {
            return key;
        }

        public string ConvertFromNative(string key)
        {
            return key;
        }

        #endregion methods
    }
}
