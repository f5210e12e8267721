/*
 * Empty internal class with no members or behaviour.
 */
namespace Selroto.Mse.MseClient.XmlBindings.Transformers
{
    internal class OptimusPrime
    {
    }
}
