/*
 * Key converter mapping "x" to "enabled_x" and back.
 */
namespace Selroto.Mse.MseClient.XmlBindings.KeyConverters
{
    public class EnabledPrefix : PrefixConverter
    {
        #region constructors

        public EnabledPrefix() : base("enabled_")
        {
        }

        #endregion constructors
    }
}
