/*
 * Key converter mapping "x" to "alternative_x" and back.
 */
namespace Selroto.Mse.MseClient.XmlBindings.KeyConverters
{
    public class AlternativePrefix : PrefixConverter
    {
        #region constructors

        public AlternativePrefix() : base("alternative_")
        {
        }

        #endregion constructors
    }
}
