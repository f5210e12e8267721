/*
 * Key converter that adds or strips the "active_" prefix.
 */
namespace Selroto.Mse.MseClient.XmlBindings.KeyConverters
{
    public class ActivePrefix : PrefixConverter
    {
        #region constructors

        public ActivePrefix() : base("active_")
        {
        }

        #endregion constructors
    }
}
