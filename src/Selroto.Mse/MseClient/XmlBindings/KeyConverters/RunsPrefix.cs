/*
 * Key converter mapping "x" to "runs_x" and back.
 */
namespace Selroto.Mse.MseClient.XmlBindings.KeyConverters
{
    public class RunsPrefix : PrefixConverter
    {
        public RunsPrefix() : base("runs_")
        {
        }
    }
}
