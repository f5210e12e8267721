/*
 * Configures its base transformer to read "enabled" and "disabled" as boolean values, with empty
 * strings mapped to true.
 */
using Selroto.Mse.MseClient.XmlBindings.Transformers;

namespace Selroto.Mse.Handler.Model.Transformers
{
    public class EnabledTransformer : CustomBooleanTransformer
    {
        public EnabledTransformer()
        {
            TrueString = "enabled";
            FalseString = "disabled";
            StateOnEmptyString = true;
        }
    }
}
