/*
 * Boolean transformer reading "yes" and "no" without regard to case; any other text, empty
 * included, becomes false.
 */
namespace Selroto.Mse.MseClient.XmlBindings.Transformers
{
    public class YesNoBooleanTransformer : CustomBooleanTransformer
    {
        public YesNoBooleanTransformer()
        {
            this.TrueString = "yes";
            this.FalseString = "no";
            this.StateOnEmptyString = false;
        }
    }
}
