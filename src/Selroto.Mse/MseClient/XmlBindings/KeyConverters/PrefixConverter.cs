/*
 * Key converter that prepends a fixed prefix when converting to native and removes it when
 * converting back. With "runs_", for example, "speed" and "runs_speed" map to each other. A native
 * key without the prefix yields null rather than the key itself.
 */
namespace Selroto.Mse.MseClient.XmlBindings.KeyConverters
{
    public class PrefixConverter : IKeyConverter
    {
        #region variables

        private string prefix;

        #endregion variables

        #region constructors

        protected PrefixConverter(string prefix)
        {
            this.prefix = prefix;
        }

        #endregion constructors

        #region methods

        public string ConvertToNative(string key)
        {
            return this.prefix + key;
        }

        public string ConvertFromNative(string key)
        {
            if (!key.StartsWith(this.prefix))
            {
                return null;
            }

            return key.Substring(this.prefix.Length);
        }

        #endregion methods
    }
}
